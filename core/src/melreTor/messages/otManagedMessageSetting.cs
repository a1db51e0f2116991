/*
 * Stores per-device key/value settings for the messaging code as rows of the message_settings
 * table. Each row holds a key, a numeric type tag, a text value and a device id. Values of every
 * kind are kept as text: booleans as 'true' or 'false' and integers as decimal digits, and the
 * typed getters convert them back. UpdateOrCreateSettingForThisDevice finds the row for a key and
 * the current device with a raw SQL query, or else creates a row with a generated id; it then
 * writes all four columns and saves. The id-based lookup and create helpers and the lazily built
 * table model follow the same pattern as the channel class.
 */
using System;
using core.talleVia.types;
using core.talleVia.util;
using core.otData.managedData;
using core.melreTor.messages;
using core.talleVia.device;
using core.otData.sql;

namespace core.melreTor.messages
{
	class otManagedMessageSetting : otManagedData
	{
		/// <summary>
		/// Created once by TableModel(); GetTableName() depends on it already existing.
		/// </summary>
		internal static otTableModel mTableModel = null;

		internal static String TABLE_NAME_WCHAR="message_settings";
		internal static String SETTING_COLNAME_KEY_COL_WCHAR = "setting_key";
		internal static String SETTING_COLNAME_TYPE_COL_WCHAR = "setting_type";
		internal static String SETTING_COLNAME_VALUE_COL_WCHAR = "setting_value";
		internal static String SETTING_COLNAME_DEVICEID_COL_WCHAR = "device_id";	
		/// <summary>
		/// Known setting keys. UpdateOrCreateSettingForThisDevice accepts any key string, not only
		/// these.
		/// </summary>
		internal static String SETTING_KEY_ENABLE_ALL = "enableAllMessageTypes";
		internal static String SETTING_KEY_ENABLE_BADGING = "enableBadging";
		internal static String SETTING_KEY_ENABLE_APPIRATER = "enableAppirater";
		internal static String SETTING_KEY_ENABLE_MESSAGE_CENTER = "enableMessageCenter";
		internal static String SETTING_KEY_ENABLE_PUSH = "enablePush";	
		internal static String SETTING_KEY_RATING_LAST_VERSION = "lastVersionRatingRequested";
		internal static String SETTING_KEY_LAST_RATING_REQUEST_DATE = "lastRatingRequestDate";
		internal static String SETTING_KEY_LAST_CHANNEL_SYNC_DATE = "lastChannelSyncDate";	
		internal static String SETTING_KEY_LAST_MESSAGE_CHECK_DATE = "lastMessageCheckDate";
		internal static String SETTING_KEY_TEST_MESSAGES = "testMessages"; 
		/// <summary>
		/// Type tags stored in the setting_type column. They label the value, but no conversion in
		/// this class reads them.
		/// </summary>
		internal static int SETTING_TYPE_INT = 0;
		internal static int SETTING_TYPE_BOOL = 1;
		internal static int SETTING_TYPE_STRING = 2;
		internal static int SETTING_TYPE_FLOAT = 3;   
		/// <summary>
		/// Text forms used for booleans; GetBoolValue compares against the true form without regard
		/// to case.
		/// </summary>
		internal static String SETTING_BOOL_VALUE_TRUE = "true";
		internal static String SETTING_BOOL_VALUE_FALSE = "false";	

	    private void convHelper(){}

		internal virtual	otString GetKey()
		{
			return getStringAtColumnNamed(SETTING_COLNAME_KEY_COL_WCHAR);
		}
			
		internal virtual	void SetKey(otString Key)
		{
			putStringAtColumnNamed(SETTING_COLNAME_KEY_COL_WCHAR, Key);
		}
			
		internal virtual void SetKey(String Key)
		{
			otString Key_otString = otString.CreateString(Key);
			SetKey(Key_otString);
			Key_otString=null;
		}
			
		internal virtual	long GetTypeId()
		{
			return getInt64AtColumnNamed(SETTING_COLNAME_TYPE_COL_WCHAR);
		}
			
		internal virtual	void SetTypeId(long TypeId)
		{
			putInt64AtColumnNamed(SETTING_COLNAME_TYPE_COL_WCHAR, TypeId);
		}
			
		internal virtual	otString GetSettingValue()
		{
			return getStringAtColumnNamed(SETTING_COLNAME_VALUE_COL_WCHAR);
		}
			
		internal virtual	void SetSettingValue(otString SettingValue)
		{
			putStringAtColumnNamed(SETTING_COLNAME_VALUE_COL_WCHAR, SettingValue);
		}
			
