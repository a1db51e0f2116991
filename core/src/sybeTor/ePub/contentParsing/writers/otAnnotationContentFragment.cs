/*
 * Extracts a short plain-text excerpt of a book, starting at a given word location. Create walks
 * the block index to find an end location somewhat past totalWords, then runs a word-range filter
 * over the book's content with a new instance as the writer. The handlers append words, using a
 * depth count to skip text inside nested footnote, verse-number and drop-cap elements. They also
 * tally numeric words separately and cancel parsing once enough words have been copied.
 * GetTextFragment then normalizes the collected text.
 */
using System;
using System.Linq;

using core.talleVia.prideDexs;
using core.sybeTor.ePub.contentParsing.readers;
using core.sybeTor.ePub.contentParsing.filters;
using core.talleVia.types;
using core.talleVia.exception;
using core.talleVia.xml.sax2.nodes;
using System.Text.RegularExpressions;
using core.talleVia.util;
using core.sybeTor.util;
using core.sybeTor.ePub.util;
using core.sybeTor.ePub.index;
using core.sybeTor.ePub.contentParsing;
using core.sybeTor.library;
using core.sybeTor.location;
using core.talleVia.xml;
using core.talleVia.logging;
using core.talleVia.text;

namespace core.sybeTor.ePub.contentParsing.writers
{
    class otAnnotationContentFragment : otObject, IContentWriter
    {
        protected otMutableString mStringBuilder;
        protected int mTotalWords;
        protected int mWordsRemaining;
        protected bool mCopiedTextInWord;
        protected int mNumbersCount;
        protected int mIgnoreSearchWords;
        protected otRegex mIgnoreRegex;

        public static otAnnotationContentFragment Create(long productId, otEPubWordLocation start, int totalWords)
        {

            if (start == null)
            {
                throw new otException("missing start location!");
            }

            // Holds the start's word position inside its block, used as the offset into the first
            // block; every later block is entered at zero.
            long numWordsLeftInBlock = start.GetWordCountInBlock();

            otEPubWordLocation endWordLocation = otEPubWordLocation.CreateFromCopy(start);

            otEPubResource epub = otLibrary.Instance().GetMainEPubFromProductId(productId);
            if (epub == null)
            {
                throw new otException("Missing book!");
            }

            otEPubBlockIndex blockIndex = epub.GetBlockIndex();

            // The end is placed ten words past totalWords; the writer only counts words whose text
            // it copies, so numbers and skipped elements inside the range use up part of this
            // margin.
            long wordsLeftToFind = totalWords + 10;

            int blockOffset = 0;

            // Example: start at word 5 of a 20-word block with totalWords 10, so 20 words to find;
            // 5+20 exceeds 20, so 15 are taken from this block and 5 remain, and if the next block
            // has 30 words, 0+5 fits and the end is set in that block.
            while (wordsLeftToFind > 0)
            {
                otEPubBlockElement currentBlock = blockIndex.GetBlockWithBlockId(start.GetBlockId() + blockOffset);
                // A missing block ends the search; if it is the start's own block, no end is set
                // and the end stays equal to the start.
                if (currentBlock == null)
                {
                    // The book ran out first, so the range ends after the last word of the last block.
                    if (blockOffset > 0)
                    {
                        otEPubBlockElement lastBlock = blockIndex.GetBlockWithBlockId(start.GetBlockId() + blockOffset - 1);
                        otEPubWordLocation lastEndWordLocation = otEPubWordLocation.CreateFromCopy(start);
                        lastEndWordLocation.SetBlockIdAndWordCountInBlock(start.GetBlockId() + blockOffset - 1, lastBlock.GetNumWordsInBlock() + 1);
                        endWordLocation.SetWordLocation(lastEndWordLocation);
                    }
                    break;
                }

                // The remaining words fit in this block, so the end is set here and the loop ends.
                if (numWordsLeftInBlock + wordsLeftToFind <= currentBlock.GetNumWordsInBlock())
                {
                    otEPubWordLocation copyEndWordLocation = otEPubWordLocation.CreateFromCopy(start);
                    copyEndWordLocation.SetBlockIdAndWordCountInBlock(start.GetBlockId() + blockOffset, numWordsLeftInBlock + wordsLeftToFind + 1);

                    endWordLocation.SetWordLocation(copyEndWordLocation);

                    copyEndWordLocation = null;

                    wordsLeftToFind = 0;

                }
                else
                {
                    // Otherwise consume the words of this block after the current position and
                    // continue at the start of the next block.
                    wordsLeftToFind -= currentBlock.GetNumWordsInBlock() - numWordsLeftInBlock;
                    numWordsLeftInBlock = 0;
                    ++blockOffset;
                }


            }

            otPubContentReaderBase contentParser = otPubContentReaderBase.CreateContentReaderForOTPub(epub);
            otContentWordRange filter = new otContentWordRange(start, endWordLocation);

            otAnnotationContentFragment fragment = new otAnnotationContentFragment(totalWords);
            // Parsing drives the handlers below and may stop early through CancelParsing; the
            // caller reads the text and the number count from the returned fragment.
            filter.Parse(contentParser, fragment);

            contentParser = null;


            return fragment;
        }


