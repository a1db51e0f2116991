/*
 * Builds an HTML snippet that shows the first search hit of a result set in context, with every
 * matched hit word wrapped in a mark element. Create picks a content filter: either a whole verse,
 * or a word range that starts at the hit's verse or block. It then drives the parser's tag, word
 * and text events into this writer. The writer counts words per block and per verse, skipping
 * words that lie wholly inside footnote, verse-number or chapter-number markup, so it can match
 * each word against the remaining hits. In context mode nothing is written until the first hit
 * word. The enclosing start tags collected until then are replayed, and parsing is cancelled once
 * the word limit is reached and no hits remain.
 */
using System;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.xml.sax2.nodes;
using core.talleVia.util;
using core.sybeTor.ePub.contentParsing.filters;
using core.sybeTor.ePub.contentParsing.readers;
using core.sybeTor.location;
using core.sybeTor.library;

namespace core.sybeTor.ePub.contentParsing.writers
{
    internal class otSearchHitFragment : otObject, IContentWriter
    {
        // **************************************************
        #region Members we need to initialize
        // **************************************************
        protected otMutableString mStringBuilder;
        /// <summary>
        /// While true, no text is written and start tags are only collected. It turns false at the
        /// first matched hit word, or is set false up front when a whole verse is copied.
        /// </summary>
        protected bool mWaitingForContext;
        /// <summary>
        /// Open non-img tags seen while waiting. When output begins they are written as start tags,
        /// so the snippet keeps its enclosing markup.
        /// </summary>
        protected otStack<otXmlElement> mContextStack;
        /// <summary>
        /// Counts only words ended after output began. It is compared against mLimitWords, where 0
        /// means no limit.
        /// </summary>
        protected int mIncludedWords;
        protected int mLimitWords;
        /// <summary>
        /// Nesting depth of open tags whose class matches mIgnoreRegex. It is non-zero while inside
        /// such markup.
        /// </summary>
        protected int mIgnoreSearchWords;
        protected otRegex mIgnoreRegex;
        protected bool mCurrentWordHasTextToCount;

        protected bool mCurrentWordIsASearchHit;
        protected long mCurrentBlockId;
        /// <summary>
        /// Counts the counted words already ended in the current block, so while a word is being
        /// handled this is its zero-based index (the third word sees 2).
        /// </summary>
        protected long mWordCountInBlock;
        /// <summary>
        /// The same zero-based word index as mWordCountInBlock, but reset at each data-verse tag
        /// instead of each block.
        /// </summary>
        protected long mWordCountInVerse;
        protected otVerseLocation mCurrentVerse;
        /// <summary>
        /// Hits not yet matched. A matched hit is removed, so each hit marks at most one word, and
        /// the cancel check waits until this is empty.
        /// </summary>
        protected otMutableArray<otEPubSearchResultLocation> mSearchWordHits;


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

        public static string Create(otArray<otEPubSearchResultLocation> hits)
        {
            // With no hits there is nothing to locate, so an empty snippet is returned.
            if ((hits == null) || (hits.Length() == 0))
            {
                return ("");
            }

            // The book is chosen from the first hit's product id only.
            long productId = hits.GetAt(0).GetProductId();
            var book = otLibrary.Instance().GetMainEPubFromProductId(productId);
            if (book == null)
            {
                // shouldn't not happen
                return ("");
            }

            bool isBible = book.IsBible();
            var writer = new otSearchHitFragment(hits);
            var contentReader = otPubContentReaderBase.CreateContentReaderForOTPub(book);

            otEPubSearchResultLocation firstHit = hits.GetAt(0);
            otVerseLocation vLoc = firstHit.CreateVerseLocation();
            // Whole-verse mode: with mWaitingForContext false every event is written from the
            // start, and mLimitWords stays 0, so only the verse range filter bounds the output.
            if (ShouldCopyWholeVerse(vLoc, firstHit, isBible, true))
            {
                // do not wait for context
                writer.mWaitingForContext = false;
                var filter = new otContentVerseRange(vLoc, null);
                filter.Parse(contentReader, writer);
            }
            else
            {
                otEPubWordLocation wLoc = null;
                // Context mode: output starts at the first matched hit, and parsing stops after 20
                // written words once every hit has matched.
                writer.mWaitingForContext = true;
                writer.mLimitWords = 20;

                if (firstHit.IsWordCountForVerse())
                {
                    // A verse-relative hit starts parsing at the verse's word location, which
                    // keeps the verse word counter aligned with the hit's count.
                    wLoc = vLoc.CreateWordLocation();
                }
                else
                {
                    // A block-relative hit starts at word 0 of its block, so mWordCountInBlock
                    // counts from the block's first word.
                    wLoc = otEPubWordLocation.CreateWithBlockIdAndWordCount(productId, firstHit.GetBlockId(), 0);
                }

                var filter = new otContentWordRange(wLoc, null);
                filter.Parse(contentReader, writer);
            }

            string result = writer.GetTextFragment();
            writer = null;
            return result;
        }

