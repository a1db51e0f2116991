using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using core.deprecated.dortaRia.common;
using core.evdaTix.builder;
using core.melreTor.util;
using core.melreTor.webTextView;
using core.otData.sql;
using core.pelteTo.displayable;
using core.sybeTor.bibleInfo;
using core.sybeTor.ePub.contentParsing.filters;
using core.sybeTor.ePub.contentParsing.readers;
using core.sybeTor.ePub.contentParsing.writers;
using core.sybeTor.history;
using core.sybeTor.library;
using core.sybeTor.library.drm;
using core.sybeTor.library.util;
using core.sybeTor.location;
using core.sybeTor.navigation;
using core.sybeTor.parsingInfo;
using core.sybeTor.search;
using core.sybeTor.search.util;
using core.talleVia.file;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.storage;
using core.Tests.Reader;
using core.Tests.Builder;
using Ionic.Zip;
using Xunit;

namespace core.Tests.Books
{
    /// <summary>
    /// What the program does with the sample book the builder made (BuilderTests opens it): browse, typed
    /// references, search, history, library management and DRM.
    /// </summary>
    [Collection("core")]
    public class BookTests
    {
        [Fact]
        public async Task VerseChooserBrowsesBookChapterAndVerse()
        {
            IDocument document = SampleBook.Ensure();

            var roots = await document.GetDocumentChoosersAsync();
            var books = await roots.OfType<IVerseChooserRoot>().Single().GetChildrenDataAsync();
            Assert.Equal(new[] { 1, 43 }, books.Cast<IVerseChooserItem>().Select(b => b.GetVerseLocation().GetBook()));

            var john = books.Cast<IVerseChooserItem>().Single(b => b.GetVerseLocation().GetBook() == 43);
            var chapters = await john.GetChildrenDataAsync();
            var chapter1 = chapters.Cast<IVerseChooserItem>().Single(c => !c.IsLeaf);
            var verses = await chapter1.GetChildrenDataAsync();
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, verses.Cast<IVerseChooserItem>().Select(v => v.GetVerseLocation().GetVerse()));
            Assert.All(verses, v => Assert.True(v.ShouldNavigate()));

            var contents = await roots.OfType<ITOCChooserRoot>().Single().GetChildrenDataAsync();
            Assert.NotEmpty(contents);
        }

        [Fact]
        public async Task DictionaryChooserLooksAWordUp()
        {
            IDocument dictionary = SampleBook.EnsureDictionary();

            var roots = await dictionary.GetDocumentChoosersAsync();
            var entries = await roots.OfType<IDictionaryChooserRoot>().Single().GetDictionaryChildrenDataAsync("Light");
            IChooserItem light = Assert.Single(entries, e => e.Title == "Light");
            Assert.NotNull(light.GetLocation());
        }

        [Fact]
        public async Task DictionaryFilterListsEachHeadwordOnce()
        {
            IDocument dictionary = SampleBook.EnsureDictionary();

            // As the browse dictionary view model asks it: the filter as typed.
            var roots = await dictionary.GetDocumentChoosersAsync();
            var entries = await roots.OfType<IDictionaryChooserRoot>().Single().GetDictionaryChildrenDataAsync("Li");
            Assert.Equal(new[] { "Light", "Lights" }, entries.Select(e => e.Title).OrderBy(t => t));
        }

        [Fact]
        public async Task TypedReferenceBecomesALocationInTheBook()
        {
            IDocument document = SampleBook.Ensure();

            IVerseLocation parsed = VerseLocation.Parse("John 3:16");
            Assert.Equal(new[] { 43, 3, 16 }, new[] { parsed.GetBook(), parsed.GetChapter(), parsed.GetVerse() });

            IVerseLocation location = await Location.BuildFromDocumentAndVerseReferenceAsync(document, "Jn 1:3");
            Assert.Equal(SampleBook.ProductId, location.ProductID);
            Assert.Equal(new[] { 43, 1, 3 }, new[] { location.GetBook(), location.GetChapter(), location.GetVerse() });

            // An unknown book name is refused.
            Assert.Null(VerseLocation.Parse("Hezekiah 3:16"));
            Assert.Null(await Location.BuildFromDocumentAndVerseReferenceAsync(document, "Hezekiah 3:16"));
        }

