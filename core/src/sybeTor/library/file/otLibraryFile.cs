/*
 * Maps one row of a product-files table onto a managed-data record and ties that record to files
 * on disk. Typed getters and setters read and write named columns through the base class helpers,
 * and the same column names form the schema that TableModel builds once. Create asks the library's
 * managed-data context for a freshly generated id and wraps it in a new record. The constructor
 * resolves the table name, which forces the schema to exist before GetTableName reads the cached
 * model. DeleteFile resolves the URL column to an item in the downloads folder and removes that
 * item along with its sibling state and cover files.
 */
using System;
using core.talleVia.storage;
using core.talleVia.types;
using core.otData.managedData;
using core.talleVia.@file.windows;

namespace core.sybeTor.library.file
{
	internal class otLibraryFile: otManagedData
	{
		/// <summary>
		/// Five distinct integer codes, 1 to 5, kept as static fields.
		/// </summary>
		internal static int PDB_FILE_TYPE = 1;
		internal static int SQLITE_FILE_TYPE = 2;
		internal static int FVI_FILE_TYPE = 3;
		internal static int JPG_FILE_TYPE = 4;
		internal static int EPUB_FILE_TYPE = 5;
		
		/// <summary>
		/// TableModel registers each column under these exact strings, and the accessors look
		/// values up by them, so a rename must keep both in step.
		/// </summary>
		internal static String TABLE_NAME_WCHAR             = "product_files";
		internal static String URL_COL_WCHAR                = "url";
		internal static String FILE_TYPE_COL_WCHAR          = "file_type";
		internal static String PRODUCT_ID_COL_WCHAR         = "product_id";
		internal static String SERVER_TIMESTAMP_COL_WCHAR   = "server_timestamp";
		internal static String HASH_COL_WCHAR               = "file_hash";
		internal static String UPDATE_INFO_COL_WCHAR        = "update_info";
		internal static String BUILD_TIMESTAMP_COL_WCHAR    = "build_timestamp";
		
		/// <summary>
		/// Shared schema built lazily; it stays null until TableModel first runs.
		/// </summary>
		internal static otTableModel mTableModel = null;
		
		void convHelper()
		{
		}
		
		internal virtual otString Get_URLString()
		{
			return getStringAtColumnNamed(URL_COL_WCHAR);
		}
		
		internal virtual void Set_URLString(otString _URLString)
		{
			putStringAtColumnNamed(URL_COL_WCHAR, _URLString);
		}
		
		/// <summary>
		/// Wraps a platform string in an otString and delegates to the otString overload, so both
		/// overloads write the same column.
		/// </summary>
		internal virtual void Set_URLString(String _URLString)
		{
			otString _URLStringTemp = otString.CreateString(_URLString);
			Set_URLString(_URLStringTemp);
			_URLStringTemp = null;
		}
		
		internal virtual long GetFileType()
		{
			return getInt64AtColumnNamed(FILE_TYPE_COL_WCHAR);
		}
		
		internal virtual void SetFileType(long FileType)
		{
			putInt64AtColumnNamed(FILE_TYPE_COL_WCHAR, FileType);
		}
		
		internal virtual long GetProductId()
		{
			return getInt64AtColumnNamed(PRODUCT_ID_COL_WCHAR);
		}
		
		internal virtual void SetProductId(long ProductId)
		{
			putInt64AtColumnNamed(PRODUCT_ID_COL_WCHAR, ProductId);
		}
		
		internal virtual long GetServerTimestamp()
		{
			return getInt64AtColumnNamed(SERVER_TIMESTAMP_COL_WCHAR);
		}
		
		internal virtual void SetServerTimestamp(long ServerTimestamp)
		{
			putInt64AtColumnNamed(SERVER_TIMESTAMP_COL_WCHAR, ServerTimestamp);
		}
		
		internal virtual long GetFileHash()
		{
			return getInt64AtColumnNamed(HASH_COL_WCHAR);
		}
		