        /// <summary>
        /// Returns true only for a Bible hit whose verse is known, has no component of 220 or more,
        /// and, when the verse has a word location, lies in the same block as the hit. For example,
        /// chapter 220 gives false, and a non-Bible book always gives false.
        /// </summary>
        private static bool ShouldCopyWholeVerse(otVerseLocation verseLoc, otEPubSearchResultLocation fromLocation, bool isBible, bool doNotIncludeSpecialMappingRange)
        {
            if (verseLoc == null)
            {
                return (false);
            }

            // footnote / crossrefs mapped as bigger verse numbers
            if (doNotIncludeSpecialMappingRange)
            {
                if (verseLoc.GetBook() >= 220 || verseLoc.GetChapter() >= 220 || verseLoc.GetVerse() >= 220)
                {
                    return (false);
                }
            }

            if (isBible)
            {
                otEPubWordLocation wLoc = verseLoc.GetWordLocation();
                // When the verse's block differs from the hit's block, the context path is used
                // instead of the whole verse.
                if ((wLoc != null) && (fromLocation != null) && (wLoc.GetBlockId() != fromLocation.GetBlockId()))
                {
                    return (false);
                }
            }



            return (isBible);
        }

        protected otSearchHitFragment(otArray<otEPubSearchResultLocation> hits)
            : base()
        {
            mStringBuilder = otMutableString.CreateMutableString();
            // Matches footnote, vnum or chapter-num as whole words anywhere in a class attribute
            // value.
            mIgnoreRegex = new otRegex(@"\b(?:footnote|vnum|chapter-num)\b");
            mIgnoreSearchWords = 0;
            mSearchWordHits = hits.CopyToMutableArray<otEPubSearchResultLocation>();
            // Matching in HandleStartWord scans linearly and stops at the first match, so
            // duplicate hits remove only one entry per word.
            mSearchWordHits.SortMostlySortedArray();
            mWaitingForContext = false;
            mContextStack = new otStack<otXmlElement>();

            mLimitWords = 0;
            mIncludedWords = 0;

            mCurrentVerse = null;
            mCurrentWordHasTextToCount = false;
            mCurrentWordIsASearchHit = false;
            mCurrentBlockId = -1;
            mWordCountInBlock = 0;
            mWordCountInVerse = 0;
        }

        #endregion
        // **************************************************
        #region Public Methods
        // **************************************************
        public virtual string GetTextFragment()
        {
            return (mStringBuilder.ToPlatformString());
        }

        // **************************************************
        #endregion
        // **************************************************
        #region Protected Methods
        // **************************************************

        // **************************************************
        #endregion
        // **************************************************
        #region IPubContentWriter Interface
        // **************************************************
        public virtual void HandleStartTag(IContentReader parser, otXmlElement tag)
        {
            // special tag handling
            SetIgnoreFromTagClass(tag, true);
            String dnrAttr = tag.GetAttr("data-block_id");
            if (dnrAttr != null)
            {
                // The block counter is reset only after a block has already been seen (id > 0).
                // The first block tag keeps any count from words before it.
                if (mCurrentBlockId > 0)
                {
                    mWordCountInBlock = 0;
                }

                // The block id is parsed as a 64-bit integer and compared with each hit's block id
                // in HandleStartWord.
                mCurrentBlockId = otStringExtensions.ToINT64(otString.StringWithWChars(dnrAttr));
            }


            dnrAttr = tag.GetAttr("data-verse");
            if (dnrAttr != null)
            {
                mCurrentVerse = null;
                mCurrentVerse = otVerseLocation.CreateFromInternalVerseReference(otString.StringWithWChars(dnrAttr));
                // Verse word counting restarts at each data-verse tag, matching hits that carry a
                // word count within the verse.
                mWordCountInVerse = 0;
            }

            if (tag.IsTagNamed("a"))
            {
                // The href is stripped before the tag is either written or pushed, so replayed
                // tags lose it too.
                tag.RemoveAttr("href");
            }

            if (mWaitingForContext)
            {
                // img tags are skipped here and in HandleEndTag alike, which keeps each push
                // paired with one pop.
                if (!tag.IsTagNamed("img"))
                {
                    mContextStack.Push(tag);
                }
            }
            else
            {
                // Once output has started, tags are written directly and the context stack is no
                // longer used.
                tag.AppendStartTagString(mStringBuilder);
            }
        }

