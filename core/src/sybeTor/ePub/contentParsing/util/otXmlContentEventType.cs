namespace core.sybeTor.ePub.contentParsing.util
{
	/// <summary>
	/// The event types an otXmlContentEvent records.
	/// </summary>
	internal static class otXmlContentEventType
	{
		internal const int eDidStartTag = otXmlContentEvent.XML_EVENT_START_TAG;
		internal const int eDidEndTag = otXmlContentEvent.XML_EVENT_END_TAG;
	}
}
