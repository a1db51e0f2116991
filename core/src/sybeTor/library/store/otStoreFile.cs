/*
 * Maps rows of the "files" table to otStoreFile objects. Each object wraps one row id through the
 * otManagedData base and reads or writes columns by name. Static finders locate rows by id, name
 * or primary product id through the store's managed data context, and the create variants add a
 * row when none is found. UpdateFileFromXML feeds server XML into these finders, sets the columns
 * and saves. Filter methods ask each file whether it is installed, updateable or a manifest, which
 * checks the downloads and install folders and a companion ".mod" file. The shared table model is
 * built lazily, and every constructor call builds it through TableName.
 */
using System;
using System.Linq;
using core.otData.managedData;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml.sax2.nodes;
using core.talleVia.storage;
using core.talleVia.@file;
using core.sybeTor.library.util;
using core.talleVia.xml;

namespace core.sybeTor.library.store
{
	/// <summary>
	/// Each instance stands for one row, identified by the id given to the constructor. The getters
	/// and setters go straight to that row's named column, and the changes are written to storage
	/// by the inherited Save.
	/// </summary>
	internal class otStoreFile : otManagedData
	{
		// Table and column names
		internal static string TABLE_NAME_WCHAR = "files";

		/// <summary>
		/// Built once by TableModel and shared by all instances. GetTableName reads it directly,
		/// which works because each constructor calls TableName first and so builds it.
		/// </summary>
		internal static otTableModel mTableModel = null;

		/// <summary>
		/// These column names are used in the table model and in every getter, setter and fetch
		/// predicate below, so a rename here changes all of them together.
		/// </summary>
		internal static string STORE_FILE_PRIMARY_PRODUCT_ID_COL_WCHAR = "primary_product_id";
		internal static string STORE_FILE_DEPRECATED_DOC_ID_COL_WCHAR = "doc_id";
		internal static string STORE_FILE_NAME_COL_WCHAR = "name";
		internal static string STORE_FILE_SIZE_COL_WCHAR = "size";
		internal static string STORE_FILE_MODIFIED_COL_WCHAR = "modified";
		internal static string STORE_FILE_TYPE_COL_WCHAR = "type";
		internal static string STORE_FILE_HASH_COL_WCHAR = "hash";


		// Primary product ID (foreign key: "products" table)
		internal virtual long GetPrimaryProductId()
		{
			return getInt64AtColumnNamed(STORE_FILE_PRIMARY_PRODUCT_ID_COL_WCHAR);
		}

		internal virtual void SetPrimaryProductId(long PrimaryProductId)
		{
			putInt64AtColumnNamed(STORE_FILE_PRIMARY_PRODUCT_ID_COL_WCHAR, PrimaryProductId);
		}

		// deprecated doc id
		internal virtual long Get_DeprecatedDocId()
		{
			return getInt64AtColumnNamed(STORE_FILE_DEPRECATED_DOC_ID_COL_WCHAR);
		}

		internal virtual void Set_DeprecatedDocId(long _DeprecatedDocId)
		{
			putInt64AtColumnNamed(STORE_FILE_DEPRECATED_DOC_ID_COL_WCHAR, _DeprecatedDocId);
		}

		// name
		internal virtual otString GetName()
		{
			return getStringAtColumnNamed(STORE_FILE_NAME_COL_WCHAR);
		}

		internal virtual void SetName(otString Name) 
		{
			putStringAtColumnNamed(STORE_FILE_NAME_COL_WCHAR, Name);
		}

		/// <summary>
		/// Wraps the platform string in an otString and delegates, so both overloads write through
		/// the same column path.
		/// </summary>
		internal virtual void SetName(string Name) 
		{
			otString str = otString.CreateString(Name);
			SetName(str);
			str = null;
		}

		// size
		internal virtual long GetSize()
		{
			return getInt64AtColumnNamed(STORE_FILE_SIZE_COL_WCHAR);
		}

		internal virtual void SetSize(long Size)
		{
			putInt64AtColumnNamed(STORE_FILE_SIZE_COL_WCHAR, Size);
		}

		// modified (update_date)
		internal virtual long GetModified()
		{
			return getInt64AtColumnNamed(STORE_FILE_MODIFIED_COL_WCHAR);
		}

		internal virtual void SetModified(long Modified)
		{
			putInt64AtColumnNamed(STORE_FILE_MODIFIED_COL_WCHAR, Modified);
		}

		// file type
		internal virtual otString GetFileType()
		{
			return getStringAtColumnNamed(STORE_FILE_TYPE_COL_WCHAR);
		}

		internal virtual void SetFileType(otString FileType)
		{
			putStringAtColumnNamed(STORE_FILE_TYPE_COL_WCHAR, FileType);
		}

		internal virtual void SetFileType(string FileType)
		{
			otString str = otString.CreateString(FileType);
			SetFileType(str);
			str = null;
		}

		// file hash
		internal virtual otString GetFileHash()
		{
			return getStringAtColumnNamed(STORE_FILE_HASH_COL_WCHAR);
		}

		internal virtual void SetFileHash(otString FileHash)
		{
			putStringAtColumnNamed(STORE_FILE_HASH_COL_WCHAR, FileHash);
		}

		internal virtual void SetFileHash(string FileHash)
		{
			otString str = otString.CreateString(FileHash);
			SetFileHash(str);
			str = null;
		}


		// Methods

