using System.Linq;
using System.Threading.Tasks;
using core.pelteTo;
using core.pelteTo.sections;
using core.sybeTor.location;
using Xunit;

namespace core.Tests.D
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
            IVerseLocation verse = VerseLocation.Create(43, 1, 14);

            var groups = await IoC.Get<IRCRelatedContent>().GetRelatedContentAsync(verse, verse);

            var item = groups.Single().GroupedChildren.Single();
            Assert.Equal("The Resource Guide is not installed.", item.Title);
            Assert.True(IoC.Get<IRCUserSectionConfiguration>().GetNumberOfSections(true) > 0);
        }

        [Fact]
        public async Task LookupOfAWordFindsTheDictionaryArticle()
        {
            core.Tests.E.SampleBook.EnsureDictionary();

            var groups = await IoC.Get<IRCRelatedContent>().DoLookupAsync("Light");

            var items = groups.SelectMany(g => g.GroupedChildren).ToList();
            Assert.Contains(items.OfType<core.pelteTo.location.IRCBookLocation>(), l => l.Document.ProductId == core.Tests.E.SampleBook.DictionaryProductId);
            Assert.Contains(items.OfType<core.pelteTo.displayable.IRCAddNoteLink>(), l => l.GetWordForNewNote() == "light");
        }
    }
}
