/*
 * Rebuilds HTML from content-parse events into mStringBuilder, which GetTextFragment returns as a
 * string. Each start tag goes through a rewrite step before it is written: links move from href to
 * data-href, and img src or video poster values that point inside the book become base64 data URIs
 * read from the book's directory. Tags, text, whitespace and punctuation are appended in the order
 * the reader reports them, so the output keeps the source's nesting. The word hooks are empty
 * here, which lets subclasses count words without changing what is written.
 */
using System;
using core.sybeTor.ePub.contentParsing.readers;
using core.sybeTor.ePub.util;
using core.sybeTor.library;
using core.talleVia.file;
using core.talleVia.image;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml.sax2.nodes;

namespace core.sybeTor.ePub.contentParsing.writers
{
    /// <summary>
    /// Writes parsed content back out as HTML for a web view. Text and punctuation are XML-escaped;
    /// whitespace is copied as is.
    /// </summary>
    internal class otWebViewFragmentBase : otObject, IContentWriter
    {
        // ***********************************
        #region Members we need to initialize
        // ***********************************

        protected otMutableString mStringBuilder;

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
        public otWebViewFragmentBase()
            : base()
        {
            mStringBuilder = otMutableString.CreateMutableString();
        }

        // ***********************************
        #endregion
        // ***********************************
        #region Public Methods
        // ***********************************
        public virtual string GetTextFragment()
        {
            return (mStringBuilder.ToPlatformString());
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
            // The reader is cast because only the base reader type offers ResolveUri and
            // GetProductId. Any other reader gives null, which turns off image and video
            // rewriting.
            var fileReader = parser as otPubContentReaderBase;

            if (tag.IsTagNamed("a"))
            {
                // Links are handled even without a file reader; relative URLs then remain
                // unresolved.
                ProcessHyperlinkTag(fileReader, tag);
            }
            else if ((fileReader != null) && (tag.IsTagNamed("img")))
            {
                ProcessImageTag(fileReader, tag);
            }
            else if((fileReader != null) && (tag.IsTagNamed("video")))
            {
                ProcessVideoTag(fileReader, tag);    
                
            }

            // The tag is written after processing so the rewritten attributes appear in the
            // output.
            tag.AppendStartTagString(mStringBuilder);
        }

        protected virtual void ProcessHyperlinkTag(otPubContentReaderBase fileReader, otXmlElement tag)
        {
            string linkToUrl = tag.GetAttr("href");
            // An a tag without href is written unchanged.
            if (linkToUrl == null)
            {
                return;
            }

            // An empty href is not resolved, but it is still moved to data-href as an empty value.
            if ((fileReader != null) && (linkToUrl.Length > 0))
            {
                linkToUrl = fileReader.ResolveUri(linkToUrl);
            }

            tag.RemoveAttr("href");
            // The link moves to data-href so the web view does not follow it directly, leaving
            // navigation to script.
            tag.SetAttr("data-href", linkToUrl);
        }

        protected virtual void ProcessVideoTag(otPubContentReaderBase fileReader, otXmlElement tag)
        {
            string sourceToUrl = tag.GetAttr ("poster");
            if (sourceToUrl == null)
            {
                return;
            }

            otString posterUrl = otString.StringWithWChars (sourceToUrl);
            // Only values starting with "http" are left alone. Any other poster is treated as a
            // file inside the book and inlined.
            if (!posterUrl.StartsWith ("http"))
            {
                otMutableString resolvedUrl = GetDataURIFromSource (fileReader, tag, posterUrl);
                // Null comes back when there is no document, when the book is not stored as a
                // directory, or when the file is missing. In those cases the poster keeps its
                // original value.
                if (resolvedUrl != null)
                {
                    tag.SetAttr ("poster", resolvedUrl.ToPlatformString());
                }
            }
        }

        protected virtual void ProcessImageTag(otPubContentReaderBase fileReader, otXmlElement imageTag)
        {
            // in base64 URIs
            otString source = otString.StringWithWChars(imageTag.GetAttr("src"));
            // The src attribute is XML-unescaped before path resolution. A missing src goes
            // through otString.StringWithWChars unchecked.
            if (!source.StartsWith("http"))
            {
                otString unescapedUrl = otStringUtilities.CreateStringByUnescapingEntitiesForXML(source);
                // Both XML and URL unescaping apply to the image path, first here and then inside
                // GetDataURIFromSource.
                otMutableString resolvedUrl = GetDataURIFromSource(fileReader, imageTag, unescapedUrl);
                if (resolvedUrl != null)
                {
                    // On a null result the original src is kept, so the image still points to its
                    // unresolved path.
                    imageTag.SetAttr("src", resolvedUrl.ToPlatformString());
                }
                unescapedUrl = null;
            }
        }