		internal static otStoreFile GetExistingFileWithId(long objectId)
		{
			// Uses the process-wide store from otStore.Instance; the WithManager form takes the
			// store explicitly.
			return GetExistingFileWithIdWithManager(otStore.Instance(), objectId);
		}

		/// <summary>
		/// Returns null when the manager or its context is null, or when no row with this id
		/// exists. No row is created here.
		/// </summary>
		internal static otStoreFile GetExistingFileWithIdWithManager(otStore manager, long objectId)
		{
			otStoreFile object_ = null;
			if (manager != null)
			{
				otManagedDataContext context = manager.GetManagedDataContext();
				if (context != null)
				{
					if (context.ObjectExistsWithIdInTable(objectId, TableName(), false))
						object_ = new otStoreFile(objectId, manager);
				}
			}
			
			return object_;
		}

		internal static otArray<otStoreFile> GetExistingFilesWithIds(otArray<otInt64> objectIds)
		{
			return GetExistingFilesWithIdsWithManager(otStore.Instance(), objectIds);
		}

		/// <summary>
		/// Looks up each id in order and keeps only those that exist, so the result may be shorter
		/// than the input and positions need not match. Null or empty input gives null, and so does
		/// a set of ids of which none exist. For example, ids 5, 9 and 12 with only 9 present give
		/// a one-element array.
		/// </summary>
		internal static otArray<otStoreFile> GetExistingFilesWithIdsWithManager(otStore manager, otArray<otInt64> objectIds)
		{
			if (objectIds == null || objectIds.Length() == 0)
				return null;

			otMutableArray<otStoreFile> objects = null;

			int n = objectIds.Length();
			for (int i = 0; i < n; ++i)
			{
				otInt64 objectIdObj = objectIds.GetAt(i);

				otStoreFile object_ = GetExistingFileWithIdWithManager(manager, objectIdObj.GetValue());
				if (object_ != null)
				{
					// The result array is allocated only on the first hit, which is what makes an
					// all-miss lookup return null rather than an empty array.
					if (objects == null)
						objects = new otMutableArray<otStoreFile>(objectIds.Length(), 10);

					objects.Append(object_);
				}
			}

			return objects;
		}


		internal static otStoreFile GetExistingOrCreateNewFileWithId(long objectId)
		{
			return GetExistingOrCreateNewFileWithIdWithManager(otStore.Instance(), objectId);
		}

		/// <summary>
		/// Tries the lookup first and creates a row with exactly this id only when none exists. If
		/// the manager or context is null, or the create call reports failure, null is returned.
		/// </summary>
		internal static otStoreFile GetExistingOrCreateNewFileWithIdWithManager(otStore manager, long objectId)
		{
			otStoreFile object_ = GetExistingFileWithIdWithManager(manager, objectId);
			if (object_ == null && manager != null)
			{
				otManagedDataContext context = manager.GetManagedDataContext();
				if (context != null)
				{
					if (context.CreateNewManagedDataWithIdInTable(objectId, TableName()))
						object_ = new otStoreFile(objectId, manager);
				}
			}
			
			return object_;
		}

		/// <summary>
		/// Unlike GetExistingFilesWithIdsWithManager, the result is allocated up front. Every
		/// lookup result is appended as returned, without a null check, so the output has one slot
		/// per input id in the same order.
		/// </summary>
		internal static otArray<otStoreFile> GetExistingOrCreateNewFilesWithIdsWithManager(otStore manager, otArray<otInt64> objectIds)
		{
			otMutableArray<otStoreFile> objects = null;
			if (objectIds == null || objectIds.Length() == 0)
				return objects;

			int n = objectIds.Length();
			objects = new otMutableArray<otStoreFile>(n, 10);

			for (int i = 0; i < n; ++i)
			{
				otInt64 objectIdObj = objectIds.GetAt(i);
				long objectId = objectIdObj.GetValue();
				otStoreFile object_ = GetExistingOrCreateNewFileWithIdWithManager(manager, objectId);
				objects.Append(object_);
			}

			return objects;
		}


		internal static otArray<otStoreFile> GetAllFiles()
		{
			return GetAllFilesWithManager(otStore.Instance());
		}

		/// <summary>
		/// Fetches every id in the table and then looks each one up again; an empty table yields
		/// null.
		/// </summary>
		internal static otArray<otStoreFile> GetAllFilesWithManager(otStore manager)
		{
			otArray<otInt64> objectIds = GetAllFileIdsWithManager(manager);
			return GetExistingFilesWithIdsWithManager(manager, objectIds);
		}

		internal static otArray<otInt64> GetAllFileIds()
		{
			return GetAllFileIdsWithManager(otStore.Instance());
		}

		/// <summary>
		/// A fetch request with no predicate returns the ids of every row in the table. The manager
		/// must not be null here, since its context is used directly. An empty result is turned
		/// into null so callers only have to test for null.
		/// </summary>
		internal static otArray<otInt64> GetAllFileIdsWithManager(otStore manager)
		{
			otFetchRequest request = new otFetchRequest(TableName());
			otArray<otInt64> objectIds = manager.GetManagedDataContext().PerformFetchRequest(request);
			request = null;

			if (objectIds != null && objectIds.Length() == 0)
				objectIds = null;

			return objectIds;
		}


		internal static otStoreFile GetExistingFileWithName(otString uniqueStr)
		{
			return GetExistingFileWithNameWithManager(otStore.Instance(), uniqueStr);
		}

