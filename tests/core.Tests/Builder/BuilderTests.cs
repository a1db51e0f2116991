/*
 * Tests of the ePub builder and of what it produces. One test ensures the shared sample book and
 * checks it through the library, the downloads folder, the verse data and a content fragment.
 * Another builds a package without its OPF and checks that it is refused with nothing left behind.
 * The last two call one builder step each: the verse-block DOM transform on a hand-written tree,
 * and a search index written word by word and then queried. Every test is in the xUnit "core"
 * collection, so none runs in parallel with another test of that collection.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using core.evdaTix.builder;
using core.evdaTix.builder.domTransforms;
using core.evdaTix.docBuilder;
using core.sybeTor.ePub;
using core.sybeTor.ePub.contentParsing.writers;
using core.sybeTor.library;
using core.sybeTor.location;
using core.sybeTor.search;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml.dom2;
using core.talleVia.xml.sax2.nodes;
using Ionic.Zip;
using Xunit;

namespace core.Tests.Builder
{
    [Collection("core")]
    public class BuilderTests
    {
        [Fact]
        public async Task BuiltBookIsListedAndOpensWithItsVerseTextAndCount()
        {
            // The library lookups below only pass if the sample book is present, so it is ensured
            // first.
            SampleBook.Ensure();

            IList<IDocument> documents = await IoC.Get<ILibrary>().GetAllDocumentsAsync();
            IDocument listed = documents.FirstOrDefault(d => d.ProductId == SampleBook.ProductId);
            Assert.NotNull(listed);
            // The title comes from the store's definition (product_info), not from the ePub's OPF.
            Assert.Equal(SampleBook.Title, listed.Title);
            Assert.True(Directory.Exists(Path.Combine(otApplicationData.DownloadsFolder().GetPath(), "KJVSample_otPub")));
            // Each rewritten text file ends with its root element: nothing of the longer original is
            // left after it for the readers to stumble on.
            using (ZipFile textFiles = ZipFile.Read(Path.Combine(otApplicationData.DownloadsFolder().GetPath(), "KJVSample_otPub", "OEBPS", "zz_Text.zip")))
            {
                // XDocument.Load throws on any content after the root element, so this fails on
                // the first entry that is not a single well-formed document.
                Assert.All(textFiles.Entries.Where(entry => !entry.IsDirectory), entry => XDocument.Load(entry.OpenReader()));
            }
            IDocument opened = await IoC.Get<ILibrary>().GetDocumentFromProductIdAsync(SampleBook.ProductId);
            Assert.True(opened.GetMainEPubResource().IsBible());
            Assert.True(opened.GetMainEPubResource().ContainsVerse(VerseLocation.Create(43, 1, 5)));

            otEPubResource epub = otLibrary.Instance().GetMainEPubFromProductId(SampleBook.ProductId);
            Assert.NotNull(epub);
            // In the sample, chapter 1 of book 1 and chapter 1 of book 43 each hold five verses.
            Assert.Equal(5, epub.GetVerseData().NumberOfVersesInChapter(1, 1));
            Assert.Equal(5, epub.GetVerseData().NumberOfVersesInChapter(43, 1));

            var john1v1 = new otVerseLocation(SampleBook.ProductId, 43, 1, 1, 0);
            // A fragment from John 1:1 to John 1:1 holds only that verse, so verse 2's opening
            // words must be absent.
            string text = otPubContentFragment.Create(john1v1, john1v1);
            Assert.Contains("In the beginning was the Word, and the Word was with God", text);
            Assert.DoesNotContain("The same was in the beginning", text);
        }

        [Fact]
        public void EPubWithoutOPFIsRefusedAndNothingReachesTheLibrary()
        {
            string epub = SampleBook.MakeEPub("KJV", "NoOpf", "META-INF/container.xml", "OEBPS/content.opf");

            IDocument document = IoC.Get<IEPubBuilder>().BuildRalvoLiaEPubFile(epub, IoC.Get<ILibrary>());

            // A refused build must leave no trace: no library entry, no .otPub file, and no _otPub
            // folder in downloads or beside the source ePub.
            Assert.Null(document);
            Assert.Null(otLibrary.Instance().GetDocumentFromFileName("NoOpf_otPub"));
            string downloads = otApplicationData.DownloadsFolder().GetPath();
            Assert.False(File.Exists(Path.Combine(downloads, "NoOpf.otPub")));
            Assert.False(Directory.Exists(Path.Combine(downloads, "NoOpf_otPub")));
            Assert.False(Directory.Exists(Path.Combine(Path.GetDirectoryName(epub), "NoOpf_otPub")));
        }

        [Fact]
        public void VerseMarkersAtTheStartOfABlockMoveOntoItWithoutLosingAVerseOrAnId()
        {
            // Matthew 17:21 is left out of the text, so two verse markers stand together.
            otDomTree tree = otDomParser.CreateDOMFromString("<html><body>\n"
                + "<p data-block_id=\"7\"><a data-verse=\"40.17.21\"></a><a data-verse=\"40.17.22\"></a>And while they abode in Galilee, Jesus said unto them</p>\n"
                + "<p data-block_id=\"8\"><a id=\"v23\" data-verse=\"40.17.23\"></a>And they shall kill him</p>\n</body></html>");

            // The transform changes the tree in place, and the blocks are read back from that same
            // tree.
            new otDomCombineVerseBlocks().Transform(tree);

            // After the transform, the first marker's verse sits on its block as data-verse, while
            // 17:22 stays behind as the block's first anchor. On the second block the anchor keeps
            // its id v23.
            otArray<otXmlElement> blocks = otXmlElement.GetChildrenWithName(tree.GetBodyElement(), "p", false);
            Assert.Equal("40.17.21", blocks.GetAt(0).GetAttr("data-verse"));
            Assert.Equal("40.17.22", otXmlElement.GetFirstChildWithName(blocks.GetAt(0), "a").GetAttr("data-verse"));
            Assert.Equal("40.17.23", blocks.GetAt(1).GetAttr("data-verse"));
            Assert.Equal("v23", otXmlElement.GetFirstChildWithName(blocks.GetAt(1), "a").GetAttr("id"));
        }

        [Fact]
        public void SearchFileFindsAFrequentWordInEachVerseThatHasIt()
        {
            // "In the beginning was the Word" as Genesis 1:1-30 and John 1:1-30: every word occurs
            // over 50 times, and in, beginning, was and word take the Golomb parameter 4.
            string path = Path.Combine(CoreFixture.Root, "Builder", "search", "search_main.otsi");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The file exists, empty, before a storage file is taken for it and handed to the
            // builder.
            File.WriteAllBytes(path, new byte[0]);
            var file = (IStorageFile)otApplicationData.Instance().GetItemFromPath(path);
            var builder = new InvertedIndexSearchFileBuilder(file);
            // wordInBlock runs over all 360 words and is never reset. verseStart is where each
            // verse begins: Genesis 1:2 starts at 6, and John 1:1 at 180.
            int wordInBlock = 0;
            foreach (int book in new[] { 1, 43 })
            {
                for (int verse = 1; verse <= 30; verse++)
                {
                    int verseStart = wordInBlock;
                    foreach (string word in "In the beginning was the Word".Split(' '))
                    {
                        builder.setNextSearchWord(otMutableString.CreateMutableString(word), false, book, 1, verse, 1, verseStart, false);
                        wordInBlock++;
                    }
                }
            }
            // The index is written once, after every word has been fed.
            builder.writeSearchFile(false, null);

            var index = new SearchInvertedIndex(1, file);
            // The filter holds book 43 alone.
            IArray<int> john = otObjectFactory.CreateArray<int>(new[] { 43 }, 1, true);
            // "Word" is once in each of John's 30 verses, so the 30 hits exclude Genesis's equal
            // number.
            Assert.Equal(30, index.doSearch(otString.CreateString("word"), true, 0, john).GetNumHits());
        }
    }
}