		internal virtual void SetSettingValue(String SettingValue)
		{
			otString SettingValue_otString = otString.CreateString(SettingValue);
			SetSettingValue(SettingValue_otString);
			SettingValue_otString=null;
		}
			
		internal virtual	otString GetDeviceID()
		{
			return getStringAtColumnNamed(SETTING_COLNAME_DEVICEID_COL_WCHAR);
		}
			
		internal virtual	void SetDeviceID(otString DeviceID)
		{
			putStringAtColumnNamed(SETTING_COLNAME_DEVICEID_COL_WCHAR, DeviceID);
		}
			
		internal virtual void SetDeviceID(String DeviceID)
		{
			otString DeviceID_otString = otString.CreateString(DeviceID);
			SetDeviceID(DeviceID_otString);
			DeviceID_otString=null;
		}
		/// <summary>
		/// A null manager passes a null context to the base. Calling TableName() here builds the
		/// static model before any instance can call GetTableName().
		/// </summary>
		public otManagedMessageSetting(long iuid, otMessageDataManager manager)
			: base(iuid, TableName(), manager != null ? manager.GetManagedDataContext() : null)
		{
		}


		internal static otManagedMessageSetting GetExistingMessageSettingWithId(long objectId)
		{
			return GetExistingMessageSettingWithIdWithManager(otMessageDataManager.Instance(), objectId);		
		}


		/// <summary>
		/// Returns null unless the manager, its context and a row with objectId all exist; nothing
		/// is created.
		/// </summary>
		internal static otManagedMessageSetting GetExistingMessageSettingWithIdWithManager(otMessageDataManager manager, long objectId)
		{
			otManagedMessageSetting output = null;
			if(manager != null)
			{
				otManagedDataContext pContext = manager.GetManagedDataContext();
				if(pContext != null && pContext.ObjectExistsWithIdInTable(objectId, TableName(), false))
				{
					output = new otManagedMessageSetting(objectId, manager);
				}
			}
			return output;
		}


		internal static otArray<otManagedMessageSetting> GetExistingMessageSettingsWithIds(otArray<otInt64> objectIds)
		{
			return GetExistingMessageSettingsWithIdsWithManager(otMessageDataManager.Instance(), objectIds);
		}


		/// <summary>
		/// Keeps only the ids that exist, in input order. The array is created on the first hit, so
		/// null input, empty input or no matches all give null.
		/// </summary>
		internal static otArray<otManagedMessageSetting> GetExistingMessageSettingsWithIdsWithManager(otMessageDataManager manager, otArray<otInt64> objectIds)
		{
			if(objectIds == null || objectIds.Length() == 0)
			{
				return null;
			}

			otMutableArray<otManagedMessageSetting> output = null;
			int c = (int)objectIds.Length();
			int i =0;
			for(i =0; i < c; i++)
			{
				otInt64 curr = objectIds.GetAt(i);
				otManagedMessageSetting object_New = GetExistingMessageSettingWithIdWithManager(manager, curr.GetValue());
				if(object_New != null)
				{
					if(output == null)
					{
						output = new otMutableArray<otManagedMessageSetting>((int)objectIds.Length(), 10); 
					}
					output.Append(object_New);
				}
			}

			return output;
		}


		internal static otManagedMessageSetting GetExistingOrCreateNewMessageSettingWithId(long objectId)
		{
			return GetExistingOrCreateNewMessageSettingWithIdWithManager(otMessageDataManager.Instance(), objectId);		
		}


		/// <summary>
		/// Creates a row with the caller's id only after a lookup finds none. The result is null if
		/// the manager or context is null or if creation fails.
		/// </summary>
		internal static otManagedMessageSetting GetExistingOrCreateNewMessageSettingWithIdWithManager(otMessageDataManager manager, long objectId)
		{
			otManagedMessageSetting output = GetExistingMessageSettingWithIdWithManager(manager, objectId);	
			if(output == null && manager != null)
			{
				otManagedDataContext pContext = manager.GetManagedDataContext();
				if(pContext != null && pContext.CreateNewManagedDataWithIdInTable(objectId, TableName()))
				{
					output = new otManagedMessageSetting(objectId, manager);
				}
			}
			return output;
		}


		/// <summary>
		/// Every input id yields one entry, with null where creation failed, so the indexes line up
		/// with objectIds.
		/// </summary>
		internal static otArray<otManagedMessageSetting> GetExistingOrCreateNewMessageSettingsWithIdsWithManager(otMessageDataManager manager, otArray<otInt64> objectIds)
		{
			otMutableArray<otManagedMessageSetting> output = null;
			if(objectIds == null || objectIds.Length() == 0)
			{
				return output;
			}

			int c = (int)objectIds.Length();
			output = new otMutableArray<otManagedMessageSetting>(c, 10); 
			int i=0;
			for(i=0; i < c; i++)
			{
				otInt64 curr = objectIds.GetAt(i);
				otManagedMessageSetting object_New = GetExistingOrCreateNewMessageSettingWithIdWithManager(manager, curr.GetValue());
				output.Append(object_New);
			}
			return output;
		}