		/// <summary>
		/// Finds rows whose name column equals uniqueStr and wraps the first id returned. If
		/// several rows share the name, which one wins depends on the order the context returns
		/// them in. Returns null for a null manager or when nothing matches.
		/// </summary>
		internal static otStoreFile GetExistingFileWithNameWithManager(otStore manager, otString uniqueStr)
		{
			otStoreFile object_ = null;

			if (manager == null)
				return object_;

			otFetchRequest request = new otFetchRequest(TableName());
			otFetchPredicate predicate = new otFetchPredicate();
			predicate.AndColumnConstraint(STORE_FILE_NAME_COL_WCHAR,uniqueStr);
			request.SetPredicate(predicate);

			otArray<otInt64> objectIds = manager.GetManagedDataContext().PerformFetchRequest(request);
			// Only index 0 is used; any further matching ids are ignored.
			if (objectIds != null && objectIds.Length() > 0)
			{
				otInt64 objectIdObj = objectIds.GetAt(0);
				if (objectIdObj != null)
				{
					long objectId = objectIdObj.GetValue();
					object_ = new otStoreFile(objectId, manager);
				}
			}
			request = null;
			predicate = null;

			return object_;
		}

		internal static otStoreFile GetExistingOrCreateNewFileWithName(otString uniqueStr)
		{
			return GetExistingOrCreateNewFileWithNameWithManager(otStore.Instance(), uniqueStr);
		}

		/// <summary>
		/// When no row has this name, the context creates a row with an id it chooses. The id is
		/// accepted only when positive, and the row's name column is set to uniqueStr. No Save is
		/// called here; UpdateFileFromXML saves after it has set the remaining columns.
		/// </summary>
		internal static otStoreFile GetExistingOrCreateNewFileWithNameWithManager(otStore manager, otString uniqueStr)
		{
			otStoreFile object_ = GetExistingFileWithNameWithManager(manager, uniqueStr);

			if (object_ == null)
			{
				if (manager != null)
				{
					otManagedDataContext context = manager.GetManagedDataContext();
					if (context != null)
					{
						long objectId = context.CreateNewManagedDataWithGeneratedIdInTable(TableName());
						if (objectId > 0)
						{
							object_ = new otStoreFile(objectId, manager);
							object_.SetName(uniqueStr);
						}
					}
				}
			}
			
			return object_;
		}


		//
		// Filter methods
		//

		internal static otArray<otStoreFile> FilterAllFilesByIsUpdateableStatus()
		{
			// Loads every file row from the default store before filtering; an empty table gives
			// null.
			otArray<otStoreFile> allTypeObjects = GetAllFiles();
			if (allTypeObjects == null || allTypeObjects.Length() == 0)
				return null;

			return FilterFilesByIsUpdateableStatus(allTypeObjects);
		}

		/// <summary>
		/// Keeps the files whose IsUpdateable is true, in input order. Null or empty input, and a
		/// pass with no matches, both give null rather than an empty array. Each IsUpdateable call
		/// may open folders and read a file, so the cost grows with the storage lookups per file.
		/// </summary>
		internal static otArray<otStoreFile> FilterFilesByIsUpdateableStatus(otArray<otStoreFile> typeObjects)
		{
			// input error?
			if (typeObjects == null || typeObjects.Length() == 0)
				return null;

			otMutableArray<otStoreFile> typeObjectsResult = null;
			if (typeObjects.Length() > 0)
			{
				int n = typeObjects.Length();
				for (int i = 0; i < n; ++i)
				{
					otStoreFile typeObject = typeObjects.GetAt(i);

					if (typeObject.IsUpdateable())
					{
						if (typeObjectsResult == null)
							typeObjectsResult = new otMutableArray<otStoreFile>(n, 10);
						
						typeObjectsResult.Append(typeObject);
					}
				}
			}
			return typeObjectsResult;
		}

		/// <summary>
		/// Resolves the ids against the default store first, so ids without a row are dropped
		/// before filtering. The kept ids are then rebuilt from each kept file's object id. For
		/// example, input 3, 4, 7, where 4 has no row and only 7 is updateable, gives just 7.
		/// </summary>
		internal static otArray<otInt64> FilterFileIdsByIsUpdateableStatus(otArray<otInt64> objectIds)
		{
			otArray<otStoreFile> typeObjects = GetExistingFilesWithIds(objectIds);

			// input error?
			if (typeObjects == null || typeObjects.Length() == 0)
				return null;

			otArray<otStoreFile> filteredTypeObjects = FilterFilesByIsUpdateableStatus(typeObjects);

			otMutableArray<otInt64> filteredObjectIds = null;
			if (filteredTypeObjects == null || filteredTypeObjects.Length() == 0)
				filteredObjectIds = null;
			else
			{
				int n = filteredTypeObjects.Length();

				if (filteredObjectIds == null)
					filteredObjectIds = new otMutableArray<otInt64>(n, 10);

				for (int i = 0; i < n; ++i)
				{
					// Builds a fresh otInt64 from each kept file's object id rather than reusing
					// the input entries.
					otInt64 objectIdObj = new otInt64(filteredTypeObjects.GetAt(i).GetObjectId());
					filteredObjectIds.Append(objectIdObj);
					objectIdObj = null;
				}
			}
			return filteredObjectIds;
		}

		internal static otArray<otStoreFile> FilterAllFilesByIsNotUpdateableStatus()
		{
			otArray<otStoreFile> allTypeObjects = GetAllFiles();
			if (allTypeObjects == null || allTypeObjects.Length() == 0)
				return null;

			return FilterFilesByIsNotUpdateableStatus(allTypeObjects);
		}

