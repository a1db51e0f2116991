/*
 * Stores a user device as a row in the user_devices table: a display name, a device identifier and
 * a sort index. Accessors read and write by column name through the otManagedData base, and each
 * string setter has a plain-string overload that wraps the value with otString.CreateString and
 * delegates to the otString version. TableModel lazily builds a static schema in which name and
 * identifier are required, the identifier is declared unique, and the sort index is optional with
 * a default of 99999.
 */
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.otData.managedData;


namespace core.sybeTor.annotations
{
	internal class otAnnotationUserDevice : otManagedData
	{		
		internal static string USER_DEVICE_TABLE_NAME_WCHAR = "user_devices";

		//////////////////////////////////////////////////////////////////////////////

		internal static long USER_DEVICE_NAME_COL_ID = 1;
		internal static string USER_DEVICE_NAME_COL_WCHAR = "name";

		//////////////////////////////////////////////////////////////////////////////

		internal static long USER_DEVICE_IDENTIFIER_COL_ID = 2;
		internal static string USER_DEVICE_IDENTIFIER_COL_WCHAR = "device_identifier";

		//////////////////////////////////////////////////////////////////////////////

		internal static long USER_DEVICE_USER_SORT_INDEX_COL_ID = 3;
		internal static string USER_DEVICE_USER_SORT_INDEX_COL_WCHAR = "user_sort_index";

		//////////////////////////////////////////////////////////////////////////////

		private void convHelper()
		{
		}

		internal virtual otString GetName()
		{
			return this.getStringAtColumnNamed(USER_DEVICE_NAME_COL_WCHAR);
		}

		internal virtual void SetName(otString Name)
		{
			this.putStringAtColumnNamed(USER_DEVICE_NAME_COL_WCHAR, Name);
		}

		internal virtual void SetName(string Name)
		{
				// Converting first means both overloads end in the same putStringAtColumnNamed
				// call and store the value the same way.
				otString Name_otS = otString.CreateString(Name);
				SetName(Name_otS);
				Name_otS = null;
		}

		//////////////////////////////////////////////////////////////////////////////

		internal virtual otString GetDeviceIdentifier()
		{
			return this.getStringAtColumnNamed(USER_DEVICE_IDENTIFIER_COL_WCHAR);
		}

		internal virtual void SetDeviceIdentifier(otString DeviceIdentifier)
		{
			this.putStringAtColumnNamed(USER_DEVICE_IDENTIFIER_COL_WCHAR, DeviceIdentifier);
		}

		internal virtual void SetDeviceIdentifier(string DeviceIdentifier)
		{
				otString DeviceIdentifier_otS = otString.CreateString(DeviceIdentifier);
				SetDeviceIdentifier(DeviceIdentifier_otS);
				DeviceIdentifier_otS = null;
		}

		//////////////////////////////////////////////////////////////////////////////

		internal virtual long GetUserSortIndex()
		{
			// The sort index is stored as a 64-bit integer; rows never given one take the default
			// declared in TableModel.
			return this.getInt64AtColumnNamed(USER_DEVICE_USER_SORT_INDEX_COL_WCHAR);
		}

		internal virtual void SetUserSortIndex(long UserSortIndex)
		{
			this.putInt64AtColumnNamed(USER_DEVICE_USER_SORT_INDEX_COL_WCHAR, UserSortIndex);
		}

		//////////////////////////////////////////////////////////////////////////////

		internal static otTableModel mTableModel = null;

		//////////////////////////////////////////////////////////////////////////////

		public otAnnotationUserDevice(long iuid, core.sybeTor.annotations.otAnnotationManager manager) : base(iuid, otAnnotationUserDevice.TableName(), manager == null ? (otManagedDataContext)null : manager.GetManagedDataContext())
		{

		}

		//////////////////////////////////////////////////////////////////////////////
		/* @Override */
		public override otString GetTableName()
		{
			// The model is already built here because the constructor's base call goes through
			// TableName(), which runs TableModel().
			return mTableModel.GetTableName();
		}

		//////////////////////////////////////////////////////////////////////////////

		public static otString TableName()
		{
			return otAnnotationUserDevice.TableModel().GetTableName();
		}

		//////////////////////////////////////////////////////////////////////////////

		public static otTableModel TableModel()
		{
			// Built once on the first call and reused by every instance afterwards.
			if (mTableModel == null)
			{

				mTableModel = new otTableModel(USER_DEVICE_TABLE_NAME_WCHAR);

				otTableModelAttribute NameCol = new otTableModelAttribute();
				NameCol.SetName(USER_DEVICE_NAME_COL_WCHAR);
				NameCol.SetType(otDataModel.MODEL_TYPE_STRING);
				NameCol.SetOptional(false);
				NameCol.SetUnique(false);
				mTableModel.AddAttribute(NameCol);
				NameCol = null;

				//////////////////////////////////////////////////////////////////////////////

				otTableModelAttribute DeviceIdentifierCol = new otTableModelAttribute();
				DeviceIdentifierCol.SetName(USER_DEVICE_IDENTIFIER_COL_WCHAR);
				DeviceIdentifierCol.SetType(otDataModel.MODEL_TYPE_STRING);
				DeviceIdentifierCol.SetOptional(false);
				// The identifier is the only column declared unique in this schema; names may
				// repeat across rows.
				DeviceIdentifierCol.SetUnique(true);
				mTableModel.AddAttribute(DeviceIdentifierCol);
				DeviceIdentifierCol = null;

				//////////////////////////////////////////////////////////////////////////////

				otTableModelAttribute UserSortIndexCol = new otTableModelAttribute();
				UserSortIndexCol.SetName(USER_DEVICE_USER_SORT_INDEX_COL_WCHAR);
				UserSortIndexCol.SetType(otDataModel.MODEL_TYPE_INT64);
				UserSortIndexCol.SetOptional(true);
				// Rows created without a sort index are given 99999 as the declared default.
				UserSortIndexCol.SetDefaultValue(99999L);
				UserSortIndexCol.SetUnique(false);
				mTableModel.AddAttribute(UserSortIndexCol);
				UserSortIndexCol = null;

			}

			return mTableModel;
		}
	}

}
