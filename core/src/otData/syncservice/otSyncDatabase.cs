/*
 * Keeps the sync bookkeeping tables that live beside an application's own tables in one SQLite
 * database. These are a syncable-items table that links each sync id (suid) to a referring table
 * and row id (iuid), a dirty-items table holding a per-item dirty counter, and metadata, sync log,
 * mapping and table-version tables. OpenDB opens the file and then setupSyncTables creates those
 * tables, so the query members expect a database from OpenDB or SetDatabase. Two per-instance lazy
 * caches, each behind its own mutex, remember tables found to exist and the set of syncable
 * tables. A static cache, shared by all instances and keyed by database file path, holds deletion
 * markers keyed by a hash of suid and table name.
 */
using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using core.otData.sql;
using core.deprecated.dortaRia.common;

namespace core.otData.syncservice
{
    //this class wraps a SQLDatabase
    //it provides a greatly simplifed SQL interface for syncing
    internal class otSyncDatabase : otObject
    {
        //protected properties
        protected otSQLDatabase mSQLDb;
        /// <summary>
        /// Guards mKnownTables; TableExists holds it for its whole check, including the
        /// sqlite_master query.
        /// </summary>
        protected otThreadMutex mKnownTablesLock;
        /// <summary>
        /// Table names confirmed to exist, stored with the same string as key and value; it only
        /// grows until ResetKnownTables replaces it or CloseDB nulls it.
        /// </summary>
        protected otDictionary mKnownTables;
        /// <summary>
        /// Guards both the lazy load and the lookups of mSyncableTables.
        /// </summary>
        protected otThreadMutex mSyncableTablesLock;
        /// <summary>
        /// Syncable table names, loaded on the first TableIsSyncable call while a database is set;
        /// null means not loaded yet.
        /// </summary>
        protected otDictionary mSyncableTables;
        /// <summary>
        /// Told through ManagedDataNeedsSync when adjustDirtyCount raises an item's dirty count.
        /// </summary>
        protected IManagedDataDirtyListenerDelegate mDirtyDelegate;
        /// <summary>
        /// The open database file; its path is the key into the static deletion marker cache, so
        /// the deletion marker functions skip the cache while it is null.
        /// </summary>
        protected IStorageFile mDatabaseFile;
        /// <summary>
        /// -1 while nothing is open; otherwise the mode last passed to OpenDB.
        /// </summary>
        protected int mDatabaseOpenMode;

        /// <summary>
        /// Written to the metadata table under METADATA_SYNC_LOG_VERSION_KEY by
        /// updateSyncLogVersion; when no stored version is found, cleanUpOldLogTables drops the
        /// sync log tables before they are created again.
        /// </summary>
        internal const int METADATA_SYNC_LOG_CURRENT_VERSION = 2;

        //deletion marker caches
        internal static otDictionary mDeletionMarkerSets = new otDictionary();
        internal static otThreadMutex mDeletionMarkerLock = new otThreadMutex(); //for thread safe access to mDeletionMarkerSets
        /// <summary>
        /// Static shortcut flag for all files together; while false, GetItemsDeletionMarker returns
        /// the not-deleted marker without a lookup. It is set by prepDeletionMarkedRowsCache and
        /// SetItemsDeletionMarker and recomputed by ResetDeleteCache.
        /// </summary>
        internal static bool mHasDeletedItems = false;

        /// <summary>
        /// Metadata row key under which the sync log version is stored and read back.
        /// </summary>
        internal static string METADATA_SYNC_LOG_VERSION_KEY = "sync_log_version";

        //constructor
        public otSyncDatabase()
        {
            mSQLDb = null;
            mDirtyDelegate = null;

            mKnownTables = new otDictionary();
            mKnownTablesLock = new otThreadMutex();

            mSyncableTablesLock = new otThreadMutex();

            // Left null so the first TableIsSyncable call after a database is set loads it.
            mSyncableTables = null;

            mDatabaseFile = null;
            mDatabaseOpenMode = -1;
        }

        //destructor

        ~otSyncDatabase()
        {
            // Runs from the finalizer, so the wrapped database is closed even if the owner never
            // calls CloseDB.
            CloseDB();
        }

        //public interface
        //databse control funcs

        public virtual bool OpenDB(IStorageFile databaseFile, int openMode)
        {
            //for now we're only going to allow one-way operation here
            //we cannot swith from file storage to in-memory storage

            if (mKnownTables == null)
            {
                mKnownTables = new otDictionary();
            }

            // A null file fails before any state is changed.
            if (databaseFile == null)
            {
                return false;
            }

            if (mDatabaseFile != databaseFile)
            {
                mDatabaseFile = null;
                mDatabaseFile = databaseFile;
            }

            // Stored even if the open below fails, while mDatabaseFile already points at the new
            // file.
            mDatabaseOpenMode = openMode;

            // load the SQLite database file
            if (mSQLDb == null)
            {
                // The first open creates the wrapper with UTF-16LE text encoding; later opens
                // close and reuse the same wrapper.
                mSQLDb = otSQLDatabase.Create(otEnum.TextEncodingType.Encoding_UTF_16LE);
            }
            else
            {
                mSQLDb.Close();
            }

            // Open reports success with 0, and only then are the sync tables created.
            var ret = (mSQLDb.Open(mDatabaseFile, mDatabaseOpenMode) == 0);

            if (ret)
            {
                // OpenDB succeeds only if both the open and the creation of every sync table
                // succeed.
                ret = setupSyncTables();
            }

            return ret;
        }

