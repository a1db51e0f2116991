/*
 * Constants for the strongs, lemma and parse data-attribute names on elements.
 */
namespace core.talleVia.xml.sax2.nodes.windows
{
	public static class otXmlElement
	{
		public const string STRONGS_ATTRIBUTE = "data-strongs";

		public const string LEMMA_ATTRIBUTE = "data-lemma";

		public const string PARSE_ATTRIBUTE = "data-parse";
    }
}