		internal virtual void SetFileHash(long FileHash)
		{
			putInt64AtColumnNamed(HASH_COL_WCHAR, FileHash);
		}
		
		internal virtual otString GetUpdateInfo()
		{
			return getStringAtColumnNamed(UPDATE_INFO_COL_WCHAR);
		}
		
		internal virtual void SetUpdateInfo(otString UpdateInfo)
		{
			putStringAtColumnNamed(UPDATE_INFO_COL_WCHAR, UpdateInfo);
		}
		
		internal virtual void SetUpdateInfo(String UpdateInfo)
		{
			otString UpdateInfoTemp = otString.CreateString(UpdateInfo);
			SetUpdateInfo(UpdateInfoTemp);
			UpdateInfoTemp = null;
		}


    	internal virtual long GetBuildTimestamp()
		{
			return getInt64AtColumnNamed(BUILD_TIMESTAMP_COL_WCHAR);
		}
		
		internal virtual void SetBuildTimestamp(long BuildTimestamp)
		{
			putInt64AtColumnNamed(BUILD_TIMESTAMP_COL_WCHAR, BuildTimestamp);
		}
		
		/// <summary>
		/// Returns null when the library has no managed-data context, or when the context returns
		/// an id of zero or below. Only a positive generated id yields a record.
		/// </summary>
		public static otLibraryFile Create()
		{
			otLibraryFile retVal = null;
			core.sybeTor.library.otLibrary library = core.sybeTor.library.otLibrary.Instance();
			otManagedDataContext contextManagedData = library.GetManagedDataContext();
			if (contextManagedData != null)
			{
				long iuid = contextManagedData.CreateNewManagedDataWithGeneratedIdInTable(TableName());
				if (iuid > 0)
				{
					retVal = new otLibraryFile(iuid, library);
				}
			}
			return retVal;		
		}
		
		/// <summary>
		/// A null library passes a null context to the base instead of throwing here.
		/// </summary>
		public otLibraryFile(long iuid, core.sybeTor.library.otLibrary library): base(iuid, TableName(), (library != null) ? library.GetManagedDataContext() : null)
		{
		}
		
		/// <summary>
		/// Reads the static field directly. It is already set, because the constructor called
		/// TableName, which runs TableModel.
		/// </summary>
		public override otString GetTableName()
		{
			return mTableModel.GetTableName();
		}
		
		public static otString TableName()
		{
			return TableModel().GetTableName();
		}
		
		/// <summary>
		/// Builds the schema on the first call and returns the same instance on every later call.
		/// It adds seven columns in the order declared above: url and update_info as strings, the
		/// other five as int64. All are optional and none is unique.
		/// </summary>
		public static otTableModel TableModel()
		{
			if (otLibraryFile.mTableModel == null)
			{
				otLibraryFile.mTableModel = new otTableModel(otLibraryFile.TABLE_NAME_WCHAR, false);
				otTableModelAttribute attribute = new otTableModelAttribute();
				attribute.SetName(otLibraryFile.URL_COL_WCHAR);
				attribute.SetType(otDataModel.MODEL_TYPE_STRING);
				attribute.SetOptional(true);
				attribute.SetUnique(false);
				otLibraryFile.mTableModel.AddAttribute(attribute);
				attribute = null;

				attribute = new otTableModelAttribute();
				attribute.SetName(otLibraryFile.FILE_TYPE_COL_WCHAR);
				attribute.SetType(otDataModel.MODEL_TYPE_INT64);
				attribute.SetOptional(true);
				attribute.SetUnique(false);
				otLibraryFile.mTableModel.AddAttribute(attribute);
				attribute = null;


				attribute = new otTableModelAttribute();
				attribute.SetName(otLibraryFile.PRODUCT_ID_COL_WCHAR);
				attribute.SetType(otDataModel.MODEL_TYPE_INT64);
				attribute.SetOptional(true);
				attribute.SetUnique(false);
				otLibraryFile.mTableModel.AddAttribute(attribute);
				attribute = null;

				attribute = new otTableModelAttribute();
				attribute.SetName(otLibraryFile.SERVER_TIMESTAMP_COL_WCHAR);
				attribute.SetType(otDataModel.MODEL_TYPE_INT64);
				attribute.SetOptional(true);
				attribute.SetUnique(false);
				otLibraryFile.mTableModel.AddAttribute(attribute);
				attribute = null;

				attribute = new otTableModelAttribute();
				attribute.SetName(otLibraryFile.HASH_COL_WCHAR);
				attribute.SetType(otDataModel.MODEL_TYPE_INT64);
				attribute.SetOptional(true);
				attribute.SetUnique(false);
				otLibraryFile.mTableModel.AddAttribute(attribute);
				attribute = null;

				attribute = new otTableModelAttribute();
				attribute.SetName(otLibraryFile.UPDATE_INFO_COL_WCHAR);
				attribute.SetType(otDataModel.MODEL_TYPE_STRING);
				attribute.SetOptional(true);
				attribute.SetUnique(false);
				otLibraryFile.mTableModel.AddAttribute(attribute);
				attribute = null;

				attribute = new otTableModelAttribute();
				attribute.SetName(otLibraryFile.BUILD_TIMESTAMP_COL_WCHAR);
				attribute.SetType(otDataModel.MODEL_TYPE_INT64);
				attribute.SetOptional(true);
				attribute.SetUnique(false);
				otLibraryFile.mTableModel.AddAttribute(attribute);
				attribute = null;

			}
			return otLibraryFile.mTableModel;
		}
		
