using System.Collections.Generic;
using core.talleVia.@file;
using core.talleVia.prideDexs;
using core.talleVia.util;
using core.talleVia.xml.sax2.nodes;
using TextEncodingType = core.deprecated.dortaRia.common.otEnum.TextEncodingType;

namespace core.talleVia.xml.sax2
{
	/// <summary>
	/// Runs the platform ISaxReader over a stream and hands what it reports to an
	/// ISaxReaderDelegate as otXml nodes, in document order. The end tag event carries the same
	/// element that its start tag event did.
	/// </summary>
	internal class otCoreSaxReader : prideDex
	{
		/// <summary>
		/// Put in front of content that has no prolog of its own, so the XHTML named character
		/// entities (&amp;nbsp; and the like) resolve while parsing.
		/// </summary>
		internal const string XHtmlEntityDTD = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">";

		private readonly TextEncodingType mEncoding;
		private readonly Stack<otXmlElement> mOpenTags = new Stack<otXmlElement>();
		private ISaxReader mReader;
		private ISaxReaderDelegate mDelegate;

		public otCoreSaxReader() : this(TextEncodingType.Encoding_Unknown)
		{
		}

		public otCoreSaxReader(TextEncodingType encoding)
		{
			mEncoding = encoding;
		}

		/// <summary>
		/// Parses the whole stream; every delegate call is made before this returns.
		/// </summary>
		public virtual void StartParsing(IReadStream stream, ISaxReaderDelegate saxDelegate)
		{
			mDelegate = saxDelegate;
			mOpenTags.Clear();
			mReader = IoC.Get<ISaxReader>();
			try
			{
				mReader.Parse(stream, this, mEncoding);
			}
			finally
			{
				mReader = null;
				mDelegate = null;
			}
		}

		public virtual void CancelParsing()
		{
			if (mReader != null)
			{
				mReader.CancelParsing();
			}
		}

		internal void StartDocumentEvent()
		{
			mDelegate.DidStartDocument(this);
		}

		internal void EndDocumentEvent()
		{
			mDelegate.DidEndDocument(this);
		}

		internal void StartTagEvent(string name, otDictionary attributes)
		{
			otXmlElement tag = new otXmlElement(name, attributes);
			mOpenTags.Push(tag);
			mDelegate.DidStartTag(this, tag);
		}

		internal void EndTagEvent(string name)
		{
			mDelegate.DidEndTag(this, mOpenTags.Pop());
		}

		internal void TextEvent(string text)
		{
			mDelegate.DidFindText(this, text);
		}

		internal void CDataEvent(string text)
		{
			mDelegate.DidFindCData(this, text);
		}

		internal void CommentEvent(string comment)
		{
			mDelegate.DidFindComment(this, comment);
		}
	}
}
