/*
 * A SAX-style XML reader that parses a read stream in a given encoding, taking an otCoreSaxReader
 * parser, and that can cancel parsing.
 */
using core.talleVia.@file;
using TextEncodingType = core.deprecated.dortaRia.common.otEnum.TextEncodingType;
using core.talleVia.prideDexs;

namespace core.talleVia.xml.sax2
{
	internal interface ISaxReader : IObject
	{
		void Parse (IReadStream stream, otCoreSaxReader parser, TextEncodingType encoding);

		void CancelParsing ();
	}
}
