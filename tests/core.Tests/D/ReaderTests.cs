using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using core.melreTor.webTextView;
using core.sybeTor.library;
using core.sybeTor.location;
using core.Tests.E;
using Xunit;

namespace core.Tests.D
{
    /// <summary>
    /// Reading the sample book in the web text view, as the book view does: the view's scripts
    /// carry the chapter's HTML to the page.
    /// </summary>
    [Collection("core")]
    public class ReaderTests
    {
        internal static async Task<IWebTextView> OpenAsync(List<string> scripts)
        {
            SampleBook.Ensure();
            IWebTextView view = await IoC.Get<ITextViewManager>().GetOrCreateWebTextViewAsync(WindowType.Main);
            view.RunJavascript += (s, js) => { lock (scripts) scripts.Add(js); };
            return view;
        }

        internal static async Task<IVerseLocation> VerseAsync(string reference)
        {
            return await Location.BuildFromDocumentAndVerseReferenceAsync(SampleBook.Ensure(), reference);
        }

        /// <summary>
        /// Waits until one of the scripts sent so far contains the text.
        /// </summary>
        internal static string WaitForScript(List<string> scripts, string text)
        {
            for (int i = 0; i < 200; i++)
            {
                lock (scripts)
                {
                    string found = scripts.FirstOrDefault(s => s.Contains(text));
                    if (found != null) return found;
                }
                Thread.Sleep(50);
            }
            lock (scripts) Assert.Fail("No script contained '" + text + "'; got: " + string.Join("\n", scripts.Select(s => s.Length > 200 ? s.Substring(0, 200) : s)));
            return null;
        }

        [Fact]
        public async Task ChangeLocationLoadsTheChapterHtmlAndMovesToNextAndPreviousChapter()
        {
            var scripts = new List<string>();
            IWebTextView view = await OpenAsync(scripts);

            await view.ChangeLocationAsync(await VerseAsync("Gen 1:3"), true);
            string html = WaitForScript(scripts, "addContent");
            Assert.Contains("Let there be light", html);
            Assert.Equal(SampleBook.ProductId, view.GetDocument().ProductId);

            lock (scripts) scripts.Clear();
            await view.NextChapter();
            Assert.Contains("In the beginning was the Word", WaitForScript(scripts, "addContent"));

            lock (scripts) scripts.Clear();
            await view.PreviousChapter();
            Assert.Contains("Let there be light", WaitForScript(scripts, "addContent"));
        }
    }
}
