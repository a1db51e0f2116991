/*
 * Read markers are rows in read_messages, each under the id of the message it marks, so a message
 * counts as read exactly when such a row exists. Both lookups go through the message data
 * manager's context and return null when there is no context or the check or insert fails.
 */
using core.otData.managedData;
using core.talleVia.types;

namespace core.melreTor.messages
{
	/// <summary>
	/// Read marker of a message: a row in read_messages under the message's own id.
	/// </summary>
	internal class otManagedReadMessage : otManagedData
	{
		internal static otTableModel mTableModel = null;
		internal static string TABLE_NAME_WCHAR = "read_messages";

		public otManagedReadMessage(long iuid, otMessageDataManager manager)
			: base(iuid, TableName(), manager != null ? manager.GetManagedDataContext() : null)
		{
		}

		internal static otManagedReadMessage GetExistingReadMessageWithId(long objectId)
		{
			otManagedReadMessage output = null;
			otManagedDataContext context = otMessageDataManager.Instance().GetManagedDataContext();
			if (context != null && context.ObjectExistsWithIdInTable(objectId, TableName(), false))
			{
				output = new otManagedReadMessage(objectId, otMessageDataManager.Instance());
			}
			return output;
		}

		internal static otManagedReadMessage CreateReadMessageWithId(long objectId)
		{
			otManagedReadMessage output = null;
			otManagedDataContext context = otMessageDataManager.Instance().GetManagedDataContext();
			if (context != null && context.CreateNewManagedDataWithIdInTable(objectId, TableName()))
			{
				output = new otManagedReadMessage(objectId, otMessageDataManager.Instance());
			}
			return output;
		}

		/// <summary>
		/// mTableModel is never null here, because every constructor calls TableName() through the
		/// base call, which builds the model first.
		/// </summary>
		public override otString GetTableName() { return mTableModel.GetTableName(); }

		public static otString TableName() { return TableModel().GetTableName(); }

		public static otTableModel TableModel()
		{
			if (mTableModel == null)
			{
				// The model declares no attributes; a row holds only its id.
				mTableModel = new otTableModel(TABLE_NAME_WCHAR);
			}
			return mTableModel;
		}
	}
}