		/// <summary>
		/// Deletes the downloaded item together with its companion files in the same folder. It
		/// does nothing when no storage item is found.
		/// </summary>
		public virtual void DeleteFile()
		{
			IStorageItem itemCurrent = GetStorageItem();
			if (itemCurrent != null)
			{
				IStorageFolder containingDirectory = itemCurrent.GetParent();
				// Derives the state file name. For example, "123_otPub" becomes "123.otpub" and
				// then "123.otpub.mod", while a name without the suffix only gains ".mod".
				otMutableString modifiedStateFileNameString = otMutableString.CreateMutableString(itemCurrent.GetName());
				if (modifiedStateFileNameString.EndsWith("_otPub", false))
				{
					modifiedStateFileNameString.Replace("_otPub", ".otpub", false);
				}
				modifiedStateFileNameString.Append(".mod", -1);
				IStorageFile modifiedStateFile = containingDirectory.GetFile(modifiedStateFileNameString.ToPlatformString());
				if (modifiedStateFile != null)
				{
					modifiedStateFile.Delete();
				}
				// A wildcard path covering everything under the item, passed to the tracker so
				// that its tracked handles are closed before the item is deleted.
				string itemPath = String.Format("{0}\\*", itemCurrent.GetPath());
				try
				{
					WindowsFileTracker.Close(new String[] { itemPath });
					itemCurrent.Delete();
				}
				finally
				{
					// Runs even when Delete throws, so the tracked handles are reopened after a
					// failure as well as after a success.
					WindowsFileTracker.Reopen(itemPath);
				}
				// The cover image is named after this record's product id, so product 42 gives
				// "42.jpg". The id is read from the row, so it is still available after the item
				// itself has been deleted.
				IStorageFile jpgFile = containingDirectory.GetFile(otString.StringWithFormat("%1$lld.jpg", GetProductId()).ToPlatformString());
				if (jpgFile != null)
				{
					jpgFile.Delete();
				}
				// The cover image's state companion, for example "42.jpg.mod".
				IStorageFile jpgModFile = containingDirectory.GetFile(otString.StringWithFormat("%1$lld.jpg.mod", GetProductId()).ToPlatformString());
				if (jpgModFile != null)
				{
					jpgModFile.Delete();
				}
			}
		}
		
		
		/// <summary>
		/// The url column value is passed as a name resolved within the downloads folder.
		/// </summary>
		public virtual IStorageItem GetStorageItem()
		{
			return otApplicationData.DownloadsFolder().GetItem(Get_URLString().ToPlatformString());
		}
	}
}