        public virtual void HandleEndTag(IContentReader parser, otXmlElement tag)
        {
            SetIgnoreFromTagClass(tag, false);
            // Every end tag seen while waiting pops once, assuming the parser delivers balanced
            // tags after the start location.
            if (mWaitingForContext)
            {
                if (!tag.IsTagNamed("img"))
                {
                    mContextStack.Pop();
                }
            }
            else
            {
                tag.AppendEndTagString(mStringBuilder);
            }
        }

        protected virtual void SetIgnoreFromTagClass(otXmlElement tag, bool value)
        {
            string className = tag.GetAttr("class");
            if (className == null)
            {
                return;
            }

            if (mIgnoreRegex.IsMatch(className))
            {
                // Start tags add 1 and end tags subtract 1, so nested ignored elements are handled
                // as a depth count.
                mIgnoreSearchWords += value ? 1 : -1;
            }
        }

        public virtual void HandleStartWord(IContentReader parser)
        {
            mCurrentWordHasTextToCount = false;
            mCurrentWordIsASearchHit = false;

            for (int i = 0; i < mSearchWordHits.Length(); ++i)
            {
                otEPubSearchResultLocation hit = mSearchWordHits.GetAt(i);
                // A verse hit matches on verse plus word-in-verse. A block hit matches only on
                // block id plus word-in-block.
                bool hitFound = (((mCurrentVerse != null) && (hit.IsWordCountForVerse()) && mCurrentVerse.IsEqual(hit.GetVerseLocation()) && (hit.GetSearchResultsWordCountInVerse() == mWordCountInVerse)) ||
                    ((!hit.IsWordCountForVerse()) && (hit.GetBlockId() == mCurrentBlockId) && (hit.GetSearchResultsWordCountInBlock() == mWordCountInBlock)));

                if (hitFound)
                {
                    mCurrentWordIsASearchHit = true;
                    // Removing the hit and breaking out keeps the loop index valid and stops later
                    // words from matching the same hit.
                    mSearchWordHits.RemoveAt(i);
                    break;
                }
            }

            // The first hit word switches output on and writes the collected start tags before the
            // word's own text is handled.
            if ((mWaitingForContext) && (mCurrentWordIsASearchHit))
            {
                mWaitingForContext = false;
                otArray<otXmlElement> copiedData = mContextStack.ToArray();
                for (long i = 0; i < copiedData.Length(); ++i)
                {
                    otXmlElement tag = copiedData.GetAt(i);
                    tag.AppendStartTagString(mStringBuilder);
                }
            }
        }

        public virtual void HandleText(IContentReader parser, string text)
        {
            if (mIgnoreSearchWords == 0)
            {
                // Text outside ignored markup makes the word countable even if the word began
                // inside ignored markup.
                mCurrentWordHasTextToCount = true;
            }

            if (!mWaitingForContext)
            {
                if (mCurrentWordIsASearchHit)
                {
                    // Each text chunk of a hit word is wrapped separately, with the chunk passed
                    // into the %1$@ placeholder.
                    mStringBuilder.AppendFormat("<mark class='searchHit'>%1$@</mark>", text);
                }
                else
                {
                    mStringBuilder.Append(text); 
                }
            }
        }

        public virtual void HandleEndWord(IContentReader parser)
        {
            // A word is counted unless it lies wholly inside ignored markup, which keeps these
            // counts in line with the hits' counts.
            if ((mIgnoreSearchWords == 0) || (mCurrentWordHasTextToCount))
            {
                mWordCountInBlock += 1;
                mWordCountInVerse += 1;

                if (!mWaitingForContext)
                {
                    mIncludedWords += 1;
                }

                // For example, with a limit of 20 parsing stops at the 20th written word if all
                // hits are matched. If any hit is still pending it continues to the filter's end.
                if ((mLimitWords > 0) && (mIncludedWords >= mLimitWords) && (mSearchWordHits.Length() == 0))
                {
                    parser.CancelParsing();
                }
            }
        }

        public virtual void HandleWhitespace(IContentReader parser, string text)
        {
            // Whitespace and punctuation are neither counted nor matched. They are only copied
            // once output has started.
            if (!mWaitingForContext)
            {
                mStringBuilder.Append(text);
            }
        }

        public virtual void HandlePunctuation(IContentReader parser, string text)
        {
            if (!mWaitingForContext)
            {
                mStringBuilder.Append(text);
            }
        }

        #endregion
    }
}
