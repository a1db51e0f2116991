/*
 * Maps rows of the "library_meta_data" table, each pairing a title string with a 64-bit integer
 * value. The title constants name the keys stored in the title column. New rows are created with a
 * generated id and an empty title and value, and lookups return the first row whose title matches
 * a key. The table name comes from a lazily built static table model.
 */
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.exception;
using core.talleVia.util;
using core.otData.managedData;

namespace core.sybeTor.library
{
	internal class otLibraryMetaData : otManagedData
	{
		internal static otTableModel mTableModel = null;
		internal static string TABLE_NAME_WCHAR = "library_meta_data";
		internal static string META_DATA_TITLE_COL_WCHAR = "meta_data_title";
		internal static string META_DATA_VALUE_COL_WCHAR = "meta_data_value";
		/// <summary>
		/// These key constants are values for the title column, not column names.
		/// </summary>
		internal static string LOCAL_SCAN_COMPLETE_META_DATA_TITLE_WCHAR = "local_scan_complete";
		internal static string LIBRARY_VERSION_META_DATA_TITLE_WCHAR = "library_version";
		internal static string SYNCABLE_LIBRARY_INTEGRITY_CHECK_COMPLETE_WCHAR = "syncable_library_integrity_check_complete";
		internal static string LIBRARY_SCAN_APP_VERSION_META_DATA_TITLE_WCHAR = "library_app_version";

		internal virtual otString GetMetaDataTitle()
		{
			return getStringAtColumnNamed(META_DATA_TITLE_COL_WCHAR);
		}

		internal virtual void SetMetaDataTitle(otString MetaDataTitle)
		{
			putStringAtColumnNamed(META_DATA_TITLE_COL_WCHAR, MetaDataTitle);
		}

		internal virtual void SetMetaDataTitle(string MetaDataTitle)
		{
			otString MetaDataTitleStringObj = otString.CreateString(MetaDataTitle);
			SetMetaDataTitle(MetaDataTitleStringObj);
			MetaDataTitleStringObj = null;
		}

		internal virtual long GetMetaDataValueAsInt()
		{
			return getInt64AtColumnNamed(META_DATA_VALUE_COL_WCHAR);
		}

		internal virtual void SetMetaDataValueAsInt(long MetaDataValueAsInt)
		{
			putInt64AtColumnNamed(META_DATA_VALUE_COL_WCHAR, MetaDataValueAsInt);
		}

		public otLibraryMetaData(long iuid, otLibrary library) : base(iuid, otLibraryMetaData.TableName(), library != null ? library.GetManagedDataContext() : null)
		{
		}

		/// <summary>
		/// Returns null when the library or its context is missing, or when the generated id is
		/// zero or less. The new row has no title or value yet, so the caller must set them.
		/// </summary>
		public static otLibraryMetaData CreateNewMetadataWithGeneratedID()
		{
			otLibraryMetaData metadata = null;
			otLibrary library = otLibrary.Instance();
			if (library != null)
			{
				otManagedDataContext context = library.GetManagedDataContext();
				if (context != null)
				{
					long iuid = context.CreateNewManagedDataWithGeneratedIdInTable(TableName());
					if (iuid > 0)
					{
						metadata = new otLibraryMetaData(iuid, library);
					}
				}
			}
			return metadata;
		}

		/// <summary>
		/// Returns the row for the first id the fetch gives back, or null when no row has this
		/// title. Rows that share the same title are not merged; only the first is used.
		/// </summary>
		public static otLibraryMetaData GetMetadataForKey(string key)
		{
			otLibrary library = otLibrary.Instance();
			otFetchRequest fetchRequest = new otFetchRequest(otLibraryMetaData.TableName());
			otFetchPredicate predicate = new otFetchPredicate();
			predicate.AndColumnConstraint(META_DATA_TITLE_COL_WCHAR, key);
			fetchRequest.SetPredicate(predicate);
			predicate = null;
			otArray<core.talleVia.types.otInt64> results = library.PerformFetchRequest(fetchRequest);
			otLibraryMetaData metaData = null;
			if (results != null && results.Length() > 0)
			{
				metaData = new otLibraryMetaData(results.GetAt(0).GetValue(), library);
			}
			fetchRequest = null;
			return metaData;
		}
		
		/// <summary>
		/// Reads the static model directly, which the id-taking constructor has already built
		/// through TableName().
		/// </summary>
		public override core.talleVia.types.otString GetTableName()
		{
			return mTableModel.GetTableName();
		}

		public static core.talleVia.types.otString TableName()
		{
			return TableModel().GetTableName();
		}

		/// <summary>
		/// Builds the model once with an optional string title column and an optional INT64 value
		/// column.
		/// </summary>
		public static core.otData.managedData.otTableModel TableModel()
		{
			if (mTableModel == null)
			{
				mTableModel = new core.otData.managedData.otTableModel(TABLE_NAME_WCHAR, false);

				core.otData.managedData.otTableModelAttribute titleAttribute = new core.otData.managedData.otTableModelAttribute();
				titleAttribute.SetName(META_DATA_TITLE_COL_WCHAR);
				titleAttribute.SetType(core.otData.managedData.otDataModel.MODEL_TYPE_STRING);
				titleAttribute.SetOptional(true);
				titleAttribute.SetUnique(false);
				mTableModel.AddAttribute(titleAttribute);
				titleAttribute = null;

				core.otData.managedData.otTableModelAttribute valueAttribute;
				valueAttribute = new core.otData.managedData.otTableModelAttribute();
				valueAttribute.SetName(META_DATA_VALUE_COL_WCHAR);
				valueAttribute.SetType(core.otData.managedData.otDataModel.MODEL_TYPE_INT64);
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