        /// <summary>
        /// A single verse is a range of its own, as the annotation and resource guide lookups ask
        /// the book for the ranges of one verse.
        /// </summary>
        [Fact]
        public void OneVerseIsARangeOfItsOwn()
        {
            SampleBook.Ensure();
            otBibleInfo verses = otLibrary.Instance().GetMainEPubFromProductId(SampleBook.ProductId).GetVerseData();
            otVerseLocation jn14 = new otVerseLocation(SampleBook.ProductId, 43, 1, 4, 0);

            var range = Assert.Single(verses.GetContiguousVerseRangesInRange(jn14, jn14));
            Assert.Equal(4, range.GetEndLocation().GetVerseLocation().GetVerse());
        }

        /// <summary>
        /// The words an annotation keeps of its text (its start and end phrases) are found near the
        /// end of the book too, where fewer words follow than the snippet reads ahead.
        /// </summary>
        [Fact]
        public void AnnotationSnippetNearTheEndOfTheBookHasItsWords()
        {
            SampleBook.Ensure();
            otEPubWordLocation jn15 = new otVerseLocation(SampleBook.ProductId, 43, 1, 5, 0).CreateWordLocation();

            string snippet = otAnnotationContentFragment.Create(SampleBook.ProductId, jn15, 15).GetTextFragment();
            Assert.Equal("And the light shineth in darkness and the darkness comprehended it not", snippet);
        }

        [Fact]
        public async Task SearchFindsWordsInOneBookAndInAllBooks()
        {
            IDocument document = SampleBook.Ensure();
            ISearchAllEngine engine = IoC.Get<ISearchAllEngine>();

            var inBook = await engine.SearchResultsForDocumentAsync("darkness", document, null);
            Assert.NotEmpty(inBook.SelectMany(g => g.Children));
            // No hit gives no result list at all.
            Assert.Null(await engine.SearchResultsForDocumentAsync("zebra", document, null));

            InstallEmptyEntityDatabase();
            var everywhere = engine.SearchAll("darkness", null);
            Assert.Contains(everywhere.SelectMany(g => g.Children).OfType<IRCSearchHitsInDocumentLink>(),
                link => link.Document.ProductId == SampleBook.ProductId);
            // The search pane's progress bar is full once search-all is done.
            Assert.Equal(1.0f, engine.SearchProgress());
        }

        [Fact]
        public void SearchQueryKeepsItsGroupsAndCountsEachWildcardGroupApart()
        {
            // A group among other words is formatted once, in place; a word after it still joins an OR.
            Assert.Equal("god (light | life) day", otSearchString.CreateFormattedString("god (light | life) day", true, 0).GetString());
            Assert.Equal("((light | life) god) | day", otSearchString.CreateFormattedString("(light | life) god | day", true, 0).GetString());
            // In a phrase, each group between wildcards gets the distance of its own words.
            Assert.Equal("(((the | a) beginning  1wo)* god 0vo)", otSearchString.CreateFormattedString("\"(the | a) beginning * god\"", true, 0).GetString());
            Assert.Equal("((in the  1wo)* (god created  1wo)* earth 0vo)", otSearchString.CreateFormattedString("\"in the * god created * earth\"", true, 0).GetString());
        }

        /// <summary>
        /// In a phrase the words must stand side by side, whichever of them the book holds fewer
        /// times.
        /// </summary>
        [Fact]
        public void PhraseJoinsWordsThatStandSideBySide()
        {
            // Occurrence numbers: "in" 5, "beginning" 6 and 20, "was" 7.
            Assert.Equal(new[] { 5, 6 }, Phrase(new[] { 5 }, new[] { 6, 20 }));
            Assert.Equal(new[] { 6, 7 }, Phrase(new[] { 6, 20 }, new[] { 7 }));
            // "in" 5, 30 and 40, "the" 6 and 31, "beginning" 7: the rarest word is joined first, so
            // "in" then meets the two-word "the beginning" after it.
            Assert.Equal(new[] { 5, 6, 7 }, Phrase(new[] { 5, 30, 40 }, new[] { 6, 31 }, new[] { 7 }));
        }