		internal static otArray<otManagedMessageSetting> GetAllMessageSettings()
		{
			return GetAllMessageSettingsWithManager(otMessageDataManager.Instance());
		}


		internal static otArray<otManagedMessageSetting> GetAllMessageSettingsWithManager(otMessageDataManager manager)
		{
			otArray<otInt64> ids = GetAllMessageSettingIdsWithManager(manager);
			return GetExistingMessageSettingsWithIdsWithManager(manager, ids);
		}


		internal static otArray<otInt64> GetAllMessageSettingIds()
		{
			return GetAllMessageSettingIdsWithManager(otMessageDataManager.Instance());
		}


		/// <summary>
		/// An empty fetch result is returned as null, which the batch lookup also returns for empty
		/// input.
		/// </summary>
		internal static otArray<otInt64> GetAllMessageSettingIdsWithManager(otMessageDataManager manager)
		{
			otFetchRequest request = new otFetchRequest(TableName());
			otArray<otInt64> output = manager.GetManagedDataContext().PerformFetchRequest(request);
			request=null;

			if(output != null && output.Length() == 0){
				 output = null;
			}
			return output;
		}


		/// <summary>
		/// Lets the data context choose the row id. Only an id greater than 0 counts as success;
		/// otherwise null is returned and no object is wrapped.
		/// </summary>
		public static otManagedMessageSetting CreateNewMessageSettingWithGeneratedIDWithManager(otMessageDataManager manager)
		{
			otManagedMessageSetting setting = null;
			if(manager != null)
			{
				otManagedDataContext pContext = manager.GetManagedDataContext();
				if(pContext != null)
				{
					otString tableName = otString.CreateString(TABLE_NAME_WCHAR);
					long remoteId = pContext.CreateNewManagedDataWithGeneratedIdInTable(tableName);
					if(remoteId > 0)
					{
						setting = new otManagedMessageSetting(remoteId, manager);
					}
					tableName=null;
				}
			}
			return setting;
		}


		/// <summary>
		/// Doubles each single quote so the value can sit inside a quoted SQL literal: it's becomes
		/// it''s. Null passes through as null.
		/// </summary>
		private static String EscapeSqlLiteral(String value)
		{
			return value != null ? value.Replace("'", "''") : null;
		}


		/// <summary>
		/// Queries for the rowid whose key and device id both match the current device, with both
		/// values escaped and placed between single quotes. Only the first row of the cursor is
		/// used, so if duplicates exist one of them is returned. The result is null when there is
		/// no match or no cursor.
		/// </summary>
		public static otManagedMessageSetting GetSettingForKeyForThisDevice(String settingKey)
		{
			String deviceId = otDevice.Instance().GetDeviceId();
			otString sql_template = otString.StringWithFormat("SELECT rowid FROM %1$@ WHERE %2$@ = '%3$@' AND %4$@ = '%5$@'", TableName().ToPlatformString(), SETTING_COLNAME_KEY_COL_WCHAR, EscapeSqlLiteral(settingKey), SETTING_COLNAME_DEVICEID_COL_WCHAR, EscapeSqlLiteral(deviceId));
			ISQLCursor cursor =  otMessageDataManager.Instance().GetManagedDataContext().GetAccessor().CreateCursorFromQuery(sql_template);
			otManagedMessageSetting setting = null;
			if(cursor != null && cursor.First())
			{
				setting = new otManagedMessageSetting(cursor.GetInt64AtCol(0), otMessageDataManager.Instance());
			}
			cursor = null; 
			return setting;
		}


		/// <summary>
		/// Key plus device id act as the logical key. The schema does not make them unique, so this
		/// lookup before creating is what keeps one row per key per device. All four columns are
		/// rewritten, including device id and type, and then the row is saved. The result is null
		/// only when creation fails.
		/// </summary>
		public static otManagedMessageSetting UpdateOrCreateSettingForThisDevice(String settingKey, int settingType, String settingValue)
		{
			otManagedMessageSetting setting = GetSettingForKeyForThisDevice(settingKey);
			if(setting == null)
			{
				setting = otManagedMessageSetting.CreateNewMessageSettingWithGeneratedIDWithManager(otMessageDataManager.Instance());
			}
			if(setting != null)
			{
				setting.SetDeviceID(otDevice.Instance().GetDeviceId());
				setting.SetKey(settingKey);
				setting.SetTypeId(settingType);
				setting.SetSettingValue(settingValue);
				
				setting.Save();
			}

			return setting;
		}