        public virtual void CloseDB()
        {
            // Entries for this file in the static deletion marker cache are kept; only the
            // per-instance state is cleared.
            if (mSQLDb != null)
            {
                mSQLDb.Close();
            }

            mDatabaseFile = null;
            mDatabaseOpenMode = -1;
            mKnownTables = null;
            // Nulled so the next TableIsSyncable after reopening reloads the set from the new
            // database.
            mSyncableTables = null;

            mSQLDb = null;
        }

        public virtual otSQLDatabase GetDatabase()
        {
            return mSQLDb;
        }

        public virtual void SetDatabase(otSQLDatabase sqlDb)
        {
            // Takes an already open database without running setupSyncTables, so the sync tables
            // must already exist in it.
            if (sqlDb == null)
            {
                throw new otArgumentNullException("sqlDb");
            }

            mSQLDb = null;
            mSQLDb = sqlDb;

            mDatabaseFile = null;
            // The file is found again from the database's path through otApplicationData, and ends
            // up null if that item is not an IStorageFile, which turns off the deletion marker
            // cache. The known and syncable table caches are not reset.
            mDatabaseFile = otApplicationData.Instance().GetItemFromPath(sqlDb.GetFilePath().ToPlatformString()) as IStorageFile;
        }

        //dirty state functions

        public virtual bool IncrementDirtyCount(long iuid, otString referringTable)
        {
            // Adds one to the item's counter in the dirty-items table, creating the row if
            // missing; tables that are not syncable return true with no change.
            return adjustDirtyCount(iuid, referringTable, 1);
        }

        public virtual bool ClearDirtyCount(long iuid, otString referringTable)
        {
            var ret = false;

            if (TableIsSyncable(referringTable))
            {
                // This read is -1 when the table is syncable but the item has no dirty row, and
                // then nothing is adjusted.
                var dirtyCount = itemsDirtyCount(iuid, referringTable);
                if (dirtyCount > 0)
                {
                    // Subtracting the whole count brings it to exactly 0; for example a count of 3
                    // gets an adjustment of -3.
                    adjustDirtyCount(iuid, referringTable, -dirtyCount);
                }

                // The result comes from reading the count again rather than from the update's own
                // result, so a missing row also counts as cleared.
                ret = !ItemIsDirty(iuid, referringTable);
            }
            else
            {
                // Items in tables that are not syncable are never tracked, so they always count as
                // cleared.
                ret = true;
            }

            return ret;
        }

        public virtual bool ItemIsDirty(long iuid, otString referringTable)
        {
            // Both a missing dirty row (-1) and a stored 0 read as not dirty.
            return itemsDirtyCount(iuid, referringTable) > 0;
        }

        //known tables management funcs

        public virtual bool TableExists(string tableName)
        {
            var tempOTString = otString.CreateString(tableName);
            var ret = TableExists(tempOTString);
            // Overload for platform strings; it converts the name and defers to the otString
            // version.
            tempOTString = null;

            return ret;
        }

        public virtual bool TableExists(otString tableName)
        {
            var ret = false;

            // A fresh copy of the name is used as the cache key and as the bound query argument.
            var incomingTableName = otString.CreateString(tableName);
            lock (mKnownTablesLock)
            {
                // Only positive answers are cached, so a table created later is still found by a
                // later call; a dropped table keeps answering true until ResetKnownTables.
                if (mKnownTables.ContainsKey(incomingTableName))
                {
                    ret = true;
                }
                else
                {
                    // check to see if the table exists in the database
                    var tableExistQuery =
                        otString.CreateString("SELECT name FROM sqlite_master WHERE type='table' AND name=?");

                    var args = new otSQLArgs();
                    args.AddString(incomingTableName);

                    // The lookup runs inside a transaction while the known-tables lock is held, so
                    // concurrent callers wait for each other.
                    mSQLDb.BeginTransaction();
                    var sqlCur = mSQLDb.CreateCursorFromQueryWithBindArgs(tableExistQuery, args);
                    if ((sqlCur != null) && sqlCur.Next())
                    {
                        ret = true;
                        mKnownTables.SetValueForKey(incomingTableName, incomingTableName);
                    }
                    mSQLDb.EndTransaction();

                    sqlCur = null;
                    args = null;
                    tableExistQuery = null;
                }
            }

            incomingTableName = null;

            return ret;
        }

        public virtual void ResetKnownTables()
        {
            // Call after a table is dropped or renamed, since the cache otherwise never forgets a
            // name.
            lock (mKnownTablesLock)
            {
                mKnownTables = null;
                mKnownTables = new otDictionary();
            }
        }

        //syncable item functions

        public virtual long GetSyncUniqueId(long iuid, otString referringTable)
        {
            // INVALID_SUID is returned when the row is missing or its syncable_item_id column is
            // null.
            var ret = otSQLStatements.INVALID_SUID;

            // The table name is formatted into the SQL text because SQLite cannot bind
            // identifiers, while the row id is bound as a parameter.
            var query =
                otString.CreateStringWithFormat(
                    "SELECT %1$@ FROM %2$@ WHERE %3$@ IS NOT NULL AND %4$@ = ?", "syncable_item_id",
                    referringTable.ToPlatformString(), "syncable_item_id", "id");

            var args = new otSQLArgs();
            args.AddInt64(iuid);

            var sqlCur = mSQLDb.CreateCursorFromQueryWithBindArgs(query.ToPlatformString(), args);
            if ((sqlCur != null) && sqlCur.First() && sqlCur.ColumnAtIndexExists(0))
            {
                ret = sqlCur.GetInt64AtCol(0);
            }

            args = null;
            query = null;
            sqlCur = null;

            return ret;
        }

