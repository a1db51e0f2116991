using System;
using System.Collections.Generic;
using System.Linq;

using core.talleVia.prideDexs;
using core.talleVia.xml.sax2;
using core.talleVia.xml.sax2.nodes;
using core.talleVia.@file;
using core.talleVia.types;
using core.talleVia.util;
using core.sybeTor.ePub.contentParsing.filters;
using core.sybeTor.ePub.contentParsing.util;
using core.evdaTix.builder;

namespace core.sybeTor.ePub.contentParsing.readers
{
    /// <summary>
    /// Splits text into words, whitespace and punctuation. Tags that arrive while a word is open
    /// are held and replayed once the word is finished, so a filter never gets tag events between
    /// the start and end of a word.
    /// </summary>
    internal class otPubContentReader : otPubContentReaderBase, otLinguisticTaggerDelegate
    {
        protected otLinguisticTagger mWordTagger;
        protected bool mPushEventsToReplayQueue;
        protected otMutableArray<otXmlContentEvent> mEventReplayQueue;
        protected otMutableString mCurrentWord;

        // Constructor
        public otPubContentReader(long productId)
            : base(productId)
        {
            this.mWordTagger = null;
            this.mCurrentWord = otMutableString.CreateMutableString();
            this.mEventReplayQueue = new otMutableArray<otXmlContentEvent>();
        }

        // Did start doc
        public override void DidStartDocument(otCoreSaxReader parser)
        {
            this.mWordTagger = new otLinguisticTagger();
            this.mWordTagger.SetDelegate(this);
            // The tagging sequence is started before the filter hears that the document has
            // started, so text can be tagged as soon as it arrives.
            this.mWordTagger.BeginStringTaggingSequence();

            this.mPushEventsToReplayQueue = false;
            
            base.DidStartDocument(parser);
        }

        // Did end doc
        public override void DidEndDocument(otCoreSaxReader parser)
        {
            // Cleanup
            this.mWordTagger.EndStringTaggingSequence();
            this.mWordTagger = null;

            base.DidEndDocument(parser);
        }

        // Did start tag
        public override void DidStartTag(otCoreSaxReader parser, otXmlElement tag)
        {
            _processStartTag(this, tag, false);
        }

        protected virtual void _processStartTag(otPubContentReader parser, otXmlElement tag, bool fromReplay)
        {
            if (!fromReplay)
            {
                // If this is a word break element then we must close the word tagger
                if (evdaTix.builder.evdaTix.IsWordBreakElement(tag))
                {
                    this.mWordTagger.EndStringTaggingSequence();
                }

                // If this is a block element we must drain the event replay queue
                if (evdaTix.builder.evdaTix.IsBlockElement(tag))
                {
                    this.DrainEventQueue();
                }
            }

            // Only forward the start tag if the word tagger has not started a sequence. A start tag would find us outside the context of a word so we queue them up and replay them later on
            if (!fromReplay)
            {
                // Restart the tagging sequence after a word break element
                if (evdaTix.builder.evdaTix.IsWordBreakElement(tag))
                {
                    this.mWordTagger.BeginStringTaggingSequence();
                }
                
                // Only forward the start tag if the word tagger has not started a sequence. A start tag would find us outside the context of a word so we queue them up and replay them later on
                if (this.mPushEventsToReplayQueue || this.mEventReplayQueue.Length() > 0)
                {
                    this.mEventReplayQueue.Append(otXmlContentEvent.DidStartTagEvent(tag));
                }
                else
                {
                    mDelegate.DidStartTag(parser, tag);
                }
                return;
            }
            mDelegate.DidStartTag(parser, tag);
        }

        // Did end tag
        public override void DidEndTag(otCoreSaxReader parser, otXmlElement tag)
        {
            _processEndTag(this, tag, false);
        }

        protected virtual void _processEndTag(otPubContentReader parser, otXmlElement tag, bool fromReplay)
        {
            if (!fromReplay)
            {
                // Queue the end tag while a word is in progress or events are still pending
                if (this.mPushEventsToReplayQueue || this.mEventReplayQueue.Length() > 0)
                {
                    this.mEventReplayQueue.Append(otXmlContentEvent.DidEndTagEvent(tag));
                }
                else
                {
                    // A verse marker restarts tagging only when its end tag is forwarded directly.
                    // Queued verse end tags, which go through replay, do not restart it.
                    if ((!fromReplay) && (tag.GetAttr("data-verse") != null))
                    {
                        // A verse boundary restarts the tagging sequence
                        this.mWordTagger.EndStringTaggingSequence();
                        this.mWordTagger.BeginStringTaggingSequence();
                    }

                    mDelegate.DidEndTag(parser, tag);
                }
                return;
            }

            mDelegate.DidEndTag(parser, tag);
        }

