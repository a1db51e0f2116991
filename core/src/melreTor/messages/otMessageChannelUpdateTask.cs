/*
 * Fetches the message center's channel list from the server and brings the local channel store in
 * line with it. doTask posts the time zone name, time zone offset and protocol version to the
 * channel URL. It parses the JSON reply, loads or inserts each entry of "message_channels", and
 * collects the IDs it got back. A channel whose insert flag comes back true and whose "default"
 * field is true is subscribed at once. A second pass then removes each stored channel whose ID was
 * not in the reply, together with its subscription record, and mDidSucceed tells callers of
 * DidSucceed whether a reply was read.
 */
using System;
using core.melreTor.util;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.device;
using core.talleVia.logging;
using core.talleVia.network;
using core.talleVia.json;
using core.talleVia.file;
using core.talleVia.types;
using core.talleVia.util;
using core.otData.managedData;

namespace core.melreTor.messages
{
	class otMessageChannelUpdateTask : otObject, ITask
	{
		/// <summary>
		/// doTask sets this to true once a non-null reply has been read and processed, and to false
		/// when the request or the read yields nothing. It starts false, so DidSucceed reports
		/// failure before doTask runs.
		/// </summary>
		protected bool mDidSucceed;
		
		#region Constructors
		public otMessageChannelUpdateTask() : base()
		{
			mDidSucceed = false;
		}
		#endregion
		
		#region ITask functions
		public virtual void doTask(otCancelationToken token)
		{
			otHTTPConnection connection = otHTTPConnection.CreateInstance();
			otInputStream istream = null;
			otFormPost form = new otFormPost(true);
			// SetParameter takes the value first and the key second.
			form.SetParameter(otDevice.Instance().GetCurrentTimeZoneName(), otString.StringWithWChars("timezone_name"));
			form.SetParameter(otMutableString.StringWithInteger(otDevice.Instance().GetCurrentTimeZoneOffsetInHours()), otMutableString.StringWithWChars("timezone_offset"));
			form.SetParameter(otMessageCenter.Instance().ProtocolVersion(), "protocol");
			otString otStrUrl = otRalvoLiaUrlManager.GetMessageCenterChannelUrlAsString();
			otHTTPURL url = new otHTTPURL(otStrUrl);
			
			// This is registered before Open and unregistered after every branch below, so the
			// activity indicator covers both the request and the local updates.
			otDevice.Instance().RegisterNetworkActivityForIndicator(otStrUrl.ToOTString());
			
			istream = connection.Open(url, form);
			if (istream != null) {
				otString result = istream.ToOTString();
				if (result != null) {
					otLogger.Instance().LogInfo(otStringExtensions.PrintF("Message center got channel data: %@", result.ToPlatformString()), "MESSAGES");
					
					IJsonObject jsonObjectData = otJsonUtility.Parse(result.ToPlatformString()) as IJsonObject;
					IJsonArray channelsArray = jsonObjectData.GetArray("message_channels");
					otMutableArray<otInt64> gotMessageChannelIDs = new otMutableArray<otInt64>();
					
					// first parse 'em out...
					for (int i = 0; i < channelsArray.Length(); ++i) {
						// A new flag is made for each entry and starts false.
						// loadFromJsonObjectAndInsertIfNecessary is given it, and it is read back
						// afterwards; only a true value allows the auto-subscription below.
						otInt64 insertLocation = new otInt64();
						insertLocation.SetValueAsBool(false);
						IJsonObject channelObject = channelsArray.GetObject(i);
						if (channelObject != null) {
							otManagedMessageChannel managedChannel = otManagedMessageChannel.loadFromJsonObjectAndInsertIfNecessary(channelObject, insertLocation);
							if (managedChannel != null) {
								// got a message channel
								otInt64 insertChannelID = new otInt64(managedChannel.GetObjectId());
								// Every channel the server returned is recorded here, whether it
								// was inserted or already present. The deletion pass keeps only
								// these IDs.
								gotMessageChannelIDs.Append(insertChannelID);
								
								// auto-subscribe to default channels
								if (insertLocation.GetValueAsBool() && channelObject.GetAsBoolean("default")) {
									otLogger.Instance().LogInfo(otStringExtensions.PrintF("Message Center: Auto-subscribing to default channel ID %lli", managedChannel.GetObjectId()), "MESSAGES");
									managedChannel.Subscribe();
								}
								
								insertChannelID = null;
							}
						}
						insertLocation = null;
					}
					
					// now delete defunct channels (if necessary)
					otArray<otManagedMessageChannel> existingChannels = otMessageCenter.Instance().Channels();
					// Each stored channel is checked against the reply. For example, if the reply
					// has IDs 3 and 5 and the store holds 3, 4 and 5, only channel 4 is removed. A
					// fresh otInt64 is built for each check, so a match relies on ContainsObject
					// comparing wrapped values.
					for (int i = 0; i < existingChannels.Length(); ++i) {
						otManagedMessageChannel channel = existingChannels.GetAt(i);
						otInt64 channelID = new otInt64(channel.GetObjectId());
						
						if (!gotMessageChannelIDs.ContainsObject(channelID)) {
							// delete...
							long channelSubID = channel.IsSubscribed() ? channel.GetObjectId() : -1;
							
							// channelSubID was captured before the channel record is removed. A
							// value of -1 stands for not subscribed, and the channel's own ID
							// doubles as the key for looking up its subscription.
							otLogger.Instance().LogInfo(otStringExtensions.PrintF("Message Center: Deleting message channel ID %lli", channel.GetObjectId()), "MESSAGES");
							// A failed removal is only logged. The subscription cleanup below
							// still runs.
							if (!otMessageDataManager.Instance().GetManagedDataContext().RemoveExistingManagedData(channel)) {
								otLogger.Instance().LogWarning(otStringExtensions.PrintF("Message Center: Failed to delete message channel ID %lli", channel.GetObjectId()), "MESSAGES");
							}
							
							// Only a subscribed channel has a positive channelSubID. An
							// unsubscribed channel gives -1 and skips this block.
							if (channelSubID > 0) {
								otManagedMessageChannelSubscription channelSub = otManagedMessageChannelSubscription.GetExistingMessageChannelSubscriptionWithId(channelSubID);
								if (!otMessageDataManager.Instance().GetManagedDataContext().RemoveExistingManagedData(channelSub)) {
									otLogger.Instance().LogWarning(otStringExtensions.PrintF("Message Center: Failed to delete message channel subscription for channel ID %lli", channelSubID), "MESSAGES");
								}
								else {
									otLogger.Instance().LogInfo(otStringExtensions.PrintF("Message Center: Deleted message channel subscription for channel ID %lli", channelSubID), "MESSAGES");
								}
							}
						}
						
						channelID = null;
					}
					
					gotMessageChannelIDs = null;
					
					// This is set even if some removals failed, since those failures are only
					// logged.
					mDidSucceed = true;
				}
				else {
					otLogger.Instance().LogWarning(otStringExtensions.PrintF("Message Center: Got null channel data."), "MESSAGES");
					mDidSucceed = false;
				}
			}
			else {
				otLogger.Instance().LogWarning(otStringExtensions.PrintF("Message Center: Failed to get channel data."), "MESSAGES");
				mDidSucceed = false;
			}
			
			otDevice.Instance().UnregisterNetworkActivityForIndicator(otStrUrl);
			url = null;
			form = null;
			istream = null;
		}
		
		public virtual bool DidSucceed()
		{
			return mDidSucceed;
		}
		
		public virtual string TaskName()
		{
			return "com.ralvolia.biblestudy.messages.messageChannelUpdateTask";
		}
		#endregion
	}
}
