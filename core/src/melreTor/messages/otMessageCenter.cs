using core.otData.managedData;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;

namespace core.melreTor.messages
{
	/// <summary>
	/// Front of the message store: lists channels and messages and keeps channel subscriptions,
	/// telling the server of each subscription change.
	/// </summary>
	internal class otMessageCenter
	{
		internal static string MessageChannelChangeStateFailedNotification = "MessageChannelChangeStateFailedNotification";

		private static otMessageCenter mInstance = null;
		private static readonly object mLock = new object();

		public static otMessageCenter Instance()
		{
			lock (mLock)
			{
				if (mInstance == null)
				{
					mInstance = new otMessageCenter();
				}
			}
			return mInstance;
		}

		/// <summary>
		/// The message protocol version sent with every request.
		/// </summary>
		public virtual string ProtocolVersion()
		{
			return "1";
		}

		/// <summary>
		/// All channels, or an empty array when there are none.
		/// </summary>
		public virtual otArray<otManagedMessageChannel> Channels()
		{
			return otManagedMessageChannel.GetAllMessageChannels() ?? new otMutableArray<otManagedMessageChannel>();
		}

		/// <summary>
		/// Pull messages, newest start date first.
		/// </summary>
		public virtual otArray<otManagedMessage> PullMessages()
		{
			return MessagesWithPullFlag(1, false);
		}

		/// <summary>
		/// Push and channel messages inside their time window, newest start date first.
		/// </summary>
		public virtual otArray<otManagedMessage> ValidPushMessages()
		{
			return MessagesWithPullFlag(0, true);
		}

		protected virtual otArray<otManagedMessage> MessagesWithPullFlag(long isPull, bool onlyValidInTime)
		{
			otFetchPredicate predicate = new otFetchPredicate();
			predicate.AndColumnConstraint(otManagedMessage.MESSAGES_IS_PULL_COL_WCHAR, isPull);
			otFetchRequest request = new otFetchRequest(otManagedMessage.TableName());
			request.SetPredicate(predicate);
			otMutableArray<otString> descriptors = new otMutableArray<otString>();
			descriptors.Append(otString.StringWithFormat("%1$@ DESC", otManagedMessage.MESSAGES_START_DATE_COL_WCHAR));
			request.SetSortDescriptors(descriptors);

			otMutableArray<otManagedMessage> output = new otMutableArray<otManagedMessage>();
			otArray<otInt64> ids = otMessageDataManager.Instance().GetManagedDataContext().PerformFetchRequest(request);
			if (ids != null)
			{
				for (int i = 0; i < ids.Length(); i++)
				{
					otManagedMessage message = new otManagedMessage(ids.GetAt(i).GetValue(), otMessageDataManager.Instance());
					if (!onlyValidInTime || message.IsValidInTime())
					{
						output.Append(message);
					}
				}
			}
			return output;
		}

		/// <summary>
		/// A subscription is a row under the channel's id; the server is told in the background.
		/// </summary>
		public virtual void SubscribeToChannel(long channelId)
		{
			if (otManagedMessageChannelSubscription.GetExistingMessageChannelSubscriptionWithId(channelId) == null)
			{
				otMessageDataManager.Instance().GetManagedDataContext().CreateNewManagedDataWithIdInTable(channelId, otManagedMessageChannelSubscription.TableName());
			}
			otTaskRunner.StartNewAndForget(new otChannelSubscriptionUpdateTask(channelId, true));
		}

		public virtual void UnsubscribeFromChannel(long channelId)
		{
			otManagedMessageChannelSubscription subscription = otManagedMessageChannelSubscription.GetExistingMessageChannelSubscriptionWithId(channelId);
			if (subscription != null)
			{
				otMessageDataManager.Instance().GetManagedDataContext().RemoveExistingManagedData(subscription);
			}
			otTaskRunner.StartNewAndForget(new otChannelSubscriptionUpdateTask(channelId, false));
		}
	}
}