		/// <summary>
		/// Stores the flag as the text 'true' or 'false'; settingType is written as given.
		/// </summary>
		public static otManagedMessageSetting UpdateOrCreateSettingForThisDevice(String settingKey, int settingType, bool settingValue)
		{
			return otManagedMessageSetting.UpdateOrCreateSettingForThisDevice(settingKey, settingType, (settingValue?SETTING_BOOL_VALUE_TRUE:SETTING_BOOL_VALUE_FALSE));
		}


		/// <summary>
		/// Formats the number as decimal text, so 42 becomes '42', and then uses the string
		/// overload.
		/// </summary>
		public static otManagedMessageSetting UpdateOrCreateSettingForThisDevice(String settingKey, int settingType, long settingValue)
		{
			otMutableString valueStr = otMutableString.CreateMutableString();
			valueStr.AppendInt64(settingValue);
			return otManagedMessageSetting.UpdateOrCreateSettingForThisDevice(settingKey, settingType, valueStr.ToPlatformString());
		}


		public virtual void SetBoolValue(bool val)
		{
			SetSettingValue(val ? SETTING_BOOL_VALUE_TRUE : SETTING_BOOL_VALUE_FALSE);
		}
		 
		/// <summary>
		/// The comparison ignores case, so 'TRUE' and 'True' read as true; null, empty or any other
		/// text reads as false.
		/// </summary>
		public virtual bool GetBoolValue()
		{
			if(GetSettingValue() != null && GetSettingValue().Length() > 0 && otStringUtilities.Stricmp(GetSettingValue().ToPlatformString(), SETTING_BOOL_VALUE_TRUE) == 0)
			{
				return true;
			}
			return false;
		}
		 
		/// <summary>
		/// Writes the decimal text of value, so SetIntValue(-5) stores '-5'; the type column is not
		/// changed.
		/// </summary>
		public virtual void SetIntValue(long value)
		{
			otMutableString intStr = otMutableString.CreateMutableString();
			intStr.AppendInt64(value);
			SetSettingValue(intStr.ToPlatformString());
			intStr=null;
		}
		 
		/// <summary>
		/// Parses the stored text with ToINT64, so a value written by SetIntValue reads back
		/// unchanged.
		/// </summary>
		public virtual long GetIntValue()
		{
			return GetSettingValue().ToINT64();
		}
 
        
		
        

        

        public override otString GetTableName() { return mTableModel.GetTableName(); }


    	public static otString TableName(){ return TableModel().GetTableName(); }


		/// <summary>
		/// Builds the four-column model on the first call: key, value and device id as strings and
		/// type as int64, all optional, none unique and none given a default. Later calls return
		/// the same object.
		/// </summary>
		public static otTableModel TableModel()
		{
			if(mTableModel == null){
				mTableModel = new otTableModel(TABLE_NAME_WCHAR);
				otTableModelAttribute pAttr = new otTableModelAttribute();
				pAttr.SetName(SETTING_COLNAME_KEY_COL_WCHAR);
				pAttr.SetType(otDataModel.MODEL_TYPE_STRING);
				pAttr.SetOptional(true);
				pAttr.SetUnique(false);
				mTableModel.AddAttribute(pAttr);
				pAttr=null;
				otTableModelAttribute pAttr2 = new otTableModelAttribute();
				pAttr2.SetName(SETTING_COLNAME_TYPE_COL_WCHAR);
				pAttr2.SetType(otDataModel.MODEL_TYPE_INT64);
				pAttr2.SetOptional(true);
				pAttr2.SetUnique(false);
				mTableModel.AddAttribute(pAttr2);
				pAttr2=null;
				otTableModelAttribute pAttr3 = new otTableModelAttribute();
				pAttr3.SetName(SETTING_COLNAME_VALUE_COL_WCHAR);
				pAttr3.SetType(otDataModel.MODEL_TYPE_STRING);
				pAttr3.SetOptional(true);
				pAttr3.SetUnique(false);
				mTableModel.AddAttribute(pAttr3);
				pAttr3=null;
				otTableModelAttribute pAttr4 = new otTableModelAttribute();
				pAttr4.SetName(SETTING_COLNAME_DEVICEID_COL_WCHAR);
				pAttr4.SetType(otDataModel.MODEL_TYPE_STRING);
				pAttr4.SetOptional(true);
				pAttr4.SetUnique(false);
				mTableModel.AddAttribute(pAttr4);
				pAttr4=null;
			}
			return mTableModel;
		}
		
	}
}
