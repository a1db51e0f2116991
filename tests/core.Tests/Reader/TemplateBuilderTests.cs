/*
 * These tests write reading-template XML files, build them into template databases with
 * otReadingTemplateBuilder, and read the results back. Xml writes one template under the fixture
 * root, in a folder named for its id, and returns it as a storage file. BuildTemplate writes its
 * output into the reading-plans folder as readingtemplate_<id>.sqlite, where Built looks it up.
 * Each test uses its own id so the files of different tests stay apart.
 */
using System.IO;
using System.Linq;
using core.sybeTor.dailyReading;
using core.sybeTor.dailyReading.readingTemplate;
using core.sybeTor.dailyReading.templateParser;
using core.talleVia.storage;
using Xunit;

namespace core.Tests.Reader
{
    /// <summary>
    /// A reading template written as XML is built into its template database by the program's
    /// template builder.
    /// </summary>
    [Collection("core")]
    public class TemplateBuilderTests
    {
        /// <summary>
        /// The description is inserted as raw markup inside otTemplateInfo, so a caller passes a
        /// whole element. The empty default adds no description.
        /// </summary>
        private static IStorageFile Xml(long id, string type, string description = "")
        {
            string folder = Path.Combine(CoreFixture.Root, "Reader", "xml" + id);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "readingtemplate_" + id + ".xml");
            // Two days are written. The test expects the builder to turn day 2's end "43.1.ff"
            // into a location whose verse is 51.
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><otReadingTemplate><otTemplateInfo>"
                + "<otTemplateId>" + id + "</otTemplateId><otTemplateTitle>Two Beginnings</otTemplateTitle><otTemplateRevision>1</otTemplateRevision>"
                + "<otTemplateType>" + type + "</otTemplateType>" + description + "</otTemplateInfo><otReadingPlan>"
                + "<otPlanDay day=\"1\"><otDayDescription>Creation</otDayDescription><otDayAssignment begin=\"1.1.1\" end=\"1.1.5\"/></otPlanDay>"
                + "<otPlanDay day=\"2\"><otDayDescription>The Word</otDayDescription><otDayAssignment begin=\"43.1.1\" end=\"43.1.ff\"/></otPlanDay>"
                + "</otReadingPlan></otReadingTemplate>");
            return (IStorageFile)otApplicationData.Instance().GetItemFromPath(path);
        }

        private static IStorageFile Built(long id)
        {
            // The tests rely on this returning null when no database was built.
            return otApplicationData.ReadingPlansFolder().GetFile("readingtemplate_" + id + ".sqlite");
        }

        [Fact]
        public void XmlTemplateIsBuiltWithItsDaysAndReadings()
        {
            Assert.True(new otReadingTemplateBuilder().BuildTemplate(Xml(9101, "open")));

            // The database is opened under the same id it was built from.
            var template = new otReadingTemplate(9101, otReadingTemplateDatabase.CreateExistingReadingTemplateDatabase(Built(9101)));
            Assert.Equal("Two Beginnings", (string)template.GetTitle());
            var days = template.GetReadingTemplateDays();
            Assert.Equal(2, days.Length());
            // The assignment 1.1.1 to 1.1.5, formatted with false, is expected to read as "Gen
            // 1:1-5".
            Assert.Equal("Gen 1:1-5", (string)days.GetAt(0).GetReadingAssignments().GetAt(0).GetAssignmentAsString(false));
            Assert.Equal(51, days.GetAt(1).GetReadingAssignments().GetAt(0).GetEndLocation().GetVerse());
        }

        /// <summary>
        /// Text that follows a closed element belongs to the element around it again.
        /// </summary>
        [Fact]
        public void TemplateWithALineBreakInItsDescriptionIsBuilt()
        {
            // The build result is not checked here. The day count below shows that the plan after
            // the br element was still parsed.
            new otReadingTemplateBuilder().BuildTemplate(Xml(9103, "open", "<otTemplateDescription>Genesis 1<br/>John 1</otTemplateDescription>"));

            var template = new otReadingTemplate(9103, otReadingTemplateDatabase.CreateExistingReadingTemplateDatabase(Built(9103)));
            Assert.Equal(2, template.GetReadingTemplateDays().Length());
        }

        [Fact]
        public void TemplateOfAnUnknownTypeIsNotBuilt()
        {
            // A template of type "sequential" is rejected, so BuildTemplate returns false.
            Assert.False(new otReadingTemplateBuilder().BuildTemplate(Xml(9102, "sequential")));

            // A rejected template also leaves no database file behind.
            Assert.Null(Built(9102));
        }
    }
}