		/// <summary>
		/// Same pattern as FilterFilesByIsUpdateableStatus with the test inverted: keeps files for
		/// which IsUpdateable is false, and gives null on empty input or no matches.
		/// </summary>
		internal static otArray<otStoreFile> FilterFilesByIsNotUpdateableStatus(otArray<otStoreFile> typeObjects)
		{
			// input error?
			if (typeObjects == null || typeObjects.Length() == 0)
				return null;

			otMutableArray<otStoreFile> typeObjectsResult = null;
			if (typeObjects.Length() > 0)
			{
				int n = typeObjects.Length();
				for (int i = 0; i < n; ++i)
				{
					otStoreFile typeObject = typeObjects.GetAt(i);

					if (!typeObject.IsUpdateable())
					{
						if (typeObjectsResult == null)
							typeObjectsResult = new otMutableArray<otStoreFile>(n, 10);
						
						typeObjectsResult.Append(typeObject);
					}
				}
			}
			return typeObjectsResult;
		}

		/// <summary>
		/// Same id resolution as FilterFileIdsByIsUpdateableStatus, but keeps the ids of files that
		/// are not updateable.
		/// </summary>
		internal static otArray<otInt64> FilterFileIdsByIsNotUpdateableStatus(otArray<otInt64> objectIds)
		{
			otArray<otStoreFile> typeObjects = GetExistingFilesWithIds(objectIds);

			// input error?
			if (typeObjects == null || typeObjects.Length() == 0)
				return null;

			otArray<otStoreFile> filteredTypeObjects = FilterFilesByIsNotUpdateableStatus(typeObjects);

			otMutableArray<otInt64> filteredObjectIds = null;
			if (filteredTypeObjects == null || filteredTypeObjects.Length() == 0)
				filteredObjectIds = null;
			else
			{
				int n = filteredTypeObjects.Length();

				if (filteredObjectIds == null)
					filteredObjectIds = new otMutableArray<otInt64>(n, 10);

				for (int i = 0; i < n; ++i)
				{
					otInt64 objectIdObj = new otInt64(filteredTypeObjects.GetAt(i).GetObjectId());
					filteredObjectIds.Append(objectIdObj);
					objectIdObj = null;
				}
			}
			return filteredObjectIds;
		}

		internal static otArray<otStoreFile> FilterAllFilesByIsInstalledStatus()
		{
			otArray<otStoreFile> allTypeObjects = GetAllFiles();
			if (allTypeObjects == null || allTypeObjects.Length() == 0)
				return null;

			return FilterFilesByIsInstalledStatus(allTypeObjects);
		}

		/// <summary>
		/// Keeps files that IsInstalled finds in the downloads folder or the install folder, in
		/// input order; gives null when none qualify.
		/// </summary>
		internal static otArray<otStoreFile> FilterFilesByIsInstalledStatus(otArray<otStoreFile> typeObjects)
		{
			// input error?
			if (typeObjects == null || typeObjects.Length() == 0)
				return null;

			otMutableArray<otStoreFile> typeObjectsResult = null;
			if (typeObjects.Length() > 0)
			{
				int n = typeObjects.Length();
				for (int i = 0; i < n; ++i)
				{
					otStoreFile typeObject = typeObjects.GetAt(i);

					if (typeObject.IsInstalled())
					{
						if (typeObjectsResult == null)
							typeObjectsResult = new otMutableArray<otStoreFile>(n, 10);
						
						typeObjectsResult.Append(typeObject);
					}
				}
			}
			return typeObjectsResult;
		}

		/// <summary>
		/// Ids without a row in the default store are dropped first; the ids of installed files are
		/// then returned in input order, or null.
		/// </summary>
		internal static otArray<otInt64> FilterFileIdsByIsInstalledStatus(otArray<otInt64> objectIds)
		{
			otArray<otStoreFile> typeObjects = GetExistingFilesWithIds(objectIds);

			// input error?
			if (typeObjects == null || typeObjects.Length() == 0)
				return null;

			otArray<otStoreFile> filteredTypeObjects = FilterFilesByIsInstalledStatus(typeObjects);

			otMutableArray<otInt64> filteredObjectIds = null;
			if (filteredTypeObjects == null || filteredTypeObjects.Length() == 0)
				filteredObjectIds = null;
			else
			{
				int n = filteredTypeObjects.Length();

				if (filteredObjectIds == null)
					filteredObjectIds = new otMutableArray<otInt64>(n, 10);

				for (int i = 0; i < n; ++i)
				{
					otInt64 objectIdObj = new otInt64(filteredTypeObjects.GetAt(i).GetObjectId());
					filteredObjectIds.Append(objectIdObj);
					objectIdObj = null;
				}
			}
			return filteredObjectIds;
		}

		internal static otArray<otStoreFile> FilterAllFilesByIsNotInstalledStatus()
		{
			otArray<otStoreFile> allTypeObjects = GetAllFiles();
			if (allTypeObjects == null || allTypeObjects.Length() == 0)
				return null;

			return FilterFilesByIsNotInstalledStatus(allTypeObjects);
		}