        // Did find text
        public override void DidFindText(otCoreSaxReader parser, String text)
        {
            // Collect words until the tagger decides we have a chunk
            otString textString = otString.CreateString(text);

            // Use the tagger to collect words, once we have a word call our delegate didFindTextInWord()
            this.mWordTagger.TagString(textString);
            textString = null;
        }

        // Drain the event queue
        protected virtual void DrainEventQueue()
        {
            // The count is taken once, and replayed events never add to the queue because the
            // fromReplay path skips it, so the loop sees a fixed set.
            int eventCount = mEventReplayQueue.Length();
            for (int i = 0; i < eventCount; i++)
            {
                otXmlContentEvent event_ = mEventReplayQueue.GetAt(i);
                otXmlElement tagData = event_.TagData();
                switch (event_.EventType())
                {
                    case otXmlContentEventType.eDidStartTag:
                        this._processStartTag(this, tagData, true);
                        break;
                    case otXmlContentEventType.eDidEndTag:
                        this._processEndTag(this, tagData, true);
                        break;
                }
            }

            // Restart the replay queue
            mEventReplayQueue.Clear();
        }

        /*
        otLinguisticTaggerDelegate
        */

        // Did start word
        public virtual void DidStartWordAtOffsetInString(otLinguisticTagger tagger, int offset, otString str, otDictionary userInfo)
        {
            // A non-negative offset means the tagger has reached this point in the text, so held
            // tags that come before it are replayed first. A negative offset leaves them queued.
            if (offset >= 0)
            {
                this.DrainEventQueue();
            }

            // Queued events are still drained after a cancel; only the new token is dropped.
            if (mIsCancelled)
            {
                return;
            }

            this.mDelegate.DidStartWord(this);

            // Start pushing events to our replay queue until the end of the word
            this.mPushEventsToReplayQueue = true;
        }

        // Did find text in word
        public virtual bool DidFindTextInWordAtOffsetInString(otLinguisticTagger tagger, otString text, int offset, otString str, otDictionary userInfo)
        {
            if (offset >= 0)
            {
                this.DrainEventQueue();
            }

            if (mIsCancelled)
            {
                // Returning false once cancelled tells the tagger this text was not taken.
                return false;
            }

            this.mDelegate.DidFindTextInWord(this, text.ToPlatformString());

            return true;
        }

        // Did end word
        public virtual void DidEndWordAtOffsetInString(otLinguisticTagger tagger, otString word, int offset, otString str, otMutableArray<otDictionary> userInfo)
        {
            if (offset >= 0)
            {
                this.DrainEventQueue();
            }

            if (mIsCancelled)
            {
                return;
            }

            this.mDelegate.DidEndWord(this);

            // Quit pushing events to our replay queue at the end of the word
            this.mPushEventsToReplayQueue = false;
        }

        // Did find whitespace
        public virtual void DidFindWhitespaceAtOffsetInString(otLinguisticTagger tagger, otString whitespace, int offset, otString str, otDictionary userInfo)
        {
            if (offset >= 0)
            {
                this.DrainEventQueue();
            }

            if (mIsCancelled)
            {
                return;
            }

            this.mDelegate.DidFindWhitespace(this, whitespace.ToPlatformString());
        }

        // Did find punctuation
        public virtual void DidFindPunctuationAtOffsetInString(otLinguisticTagger tagger, otString punctuation, int offset, otString str, otDictionary userInfo)
        {
            if (offset >= 0)
            {
                this.DrainEventQueue();
            }

            if (mIsCancelled)
            {
                return;
            }

            this.mDelegate.DidFindPunctuation(this, punctuation.ToPlatformString());
        }

        // Text for decrypt word id
        public virtual otString TextForDecryptWordId(otLinguisticTagger tagger, int wordId, otString str, otDictionary userInfo)
        {
            // This reader has no DRM index and so supplies no decrypted word text.
            return null;
        }
    }
}
