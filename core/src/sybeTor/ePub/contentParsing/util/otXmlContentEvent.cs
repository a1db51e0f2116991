/*
 * Records one XML parse event, the start or the end of an element, together with that element's
 * node. Events can only be built through the two factory methods, since the constructor is
 * private.
 */
using core.talleVia.prideDexs;
using core.talleVia.xml.sax2.nodes;

namespace core.sybeTor.ePub.contentParsing.util
{
	internal class otXmlContentEvent : otObject
	{
		private int mEventType;
		private otXmlElement mTagData;

		/// <summary>
		/// EventType() returns one of these two values, set by whichever factory built the event.
		/// </summary>
		internal const int XML_EVENT_START_TAG = 0;
		internal const int XML_EVENT_END_TAG = 1;
		
		public static otXmlContentEvent DidStartTagEvent(otXmlElement tag)
		{
			return new otXmlContentEvent(XML_EVENT_START_TAG, tag);
		}

		public static otXmlContentEvent DidEndTagEvent(otXmlElement tag)
		{
			return new otXmlContentEvent(XML_EVENT_END_TAG, tag);
		}
		
		private otXmlContentEvent(int eventType, otXmlElement tagData)
		{
			mEventType = eventType;
			mTagData = tagData;
		}

		public virtual int EventType()
		{
			return mEventType;
		}

		public virtual otXmlElement TagData()
		{
			return mTagData;
		}
	}
}