		/// <summary>
		/// Keeps files that neither the downloads folder nor the install folder holds; gives null
		/// on empty input or no matches.
		/// </summary>
		internal static otArray<otStoreFile> FilterFilesByIsNotInstalledStatus(otArray<otStoreFile> typeObjects)
		{
			// input error?
			if (typeObjects == null || typeObjects.Length() == 0)
				return null;

			otMutableArray<otStoreFile> typeObjectsResult = null;
			if (typeObjects.Length() > 0)
			{
				int n = typeObjects.Length();
				for (int i = 0; i < n; ++i)
				{
					otStoreFile typeObject = typeObjects.GetAt(i);

					if (!typeObject.IsInstalled())
					{
						if (typeObjectsResult == null)
							typeObjectsResult = new otMutableArray<otStoreFile>(n, 10);
						
						typeObjectsResult.Append(typeObject);
					}
				}
			}
			return typeObjectsResult;
		}

		/// <summary>
		/// Returns the ids of existing rows whose files are not found locally; ids with no row are
		/// dropped, not reported as missing.
		/// </summary>
		internal static otArray<otInt64> FilterFileIdsByIsNotInstalledStatus(otArray<otInt64> objectIds)
		{
			otArray<otStoreFile> typeObjects = GetExistingFilesWithIds(objectIds);

			// input error?
			if (typeObjects == null || typeObjects.Length() == 0)
				return null;

			otArray<otStoreFile> filteredTypeObjects = FilterFilesByIsNotInstalledStatus(typeObjects);

			otMutableArray<otInt64> filteredObjectIds = null;
			if (filteredTypeObjects == null || filteredTypeObjects.Length() == 0)
				filteredObjectIds = null;
			else
			{
				int n = filteredTypeObjects.Length();

				if (filteredObjectIds == null)
					filteredObjectIds = new otMutableArray<otInt64>(n, 10);

				for (int i = 0; i < n; ++i)
				{
					otInt64 objectIdObj = new otInt64(filteredTypeObjects.GetAt(i).GetObjectId());
					filteredObjectIds.Append(objectIdObj);
					objectIdObj = null;
				}
			}
			return filteredObjectIds;
		}

		internal static otArray<otStoreFile> FilterAllFilesByIsManifestStatus()
		{
			otArray<otStoreFile> allTypeObjects = GetAllFiles();
			if (allTypeObjects == null || allTypeObjects.Length() == 0)
				return null;

			return FilterFilesByIsManifestStatus(allTypeObjects);
		}

		/// <summary>
		/// Keeps files whose type column equals the manifest type; this touches only the row, not
		/// the file system.
		/// </summary>
		internal static otArray<otStoreFile> FilterFilesByIsManifestStatus(otArray<otStoreFile> typeObjects)
		{
			// input error?
			if (typeObjects == null || typeObjects.Length() == 0)
				return null;

			otMutableArray<otStoreFile> typeObjectsResult = null;
			if (typeObjects.Length() > 0)
			{
				int n = typeObjects.Length();
				for (int i = 0; i < n; ++i)
				{
					otStoreFile typeObject = typeObjects.GetAt(i);

					if (typeObject.IsManifest())
					{
						if (typeObjectsResult == null)
							typeObjectsResult = new otMutableArray<otStoreFile>(n, 10);
						
						typeObjectsResult.Append(typeObject);
					}
				}
			}
			return typeObjectsResult;
		}

		/// <summary>
		/// Ids without a row are dropped before the manifest test, so the result holds only
		/// existing manifest rows, or null.
		/// </summary>
		internal static otArray<otInt64> FilterFileIdsByIsManifestStatus(otArray<otInt64> objectIds)
		{
			otArray<otStoreFile> typeObjects = GetExistingFilesWithIds(objectIds);

			// input error?
			if (typeObjects == null || typeObjects.Length() == 0)
				return null;

			otArray<otStoreFile> filteredTypeObjects = FilterFilesByIsManifestStatus(typeObjects);

			otMutableArray<otInt64> filteredObjectIds = null;
			if (filteredTypeObjects == null || filteredTypeObjects.Length() == 0)
				filteredObjectIds = null;
			else
			{
				int n = filteredTypeObjects.Length();

				if (filteredObjectIds == null)
					filteredObjectIds = new otMutableArray<otInt64>(n, 10);

				for (int i = 0; i < n; ++i)
				{
					otInt64 objectIdObj = new otInt64(filteredTypeObjects.GetAt(i).GetObjectId());
					filteredObjectIds.Append(objectIdObj);
					objectIdObj = null;
				}
			}
			return filteredObjectIds;
		}

		internal static otArray<otStoreFile> FilterAllFilesByIsNotManifestStatus()
		{
			otArray<otStoreFile> allTypeObjects = GetAllFiles();
			if (allTypeObjects == null || allTypeObjects.Length() == 0)
				return null;

			return FilterFilesByIsNotManifestStatus(allTypeObjects);
		}

		/// <summary>
		/// Keeps files whose type is null or differs from the manifest type.
		/// </summary>
		internal static otArray<otStoreFile> FilterFilesByIsNotManifestStatus(otArray<otStoreFile> typeObjects)
		{
			// input error?
			if (typeObjects == null || typeObjects.Length() == 0)
				return null;

			otMutableArray<otStoreFile> typeObjectsResult = null;
			if (typeObjects.Length() > 0)
			{
				int n = typeObjects.Length();
				for (int i = 0; i < n; ++i)
				{
					otStoreFile typeObject = typeObjects.GetAt(i);

					if (!typeObject.IsManifest())
					{
						if (typeObjectsResult == null)
							typeObjectsResult = new otMutableArray<otStoreFile>(n, 10);
						
						typeObjectsResult.Append(typeObject);
					}
				}
			}
			return typeObjectsResult;
		}

