/*
 * Drives the web text view with the sample book through PageStandIn, which takes the page's place:
 * it records every script the view runs and answers location changes and content loads as the page
 * would. Tests navigate by verse reference, wait for the addContent script and check its HTML or
 * annotation JSON, and feed page events such as selection, link clicks and focus straight into the
 * view. A location change is answered at once with stage two. The loaded range and window location
 * follow about 100 ms later, after which GetCurrentLocationRange stops being null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using core.melreTor.contentSync;
using IContentSyncListener = core.melreTor.contentSync.windows.IContentSyncListener;
using core.melreTor.webTextView;
using core.sybeTor.annotations;
using core.sybeTor.ePub.contentParsing.util;
using core.sybeTor.library;
using core.sybeTor.location;
using core.sybeTor.util;
using core.Tests.Builder;
using Xunit;

namespace core.Tests.Reader
{
    /// <summary>
    /// Stands in for the page a web text view drives (the app's embedded browser, showing
    /// Views/Reading/webTextView.html): it keeps the scripts the view sends and answers them as the
    /// page's script does, echoing a location change back (stage two) at once, as the page does
    /// while the core's script still runs, and reporting the loaded blocks and the shown location
    /// once that location's content arrives.
    /// </summary>
    internal class PageStandIn
    {
        public readonly IWebTextView View;
        private readonly List<string> mScripts = new List<string>();
        /// <summary>
        /// The location from the latest beginChangeLocation call, held until the next addContent
        /// script reports it as the shown location.
        /// </summary>
        private string mLocationJson;

        private PageStandIn(IWebTextView view)
        {
            View = view;
            view.RunJavascript += OnScript;
        }

        private static readonly Dictionary<IWebTextView, PageStandIn> sPages = new Dictionary<IWebTextView, PageStandIn>();

        /// <summary>
        /// The page of the window's view; one page per view, as in the app.
        /// </summary>
        public static async Task<PageStandIn> OpenAsync(WindowType type = WindowType.Main)
        {
            SampleBook.Ensure();
            IWebTextView view = await IoC.Get<ITextViewManager>().GetOrCreateWebTextViewAsync(type);
            lock (sPages)
            {
                if (!sPages.TryGetValue(view, out PageStandIn page))
                {
                    sPages[view] = page = new PageStandIn(view);
                }
                // Old scripts are dropped so a WaitFor in the new test cannot match an earlier
                // test's scripts.
                page.Clear();
                return page;
            }
        }

        private void OnScript(object sender, string script)
        {
            // Every script is recorded before it is parsed, so WaitFor can find location-change
            // scripts too.
            lock (mScripts) mScripts.Add(script);
            const string begin = "beginChangeLocation(";
            int at = script.IndexOf(begin, StringComparison.Ordinal);
            const string content = "webTextView.addContent(";
            int contentAt = script.IndexOf(content, StringComparison.Ordinal);
            if (at >= 0)
            {
                // Takes the argument text between "beginChangeLocation(" and the last ");", so
                // "x.beginChangeLocation({...});" yields "{...}".
                mLocationJson = script.Substring(at + begin.Length, script.LastIndexOf(");", StringComparison.Ordinal) - at - begin.Length);
                // Handled on this thread, so the answer is in before the core starts waiting for it.
                ((otWebTextView)View).HandleJavascriptEvent("WEB_TEXT_VIEW_STAGE_TWO_LOCATION_CHANGE",
                    core.talleVia.json.otJsonUtility.Parse(mLocationJson), new core.talleVia.thread.otCancelationToken());
            }
            else if (contentAt >= 0)
            {
                // Splits the arguments after "webTextView.addContent(" into at most three parts,
                // so commas inside the HTML stay in the third; "webTextView.addContent(4,9,'<p>a,
                // b</p>')" gives start 4 and end 9.
                string[] blocks = script.Substring(contentAt + content.Length).Split(new[] { ',' }, 3);
                Send("WEB_TEXT_VIEW_LOADED_CONTENT_RANGE", "{\"start\":" + blocks[0] + ",\"end\":" + blocks[1] + "}");
                if (mLocationJson != null)
                {
                    // The pending location is reported as both start and end of the window
                    // location, then cleared so only the first content after a change reports it.
                    Send("WINDOW_LOCATION_UPDATE", "{\"start\":" + mLocationJson + ",\"end\":" + mLocationJson + "}");
                    mLocationJson = null;
                }
            }
        }

        /// <summary>
        /// Sends an event from the page a moment later, as the page's script would.
        /// </summary>
        public void Send(string name, string json)
        {
            // Runs on the thread pool after 100 ms, so the event arrives after the script that
            // prompted it has returned, as a real page's would.
            Task.Run(() =>
            {
                Thread.Sleep(100);
                // Name and data go into the envelope the view parses, with mData inserted as raw
                // text, so json must already be valid JSON.
                View.HandleJavascriptEventFromPage("{\"mName\":\"" + name + "\",\"mData\":" + json + "}");
            });
        }

        public void Clear()
        {
            lock (mScripts) mScripts.Clear();
        }

        /// <summary>
        /// Waits until a script sent since the last Clear contains the text, and returns it.
        /// </summary>
        public string WaitFor(string text)
        {
            // Polls 300 times at 50 ms, about 15 seconds, then fails with every recorded script
            // cut to its first 300 characters.
            for (int i = 0; i < 300; i++)
            {
                lock (mScripts)
                {
                    string found = mScripts.FirstOrDefault(s => s.Contains(text));
                    if (found != null) return found;
                }
                Thread.Sleep(50);
            }
            lock (mScripts) Assert.Fail("No script contained '" + text + "': " + string.Join("\n", mScripts.Select(s => s.Length > 300 ? s.Substring(0, 300) : s)));
            return null;
        }

        public async Task GoToAsync(string reference)
        {
            // Clearing first keeps WaitForContent from matching the previous location's content.
            Clear();
            await View.ChangeLocationAsync(await Location.BuildFromDocumentAndVerseReferenceAsync(SampleBook.Ensure(), reference), true);
            WaitForContent();
        }

        /// <summary>
        /// Waits for new content and for the page to report the range it shows, and returns the
        /// content's script.
        /// </summary>
        public string WaitForContent()
        {
            string content = WaitFor("webTextView.addContent(");
            // The range and location events arrive about 100 ms after addContent; this waits up to
            // 100 × 50 ms for the view to record the range.
            for (int i = 0; i < 100 && View.GetCurrentLocationRange() == null; i++) Thread.Sleep(50);
            return content;
        }
    }

    /// <summary>
    /// Reading the sample book in the web text view, as the book view does.
    /// </summary>
    [Collection("core")]
    public class ReaderTests
    {
        [Fact]
        public async Task ChapterHtmlIsLoadedAndNextAndPreviousChapterMoveOn()
        {
            PageStandIn page = await PageStandIn.OpenAsync();

            await page.GoToAsync("Gen 1:3");
            // Nothing was cleared after GoToAsync's wait, so this finds the same content script.
            Assert.Contains("Let there be light", page.WaitFor("webTextView.addContent("));
            Assert.Equal(SampleBook.ProductId, page.View.GetDocument().ProductId);

            // Cleared before each move so WaitForContent returns the new chapter's script, not the
            // one already seen.
            page.Clear();
            await page.View.NextChapter();
            Assert.Contains("In the beginning was the Word", page.WaitForContent());

            page.Clear();
            await page.View.PreviousChapter();
            Assert.Contains("Let there be light", page.WaitForContent());
        }

        [Fact]
        public async Task HighlightsReachThePageWithTheirLocations()
        {
            PageStandIn page = await PageStandIn.OpenAsync();
            IAnnotationManager manager = IoC.Get<IAnnotationManager>();
            IDocumentLocation verse = await Location.BuildFromDocumentAndVerseReferenceAsync(SampleBook.Ensure(), "Jn 1:5");
            IAnnotation highlight = await manager.AddHighlightAsync(verse, verse, "Jn 1:5", (await manager.GetHighlightersAsync()).First(), SampleBook.Ensure());

            await page.GoToAsync("Jn 1:1");

            // The addContent script must carry the highlight's id and its start verse, with the
            // numbers written as JSON doubles such as 43.0.
            Assert.Contains("{\"id\":\"" + highlight.GetObjectId() + "\",\"locations\":[{\"start\":{\"verseLocation\":{\"book\":43.0,\"chapter\":1.0,\"verse\":5.0}", page.WaitFor("webTextView.addContent("));
            // Removed so that Jn 1:5 reads as not highlighted in
            // HighlightNoteAndBookmarkAreAddedAtAVerseOfTheBook.
            Assert.True(await manager.RemoveAnnotationAsync(highlight));
        }

        [Fact]
        public async Task OneBlockBookShowsItsText()
        {
            PageStandIn page = await PageStandIn.OpenAsync(WindowType.Split);
            SampleBook.EnsureDictionary();

            // The one-block book is opened by word location, block 1 at word 0, rather than by
            // verse reference.
            await page.View.ChangeLocationAsync(otEPubWordLocation.CreateWithBlockIdAndWordCount(SampleBook.DictionaryProductId, 1, 0), true);

            Assert.Contains("The first thing God called into being", page.WaitForContent());
        }

        [Fact]
        public void ContentWithLineBreaksIsSentAsOneScriptString()
        {
            // Carriage return and line feed must be escaped as \r\n inside the script's string
            // literal, keeping the script on one line.
            string script = (string)otJavascriptManager.AddText("<p>In the beginning\r\nwas the Word</p>", 1, 2, null);

            Assert.DoesNotContain("\n", script);
            Assert.Contains("In the beginning\\r\\nwas the Word", script);
        }

        [Fact]
        public async Task PageCssFollowsTheReaderColours()
        {
            PageStandIn page = await PageStandIn.OpenAsync();
            var color = new core.talleVia.graphics.otColor(1, 2, 3);
            core.melreTor.readerSettings.melreTorSettings.Instance().PutColorForId(core.talleVia.CoreConst.OT_DATA_otColorValues_mainForeColor, color);

            // The page-loaded event must make the view send a script whose CSS carries the colour
            // just set.
            page.Send("WEB_TEXT_VIEW_PAGE_LOADED", "{}");
            Assert.Contains((string)color.GetCSSStyleHexString(), page.WaitFor((string)color.GetCSSStyleHexString()));
            core.melreTor.readerSettings.melreTorSettings.Instance().ResetColorsToDefaults();
        }

        [Fact]
        public async Task SelectedTextIsCopiedWithItsReferenceAndTitle()
        {
            PageStandIn page = await PageStandIn.OpenAsync();
            await page.GoToAsync("Gen 1:3");
            // The verse location is turned into the JSON form used for the selection range's start
            // and end.
            string verse = ((otDocumentLocation)await Location.BuildFromDocumentAndVerseReferenceAsync(SampleBook.Ensure(), "Gen 1:3")).ToJsonValue().Stringify().ToPlatformString();
            page.Send("WEB_TEXT_VIEW_SELECTION_INFO", "{\"range\":{\"start\":" + verse + ",\"end\":" + verse + "},\"selectedText\":\"Let there be light\"}");
            // The selection event is handled on the pool after 100 ms; this polls up to five
            // seconds for the view to store it.
            for (int i = 0; i < 100 && page.View.GetSelectionInfo() == null; i++) Thread.Sleep(50);

            ICopyOptions options = IoC.Get<ICopyOptions>();
            options.SetAppendVerseReference(true);
            options.SetAppendTitle(true);
            string copied = page.View.GetSelectedText(options);

            // With both options on, the copy is the selected text followed by the title in
            // parentheses and the verse reference.
            Assert.Equal("Let there be light (KJV) Genesis 1:3", copied);
        }

        [Fact]
        public async Task ALinkClickedWithoutDataReportsNoHyperlinkData()
        {
            PageStandIn page = await PageStandIn.OpenAsync();
            using (var notifications = new core.Tests.Remote.Notifications("WEB_TEXT_VIEW_HYPERLINK_CLICKED"))
            {
                // A note marker without its note id: the page's link has no data field.
                page.Send("WEB_TEXT_VIEW_HYPERLINK_CLICKED", "{\"hyperlinkType\":3,\"clientRect\":{\"left\":10,\"top\":20,\"width\":8,\"height\":12},"
                    + "\"windowSize\":{\"width\":800,\"height\":600},\"target\":\"\"}");
                notifications.WaitFor("WEB_TEXT_VIEW_HYPERLINK_CLICKED");

                // The notification carries the parsed link context; with an empty target it must
                // report the note type and null data.
                var link = (core.melreTor.webTextView.util.IHyperlinkContext)notifications.LastData;
                Assert.Equal(core.melreTor.webTextView.util.HyperlinkType.NoteSelected, link.GetHyperlinkType());
                Assert.Null(link.GetHyperlinkData());
            }
        }

        [Fact]
        public async Task HighlightNoteAndBookmarkAreAddedAtAVerseOfTheBook()
        {
            IAnnotationManager manager = IoC.Get<IAnnotationManager>();
            IDocumentLocation verse = await Location.BuildFromDocumentAndVerseReferenceAsync(SampleBook.Ensure(), "Jn 1:4");
            IAnnotationHighlighter highlighter = (await manager.GetHighlightersAsync()).First();

            IAnnotation highlight = await manager.AddHighlightAsync(verse, verse, "Jn 1:4", highlighter, SampleBook.Ensure());
            IAnnotation note = await manager.AddNoteAsync(verse, verse, "Life", SampleBook.Ensure());
            IAnnotation bookmark = await manager.AddBookmarkAsync(verse, verse, "Light of men", SampleBook.Ensure());

            Assert.Equal(otAnnotation.ANNOTATIONS_HIGHLIGHT_TYPE_ID, highlight.AnnotationTypeId);
            Assert.Equal(otAnnotation.ANNOTATIONS_NOTE_TYPE_ID, note.AnnotationTypeId);
            Assert.Equal(otAnnotation.ANNOTATIONS_BOOKMARK_TYPE_ID, bookmark.AnnotationTypeId);
            IVerseRange range = await note.GetVerseRangeAsync();
            // The note's verse range starts at book 43, chapter 1, verse 4, where the note was
            // added.
            Assert.Equal(new[] { 43, 1, 4 }, new[] { range.First.GetBook(), range.First.GetChapter(), range.First.GetVerse() });

            otDocumentLocation jn14 = (otDocumentLocation)verse, jn15 = (otDocumentLocation)await Location.BuildFromDocumentAndVerseReferenceAsync(SampleBook.Ensure(), "Jn 1:5");
            otDocument book = (otDocument)SampleBook.Ensure();
            Assert.True(otAnnotationManager.Instance().IsLocationHighlighted(jn14, jn14, book));
            // Only Jn 1:4 is highlighted here, and HighlightsReachThePageWithTheirLocations
            // removes its Jn 1:5 highlight, so 1:5 must read as not highlighted.
            Assert.False(otAnnotationManager.Instance().IsLocationHighlighted(jn15, jn15, book));

            Assert.True(await manager.RemoveAnnotationAsync(bookmark));
            Assert.Null(await manager.GetAnnotationForIdAsync(bookmark.GetObjectId()));
        }

        [Fact]
        public async Task ReadingPlanOpensItsNextAssignmentInTheMainWindow()
        {
            PageStandIn page = await PageStandIn.OpenAsync();
            await page.GoToAsync("Jn 1:1");
            var manager = IoC.Get<core.sybeTor.dailyReading.IDailyReadingManager>();
            // The plan is built from the template with id 1 under the name "Beginnings".
            var plan = manager.CreateNewReadingPlanForTemplate("Beginnings", manager.GetReadingTemplateHavingId(1));

            page.Clear();
            // Starting the next assignment must move the main window, so both the chapter content
            // and the daily-reading button script reach the page.
            manager.StartNextUnreadAssignment(plan.GetObjectId());

            Assert.Contains("In the beginning God", page.WaitForContent());
            page.WaitFor("addDailyReadingButton(");
            manager.DeleteReadingPlan(plan);
        }

        /// <summary>
        /// A pane (a listener) linked with the main window follows its location changes.
        /// </summary>
        private class Follower : IContentSyncListener
        {
            /// <summary>
            /// Start of the last location the sync manager passed on, written by the callback and
            /// read by the test's polling loop.
            /// </summary>
            public IVerseLocation Start;
            public Task LocationChangedAsync(IVerseLocation start, IVerseLocation end)
            {
                Start = start;
                return Task.CompletedTask;
            }
        }

        [Fact]
        public async Task LinkedPaneFollowsTheMainWindow()
        {
            PageStandIn page = await PageStandIn.OpenAsync();
            IContentSyncManager sync = IoC.Get<IContentSyncManager>();
            var follower = new Follower();
            // The group holds the wrapper, not the follower, so the wrapper is what is moved and
            // checked below.
            IContentSyncListener linked = sync.WrapListener(follower);
            sync.MoveListenerIntoGroup(linked, SyncGroup.Main);
            sync.MoveListenerIntoGroup(page.View, SyncGroup.Main);
            // A focus event from the page makes the main group current, checked through the linked
            // pane's group.
            page.Send("WEB_TEXT_VIEW_USER_FOCUS", "{}");
            Assert.Equal(SyncGroup.Main, sync.GetCurrentSyncGroup(linked));

            await page.GoToAsync("Jn 1:2");
            // A report of the window's earlier location may still reach the pane first.
            for (int i = 0; i < 300 && !(follower.Start?.GetBook() == 43 && follower.Start.GetVerse() == 2); i++) Thread.Sleep(50);

            Assert.NotNull(follower.Start);
            Assert.Equal(new[] { 43, 1, 2 }, new[] { follower.Start.GetBook(), follower.Start.GetChapter(), follower.Start.GetVerse() });
            // Moves the pane back to all windows so it stops following the main window in later
            // tests.
            sync.MoveListenerIntoGroup(linked, SyncGroup.AllWindows);
        }
    }
}
