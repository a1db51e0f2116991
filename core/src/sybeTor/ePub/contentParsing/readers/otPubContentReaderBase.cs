using System;
using System.Linq;

using core.talleVia.prideDexs;
using core.talleVia.xml.sax2;
using core.talleVia.xml.sax2.nodes;
using core.talleVia.@file;
using core.talleVia.types;
using core.talleVia.util;
using core.sybeTor.ePub.contentParsing.filters;
using core.sybeTor.ePub.contentParsing.util;
using core.sybeTor.ePub.index;

namespace core.sybeTor.ePub.contentParsing.readers
{
    /// <summary>
    /// Shared base for publication readers: it rebuilds the tag context in front of the chapter and
    /// resolves links against the chapter's location, leaving the handling of tags and text to
    /// subclasses.
    /// </summary>
    internal abstract class otPubContentReaderBase : otObject, ISaxReaderDelegate, IContentReader
    {
        protected IContentFilter mDelegate;
        protected otCoreSaxReader mCoreReader;
        protected long mProductId;
        protected bool mIsCancelled;
        private Uri mBaseUri;

        // Factory to create the right type of parser given the file
        public static otPubContentReaderBase CreateContentReaderForOTPub(otEPubResource resource)
        {
            long productId = resource.GetProductId();
            otEPubDRMWordIdIndex drmIndex = resource.GetDRMWordIdIndex();
            // A resource with a DRM word id index needs the reader that can handle encrypted
            // words; all others get the plain one.
            if (drmIndex != null)
            {
                return new otPubDRMContentReader(productId, drmIndex);
            }
            else
            {
                return new otPubContentReader(productId);
            }
        }

        // Constructor
        public otPubContentReaderBase(long productId)
        {
            this.mCoreReader = null;
            this.mDelegate = null;

            this.mProductId = productId;
            this.mBaseUri = null;
            this.mIsCancelled = false;
        }

        public virtual long GetProductId()
        {
            return this.mProductId;
        }

        /*
        Utility
        */

        public virtual String ResolveUri(String relativeUri)
        {
            Uri relURI = new Uri(relativeUri, UriKind.RelativeOrAbsolute);
            // Absolute links come back unchanged; only relative ones are combined with the base.
            if (relURI.IsAbsoluteUri)
            {
                return relURI.AbsoluteUri;
            }
            else
            {
                return new Uri(this.mBaseUri, relURI).AbsoluteUri.Substring(18);
            }
        }

        /*
        IContentReader
        */

        // Start parsing
        public virtual void StartParsing(otFile stream, IContentFilter parserDelegate, otStack<otXmlElement> withTagContext, String baseUri)
        {
            this.mDelegate = parserDelegate;
            // A temporary scheme turns the plain resource path into an absolute Uri so relative
            // links can be combined with it.
            this.mBaseUri = new Uri("ot-tmp-content:///" + baseUri);

            // Create a stream for the current resource
            // This is unnormal, but we can put XML tags into the stream here which represent the current document context (this way we can run a filter at the chapter level)
            otMutableString entDTD = otMutableString.CreateMutableString(otCoreSaxReader.XHtmlEntityDTD);

            IReadStream your_stream;
            // Each context tag's start tag is written ahead of the content in stack order, so the
            // chapter is parsed inside its enclosing elements. Their matching end tags are never
            // added.
            if (withTagContext != null)
            {
                // We will "push" tags on the stream to build context for parsing by pushing the tags to the start of the stream
                otArray<otXmlElement> tagArray = withTagContext.ToArray();
                // An empty or missing array adds no context, which leaves only the entity
                // declarations.
                int tagArrayLen = (tagArray != null ? tagArray.Length() : 0);

                for (int i = 0; i < tagArrayLen; i++)
                {
                    otXmlElement tag = tagArray.GetAt(i);
                    tag.AppendStartTagString(entDTD);
                }
            }
            your_stream = new otTagContextStream(stream, entDTD.ToPlatformString());
            entDTD = null;

            // Now we can start parsing. Our stream will put XML tags during parsing, but we will handle filtering for our context
            this.mCoreReader = new otCoreSaxReader();
            this.mCoreReader.StartParsing(your_stream, this);
            this.mCoreReader = null;

            // No more references to the file stream please
            your_stream = null;
            // Clearing the base after the parse stops a later ResolveUri from using this chapter's
            // location.
            this.mBaseUri = null;

            // No more references
            this.mDelegate = null;
        }

        // Cancel the parsing pass
        public virtual void CancelParsing()
        {
            this.mCoreReader.CancelParsing();
            // The flag lets tagger callbacks that are still pending stop forwarding events once
            // the core reader has been cancelled.
            this.mIsCancelled = true;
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
        public abstract void DidStartTag(otCoreSaxReader parser, otXmlElement tag);

        // Did end tag
        public abstract void DidEndTag(otCoreSaxReader parser, otXmlElement tag);
        
        // Did find text
        public abstract void DidFindText(otCoreSaxReader parser, String text);
    }
}