		/// <summary>
		/// Returns the ids of existing rows that are not manifests, or null when there are none.
		/// </summary>
		internal static otArray<otInt64> FilterFileIdsByIsNotManifestStatus(otArray<otInt64> objectIds)
		{
			otArray<otStoreFile> typeObjects = GetExistingFilesWithIds(objectIds);

			// input error?
			if (typeObjects == null || typeObjects.Length() == 0)
				return null;

			otArray<otStoreFile> filteredTypeObjects = FilterFilesByIsNotManifestStatus(typeObjects);

			otMutableArray<otInt64> filteredObjectIds = null;
			if (filteredTypeObjects == null || filteredTypeObjects.Length() == 0)
				filteredObjectIds = null;
			else
			{
				int n = filteredTypeObjects.Length();

				if (filteredObjectIds == null)
					filteredObjectIds = new otMutableArray<otInt64>(n, 10);

				for (int i = 0; i < n; ++i)
				{
					otInt64 objectIdObj = new otInt64(filteredTypeObjects.GetAt(i).GetObjectId());
					filteredObjectIds.Append(objectIdObj);
					objectIdObj = null;
				}
			}
			return filteredObjectIds;
		}


		/// <summary>
		/// Passes a null context to the base when manager is null. TableName is evaluated as a base
		/// argument, which builds the shared table model before GetTableName can be called on any
		/// instance.
		/// </summary>
		public otStoreFile(long iuid, otStore manager) : base(iuid, TableName(), manager != null ? manager.GetManagedDataContext() : null)
		{
			mStoreManager = manager;
		}

		private otStore mStoreManager;

		private void convHelper()
		{
		}

		/// <summary>
		/// Looks first in the downloads folder under a name rewritten for published packages. Then,
		/// when checkBundle is true, it looks in the install folder under the unchanged name.
		/// Returns null when the name column is null or neither place has the item.
		/// </summary>
		public virtual IStorageItem GetLocalFile(bool checkBundle)
        {
			otString fileName = GetName();
			if (fileName == null)
				return null;

			IStorageFolder folder = otApplicationData.DownloadsFolder();

			otMutableString storeFtmpStr = fileName.ToOTMutableString();

			// strip ".otpub" from docFname (if it's there) and append "_otPub"
			if (storeFtmpStr.EndsWith(".otpub", false))
			{
				// Six is the length of ".otpub". For example, "guide.otpub" (11 characters) is cut
				// to its first 5, "guide", and becomes "guide_otPub".
				storeFtmpStr.SetToSubstring(0, storeFtmpStr.Length() - 6);
				storeFtmpStr.Append("_otPub", -1);
			}

			// An item found in the downloads folder is returned at once, before the install folder
			// is considered.
			IStorageItem item = folder.GetItem(storeFtmpStr.ToPlatformString());

			if (item != null)
				return item;

			if (checkBundle)
			{
				// The install folder is searched with the original name, so a ".otpub" file is
				// looked for there under its own name, not the "_otPub" form.
				IStorageFile file = otApplicationData.Instance().GetInstallFolder().GetFile(fileName.ToPlatformString());
				if (file != null)
					return file;
			}

			return null;
        }

		/// <summary>
		/// Passes true so that a file shipped in the install folder also counts as installed.
		/// </summary>
		public virtual bool IsInstalled()
		{
			return GetLocalFile(true) != null;
		}

		/// <summary>
		/// Decides whether the stored row describes a newer file than the one on disk. Manifest
		/// files always count as updateable. So do files with no local copy in the downloads folder
		/// (the install folder is not checked here) and files without a companion ".mod" file.
		/// Otherwise the .mod file holds a number that is compared with the modified column.
		/// </summary>
		public virtual bool IsUpdateable()
		{
			otString type = GetFileType();
			if (type != null && type.Equals(FileDefinition.MANIFEST_FILE_TYPE, true))
				return true;

			IStorageItem localFile = GetLocalFile(false);
			if (localFile == null)
				return true;

			// The .mod file sits next to the local item and is named from the unaltered name
			// column. For "pgm.sqlite" it is "pgm.sqlite.mod", even when the local item was found
			// under an "_otPub" name.
			IStorageFolder folder = localFile.GetParent();
			otString modFilename = otString.StringWithFormat("%1$@.mod", GetName().ToPlatformString());

			IStorageFile modFile = folder.GetFile(modFilename.ToPlatformString());

			if (modFile == null)
				return true;

			otFile io = otFile.CreateInstance();
			io.Open(modFile, 0);

			otMutableString str = otMutableString.CreateMutableString();
			otByteParser parser = new otByteParser();
			byte[] data = new byte[128];
			// Reads the file in 128-byte chunks. NextInt16_FromArm decodes each pair of bytes into
			// one character, so a chunk yields up to 64 characters, and an odd trailing byte in a
			// chunk is not decoded.
			int dataLen = io.Read(data, 0, 128);
			while (dataLen > 0)
			{
				parser.Initialize(data, dataLen);
				for (int i = 0; i < (dataLen / 2); ++i)
				{
					char ch = (char)parser.NextInt16_FromArm();
					str.Append(ch);
				}
				dataLen = io.Read(data, 0, 128);
			}
			data = null;
			parser = null;

			// The decoded characters are parsed as a 64-bit number, the value that the modified
			// column is compared against.
			long modified = str.ToINT64();
			str = null;

			io.Close();
			io = null;

			// Updateable only when the stored modified value is strictly greater. A stored 1500
			// against a .mod value of 1200 gives true, while equal values give false.
			return GetModified() > modified;
		}

