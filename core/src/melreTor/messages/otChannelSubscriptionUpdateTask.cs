/*
 * Sends one message-channel subscription change to the server and records whether it was accepted.
 * doTask builds a form with the device time zone name, the offset in hours, the channel ID, the
 * wanted state and the message center protocol version, then opens a connection to the
 * subscription URL. A network activity indicator is registered before the request and unregistered
 * after it. The reply is read as a number and counts as success only if it equals the channel ID.
 * Callers read the outcome through DidSucceed and ChannelID after doTask returns.
 */
using core.talleVia.application;
using core.talleVia.device;
using core.talleVia.@file;
using core.talleVia.logging;
using core.talleVia.network;
using core.talleVia.thread;
using core.talleVia.types;
using core.melreTor.util;
using core.talleVia.prideDexs;

namespace core.melreTor.messages
{
    internal class otChannelSubscriptionUpdateTask : otObject, ITask {
        /// <summary>
        /// Channel whose subscription is changed; it is sent to the server and also compared with
        /// the server's reply.
        /// </summary>
        protected long mChannelID;
        /// <summary>
        /// Wanted subscription state, sent as the literal text "true" or "false" in the "active"
        /// parameter.
        /// </summary>
        protected bool mSubscribed;
        /// <summary>
        /// Stays false until doTask runs, and is set true only when the reply matches mChannelID.
        /// </summary>
        protected bool mSuccess;

        private void convHelper() {}

        public otChannelSubscriptionUpdateTask(long channelID, bool subscribed) {
            mChannelID = channelID;
            mSubscribed = subscribed;
        }

        public virtual void doTask(otCancelationToken token) {
                otFormPost updateChannelForm = new otFormPost(true);
                updateChannelForm.SetParameter(otDevice.Instance().GetCurrentTimeZoneName(), "timezone_name");
                updateChannelForm.SetParameter(otMutableString.StringWithInteger(otDevice.Instance().GetCurrentTimeZoneOffsetInHours()), "timezone_offset");
                updateChannelForm.SetParameter(mChannelID, "message_channel_id");
                updateChannelForm.SetParameter((mSubscribed ? "true" : "false"), "active");
                updateChannelForm.SetParameter(otMessageCenter.Instance().ProtocolVersion(), "protocol");

                otHTTPConnection connection = otHTTPConnection.CreateInstance();
                otString url = otRalvoLiaUrlManager.GetMessageCenterChannelSubscriptionUrlAsString();
                otHTTPURL channelSubscirptionUpdateUrl = new otHTTPURL(url);

                // The indicator name joins the URL and the channel ID, so updates for different
                // channels register separate entries; the same name is unregistered below.
                otString indicatorName = otString.CreateStringWithFormat("%1$@ %2$lli", url.ToPlatformString(), mChannelID);
                otDevice.Instance().RegisterNetworkActivityForIndicator(indicatorName);

                otInputStream inputStream = connection.Open(channelSubscirptionUpdateUrl, updateChannelForm);
                if (inputStream != null) {
                    otString channelSubscriptionUpdateResults = inputStream.ToOTString();
                    otLogger.Instance().LogInfo(otStringExtensions.PrintF("Message Center: Got result from message channel subscription: %@", channelSubscriptionUpdateResults
                        .ToPlatformString()), "MESSAGES");

                    // The server is expected to echo the channel ID as text: sending 42 and
                    // reading back "42" sets mSuccess true, while any other number leaves it
                    // false.
                    long channelID = otStringExtensions.ToINT64(channelSubscriptionUpdateResults);
                    mSuccess = channelID == mChannelID;
                } else {
                    otLogger.Instance().LogWarning(otStringExtensions.PrintF("Message Center: Failed to Update subscription for message channel %lli", mChannelID), "MESSAGES");
                    mSuccess = false;

                    // The failure notification is posted only when no stream comes back, with this
                    // task as sender and the channel ID boxed as otInt64; a mismatched reply is
                    // only logged.
                    otNotificationCenter.Instance().PostNotificationDelayed(this, otMessageCenter.MessageChannelChangeStateFailedNotification, otInt64.Int64WithValue(mChannelID));
                }


                // Runs on both the success and failure paths, so every registration made above is
                // matched by an unregistration.
                otDevice.Instance().UnregisterNetworkActivityForIndicator(indicatorName);

                indicatorName = null;
                channelSubscirptionUpdateUrl = null;
                updateChannelForm = null;
                inputStream = null;
                connection = null;
            }

        public virtual long ChannelID() {
            return mChannelID;
        }

        /// <summary>
        /// Meaningful only after doTask has run; before that it reports false.
        /// </summary>
        public virtual bool DidSucceed() {
            return mSuccess;
        }

        /// <summary>
        /// Returns a fixed identifier string for this kind of task.
        /// </summary>
        public virtual string TaskName() {
            return "com.ralvolia.biblestudy.messages.channelSubscriptionUpdateTask";
        }
            
    }
}
