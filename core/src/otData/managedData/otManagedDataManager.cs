/*
 * Keeps one named SQLite-style data set: it opens its database, checks and records the schema
 * version, and runs a background sync service that other code can start, stop, hold or query.
 * InitContextManager must run first, because nearly every other member reads the context it
 * creates. Writes reach ManagedDataNeedsSync through the accessor's dirty delegate, which queues
 * the set with the sync manager. ShouldSyncNow then decides when a queued sync may actually run.
 * It also resolves links between records in two tables through a mapping table, covering
 * many-to-many, one-to-many and many-to-one layouts, with an optional sort index on either side.
 */
using core.otData.sql;
using core.otData.sql.windows;
using ISQLRow = core.otData.sql.windows.ISQLRow;
using core.otData.syncservice;
using core.talleVia.application;
using core.talleVia.device;
using core.talleVia.exception;
using core.talleVia.prideDexs;
using core.talleVia.prideDexs.windows;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.util;
using core.melreTor.readerSettings;
using StructureMap.TypeRules;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace core.otData.managedData {
	/// <summary>
	/// Subclasses supply the data model and the expected schema version. The instance is also the
	/// listener for database handle changes and for dirty rows, so one object ties storage and sync
	/// together.
	/// </summary>
	abstract class otManagedDataManager : otObject, IManagedDataManager, ISyncClientDatabaseHandleChangeEventListener, IManagedDataDirtyListenerDelegate {
		/// <summary>
		/// These act as millisecond thresholds. ShouldSyncNow compares them with the time since the
		/// last change, so a smaller value means an earlier sync. VERY_LOW is 300000 ms (five
		/// minutes) and VERY_HIGH is 10000 ms.
		/// </summary>
		internal static int SYNC_PRIORITY_VERY_LOW = 60000 * 5;
		internal static int SYNC_PRIORITY_LOW = 90000;
		internal static int SYNC_PRIORITY_MEDIUM = 60000 * 1;
		internal static int SYNC_PRIORITY_HIGH = 30000;
		internal static int SYNC_PRIORITY_VERY_HIGH = 10000;

		/// <summary>
		/// GetStatusCodeFromString produces these codes from the sync log's status strings. Any
		/// unmatched or null string gives UNKNOWN.
		/// </summary>
		internal static int SYNC_CANCELLED_STATUS_CODE = -2;
		internal static int SYNC_UNKNOWN_STATUS_CODE = -1;
		internal static int SYNC_FAILED_STATUS_CODE = 0;
		internal static int SYNC_SUCCESS_STATUS_CODE = 1;

		/// <summary>
		/// Sort option for GetAssociatedObjectIds. IGNORE skips adding sort descriptors, and any
		/// other value other than ASC sorts descending.
		/// </summary>
		internal static int MANAGED_DATA_SORT_DESC = -1;
		internal static int MANAGED_DATA_IGNORE_SORT = 0;
		internal static int MANAGED_DATA_SORT_ASC = 1;

		/// <summary>
		/// Key of the row in the metadata table that holds the schema version. The getter and
		/// setter both bind it as a query argument.
		/// </summary>
		internal static string METADATA_MANAGED_DATA_VERSION_KEY_WCHAR = "data_version";

		protected otManagedDataContext mManagedDataContext;
		protected otManagedDataSyncService mBackgroundSyncThread;
		protected otString mManagedDataSetName;
		protected otString mManagedDataSetNameForUI;
		protected otString mDatabaseName;
		/// <summary>
		/// Current threshold in milliseconds that ShouldSyncNow checks.
		/// OverrideDefaultBackgroundSyncPriority can change it temporarily and later restore it
		/// from the default.
		/// </summary>
		protected int mBackgroundSyncPriority;
		protected int mDefaultBackgroundSyncPriority;
		protected bool mNeedsSync;
		protected bool mRegisteredAsSyncable;
		/// <summary>
		/// UTC milliseconds of the last reported change. ShouldSyncNow measures the idle time from
		/// this value.
		/// </summary>
		protected long mLastModifiedTimeStamp;
		protected bool mForceNextSync;
		/// <summary>
		/// Counts nested holds. A sync may start only while it is zero.
		/// </summary>
		protected int mSyncHoldCount;
		/// <summary>
		/// Created on first lookup. It caches mapping-table descriptors keyed by an
		/// order-independent hash of the two table names.
		/// </summary>
		protected otDictionary mMappingTableStringSets;
		/// <summary>
		/// The version read before initDataManager overwrites it with the expected version.
		/// performUpgradePostDataManager runs afterwards, so overrides can still see which version
		/// the data came from.
		/// </summary>
		protected int mPreviousDatabaseVersion;

		public abstract int GetExpectedVersion();

		//
		//	 IManagedDataManager interface
		//
		string IManagedDataManager.GetManagedDataSetNameForUI() {
			// The cast converts the otString name to a platform string for interface callers.
			return (string)(GetManagedDataSetNameForUI());
		}

		/// <summary>
		/// Reads every row of an arbitrary SQL statement inside one accessor transaction, so all
		/// rows come from the same read. A cursor that is not an otCoreSQLCursor gives an empty
		/// list.
		/// </summary>
		IList<ISQLRow> IManagedDataManager.Query(string sqlStatement) {
			otSyncDataAccessor accessor = GetManagedDataContext().GetAccessor();
			accessor.BeginSQLTransaction();

			otCoreSQLCursor cursor = accessor.CreateCursorFromQuery(sqlStatement) as otCoreSQLCursor;

			var rows = new List<ISQLRow>();
			if (cursor != null) {
				while (cursor.Next()) {
					rows.Add((ISQLRow)cursor.GetCurrent());
				}
			}

			accessor.EndSQLTransaction();

			return rows;
		}

		/// <summary>
		/// True only when the counts match and each argument type, paired in order with the
		/// parameter type, can be cast to it.
		/// </summary>
		private static bool ConstructorMatches(ConstructorInfo ctor, Type[] args) {
			var parameters = ctor.GetParameters();

			return parameters.Length == args.Length
				&& args.Zip(parameters, (a, p) => a.CanBeCastTo(p.ParameterType)).All(b => b);
		}

		/// <summary>
		/// Builds a fetch controller whose item factory calls a constructor found by reflection.
		/// For an interface whose name starts with "I", the concrete class is looked up by dropping
		/// the "I" and prefixing "ot" in the same namespace, so IFoo becomes otFoo. IManagedData
		/// items need a (long, otString, otManagedDataContext) constructor, while all other types
		/// need (long, &lt;this manager's runtime type&gt;).
		/// </summary>
		IFetchController<T> IManagedDataManager.CreateFetchController<T>(string tableName) {
			ConstructorInfo constructor = null;
			bool isIManagedData = (typeof(T) == typeof(IManagedData));
			var constructorArgs = isIManagedData ? new[] { typeof(long), typeof(otString), typeof(otManagedDataContext) }
												 : new[] { typeof(long), this.GetType() };

			TypeInfo genericTypeInfo = typeof(T).GetTypeInfo();
			if (genericTypeInfo.IsInterface && genericTypeInfo.Name.StartsWith("I")) {

				var returnTypeName = genericTypeInfo.Namespace + ".ot" + genericTypeInfo.Name.Substring(1);
				// Type.GetType with only a namespace-qualified name searches the calling assembly
				// and the core library. A class in another assembly is therefore not found, and
				// the exception below is raised.
				var returnType = Type.GetType(returnTypeName);
				if (returnType != null) {
					constructor = returnType.GetTypeInfo().DeclaredConstructors.FirstOrDefault(ctor => ConstructorMatches(ctor, constructorArgs));
				}
			} else {
				constructor = genericTypeInfo.DeclaredConstructors.FirstOrDefault(ctor => ConstructorMatches(ctor, constructorArgs));
			}

			if (constructor == null) {
				throw new InvalidOperationException(String.Format("Could not find constructor for {0} in the form {0}(long, {1})", genericTypeInfo.Name, this.GetType().Name));
			}

			// The lambda captures the tableName and this manager. It reads the context each time
			// an item is made, so it uses the context that is current at that moment.
			Func<long, T> itemCreator = (long id) => {
				var args = isIManagedData ? new object[] { id, (otString)tableName, GetManagedDataContext() } : new object[] { id, this };
				return (T)constructor.Invoke(args);
			};

			return new otFetchController<T>(this, tableName, itemCreator);
		}

		public otManagedDataManager(string dataSetName, string dataSetNameForUI) {
			mManagedDataContext = null;
			mBackgroundSyncThread = null;
			mDefaultBackgroundSyncPriority = SYNC_PRIORITY_MEDIUM;
			mBackgroundSyncPriority = mDefaultBackgroundSyncPriority;
			mManagedDataSetName = otString.CreateString(dataSetName);
			mManagedDataSetNameForUI = otString.CreateString(dataSetNameForUI);
			mForceNextSync = false;
			mSyncHoldCount = 0;
			// The database name is the data set name read from index 8 onward. The data set name
			// must therefore be at least eight characters long.
			mDatabaseName = otString.CreateString(mManagedDataSetName.Substring(8, mManagedDataSetName.Length()));
			mNeedsSync = false;
			mRegisteredAsSyncable = false;
			mLastModifiedTimeStamp = 0;
			mMappingTableStringSets = null;
			mPreviousDatabaseVersion = 0;
		}

		void convHelper() {

		}


		/// <summary>
		/// This finalizer detaches from the context's handle-change notifications and asks a
		/// running sync service to cancel, passing a 1000 timeout.
		/// </summary>
		~otManagedDataManager() {
			if (mManagedDataContext != null) {
				mManagedDataContext.RemoveDatabaseHandleChangeListener(this);
			}

			if (mBackgroundSyncThread != null && mBackgroundSyncThread.IsRunning()) {
				mBackgroundSyncThread.RequestCancelAndWait(1000);
			}
		}

		virtual public bool InitContextManager(bool migrateEncodingIfNecessary, bool allowBackup) {
			return InitContextManager(migrateEncodingIfNecessary, null, allowBackup);
		}

		/// <summary>
		/// Every step is chained with short-circuit &amp;&amp; in this order: open the persistent
		/// store, run the pre-upgrade hook, run initDataManager, then run the post-upgrade hook.
		/// The first step that fails stops the rest and gives false. Encoding migration runs only
		/// after all of them succeed, and its result becomes the return value.
		/// </summary>
		virtual public bool InitContextManager(bool migrateEncodingIfNecessary, IStorageFile toDatabaseFile,
			bool allowBackup) {
			bool retval = false;

			// first, create the database context manager
			mManagedDataContext = new otManagedDataContext(allowBackup);
			// now create a persistent store for that context
			if (mManagedDataContext.InitWithPersistentStoreNamed(mDatabaseName, null,
				toDatabaseFile)
				&& performUpgradePreDataManager() && initDataManager() &&
				performUpgradePostDataManager()) {
				if (migrateEncodingIfNecessary) {
					retval = mManagedDataContext.MigrateEncodingIfNecessary();
				} else {
					retval = true;
				}
			}
			else {
				retval = false;
			}
			return retval;
		}

		/// <summary>
		/// Proceeds only when the stored version is not newer than the code's expected version. For
		/// example, stored 3 and expected 5 sets the model, prepares the store and writes 5. Stored
		/// 6 and expected 5 posts the "newer version" notification and returns false. A read
		/// failure returns -1, which is below any expected version, so it also proceeds.
		/// </summary>
		virtual protected bool initDataManager() {
			bool retval = false;

			mPreviousDatabaseVersion = GetCurrentDatabaseVersion();

			if (GetExpectedVersion() >= mPreviousDatabaseVersion) {
				// prepare the database model
				otDataModel model = GetDataModel();
				mManagedDataContext.SetModel(model);

				// now we can create the database
				if (PrepareDatabaseForFirstUse()) {
					// now set the version number
					if (SetCurrentDatabaseVersion(GetExpectedVersion())) {
						retval = true;
					}
				}

				// we always monitor for database handle changes because if the syncClient handle is passed
				// to us we have to change threads immediately
				otManagedDataContext ctx = mManagedDataContext;
				// The listener is registered even when preparation or the version write failed, as
				// long as the version check passed.
				ctx.AddDatabaseHandleChangeListener(this);
			}
			else {
				// put notification out here
				otNotificationCenter.Instance().PostNotification(this, "ManagedDataCreatedByNewerVersion");
			}

			return retval;
		}

		virtual protected bool performUpgradePreDataManager() {
			return true;
		}

		virtual protected bool performUpgradePostDataManager() {
			return true;
		}

		/// <summary>
		/// Returns the stored version, or 0 when no row exists; in that case it also writes a 0
		/// row. It returns -1 when there is no accessor or that first write fails.
		/// </summary>
		virtual protected int GetCurrentDatabaseVersion() {
			int retval = -1;

			otSyncDataAccessor accessor = mManagedDataContext.GetAccessor();

			if (accessor != null) {
				accessor.BeginSQLTransaction();

				otMutableString sql = otMutableString.CreateMutableString("SELECT ");
				sql.Append("value", (int)otStringEncoding.OtStringEncodingPlatformDefault);
				sql.Append(" FROM ", (int)otStringEncoding.OtStringEncodingPlatformDefault);
				sql.Append("__7_metadata__", (int)otStringEncoding.OtStringEncodingPlatformDefault);
				sql.Append(" WHERE ", (int)otStringEncoding.OtStringEncodingPlatformDefault);
				sql.Append("key", (int)otStringEncoding.OtStringEncodingPlatformDefault);
				sql.Append(" == ?", (int)otStringEncoding.OtStringEncodingPlatformDefault);

				otSQLArgs args = new otSQLArgs();
				args.AddString(METADATA_MANAGED_DATA_VERSION_KEY_WCHAR);

				ISQLCursor cur = accessor.CreateCursorFromQueryWithBindArgs(sql.ToOTString(), args);

				if (cur != null && cur.First()) {
					retval = (int)(cur.GetInt64AtCol(0));
				}
				else {
					retval = 0;
					if (!SetCurrentDatabaseVersion(retval))
						retval = -1;
				}
				accessor.EndSQLTransaction();
			}

			return retval;
		}

		/// <summary>
		/// Works as an upsert. It first updates the version row. Any affected-row count other than
		/// exactly one falls through to inserting a new key/value row, which succeeds unless the
		/// insert returns INVALID_IUID.
		/// </summary>
		virtual protected bool SetCurrentDatabaseVersion(long version) {
			bool retval = false;

			otSyncDataAccessor accessor = mManagedDataContext.GetAccessor();

			if (accessor != null) {
				accessor.BeginSQLTransaction();

				otSQLContentValues contentValues = new otSQLContentValues();
				contentValues.AppendInt64Value("value", version);
				otMutableString whereClause = otMutableString.CreateMutableString(" WHERE ");
				whereClause.Append("key", (int)otStringEncoding.OtStringEncodingPlatformDefault);
				whereClause.Append(" == ? ", (int)otStringEncoding.OtStringEncodingPlatformDefault);

				otSQLArgs args = new otSQLArgs();
				args.AddString(METADATA_MANAGED_DATA_VERSION_KEY_WCHAR);

				if (accessor.Update("__7_metadata__", contentValues, whereClause.ToOTString(), args) == 1) {
					retval = true;
				} else {
					otSQLContentValues contentValues1 = new otSQLContentValues();
					contentValues1.AppendStringValue("key", METADATA_MANAGED_DATA_VERSION_KEY_WCHAR);
					contentValues1.AppendInt64Value("value", version);
					if (accessor.Insert("__7_metadata__", contentValues1) != otSQLStatements.INVALID_IUID) {
						retval = true;
					}
				}

				// end the transaction
				accessor.EndSQLTransaction();
			}

			return retval;
		}

		/// <summary>
		/// Returns null before InitContextManager has created a context.
		/// </summary>
		virtual public otArray<otInt64> PerformFetchRequest(otFetchRequest request) {
			otArray<otInt64> retval = null;
			if (mManagedDataContext != null) {
				retval = mManagedDataContext.PerformFetchRequest(request);
			}
			return retval;
		}

		virtual public otString GetManagedDataSetName() {
			return mManagedDataSetName;
		}

		virtual public otString GetManagedDataSetNameForUI() {
			return mManagedDataSetNameForUI;
		}

		virtual public otString GetDatabaseName() {
			return mDatabaseName;
		}

		/// <summary>
		/// Initializes the persistent store inside a context transaction, and ends the transaction
		/// whatever the result.
		/// </summary>
		virtual protected bool PrepareDatabaseForFirstUse() {
			mManagedDataContext.BeginContextTransaction();
			bool retval = mManagedDataContext.InitPersistentStore();
			mManagedDataContext.EndContextTransaction();

			return retval;
		}

		/// <summary>
		/// Default has no model. Subclasses return the schema used by SetModel and by the
		/// mapping-table descriptors.
		/// </summary>
		virtual public otDataModel GetDataModel() {
			// should be overridden
			return null;
		}

		virtual public otManagedDataContext GetManagedDataContext() {
			return mManagedDataContext;
		}

		// implements ISyncClientDatabaseHandleChangeEventListener

		virtual public void SyncClientDatabaseHandleChanged() {
			if (mRegisteredAsSyncable) {
				// create a new sync service instance
				mBackgroundSyncThread = null;
				mBackgroundSyncThread = new otManagedDataSyncService(mDatabaseName);
				mBackgroundSyncThread.SetDirectSyncListener(GetManagedDataContext());
				mBackgroundSyncThread.StartServiceLoop();
			}
		}

		/// <summary>
		/// This is the first half of the swap. It detaches the context as direct listener, asks the
		/// old service to cancel with a 300 ms wait, and drops it before the handle changes.
		/// </summary>
		virtual public void SyncClientDatabaseHandleWillChange() {
			if (mRegisteredAsSyncable) {
				mBackgroundSyncThread.SetDirectSyncListener(null);
				// ask sync service to shut down
				mBackgroundSyncThread.RequestCancelAndWait(300); // 300ms
				mBackgroundSyncThread = null; // so we know we are no longer working on this sync task
			}
		}

		virtual public otManagedDataSyncService GetSyncServiceTask() {
			return mBackgroundSyncThread;
		}

		/// <summary>
		/// Starts a sync on the existing service, if there is one. It clears the force and
		/// needs-sync flags even when no service exists. The oneTime argument is not read.
		/// </summary>
		virtual public void SyncInBackgroundThread(bool oneTime) {
			if (mBackgroundSyncThread != null) {
				mBackgroundSyncThread.StartSync(true);
			}

			mForceNextSync = false;
			mNeedsSync = false;
		}

		/// <summary>
		/// The value is stored as-is and compared against millisecond differences in ShouldSyncNow.
		/// Zero or a negative value restores the default given at registration.
		/// </summary>
		virtual public void OverrideDefaultBackgroundSyncPriority(int syncPriorityInSeconds) {
			if (syncPriorityInSeconds > 0) {
				mBackgroundSyncPriority = syncPriorityInSeconds;
			}
			else {
				mBackgroundSyncPriority = mDefaultBackgroundSyncPriority;
			}
		}

		virtual public bool SyncInProgress() {
			bool res = false;

			if (mBackgroundSyncThread != null) {
				res = mBackgroundSyncThread.SyncInProgress();
			}

			return res;
		}

		virtual public void BlockWhileSyncInProgress(int timeout) {
			if (mBackgroundSyncThread != null) {
				mBackgroundSyncThread.BlockWhileSyncInProgress(timeout);
			}
		}

		/// <summary>
		/// With allowOneMoreBatch the service is set to batch mode, so it finishes one batch before
		/// stopping. Otherwise the sync is stopped directly.
		/// </summary>
		virtual public void StopCurrentSyncInProgress(bool allowOneMoreBatch) {
			if (mBackgroundSyncThread != null) {
				if (allowOneMoreBatch) {
					mBackgroundSyncThread.SetNextSyncBatchMode(true); // one batch only, then cancel
				}
				else {
					mBackgroundSyncThread.StopSync();
				}
			}
		}

		/// <summary>
		/// Reads the sync state of the newest sync log row by timestamp. With ignoreLock, rows
		/// whose state equals the locked status string are excluded, so a lock entry does not hide
		/// the last real result. Locked rows map to UNKNOWN anyway. No rows gives UNKNOWN.
		/// </summary>
		virtual public int GetLastSyncStatusCode(bool ignoreLock) {
			int retval = SYNC_UNKNOWN_STATUS_CODE;
			otMutableString sql = otMutableString.CreateMutableString("SELECT ");
			sql.Append("sync_state", (int)otStringEncoding.OtStringEncodingPlatformDefault);
			sql.Append(" FROM ", (int)otStringEncoding.OtStringEncodingPlatformDefault);
			sql.Append("__3a_sync_log__", (int)otStringEncoding.OtStringEncodingPlatformDefault);

			if (ignoreLock) {
				sql.Append(" WHERE ", (int)otStringEncoding.OtStringEncodingPlatformDefault);
				sql.Append("sync_state", (int)otStringEncoding.OtStringEncodingPlatformDefault);
				sql.Append(" <> '", (int)otStringEncoding.OtStringEncodingPlatformDefault);
				// The locked status string is written into the SQL as a quoted literal rather than
				// bound as an argument.
				sql.Append((string)otGenericSyncClient.SYNC_LOCKED_STATUS_STRING,
					(int)otStringEncoding.OtStringEncodingPlatformDefault);
				sql.Append("'", (int)otStringEncoding.OtStringEncodingPlatformDefault);
			}

			sql.Append(" ORDER BY ", (int)otStringEncoding.OtStringEncodingPlatformDefault);
			sql.Append("timestamp", (int)otStringEncoding.OtStringEncodingPlatformDefault);
			sql.Append(" DESC LIMIT 1 ", (int)otStringEncoding.OtStringEncodingPlatformDefault);

			otSyncDataAccessor accessor = mManagedDataContext.GetAccessor();
			accessor.BeginSQLTransaction();

			ISQLCursor cur = accessor.CreateCursorFromQuery(sql.ToOTString());

			if (cur != null && cur.First()) {
				retval = GetStatusCodeFromString(cur.GetStringAtCol(0));
			}

			accessor.EndSQLTransaction();
			return retval;
		}

		virtual public int GetLastSyncStatusCode() {
			return GetLastSyncStatusCode(false);
		}

		/// <summary>
		/// Asks the background sync service for its client. GetCachedSequenceNumber instead asks
		/// the context's own client.
		/// </summary>
		virtual public otGenericSyncClient GetSyncClient() {
			otGenericSyncClient retval = null;

			if (mBackgroundSyncThread != null) {
				retval = mBackgroundSyncThread.GetSyncClient();
			}

			return retval;
		}

		/// <summary>
		/// Returns INVALID_SEQ_NUM when there is no context or the context has no sync client.
		/// </summary>
		virtual public long GetCachedSequenceNumber() {
			long retval = otSQLStatements.INVALID_SEQ_NUM;

			otGenericSyncClient syncClient = null;

			if (mManagedDataContext != null) {
				syncClient = mManagedDataContext.GetSyncClient();
				if (syncClient != null) {
					retval = syncClient.GetCachedSequenceNumber();
				}
			}

			return retval;
		}

		virtual public void CancelSyncServiceTaskRequested(int timeoutInMilliseconds) {
			if (mBackgroundSyncThread != null && mBackgroundSyncThread.IsRunning()) {
				mBackgroundSyncThread.RequestCancelAndWait(timeoutInMilliseconds);
			}
		}

		/// <summary>
		/// A sync may start only when no hold is active, a service exists and no sync is running. A
		/// forced sync then skips both the background-allowed check and the idle timer. Otherwise
		/// the idle time must exceed the threshold: with a threshold of 30000 and the last change
		/// 40 s ago, 40000 &gt; 30000 gives true.
		/// </summary>
		virtual public bool ShouldSyncNow() {
			bool retval = false;

			if (mSyncHoldCount == 0 && mBackgroundSyncThread != null && !mBackgroundSyncThread.SyncInProgress()) {
				if (mForceNextSync) {
					retval = true;
				}
				else if (otSyncManager.Instance().IsBackgroundSyncAllowed()) {
					retval = (otDevice.Instance().GetUTCTimeInMilliseconds() - mLastModifiedTimeStamp >
							  mBackgroundSyncPriority);
				}
			}

			return retval;
		}

		virtual public otManagedDataMappingTableStrings GetMappingTableStringsForTables(otString tableOne,
			otString tableTwo) {
			return GetMappingTableStringsForTables(tableOne, tableTwo, true);
		}

		/// <summary>
		/// The two names are put in a fixed order before hashing, so (A,B) and (B,A) share one
		/// cache key. The stored descriptor keeps the argument order of whichever call built it
		/// first. Either name being null gives null. With useCache false, a new descriptor is built
		/// and not stored.
		/// </summary>
		virtual public otManagedDataMappingTableStrings GetMappingTableStringsForTables(otString tableOne,
			otString tableTwo, bool useCache) {
			otManagedDataMappingTableStrings retval = null;

			if (tableOne != null && tableTwo != null) {
				otString first = tableOne;
				otString second = tableTwo;

				if (second.CompareToObject(first) < 0) {
					first = tableTwo;
					second = tableOne;
				}

				long hash = first.GetHash(second.GetHash());

				if (mMappingTableStringSets == null) {
					mMappingTableStringSets = new otDictionary();
				}

				if (useCache) {
					retval = mMappingTableStringSets.GetValueForKey(hash) as otManagedDataMappingTableStrings;
				}

				if (retval == null) {
					retval = new otManagedDataMappingTableStrings(tableOne, tableTwo, GetDataModel());

					if (useCache) {
						mMappingTableStringSets.SetValueForKey(hash, retval);
					}
				}
			}

			return retval;
		}

		/// <summary>
		/// Removing a link that does not exist counts as success, so calling this twice is
		/// harmless. Either object being null gives false.
		/// </summary>
		virtual public bool DeassociateManagedDataObjects(otManagedData obj1, otManagedData obj2) {
			bool retval = false;

			if (obj1 != null && obj2 != null) {
				if (!IsObjectMappedToObjectInTable(obj1, obj2.GetObjectId(), obj2.GetTableName())) {
					retval = true; // already disassociated
				}
				else {
					retval = mManagedDataContext.DeassociateManagedDataWithManagedData(obj1, obj2);
				}
			}

			return retval;
		}

		/// <summary>
		/// Mirrors the removal: an existing link returns true without writing, so duplicate
		/// associations are not created.
		/// </summary>
		virtual public bool AssociateManagedDataObjects(otManagedData obj1, otManagedData obj2) {
			bool retval = false;

			if (obj1 != null && obj2 != null) {
				if (IsObjectMappedToObjectInTable(obj1, obj2.GetObjectId(), obj2.GetTableName())) {
					retval = true; // already associated
				}
				else {
					retval = mManagedDataContext.AssociateManagedDataWithManagedData(obj1, obj2);
				}
			}

			return retval;
		}

		/// <summary>
		/// Checks for a mapping row linking obj to the record with objectId in tableName. It
		/// returns false when the context is missing or either argument is null.
		/// </summary>
		virtual public bool IsObjectMappedToObjectInTable(otManagedData obj, long objectId, otString tableName) {
			bool retval = false;

			if (obj != null && tableName != null) {
				otManagedDataMappingTableStrings mappingStrings = GetMappingTableStringsForTables(obj.GetTableName(),
					tableName);

				// In a many-to-many table each side has its own column. The row must have obj's id
				// in obj's column and objectId in the other table's column.
				if (mappingStrings.IsManyToMany()) {
					//   if mapping table is many to many we need to check it more carefully
					// because we may already have some mapping data.
					otString firstColumn = mappingStrings.GetMappingColNameBasedOnTableName(obj.GetTableName());
					otString secondColumn = mappingStrings.GetMappingColNameBasedOnTableName(tableName);

					otFetchRequest request = new otFetchRequest();
					request.SetTableName(mappingStrings.GetMappingTableName());

					otMutableString whereClausePart =
						otMutableString.CreateMutableString(firstColumn); //	 : FirstColumn = ? and SecondColumn = ?
					whereClausePart.Append(" = ? AND ", (int)otStringEncoding.OtStringEncodingPlatformDefault);
					whereClausePart.Append((string)secondColumn, (int)otStringEncoding.OtStringEncodingPlatformDefault);
					whereClausePart.Append(" = ?",
						(int)otStringEncoding.OtStringEncodingPlatformDefault);

					otSQLArgs Args = new otSQLArgs();
					Args.AddInt64(obj.GetObjectId());
					Args.AddInt64(objectId);

					otFetchPredicate predicate = new otFetchPredicate(whereClausePart, Args);
					request.SetPredicate(predicate);

					if (mManagedDataContext != null) {
						otArray<otInt64> result = mManagedDataContext.PerformFetchRequest(request);
						if (result != null && result.Length() > 0) {
							retval = true;
						}
					}
				}
				else {
					//   Both tests of ManyToOne and OneToMany apply to a distinction between
					// left and right when we have one of those cases.
					otString colName = mappingStrings.GetLeftMappingColName();
					otString tableInLeftPosition = mappingStrings.GetLeftTableName();
					long firstVal = obj.GetObjectId();
					long secondVal = objectId;

					if (tableInLeftPosition != null && !tableInLeftPosition.Equals((string)tableName, true)) {
						firstVal = objectId;
						secondVal = obj.GetObjectId();
					}

					otFetchRequest request = new otFetchRequest();
					request.SetTableName(mappingStrings.GetMappingTableName());

					otMutableString whereClausePart = otMutableString.CreateMutableString("id = ? AND ");
					whereClausePart.Append((string)colName, (int)otStringEncoding.OtStringEncodingPlatformDefault);
					whereClausePart.Append(" = ?", (int)otStringEncoding.OtStringEncodingPlatformDefault);

					otSQLArgs Args = new otSQLArgs();
					Args.AddInt64(firstVal);
					Args.AddInt64(secondVal);

					otFetchPredicate predicate = new otFetchPredicate(whereClausePart, Args);
					request.SetPredicate(predicate);

					if (mManagedDataContext != null) {
						otArray<otInt64> result = mManagedDataContext.PerformFetchRequest(request);
						if (result != null && result.Length() > 0) {
							retval = true;
						}
					}
				}
			}

			return retval;
		}

		// returns a list of object ids in the specified table, optionally sorted
		virtual public otArray<otInt64> GetAssociatedObjectIds(otManagedData obj, otString tableName,
			int sortOption) {
			otMutableArray<otInt64> retval = null;

			if (obj != null && tableName != null) {
				otManagedDataMappingTableStrings mappingStrings =
					GetMappingTableStringsForTables(obj.GetTableName(), tableName);
				otFetchRequest request = BuildFetchRequestForAssociatedObjects(obj, mappingStrings);

				if (sortOption != MANAGED_DATA_IGNORE_SORT) {
					// fetch request should return information sorted by the sequence number
					SetSortDescriptorsForFetchRequest(request, obj.GetTableName(), mappingStrings,
						sortOption == MANAGED_DATA_SORT_ASC);
				}

				if (mManagedDataContext != null) {
					otArray<otInt64> result = mManagedDataContext.PerformFetchRequest(request);

					if (result != null) {
						var count = result.Length();
						for (var counter = 0; counter < count; counter++) {
							otInt64 resultID = result.GetAt(counter);
							if (resultID != null && resultID is otInt64) {
								otManagedData newObj =
									mManagedDataContext.CreateExistingManagedDataHavingIdInTable(resultID.GetValue(),
										mappingStrings.GetMappingTableName(),
										this);

								if (newObj != null) {
									// based on whether or not the from table is the left table, we want to find the
									// appropriate column that holds the row id in the destination table
									bool fromTableIsLeftTable =
										mappingStrings.GetLeftTableName().Equals((string)(obj.GetTableName()), true);
									otString colTofind = null;

									// This column choice mirrors the predicate chosen in
									// BuildFetchRequestForAssociatedObjects. When the request
									// filtered on the row id, the destination is in the
									// destination table's column. When it filtered on obj's
									// column, the destination is the row's own id.
									if (mappingStrings.IsManyToMany()) {
										colTofind = mappingStrings.GetMappingColNameBasedOnTableName(tableName);
									}
									else if ((fromTableIsLeftTable && mappingStrings.IsManyToOne())
											 || (!fromTableIsLeftTable && mappingStrings.IsOneToMany())) {
										//   if from table is the left table, then the left table is in some sense the "Many" table, and
										// the destination table is in a sense the "One" table.  Therefore we need to select the
										// value for the column mapping to that table
										colTofind = mappingStrings.GetMappingColNameBasedOnTableName(tableName);
									}
									else {
										// otherwise, the destination table is in the "Many" role and the from table is in the "One" role
										colTofind = otString.CreateString("id");
									}

									long tmpInt64 = newObj.getInt64AtColumnNamed(colTofind);
									// before we return it, we should make sure that its actually an object
									// in the database and not some other random number that got stored in the
									// mapping table.  So we have to do "the opposite" and ask if there is an
									// object in the tableName table having id==the int64 we just got, to find
									// out if we have a valid object.
									if (mManagedDataContext.ObjectExistsWithIdInTable(tmpInt64, tableName)) {
										if (retval == null) {
											retval = new otMutableArray<otInt64>();
										}

										otInt64 tempVal = new otInt64(tmpInt64);
										retval.Append(tempVal);
									}
								}
							}
						}
					}
				}
			}

			return retval;
		}

		/// <summary>
		/// When obj's table is left and the link is many-to-one, or obj's table is right and the
		/// link is one-to-many, obj's id is the mapping row's id, so the filter is "id = ?". Every
		/// other case, many-to-many included, filters on the mapping column named for obj's table.
		/// </summary>
		virtual protected otFetchRequest BuildFetchRequestForAssociatedObjects(otManagedData obj,
			otManagedDataMappingTableStrings mappingStrings) {
			otFetchRequest request = new otFetchRequest();

			request.SetTableName(mappingStrings.GetMappingTableName());

			if ((mappingStrings.GetLeftTableName().Equals((string)(obj.GetTableName()), true)
				 ? !mappingStrings.IsManyToOne()
				 : !mappingStrings.IsOneToMany())) {
				//else if fromTable is not left and mappingStrings is not one to many, we must search across all fields in which the target id could
				//   be found.  This could mean the id appears elsewhere in the result set, so we have to look for it in all fields
				otMutableString constraintStr =
					otMutableString.CreateMutableString(mappingStrings.GetMappingColNameBasedOnTableName(
						obj.GetTableName()));
				constraintStr.Append(" = ? ", (int)otStringEncoding.OtStringEncodingPlatformDefault);

				otSQLArgs args = new otSQLArgs();
				args.AddInt64(obj.GetObjectId());

				otFetchPredicate predicate = new otFetchPredicate(constraintStr, args);

				request.SetPredicate(predicate);
			}
			else {
				// if the object comes from a left table or mappingStrings is many to one we can simply search in the
				//id field because the mapping table only contains 1 id field for the left side of the query.
				otString idcol = otString.CreateString("id = ? ");
				otSQLArgs queryArgs = new otSQLArgs();
				queryArgs.AddInt64(obj.GetObjectId());

				otFetchPredicate predicate = new otFetchPredicate(idcol, queryArgs);
				request.SetPredicate(predicate);
			}

			return request;
		}

		/// <summary>
		/// The sort uses the sortable column on the far side of the mapping. From the left table it
		/// uses the right sorting column, and otherwise the left one. For a column named pos sorted
		/// ascending, the descriptor becomes "pos ASC". If that side is not sortable, no
		/// descriptors are set.
		/// </summary>
		virtual public void SetSortDescriptorsForFetchRequest(otFetchRequest request, otString fromTable,
			otManagedDataMappingTableStrings mappingStrings, bool sortAscending) {
			otMutableArray<otString> tmpSortColumns = null;

			//   sort by the sort index of the table on the other side of the mapping
			bool isFromTable = fromTable.Equals((string)(mappingStrings.GetLeftTableName()), true);

			if (isFromTable && mappingStrings.IsRightSortable()) {
				if (tmpSortColumns == null) {
					tmpSortColumns = new otMutableArray<otString>();
				}

				otString colNameStr = otString.StringWithFormat("%1$@ %2$@",
					(mappingStrings.GetRightSortingColName()).ToPlatformString(),
					sortAscending ? "ASC" : "DESC");
				tmpSortColumns.Append(colNameStr);
			}
			else if (!isFromTable && mappingStrings.IsLeftSortable()) {
				if (tmpSortColumns == null) {
					tmpSortColumns = new otMutableArray<otString>();
				}

				otString colNameStr = otString.StringWithFormat("%1$@ %2$@",
					(mappingStrings.GetLeftSortingColName()).ToPlatformString(),
					sortAscending ? "ASC" : "DESC");
				tmpSortColumns.Append(colNameStr);
			}

			if (tmpSortColumns != null) {
				request.SetSortDescriptors(tmpSortColumns);
			}
		}

		/// <summary>
		/// Writes sortIndex into the sort column of the single mapping row linking the two objects.
		/// It returns false if either object is null or no such row exists. It throws otException
		/// when the layout has no sortable side reachable from fromData.
		/// </summary>
		virtual public bool SetSortIndexForMappedColumn(otManagedData fromData, otManagedData toData, long sortIndex) {
			bool retval = false;

			if (fromData != null && toData != null) {
				otString fromTable = fromData.GetTableName();
				otString toTable = toData.GetTableName();
				otString fromCol = null;
				otString toCol = null;
				long fromId = -1;
				long toId = -1;

				// first figure out the name of the mappingTableName
				otManagedDataMappingTableStrings mappingStrings = GetMappingTableStringsForTables(fromTable, toTable);

				otString sortCol = null;
				bool fromIsLeft = fromTable.Equals((string)mappingStrings.GetLeftTableName(), true);
				bool leftIsSortable = fromIsLeft && mappingStrings.IsRightSortable();
				bool rightIsSortable = !fromIsLeft && mappingStrings.IsLeftSortable();
				bool isMtoM = mappingStrings.IsManyToMany() && (leftIsSortable || rightIsSortable);
				bool isOtoM = mappingStrings.IsOneToMany() && leftIsSortable;
				bool isMtoO = mappingStrings.IsManyToOne() && rightIsSortable;

				if (isMtoM || isOtoM || isMtoO) {
					if (fromIsLeft) {
						fromCol = mappingStrings.GetLeftMappingColName();
						fromId = fromData.GetObjectId();

						// In a one-to-many layout, the right side's id is the mapping row's own id
						// rather than a separate column.
						if (mappingStrings.IsOneToMany()) { // this is a bit clumsy but w/e
							toCol = otString.StringWithWChars("id");
						}
						else {
							toCol = mappingStrings.GetRightMappingColName();
						}

						toId = toData.GetObjectId();

						sortCol = mappingStrings.GetRightSortingColName();
					}
					else {
						// When fromData is on the right, the roles swap. fromData's id goes to the
						// right column and toData's id to the left column, or to "id" in a
						// many-to-one layout.
						toCol = mappingStrings.GetRightMappingColName();
						toId = fromData.GetObjectId();

						if (mappingStrings.IsManyToOne()) { // this is a bit clumsy but w/e
							fromCol = otString.StringWithWChars("id");
						}
						else {
							fromCol = mappingStrings.GetLeftMappingColName();
						}

						fromId = toData.GetObjectId();

						sortCol = mappingStrings.GetLeftSortingColName();
					}
				}
				else {
					throw new otException();
				}

				// after making sure one of those is true, we need to determine whether to update the left or the right column with the sortID
				sortCol = leftIsSortable ? mappingStrings.GetRightSortingColName()
										 : mappingStrings.GetLeftSortingColName();


				otFetchRequest request = new otFetchRequest(mappingStrings.GetMappingTableName());
				otFetchPredicate predicate = new otFetchPredicate();
				predicate.AndColumnConstraint(fromCol, fromId);
				predicate.AndColumnConstraint(toCol, toId);
				request.SetPredicate(predicate);

				// Both column constraints together should match one row, so only the first result
				// is used.
				otArray<otInt64> results = mManagedDataContext.PerformFetchRequest(request);

				if (results != null && results.Length() > 0) {
					// grab the first id for the mapping data object (should be the only one given our constraints)
					otInt64 mappingDataID = results.GetAt(0);

					if (mappingDataID != null) {
						retval = mManagedDataContext.GetAccessor()
							.PutDataAsInt64ForColumnNamed(mappingStrings.GetMappingTableName(),
								mappingDataID.GetValue(), sortCol, sortIndex);
					}
				}
			}

			return retval;
		}

		virtual public void ForceNextSync() {
			mForceNextSync = true;
		}

		virtual public bool NeedsSync() {
			return mNeedsSync;
		}

		/// <summary>
		/// The timestamp is refreshed on every call, so continued edits keep pushing back the
		/// idle-based sync in ShouldSyncNow. The set is queued with the sync manager only on the
		/// first change after a sync, or when force is set.
		/// </summary>
		virtual public void ManagedDataNeedsSync(bool force) {
			mLastModifiedTimeStamp = otDevice.Instance().GetUTCTimeInMilliseconds();
			if (!mNeedsSync || force) {
				otSyncManager.Instance().QueueManagedDataForSync(this);
			}

			mNeedsSync = true;
		}

		/// <summary>
		/// Uses the sync client's dirty-row count, so changes made before registration still lead
		/// to a sync.
		/// </summary>
		virtual public void QueueForSyncIfNeeded() {
			if (mManagedDataContext.GetSyncClient().GetTotalDirtyCount() > 0) {
				ManagedDataNeedsSync(true);
			}
		}

		/// <summary>
		/// Only the first call has any effect, so a later priority is ignored. The service exists
		/// and the dirty delegate is set before the manager registers the set and the loop starts.
		/// QueueForSyncIfNeeded then runs last, once a service exists to carry out the queued sync.
		/// </summary>
		virtual public void RegisterAsSyncable(int priority) {
			if (!mRegisteredAsSyncable) {
				// create a new sync service instance
				mBackgroundSyncThread = null;
				mBackgroundSyncThread = new otManagedDataSyncService(mDatabaseName);
				mBackgroundSyncThread.SetDirectSyncListener(GetManagedDataContext());
				mDefaultBackgroundSyncPriority = priority;
				mBackgroundSyncPriority = mDefaultBackgroundSyncPriority;
				// receive all dirty messages
				mManagedDataContext.GetAccessor().SetDirtyDelegate(this);
				otSyncManager.Instance().RegisterSyncableDataSet(this);
				mRegisteredAsSyncable = true;
				mBackgroundSyncThread.StartServiceLoop();
				QueueForSyncIfNeeded();
			}
		}

		virtual public void SetConflictDelegate(ISyncConflictResolutionDelegate conflictDelegate) {
			if (mBackgroundSyncThread != null) {
				mBackgroundSyncThread.SetConflictDelegate(conflictDelegate);
			}
		}

		/// <summary>
		/// Holds nest: each obtain needs a matching release before ShouldSyncNow can return true
		/// again.
		/// </summary>
		virtual public void ObtainSyncHold() {
			mSyncHoldCount++;
		}

		/// <summary>
		/// Clamped at zero, so an extra release cannot leave the count negative and block later
		/// holds from counting.
		/// </summary>
		virtual public void ReleaseSyncHold() {
			mSyncHoldCount--;
			if (mSyncHoldCount < 0) {
				mSyncHoldCount = 0;
			}
		}

		virtual public otArray<otString> GetColumnNamesForTable(otString tableName) {
			return mManagedDataContext.GetAccessor().GetColumnNamesForTable(tableName);
		}

		// notifications
		public override void HandleNotification(otObject sender, string notificationName, otObject notificationData) {
			if (notificationName == "SettingsChangeEvent" && mBackgroundSyncThread != null) {
				int flag = otReaderSettings.Instance().GetInt32ForId(1275);
				if (flag == 0 && mBackgroundSyncThread.IsRunning()) {
					// ask sync service to shut down
					mBackgroundSyncThread.RequestCancelAndWait(1000); // 1 second
				}
				else if (flag > 0 && !mBackgroundSyncThread.IsRunning()) {
					mBackgroundSyncThread.StartSync(true);
				}
			}
		}

		/// <summary>
		/// Maps the success, failed and cancelled status strings to their codes. Locked, any other
		/// string and null all give UNKNOWN.
		/// </summary>
		public static int GetStatusCodeFromString(otString str) {
			if (str != null) {
				if (str.Equals((string)otGenericSyncClient.SYNC_SUCCESS_STATUS_STRING, true)) {
					return SYNC_SUCCESS_STATUS_CODE;
				}
				else if (str.Equals((string)(otGenericSyncClient.SYNC_FAILED_STATUS_STRING), true)) {
					return SYNC_FAILED_STATUS_CODE;
				}
				else if (str.Equals((string)(otGenericSyncClient.SYNC_CANCELLED_STATUS_STRING), true)) {
					return SYNC_CANCELLED_STATUS_CODE;
				}
				// ignore locked
			}

			return SYNC_UNKNOWN_STATUS_CODE;
		}
	}
}