		/// <summary>
		/// Compares the type column to the manifest type, passing true as Equals' second argument;
		/// a null type is never a manifest.
		/// </summary>
		public virtual bool IsManifest()
		{
			otString type = GetFileType();
			if (type != null && type.Equals(FileDefinition.MANIFEST_FILE_TYPE, true))
				return true;

			return false;
		}

		/// <summary>
		/// Applies one file element from server XML. The child elements are collected first; then
		/// the row is found or created and the collected values are written. Non-element children
		/// and unknown tags are skipped. Nothing happens when there is neither a positive id nor a
		/// filename.
		/// </summary>
		public static void UpdateFileFromXML(otXmlElement tag, otStore manager)
		{
			otString type = null;
			otString filename = null;

			// first store them as temporaries because type or filename, watever comes in first, may not be able to create the object so the second item may get dropped on the floor
			long docId = -1;		// => id
			// -1 marks a value that was not supplied. Each numeric value is written below only
			// when positive, so zero or negative values in the XML are ignored as well.
			long modified = -1;	// => modified
			long size = -1;		// => size
			long primaryProductId = -1;	// => primary_product_id
			long deprecatedProductId = -1;	// => primary_product_id
			long deprecatedDocId = -1; // => doc_id
        
			// iterate attributes and store based on XML tag type
			otArray<otXmlNode> children = tag.GetChildren();
			int n = children.Length();
			for (int ai = 0; ai < n; ++ai)
			{
				otXmlElement tag2 = children.GetAt(ai) as otXmlElement;
				if (tag2 == null)
					continue;

				// The element's text is converted once here and reused by whichever branch matches
				// the tag name.
				otString tagValDataString = otString.StringWithWChars(tag2.GetText());
            
				if (tag2.IsTagNamed("id"))
				{
					// The id chooses the row only when it is positive, as tested after the loop.
					docId = tagValDataString.ToINT64();
				}
				else if (tag2.IsTagNamed("type"))
				{
					// type = bundle
					type = null;
					type = otString.CreateString(tagValDataString);
				}
				else if (tag2.IsTagNamed("filename"))
				{
					// filename =
					// EPUB_V2/0/0/0/176/file.zip
					// PGMV2/0/0/0/11/pgm.sqlite
					// PGMV2/0/0/0/176/pgm.sqlite
					// GLOS_V2/0/0/0/4/glos.sqlite
					// FONT_V2/0/0/0/0/svroman.ttf
					filename = null;
					filename = otString.CreateString(tagValDataString);
				}
				else if (tag2.IsTagNamed("modified"))
				{
					modified = tagValDataString.ToINT64();
				}
				else if (tag2.IsTagNamed("size"))
				{
					size = tagValDataString.ToINT64();
				}
				else if (tag2.IsTagNamed("primaryDocId"))
				{
					deprecatedDocId = tagValDataString.ToINT64();
				}
				else if (tag2.IsTagNamed("primaryProductId"))
				{
					// Both variables are filled from the same text, so the two SetPrimaryProductId
					// calls below write the same value.
					primaryProductId = tagValDataString.ToINT64();
					deprecatedProductId = tagValDataString.ToINT64();
				}
			}
        
			// create object with filename or with the id (whichever the server supplies) =================================
			if (filename != null || docId > 0)
			{
				otStoreFile object_ = null;
				// A positive id takes precedence over the filename. For example, id 176 with
				// filename "PGMV2/0/0/0/176/pgm.sqlite" selects the row with id 176, then writes
				// that filename into its name column.
				if (docId > 0)
				{
					object_ = GetExistingOrCreateNewFileWithIdWithManager(manager, docId);
				}
				else
				{
					// With no positive id, the record is found or created by filename through
					// the manager passed in.
					object_ = GetExistingOrCreateNewFileWithNameWithManager(manager, filename);
				}

				if (object_ != null)
				{
					// The file is added to its product before the product id column is written;
					// the product is created with that id if it does not exist yet.
					if (primaryProductId > 0)
					{
						otStoreProduct primaryProduct = otStoreProduct.GetExistingOrCreateNewProductWithIdWithManager(manager, primaryProductId);
						if (primaryProduct != null)
							primaryProduct.AddFile(object_);

						object_.SetPrimaryProductId(primaryProductId);
					}

					// Set even when the row was found by this same name, so the name column
					// matches the XML whenever a filename is given.
					if (filename != null)
					{
						object_.SetName(filename);
					}

					if (type != null)
					{
						object_.SetFileType(type);
					}

					if (size > 0)
					{
						object_.SetSize(size);
					}

					if (modified > 0)
					{
						object_.SetModified(modified);
					}

					if (deprecatedDocId > 0)
					{
						object_.Set_DeprecatedDocId(deprecatedDocId);
					}

					if (deprecatedProductId > 0)
					{
						object_.SetPrimaryProductId(deprecatedProductId);
					}

					// One Save after all the setters persists every column written above together.
					object_.Save();
				}
			}
			type = null;
			filename = null;
		}

