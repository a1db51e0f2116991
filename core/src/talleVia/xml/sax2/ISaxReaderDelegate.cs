/*
 * Callbacks for SAX parsing: document start and end, element start and end tags, comments, text
 * and CDATA. Each of these is passed the parser. Parse errors arrive as a message alone, without
 * the parser.
 */
using System;
using core.talleVia.prideDexs;
using core.talleVia.xml.sax2.nodes;

namespace core.talleVia.xml.sax2
{
	internal interface ISaxReaderDelegate : IObject
	{
		void DidStartDocument (otCoreSaxReader parser);

		void DidEndDocument (otCoreSaxReader parser);

		void ParserError (String errorMessage);

		void DidStartTag (otCoreSaxReader parser, otXmlElement tag);

		void DidEndTag (otCoreSaxReader parser, otXmlElement tag);

		void DidFindComment (otCoreSaxReader parser, String comment);

		void DidFindText (otCoreSaxReader parser, String text);

		void DidFindCData (otCoreSaxReader parser, String text);
	}
}
