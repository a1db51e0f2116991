/*
 * Turns a search result location, which counts words with footnote, verse-number and
 * chapter-number markup skipped and measures them within a verse or a block, into a word location
 * that counts every word in its block. Convert finds the block to start from, then parses forward
 * from that block's first word with this object as the writer. The event handlers keep two
 * counters: a filtered count that must reach the hit's count, and a raw per-block count that
 * becomes the result. In verse mode the filtered count starts only at the tag whose data-verse
 * equals the hit's verse. Parsing is cancelled as soon as the match is found.
 */
using System;
using core.sybeTor.ePub.contentParsing.filters;
using core.sybeTor.ePub.contentParsing.readers;
using core.sybeTor.ePub.index;
using core.sybeTor.ePub.util;
using core.sybeTor.library;
using core.sybeTor.location;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml.sax2.nodes;
namespace core.sybeTor.ePub.contentParsing.writers
{
    internal class otSearchLocationConverter : otObject, IContentWriter
    {
        // ***********************************
        #region Members we need to initialize
        // ***********************************
        private otEPubSearchResultLocation mSearchResultLocation;
        /// <summary>
        /// Set only when the filtered count reaches the target, and stays null otherwise.
        /// </summary>
        private otEPubWordLocation mConvertedLocation;
        /// <summary>
        /// In verse mode this stays true until the matching data-verse tag. Until then words
        /// advance only mCurrentWordCount.
        /// </summary>
        private bool mWaitingForContextStart;
        private bool mCurrentWordHasTextToCount;
        /// <summary>
        /// Counts words that are not wholly inside ignored markup, starting from the context start.
        /// It is compared with the hit's count.
        /// </summary>
        private int mFilteredWordCount;
        private int mIgnoreWords;
        private otRegex mIgnoreRegex;
        private long mCurrentBlockId;
        /// <summary>
        /// Counts every word in the current block, ignored or not, and resets at each data-block_id
        /// tag. Its value at the match is the result's word count.
        /// </summary>
        private long mCurrentWordCount;
        
        // ***********************************
        #endregion

        // ***********************************
        #region Convenience Methods
        // ***********************************

        private void convHelper()
        {
        }
        #endregion
        // ***********************************
        #region Constructor(s)/Destructor/Factory Methods
        // ***********************************

        public otSearchLocationConverter()
            : base()
        {
            mSearchResultLocation = null;
            mConvertedLocation = null;
            mWaitingForContextStart = false;
            mCurrentWordHasTextToCount = false;
            mIgnoreWords = 0;
            mFilteredWordCount = 0;
            mIgnoreRegex = new otRegex(@"\b(?:footnote|vnum|chapter-num)\b");
        }

        // ***********************************
        #endregion
        // ***********************************
        #region Public Methods
        // ***********************************
        public virtual otEPubWordLocation Convert(otEPubSearchResultLocation location)
        {
            // The handlers read this location during parsing, so it must be set before Parse runs.
            mSearchResultLocation = location;

            otEPubResource book = otLibrary.Instance().GetMainEPubFromProductId(location.GetProductId());
            if (book == null)
            {
                return (null);
            }

            otEPubBlockIndex blockIndex = book.GetBlockIndex();
            if (blockIndex == null)
            {
                return (null);
            }

            long blockId = -1;
            // In verse mode the starting block comes from the verse's word location. If that is
            // missing, blockId stays -1 and the block lookup decides the outcome.
            if (mSearchResultLocation.IsWordCountForVerse())
            {
                mWaitingForContextStart = true;
                var verseLoc = mSearchResultLocation.GetVerseLocation();
                if (verseLoc != null)
                {
                    var wLoc = verseLoc.GetWordLocation();
                    if (wLoc != null)
                    {
                        blockId = wLoc.GetBlockId();
                    }
                }
            }
            else
            {
                // In block mode counting starts at once from word 0 of the hit's block.
                blockId = location.GetBlockId();
            }

            otEPubBlockElement block = blockIndex.GetBlockWithBlockId(blockId);
            if (block == null)
            {
                // A missing book, block index or block returns null without parsing.
                return (null);
            }

            // Parsing always starts at word 0 of the block, so mCurrentWordCount counts from the
            // block's first word.
            otEPubWordLocation wordLoc = otEPubWordLocation.CreateWithBlockIdAndWordCount(location.GetProductId(), block.GetBlockId(), 0);
            var filter = new otContentWordRange(wordLoc, null);
            otPubContentReaderBase cr = otPubContentReaderBase.CreateContentReaderForOTPub(book);
            filter.Parse(cr, this);
            cr = null;
            // Null when parsing ends without the filtered count reaching the target.
            return (mConvertedLocation);
        }
        // ***********************************
        #endregion
        // ***********************************
        #region Protected Methods
        // ***********************************