        public virtual long GetItemsIuidFromSuidAndReferringTable(long suid, otString referringTable)
        {
            // The not-found value here is INVALID_SUID, the same sentinel GetSyncUniqueId uses.
            var ret = otSQLStatements.INVALID_SUID;

            if (referringTable != null)
            {
                // Don't forget to initialize!
                var query = otMutableString.CreateMutableString(otSQLStatements.SQL_DEFAULT_QUERY_LENGTH);

                // Builds a join of the syncable-items table with the referring table, matching the
                // syncable-items id to the bound suid and to the referring row's syncable_item_id
                // column.
                query.Strcpy("SELECT * FROM ");
                query.Append("__0_syncable_items__", -1);
                query.Append(",", -1);
                query.Append((string) referringTable, -1);
                query.Append(" WHERE ", -1);
                query.Append("__0_syncable_items__", -1);
                query.Append(".", -1);
                query.Append("id", -1);
                query.Append(" = ? AND ", -1);
                query.Append("__0_syncable_items__", -1);
                query.Append(".", -1);
                query.Append("id", -1);
                query.Append("=", -1);
                query.Append((string) referringTable, -1);
                query.Append(".", -1);
                query.Append("syncable_item_id", -1);

                var args = new otSQLArgs();
                args.AddInt64(suid);

                // With SELECT * over the join, the iuid is read from the fixed column position
                // JOINED_ITEM_UNIQUE_ID_COL_ID, so that constant must match the column layout of
                // both tables.
                var sqlCur = mSQLDb.CreateCursorFromQueryWithBindArgs(query.ToOTString(), args);
                if ((sqlCur != null) && sqlCur.First() &&
                    sqlCur.ColumnAtIndexExists(otSQLStatements.JOINED_ITEM_UNIQUE_ID_COL_ID))
                {
                    ret = sqlCur.GetInt64AtCol(otSQLStatements.JOINED_ITEM_UNIQUE_ID_COL_ID);
                }

                args = null;
                query = null;
                sqlCur = null;
            }

            return ret;
        }

        /// <summary>
        /// Deletes the row by SQLite rowid, which the code treats as the iuid. The item's
        /// syncable-items row and its deletion marker are left alone.
        /// </summary>
        public virtual bool DropItemWithIuidFromReferringTable(long iuid, otString referringTable)
        {
            var query = otString.CreateStringWithFormat("DELETE FROM %1$@ WHERE rowid = ?", referringTable.ToPlatformString());

            var args = new otSQLArgs();
            args.AddInt64(iuid);

            var ret = mSQLDb.ExecuteWithBindArgs(query, args);

            query = null;
            args = null;

            // Only after a successful delete are the item's dirty rows removed and listeners told
            // of the change; a failure is only logged.
            if (ret)
            {
                dropItemWithIuidFromDirtyTable(iuid);
                mSQLDb.FireDatabaseChangedEvent(referringTable, iuid);
            }
            else
            {
                otLogger.Instance()
                    .LogWarning(
                        otString.StringWithFormat("Failed to delete row %1$lli from table %2$@", iuid,
                            referringTable.ToPlatformString()));
            }

            return ret;
        }

        //dirty delegate funcs

        public virtual IManagedDataDirtyListenerDelegate GetDirtyDelegate()
        {
            return mDirtyDelegate;
        }

        public virtual void SetDirtyDelegate(IManagedDataDirtyListenerDelegate listenerDelegate)
        {
            mDirtyDelegate = listenerDelegate;
        }

        //table version funcs

        public virtual int GetCurrentTableVersionNumber(otString tableName)
        {
            // Reads the version for one table from the table-versions table; 0 means no row was
            // found.
            var ret = 0;

            // get the current version from the database
            var query =
                otString.CreateStringWithFormat("SELECT %1$@ FROM %2$@ WHERE %3$@ == ?", "version",
                    "__6_table_versions__", "table_name");

            var args = new otSQLArgs();
            args.AddString(tableName);

            mSQLDb.BeginTransaction();

            var sqlCur = mSQLDb.CreateCursorFromQueryWithBindArgs(query.ToPlatformString(), args);
            if ((sqlCur != null) && sqlCur.First())
            {
                ret = (int) sqlCur.GetInt64AtCol(0);
            }

            mSQLDb.EndTransaction();

            query = null;
            args = null;
            sqlCur = null;
            return ret;
        }

        public virtual bool RecordCurrentTableVersionNumber(otString tableName, int versionNumber)
        {
            var ret = false;

            // A stored version of 0 reads the same as no row, so that case takes the insert
            // branch.
            if (GetCurrentTableVersionNumber(tableName) > 0)
            {
                // update the existing table version row in the database
                var cVals = new otSQLContentValues();
                cVals.AppendInt64Value("version", versionNumber);

                var whereClause = otMutableString.CreateMutableString(" WHERE ");
                whereClause.Append("table_name", -1);
                whereClause.Append(" = ?", -1);

                var args = new otSQLArgs();
                args.AddString(tableName);

                // Success needs at least one updated row.
                if (mSQLDb.Update("__6_table_versions__", cVals, whereClause.ToOTString(), args) > 0)
                {
                    ret = true;
                }

                cVals = null;
                whereClause = null;
                args = null;
            }
            else
            {
                // add a new table version row to the database
                var cVals = new otSQLContentValues();
                cVals.AppendInt64Value("version", versionNumber);
                cVals.AppendStringValue("table_name", tableName);

                // Success means Insert returned a real row id rather than INVALID_IUID.
                if (mSQLDb.Insert("__6_table_versions__", cVals) != otSQLStatements.INVALID_IUID)
                {
                    ret = true;
                }

                cVals = null;
            }

            return ret;
        }

        //deletion marker funcs