        private static int[] Phrase(params int[][] occurrences)
        {
            var terms = otObjectFactory.CreateArray<IArray<IArray<int>>>(occurrences.Length);
            for (int i = 0; i < occurrences.Length; i++)
            {
                terms.SetAt(i, CombineSearchResults.CreateExpandedArray(otObjectFactory.CreateArray(occurrences[i], occurrences[i].Length, true)));
            }
            // A phrase of n words reaches n - 1 words on, as the quoted-phrase rewrite sets it.
            var found = new CombineSearchResults().CreateCombineAND(terms, occurrences.Length - 1, (int)ProximityType.PHRASE, true);
            return found.SelectMany(match => match).ToArray();
        }

        /// <summary>
        /// A verb stem's code names that one stem, as a morphology table reads it back.
        /// </summary>
        [Fact]
        public void EachVerbStemHasItsOwnCode()
        {
            var stems = otParsing.Instance().GetCategoryValues(otParseEntry.PartOfSpeechCategory(otParseEntry.POS_VERB, otParseEntry.POS_CATEGORY_STEM));
            var codes = Enumerable.Range(0, stems.Length()).Select(i => ((otParseEntry)stems.GetAt(i)).CodeForValue()).ToArray();

            Assert.Equal(27, codes.Distinct().Count());
        }

        /// <summary>
        /// A video whose poster picture is in the book is written with the picture in place and its
        /// film still there to play.
        /// </summary>
        [Fact]
        public void VideoWithAPosterFromTheBookKeepsItsSource()
        {
            SampleBook.EnsureDictionary();
            string path = Path.Combine(CoreFixture.Root, "Books", "video.xhtml");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "<div><video poster=\"cover.png\" src=\"http://example.com/film.mp4\"></video></div>");
            otFile file = otFile.CreateInstance();
            file.SetFileReference((IStorageFile)otApplicationData.Instance().GetItemFromPath(path));
            file.OpenReadonly();
            var writer = new otWebViewFragment();

            new otPubContentReader(SampleBook.DictionaryProductId).StartParsing(file, new otContentTagRange(writer), null, "OEBPS/entries.xhtml");
            file.Close();