        protected otAnnotationContentFragment(int totalWords)
        {
            mCopiedTextInWord = false;
            mTotalWords = totalWords;
            mWordsRemaining = totalWords;
            mNumbersCount = 0;
            mIgnoreSearchWords = 0;

            // Matches footnote, vnum or drop-cap as whole tokens anywhere in the class attribute,
            // so "p vnum" matches but "vnumx" does not.
            mIgnoreRegex = new otRegex("\\b(?:footnote|vnum|drop-cap)\\b");

            mStringBuilder = otMutableString.CreateMutableString();
        }

        virtual public int GetNumberOfNumbers()
        {
            return mNumbersCount;
        }

        virtual public void HandleStartTag(IContentReader parser, otXmlElement tag)
        {
            SetIgnoreFromTagClass(tag, true);
        }

        virtual public void HandleEndTag(IContentReader parser, otXmlElement tag)
        {
            SetIgnoreFromTagClass(tag, false);
        }

        virtual protected void SetIgnoreFromTagClass(otXmlElement tag, bool value)
        {
            String cssClass = tag.GetAttr("class");
            if (cssClass == null)
            {
                return;
            }
            if (mIgnoreRegex.IsMatch(cssClass))
            {
                // A depth count rather than a flag, so nested ignored elements stay ignored until
                // every matching element has closed; balance relies on each end-tag event carrying
                // the same class as its start tag.
                mIgnoreSearchWords += value ? 1 : -1;

            }
        }

        virtual public void HandleStartWord(IContentReader parser)
        {
            // Each word starts with a space; runs of spaces from words and whitespace events are
            // collapsed in GetTextFragment.
            mStringBuilder.Append(" ");
            mCopiedTextInWord = false;
        }

        virtual public void HandleText(IContentReader parser, String textStr)
        {
            textStr = _cleanupText(textStr);

            otString text = (textStr != null && textStr.Length > 0) ? otString.StringWithWChars(textStr) : null;


            // Text is copied only outside ignored elements, while words remain, and when it is not
            // a number; numbers are counted even inside ignored elements or after the word limit.
            if (mIgnoreSearchWords == 0 && mWordsRemaining > 0 && text != null && !text.IsNumber())
            {
                mStringBuilder.Append(textStr);
                mCopiedTextInWord = true;
                return;
            }
            else if (text != null && text.IsNumber())
            {
                ++mNumbersCount;
            }
        }

        virtual public void HandleEndWord(IContentReader parser)
        {
            if (mCopiedTextInWord)
            {
                // Only words that contributed text use up the budget; with totalWords 3, parsing
                // is cancelled at the end of the third copied word.
                if (--mWordsRemaining <= 0)
                {
                    parser.CancelParsing();
                }
            }
        }

        virtual public otString GetTextFragment()
        {
            // Removes zero-width space, non-joiner and joiner characters and collapses whitespace
            // runs to one space, writing the result back into the builder, so repeated calls
            // return the same text.
            mStringBuilder.TrimWhitespace();
            mStringBuilder.Strcpy(_cleanupText(mStringBuilder.ToPlatformString()));
            return mStringBuilder.ToOTString();
        }

        private static String _cleanupText(String text)
        {
            text = Regex.Replace(text, @"[\u200B\u200C\u200D]", String.Empty);
            text = Regex.Replace(text, @"\s+", " ");
            return text;
        }

        virtual public void HandleWhitespace(IContentReader parser, String text)
        {
            if (mIgnoreSearchWords == 0 && text != null)
            {
                mStringBuilder.Append(" ");
            }
        }
        /// <summary>
        /// Punctuation reported as its own event is not copied.
        /// </summary>
        virtual public void HandlePunctuation(IContentReader parser, String text)
        {
        }
    }
}