        public virtual long GetItemsDeletionMarker(long iuid, otString referringTable)
        {
            // Items not found in the cache are reported as not deleted.
            var ret = otSQLStatements.SYNC_NOT_DELETED_MARKER;

            // Loads this file's deletion markers from the database the first time they are needed.
            prepDeletionMarkedRowsCache();

            if (mHasDeletedItems && mDatabaseFile != null)
            {
                lock (mDeletionMarkerLock)
                {
                    // mDatabaseFile is checked above, as prepDeletionMarkedRowsCache
                    // returns early when it is null.
                    var hashTable = mDeletionMarkerSets.GetValueForKey(otString.StringWithWChars(mDatabaseFile.GetPath())) as otDictionary;
                    if (hashTable != null)
                    {
                        // The item's suid is queried while the deletion marker lock is held, and
                        // then combined with the table name into the same hash key the cache was
                        // built with.
                        var itemSUID = GetSyncUniqueId(iuid, referringTable);
                        var itemDeletedHash = getDeletedHashForItemWithSuidInTable(itemSUID, referringTable);
                        var itemDeletedHashObject =
                            hashTable.GetValueForKey(itemDeletedHash) as otInt64;
                        if (itemDeletedHashObject != null)
                        {
                            ret = itemDeletedHashObject.GetValue();
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Writes the marker into the syncable-items row with id = suid. It returns true only when
        /// it also raised the dirty count, so it returns false whenever incrementDirtyCounter is
        /// false, even after a successful write.
        /// </summary>
        public virtual bool SetItemsDeletionMarker(long suid, long deletionMarker, bool incrementDirtyCounter)
        {
            var ret = false;

            // update the deleted field in the sync log
            var cVals = new otSQLContentValues();
            cVals.AppendInt64Value("deleted", deletionMarker);

            var whereClause = otMutableString.CreateMutableString();
            whereClause.Append(" WHERE ", -1);
            whereClause.Append("id", -1);
            whereClause.Append("= ?", -1);

            var args = new otSQLArgs();
            args.AddInt64(suid);

            // The marker update, the suid-to-iuid lookup and the dirty count change run inside one
            // transaction.
            mSQLDb.BeginTransaction();

            var rowsAffected = mSQLDb.Update("__0_syncable_items__", cVals, whereClause.ToOTString(), args);

            otMutableString tableName = otMutableString.CreateMutableString();
            var iuid = new otInt64();
            // The dirty count is touched only when exactly one syncable row changed and the suid
            // resolves to a referring table and iuid.
            if ((rowsAffected == 1) && GetReferringTableAndIuidForSuid(suid, tableName, iuid))
            {
                if (incrementDirtyCounter)
                {
                    ret = IncrementDirtyCount(iuid.GetValue(), tableName.ToOTString());
                }
            }

            iuid = null;
            mSQLDb.EndTransaction();

            whereClause = null;
            args = null;
            cVals = null;

            // update the deleted marker cache
            lock (mDeletionMarkerLock)
            {
                // The cache is patched only when this file's dictionary is already loaded;
                // otherwise the next prepDeletionMarkedRowsCache reads the new value from the
                // database.
                if (mDatabaseFile != null)
                {
                    var hashTable = mDeletionMarkerSets.GetValueForKey(otString.StringWithWChars(mDatabaseFile.GetPath())) as otDictionary;
                    if (hashTable != null && tableName != null)
                    {
                        var keyHash = getDeletedHashForItemWithSuidInTable(suid, tableName.ToOTString());
                        var deleteMark = new otInt64(deletionMarker);
                        hashTable.SetValueForKey(keyHash, deleteMark);

                        deleteMark = null;

                        // This only sets the flag; a marker set back to not-deleted leaves it set
                        // until ResetDeleteCache recomputes it.
                        if (deletionMarker != otSQLStatements.SYNC_NOT_DELETED_MARKER)
                        {
                            mHasDeletedItems = true;
                        }
                    }
                }
            }

            tableName = null;

            return ret;
        }

        /// <summary>
        /// Drops this file's cached markers, recomputes the shared mHasDeletedItems from the other
        /// files' caches, and then reloads this file's markers from the database.
        /// </summary>
        public virtual void ResetDeleteCache()
        {
            // update the deleted marker cache
            // not that every deletion marker has to be checked to see if it
            // goes to 0 or not
            lock (mDeletionMarkerLock)
            {
                mDeletionMarkerSets.RemoveValueForKey(otString.StringWithWChars(mDatabaseFile.GetPath()));

                var hasDeleted = false;
                var keyArray =
                    mDeletionMarkerSets.GetValues();

                if (keyArray != null)
                {
                    // Both loops stop at the first marker that is not the not-deleted marker,
                    // since one is enough to keep the flag true.
                    for (var i = 0; !hasDeleted && (i < keyArray.Length()); i++)
                    {
                        var hashTable = keyArray.GetAt(i) as otDictionary;

                        if (hashTable != null)
                        {
                            var valArray = hashTable.GetValues();

                            if (valArray != null)
                            {
                                for (var j = 0; !hasDeleted && (j < valArray.Length()); j++)
                                {
                                    var deleteMark = valArray.GetAt(j) as otInt64;
                                    if (deleteMark != null)
                                    {
                                        if (deleteMark.GetValue() != otSQLStatements.SYNC_NOT_DELETED_MARKER)
                                        {
                                            hasDeleted = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // This recomputed flag can be set back to true by the reload below if this file
                // still has deleted rows.
                mHasDeletedItems = hasDeleted;
            }

            prepDeletionMarkedRowsCache();
        }

        //local record funcs

        public virtual bool ItemExistsLocally(long iuid, otString referringTable)
        {
            bool ret = false;

            // With no database set, the item is reported as missing.
            if(mSQLDb != null)
            {
                // The query only checks that some row has this rowid; which columns it returns
                // does not matter.
                var query = otString.CreateStringWithFormat("SELECT * FROM %1$@ WHERE rowid = ?", referringTable.ToPlatformString());

                var args = new otSQLArgs();
                args.AddInt64(iuid);

                var sqlCur = mSQLDb.CreateCursorFromQueryWithBindArgs(query.ToPlatformString(), args);
                if ((sqlCur != null) && sqlCur.First())
                {
                    ret = true;
                }

                args = null;
                query = null;
                sqlCur = null;
            }

            return ret;
        }

        public virtual bool ItemHasSyncableEntryLocally(long suid, long iuid, otString referringTable)
        {
            var ret = false;

            // Tables that are not syncable never have a syncable entry, so the answer is false.
            if (TableIsSyncable(referringTable))
            {
                // A valid suid is checked directly in the syncable-items table; otherwise the suid
                // is looked up through the referring row's syncable_item_id column.
                if (suid != otSQLStatements.INVALID_SUID)
                {
                    ret = syncableEntryForSuidExists(suid);
                }
                else
                {
                    ret = GetSyncUniqueId(iuid, referringTable) != otSQLStatements.INVALID_SUID;
                }
            }

            return ret;
        }

        //private functions

        private bool adjustDirtyCount(long iuid, otString referringTable, long adjustment)
        {
            bool ret = false;

            if (TableIsSyncable(referringTable))
            {
                long dirtyCount = 0;
                var existedBefore = false;

                var args = new otSQLArgs();
                args.AddInt64(iuid);
                args.AddString(referringTable);

                // query is:
                // SELECT * FROM   __1_dirty_items__ WHERE  iuid_fk = ? AND referring_table = ?
                // first question mark is iuid, second is referring_table
                var sqlCur = mSQLDb.CreateCursorFromQueryWithBindArgs(otSQLStatements.SELECT_ITEM_FROM_DIRTY_TABLE_WHERE_IUID_AND_REFERRING_TABLE_STATEMENT(),
                        args);
                // Column index 2 of the dirty row is read as the counter, and a row found here
                // decides between update and insert below.
                if (sqlCur != null && sqlCur.First() && sqlCur.ColumnAtIndexExists(2))
                {
                    existedBefore = true;
                    dirtyCount = sqlCur.GetInt64AtCol(2);
                }
                sqlCur = null;

                dirtyCount = dirtyCount + adjustment;
                // The counter is clamped at 0. For example a count of 1 with an adjustment of -3
                // gives -2, which is stored as 0; a missing row with an adjustment of -1 inserts a
                // row holding 0.
                if (dirtyCount < 0)
                {
                    dirtyCount = 0;
                }

                if (existedBefore)
                {
                    // update the existing row
                    var cVals = new otSQLContentValues();
                    cVals.AppendInt64Value("dirty", dirtyCount);

                    var whereClauseArgs = new otSQLArgs();
                    whereClauseArgs.AddInt64(iuid);
                    whereClauseArgs.AddString(referringTable);

                    var whereClause = otMutableString.CreateMutableString();
                    whereClause.Append(" WHERE ", -1);
                    whereClause.Append("iuid_fk", -1);
                    whereClause.Append(" = ? AND ", -1);
                    whereClause.Append("referring_table", -1);
                    whereClause.Append(" = ?", -1);

                    // The update must hit exactly one row to count as success.
                    if (mSQLDb.Update("__1_dirty_items__", cVals, whereClause.ToOTString(), whereClauseArgs) == 1)
                    {
                        ret = true;
                    }

                    whereClause = null;
                    cVals = null;
                    whereClauseArgs = null;
                }
                else
                {
                    // create a new row
                    var cVals = new otSQLContentValues();
                    cVals.AppendInt64Value("iuid_fk", iuid);
                    cVals.AppendInt64Value("dirty", dirtyCount);
                    cVals.AppendStringValue("referring_table", referringTable);

                    // Insert reports failure with -1.
                    if (mSQLDb.Insert("__1_dirty_items__", cVals) != -1)
                    {
                        ret = true;
                    }

                    cVals = null;
                }

                // if dirty delegate exists notify it of the state change
                if ((mDirtyDelegate != null) & ret && (adjustment > 0))
                {
                    mDirtyDelegate.ManagedDataNeedsSync(false);
                }

                args = null;
            }
            else
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// True when the cached sequence number statement returns a row with a second column;
        /// setupSyncTables inserts an empty syncable item when this is false.
        /// </summary>
        private bool cachedSequenceNumberRowExistsInSyncTable()
        {
            bool ret = false;

            var sqlCur = mSQLDb.CreateCursorFromQuery(otSQLStatements.SELECT_CACHED_SEQUENCE_NUMBER_STATEMENT());
            if ((sqlCur != null) && sqlCur.First() && sqlCur.ColumnAtIndexExists(1))
            {
                ret = true;
            }

            sqlCur = null;

            return ret;
        }

        private long itemsDirtyCount(long iuid, otString referringTable)
        {
            // -1 marks a syncable table with no dirty row for the item; tables that are not
            // syncable give 0.
            var ret = -1L;

            if (TableIsSyncable(referringTable))
            {
                var args = new otSQLArgs();
                args.AddInt64(iuid);
                args.AddString(referringTable);

                // query is:
                // SELECT * FROM   __1_dirty_items__ WHERE  iuid_fk = ? AND referring_table = ?
                // first question mark is iuid, second is referring_table
                var sqlCur =
                    mSQLDb.CreateCursorFromQueryWithBindArgs(
                        otSQLStatements.SELECT_ITEM_FROM_DIRTY_TABLE_WHERE_IUID_AND_REFERRING_TABLE_STATEMENT(),
                        args);
                if ((sqlCur != null) && sqlCur.First() && sqlCur.ColumnAtIndexExists(2))
                {
                    ret = sqlCur.GetInt64AtCol(2);
                }

                args = null;
                sqlCur = null;
            }
            else
            {
                ret = 0;
            }

            return ret;
        }

        /// <summary>
        /// Builds the deletion marker dictionary for this file the first time it is needed. The
        /// lookup runs under the lock, the query runs outside it, and the result is stored only if
        /// no other thread stored one first.
        /// </summary>
        private void prepDeletionMarkedRowsCache()
        {
            if (mDatabaseFile == null)
            {
                return;
            }

            otDictionary hashTable = null;
            lock (mDeletionMarkerLock)
            {
                hashTable = mDeletionMarkerSets.GetValueForKey(otString.StringWithWChars(mDatabaseFile.GetPath())) as otDictionary;
            }
            // Each row of the syncable-items table whose deleted column differs from the
            // not-deleted marker becomes one entry, keyed the same way as in
            // getDeletedHashForItemWithSuidInTable.
            if (hashTable == null)
            {
                hashTable = new otDictionary();

                // query is:
                // SELECT id, referring_table, deleted FROM __0_syncable_items__ WHERE deleted <> not-deleted marker
                var hashQuery = otMutableString.CreateMutableString(otSQLStatements.SQL_DEFAULT_QUERY_LENGTH);

                // Don't forget to initialize!
                hashQuery.Strcpy("SELECT ");
                hashQuery.Append("id", -1);
                hashQuery.Append(",", -1);
                hashQuery.Append("referring_table", -1);
                hashQuery.Append(",", -1);
                hashQuery.Append("deleted", -1);
                hashQuery.Append(" FROM ", -1);
                hashQuery.Append("__0_syncable_items__", -1);
                hashQuery.Append(" WHERE ", -1);
                hashQuery.Append("deleted", -1);
                hashQuery.Append(" <> ", -1);

                // transfer the int32 constant over to the mutable string in the most
                // type safe fashion possible
                hashQuery.AppendInt32((int) otSQLStatements.SYNC_NOT_DELETED_MARKER);

                mSQLDb.BeginTransaction();

                var rowArray = mSQLDb.CreateRowsArrayFromQueryNonVirtualized(hashQuery.ToPlatformString(), null);
                if (rowArray != null)
                {
                    for (var i = 0; i < rowArray.Length(); i++)
                    {
                        var row = rowArray.GetAt(i);
                        // Columns come in the order selected: id as the suid, then
                        // referring_table, then deleted.
                        var suid = row.GetValueAsIntegerForColumnAtIndex(0);
                        var tableName = row.GetValueAsStringForColumnAtIndex(1);
                        var keyHash = getDeletedHashForItemWithSuidInTable(suid, tableName);
                        var deleteMark = new otInt64(row.GetValueAsIntegerForColumnAtIndex(2));
                        hashTable.SetValueForKey(keyHash, deleteMark);
                        deleteMark = null;
                    }
                    rowArray = null;
                }

                mSQLDb.EndTransaction();
                hashQuery = null;

                // The shared flag is only ever set here, never cleared, because other files may
                // still have deletions.
                if (hashTable.GetNumberOfKeys() > 0)
                {
                    mHasDeletedItems = true;
                }

                lock (mDeletionMarkerLock)
                {
                    // Checked again under the lock, so if another thread stored a dictionary for
                    // this file while the query ran, that one is kept and this one is discarded.
                    if (mDeletionMarkerSets.GetValueForKey(otString.StringWithWChars(mDatabaseFile.GetPath())) == null)
                    {
                        mDeletionMarkerSets.SetValueForKey(otString.StringWithWChars(mDatabaseFile.GetPath()), hashTable);
                    }
                }

                hashTable = null;
            }
        }

        /// <summary>
        /// The table name's hash seeds the hash of the suid, so the same suid in two tables gives
        /// different keys.
        /// </summary>
        private long getDeletedHashForItemWithSuidInTable(long suid, otString referringTable)
        {
            var suidObj = new otInt64(suid);

            return suidObj.GetHash(referringTable.GetHash());
        }

        private bool syncableEntryForSuidExists(long suid)
        {
            bool ret = false;

            // An invalid suid gives false without a query.
            if (suid != otSQLStatements.INVALID_SUID)
            {
                // query is:
                // SELECT * FROM __0_syncable_items__ WHERE id = ?
                // first question mark is SUID
                long suidFromDb = otSQLStatements.INVALID_SUID;

                // Don't forget to initialize!
                var query = otMutableString.CreateMutableString(otSQLStatements.SQL_DEFAULT_QUERY_LENGTH);

                query.Strcpy("SELECT * FROM ");
                query.Append("__0_syncable_items__", -1);
                query.Append(" WHERE ", -1);
                query.Append("id", -1);
                query.Append("= ?", -1);

                var args = new otSQLArgs();
                args.AddInt64(suid);

                var sqlCur = mSQLDb.CreateCursorFromQueryWithBindArgs(query.ToOTString(), args);
                if ((sqlCur != null) && sqlCur.First() && sqlCur.ColumnAtIndexExists(0))
                {
                    // Column 0 of the SELECT * row is taken as the row's id, and a match with the
                    // requested suid confirms the entry.
                    suidFromDb = sqlCur.GetInt64AtCol(0);
                }

                args = null;
                query = null;
                sqlCur = null;

                ret = (suid == suidFromDb);
            }

            return ret;
        }

        /// <summary>
        /// The syncable table set is loaded once per open and is not refreshed when tables are
        /// added; only CloseDB clears it.
        /// </summary>
        public virtual bool TableIsSyncable(otString tableName)
        {
            var ret = false;

            lock (mSyncableTablesLock)
            {
                if ((mSyncableTables == null) && (mSQLDb != null))
                {
                    mSyncableTables = new otDictionary();

                    // Each row's first column is one syncable table name, stored with the same
                    // string as key and value.
                    mSQLDb.BeginTransaction();

                    var sqlCur = mSQLDb.CreateCursorFromQuery(otSQLStatements.SELECT_SYNCABLE_TABLE_NAMES_STATEMENT());
                    if (sqlCur != null)
                    {
                        while (sqlCur.Next())
                        {
                            var allocdString = otString.CreateString(sqlCur.GetStringAtCol(0));
                            mSyncableTables.SetValueForKey(allocdString, allocdString);

                            allocdString = null;
                        }
                    }

                    mSQLDb.EndTransaction();

                    sqlCur = null;
                }

                ret = mSyncableTables.ContainsKey(tableName);
            }

            return ret;
        }

        /// <summary>
        /// Writes the current version as an upsert: it updates the metadata row with the version
        /// key and inserts one if the update did not touch exactly one row.
        /// </summary>
        private bool updateSyncLogVersion()
        {
            bool ret = false;

            if (mSQLDb != null)
            {
                mSQLDb.BeginTransaction();

                var cVals = new otSQLContentValues();
                cVals.AppendInt64Value("value", METADATA_SYNC_LOG_CURRENT_VERSION);

                var whereClause = otMutableString.CreateMutableString(" WHERE ");
                whereClause.Append("key", -1);
                whereClause.Append(" == ? ", -1);

                var args = new otSQLArgs();
                args.AddString(METADATA_SYNC_LOG_VERSION_KEY);

                if (mSQLDb.Update("__7_metadata__", cVals, whereClause.ToOTString(), args) == 1)
                {
                    ret = true;
                }
                else
                {
                    var cVals2 = new otSQLContentValues();
                    cVals2.AppendStringValue("key", METADATA_SYNC_LOG_VERSION_KEY);
                    cVals2.AppendInt64Value("value", METADATA_SYNC_LOG_CURRENT_VERSION);
                    if (mSQLDb.Insert("__7_metadata__", cVals2) != otSQLStatements.INVALID_IUID)
                    {
                        ret = true;
                    }

                    cVals2 = null;
                }

                mSQLDb.EndTransaction();

                cVals = null;

                whereClause = null;

                args = null;
            }

            return ret;
        }

        /// <summary>
        /// Always drops the old sync status table. When the metadata table has no sync log version
        /// row, the code reads 0 and also drops the sync log info and sync log tables, so
        /// createSyncStatusTables builds them from scratch.
        /// </summary>
        private void cleanUpOldLogTables()
        {
            var syncLogVersion = 0;

            if (mSQLDb != null)
            {
                mSQLDb.BeginTransaction();

                mSQLDb.Execute(otSQLStatements.DROP_OLD_SYNC_STATUS_TABLE_STATEMENT());

                var query = otString.CreateStringWithFormat("SELECT %1$@ FROM %2$@ WHERE %3$@ = ?", "value",
                    "__7_metadata__", "key");

                var args = new otSQLArgs();
                args.AddString(METADATA_SYNC_LOG_VERSION_KEY);

                var sqlCur = mSQLDb.CreateCursorFromQueryWithBindArgs(query.ToPlatformString(), args);
                // No row leaves syncLogVersion at 0, which is the value that triggers the drops
                // below.
                if ((sqlCur != null) && sqlCur.First())
                {
                    syncLogVersion = (int) sqlCur.GetInt64AtCol(0);
                }

                sqlCur = null;
                query = null;
                args = null;

                // Any stored version other than 0, whether old or current, keeps the existing log
                // tables.
                if (syncLogVersion == 0)
                {
                    var dropTableString =
                        otMutableString.CreateMutableString("DROP TABLE IF EXISTS ");
                    dropTableString.Append("__3b_sync_log_info__", -1);

                    mSQLDb.ExecuteSchemaChange(dropTableString.ToOTString());

                    dropTableString = null;

                    dropTableString =
                        otMutableString.CreateMutableString("DROP TABLE IF EXISTS ");
                    dropTableString.Append("__3a_sync_log__", -1);

                    mSQLDb.ExecuteSchemaChange(dropTableString.ToOTString());

                    dropTableString = null;
                }

                mSQLDb.EndTransaction();
            }
        }

        /// <summary>
        /// Fills the caller's two output objects. The table name is copied only when it is not
        /// null, the iuid is set whenever the suid row is found, and when no row is found both
        /// outputs are left unchanged.
        /// </summary>
        public virtual bool GetReferringTableAndIuidForSuid(long suid, otMutableString outReferringTable, otInt64 outIuid)
        {
            if (outReferringTable == null)
            {
                throw new otArgumentNullException("outReferringTable");
            }

            if (outIuid == null)
            {
                throw new otArgumentNullException("outIuid");
            }

            bool ret = false;

            var args = new otSQLArgs();
            args.AddInt64(suid);

            var sqlCur = mSQLDb.CreateCursorFromQueryWithBindArgs(otSQLStatements.SELECT_REFERRING_TABLE_FROM_SYNCABLE_TABLE_WHERE_SUID_STATEMENT(),
                    args);
            // The statement returns the referring table name in column 0 of the syncable-items row
            // for this suid.
            if (sqlCur != null && sqlCur.First())
            {
                var tableName = sqlCur.GetStringAtCol(0);
                if (tableName != null)
                {
                    outReferringTable.Strcpy((string) tableName);
                }

                outIuid.SetValue(getIuidForItemWithSuidInTable(suid, tableName));

                // Success needs a real iuid from the referring table, not just the syncable-items
                // row.
                ret = (outIuid.GetValue() != otSQLStatements.INVALID_IUID);
            }

            args = null;
            sqlCur = null;

            return ret;
        }

        private long getIuidForItemWithSuidInTable(long suid, otString tableName)
        {
            var ret = otSQLStatements.INVALID_IUID;

            // The statement text is a format template that gets the table name substituted in,
            // while the suid is bound.
            var query = otString.CreateStringWithFormat(otSQLStatements.SELECT_IUID_FROM_REFERRING_TABLE_WHERE_SUID_STATEMENT().ToPlatformString(),
                        tableName.ToPlatformString());

            var args = new otSQLArgs();
            args.AddInt64(suid);

            var sqlCur = mSQLDb.CreateCursorFromQueryWithBindArgs(query, args);
            if ((sqlCur != null) && sqlCur.First())
            {
                ret = sqlCur.GetInt64AtCol(0);
            }

            query = null;
            sqlCur = null;
            args = null;

            return ret;
        }

        private void dropItemWithIuidFromDirtyTable(long iuid)
        {
            var args = new otSQLArgs();
            args.AddInt64(iuid);
            // The result is ignored, so a failure here leaves stale dirty rows without affecting
            // the caller.
            mSQLDb.ExecuteWithBindArgs(otSQLStatements.DELETE_FROM_DIRTY_TABLE_WHERE_IUID_STATEMENT(), args);

            args = null;
        }

        private bool setupSyncTables()
        {
            //this should only be called from OpenDB
            mSQLDb.BeginTransaction();

            // Every table is created inside one transaction, and the && chain stops at the first
            // failure, which leaves the later tables uncreated. The metadata table must come
            // before createSyncStatusTables, because cleanUpOldLogTables and updateSyncLogVersion
            // read and write it.
            var ret = createSyncableItemsTable() && createDirtyTable() && createMetaDataTable() && createSyncStatusTables() &&
                      createMappingTablesTable() && createTableVersionsTable();

            // Makes sure the syncable-items table holds the row the cached sequence number
            // statement reads, adding an empty one when it is missing.
            if (ret && !cachedSequenceNumberRowExistsInSyncTable())
            {
                if (!mSQLDb.Execute(otSQLStatements.INSERT_EMPTY_ITEM_INTO_SYNCABLE_TABLE_STATEMENT()))
                {
                    ret = false;
                }
            }

            mSQLDb.EndTransaction();

            return ret;
        }

        private bool createDirtyTable()
        {
            // Creates the dirty-items table and its index on referring table and item id; both
            // must succeed.
            return (mSQLDb.ExecuteSchemaChange(otSQLStatements.CREATE_DIRTY_ITEMS_TABLE_STATEMENT()) &&
                    mSQLDb.ExecuteSchemaChange(otSQLStatements.CREATE_DIRTY_ITEMS_TABLE_INDEX_FOR_REFERRING_TABLE_AND_ITEM_UNIQUE_ID_STATEMENT()));
        }

        private bool createMappingTablesTable()
        {
            return (mSQLDb.ExecuteSchemaChange(otSQLStatements.CREATE_MAPPING_TABLES_TABLE_STATEMENT()));
        }

        private bool createMetaDataTable()
        {
            return (mSQLDb.ExecuteSchemaChange(otSQLStatements.CREATE_METADATA_TABLE_STATEMENT()));
        }

        private bool createSyncableItemsTable()
        {
            // Creates the syncable-items table and then its sequence number, referring table and
            // deleted-items indexes, stopping at the first failure.
            return (mSQLDb.ExecuteSchemaChange(otSQLStatements.CREATE_SYNCABLE_TABLE_STATEMENT()) &&
                    mSQLDb.ExecuteSchemaChange(otSQLStatements.CREATE_SYNCABLE_TABLE_INDEX_FOR_SEQUENCE_NUMBER_STATEMENT()) &&
                    mSQLDb.ExecuteSchemaChange(otSQLStatements.CREATE_SYNCABLE_TABLE_INDEX_FOR_REFERRING_TABLE_STATEMENT()) &&
                    mSQLDb.ExecuteSchemaChange(otSQLStatements.CREATE_SYNCABLE_TABLE_INDEX_FOR_DELETED_ITEMS_STATEMENT()));
        }

        private bool createSyncStatusTables()
        {
            var ret = false;

            // Drops outdated log tables first, so the create statements below rebuild the fresh
            // tables when the stored log version is missing.
            cleanUpOldLogTables();

            // call cleanUpOldLogTables before calling this function
            if (mSQLDb.ExecuteSchemaChange(otSQLStatements.CREATE_SYNC_LOG_TABLE_STATEMENT())
                && mSQLDb.ExecuteSchemaChange(otSQLStatements.CREATE_SYNC_LOG_INFO_TABLE_STATEMENT()))
            {
                // The version is recorded only after both log tables exist, so a failed create
                // leaves the stored version unchanged.
                ret = updateSyncLogVersion();
            }

            return ret;
        }

        private bool createTableVersionsTable()
        {
            return (mSQLDb.ExecuteSchemaChange(otSQLStatements.CREATE_TABLE_VERSIONS_TABLE_STATEMENT()));
        }
    }
}
