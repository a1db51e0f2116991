/*
 * Builds a DOM tree from XML by acting as the delegate of a SAX-style reader. Build starts the
 * reader, and the callbacks keep a stack of open elements, attaching each new element, text,
 * comment or CDATA node to the element on top. The first start tag becomes the tree root, and
 * parsing is cancelled when its end tag empties the stack, so only the first top-level element is
 * kept. The static entry points require an open stream and turn an otException into a logged null
 * result.
 */
using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.types;
using core.talleVia.xml.sax2;
using core.talleVia.@file;
using core.talleVia.xml.sax2.nodes;
using core.talleVia.util;
using core.talleVia.prideDexs;
using core.deprecated.dortaRia.common;

namespace core.talleVia.xml.dom2
{
    internal class otDomParser : otObject, ISaxReaderDelegate
    {
        private void convHelper()
        {
        }

        public static otDomTree CreateDOMFromStream(IReadStream stream)
        {
            return CreateDOMFromStream(stream, otEnum.TextEncodingType.Encoding_Unknown);
        }

        /// <summary>
        /// Throws before parsing if the stream is closed. Parse errors raised as otException are
        /// logged and give null, so callers must check for null.
        /// </summary>
        public static otDomTree CreateDOMFromStream(IReadStream stream, otEnum.TextEncodingType encoding)
        {
            if (!stream.IsOpen())
            {
                throw (new otException("Streams must be open to parse."));
            }

            try
            {
                otDomParser parser = new otDomParser(stream);
                return parser.Build(encoding);
            }
            catch (otException ex)
            {
                otLogger.Instance().LogException("XML parsing error.", ex);
                return null;
            }
        }

        public static otDomTree CreateDOMFromString(string content)
        {
            // Wraps the string content in a memory stream and parses it as UTF-8.
            return CreateDOMFromStream(new otMemoryStream(otString.CreateString(content)), otEnum.TextEncodingType.Encoding_UTF_8);
        }

        private IReadStream mStream;
        private otDomTree mTree;
        private otStack<otXmlElement> mElementStack;

        private otDomParser(IReadStream readStream)
        {
            mStream = readStream;
            mElementStack = new otStack<otXmlElement>();
            mTree = null;
        }

        private otDomTree Build()
        {
            return Build(otEnum.TextEncodingType.Encoding_Unknown);
        }

        /// <summary>
        /// The callbacks fill mTree while StartParsing runs. It stays null if no start tag arrives.
        /// </summary>
        private otDomTree Build(otEnum.TextEncodingType encoding)
        {
            otCoreSaxReader reader = new otCoreSaxReader(encoding);
            reader.StartParsing(this.mStream, this);

            return mTree;
        }

        public virtual void DidStartDocument(otCoreSaxReader parser)
        {
            return;
        }

        public virtual void DidEndDocument(otCoreSaxReader parser)
        {
            return;
        }

        public virtual void ParserError(string errorMessage)
        {
        }

        /// <summary>
        /// An empty stack means this tag is the root; otherwise it becomes a child of the innermost
        /// open element. Pushing it after attaching makes it the parent of whatever follows until
        /// its end tag.
        /// </summary>
        public virtual void DidStartTag(otCoreSaxReader parser, otXmlElement tag)
        {
            if (mElementStack.Length() == 0)
            {
                mTree = new otDomTree(tag);
            }
            else
            {
                mElementStack.Peek().AppendChild(tag);
            }
            mElementStack.Push(tag);
        }

        /// <summary>
        /// Popping the root empties the stack, and cancelling stops the reader from reporting
        /// anything after the root element.
        /// </summary>
        public virtual void DidEndTag(otCoreSaxReader parser, otXmlElement tag)
        {
            mElementStack.Pop();

            if (mElementStack.Length() == 0)
            {
                parser.CancelParsing();
            }
        }

        /// <summary>
        /// A comment outside any element, such as one before the root, is dropped.
        /// </summary>
        public virtual void DidFindComment(otCoreSaxReader parser, string comment)
        {
            if (mElementStack.Length() == 0)
            {
                return;
            }

            otXmlElement parent = mElementStack.Peek();

            otXmlComment commentNode = new otXmlComment(comment);
            parent.AppendChild(commentNode);
            commentNode = null;
        }

        /// <summary>
        /// Text outside any element is dropped; otherwise it becomes a child of the innermost open
        /// element.
        /// </summary>
        public virtual void DidFindText(otCoreSaxReader parser, string text)
        {
            if (mElementStack.Length() == 0)
            {
                return;
            }

            otXmlElement parent = mElementStack.Peek();

            otXmlTextNode textNode = new otXmlTextNode(text);
            parent.AppendChild(textNode);
            textNode = null;
        }

        /// <summary>
        /// CDATA outside any element is dropped, just as text and comments are.
        /// </summary>
        public virtual void DidFindCData(otCoreSaxReader parser, string text)
        {
            if (mElementStack.Length() == 0)
            {
                return;
            }

            otXmlElement parent = mElementStack.Peek();

            otXmlCDataNode cdataNode = new otXmlCDataNode(text);
            parent.AppendChild(cdataNode);
            cdataNode = null;
        }
    };
}