        // ***********************************
        #endregion
        // ***********************************
        #region IPubContentWriter Interface
        // ***********************************
        public virtual void HandleStartTag(IContentReader parser, otXmlElement tag)
        {
            // special tag handling
            SetIgnoreFromTagClass(tag, true);
            String blockIdAttr = tag.GetAttr("data-block_id");
            if (blockIdAttr != null)
            {
                mCurrentBlockId = otStringExtensions.ToINT64(otString.StringWithWChars(blockIdAttr));
                // A new block restarts the raw word count, while the filtered count carries on
                // across blocks.
                mCurrentWordCount = 0;
            }

            if (mWaitingForContextStart)
            {
                if (mSearchResultLocation.IsWordCountForVerse())
                {
                    String verseAttr = tag.GetAttr("data-verse");
                    if (verseAttr != null)
                    {
                        otVerseLocation verse = otVerseLocation.CreateFromInternalVerseReference(otString.StringWithWChars(verseAttr));
                        // Counting starts at the first tag whose verse compares equal to the hit's
                        // verse. Later data-verse tags do not stop it.
                        if (verse.CompareToVerseLocation(mSearchResultLocation.GetVerseLocation()) == 0)
                        {
                            mWaitingForContextStart = false;
                        }
                    }
                }
            }
        }

        public virtual void HandleEndTag(IContentReader parser, otXmlElement tag)
        {
            SetIgnoreFromTagClass(tag, false);
        }

        void SetIgnoreFromTagClass(otXmlElement tag, bool value)
        {
            string className = tag.GetAttr("class");
            if (className == null)
            {
                return;
            }

            if (mIgnoreRegex.IsMatch(className))
            {
                // Start tags add 1 and end tags subtract 1, giving the nesting depth of ignored
                // markup.
                mIgnoreWords += value ? 1 : -1;
            }
        }

        public virtual void HandleStartWord(IContentReader parser)
        {
            mCurrentWordHasTextToCount = false;
        }

        public virtual void HandleText(IContentReader parser, string text)
        {
            if (mIgnoreWords == 0)
            {
                mCurrentWordHasTextToCount = true;
            }
        }

        public virtual void HandleEndWord(IContentReader parser)
        {
            if (!mWaitingForContextStart)
            {
                if ((mIgnoreWords == 0) || (mCurrentWordHasTextToCount))
                {
                    // The target is the hit's word count within its verse, or its approximate word
                    // count within its block.
                    long modifiedWordCount = mSearchResultLocation.IsWordCountForVerse() ? mSearchResultLocation.GetSearchResultsWordCountInVerse() : mSearchResultLocation.GetApproximateWordCountInBlock();
                    if (mFilteredWordCount == modifiedWordCount)
                    {
                        // For example, suppose a verse starts with a verse number inside a vnum
                        // span, followed by "In the beginning". With a target of 2, the number is
                        // skipped by the filtered count but raw-counted as 0, and "beginning"
                        // matches with a raw count of 3.
                        mConvertedLocation = otEPubWordLocation.CreateWithBlockIdAndWordCount(mSearchResultLocation.GetProductId(), mCurrentBlockId, mCurrentWordCount);
                        parser.CancelParsing();
                    }

                    // The filtered counter goes up after the comparison, so a target of 0 matches
                    // the first counted word.
                    ++mFilteredWordCount;
                }
            }

            // Every word advances the raw count, including ignored words and words before the
            // context start.
            ++mCurrentWordCount;
        }

        public virtual void HandleWhitespace(IContentReader parser, string text)
        {
        }

        public virtual void HandlePunctuation(IContentReader parser, string text)
        {
        }
        #endregion
    }
}
