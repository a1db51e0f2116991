/*
 * Provides the single shared data manager for message center storage, passing "managed_messages"
 * and "Messages" to its otManagedDataManager base. Instance creates it once under a lock.
 * DataModel lazily builds the five-table schema and links messages to channels. DeleteMessage
 * removes a message and, if it was read, also removes the read marker stored under the same ID.
 */
using core.otData.managedData;
using core.talleVia.thread;
using core.talleVia.device;
using core.talleVia.logging;
using core.talleVia.file;
using core.talleVia.util;
using core.talleVia.types;


namespace core.melreTor.messages
{
	internal class otMessageDataManager : otManagedDataManager
	{
		private static otDataModel mDataModel = null;
		private static otMessageDataManager mInstance = null;
		private static otThreadMutex mLock = new otThreadMutex();
		
		private static string mManagedMessages = "managed_messages";
		private static string mMessages = "Messages";
		
		public otMessageDataManager() : base(mManagedMessages, mMessages)
		{
			InitContextManager(false, false);
		}
		
		public static otMessageDataManager Instance()
		{
			// The null check and the creation both happen under mLock, so callers racing on first
			// use share one instance.
			lock (mLock) {
				if (mInstance == null)
				{
					mInstance = new otMessageDataManager();
				}
			}
			return mInstance;
		}
		
		public virtual void DeleteMessage(otManagedMessage message)
		{
			// Read state is captured before the removal. A value of -1 means unread, and the
			// message ID doubles as the read marker's lookup key.
			long readMessageID = message.IsRead() ? message.GetObjectId() : -1;
			
			otLogger.Instance().LogInfo(otStringExtensions.PrintF("Message Data Manager: Deleting message ID %lli", message.GetObjectId()), "MESSAGES");
			// A failure is only logged, so the read-marker cleanup still runs.
			if (!otMessageDataManager.Instance().GetManagedDataContext().RemoveExistingManagedData(message)) {
				otLogger.Instance().LogWarning(otStringExtensions.PrintF("Message Data Manager: Failed to delete message with ID %lli", message.GetObjectId()), "MESSAGES");
			}
			
			// An unread message yields -1 and skips this block; a message ID of 0 would skip it
			// too.
			if (readMessageID > 0) {
				otManagedReadMessage readMessage = otManagedReadMessage.GetExistingReadMessageWithId(readMessageID);
				if (!otMessageDataManager.Instance().GetManagedDataContext().RemoveExistingManagedData(readMessage)) {
					otLogger.Instance().LogWarning(otStringExtensions.PrintF("Message Data Manager: Failed to delete read message marker for message ID %lli", readMessageID), "MESSAGES");
				}
				else {
					otLogger.Instance().LogInfo(otStringExtensions.PrintF("Message Data Manager: Deleted read message marker for message ID %lli", readMessageID), "MESSAGES");
				}
			}
		}
		
		#region otManagedDataManager overrides
		public override int GetExpectedVersion()
		{
			return 1;
		}
		
		public override otDataModel GetDataModel()
		{
			return DataModel();
		}
		
		public static otDataModel DataModel()
		{
			// The model is built once and cached in the static mDataModel, so all callers and
			// instances share the same model.
			if (mDataModel == null) {
				mDataModel = new otDataModel();
				
				otTableModel messageModel = otManagedMessage.TableModel();
				otTableModel channelModel = otManagedMessageChannel.TableModel();
				otTableModel readMsgModel = otManagedReadMessage.TableModel();
				otTableModel msgSettingModel = otManagedMessageSetting.TableModel();
				otTableModel msgChanSubModel = otManagedMessageChannelSubscription.TableModel();
				
				// Two mirrored relationships join messages and channels. From a message there is a
				// to-one link to its channel that deletes nothing. From a channel there is a
				// to-many link to its messages with a cascade rule, so removing a channel takes
				// its messages with it.
				otTableModelRelationship relationship1to2 = new otTableModelRelationship(messageModel);
				otTableModelRelationship relationship2to1 = new otTableModelRelationship(channelModel);
				
				relationship1to2.SetToMany(false);
				relationship2to1.SetToMany(true);
				relationship1to2.SetInverseRelationship(relationship2to1);
				relationship2to1.SetInverseRelationship(relationship1to2);
				relationship1to2.SetDestinationTable(channelModel);
				relationship2to1.SetDestinationTable(messageModel);
				relationship1to2.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_DO_NOTHING);
				relationship2to1.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_CASCADE);
				
				messageModel.AddRelationship(relationship1to2);
				channelModel.AddRelationship(relationship2to1);
				relationship1to2 = null;
				relationship2to1 = null;
				
				// No relationship is added here for the read message, setting and subscription
				// tables. DeleteMessage and the channel update task remove those rows themselves.
				mDataModel.AddTable(messageModel);
				mDataModel.AddTable(channelModel);
				mDataModel.AddTable(readMsgModel);
				mDataModel.AddTable(msgSettingModel);
				mDataModel.AddTable(msgChanSubModel);
			}
			return mDataModel;
		}
		#endregion
		
	}
}
