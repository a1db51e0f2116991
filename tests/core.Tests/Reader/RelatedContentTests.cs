/*
 * These tests exercise the related-content service and its section configuration as they are
 * reached through the IoC container, inside the shared "core" test collection. The sample book and
 * dictionary helpers put content in place before a test reads it. Section rows are written by
 * calling GetNumberOfSections(true) on a fresh RCUserSectionConfiguration, and later reads go
 * through that configuration, the reader settings or the section data manager's database. The
 * verse-index test writes an index file under the fixture root and closes it twice.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using core.deprecated.dortaRia.common;
using core.melreTor.readerSettings;
using core.pelteTo;
using core.pelteTo.sections;
using core.sybeTor.location;
using core.talleVia.storage;
using Xunit;

namespace core.Tests.Reader
{
    /// <summary>
    /// The resource guide (related content) as its views ask for it.
    /// </summary>
    [Collection("core")]
    public class RelatedContentTests
    {
        [Fact]
        public async Task WithoutTheResourceGuideAVerseGetsOnlyTheNotInstalledMessage()
        {
            // The same location is passed as both start and end, so the request covers the single
            // verse 1:14 of book 43.
            IVerseLocation verse = VerseLocation.Create(43, 1, 14);

            var groups = await IoC.Get<IRCRelatedContent>().GetRelatedContentAsync(verse, verse);

            // Single() throws unless there is exactly one group holding exactly one child, so this
            // line also checks the counts.
            var item = groups.Single().GroupedChildren.Single();
            Assert.Equal("The Resource Guide is not installed.", item.Title);
            // The section configuration still reports sections even though related content only
            // yields the not-installed message.
            Assert.True(IoC.Get<IRCUserSectionConfiguration>().GetNumberOfSections(true) > 0);
        }

        [Fact]
        public void LookupSectionsOpenAfterARestart()
        {
            // A first session with a book in the library stored its sections and left the check
            // for new sections (setting 1255) to the next start.
            core.Tests.Builder.SampleBook.Ensure();
            // Asking a fresh configuration for its sections makes it store them, which stands in
            // for the first session.
            new RCUserSectionConfiguration().GetNumberOfSections(true);
            IoC.Get<IReaderSettings>().PutBoolForId(otConstValues.OT_DATA_otDisplaySettings_CheckForAddingNewSectionsInResourceGuide, true);

            // The restarted app reads them as the look-up preferences page does.
            IRCUserSectionConfiguration restarted = new RCUserSectionConfiguration();
            // Each lookup section is read by index from zero up to the reported count, the way a
            // list page walks it.
            var titles = Enumerable.Range(0, restarted.GetNumberOfLookupSections()).Select(i => restarted.GetLookupSectionAtIndex(i).Title);

            // Equal compares in order, so the test requires exactly these four lookup sections in
            // this order.
            Assert.Equal(new[] { "People", "Places", "Topics", "General Lookup" }, titles);
        }

        [Fact]
        public void SectionsStoreTheirExpandedFlagAsAnIntegerLikeTheirOtherFlags()
        {
            // Stored section rows are needed here, because an empty table would make the query
            // below return no rows at all.
            new RCUserSectionConfiguration().GetNumberOfSections(true);

            // SQLite's typeof gives the storage class of each value, and DISTINCT collapses equal
            // pairs, so one result row means every stored row has the same pair of types.
            var rows = RCUserSectionDataManager.Instance().GetManagedDataContext().GetAccessor().CreateRowsArrayFromQueryNonVirtualized(
                "SELECT DISTINCT typeof(section_expanded), typeof(enabled) FROM " + RCContentSection.TableName().ToPlatformString(), (core.otData.sql.otSQLArgs)null);

            Assert.Equal(1, rows.Length());
            // Column 1 is the enabled flag and column 0 is the expanded flag, in the order the
            // SELECT names them.
            Assert.Equal("integer", (string)rows.GetAt(0).GetValueAsStringForColumnAtIndex(1));
            Assert.Equal("integer", (string)rows.GetAt(0).GetValueAsStringForColumnAtIndex(0));
        }

        [Fact]
        public void VerseIndexClosedByTheBookBuilderCanBeFinalized()
        {
            // As the book builder writes a content database's fast verse index and closes it.
            string path = Path.Combine(CoreFixture.Root, "Reader", "content.fvi");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The index is opened on an empty file, so it starts with no entries.
            File.WriteAllBytes(path, new byte[0]);
            var index = new RCFastVerseIndex((IStorageFile)otApplicationData.Instance().GetItemFromPath(path), true);
            index.AddCUIDAtLocation(43, 1, 1, 42);
            // The added entry is committed before the index is closed.
            index.CommittData();
            // The test makes no assertion, so it passes only if the later second Close does not
            // throw.
            index.Close();

            // The finalizer closes it once more, on the finalizer thread.
            index.Close();
        }

        [Fact]
        public async Task LookupOfAWordFindsTheDictionaryArticle()
        {
            core.Tests.Builder.SampleBook.EnsureDictionary();

            var groups = await IoC.Get<IRCRelatedContent>().DoLookupAsync("Light");

            var items = groups.SelectMany(g => g.GroupedChildren).ToList();
            Assert.Contains(items.OfType<core.pelteTo.location.IRCBookLocation>(), l => l.Document.ProductId == core.Tests.Builder.SampleBook.DictionaryProductId);
            // The note link is expected to carry the looked-up word in lower case.
            Assert.Contains(items.OfType<core.pelteTo.displayable.IRCAddNoteLink>(), l => l.GetWordForNewNote() == "light");
        }
    }
}