		/// <summary>
		/// Reads the shared model directly; it is already built by then because the constructor
		/// calls TableName.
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
		/// Builds the model on the first call and returns the same instance afterwards. All seven
		/// columns are declared optional and not unique, so a row may leave any of them unset, and
		/// several rows may share a name or a product id.
		/// </summary>
		public static otTableModel TableModel()
		{
			if (mTableModel == null)
			{
				mTableModel = new otTableModel(TABLE_NAME_WCHAR, false);

				// Add the table columns here
				otTableModelAttribute attr = new otTableModelAttribute();
				attr.SetName(STORE_FILE_PRIMARY_PRODUCT_ID_COL_WCHAR);
				attr.SetType(otDataModel.MODEL_TYPE_INT64);
				attr.SetOptional(true);
				attr.SetUnique(false);
				mTableModel.AddAttribute(attr);
				attr = null;

				otTableModelAttribute attr2 = new otTableModelAttribute();
				attr2.SetName(STORE_FILE_DEPRECATED_DOC_ID_COL_WCHAR);
				attr2.SetType(otDataModel.MODEL_TYPE_INT64);
				attr2.SetOptional(true);
				attr2.SetUnique(false);
				mTableModel.AddAttribute(attr2);
				attr2 = null;

				otTableModelAttribute attr3 = new otTableModelAttribute();
				attr3.SetName(STORE_FILE_NAME_COL_WCHAR);
				attr3.SetType(otDataModel.MODEL_TYPE_STRING);
				attr3.SetOptional(true);
				attr3.SetUnique(false);
				mTableModel.AddAttribute(attr3);
				attr3 = null;

				otTableModelAttribute attr4 = new otTableModelAttribute();
				attr4.SetName(STORE_FILE_SIZE_COL_WCHAR);
				attr4.SetType(otDataModel.MODEL_TYPE_INT64);
				attr4.SetOptional(true);
				attr4.SetUnique(false);
				mTableModel.AddAttribute(attr4);
				attr4 = null;

				otTableModelAttribute attr5 = new otTableModelAttribute();
				attr5.SetName(STORE_FILE_MODIFIED_COL_WCHAR);
				attr5.SetType(otDataModel.MODEL_TYPE_INT64);
				attr5.SetOptional(true);
				attr5.SetUnique(false);
				mTableModel.AddAttribute(attr5);
				attr5 = null;

				otTableModelAttribute attr6 = new otTableModelAttribute();
				attr6.SetName(STORE_FILE_TYPE_COL_WCHAR);
				attr6.SetType(otDataModel.MODEL_TYPE_STRING);
				attr6.SetOptional(true);
				attr6.SetUnique(false);
				mTableModel.AddAttribute(attr6);
				attr6 = null;

				otTableModelAttribute attr7 = new otTableModelAttribute();
				attr7.SetName(STORE_FILE_HASH_COL_WCHAR);
				attr7.SetType(otDataModel.MODEL_TYPE_STRING);
				attr7.SetOptional(true);
				attr7.SetUnique(false);
				mTableModel.AddAttribute(attr7);
				attr7 = null;
			}
			return mTableModel;
		}

		/// <summary>
		/// Always uses the default store. Returns the first row whose primary product id column
		/// equals productId, or null when none matches.
		/// </summary>
		public static otStoreFile GetExistingFileWithProductId(long productId)
		{
			otStore manager = otStore.Instance();

			otFetchRequest request = new otFetchRequest(TableName());
			otFetchPredicate predicate = new otFetchPredicate();
			predicate.AndColumnConstraint(STORE_FILE_PRIMARY_PRODUCT_ID_COL_WCHAR, productId);
			request.SetPredicate(predicate);
			predicate = null;

			otArray<otInt64> objectIds = manager.GetManagedDataContext().PerformFetchRequest(request);
			request = null;

			if (objectIds == null || objectIds.Length() == 0)
				return null;

			otInt64 objectIdVal = objectIds.GetAt(0);
			if (objectIdVal == null)
				return null;

			return new otStoreFile(objectIdVal.GetValue(), manager);
		}

		/// <summary>
		/// When no file has this product id, creates a row with a generated id, sets the product id
		/// and saves at once, unlike the name-based create path. A missing context or a generated
		/// id of 0 yields null.
		/// </summary>
		public static otStoreFile GetExistingOrCreateNewFileWithProductId(long productId)
		{
			otStoreFile object_ = GetExistingFileWithProductId(productId);
			if (object_ != null)
				return object_;

			otManagedDataContext context = otStore.Instance().GetManagedDataContext();
			if (context == null)
				return null;

			long objectId = context.CreateNewManagedDataWithGeneratedIdInTable(TableName());
			if (objectId == 0)
				return null;

			object_ = new otStoreFile(objectId, otStore.Instance());
			object_.SetPrimaryProductId(productId);
			object_.Save();

			return object_;
		}

		/// <summary>
		/// Performs one lookup or create per product id and appends each result in input order
		/// without a null check; null or empty input gives null.
		/// </summary>
		public static otArray<otStoreFile> GetExistingOrCreateNewFilesWithProductIds(otArray<otInt64> productIds)
		{
			if (productIds == null || productIds.Length() == 0)
				return null;

			int n = productIds.Length();
			otMutableArray<otStoreFile> objects = new otMutableArray<otStoreFile>(n, 10);

			for (int i = 0; i < n; ++i)
			{
				otInt64 productIdVal = productIds.GetAt(i);
				otStoreFile object_ = GetExistingOrCreateNewFileWithProductId(productIdVal.GetValue());
				objects.Append(object_);
			}

			return objects;
		}
	}
}
