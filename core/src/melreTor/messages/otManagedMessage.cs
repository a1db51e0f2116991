using System;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.device;
using core.talleVia.json;
using core.otData.managedData;

namespace core.melreTor.messages
{
	/// <summary>
	/// A message from the message center, kept under the server's id. Pull messages come from the
	/// message list; the others (push and channel messages) belong to a channel.
	/// </summary>
	class otManagedMessage : otManagedData
	{
		internal static otTableModel mTableModel = null;

		internal static String TABLE_NAME_WCHAR = "messages";
		/// <summary>
		/// The column the message-to-channel relationship adds to the messages table.
		/// </summary>
		internal static String MESSAGES_CHANNEL_ID_COL_WCHAR = "message_channel_id";
		internal static String MESSAGES_TITLE_COL_WCHAR = "title";
		internal static String MESSAGES_BODY_COL_WCHAR = "body";
		internal static String MESSAGES_START_DATE_COL_WCHAR = "start_date";
		internal static String MESSAGES_END_DATE_COL_WCHAR = "end_date";
		internal static String MESSAGES_IS_PULL_COL_WCHAR = "is_pull";

		public otManagedMessage(long iuid, otMessageDataManager manager)
			: base(iuid, TableName(), manager != null ? manager.GetManagedDataContext() : null)
		{
		}

		internal static otManagedMessage GetExistingMessageWithId(long objectId)
		{
			otManagedMessage output = null;
			otManagedDataContext pContext = otMessageDataManager.Instance().GetManagedDataContext();
			if (pContext != null && pContext.ObjectExistsWithIdInTable(objectId, TableName(), false))
			{
				output = new otManagedMessage(objectId, otMessageDataManager.Instance());
			}
			return output;
		}

		internal static otManagedMessage GetExistingOrCreateNewMessageWithId(long objectId)
		{
			otManagedMessage output = GetExistingMessageWithId(objectId);
			if (output == null)
			{
				otManagedDataContext pContext = otMessageDataManager.Instance().GetManagedDataContext();
				if (pContext != null && pContext.CreateNewManagedDataWithIdInTable(objectId, TableName()))
				{
					output = new otManagedMessage(objectId, otMessageDataManager.Instance());
				}
			}
			return output;
		}

		/// <summary>
		/// A pull message from the message list: kept under its "id", with its fields overwritten
		/// from the JSON on every load.
		/// </summary>
		public static otManagedMessage loadFromJsonObjectAndInsertIfNecessary(IJsonObject json)
		{
			otManagedMessage message = GetExistingOrCreateNewMessageWithId(json.GetAsInt64("id"));
			if (message != null)
			{
				message.SetFromJson(json, true);
			}
			return message;
		}

		/// <summary>
		/// A push message; when isRead is true its read marker is written as well.
		/// </summary>
		public static otManagedMessage loadFromNotificationDataAndInsertIfNecessary(IJsonObject json, bool isRead)
		{
			otManagedMessage message = GetExistingOrCreateNewMessageWithId(json.GetAsInt64("id"));
			if (message != null)
			{
				message.SetFromJson(json, false);
				if (isRead && !message.IsRead())
				{
					otManagedReadMessage.CreateReadMessageWithId(message.GetObjectId());
				}
			}
			return message;
		}

		protected virtual void SetFromJson(IJsonObject json, bool isPull)
		{
			putInt64AtColumnNamed(MESSAGES_CHANNEL_ID_COL_WCHAR, json.GetAsInt64("message_channel_id"));
			putStringAtColumnNamed(MESSAGES_TITLE_COL_WCHAR, otString.CreateString(json.GetAsString("title")));
			putStringAtColumnNamed(MESSAGES_BODY_COL_WCHAR, otString.CreateString(json.GetAsString("body")));
			putInt64AtColumnNamed(MESSAGES_START_DATE_COL_WCHAR, json.GetAsInt64("start_date"));
			putInt64AtColumnNamed(MESSAGES_END_DATE_COL_WCHAR, json.GetAsInt64("end_date"));
			putInt64AtColumnNamed(MESSAGES_IS_PULL_COL_WCHAR, isPull ? 1L : 0L);
			Save();
		}

		/// <summary>
		/// Dates are UTC seconds; an end date of 0 means the message does not expire.
		/// </summary>
		public virtual bool IsValidInTime()
		{
			long now = otDevice.Instance().GetUTCTime();
			long start = getInt64AtColumnNamed(MESSAGES_START_DATE_COL_WCHAR);
			long end = getInt64AtColumnNamed(MESSAGES_END_DATE_COL_WCHAR);
			return start <= now && (end == 0 || now <= end);
		}

		/// <summary>
		/// A read marker shares the message's id.
		/// </summary>
		public virtual bool IsRead()
		{
			return otManagedReadMessage.GetExistingReadMessageWithId(GetObjectId()) != null;
		}

		public override otString GetTableName() { return mTableModel.GetTableName(); }

		public static otString TableName() { return TableModel().GetTableName(); }

		public static otTableModel TableModel()
		{
			if (mTableModel == null)
			{
				mTableModel = new otTableModel(TABLE_NAME_WCHAR);
				AddAttribute(MESSAGES_TITLE_COL_WCHAR, otDataModel.MODEL_TYPE_STRING);
				AddAttribute(MESSAGES_BODY_COL_WCHAR, otDataModel.MODEL_TYPE_STRING);
				AddAttribute(MESSAGES_START_DATE_COL_WCHAR, otDataModel.MODEL_TYPE_INT64);
				AddAttribute(MESSAGES_END_DATE_COL_WCHAR, otDataModel.MODEL_TYPE_INT64);
				AddAttribute(MESSAGES_IS_PULL_COL_WCHAR, otDataModel.MODEL_TYPE_INT64);
			}
			return mTableModel;
		}

		private static void AddAttribute(String name, int type)
		{
			otTableModelAttribute pAttr = new otTableModelAttribute();
			pAttr.SetName(name);
			pAttr.SetType(type);
			pAttr.SetOptional(true);
			pAttr.SetUnique(false);
			mTableModel.AddAttribute(pAttr);
		}
	}
}
