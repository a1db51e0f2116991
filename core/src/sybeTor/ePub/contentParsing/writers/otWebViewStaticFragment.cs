/*
 * Builds an HTML preview string starting at a location in a book, reusing the base writer's tag
 * rewriting and escaping and adding a word limit. Each location overload looks up the main book by
 * product id and returns null when it is missing. It then creates a fresh writer, chooses a filter
 * that fits the kind of location, drives a content reader through it, and returns the collected
 * text. The string overload parses the given HTML directly instead of reading a book. The only
 * added state is a word counter: HandleEndWord advances it and cancels the parse once it reaches
 * the limit.
 */
using core.sybeTor.ePub.contentParsing.filters;
using core.sybeTor.ePub.contentParsing.readers;
using core.sybeTor.ePub.util;
using core.sybeTor.library;
using core.sybeTor.location;
using core.talleVia.file;
using core.talleVia.types;
using core.talleVia.xml.sax2.nodes;
using core.deprecated.dortaRia.common;

namespace core.sybeTor.ePub.contentParsing.writers
{
    /// <summary>
    /// Writes a fixed preview. After wordLimit words it appends "..." and stops; a limit of 0 or
    /// below means no limit.
    /// </summary>
    internal class otWebViewStaticFragment : otWebViewFragmentBase
    {
        // **************************************************
        #region Members we need to initialize
        // **************************************************
        protected int mTotalWordCount;
        /// <summary>
        /// mTotalWordCount advances only while this value is positive.
        /// </summary>
        protected int mWordLimit;
        // **************************************************
        #endregion

        // **************************************************
        #region Convenience Methods
        // **************************************************

        private void convHelper()
        {
        }
        #endregion
        // **************************************************
        #region Constructor(s)/Destructor/Factory Methods
        // **************************************************

        public static string Create(otDocumentLocation start, int wordLimit)
        {
            // The casts are tried in this order, verse first, and the first one that matches
            // decides which overload and filter run.
            var verse = start as otVerseLocation;
            if (verse != null)
            {
                return Create(verse, wordLimit);
            }

            var wordloc = start as otEPubWordLocation;
            if (wordloc != null)
            {
                return Create(wordloc, wordLimit);
            }

            var fileLoc = start as otEPubLocation;
            if (fileLoc != null)
            {
                return Create(fileLoc, wordLimit);
            }

            // Location types other than verse, word or file location give null.
            return (null);
        }

        public static string Create(otEPubWordLocation start, int wordLimit)
        {
            otEPubResource book = otLibrary.Instance().GetMainEPubFromProductId(start.GetProductId());
            if (book == null)
            {
                return (null);
            }

            var writer = new otWebViewStaticFragment(wordLimit);
            // The word-range filter passes on content from the start word onward. With a positive
            // limit, the writer's cancel is what ends the excerpt.
            var filterRange = new otContentWordRange(start, null);
            otPubContentReaderBase contentReader = otPubContentReaderBase.CreateContentReaderForOTPub(book);
            filterRange.Parse(contentReader, writer);
            string result = writer.GetTextFragment();
            writer = null;
            contentReader = null;
            return (result);
        }

        public static string Create(otVerseLocation start, int wordLimit)
        {
            otEPubResource book = otLibrary.Instance().GetMainEPubFromProductId(start.GetProductId());
            if (book == null)
            {
                return (null);
            }

            var writer = new otWebViewStaticFragment(wordLimit);
            // The verse-range filter starts output at the given verse, so the limit counts words
            // from that verse on.
            var filterRange = new otContentVerseRange(start, null);
            otPubContentReaderBase contentReader = otPubContentReaderBase.CreateContentReaderForOTPub(book);
            filterRange.Parse(contentReader, writer);
            string result = writer.GetTextFragment();
            writer = null;
            contentReader = null;
            return (result);
        }

        public static string Create(otEPubLocation start, int wordLimit)
        {
            otEPubResource book = otLibrary.Instance().GetMainEPubFromProductId(start.GetProductId());
            if (book == null)
            {
                return (null);
            }

            var writer = new otWebViewStaticFragment(wordLimit);
            // The tag-range filter wraps the writer itself, and the reader is then driven through
            // this filter rather than through a Parse call.
            var filterRange = new otContentTagRange(writer);
            otPubContentReaderBase contentReader = otPubContentReaderBase.CreateContentReaderForOTPub(book);
            otEPubManifestItem item = book.FileItemAtLocation(start);
            // The content file's path from the book root is passed to the reader together with the
            // open file.
            string fileName = book.GetPathFromRootForItem(item).ToPlatformString();
            otFile file = book.GetFileForLocation(start);
            // Parsing starts at the location's byte offset within its content file, not at the
            // start of the file.
            file.Open(0);
            file.Seek((int)start.GetFileOffset(), otEnum.SeekDir.Seek_Set);

            contentReader.StartParsing(file, filterRange, null, fileName);
            // The file is closed once StartParsing returns, whether it reached the end or was
            // cancelled by the word limit.
            file.Close();
            
            string result = writer.GetTextFragment();
            writer = null;
            contentReader = null;
            return (result);
        }

        public static string Create(string html)
        {
            // A limit of -1 turns off truncation. The input is wrapped in a div so fragments with
            // several roots parse as one element.
            otWebViewFragmentBase writer = new otWebViewStaticFragment(-1);
            IContentFilter filter = new otContentTagRange(writer);
            var contentReader = new otHtmlContentReader();
            // The HTML is placed unescaped inside the div, so its tags are parsed as markup and go
            // through the same rewriting as book content.
            var source = otString.CreateStringWithFormat("<div>%1$@</div>", html);
            contentReader.StartParsing(source.ToPlatformString(), filter);
            source = null;
            contentReader = null;
            filter = null;
            string result = writer.GetTextFragment();
            writer = null;
            return (result);
        }

        /// <summary>
        /// The constructor is protected, so instances come only from the Create overloads, and each
        /// call uses a new writer with its own counter.
        /// </summary>
        protected otWebViewStaticFragment(int wordLimit)
            : base()
        {
            mTotalWordCount = 0;
            mWordLimit = wordLimit;
        }

        // **************************************************
        #endregion
        // **************************************************
        #region Public Methods
        // **************************************************

        // **************************************************
        #endregion
        // **************************************************
        #region Protected Methods
        // **************************************************

        // **************************************************
        #endregion
        // **************************************************
        #region IContentWriter Interface
        // **************************************************
        public override void HandleEndWord(IContentReader parser)
        {
            // The counter is increased before the comparison. With a limit of 3, the third word
            // raises it to 3, "..." follows that word, and nothing after it is written.
            if (mWordLimit > 0)
            {
                // The closing tags of elements still open are not written when parsing stops, so
                // the preview relies on the web view to close them.
                if (++mTotalWordCount >= mWordLimit)
                {
                    mStringBuilder.Append("...");
                    parser.CancelParsing();
                }
            }
        }

        #endregion
    }
}
