/*
 * Renders the HTML for a range of blocks and adds, per block, a script call that lists each word's
 * character start and length within that block. Create parses from word 0 of the first block up to
 * word 0 of the block after the last one, or with no end location when there is no next block. The
 * overridden handlers update character offsets before passing events on to the base writer.
 * HandleStartTag flushes the buffered word data when a new block begins, and Create or
 * GetTextFragment flush the data for the final block.
 */
using System;
using core.sybeTor.ePub.contentParsing.filters;
using core.sybeTor.ePub.contentParsing.readers;
using core.sybeTor.ePub.index;
using core.sybeTor.ePub.util;
using core.sybeTor.library;
using core.talleVia.types;
using core.talleVia.xml.sax2.nodes;
using core.sybeTor.location;
using core.talleVia.exception;

namespace core.sybeTor.ePub.contentParsing.writers
{
    internal class otWebViewFragment : otWebViewFragmentBase
    {
        // **************************************************
        #region Members we need to initialize
        // **************************************************
        protected long mCurrentBlockId;
        /// <summary>
        /// Running count of characters from text, whitespace and punctuation events since the
        /// current block began.
        /// </summary>
        protected int mCharacterOffsetInBlock;
        protected int mCharacterOffsetAtStartOfCurrentWord;
        /// <summary>
        /// Buffer of "[start,length]," entries for the current block, emptied by WriteWordData.
        /// </summary>
        protected otMutableString mWordData;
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

        public static otString Create(long productId, long firstBlockInSection, long lastBlockInSection)
        {
            otEPubResource book = otLibrary.Instance().GetMainEPubFromProductId(productId);
            if (book == null)
            {
                // Unlike the search writers, which return null or an empty value, a missing book
                // or block index raises an otException here.
                throw new otException("No otPub found!");
            }

            // main part
            otEPubBlockIndex blockIndex = book.GetBlockIndex();
            if (blockIndex == null)
            {
                throw new otException("otPub doesn't have a block index?");
            }

            otEPubWordLocation startLocation = otEPubWordLocation.CreateWithBlockIdAndWordCount(productId, firstBlockInSection, 0);


            otEPubWordLocation endLocation = null;
            otEPubBlockElement block = blockIndex.GetBlockWithBlockId(lastBlockInSection);
            if (block != null)
            {
                // wrap to next block
                block = blockIndex.GetNextBlock(block);
            }

            if (block != null)
            {
                endLocation = otEPubWordLocation.CreateWithBlockIdAndWordCount(productId, block.GetBlockId(), 0);
            }
            else
            {
                // With no next block, or an unknown last block, the end location is null.
                endLocation = null;
            }

            otPubContentReaderBase contentReader = otPubContentReaderBase.CreateContentReaderForOTPub(book);
            var filter = new otContentWordRange(startLocation, endLocation);
            var writer = new otWebViewFragment();

            filter.Parse(contentReader, writer);
            // Flushes the word data of the last block, since no later block tag triggers it.
            writer.WriteWordData();
            // Copies the base class's output buffer directly instead of calling GetTextFragment,
            // so this flush happens only once.
            otString result = otString.CreateString(writer.mStringBuilder);
            writer = null;
            contentReader = null;
            endLocation = null;
            return (result);
        }

        public otWebViewFragment()
            : base()
        {
            mWordData = otMutableString.CreateMutableString();
            mCurrentBlockId = -1;
            mCharacterOffsetInBlock = 0;
            mCharacterOffsetAtStartOfCurrentWord = 0;
        }

        // **************************************************
        #endregion
        // **************************************************
        #region Public Methods
        // **************************************************
        public override string GetTextFragment()
        {
            // The flush is needed before reading the output. Calling this again adds nothing,
            // because WriteWordData clears the buffer.
            WriteWordData();
            return (base.GetTextFragment());
        }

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

        public override void HandleStartTag(IContentReader parser, otXmlElement tag)
        {
            String blockIdAttr = tag.GetAttr("data-block_id");
            if (blockIdAttr != null)
            {
                long newBlockId = otStringExtensions.ToINT64(otString.StringWithWChars(blockIdAttr));
                // Ids of 0 or less, and repeats of the current id, are ignored, so a block spread
                // over several tagged elements keeps one offset sequence.
                if ((newBlockId > 0) && (newBlockId != mCurrentBlockId))
                {
                    if (mCurrentBlockId > 0)
                    {
                        // Word data from before the first valid block is not flushed here, and its
                        // entries go out with the first block's id.
                        WriteWordData();
                    }

                    mCurrentBlockId = newBlockId;
                    mCharacterOffsetInBlock = 0;
                    mCharacterOffsetAtStartOfCurrentWord = 0;
                }
            }

            base.HandleStartTag(parser, tag);
        }

        protected virtual void WriteWordData()
        {
            if (mWordData.Length() > 0)
            {
                // Writes the pushWords call with the block id and the buffered entries. The last
                // entry keeps its trailing comma.
                mStringBuilder.AppendFormat("<script type=\"text/javascript\">BiblePlus.WordData.pushWords(%1$lli, [%2$@]);</script>", mCurrentBlockId, mWordData.ToPlatformString());
                mWordData.Clear();
            }
        }

        public override void HandleStartWord(IContentReader parser)
        {
            // Marks where the word starts, so whitespace or punctuation events before the word are
            // not part of its length.
            mCharacterOffsetAtStartOfCurrentWord = mCharacterOffsetInBlock;
            base.HandleStartWord(parser);
        }

        public override void HandleEndWord(IContentReader parser)
        {
            mWordData.Append("[");
            mWordData.AppendInt32(mCharacterOffsetAtStartOfCurrentWord);
            mWordData.Append(",");
            // For example, in a block starting "In the", "In" gives "[0,2],". After one whitespace
            // character, "the" gives "[3,3],".
            mWordData.AppendInt32(mCharacterOffsetInBlock - mCharacterOffsetAtStartOfCurrentWord);
            mWordData.Append("],");

            base.HandleEndWord(parser);
        }

        public override void HandleText(IContentReader parser, string text)
        {
            _pushTextEvent(text);
            base.HandleText(parser, text);
        }

        public override void HandleWhitespace(IContentReader parser, string text)
        {
            _pushTextEvent(text);
            base.HandleWhitespace(parser, text);
        }

        public override void HandlePunctuation(IContentReader parser, string text)
        {
            _pushTextEvent(text);
            base.HandlePunctuation(parser, text);
        }

        #endregion

        /// <summary>
        /// Called before the base handler for text, whitespace and punctuation, so offsets advance
        /// for every event.
        /// </summary>
        protected virtual void _pushTextEvent(String text)
        {
            // Offsets count raw characters before XML escaping, so "&" counts as 1 even though
            // "&amp;" is written.
            mCharacterOffsetInBlock += (text != null) ? text.Length : 0;
        }

    }
}
