/*
 * Maps rows of the "shared_meta_data" table, each holding a device id, a key and a value. The
 * value lives in one column that the accessors read and write as a string, as a 64-bit integer, or
 * as a bool stored as 1 or 0. Lookups go through a fetch controller and take the first row in
 * section 0: one lookup matches the key for any device, and the other also matches the current
 * device id. New rows come from a generated id with no fields set. The table name comes from a
 * lazily built static table model.
 */
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.exception;
using core.talleVia.util;
using core.otData.managedData;
using core.talleVia.device;

namespace core.sybeTor.library
{
	internal class otLibrarySharedMetadata : otManagedData
	{
		internal static otTableModel mTableModel = null;
		internal static string TABLE_NAME_WCHAR = "shared_meta_data";
		internal static string META_DATA_DEVICE_ID_COL_WCHAR = "meta_data_device_id";
		internal static string META_DATA_KEY_COL_WCHAR = "meta_data_key";
		internal static string META_DATA_VALUE_COL_WCHAR = "meta_data_value";
		/// <summary>
		/// This is a device-id value, not a column name. Neither lookup below filters on it, so a
		/// row tagged with it matches the this-device lookup only if the device id is the same
		/// text.
		/// </summary>
		internal static string ALL_DEVICES_WCHAR = "all_devices";
		internal static string PURCHASE_SCAN_COMPLETE_KEY = "purchase_scan_complete";

		internal virtual otString GetMetaDataKey()
		{
			return getStringAtColumnNamed(META_DATA_KEY_COL_WCHAR);
		}

		internal virtual void SetMetaDataKey(otString MetaDataKey)
		{
			putStringAtColumnNamed(META_DATA_KEY_COL_WCHAR, MetaDataKey);
		}

		internal virtual void SetMetaDataKey(string MetaDataKey)
		{
			otString MetaDataKeyStringObj = otString.CreateString(MetaDataKey);
			SetMetaDataKey(MetaDataKeyStringObj);
			MetaDataKeyStringObj = null;
		}

		internal virtual otString GetMetaDataDeviceID()
		{
			return getStringAtColumnNamed(META_DATA_DEVICE_ID_COL_WCHAR);
		}

		internal virtual void SetMetaDataDeviceID(otString MetaDataDeviceID)
		{
			putStringAtColumnNamed(META_DATA_DEVICE_ID_COL_WCHAR, MetaDataDeviceID);
		}

		internal virtual void SetMetaDataDeviceID(string MetaDataDeviceID)
		{
			otString MetaDataDeviceIDStringObj = otString.CreateString(MetaDataDeviceID);
			SetMetaDataDeviceID(MetaDataDeviceIDStringObj);
			MetaDataDeviceIDStringObj = null;
		}

		internal virtual otString GetMetaDataValue()
		{
			return getStringAtColumnNamed(META_DATA_VALUE_COL_WCHAR);
		}

		internal virtual void SetMetaDataValue(otString MetaDataValue)
		{
			putStringAtColumnNamed(META_DATA_VALUE_COL_WCHAR, MetaDataValue);
		}

		internal virtual void SetMetaDataValue(string MetaDataValue)
		{
			otString MetaDataValueStringObj = otString.CreateString(MetaDataValue);
			SetMetaDataValue(MetaDataValueStringObj);
			MetaDataValueStringObj = null;
		}

		/// <summary>
		/// The value column is modelled as a string in TableModel, and these integer accessors use
		/// that same column.
		/// </summary>
		internal virtual long GetMetaDataValueAsInt()
		{
			return getInt64AtColumnNamed(META_DATA_VALUE_COL_WCHAR);
		}

		internal virtual void SetMetaDataValueAsInt(long MetaDataValueAsInt)
		{
			putInt64AtColumnNamed(META_DATA_VALUE_COL_WCHAR, MetaDataValueAsInt);
		}

		/// <summary>
		/// Any nonzero stored number reads as true; the setter writes 1 for true and 0 for false.
		/// </summary>
		internal virtual bool IsMetaDataValueAsBool()
		{
			return getInt64AtColumnNamed(META_DATA_VALUE_COL_WCHAR) != 0;
		}

		internal virtual void SetMetaDataValueAsBool(bool MetaDataValueAsBool)
		{
			putInt64AtColumnNamed(META_DATA_VALUE_COL_WCHAR, (MetaDataValueAsBool) ? 1 : 0);
		}

		public otLibrarySharedMetadata(long iuid, otLibrary library) : base(iuid, otLibrarySharedMetadata.TableName(), library != null ? library.GetManagedDataContext() : null)
		{
		}