        protected virtual otMutableString GetDataURIFromSource(otPubContentReaderBase fileReader, otXmlElement tag, otString source)
        {
            // fileReader is used here without a null check. Within this class, image and video
            // processing is reached only when the reader is non-null.
            long productId = fileReader.GetProductId();
            otDocument document = otLibrary.Instance().GetDocumentFromProductId(productId);
            if (document == null)
            {
                return (null);
            }

            // Inlining works only for books stored as directories; other resource kinds leave the
            // URL unchanged.
            otDirectoryEPubResource rootResource = document.GetMainEPubResource() as otDirectoryEPubResource;
            if (rootResource == null)
            {
                return (null);
            }

            // URL escapes are decoded before the path is resolved and looked up, so "%20" in a
            // file name matches a real space.
            otMutableString unescapedUrl = otStringUtilities.CreateStringByUnescapingEntitiesForURL(source);
            string resolvedFilePath = fileReader.ResolveUri(unescapedUrl.ToPlatformString());
            unescapedUrl = null;
            IStorageFile fileFromDirectory = rootResource.GetFileAtPath(otString.StringWithWChars(resolvedFilePath));
            if (fileFromDirectory == null)
            {
                return (null);
            }


            var img = otImage.ImageFromFile(fileFromDirectory, document);
            // Only the first GetSourceDataLen bytes of the source data are encoded.
            int filteredImageDataLen = img.GetSourceDataLen();
            string imageBase64 = otByteArray.CreateBase64EncodedString(img.GetSourceData(), 0, filteredImageDataLen);
            // Base64 grows data by 4/3, plus room for the prefix. For example, 3000 bytes gives a
            // capacity of 4032.
            otMutableString resolvedUrl = otMutableString.CreateMutableString((filteredImageDataLen * 4 /3 + 32));
            int lastPeriod = source.LastIndexOf('.');
            // The MIME subtype comes from the text after the last period, lower-cased, so
            // "a/B.PNG" gives image/png.
            otMutableString extension = source.Substring(lastPeriod + 1, source.Length()).ToOTMutableString();
            extension.ToLowerCase();
            // Trimming after lower-casing keeps stray spaces at the end of the attribute out of
            // the MIME type.
            extension.TrimWhitespace();
            resolvedUrl.Append("data:image/");
            resolvedUrl.Append((string)extension);
            resolvedUrl.Append(";base64,");
            resolvedUrl.Append(imageBase64);
            imageBase64 = null;

            return resolvedUrl;
        }

        public virtual void HandleEndTag(IContentReader parser, otXmlElement tag)
        {
            // End tags need no rewriting, so they are appended as they come.
            tag.AppendEndTagString(mStringBuilder);
        }

        /// <summary>
        /// Left empty because plain HTML output does not care about word boundaries. Subclasses
        /// override these to count words.
        /// </summary>
        public virtual void HandleStartWord(IContentReader parser)
        {
        }

        public virtual void HandleEndWord(IContentReader parser)
        {
        }

        public virtual void HandleText(IContentReader parser, string text)
        {
            // Characters such as < and & are written as entities, so "a&b" becomes "a&amp;b" in
            // the fragment.
            var escapedString = otStringUtilities.CreateStringByEscapingEntitiesForXML(text);
            mStringBuilder.Append(escapedString);
            escapedString = null;
        }

        public virtual void HandleWhitespace(IContentReader parser, string text)
        {
            // Whitespace holds no markup characters, so it is appended without escaping.
            mStringBuilder.Append(text);
        }

        public virtual void HandlePunctuation(IContentReader parser, string text)
        {
            // Punctuation is escaped like text, since it can include characters such as & or <.
            var escapedString = otStringUtilities.CreateStringByEscapingEntitiesForXML(text);
            mStringBuilder.Append(escapedString);
            escapedString = null;
        }

        #endregion
    }
}
