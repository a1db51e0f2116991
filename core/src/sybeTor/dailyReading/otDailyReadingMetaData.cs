using core.deprecated.dortaRia;
using core.deprecated.dortaRia.common;
using core.talleVia;
using core.otData.managedData;
using core.talleVia.types;
using core.otData.sql;
using core.talleVia.application;
using core.talleVia.prideDexs;

namespace core.sybeTor.dailyReading
{
	/// <summary>
	/// Key/value settings rows holding a title and an integer value, with fixed row ids per
	/// setting.
	/// </summary>
	internal class otDailyReadingMetaData : otManagedData
	{
		private void convHelper()
		{
		}

		// MetaDataTitle accessors 
		internal virtual otString GetMetaDataTitle ()
		{
			return (getStringAtColumnNamed (META_DATA_TITLE_COL_WCHAR)); 
		}

		internal virtual void SetMetaDataTitle (otString MetaDataTitle)
		{
			putStringAtColumnNamed (META_DATA_TITLE_COL_WCHAR, MetaDataTitle);
		}

		internal virtual void SetMetaDataTitle (string MetaDataTitle)
		{
			otString stemp = otString.CreateString (MetaDataTitle);
			SetMetaDataTitle (stemp); 
			stemp = null;
		}

		// MetaDataValueAsInt accessors 
		internal virtual long GetMetaDataValueAsInt ()
		{
			return (getInt64AtColumnNamed (META_DATA_VALUE_COL_WCHAR));
		}

		internal virtual void SetMetaDataValueAsInt (long MetaDataValueAsInt)
		{
			putInt64AtColumnNamed (META_DATA_VALUE_COL_WCHAR, MetaDataValueAsInt); 
		}

		/*! 
		 * @overload 
		 * @method init 
		 * @abstract Sets the Manager object and the uniqueIdentifier of this object.  
		 * @param containingManager The manager and mediator used to save values to and from the database. 
		 * 
		 * @param iuid The unique, primary key ID for this object. 
		 */
		public otDailyReadingMetaData (long iuid, otDailyReadingManager manager) : base (iuid, TableName (),
			(manager != null) ? manager.GetManagedDataContext () : null)
		{
		}

		/*! 
		 * @overload 
		 * @method tableName 
		 * @abstract Return the Name of the Database Table that we store these objects in. 
		 */
		public override core.talleVia.types.otString GetTableName ()
		{
			return mTableModel.GetTableName ();
		}

		public static otString TableName ()
		{
			return TableModel ().GetTableName ();
		}

		/*! 
		 * @method tableModel 
		 * @abstract */
		public static otTableModel TableModel ()
		{
			if (mTableModel == null) {
				// The second argument differs from the other table models here, which pass only
				// the name.
				mTableModel = new otTableModel (TABLE_NAME_WCHAR, false);
				// metadata_title 
				var metaDataTitle = new otTableModelAttribute ();
				metaDataTitle.SetName (META_DATA_TITLE_COL_WCHAR);
				metaDataTitle.SetType (otDataModel.MODEL_TYPE_STRING);
				metaDataTitle.SetOptional (false);
				metaDataTitle.SetUnique (false);
				mTableModel.AddAttribute (metaDataTitle);
				metaDataTitle = null;

				// metadata_value_int
				var metaDataValue = new otTableModelAttribute ();
				metaDataValue.SetName (META_DATA_VALUE_COL_WCHAR);
				metaDataValue.SetType (otDataModel.MODEL_TYPE_INT64);
				// Missing values read as 0.
				metaDataValue.SetDefaultValue (0);
				metaDataValue.SetOptional (false);
				metaDataValue.SetUnique (false);
				mTableModel.AddAttribute (metaDataValue);
				metaDataValue = null;
			}
			return (mTableModel);
		}

		internal static otTableModel mTableModel = null;

		internal static string TABLE_NAME_WCHAR = "daily_reading_meta_data";
		internal static string META_DATA_TITLE_COL_WCHAR = "meta_data_title";
		internal static string META_DATA_VALUE_COL_WCHAR = "meta_data_value";

		/* These values are for different meta data items */
		internal static long NOTIFICATIONS_ENABLED_META_DATA_ID = 100;
		internal static string NOTIFICATIONS_ENABLED_META_DATA_TITLE_WCHAR = "notifications";
		internal static long DEFAULT_PLAN_META_DATA_ID = 101;
		internal static string DEFAULT_PLAN_META_DATA_TITLE_WCHAR = "default_plan";
		internal static long READING_PLANS_NEED_UPDATING_ID = 103;
		internal static string READING_PLANS_NEED_UPDATING_WCHAR = "reading_plans_need_updating";
	}
}