            string html = writer.GetTextFragment();
            Assert.Contains("poster='data:image/png;base64,", html);
            Assert.Contains("src='http://example.com/film.mp4'", html);
        }

        [Fact]
        public async Task SuggestionsCompleteAWordOfTheBook()
        {
            IDocument document = SampleBook.Ensure();
            ISearchAllEngine engine = IoC.Get<ISearchAllEngine>();

            var suggestions = await engine.GetAutoCompleteSuggestionsAsync("dark", document, 10);
            Assert.Contains(suggestions, s => s.Title.Contains("darkness"));
        }

        [Fact]
        public async Task RangeFilterLimitsSearchToItsBooks()
        {
            IDocument document = SampleBook.Ensure();
            ISearchAllEngine engine = IoC.Get<ISearchAllEngine>();
            var john = otSearchContextManager.Instance().CreateNewManagedSearchFilterWithTitleAndBookArray(
                otMutableString.CreateMutableString("John only"), new otMutableArray<otInt32>(new[] { new otInt32(43) }, 1));

            var all = await engine.SearchResultsForDocumentAsync("beginning", document, null);
            var inJohn = await engine.SearchResultsForDocumentAsync("beginning", document, john);

            Assert.True(all.SelectMany(g => g.Children).Count() > inJohn.SelectMany(g => g.Children).Count());
            Assert.NotEmpty(inJohn.SelectMany(g => g.Children));
        }

        [Fact]
        public async Task HistoryGoesBackForwardAndClears()
        {
            SampleBook.Ensure();
            const long window = 7301;
            otHistoryManager history = otHistoryManager.Instance();
            history.PushLocationForWindow(new otVerseLocation(SampleBook.ProductId, 1, 1, 1, 0), window);
            history.PushLocationForWindow(new otVerseLocation(SampleBook.ProductId, 43, 1, 4, 0), window);

            Assert.True(history.CanGoBack(window));
            Assert.Equal(1, history.GoBack(window).GetLocation().GetVerseLocation().GetBook());
            Assert.True(history.CanGoForward(window));
            Assert.Equal(43, history.GoForward(window).GetLocation().GetVerseLocation().GetBook());
            Assert.Equal(2, (await ((IHistoryManager)history).GetRecentHistoryEventsAsync((int)window, 1)).Count);

            await ((IHistoryManager)history).ClearAllAsync(window);
            Assert.False(history.CanGoBack(window));
            Assert.Null(await ((IHistoryManager)history).GetRecentHistoryEventsAsync((int)window, 1));
        }

        /// <summary>
        /// The main view's reading is the history of window 1, which the recent history list shows
        /// and clears.
        /// </summary>
        [Fact]
        public async Task MainViewReadingIsInTheRecentHistoryUntilCleared()
        {
            PageStandIn page = await PageStandIn.OpenAsync(WindowType.WT_MAIN);
            var history = IoC.Get<IHistoryManager>();
            await page.GoToAsync("Jn 1:3");

            Assert.Contains(await history.GetRecentHistoryEventsAsync(1, 30), e => e.GetLocation().ProductID == SampleBook.ProductId);
            await history.ClearAllAsync(1);
            Assert.False(otHistoryManager.Instance().CanGoBack(page.View.WindowId));
            Assert.Null(await history.GetRecentHistoryEventsAsync(1, 30));
        }

        /// <summary>
        /// A verse chosen in the browse chooser moves the main view, even from another book.
        /// </summary>
        [Fact]
        public async Task ChosenVerseMovesTheMainView()
        {
            PageStandIn page = await PageStandIn.OpenAsync(WindowType.WT_MAIN);
            page.View.SetDocument(SampleBook.EnsureDictionary());
            var books = await (await SampleBook.Ensure().GetDocumentChoosersAsync()).OfType<IVerseChooserRoot>().Single().GetChildrenDataAsync();
            var chapter = (await books.Cast<IVerseChooserItem>().Single(b => b.GetVerseLocation().GetBook() == 43).GetChildrenDataAsync()).Single(c => !c.IsLeaf);
            IChooserItem verse = (await chapter.GetChildrenDataAsync()).Cast<IVerseChooserItem>().Single(v => v.GetVerseLocation().GetVerse() == 4);

            page.Clear();
            IWebTextView reader = await IoC.Get<ITextViewManager>().GetOrCreateWebTextViewAsync(WindowType.WT_MAIN);
            await reader.ChangeLocationAsync(verse.GetLocation(), true);

            Assert.Contains("In him was life", page.WaitForContent());
            Assert.Equal(SampleBook.ProductId, page.View.GetDocument().ProductId);
        }

        /// <summary>
        /// The library scan that the app starts (ILibrary.InitializeLibrary) runs through the
        /// install folder and completes, keeping the built book.
        /// </summary>
        [Fact]
        public void LibraryScanAtStartCompletes()
        {
            SampleBook.Ensure();
            IoC.Get<ILibrary>().InitializeLibrary();

            Assert.True(otLibrary.Instance().LocalLibraryScanComplete());
            Assert.NotNull(otLibrary.Instance().GetDocumentFromProductId(SampleBook.ProductId));
        }

        [Fact]
        public async Task LibraryFilesTheBookUnderItsCategoryWithItsCopyright()
        {
            IDocument document = SampleBook.Ensure();
            ILibrary library = IoC.Get<ILibrary>();

            var categories = await library.GetAllCategoriesAsync();
            Assert.Contains(categories, c => !c.IsFavorites && c.Documents != null && c.Documents.Any(d => d.ProductId == SampleBook.ProductId));
            Assert.Equal("Public domain", document.GetCopyright());
        }

        [Fact]
        public async Task FavouritesKeepTheirOrderAndCanBeMoved()
        {
            IDocument bible = SampleBook.Ensure();
            IDocument dictionary = SampleBook.EnsureDictionary();
            ILibrary library = IoC.Get<ILibrary>();

            bible.Favorite = true;
            dictionary.Favorite = true;
            long[] before = await FavouriteIds(library);
            Assert.Equal(new[] { SampleBook.ProductId, SampleBook.DictionaryProductId }, before.OrderBy(id => id));

            await library.MoveFavoriteFromIndexToIndexAsync(0, 1);
            Assert.Equal(before.Reverse(), await FavouriteIds(library));

            bible.Favorite = false;
            dictionary.Favorite = false;
            Assert.Empty(await FavouriteIds(library));
        }

        private static async Task<long[]> FavouriteIds(ILibrary library)
        {
            var favourites = await library.GetFavoritesCategoryAsync();
            var documents = favourites.GetDocuments(true);
            return documents == null ? new long[0] : documents.Select(d => d.ProductId).ToArray();
        }

        [Fact]
        public async Task NewlyBuiltBookIsListedOnceInAllBooks()
        {
            const long productId = 50014;
            ILibrary library = IoC.Get<ILibrary>();
            // The library window has listed All Books already, so the list is cached when the book
            // comes in.
            await library.GetAllDocumentsAsync();

            BuildCopyOfSampleDictionary(productId, "ListedOnceDictionary");
            // Each import posts its "document added" notice twice; further imports and store
            // updates of the book post it again, and the handlers run side by side. The library
            // posts LibraryChangedEvent once it has handled each notice.
            using (var handled = new Remote.Notifications("LibraryChangedEvent"))
            {
                for (int i = 0; i < 10; i++)
                {
                    otLibrary.Instance().FireLibraryChangedEvent("LibraryChangeDocumentAdded", productId);
                }
                for (int i = 0; i < 10; i++)
                {
                    handled.WaitFor("LibraryChangedEvent");
                }
            }

            Assert.Single(await library.GetAllDocumentsAsync(), d => d.ProductId == productId);
        }

        [Fact]
        public async Task RemovedBookIsGoneFromTheLibrary()
        {
            const long productId = 50013;
            IDocument document = BuildCopyOfSampleDictionary(productId, "RemovableDictionary");
            ILibrary library = IoC.Get<ILibrary>();
            // The built book is listed once the library's change notification arrives, as below.
            for (int i = 0; i < 50 && !(await library.GetAllDocumentsAsync()).Any(d => d.ProductId == productId); i++)
            {
                await Task.Delay(100);
            }
            Assert.Contains(await library.GetAllDocumentsAsync(), d => d.ProductId == productId);

            await library.RemoveDocumentsFromProductOrDocIdsAsync(new[] { productId }, true);

            // The library refreshes its lists when its change notification, posted in the
            // background, arrives.
            for (int i = 0; i < 50 && (await library.GetAllDocumentsAsync()).Any(d => d.ProductId == productId); i++)
            {
                await Task.Delay(100);
            }
            Assert.DoesNotContain(await library.GetAllDocumentsAsync(), d => d.ProductId == productId);
            Assert.Null(await library.GetLocalDocumentFromProductIdAsync(productId));

            // The library keeps the entry of a book it no longer holds; reading it starts at its beginning.
            otDocument entry = otLibrary.Instance().GetDocumentFromProductId(productId);
            Assert.False(entry.IsDownloaded());
            IDocumentLocation start = await LastReadLocation.GetLastReadLocationForDocumentAsync(entry, true);
            Assert.Equal(productId, start.ProductID);
        }

        [Fact]
        public void UnencryptedBookOpensWhileAnUnknownProductIsBlocked()
        {
            IDocument document = SampleBook.Ensure();
            IDRMManager drm = IoC.Get<IDRMManager>();

            Assert.False(document.ShouldBlockAccess());
            Assert.False(drm.ShouldBlockAccessToDocumentWithProductId(SampleBook.ProductId));
            // No manifest authorises a product the library does not hold.
            Assert.True(drm.ShouldBlockAccessToDocumentWithProductId(50019));
        }

        [Fact]
        public async Task OpeningABookWithoutRightsPostsItsBlockForTheDRMScreen()
        {
            const long productId = 50021;
            // As an encrypted build writes it: deny use unless a licence allows it (none does).
            // The action goes in the package, not into the built book's .opf.sqlite afterwards:
            // the annotation updater opens that file as soon as the book is added, and a write
            // racing its open could be lost.
            IDocument document = BuildCopyOfSampleDictionary(productId, "LockedDictionary", "<meta property=\"ot:drm_violation_action\">1</meta>");
            IWebTextView view = await IoC.Get<ITextViewManager>().GetOrCreateWebTextViewAsync(WindowType.Popup);

            using (var notifications = new Remote.Notifications("DRMBlockedAccess"))
            {
                view.SetDocument(document);
                notifications.WaitFor("DRMBlockedAccess");
                Assert.Equal(productId, ((IFileOpenAttempt)notifications.LastData).GetTargetDocument().ProductId);
            }
            Assert.NotEqual(productId, view.GetDocument()?.ProductId);
        }

        /// <summary>
        /// Search-all also looks the word up among the study guide's people, places and topics,
        /// whose database an install carries; an empty one stands for a guide without the word.
        /// </summary>
        private static void InstallEmptyEntityDatabase()
        {
            IStorageFolder downloads = otApplicationData.DownloadsFolder();
            if (downloads.GetFile("otEntityDatabase.sqlite") != null)
            {
                return;
            }
            IStorageFile file = downloads.CreateFile("otEntityDatabase.sqlite", otEnum.CreationOptions.CreationOptionReplaceExisting);
            otSQLDatabase db = otSQLDatabase.Create(otEnum.TextEncodingType.Encoding_UTF_8);
            db.Open(file, (int)OpenModeEnum.otOpenModeCreateOrOpen);
            db.ExecuteSchemaChange("CREATE TABLE entities (id INTEGER PRIMARY KEY, identifier VARCHAR, title VARCHAR)");
            db.Close();
        }

        /// <summary>
        /// Builds the sample dictionary again under another product id (with its own store entry),
        /// so a test can remove it without touching the shared sample books. Any metadata given is
        /// added to the package's, so it is in the book from the moment the library has it.
        /// </summary>
        private static IDocument BuildCopyOfSampleDictionary(long productId, string name, string metadata = "")
        {
            string source = Path.Combine(CoreFixture.TestFolder, "Builder", "SampleEPub");
            string product = File.ReadAllText(Path.Combine(source, "Dictionary.product.xml"))
                .Replace(SampleBook.DictionaryProductId.ToString(), productId.ToString());
            string store = Path.Combine(CoreFixture.Services.Folder, "store", productId.ToString());
            Directory.CreateDirectory(store);
            File.WriteAllText(Path.Combine(store, "product.xml"), product);

            string folder = Path.Combine(source, "Dictionary");
            string epub = Path.Combine(CoreFixture.Root, "epub", name, name + ".epub");
            Directory.CreateDirectory(Path.GetDirectoryName(epub));
            using (var zip = new ZipFile())
            {
                zip.AddFile(Path.Combine(folder, "mimetype"), "");
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    string relative = file.Substring(folder.Length + 1).Replace('\\', '/');
                    if (relative == "mimetype")
                    {
                        continue;
                    }
                    string text = relative.EndsWith(".opf") ? File.ReadAllText(file).Replace(SampleBook.DictionaryProductId.ToString(), productId.ToString()).Replace("</metadata>", metadata + "</metadata>") : null;
                    if (text != null)
                    {
                        zip.AddEntry(relative, text);
                    }
                    else
                    {
                        zip.AddFile(file, Path.GetDirectoryName(relative));
                    }
                }
                zip.Save(epub);
            }
            IDocument document = IoC.Get<IEPubBuilder>().BuildRalvoLiaEPubFile(epub, IoC.Get<ILibrary>());
            Assert.NotNull(document);
            return document;
        }
    }
}