		/// <summary>
		/// Returns null when the library or its context is missing, or when the generated id is
		/// zero or less. The key, device id and value are all unset, so the caller must fill them
		/// in.
		/// </summary>
		public static otLibrarySharedMetadata CreateNewMetadataWithGeneratedID()
		{
			otLibrarySharedMetadata metadata = null;
			otLibrary library = otLibrary.Instance();
			if (library != null)
			{
				otManagedDataContext context = library.GetManagedDataContext();
				if (context != null)
				{
					long iuid = context.CreateNewManagedDataWithGeneratedIdInTable(TableName());
					if (iuid > 0)
					{
						metadata = new otLibrarySharedMetadata(iuid, library);
					}
				}
			}
			return metadata;
		}

		/// <summary>
		/// Filters on the key alone, so when several devices have a row for the key, the one
		/// returned depends on the controller's row order.
		/// </summary>
		public static otLibrarySharedMetadata GetMetadataForKeyForAnyDevice(string key)
		{
			otLibrary library = otLibrary.Instance();
			otFetchController fc = new otFetchController(library, TableName());
			otFetchPredicate predicate = new otFetchPredicate();
			predicate.AndColumnConstraint(META_DATA_KEY_COL_WCHAR, key);
			fc.SetPredicate(predicate);
			predicate = null;
			otLibrarySharedMetadata metadata = null;
			if (fc.GetTotalRowsInSection(0) > 0)
			{
				metadata = new otLibrarySharedMetadata(fc.GetManagedDataIDAt(0, 0).GetValue(), library);
			}
			return metadata;
		}

		/// <summary>
		/// Adds a device id constraint taken from otDevice, so rows written by other devices are
		/// not returned.
		/// </summary>
		public static otLibrarySharedMetadata GetMetadataForKeyForThisDevice(string key)
		{
			otLibrary library = otLibrary.Instance();
			otFetchController fc = new otFetchController(library, TableName());
			otFetchPredicate predicate = new otFetchPredicate();
			predicate.AndColumnConstraint(META_DATA_KEY_COL_WCHAR, key);
			predicate.AndColumnConstraint(META_DATA_DEVICE_ID_COL_WCHAR, otDevice.Instance().GetDeviceId());
			fc.SetPredicate(predicate);
			predicate = null;
			otLibrarySharedMetadata metadata = null;
			if (fc.GetTotalRowsInSection(0) > 0)
			{
				metadata = new otLibrarySharedMetadata(fc.GetManagedDataIDAt(0, 0).GetValue(), library);
			}
			fc = null;
			return metadata;
		}

		public override core.talleVia.types.otString GetTableName()
		{
			return mTableModel.GetTableName();
		}

		public static core.talleVia.types.otString TableName()
		{
			return TableModel().GetTableName();
		}

		public static core.otData.managedData.otTableModel TableModel()
		{
			if (mTableModel == null)
			{
				// Uses the one-argument otTableModel constructor, whereas otAuthor and
				// otLibraryMetaData pass false as a second argument.
				mTableModel = new core.otData.managedData.otTableModel(TABLE_NAME_WCHAR);

				core.otData.managedData.otTableModelAttribute deviceIDAttribute = new core.otData.managedData.otTableModelAttribute();
				deviceIDAttribute.SetName(META_DATA_DEVICE_ID_COL_WCHAR);
				deviceIDAttribute.SetType(core.otData.managedData.otDataModel.MODEL_TYPE_STRING);
				deviceIDAttribute.SetOptional(true);
				deviceIDAttribute.SetUnique(false);
				mTableModel.AddAttribute(deviceIDAttribute);
				deviceIDAttribute = null;

				core.otData.managedData.otTableModelAttribute keyAttribute = new core.otData.managedData.otTableModelAttribute();
				keyAttribute.SetName(META_DATA_KEY_COL_WCHAR);
				keyAttribute.SetType(core.otData.managedData.otDataModel.MODEL_TYPE_STRING);
				keyAttribute.SetOptional(true);
				keyAttribute.SetUnique(false);
				mTableModel.AddAttribute(keyAttribute);
				keyAttribute = null;

				core.otData.managedData.otTableModelAttribute valueAttribute = new core.otData.managedData.otTableModelAttribute();
				valueAttribute.SetName(META_DATA_VALUE_COL_WCHAR);
				valueAttribute.SetType(core.otData.managedData.otDataModel.MODEL_TYPE_STRING);
				valueAttribute.SetOptional(true);
				valueAttribute.SetUnique(false);
				mTableModel.AddAttribute(valueAttribute);
				valueAttribute = null;
			}
			return mTableModel;
		}
		
		private void convHelper() {}
	}
}
