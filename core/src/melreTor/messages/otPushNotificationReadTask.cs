/*
 * Tells the server how the user interacted with a push notification message. The constructor
 * stores a message ID and an event type. doTask posts them, along with the time zone name, offset
 * and protocol version, to the push interaction URL and logs whether the reply equals "true". It
 * returns nothing and keeps no success flag, so the outcome shows only in the log.
 */
using System;
using core.melreTor.util;
using core.talleVia.util;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.device;
using core.talleVia.logging;
using core.talleVia.network;
using core.talleVia.@file;
using core.talleVia.types;

namespace core.melreTor.messages
{
	class otPushNotificationReadTask : otObject, ITask
	{
		protected int mMessageID;
		/// <summary>
		/// Chooses the interaction_type text. Values 0, 1 and 2 map to named values, and any other
		/// number, for example 7, sends "Other".
		/// </summary>
		protected int mEventType;
		
		#region Constructors
		public otPushNotificationReadTask(int messageID, int eventType) : base()
		{
			mMessageID = messageID;
			mEventType = eventType;
		}
		#endregion
		
		#region ITask functions
		public virtual void doTask(otCancelationToken token)
		{
			otFormPost post = new otFormPost(true);
			post.SetParameter(otDevice.Instance().GetCurrentTimeZoneName(), "timezone_name");
			post.SetParameter(otMutableString.StringWithInteger(otDevice.Instance().GetCurrentTimeZoneOffsetInHours()), "timezone_offset");
			post.SetParameter(otMessageCenter.Instance().ProtocolVersion(), "protocol");
			post.SetParameter(otMutableString.StringWithInteger(mMessageID), "message_id");
			
			if (mEventType == 0) {
				post.SetParameter("IgnoreInApp", "interaction_type");
			}
			else if (mEventType == 1) {
				post.SetParameter("OpenApp", "interaction_type");
			}
			else if (mEventType == 2) {
				post.SetParameter("ViewInApp", "interaction_type");
			}
			else {
				post.SetParameter("Other", "interaction_type");
			}
			
			otHTTPConnection connection = otHTTPConnection.CreateInstance();
			otHTTPURL url = new otHTTPURL(otRalvoLiaUrlManager.GetMessageCenterPushInteractionUrlAsString());
            otInputStream istream = connection.Open(url, post);
			
			if (istream != null) {
				otString result = istream.ToOTString();
				// Any reply other than "true" is logged as a warning together with the reply text.
				if (result.Equals("true", true)) {
					otLogger.Instance().LogInfo(otStringExtensions.PrintF("Message Center: Got result from push notification interaction ping (message %i, event type %i): %@", mMessageID, mEventType, result.ToPlatformString()), "MESSAGES");
				}
				else {
					otLogger.Instance().LogWarning(otStringExtensions.PrintF("Message Center: Failed to notify OT server of push notification interaction (message %i, event type %i) (%@)", mMessageID, mEventType, result.ToPlatformString()), "MESSAGES");
				}
			}
			else {
				// No stream means the request itself failed, so only the message ID and event type
				// are logged.
				otLogger.Instance().LogWarning(otStringExtensions.PrintF("Message Center: Failed to notify OT server of push notification interaction (message %i, event type %i)", mMessageID, mEventType), "MESSAGES");
			}
			
			url = null;
			post = null;
			istream = null;
		}
		
		public virtual string TaskName()
		{
			return "com.ralvolia.biblestudy.messageCenter.pushNotificationReadTask";
		}
		#endregion
	}
}
