/*
 * Fetches message center messages from the server and brings the local message store in line with
 * them. doTask posts the time zone name, offset and protocol version to the message URL and parses
 * the JSON reply. It loads or inserts entries from three arrays: "messages" and "featured" feed
 * one ID set, and "push" feeds a second. Stored pull messages missing from the first set, and
 * valid push messages missing from the second, are then removed through
 * otMessageDataManager.DeleteMessage, which also drops their read markers. mSucess records whether
 * a reply was read, and DidSucceed returns it.
 */
using core.melreTor.util;
using core.talleVia.util;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.device;
using core.talleVia.logging;
using core.talleVia.network;
using core.talleVia.@file;
using core.talleVia.json;
using core.talleVia.types;
using core.otData.managedData;

namespace core.melreTor.messages
{
	class otMessageUpdateTask : otObject, ITask
	{
		/// <summary>
		/// This is true after a non-null reply has been processed and false when the request or the
		/// read yields nothing. It stays at its default of false until doTask runs.
		/// </summary>
		protected bool mSucess;
		
		#region Constructors
		public otMessageUpdateTask() : base()
		{
		}
		#endregion
		
		#region ITask functions
		public virtual void doTask(otCancelationToken token)
		{
			otHTTPConnection connection = otHTTPConnection.CreateInstance();
			otInputStream istream = null;
			otFormPost form = new otFormPost(true);
			form.SetParameter(otDevice.Instance().GetCurrentTimeZoneName(), otString.StringWithWChars("timezone_name"));
			form.SetParameter(otMutableString.StringWithInteger(otDevice.Instance().GetCurrentTimeZoneOffsetInHours()), otMutableString.StringWithWChars("timezone_offset"));
			form.SetParameter(otMessageCenter.Instance().ProtocolVersion(), "protocol");
			otString otStrUrl = otRalvoLiaUrlManager.GetMessageCenterMessageUrlAsString();
			otHTTPURL url = new otHTTPURL(otStrUrl);
			
			// This is paired with the unregister call at the end of doTask, which is reached on
			// every branch.
			otDevice.Instance().RegisterNetworkActivityForIndicator(otStrUrl.ToOTString());
			
			istream = connection.Open(url, form);
			if (istream != null) {
				otString result = istream.ToOTString();
				if (result != null) {
					otLogger.Instance().LogInfo(otStringExtensions.PrintF("Message center got message data: %@", result.ToPlatformString()), "MESSAGES");
					
					IJsonObject jsonObjectData = otJsonUtility.Parse(result.ToPlatformString()) as IJsonObject;
					
					IJsonArray messagesArray = jsonObjectData.GetArray("messages");
					// Holds the ID of each message loaded from "messages" and "featured". The
					// pull-message deletion pass keeps only these.
					otMutableArray<otInt64> gotMessageIDs = new otMutableArray<otInt64>();
					
					// first parse 'em out...
					for (int i = 0; i < messagesArray.Length(); ++i) {
						IJsonObject messageObject = messagesArray.GetObject(i);
						if (messageObject != null) {
							otManagedMessage managedMessage = otManagedMessage.loadFromJsonObjectAndInsertIfNecessary(messageObject);
							if (managedMessage != null) {
								// got a message
								otInt64 insertId = new otInt64(managedMessage.GetObjectId());
								gotMessageIDs.Append(insertId);
								insertId = null;
							}
						}
					}
					
					// featured message
					messagesArray = jsonObjectData.GetArray("featured");
					for (int i = 0; i < messagesArray.Length(); ++i) {
						IJsonObject messageObject = messagesArray.GetObject(i);
						if (messageObject != null) {
							otManagedMessage managedMessage = otManagedMessage.loadFromJsonObjectAndInsertIfNecessary(messageObject);
							if (managedMessage != null) {
								// got a message
								otInt64 insertId = new otInt64(managedMessage.GetObjectId());
								if (!gotMessageIDs.ContainsObject(insertId)) {
									gotMessageIDs.Append(insertId);
								}
								insertId = null;
							}
						}
					}
					
					// parse push messages
					messagesArray = jsonObjectData.GetArray("push");
					// Push IDs are kept separate so that each deletion pass compares one kind of
					// stored message with its own array.
					otMutableArray<otInt64> gotPushMessageIDs = new otMutableArray<otInt64>();

					// Only the "push" array is null-checked. When it is absent this set stays
					// empty, and every valid push message is deleted below.
					if (messagesArray != null)
					{
						for (int i = 0; i < messagesArray.Length(); ++i) {
							IJsonObject messageObject = messagesArray.GetObject(i);
							if (messageObject != null) {
								otManagedMessage managedMessage = otManagedMessage.loadFromNotificationDataAndInsertIfNecessary(messageObject, false);
								if (managedMessage != null) {
									// got a message
									otInt64 insertId = new otInt64(managedMessage.GetObjectId());
									gotPushMessageIDs.Append(insertId);
									insertId = null;
								}
							}
						}
					}
					
					// now delete defunct messages (if necessary)
					otArray<otManagedMessage> existingMessages = otMessageCenter.Instance().PullMessages();
					// For example, if the reply lists 10 and 12 across "messages" and "featured"
					// and PullMessages returns 10, 11 and 12, only 11 is deleted. The lookup
					// builds a fresh otInt64, so a match relies on ContainsObject comparing
					// wrapped values.
					for (int i = 0; i < existingMessages.Length(); ++i) {
						otManagedMessage message = existingMessages.GetAt(i);
						otInt64 messageID = new otInt64(message.GetObjectId());
						
						if (!gotMessageIDs.ContainsObject(messageID)) {
							otMessageDataManager.Instance().DeleteMessage(message);
						}
						
						messageID = null;
					}
					
					// now delete defunct push messages (if necessary)
					otArray<otManagedMessage> existingPushMessages = otMessageCenter.Instance().ValidPushMessages();
					for (int i = 0; i < existingPushMessages.Length(); ++i) {
						otManagedMessage message = existingPushMessages.GetAt(i);
						otInt64 messageID = new otInt64(message.GetObjectId());
						
						if (!gotPushMessageIDs.ContainsObject(messageID)) {
							otMessageDataManager.Instance().DeleteMessage(message);
						}
						
						messageID = null;
					}
					
					gotMessageIDs = null;
					gotPushMessageIDs = null;
					// This is set even if some deletions failed, since DeleteMessage only logs
					// failures.
					mSucess = true;
				}
				else {
					otLogger.Instance().LogWarning(otStringExtensions.PrintF("Message Center: Got null message data."), "MESSAGES");
					mSucess = false;
				}
			}
			else {
				otLogger.Instance().LogWarning(otStringExtensions.PrintF("Message Center: Failed to get message data."), "MESSAGES");
				mSucess = false;
			}
			
			otDevice.Instance().UnregisterNetworkActivityForIndicator(otStrUrl.ToOTString());
			url = null;
			form = null;
			istream = null;
		}
		
		public virtual bool DidSucceed()
		{
			return mSucess;
		}
		
		public virtual string TaskName()
		{
			return "com.ralvolia.biblestudy.messages.messageUpdateTask";
		}
		#endregion
	}
}
