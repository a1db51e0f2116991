using System;

using core.talleVia.prideDexs;
using core.talleVia.xml.sax2;
using core.talleVia.xml.sax2.nodes;
using core.talleVia.@file;
using core.talleVia.types;
using core.sybeTor.ePub.contentParsing.filters;
using core.sybeTor.ePub.contentParsing.util;

namespace core.sybeTor.ePub.contentParsing.readers
{
    /// <summary>
    /// Passes markup straight through to the filter: every text run is sent as text inside a word,
    /// with no word splitting, event queue or link resolving.
    /// </summary>
    internal class otHtmlContentReader : otObject, ISaxReaderDelegate, IContentReader
    {
        protected IContentFilter mDelegate;
        protected otCoreSaxReader mCoreReader;

        // Constructor
        public otHtmlContentReader()
        {
            this.mCoreReader = null;
            this.mDelegate = null;
        }

        /*
        IContentReader
        */

        // Start parsing
        public virtual void StartParsing(String content, IContentFilter parserDelegate)
        {
            this.mDelegate = parserDelegate;

            // Create a stream for the current resource
            otMutableString entDTD = otMutableString.CreateMutableString(otCoreSaxReader.XHtmlEntityDTD);
            // The entity declarations go in front of the content so named character entities can
            // be resolved while parsing.
            IReadStream stream = new otTagContextStream(new otMemoryStream(otString.StringWithWChars(content)), entDTD.ToPlatformString());
            entDTD = null;

            // Now we can start parsing. Our stream will put XML tags during parsing, but we will handle filtering for our context
            this.mCoreReader = new otCoreSaxReader();
            // Runs synchronously; the filter gets every event before this call returns.
            this.mCoreReader.StartParsing(stream, this);
            // Clearing the reader after parsing means CancelParsing only works while parsing is
            // under way; outside that it dereferences null.
            this.mCoreReader = null;

            // No more references to the file stream please
            stream = null;

            // No more references
            this.mDelegate = null;
        }

        // Cancel the parsing pass
        public virtual void CancelParsing()
        {
            // Only valid during StartParsing, from inside a callback, since mCoreReader is null at
            // any other time.
            this.mCoreReader.CancelParsing();
        }
        
        /*
        ISaxReaderDelegate
        */
        
        // Did start document
        public virtual void DidStartDocument(otCoreSaxReader parser)
        {
            this.mDelegate.DidStartDocument(this);
        }

        // Did end document
        public virtual void DidEndDocument(otCoreSaxReader parser)
        {
            this.mDelegate.DidEndDocument(this);
        }

        // Parser error
        public virtual void ParserError(String errorMessage)
        {
        }

        // Did find comment
        public virtual void DidFindComment(otCoreSaxReader parser, String comment)
        {
            // We don't do comments at this level, we leave it up to the app to handle that
        }

        // Did find CData
        public virtual void DidFindCData(otCoreSaxReader parser, String text)
        {
            // We don't do CData at this level, we leave it up to the app to handle that
        }

        // Did start tag
        public virtual void DidStartTag(otCoreSaxReader parser, otXmlElement tag)
        {
            this.mDelegate.DidStartTag(this, tag);
        }

        // Did end tag
        public virtual void DidEndTag(otCoreSaxReader parser, otXmlElement tag)
        {
            this.mDelegate.DidEndTag(this, tag);
        }
        
        // Did find text
        public virtual void DidFindText(otCoreSaxReader parser, String text)
        {
            // Raw text is forwarded as is, so a filter sees no word start or end events from this
            // reader.
            this.mDelegate.DidFindTextInWord(this, text);
        }
    }
}
