using System;
using core.otData.syncservice;
using core.otData.sql;
using core.talleVia.application;
using core.talleVia.device;
using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using core.deprecated.dortaRia.common;

namespace core.otData.managedData
{
    /// <summary>
    /// The context registers itself with the persistent-store coordinator singleton in its
    /// constructor and unregisters in its finalizer, so its presence in the coordinator ends only
    /// when the garbage collector finalizes it, not at any explicit close.
    /// </summary>
    internal class otManagedDataContext : otObject, IPersistentStoreListener, IDirectSyncListener
    {
        /// <summary>
        /// Taken only by the otString overload of PutInt64ForManagedDataAtColumnNamed; no other
        /// method in the class locks it.
        /// </summary>
        private readonly otThreadMutex mAccessorLock;
        /// <summary>
        /// Source of table models, relationships and the dependency graph. Many public methods
        /// treat a null model as "not ready" and return their default result instead of touching
        /// the database.
        /// </summary>
        private otDataModel mModel;
        /// <summary>
        /// Created only after OpenDB succeeds in InitWithPersistentStoreNamed, so it is null before
        /// initialization and after a failed initialization. Several methods check it for null;
        /// others call it directly and need a successful init first.
        /// </summary>
        private otSyncDataAccessor mAccessor;
        /// <summary>
        /// Kept so that PersistentStoreWasRelocated can reopen the same store by name in a new
        /// folder; cleared when opening fails.
        /// </summary>
        private otString mPersistentStoreName;
        /// <summary>
        /// Owns the open database; the accessor is given that database handle, and the finalizer
        /// closes it.
        /// </summary>
        private otGenericSyncClient mSyncClient;
        /// <summary>
        /// Selects which cache getRowForItem and removeObjectFromRowCache use. Only
        /// CACHE_TYPE_PRIVATE selects the private cache; every other value, including the default
        /// CACHE_TYPE_SHARED, selects the static shared cache.
        /// </summary>
        private int mRowCacheType;
        /// <summary>
        /// Capacity used when SetCacheType switches to the private cache; starts at
        /// DEFAULT_ROW_CACHE_SIZE and changes only through SetPrivateCacheSize while the private
        /// cache is active.
        /// </summary>
        private int mPrivateRowCacheSize;
        /// <summary>
        /// Guards the private cache and the cache-type switch. It is used as a C# lock target, so
        /// the monitor of this otThreadMutex object is what gets held.
        /// </summary>
        private otThreadMutex mRowCacheLock;
        /// <summary>
        /// Null unless the cache type is private; maps otManagedData keys to otSQLRow values.
        /// </summary>
        private otDictionaryCache mRowCacheByManagedDataObject;
        /// <summary>
        /// Static lock shared by all contexts, so shared-cache lookups and evictions from different
        /// contexts serialize on it.
        /// </summary>
        internal static otThreadMutex mSharedRowCacheLock = new otThreadMutex();
        /// <summary>
        /// Static row cache shared by all contexts that use CACHE_TYPE_SHARED, created with room
        /// for 2048 entries and resizable through SetSharedCacheSize.
        /// </summary>
        internal static otDictionaryCache mSharedRowCacheByManagedDataObject = new otDictionaryCache(2048);
        /// <summary>
        /// Passed to SetBackupFlagForItemAtPath for the store folder each time the database path is
        /// derived from a folder.
        /// </summary>
        private bool mAllowBackup;
        /// <summary>
        /// Cache-type values compared against mRowCacheType; SetCacheType accepts any int, but
        /// lookups only distinguish CACHE_TYPE_PRIVATE from everything else.
        /// </summary>
        internal static int CACHE_TYPE_SHARED = 1;
        internal static int CACHE_TYPE_PRIVATE = 2;
        /// <summary>
        /// Notification names posted through otNotificationCenter: the "in table" creation name
        /// carries the table name, the creation name carries a new otManagedData for the row, the
        /// removal name carries the removed object, and the change name is posted by
        /// UpdateManagedObject.
        /// </summary>
        internal const string CREATED_NEW_MANAGED_DATA_OBJECT_IN_TABLE_WCHAR = "CreateNewManagedDataObjectInTable";
        internal const string REMOVED_MANAGED_DATA_OBJECT_IN_TABLE_WCHAR = "RemovedManagedDataObjectFromTable";
        internal const string CREATED_MANAGED_DATA_OBJECT_WCHAR = "CreatedManagedDataObject";
        internal const string REMOVED_MANAGED_DATA_OBJECT_WCHAR = "RemovedManagedDataObject";
        internal const string CHANGED_MANAGED_DATA_OBJECT_WCHAR = "ChangedManagedDataObject";
        /// <summary>
        /// Initial private cache capacity, used when SetCacheType switches to the private cache
        /// before any SetPrivateCacheSize call.
        /// </summary>
        internal const int DEFAULT_ROW_CACHE_SIZE = 255;


        private void convHelper()
        {
        }

        /// <summary>
        /// Leaves the context without a database or model; InitWithPersistentStoreNamed, SetModel
        /// and InitPersistentStore must follow before data methods return anything but defaults.
        /// allowBackup is only stored here and applied when the store folder is opened.
        /// </summary>
        public otManagedDataContext(bool allowBackup)
        {
            mModel = null;
            mAccessor = null;
            mPersistentStoreName = null;
            mSyncClient = null;
            mRowCacheLock = new otThreadMutex();
            mRowCacheType = CACHE_TYPE_SHARED;
            mPrivateRowCacheSize = DEFAULT_ROW_CACHE_SIZE;
            mRowCacheByManagedDataObject = null;
            mAllowBackup = allowBackup;
            this.mAccessorLock = new otThreadMutex();
            // Registration happens last, so the coordinator sees a context whose fields are
            // already set.
            otManagedDataPersistentStoreCoordinator.Instance().RegisterManagedDataContext(this);
        }

        /// <summary>
        /// Runs on the finalizer thread whenever the garbage collector reclaims the context,
        /// closing the sync client's database and removing the context from the coordinator.
        /// </summary>
        ~otManagedDataContext()
        {
            if (mSyncClient != null)
            {
                mSyncClient.CloseDB();
            }
            otManagedDataPersistentStoreCoordinator.Instance().UnregisterManagedDataContext(this);
        }

        /// <summary>
        /// Null until InitWithPersistentStoreNamed has succeeded.
        /// </summary>
        public virtual otSyncDataAccessor GetAccessor()
        {
            return mAccessor;
        }

        /// <summary>
        /// Replaces the model only when a different reference is passed; the schema is not rebuilt
        /// here, so InitPersistentStore has to run again for a new model to take effect in the
        /// database.
        /// </summary>
        public virtual void SetModel(otDataModel model)
        {
            if (model != mModel)
            {
                mModel = null;
                mModel = model;
            }
        }

        /// <summary>
        /// Delegates to the accessor; returns false without doing anything when no database has
        /// been opened.
        /// </summary>
        public virtual bool MigrateEncodingIfNecessary()
        {
            bool result = false;

            if (mAccessor != null)
            {
                result = mAccessor.MigrateEncodingIfNecessary();
            }

            return result;
        }

        /// <summary>
        /// Passes a null database file so the file location is derived from the store name and
        /// folder.
        /// </summary>
        public virtual bool InitWithPersistentStoreNamed(otString storeName, IStorageFolder optionalFolder)
        {
            return InitWithPersistentStoreNamed(storeName, optionalFolder, null);
        }

        public virtual otString GetPersistentStoreName()
        {
            return mPersistentStoreName;
        }

        /// <summary>
        /// Rebuilds the database state from scratch: the previous name, sync client and accessor
        /// are dropped, and a new sync client opens the file. An explicit database file wins;
        /// otherwise the folder is the one given or the coordinator's current-customer datastore,
        /// and the file sits in a subfolder named after the store. For storeName "notes" the folder
        /// "notes" is opened or created and the file is "notes/notes.sqlite". Returns true only
        /// when OpenDB succeeds, in which case a fresh accessor is bound to the opened database.
        /// </summary>
        public virtual bool InitWithPersistentStoreNamed(otString storeName, IStorageFolder optionalFolder, IStorageFile toDatabaseFile)
        {
            bool result = false;
            // Clearing these first means a failed reopen leaves the context with no accessor
            // rather than one bound to the old database.
            mPersistentStoreName = null;
            mSyncClient = null;
            mAccessor = null;
            mSyncClient = new otGenericSyncClient();
            // The name is copied into a new otString, so later changes to the caller's object do
            // not affect the stored name.
            mPersistentStoreName = otString.CreateString(storeName);
            IStorageFile databaseFile = toDatabaseFile;
            if (databaseFile == null)
            {
                IStorageFolder theFolder = optionalFolder;
                if (theFolder == null)
                {
                    theFolder = otManagedDataPersistentStoreCoordinator.Instance().GetDatastoreForCurrentCustomer();
                }
                string platformStoreName = storeName.ToPlatformString();
                // OpenIfExists lets repeated initialization reuse the folder and file created by
                // an earlier run instead of failing.
                IStorageFolder storeFolder = theFolder.CreateFolder(platformStoreName, otEnum.CreationOptions.CreationOptionOpenIfExists);
                // The backup flag is applied to the store folder only on this derived-path branch;
                // a caller-supplied database file gets no backup flag here.
                otApplicationData.Instance().SetBackupFlagForItemAtPath(storeFolder, mAllowBackup);
                storeFolder = null;
                // Both positional arguments receive the same store name, yielding
                // "name/name.sqlite" relative to theFolder.
                otString databaseFileName = otString.StringWithFormat("%1$@/%2$@.sqlite", platformStoreName, platformStoreName);
                databaseFile = theFolder.CreateFile(databaseFileName.ToPlatformString(), otEnum.CreationOptions.CreationOptionOpenIfExists);
            }
            // On success the accessor is created and bound to the sync client's database; only
            // then do data methods stop returning defaults.
            if (mSyncClient.OpenDB(databaseFile, 0))
            {
                mAccessor = new otSyncDataAccessor();
                mAccessor.SetDatabase(mSyncClient.GetDatabase());
                result = true;
            }
            else
            {
                // A failed open also forgets the store name and sync client, so
                // GetPersistentStoreName and GetSyncClient return null afterwards.
                mPersistentStoreName = null;
                mSyncClient = null;
            }

            return result;
        }

        public virtual otGenericSyncClient GetSyncClient()
        {
            return mSyncClient;
        }

        /// <summary>
        /// Walks every named table model, each inside its own accessor transaction, and applies
        /// migration steps after the recorded table version. With a recorded version of 1 and a
        /// migration count of 2, tableVersion starts at 0: the first pass adds the version-2
        /// attributes and relationships and records 2, the second adds version-3 items and records
        /// 3, and the loop stops when tableVersion reaches 2. A table with recorded version 3
        /// already satisfies the bound and gets no steps. Returns true only when every step
        /// succeeded; a missing table counts as a failure.
        /// </summary>
        private bool migratePersistentStore()
        {
            bool failedToMigrate = false;
            otArray<otTableModel> tableModels = mModel.GetTableModels();
            if ((mAccessor != null) && (mModel != null))
            {
                int count = tableModels.Length();
                // The outer loop stops at the first failure, so tables after a failed one are not
                // migrated.
                for (int ctr = 0; (!failedToMigrate) && (ctr < count); ++ctr)
                {
                    otTableModel tableModel = tableModels.GetAt(ctr);
                    if ((tableModel != null) && (tableModel.GetTableName() != null))
                    {
                        // The transaction is ended the same way whether or not a step inside it
                        // failed.
                        mAccessor.BeginSQLTransaction();
                        if (mAccessor.TableExists(tableModel.GetTableName()))
                        {
                            int migrationCount = tableModel.GetMigrationCount();
                            // Subtracting 1 aligns the loop counter with the migration count, so
                            // the stored version after the loop equals migrationCount + 1.
                            int tableVersion = mAccessor.GetCurrentTableVersionNumber(tableModel.GetTableName()) - 1;
                            for (; (!failedToMigrate) && (tableVersion < migrationCount); ++tableVersion)
                            {
                                // Steps are looked up by the version being produced, which is two
                                // above the loop counter as the trace in the method comment shows.
                                otArray<otTableModelAttribute> migrationAttributes = tableModel.GetMigrationAttributesAtTableVersion(tableVersion + 2);
                                if ((migrationAttributes != null) && (migrationAttributes.Length() > 0))
                                {
                                    int migrationAttributeCount = migrationAttributes.Length();
                                    for (int migrationCtr = 0; migrationCtr < migrationAttributeCount; ++migrationCtr)
                                    {
                                        otTableModelAttribute theAttribute = migrationAttributes.GetAt(migrationCtr);
                                        // alterTableAddAttribute returns true when the column (and
                                        // its index, if indexed) was added, so a false result
                                        // marks the migration as failed.
                                        if ((!alterTableAddAttribute(tableModel, theAttribute)))
                                        {
                                            failedToMigrate = true;
                                            break;
                                        }
                                    }
                                }
                                otArray<otTableModelRelationship> migrationRelationships = tableModel.GetMigrationRelationshipsAtTableVersion(tableVersion + 2);
                                if ((migrationRelationships != null) && (migrationRelationships.Length() > 0))
                                {
                                    int migrationAttributeCount = migrationRelationships.Length();
                                    for (int migrationCtr = 0; migrationCtr < migrationAttributeCount; ++migrationCtr)
                                    {
                                        otTableModelRelationship theAttribute = migrationRelationships.GetAt(migrationCtr);
                                        // alterTableAddRelationship returns true when adding the
                                        // column failed, the opposite sense from
                                        // alterTableAddAttribute, so a true result marks the
                                        // migration as failed.
                                        if (alterTableAddRelationship(tableModel, theAttribute))
                                        {
                                            failedToMigrate = true;
                                            break;
                                        }
                                    }
                                }
                                // The new version is recorded after each step, one record per loop
                                // pass.
                                if (!mAccessor.RecordCurrentTableVersionNumber(tableModel.GetTableName(), tableVersion + 2))
                                {
                                    failedToMigrate = true;
                                }
                            }
                        }
                        else
                        {
                            // if CreatePersistentStore fails just return
                            failedToMigrate = true;
                        }

                        mAccessor.EndSQLTransaction();
                    }
                }
            }

            return !failedToMigrate;
        }

        /// <summary>
        /// Returns true when the relationship's column could not be added. Only one-to-one and
        /// many-to-one relationships add a column to this table; one-to-many and many-to-many
        /// return false without touching the schema, and so does any relationship of no listed
        /// kind.
        /// </summary>
        private bool alterTableAddRelationship(otTableModel table, otTableModelRelationship relationship)
        {
            bool failedAdd = false;

            if (relationship.IsOneToOne())
            {
                failedAdd = !alterTableAddMappingColumn(table, relationship);
            }
            else if (relationship.IsOneToMany())
            {
                // do nothing to table.  Inverse relationship will do needed table updates
            }
            else if (relationship.IsManyToOne())
            {
                failedAdd = !alterTableAddMappingColumn(table, relationship);
            }
            else if (relationship.IsManyToMany())
            {
                // do nothing to table.  mapping table and inverse relationship table will be created by initPersistentStore method later.
            }

            return failedAdd;
        }

        /// <summary>
        /// Adds an INTEGER foreign column named from the singular form of the destination table
        /// plus "_id" and indexes it. For table "orders" and a destination whose singular form is
        /// "customer", this runs "ALTER TABLE orders ADD COLUMN customer_id INTEGER" and then
        /// creates the index orders_on_customer_id_index. Returns true only when both the ALTER and
        /// the index statement succeed.
        /// </summary>
        private bool alterTableAddMappingColumn(otTableModel table, otTableModelRelationship relationship)
        {
            bool failedAdd = false;
            otTableModel destination = relationship.GetDestinationTable();
            otMutableString mappingColumnName = otMutableString.CreateMutableString();
            otString singleFormString = otString.StringWithSingularFormOfWord(destination.GetTableName());
            mappingColumnName.Append(singleFormString, -1);
            mappingColumnName.Append("_id", -1);
            otMutableString query = otMutableString.CreateMutableString(1024);
            query.Append("ALTER TABLE ", -1);
            query.Append(table.GetTableName(), -1);
            query.Append(" ADD COLUMN ", -1);
            query.Append(mappingColumnName, -1);
            query.Append(" INTEGER ", -1);
            // A DEFAULT clause is added unless the relationship's default equals "NULL"; the value
            // is appended unquoted, unlike attribute defaults, which get quotes.
            if ((!relationship.GetDefaultValue().Equals("NULL", true)))
            {
                query.Append(" DEFAULT ", -1);
                query.Append(relationship.GetDefaultValue(), -1);
            }
            // The index is attempted only after the column exists, since indexing a missing column
            // would fail.
            if (mAccessor.ExecuteSchemaChangeSQLStatement(query.ToOTString()))
            {
                otString indexStatement = indexStatementForAttributeNamedInTableNamed(mappingColumnName.ToOTString(), table.GetTableName());
                if (mAccessor.ExecuteSchemaChangeSQLStatement(indexStatement))
                {
                    failedAdd = true;
                }
            }

            query = null;
            mappingColumnName = null;
            return failedAdd;
        }

        /// <summary>
        /// Issues ALTER TABLE ADD COLUMN for one attribute and returns true when the column was
        /// added and, for an indexed attribute, its index was also created. A null attribute or a
        /// failed ALTER returns false.
        /// </summary>
        private bool alterTableAddAttribute(otTableModel table, otTableModelAttribute attribute)
        {
            bool failedToAdd = false;
            otMutableString query = otMutableString.CreateMutableString(1024);

            if (attribute != null)
            {
                query.Append("ALTER TABLE ", -1);
                query.Append(table.GetTableName(), -1);
                query.Append(" ADD COLUMN ", -1);
                query.Append(attribute.GetName(), -1);
                query.Append(" ", -1);
                query.Append(attribute.GetTypeAsString(), -1);
                // SQLite cannot add a UNIQUE column with ALTER TABLE ADD COLUMN, so a unique
                // attribute throws otException instead of producing a statement that would fail.
                if (attribute.IsUnique())
                {
                    throw new otException();
                }

                // SQLite also refuses to add a NOT NULL column whose default is NULL, so a
                // required attribute without a default throws.
                if ((!attribute.IsOptional()) && (attribute.GetDefaultValue().Equals("NULL", true)))
                {
                    throw new otException();
                }
                if (!attribute.IsOptional())
                {
                    query.Append(" NOT NULL ", -1);
                }
                if (!attribute.GetDefaultValue().Equals("NULL", true))
                {
                    // The default is wrapped in single quotes, so default 0 becomes " DEFAULT
                    // '0'".
                    query.Append(" DEFAULT '", -1);
                    query.Append(attribute.GetDefaultValue(), -1);
                    query.Append("'", -1);
                }
                if (mAccessor.ExecuteSchemaChangeSQLStatement(query.ToOTString()))
                {
                    if (attribute.IsIndexed())
                    {
                        otString indexStatement = indexStatementForAttributeNamedInTableNamed(attribute.GetName(), table.GetTableName());
                        if (mAccessor.ExecuteSchemaChangeSQLStatement(indexStatement))
                        {
                            failedToAdd = true;
                        }
                    }
                    else
                    {
                        failedToAdd = true;
                    }
                }
            }

            query = null;
            return failedToAdd;
        }

        /// <summary>
        /// Builds the schema in two passes. First, each named table model is handled in its own
        /// transaction: a missing table is created with its version-1 columns, its mapping tables
        /// and its indexes and recorded at version 1; an existing table gets its indexes re-issued
        /// and versions recorded where none exist. Then migratePersistentStore brings tables past
        /// version 1, and, when nothing has failed, the model's dependency graph is handed to the
        /// accessor. Returns true only when every step succeeded.
        /// </summary>
        public virtual bool InitPersistentStore()
        {
            bool failed = false;
            otArray<otTableModel> tableModels = mModel.GetTableModels();
            if ((mAccessor != null) && (mModel != null))
            {
                int count = tableModels.Length();
                // The table loop stops at the first failure, so later tables are not created in
                // this call.
                for (int ctr = 0; (!failed) && (ctr < count); ++ctr)
                {
                    otTableModel tableModel = tableModels.GetAt(ctr);
                    if ((tableModel != null) && (tableModel.GetTableName() != null))
                    {
                        mAccessor.BeginSQLTransaction();
                        if (!mAccessor.TableExists(tableModel.GetTableName()))
                        {
                            // Index statements are collected while the CREATE TABLE text is built
                            // and run only after the table exists.
                            otMutableArray<otString> colIndexes = new otMutableArray<otString>();
                            // !!!: Security - Removed the auto-increment feature on rows ids so they are not able to be inferred and
                            // make it more secure.
                            otMutableString query = otMutableString.CreateMutableString("CREATE TABLE ");
                            query.Append(tableModel.GetTableName(), -1);
                            query.Append("(id INTEGER PRIMARY KEY ", -1);
                            // Only version-1 attributes go into the CREATE TABLE; later-version
                            // attributes are added by migratePersistentStore, so a new database is
                            // created at version 1 and then migrated up.
                            otArray<otTableModelAttribute> tableAttributes = tableModel.GetAttributesForTableVersion1();
                            if (tableAttributes != null)
                            {
                                for (int attrCtr = 0; attrCtr < tableAttributes.Length(); attrCtr++)
                                {
                                    otTableModelAttribute theAttribute = tableAttributes.GetAt(attrCtr);
                                    if (theAttribute != null)
                                    {
                                        query.Append(", ", -1);
                                        query.Append(theAttribute.GetName(), -1);
                                        query.Append(" ", -1);
                                        query.Append(theAttribute.GetTypeAsString(), -1);
                                        // UNIQUE columns are left out of the separate index list
                                        // below because SQLite already builds an index for a
                                        // UNIQUE constraint.
                                        if (theAttribute.IsUnique())
                                        {
                                            query.Append(" UNIQUE ", -1);
                                        }

                                        if (!theAttribute.IsOptional())
                                        {
                                            query.Append(" NOT NULL ", -1);
                                        }

                                        // Here the default is wrapped in double quotes, and a null
                                        // default is skipped instead of dereferenced.
                                        if (theAttribute.GetDefaultValue() != null && !theAttribute.GetDefaultValue().Equals("NULL", true))
                                        {
                                            query.Append(" DEFAULT \"", -1);
                                            query.Append(theAttribute.GetDefaultValue(), -1);
                                            query.Append("\" ", -1);
                                        }
                                        // Only indexed, non-unique attributes get an explicit
                                        // "CREATE INDEX IF NOT EXISTS" statement.
                                        if (theAttribute.IsIndexed() && (!theAttribute.IsUnique()))
                                        {
                                            otString indexStatement = indexStatementForAttributeInTable(theAttribute, tableModel);
                                            colIndexes.Append(indexStatement);
                                        }
                                    }
                                }
                            }

                            otArray<otTableModelRelationship> tableRelationships = tableModel.GetRelationshipsForTableVersion1();
                            if (tableRelationships != null)
                            {
                                for (int index = 0; index < tableRelationships.Length(); index++)
                                {
                                    otTableModelRelationship aRelationship = tableRelationships.GetAt(index);
                                    // Only one-to-one relationships add a column from this table's
                                    // own relationship list; many-to-one columns come from the
                                    // other table's one-to-many scan below.
                                    if (aRelationship.IsOneToOne())
                                    {
                                        otTableModel destination = aRelationship.GetDestinationTable();
                                        otMutableString mappingColUserData = otMutableString.CreateMutableString();
                                        otString singleFormString = otString.StringWithSingularFormOfWord(destination.GetTableName());
                                        mappingColUserData.Append(singleFormString, -1);
                                        mappingColUserData.Append("_id", -1);
                                        query.Append(", ", -1);
                                        query.Append(mappingColUserData, -1);
                                        query.Append(" INTEGER ", -1);
                                        otString indexStatement = indexStatementForAttributeNamedInTableNamed(mappingColUserData.ToOTString(), tableModel.GetTableName());
                                        colIndexes.Append(indexStatement);
                                        mappingColUserData = null;
                                    }
                                }
                            }

                            // Scans every other table for one-to-many relationships whose
                            // destination is this table and adds the matching foreign column here,
                            // so the "many" side stores the id of its "one" row. If authors has a
                            // one-to-many relationship to books, creating books adds the column
                            // named by that relationship's
                            // GetToManyAndInverseMappingTableIdColName, plus an index on it.
                            int tableModelsLength = tableModels.Length();
                            for (int tableCtr = 0; tableCtr < tableModelsLength; ++tableCtr)
                            {
                                otTableModel tableIter = tableModels.GetAt(tableCtr);
                                if ((tableIter != null) && (tableIter != tableModel))
                                {
                                    otArray<otTableModelRelationship> otherRelationships = tableIter.GetRelationshipsForTableVersion1();
                                    int otherRelationshipsLength = otherRelationships.Length();
                                    for (int otherCtr = 0; otherCtr < otherRelationshipsLength; ++otherCtr)
                                    {
                                        otTableModelRelationship otherRelationship = otherRelationships.GetAt(otherCtr);
                                        if ((otherRelationship != null) && otherRelationship.IsOneToMany() && (otherRelationship.GetDestinationTable() == tableModel))
                                        {
                                            // The column is skipped when this table already has a
                                            // one-to-one relationship to the other table, which
                                            // has added its own column above.
                                            bool valid = true;
                                            if (tableRelationships != null)
                                            {
                                                int tableRelationshipsLength = tableRelationships.Length();
                                                for (int checkDupes = 0; checkDupes < tableRelationshipsLength; ++checkDupes)
                                                {
                                                    otTableModelRelationship lookingFor = tableRelationships.GetAt(checkDupes);
                                                    if (lookingFor.IsOneToOne() && lookingFor.GetDestinationTable().GetTableName().Equals(tableIter.GetTableName(), true))
                                                    {
                                                        valid = false;
                                                    }
                                                }
                                            }
                                            if (valid)
                                            {
                                                query.Append(", ", -1);
                                                query.Append(otherRelationship.GetToManyAndInverseMappingTableIdColName(), -1);
                                                query.Append(" INTEGER ", -1);
                                                // When the destination is sortable and an inverse
                                                // exists, a companion column named after the
                                                // inverse's id column plus "_sort_index" is added
                                                // with default 99999.
                                                if (otherRelationship.DestinationSortable() && otherRelationship.GetInverseRelationship() != null)
                                                {
                                                    query.Append(", ", -1);
                                                    query.Append(otherRelationship.GetInverseRelationship().GetToManyAndInverseMappingTableIdColName(), -1);
                                                    query.Append("_sort_index INTEGER DEFAULT 99999 ", -1);
                                                }
                                                otString indexStatement = indexStatementForAttributeNamedInTableNamed(otherRelationship.GetToManyAndInverseMappingTableIdColName(), tableModel.GetTableName());
                                                colIndexes.Append(indexStatement);
                                            }
                                        }
                                    }
                                }
                            }
                            // Syncable tables get a unique syncable_item_id column; the closing
                            // parenthesis is added on both branches.
                            if (tableModel.IsSyncable())
                            {
                                query.Append(", ", -1);
                                query.Append("syncable_item_id", -1);
                                query.Append(" INTEGER UNIQUE)", -1);
                            }
                            else
                            {
                                query.Append(" )", -1);
                            }
                            // ok, query created.  let's do it...
                            bool failedTableCreateFlag = false;
                            bool failedMapTableCreateFlag = false;
                            // Both flags hold success rather than failure: the first receives the
                            // result of the CREATE TABLE, the second the result of
                            // createMappingTablesForTable, which returns true when all mapping
                            // tables were made. Version 1 is recorded only after both succeeded.
                            if (failedTableCreateFlag = mAccessor.ExecuteSchemaChangeSQLStatement(query.ToOTString()))
                            {
                                if (failedMapTableCreateFlag = createMappingTablesForTable(tableModel))
                                {
                                    if (!mAccessor.RecordCurrentTableVersionNumber(tableModel.GetTableName(), 1))
                                    {
                                        failed = true;
                                        otLogger.Instance().LogDebug(otStringExtensions.PrintF("FAILED: otManagedDataContext::InitPersistentStore - Unable to record table version %1$@", new object[] { tableModel.GetTableName().ToPlatformString() }), "SQL");
                                    }
                                }
                                else
                                {
                                    failed = true;
                                }
                            }
                            else
                            {
                                failed = true;
                            }

                            // Only the first failed stage is logged: a failed CREATE TABLE logs
                            // the table message even though the mapping flag is also false.
                            if (!failedTableCreateFlag)
                            {
                                otLogger.Instance().LogDebug(otStringExtensions.PrintF("FAILED: otManagedDataContext::InitPersistentStore - Unable to create table %1$@",
                                    new object[] { tableModel.GetTableName().ToPlatformString() }), "SQL");
                            }
                            else if (!failedMapTableCreateFlag)
                            {
                                otLogger.Instance().LogDebug(otStringExtensions.PrintF("FAILED: otManagedDataContext::InitPersistentStore - Unable to create mapping tables for table %1$@",
                                    new object[] { tableModel.GetTableName().ToPlatformString() }), "SQL");
                            }
                            int colIndexesLength = colIndexes.Length();
                            // Index statements run only while nothing has failed, and the first
                            // failing index stops the loop and marks the whole call failed.
                            for (int indexCtr = 0; (!failed) && (indexCtr < colIndexesLength); ++indexCtr)
                            {
                                otString currIndex = colIndexes.GetAt(indexCtr);
                                if (!mAccessor.ExecuteSchemaChangeSQLStatement(currIndex.ToOTString()))
                                {
                                    failed = true;
                                    otLogger.Instance().LogDebug(otStringExtensions.PrintF("FAILED: otManagedDataContext::InitPersistentStore - Unable to create indexes for table %1$@", new object[] { tableModel.GetTableName().ToPlatformString() }), "SQL");
                                }
                            }

                            colIndexes = null;
                            query = null;
                        }
                        else
                        {
                            // For an existing table the indexed, non-unique attribute indexes are
                            // issued again; IF NOT EXISTS makes this a no-op for indexes already
                            // present, and the results are not checked.
                            otMutableArray<otString> colIndexes = new otMutableArray<otString>();
                            otArray<otTableModelAttribute> tableAttributes = tableModel.GetAttributesForTableVersion1();
                            if (tableAttributes != null)
                            {
                                for (int attrCtr = 0; attrCtr < tableAttributes.Length(); ++attrCtr)
                                {
                                    otTableModelAttribute theAttribute = tableAttributes.GetAt(attrCtr);
                                    if ((theAttribute != null) && (theAttribute.IsIndexed()) && (!theAttribute.IsUnique()))
                                    {
                                        otString indexStatement = indexStatementForAttributeInTable(theAttribute, tableModel);
                                        colIndexes.Append(indexStatement);
                                    }
                                }
                            }

                            int colIndexesLength = colIndexes.Length();
                            for (int indexCtr = 0; (!failed) && (indexCtr < colIndexesLength); ++indexCtr)
                            {
                                otString currIndex = colIndexes.GetAt(indexCtr);
                                mAccessor.ExecuteSQLStatement(currIndex);
                            }

                            colIndexes = null;
                            // A recorded version of 0 is treated as unrecorded and replaced with
                            // 1, so migratePersistentStore has a starting version for tables
                            // created before versions were recorded.
                            if (mAccessor.GetCurrentTableVersionNumber(tableModel.GetTableName()) == 0)
                            {
                                mAccessor.RecordCurrentTableVersionNumber(tableModel.GetTableName(), 1);
                            }
                            // make sure all the needed mapping tables have a recorded version
                            otArray<otTableModelRelationship> tableRelationships = tableModel.GetRelationshipsForTableVersion1();
                            if (tableRelationships != null)
                            {
                                int tableRelationshipsLength = tableRelationships.Length();
                                for (int index = 0; index < tableRelationshipsLength; index++)
                                {
                                    otTableModelRelationship aRelationship = tableRelationships.GetAt(index);
                                    if ((aRelationship != null) && aRelationship.IsManyToMany())
                                    {
                                        otString mappingTableName = aRelationship.GetToManyInverseMappingTableName();
                                        if (mAccessor.GetCurrentTableVersionNumber(mappingTableName) == 0)
                                        {
                                            mAccessor.RecordCurrentTableVersionNumber(mappingTableName, 1);
                                        }
                                    }
                                }
                            }
                        }
                        mAccessor.EndSQLTransaction();
                    }
                }
            }
            // Migration runs after the creation pass whether or not that pass failed.
            if (!migratePersistentStore())
            {
                failed = true;
            }
            // The short-circuit means initiateDependencyGraph runs only when creation and
            // migration both succeeded.
            if (failed || !initiateDependencyGraph())
            {
                failed = true;
            }

            return !failed;
        }

        /// <summary>
        /// Hands the model's sync dependency graph to the accessor; a null graph or a rejected
        /// graph makes it return false.
        /// </summary>
        private bool initiateDependencyGraph()
        {
            bool failed = false;
            otSyncDependencyGraph depGraph = mModel.GetDependencyGraph();
            if ((depGraph == null) || (!mAccessor.SetTableDependency(depGraph)))
            {
                failed = true;
            }

            otArray<otTableModel> tables = mModel.GetTableModels();
            int tablesLength = tables.Length();
            for (int tableCtr = 0; tableCtr < tablesLength; ++tableCtr)
            {
                otTableModel table = tables.GetAt(tableCtr);
            }

            return !failed;
        }

        /// <summary>
        /// Builds an idempotent index statement; for table "books" and column "author_id" it yields
        /// "CREATE INDEX IF NOT EXISTS books_on_author_id_index ON books (author_id)".
        /// </summary>
        private otString indexStatementForAttributeNamedInTableNamed(otString attributeName, otString tableName)
        {
            otMutableString query = otMutableString.CreateMutableString("CREATE INDEX IF NOT EXISTS ");
            query.Append(tableName, -1);
            query.Append("_on_", -1);
            query.Append(attributeName, -1);
            query.Append("_index ON ", -1);
            query.Append(tableName, -1);
            query.Append(" (", -1);
            query.Append(attributeName, -1);
            query.Append(")", -1);
            return query.ToOTString();
        }

        private otString indexStatementForAttributeInTable(otTableModelAttribute attribute, otTableModel table)
        {
            return indexStatementForAttributeNamedInTableNamed(attribute.GetName(), table.GetTableName());
        }

        /// <summary>
        /// Creates the mapping table for each many-to-many relationship of the table, using all
        /// relationships rather than only version 1. A mapping table holds its own id, the left and
        /// right object ids, optional sort columns, a unique syncable_item_id and a UNIQUE
        /// constraint on the (left, right) pair, so each pair can appear only once. Each new table
        /// gets version 1, an index on each id column, and a row in the __2_mapping_tables__
        /// registry. Stops at the first failure and returns true when everything succeeded.
        /// </summary>
        private bool createMappingTablesForTable(otTableModel table)
        {
            bool failed = false;
            if ((table != null) && (table.GetTableName() != null))
            {
                otArray<otTableModelRelationship> tableRelationships = table.GetAllRelationships();
                if (tableRelationships != null)
                {
                    int tableRelationshipsLength = tableRelationships.Length();
                    for (int relationshipCtr = 0; (!failed) && (relationshipCtr < tableRelationshipsLength); ++relationshipCtr)
                    {
                        otTableModelRelationship currRelationship = tableRelationships.GetAt(relationshipCtr);
                        if ((currRelationship != null) && currRelationship.IsManyToMany())
                        {
                            otString currMapTableName = currRelationship.GetToManyInverseMappingTableName();
                            // Both sides of a many-to-many relationship name the same mapping
                            // table, so the existence check keeps the second side from creating it
                            // again.
                            if (!mAccessor.TableExists(currMapTableName))
                            {
                                otMutableString query = otMutableString.CreateMutableString("CREATE TABLE ");
                                query.Append(currMapTableName, -1);
                                // !!!: Security - Removed the auto-increment feature on rows ids so they are not able to be inferred and
                                // make it more secure.
                                query.Append(" (id INTEGER PRIMARY KEY, ", -1);
                                query.Append(currRelationship.GetToManyInverseMappingLeftTableIdColName(), -1);
                                query.Append(" INTEGER, ", -1);
                                // When this side is on the left, its sort column is named from the
                                // right id column, otherwise from the left; the inverse block
                                // below makes the opposite choice, so the two sort columns get
                                // different names.
                                if (currRelationship.DestinationSortable())
                                {
                                    if (currRelationship.RelationshipIsOnTheLeft())
                                    {
                                        query.Append(currRelationship.GetToManyInverseMappingRightTableIdColName(), -1);
                                    }
                                    else
                                    {
                                        query.Append(currRelationship.GetToManyInverseMappingLeftTableIdColName(), -1);
                                    }
                                    query.Append("_sort_index INTEGER DEFAULT 99999, ", -1);
                                }
                                query.Append(currRelationship.GetToManyInverseMappingRightTableIdColName(), -1);
                                query.Append(" INTEGER, ", -1);
                                if (currRelationship.GetInverseRelationship().DestinationSortable())
                                {
                                    if (currRelationship.RelationshipIsOnTheLeft())
                                    {
                                        query.Append(currRelationship.GetToManyInverseMappingLeftTableIdColName(), -1);
                                    }
                                    else
                                    {
                                        query.Append(currRelationship.GetToManyInverseMappingRightTableIdColName(), -1);
                                    }
                                    query.Append("_sort_index INTEGER DEFAULT 99999, ", -1);
                                }
                                query.Append("syncable_item_id", -1);
                                query.Append(" INTEGER UNIQUE, CONSTRAINT unique_mapping UNIQUE (", -1);
                                query.Append(currRelationship.GetToManyInverseMappingLeftTableIdColName(), -1);
                                query.Append(",", -1);
                                query.Append(currRelationship.GetToManyInverseMappingRightTableIdColName(), -1);
                                query.Append(") )", -1);
                                // ok, query created.  let's do it...
                                if ((!mAccessor.ExecuteSchemaChangeSQLStatement(query.ToOTString())) || (!mAccessor.RecordCurrentTableVersionNumber(currMapTableName, 1)))
                                {
                                    failed = true;
                                }
                                if (!failed)
                                {
                                    // create the indexes on the new tables
                                    otMutableString index1 = otMutableString.CreateMutableString("CREATE INDEX IF NOT EXISTS ");
                                    index1.Append(currMapTableName, -1);
                                    index1.Append("_on_", -1);
                                    index1.Append(currRelationship.GetToManyInverseMappingLeftTableIdColName(), -1);
                                    index1.Append("_index ON ", -1);
                                    index1.Append(currMapTableName, -1);
                                    index1.Append(" (", -1);
                                    index1.Append(currRelationship.GetToManyInverseMappingLeftTableIdColName(), -1);
                                    index1.Append(")", -1);
                                    otMutableString index2 = otMutableString.CreateMutableString("CREATE INDEX IF NOT EXISTS ");
                                    index2.Append(currMapTableName, -1);
                                    index2.Append("_on_", -1);
                                    index2.Append(currRelationship.GetToManyInverseMappingRightTableIdColName(), -1);
                                    index2.Append("_index ON ", -1);
                                    index2.Append(currMapTableName, -1);
                                    index2.Append(" (", -1);
                                    index2.Append(currRelationship.GetToManyInverseMappingRightTableIdColName(), -1);
                                    index2.Append(")", -1);
                                    // Both index statements are logged before they are run.
                                    otLogger.Instance().LogDebug(otStringExtensions.PrintF("%1$@ -- %2$@", new object[] { index1.ToPlatformString(), index2.ToPlatformString() }), "SQL");
                                    if ((!mAccessor.ExecuteSchemaChangeSQLStatement(index1.ToOTString())) || (!mAccessor.ExecuteSchemaChangeSQLStatement(index2.ToOTString())))
                                    {
                                        failed = true;
                                        otLogger.Instance().LogDebug(otStringExtensions.PrintF("FAILED: otManagedDataContext::createMappingTablesForTable - Unable to create mapping table %1$@", new object[] { currMapTableName.ToPlatformString() }), "SQL");
                                    }
                                    index1 = null;
                                    index2 = null;

                                    // record this table in the mapping tables table
                                    if (!failed)
                                    {
                                        // The new mapping table is registered by name in the
                                        // __2_mapping_tables__ table; a failed insert fails the
                                        // whole call.
                                        otMutableString registerQuery = otMutableString.CreateMutableString("INSERT INTO ");
                                        registerQuery.Append("__2_mapping_tables__", -1);
                                        registerQuery.Append(" ('", -1);
                                        registerQuery.Append("table_name", -1);
                                        registerQuery.Append("') VALUES('", -1);
                                        registerQuery.Append(currMapTableName, -1);
                                        registerQuery.Append("')", -1);
                                        if (!mAccessor.ExecuteSQLStatement(registerQuery.ToOTString()))
                                        {
                                            failed = true;
                                            otLogger.Instance().LogDebug(otStringExtensions.PrintF("FAILED: otManagedDataContext::createMappingTablesForTable - Unable to Insert mapping table %1$@ into the mapping tables table", new object[] { currMapTableName.ToPlatformString() }), "SQL");
                                        }
                                        registerQuery = null;
                                    }
                                }
                                query = null;
                            }
                        }
                    }
                }
            }
            return !failed;
        }

        /// <summary>
        /// Returns otSQLStatements.INVALID_SUID when no database is open. The accessor call takes
        /// the object id before the table name, the reverse of GetSequenceNumber.
        /// </summary>
        public virtual long GetSyncUniqueId(otManagedData managedData)
        {
            long suid = otSQLStatements.INVALID_SUID;
            if (mAccessor != null)
            {
                mAccessor.BeginSQLTransaction();
                suid = mAccessor.GetSyncUniqueId(managedData.GetObjectId(), managedData.GetTableName());
                mAccessor.EndSQLTransaction();
            }
            return suid;
        }

        /// <summary>
        /// Returns otSQLStatements.INVALID_SEQ_NUM when no database is open; otherwise the lookup
        /// runs inside its own transaction.
        /// </summary>
        public virtual long GetSequenceNumber(otManagedData managedData)
        {
            long seqNum = otSQLStatements.INVALID_SEQ_NUM;
            if (mAccessor != null)
            {
                mAccessor.BeginSQLTransaction();
                seqNum = mAccessor.GetSequenceNumber(managedData.GetTableName(), managedData.GetObjectId());
                mAccessor.EndSQLTransaction();
            }
            return seqNum;
        }

        /// <summary>
        /// Reads through the row cache, so repeated reads of the same object hit the database once
        /// until the row is evicted. Returns null when the row cannot be found.
        /// </summary>
        public virtual otString GetStringForManagedDataAtColumnIndex(otManagedData managedData, int colIndex)
        {
            if (managedData == null)
            {
                throw new otArgumentNullException("managedData");
            }

            otSQLRow currRow = getRowForItem(managedData);
            if (currRow != null)
            {
                return currRow.GetValueAsStringForColumnAtIndex(colIndex);
            }

            return null;
        }

        /// <summary>
        /// Same cached-row path as the index overload, with the column chosen by name; both
        /// arguments must be non-null.
        /// </summary>
        public virtual otString GetStringForManagedDataAtColumnNamed(otManagedData managedData, otString colName)
        {
            if (managedData == null) { throw new otArgumentNullException("managedData"); }
            if (colName == null) { throw new otArgumentNullException("colName"); }

            otSQLRow currRow = getRowForItem(managedData);
            if (currRow != null)
            {
                return currRow.GetValueAsStringForColumnNamed(colName);
            }

            return null;
        }

        /// <summary>
        /// Wraps the platform string in an otString and defers to the otString overload.
        /// </summary>
        public virtual otString GetStringForManagedDataAtColumnNamed(otManagedData managedData, string colName)
        {
            if (managedData == null) { throw new otArgumentNullException("managedData"); }
            if (colName == null) { throw new otArgumentNullException("colName"); }

            otString localColName = otString.CreateString(colName);
            otString retVal = GetStringForManagedDataAtColumnNamed(managedData, localColName);
            localColName = null;
            return retVal;
        }

        /// <summary>
        /// Returns 0 when the row is missing, so a caller cannot tell a missing row from a stored
        /// 0.
        /// </summary>
        public virtual long GetInt64ForManagedDataAtColumnIndex(otManagedData managedData, int colIndex)
        {
            if (managedData == null) { throw new otArgumentNullException("managedData"); }

            otSQLRow currRow = getRowForItem(managedData);
            if (currRow != null)
            {
                return currRow.GetValueAsIntegerForColumnAtIndex(colIndex);
            }

            return 0;
        }

        /// <summary>
        /// Named-column variant; 0 again stands for a missing row.
        /// </summary>
        public virtual long GetInt64ForManagedDataAtColumnNamed(otManagedData managedData, otString colName)
        {
            if (managedData == null) { throw new otArgumentNullException("managedData"); }
            if (colName == null) { throw new otArgumentNullException("colName"); }

            otSQLRow currRow = getRowForItem(managedData);
            if (currRow != null)
            {
                return currRow.GetValueAsIntegerForColumnNamed(colName);
            }

            return 0;
        }

        /// <summary>
        /// Converts the name and defers to the otString overload.
        /// </summary>
        public virtual long GetInt64ForManagedDataAtColumnNamed(otManagedData managedData, string colName)
        {
            if (managedData == null) { throw new otArgumentNullException("managedData"); }
            if (colName == null) { throw new otArgumentNullException("colName"); }

            otString localColName = otString.CreateString(colName);
            long retVal = GetInt64ForManagedDataAtColumnNamed(managedData, localColName);
            localColName = null;
            return retVal;
        }

        /// <summary>
        /// Returns 0.0 when the row is missing.
        /// </summary>
        public virtual double GetDoubleForManagedDataAtColumnIndex(otManagedData managedData, int colIndex)
        {
            if (managedData == null) { throw new otArgumentNullException("managedData"); }

            otSQLRow currRow = getRowForItem(managedData);
            if (currRow != null)
            {
                return currRow.GetValueAsDoubleForColumnAtIndex(colIndex);
            }

            return 0.0;
        }

        /// <summary>
        /// Named-column variant; 0.0 stands for a missing row.
        /// </summary>
        public virtual double GetDoubleForManagedDataAtColumnNamed(otManagedData managedData, otString colName)
        {
            if (managedData == null) { throw new otArgumentNullException("managedData"); }
            if (colName == null) { throw new otArgumentNullException("colName"); }

            otSQLRow currRow = getRowForItem(managedData);
            if (currRow != null)
            {
                return currRow.GetValueAsDoubleForColumnNamed(colName);
            }

            return 0.0;
        }

        /// <summary>
        /// Converts the name and defers to the otString overload.
        /// </summary>
        public virtual double GetDoubleForManagedDataAtColumnNamed(otManagedData managedData, string colName)
        {
            if (managedData == null) { throw new otArgumentNullException("managedData"); }
            if (colName == null) { throw new otArgumentNullException("colName"); }

            otString localColName = otString.CreateString(colName);
            double retVal = GetDoubleForManagedDataAtColumnNamed(managedData, localColName);
            localColName = null;
            return retVal;
        }

        /// <summary>
        /// Writes every key in changes whose value is non-null as one PutObjectValues call inside a
        /// transaction. An empty dictionary returns true without touching the database or posting
        /// anything. Null values are skipped, so a column cannot be cleared through this method;
        /// ClearValueForManagedDataAtColumnNamed does that.
        /// </summary>
        public virtual bool UpdateManagedObject(otManagedData managedData, otDictionary changes)
        {
            if (managedData == null) { throw new otArgumentNullException("managedData"); }
            if (changes == null) { throw new otArgumentNullException("changes"); }

            if (changes.GetNumberOfKeys() == 0)
            {
                return true;
            }

            otSQLContentValues values = new otSQLContentValues();
            otArray<otObject> keys = changes.GetKeys();
            for (int ctr = 0; ctr < keys.Length(); ++ctr)
            {
                otString key = keys.GetAt(ctr) as otString;
                otObject value = changes.GetValueForKey(key);
                if (value != null)
                {
                    values.AppendObject(key, value);
                }
            }
            mAccessor.BeginSQLTransaction();
            bool modifyStatus = mAccessor.PutObjectValues(managedData.GetTableName(), managedData.GetObjectId(), values);
            mAccessor.EndSQLTransaction();
            if (modifyStatus)
            {
                // Eviction comes before the notification, so any read made after the change is
                // announced goes back to the database instead of returning the old cached row.
                removeObjectFromRowCache(managedData);
                otNotificationCenter.Instance().PostNotification(this, CHANGED_MANAGED_DATA_OBJECT_WCHAR, managedData);
            }

            values = null;

            return modifyStatus;
        }

        /// <summary>
        /// Null objects are ignored; otherwise eviction is by table name and object id.
        /// </summary>
        private void removeObjectFromRowCache(otManagedData toRemove)
        {
            if (toRemove != null)
            {
                removeObjectFromRowCache(toRemove.GetTableName(), toRemove.GetObjectId());
            }
        }

        /// <summary>
        /// Evicts one row from whichever cache the current cache type selects. The key is a new
        /// otManagedData built from the table name and row id, so no reference to the original
        /// object is needed. A null table name returns without touching any cache.
        /// </summary>
        private void removeObjectFromRowCache(otString tableName, long rowID)
        {
            if (tableName == null)
            {
                return;
            }
            // Only the cache selected now is touched, so entries this context placed in the shared
            // cache before switching to a private cache are left there.
            bool privateCache = mRowCacheType == CACHE_TYPE_PRIVATE;
            otThreadMutex cacheLock = privateCache ? mRowCacheLock : mSharedRowCacheLock;
            otDictionaryCache rowCache = privateCache ? mRowCacheByManagedDataObject : mSharedRowCacheByManagedDataObject;
            lock (cacheLock)
            {
                var toRemoveKey = new otManagedData(rowID, tableName, this);
                rowCache.RemoveValueForKey(toRemoveKey);
                toRemoveKey = null;
            }
        }

        /// <summary>
        /// The dictionary's values are expected to be arrays of otSyncChangeEvent. Only events of
        /// type SYNC_UPDATED_ROW_TYPE evict a cached row, keyed by the sync row's table name and
        /// item unique id; other event types and values that are not arrays are ignored.
        /// </summary>
        public virtual void HandleSyncChangesDictionary(otDictionary dict)
        {
            if (dict != null)
            {
                otArray<otObject> changesKeys = dict.GetKeys();
                int keysCount = changesKeys.Length();
                for (int keysCtr = 0; keysCtr < keysCount; ++keysCtr)
                {
                    otArray<otObject> keyEvents = dict.GetValueForKey(changesKeys.GetAt(keysCtr)) as otArray<otObject>;
                    if (keyEvents != null)
                    {
                        int keyEventsLength = keyEvents.Length();
                        for (int eventsCtr = 0; eventsCtr < keyEventsLength; ++eventsCtr)
                        {
                            otSyncChangeEvent syncEvent = keyEvents.GetAt(eventsCtr) as otSyncChangeEvent;
                            if (syncEvent != null && syncEvent.GetSyncChangeEventType() == otGenericSyncClient.SYNC_UPDATED_ROW_TYPE)
                            {
                                otSyncRow syncRow = syncEvent.GetSyncRow();
                                removeObjectFromRowCache(syncRow.GetTableName(), syncRow.GetItemUniqueId());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one integer column inside a transaction while holding mAccessorLock and posts a
        /// notification named after the column whether or not the write succeeded. The cached row
        /// is not evicted here; AssociateManagedDataWithManagedData evicts after calling this.
        /// </summary>
        public virtual bool PutInt64ForManagedDataAtColumnNamed(otManagedData managedData, otString colName, long value)
        {
            bool modifyStatus = false;
            lock(mAccessorLock)
            {
                if ((mAccessor != null))
                {
                    mAccessor.BeginSQLTransaction();
                    modifyStatus = mAccessor.PutDataAsInt64ForColumnNamed(managedData.GetTableName(), managedData.GetObjectId(), colName, value);
                    mAccessor.EndSQLTransaction();

                    otNotificationCenter.Instance().PostNotification(this, colName.ToPlatformString(), managedData);
                }
            }
            return modifyStatus;
        }

        /// <summary>
        /// Same write and notification as the otString overload, without taking mAccessorLock.
        /// </summary>
        public virtual bool PutInt64ForManagedDataAtColumnNamed(otManagedData managedData, string colName, long value)
        {
            bool modifyStatus = false;
            if ((mAccessor != null))
            {
                mAccessor.BeginSQLTransaction();
                modifyStatus = mAccessor.PutDataAsInt64ForColumnNamed(managedData.GetTableName(), managedData.GetObjectId(), colName, value);
                mAccessor.EndSQLTransaction();

                otNotificationCenter.Instance().PostNotification(this, colName, managedData);
            }
            return modifyStatus;
        }

        /// <summary>
        /// Clears one column inside a transaction and posts the column-named notification
        /// regardless of the result.
        /// </summary>
        public virtual bool ClearValueForManagedDataAtColumnNamed(otManagedData managedDataObject, otString colName)
        {
            bool status = false;
            if ((mAccessor != null))
            {
                mAccessor.BeginSQLTransaction();
                status = mAccessor.ClearDataValueForColumnNamed(managedDataObject.GetTableName(), managedDataObject.GetObjectId(), colName);
                mAccessor.EndSQLTransaction();

                otNotificationCenter.Instance().PostNotification(this, colName.ToPlatformString(), managedDataObject);
            }
            return status;
        }

        /// <summary>
        /// Excludes rows that are marked deleted.
        /// </summary>
        public virtual otManagedData CreateExistingManagedDataHavingIdInTable(long iuid, otString tableName, otManagedDataManager manager)
        {
            return CreateExistingManagedDataHavingIdInTable(iuid, tableName, false, manager);
        }

        /// <summary>
        /// Returns a new otManagedData only when the row exists and is either not marked deleted or
        /// allowDeletedItems is set. The object is bound to manager's context, not necessarily to
        /// this one. A null result is logged with the existence and deletion flags.
        /// </summary>
        public virtual otManagedData CreateExistingManagedDataHavingIdInTable(long iuid, otString tableName, bool allowDeletedItems, otManagedDataManager manager)
        {
            otManagedData currData = null;

            bool tableExistsInDataModel = (mModel != null) && (mAccessor != null);
            if (tableExistsInDataModel)
            {
                bool rowExists = false;
                bool isItemDeleted = false;
                mAccessor.BeginSQLTransaction();
                // The assignment records the existence result for the log message below.
                if (rowExists = mAccessor.ItemExistsLocally(iuid, tableName))
                {
                    // When allowDeletedItems is true the deletion marker is never read, so
                    // isItemDeleted stays false in the log.
                    if (allowDeletedItems || !(isItemDeleted = itemHasBeenMarkedForDeletion(iuid, tableName)))
                    {
                        currData = new otManagedData(iuid, tableName, manager.GetManagedDataContext());
                    }
                }
                if (currData == null)
                {
                    otLogger.Instance().LogDebug(otStringExtensions.PrintF("Failed to create the requested data element as it exists: %1$d deleted: %2$d",
                        new object[] { rowExists, isItemDeleted }), "SQL");
                }

                mAccessor.EndSQLTransaction();
            }

            return currData;
        }

        public virtual bool ObjectExistsWithIdInTable(long iuid, otString tableName)
        {
            return ObjectExistsWithIdInTable(iuid, tableName, false);
        }

        /// <summary>
        /// Existence plus the deletion filter, run inside one accessor transaction; returns false
        /// when no model or database is present.
        /// </summary>
        public virtual bool ObjectExistsWithIdInTable(long iuid, otString tableName, bool allowDeletedItems)
        {
            bool retVal = false;
            bool tableExistsInDataModel = (mModel != null) && (mAccessor != null);
            if (tableExistsInDataModel)
            {
                mAccessor.BeginSQLTransaction();
                if (mAccessor.ItemExistsLocally(iuid, tableName))
                {
                    if (allowDeletedItems || !itemHasBeenMarkedForDeletion(iuid, tableName))
                    {
                        retVal = true;
                    }
                    else
                    {
                        // Item is deleted and we dont want deleted items
                    }
                }

                mAccessor.EndSQLTransaction();
            }
            return retVal;
        }

        /// <remarks>
        /// @brief Clears the deletion flag of a managedData object so it can be used again.
        /// @param managedData the managed object to restore
        /// @return the result of otSyncDataAccessor::ClearDeleteFlagForObjectRowFromTableWithId, or false if there is no accessor or object.
        /// </remarks>
        public virtual bool UndeleteExistingManagedData(otManagedData managedData)
        {
            bool retVal = false;
            if ((managedData != null) && (mAccessor != null))
            {
                // The flag is cleared without a Begin/EndSQLTransaction bracket, unlike most
                // writers in this class.
                retVal = mAccessor.ClearDeleteFlagForObjectRowFromTableWithId(managedData.GetTableName(), managedData.GetObjectId());
            }
            return retVal;
        }

        /// <remarks>
        /// @brief Marks the item with the given iuid in the given table as not deleted.
        /// @details
        /// - the syncUniqueId of the table and iuid param passed in must be greater than 0
        /// - <kbd>retVal</kbd> result of calling otSyncDataAccessor::SetItemsDeletionMarker
        /// @param iuid the item to restore
        /// @param tableName the table the iuid argument will be looked up in.
        /// @throws otArgumentException if iuid is less than 0 or tableName is null.
        /// @return the success of the operation.
        /// </remarks>
        public virtual bool UndeleteExistingManagedDataWithIdInTable(long iuid, otString tableName)
        {
            bool retVal = false;
            // Only negative ids throw; an id of 0 continues to the accessor lookup.
            if (iuid < 0)
            {
                throw new otArgumentException("iuid", "IUID must be greater than 0");
            }
            if (tableName == null)
            {
                throw new otArgumentException("tableName", "Tablename cannot be NULL");
            }
            if (mAccessor != null)
            {
                long syncUniqueId = mAccessor.GetSyncUniqueId(iuid, tableName);
                // A sync unique id of 0 or less means the accessor found no sync record, and the
                // call returns false without writing.
                if (syncUniqueId > 0)
                {
                    retVal = mAccessor.SetItemsDeletionMarker(syncUniqueId, otSQLStatements.SYNC_NOT_DELETED_MARKER, true);
                }
            }
            return retVal;
        }

        /// <remarks>
        /// @brief Checks whether the item with the given iuid in the given table is marked as deleted.
        /// @param iuid the iuid of the managed object whose status is being checked.
        /// @param tableName the table the iuid argument will be looked up in.
        /// @throws otArgumentException if iuid is less than 0 or tableName is null.
        /// @return true if it is deleted
        /// </remarks>
        public virtual bool IsObjectWithIdInTableDeleted(long iuid, otString tableName)
        {
            bool retVal = false;
            if (iuid < 0)
            {
                throw new otArgumentException("iuid", "IUID must be greater than 0");
            }
            if (tableName == null)
            {
                throw new otArgumentException("tableName", "Tablename cannot be NULL");
            }
            if (mAccessor != null)
            {
                // Compares the marker directly, without the TableIsSyncable check that
                // itemHasBeenMarkedForDeletion performs.
                retVal = (mAccessor.GetItemsDeletionMarker(iuid, tableName) == otSQLStatements.SYNC_DELETED_MARKER);
            }
            return retVal;
        }

        /// <summary>
        /// Keeps drawing ids until one is at least 2^32 (4294967296), so it never returns a value
        /// below that, negative values included. A draw of 12345 is rejected and redrawn;
        /// 5000000000 is returned. Each rejection adds one level of recursion.
        /// </summary>
        public virtual long GenerateNonDefaultUniqueId()
        {
            long value = otInt64.GenerateUniqueId();
            if (value < 4294967296L)
            {
                value = GenerateNonDefaultUniqueId();
            }
            return value;
        }

        public virtual long CreateNewManagedDataWithGeneratedIdInTable(otString tableName)
        {
            return CreateNewManagedDataWithGeneratedIdInTableWithValues(tableName, null);
        }

        /// <summary>
        /// Tries to create the row with a generated id; on failure it logs, draws a second id
        /// guaranteed to differ from the first, and tries once more. Returns the id of the created
        /// row, or -1 when both attempts fail.
        /// </summary>
        public virtual long CreateNewManagedDataWithGeneratedIdInTableWithValues(otString tableName, otSQLContentValues values)
        {
            long tempUniqueId = GenerateNonDefaultUniqueId();
            if (!CreateNewManagedDataWithIdInTableWithValues(tempUniqueId, tableName, values))
            {
                otLogger.Instance().LogWarning(otStringExtensions.PrintF("Managed data: fell into error condition with duplicate iuid %lli", new object[] { tempUniqueId }));

                long origUniqueId = tempUniqueId;
                // Loops until the new id differs from the one that failed.
                do
                {
                    tempUniqueId = GenerateNonDefaultUniqueId();
                } while (tempUniqueId == origUniqueId);
                otLogger.Instance().LogWarning(otStringExtensions.PrintF("Managed data: created alternate iuid %lli", new object[] { tempUniqueId }));
                if (!CreateNewManagedDataWithIdInTableWithValues(tempUniqueId, tableName, values))
                {
                    otLogger.Instance().LogError(otStringExtensions.PrintF("Managed data: returned object is still null", new object[0]));
                    // If we get here we have already attempted to generate an Iuid twice so if we dont have a
                    // valid object we are in a very bad state so we return invalid iuid instead.
                    return -1;
                }
                return tempUniqueId;
            }
            return tempUniqueId;
        }

        public virtual bool CreateNewManagedDataWithIdInTable(long iuid, otString tableName)
        {
            return CreateNewManagedDataWithIdInTableWithValues(iuid, tableName, null);
        }

        /// <summary>
        /// Inserts a row with the given id and returns true only when the accessor reports that
        /// same id back. Requires a model, an open database and an id other than INVALID_IUID. Both
        /// creation notifications are posted inside the transaction, before EndSQLTransaction.
        /// </summary>
        public virtual bool CreateNewManagedDataWithIdInTableWithValues(long iuid, otString tableName, otSQLContentValues values)
        {
            bool success = false;
            bool tableExistsInDataModel = (mModel != null) && (mAccessor != null) && (iuid != otSQLStatements.INVALID_IUID);
            if (tableExistsInDataModel)
            {
                if (values == null)
                {
                    values = new otSQLContentValues();
                }

                // The caller's values object receives the "id" key, so it is modified by this
                // call.
                values.AppendInt64Value("id", iuid);

                mAccessor.BeginSQLTransaction();
                if (mAccessor.AddObjectRowToTableUsingValues(tableName, values) == iuid)
                {
                    success = true;
                    otNotificationCenter.Instance().PostNotification(this, CREATED_NEW_MANAGED_DATA_OBJECT_IN_TABLE_WCHAR, tableName);
                    otNotificationCenter.Instance().PostNotification(this, CREATED_MANAGED_DATA_OBJECT_WCHAR, new otManagedData(iuid, tableName, this));
                }

                mAccessor.EndSQLTransaction();
                values = null;
            }

            return success;
        }

        /// <summary>
        /// Removes a row by id in a transaction and evicts it from the row cache; no model check is
        /// made and no notification is posted.
        /// </summary>
        public virtual bool RemoveMappingTableRowHavingId(long iuid, otString tableName)
        {
            bool result = false;
            if ((mAccessor != null))
            {
                mAccessor.BeginSQLTransaction();
                result = _doRemoveOfItemInTable(tableName, iuid);
                mAccessor.EndSQLTransaction();
            }
            return result;
        }

        /// <summary>
        /// Every row removal in this class goes through here, so each successful delete is followed
        /// by eviction of that row from the active cache.
        /// </summary>
        private bool _doRemoveOfItemInTable(otString tableName, long rowID)
        {
            bool success = mAccessor.RemoveObjectRowFromTableWithId(tableName, rowID);
            if (success)
            {
                removeObjectFromRowCache(tableName, rowID);
            }

            return success;
        }

        /// <summary>
        /// The row itself is removed by the delete-rule handlers, inside one transaction. success
        /// stays false when the table is not in the model or no database is open, and
        /// REMOVED_MANAGED_DATA_OBJECT_WCHAR is posted only on success.
        /// </summary>
        public virtual bool RemoveExistingManagedData(otManagedData managedObject)
        {
            bool success = false;
            if ((managedObject != null))
            {
                otString tableName = managedObject.GetTableName();
                bool tableExistsInDataModel = (mModel != null) && (mModel.GetTableModel(managedObject.GetTableName()) != null);
                if (tableExistsInDataModel)
                {
                    // NOTE: this section of the code should go first so the logic does not fail because it needs data that has been deleted
                    if ((mAccessor != null))
                    {
                        mAccessor.BeginSQLTransaction();
                        success = handleAnyDeleteRulesForManagedObjectsTableRelationships(managedObject);
                        mAccessor.EndSQLTransaction();
                    }
                    if (!success)
                    {
                        otLogger.Instance().LogWarning((string)otString.StringWithFormat("Failed to handle delete rules for object %1$lli in table %2$@",
                            managedObject.GetObjectId(), tableName.ToPlatformString()));
                    }
                }

                if (success)
                {
                    otNotificationCenter.Instance().PostNotification(this, REMOVED_MANAGED_DATA_OBJECT_WCHAR, managedObject);
                }
                tableName = null;
            }
            return success;
        }

        /// <summary>
        /// Chooses a handler per relationship by its delete rule: nullify, cascade, deny, or, for
        /// any other rule, a plain removal of the object's row. retVal is overwritten on each pass,
        /// so the returned value is that of the last relationship handled. A table with no
        /// relationships just has its row removed.
        /// </summary>
        private bool handleAnyDeleteRulesForManagedObjectsTableRelationships(otManagedData managedData)
        {
            bool retVal = false;

            if (managedData != null)
            {
                otTableModel aTableModel = mModel.GetTableModel(managedData.GetTableName());
                if (aTableModel != null)
                {
                    otArray<otTableModelRelationship> aTablesRelationships = aTableModel.GetAllRelationships();
                    if ((aTablesRelationships != null) && (aTablesRelationships.Length() > 0))
                    {
                        int arrayLength = aTablesRelationships.Length();
                        for (int ctr = 0; ctr < arrayLength; ++ctr)
                        {
                            otTableModelRelationship currRelationship = aTablesRelationships.GetAt(ctr);
                            if (currRelationship != null)
                            {
                                if (currRelationship.GetDeleteRule() == otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_NILLIFY)
                                {
                                    retVal = handleDeleteRuleNullifyForManagedObjectWithRelationship(managedData, currRelationship);
                                }
                                else if (currRelationship.GetDeleteRule() == otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_CASCADE)
                                {
                                    retVal = handleDeleteRuleCascadeForManagedObjectWithRelationship(managedData, currRelationship);
                                }
                                else if (currRelationship.GetDeleteRule() == otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_DENY)
                                {
                                    retVal = handleDeleteRuleDenyForManagedObjectWithRelationship(managedData, currRelationship);
                                }
                                else
                                {
                                    // do the default
                                    if (_doRemoveOfItemInTable(managedData.GetTableName(), managedData.GetObjectId()))
                                    {
                                        retVal = true;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // do the default
                        retVal = _doRemoveOfItemInTable(managedData.GetTableName(), managedData.GetObjectId());
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Removes the object's row only when the relationship is many-to-many or one-to-many and
        /// the matching allowDelete check finds no blocking links. Returns true when the row was
        /// removed, false when deletion was denied or the relationship is of another kind.
        /// </summary>
        private bool handleDeleteRuleDenyForManagedObjectWithRelationship(otManagedData managedData, otTableModelRelationship relationship)
        {
            bool failedToDoDenyRule = false;

            if ((managedData != null) && (relationship != null))
            {
                if (
                    (relationship.IsManyToMany() && (allowDeleteForManyToManyRelationshipForDataWithRelationship(managedData, relationship)))
                            ||
                (relationship.IsOneToMany() && (allowDeleteForOneToManyRelationshipForDataWithRelationship(managedData, relationship)))
                )
                {
                    if (_doRemoveOfItemInTable(managedData.GetTableName(), managedData.GetObjectId()))
                    {
                        failedToDoDenyRule = true;
                    }
                }
            }

            return failedToDoDenyRule;
        }

        /// <summary>
        /// Breaks links without deleting related rows: many-to-many removes the mapping rows,
        /// one-to-many sets the children's foreign column to -1, many-to-one removes only the
        /// object's row. Each of these also removes the object's own row. Returns true unless the
        /// chosen step failed, including for one-to-one relationships, where nothing is done.
        /// </summary>
        private bool handleDeleteRuleNullifyForManagedObjectWithRelationship(otManagedData managedData, otTableModelRelationship relationship)
        {
            bool failedToDoNullify = false;
            if ((managedData != null) && (relationship != null))
            {
                if (
                    relationship.IsManyToMany())
                {
                    if (!removeManyToManyRelationshipForDataWithRelationship(managedData, relationship, false))
                    {
                        failedToDoNullify = true;
                    }
                }
                else if (relationship.IsOneToMany())
                {
                    if (!removeOneToManyRelationshipForDataWithRelationship(managedData, relationship, false))
                    {
                        failedToDoNullify = true;
                    }
                }
                else if (relationship.IsManyToOne())
                {
                    if (!removeManyToOneRelationshipForDataWithRelationship(managedData, relationship, false))
                    {
                        failedToDoNullify = true;
                    }
                }
            }
            return !failedToDoNullify;
        }

        /// <summary>
        /// Many-to-many removes the mapping rows and any linked row no longer mapped to anything
        /// else; one-to-many applies the children's own delete rules recursively. Other
        /// relationship kinds do nothing and return true.
        /// </summary>
        private bool handleDeleteRuleCascadeForManagedObjectWithRelationship(otManagedData managedData, otTableModelRelationship relationship)
        {
            bool failedToDoCascade = false;
            if (managedData != null && relationship != null)
            {
                if (relationship.IsManyToMany())
                {
                    if (!removeManyToManyRelationshipForDataWithRelationship(managedData, relationship, true))
                    {
                        failedToDoCascade = true;
                    }
                }
                else if (relationship.IsOneToMany())
                {
                    if (!removeOneToManyRelationshipForDataWithRelationship(managedData, relationship, true))
                    {
                        failedToDoCascade = true;
                    }
                }
            }
            return !failedToDoCascade;
        }

        /// <summary>
        /// Removes only the object's own row; nothing on the destination side is changed.
        /// </summary>
        private bool removeManyToOneRelationshipForDataWithRelationship(otManagedData managedData, otTableModelRelationship relationship, bool cascadeDelete)
        {
            bool failedToDoRelDelete = false;
            long dataID = managedData.GetObjectId();
            otString tableName = managedData.GetTableName();
            if (!_doRemoveOfItemInTable(tableName, dataID))
            {
                failedToDoRelDelete = true;
            }

            return !failedToDoRelDelete;
        }

        /// <summary>
        /// Removes the object's row, then finds the destination rows whose foreign column holds its
        /// id. The column name is the relationship's override when set, otherwise the singular form
        /// of this table's name plus "_id", for example "author_id" for a singular form of
        /// "author". Cascade runs the children's delete rules recursively; otherwise each child's
        /// column is set to -1. Stops at the first failure.
        /// </summary>
        private bool removeOneToManyRelationshipForDataWithRelationship(otManagedData managedData, otTableModelRelationship relationship, bool cascadeDelete)
        {
            bool failedToDoRelDelete = false;
            long dataID = managedData.GetObjectId();
            otString tableName = managedData.GetTableName();
            otMutableString inverseRelName = otMutableString.CreateMutableString();
            if (relationship.GetColumnNameOverride() != null)
            {
                inverseRelName.Append(relationship.GetColumnNameOverride().ToPlatformString(), -1);
            }
            else
            {
                inverseRelName.Append(otString.StringWithSingularFormOfWord(managedData.GetTableName()), -1);
                inverseRelName.Append("_id", -1);
            }

            if (_doRemoveOfItemInTable(tableName, dataID))
            {
                //  loop through all of the rows associated with the deleted item, they are either nullified or removed.
                otTableModel destinationTable = relationship.GetDestinationTable();
                if (destinationTable != null)
                {
                    otString destinationTableName = destinationTable.GetTableName();
                    if (destinationTableName != null)
                    {
                        otFetchRequest request = new otFetchRequest();
                        request.SetTableName(destinationTableName);
                        otMutableString predicateString = otMutableString.CreateMutableString();
                        predicateString.Append(inverseRelName, -1);
                        predicateString.Append(" = ?", -1);
                        otSQLArgs predArgs = new otSQLArgs();
                        predArgs.AddInt64(dataID);

                        otFetchPredicate predicate = new otFetchPredicate(predicateString, predArgs);
                        request.SetPredicate(predicate);
                        otArray<otInt64> resultsArray = PerformFetchRequest(request);

                        if (resultsArray != null && resultsArray.Length() > 0)
                        {
                            int arrayLength = resultsArray.Length();
                            for (int indexCtr = 0; indexCtr < arrayLength; ++indexCtr)
                            {
                                otInt64 currResult = resultsArray.GetAt(indexCtr);
                                if (currResult != null)
                                {
                                    if (cascadeDelete)
                                    {
                                        // ObjectExistsWithIdInTable excludes rows marked deleted,
                                        // so already-deleted children are not processed again.
                                        if (ObjectExistsWithIdInTable(currResult.GetValue(), destinationTableName))
                                        {
                                            otManagedData destinationData = new otManagedData(currResult.GetValue(), destinationTableName, this);
                                            if (!handleAnyDeleteRulesForManagedObjectsTableRelationships(destinationData))
                                            {
                                                failedToDoRelDelete = true;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // -1 is the value written to the foreign column to mark
                                        // the link as cleared.
                                        if (!mAccessor.PutDataAsInt64ForColumnNamed(destinationTableName.ToOTString(), currResult.GetValue(), inverseRelName.ToOTString(), -1))
                                        {
                                            failedToDoRelDelete = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return !failedToDoRelDelete;
        }

        /// <summary>
        /// Returns false when any non-deleted destination row holds this object's id in the column
        /// named from the singular table name plus "_id"; true otherwise, including when the
        /// destination table is unknown.
        /// </summary>
        private bool allowDeleteForOneToManyRelationshipForDataWithRelationship(otManagedData managedData, otTableModelRelationship relationship)
        {
            bool allowDelete = true;

            long dataID = managedData.GetObjectId();
            otMutableString inverseRelName = otMutableString.CreateMutableString();
            inverseRelName.Append(otString.StringWithSingularFormOfWord(managedData.GetTableName()), -1);
            inverseRelName.Append("_id", -1);

            otTableModel destinationTable = relationship.GetDestinationTable();
            if (destinationTable != null)
            {
                otString destinationTableName = destinationTable.GetTableName();
                if (destinationTableName != null)
                {
                    otFetchRequest request = new otFetchRequest();
                    request.SetTableName(destinationTableName);
                    otMutableString predicateString = otMutableString.CreateMutableString();
                    predicateString.Append(inverseRelName, -1);
                    predicateString.Append(" = ?", -1);
                    otSQLArgs predArgs = new otSQLArgs();
                    predArgs.AddInt64(dataID);

                    otFetchPredicate predicate = new otFetchPredicate(predicateString, predArgs);
                    request.SetPredicate(predicate);
                    otArray<otInt64> resultsArray = PerformFetchRequest(request);

                    if (resultsArray != null && resultsArray.Length() > 0)
                    {
                        allowDelete = false;
                    }
                }
            }
            return allowDelete;
        }

        /// <summary>
        /// For each mapping row of this object, reads the linked object's id from that row and
        /// counts the linked object's own mapping rows. If A is mapped only to B and B only to A,
        /// B's count is 1 and deletion is allowed; if B is also mapped to C, its count is 2 and
        /// deletion is denied.
        /// </summary>
        private bool allowDeleteForManyToManyRelationshipForDataWithRelationship(otManagedData managedData, otTableModelRelationship relationship)
        {
            bool allowDelete = true;
            long dataID = managedData.GetObjectId();

            otTableModelRelationship inverseRelationship = relationship.GetInverseRelationship();
            otArray<otInt64> mappingRowsResults = fetchRowIdsInMappedTableForDataWithIdAndRelationship(dataID, relationship);
            if (mappingRowsResults != null)
            {
                int mappingArrayLength = mappingRowsResults.Length();
                for (int ctr = 0; ctr < mappingArrayLength; ++ctr)
                {
                    otInt64 currMappingRow = mappingRowsResults.GetAt(ctr);
                    if (currMappingRow != null)
                    {
                        long linkedDataRow = mAccessor.GetDataAsInt64ForColumnNamed(relationship.GetToManyInverseMappingTableName(), currMappingRow.GetValue(), inverseRelationship.GetToManyAndInverseMappingTableIdColName());
                        otArray<otInt64> myMappingRows = fetchRowIdsInMappedTableForDataWithIdAndRelationship(linkedDataRow, inverseRelationship);
                        if (myMappingRows != null)
                        {
                            if (myMappingRows.Length() > 1)
                            {
                                // since myMappingRows length is greater than 1 that means the other dataObject is linked to more than just my current managedData reference...
                                //	therefore we do not delete the object we just break from the loop and return the retain...
                                allowDelete = false;
                                break;
                            }
                        }
                    }
                }
            }

            return allowDelete;
        }

        /// <summary>
        /// Removes the object's row first, then each of its mapping rows. With cascadeDelete, a
        /// linked row is also removed when this mapping row is its only one, so objects still
        /// mapped elsewhere survive. Stops at the first failed removal.
        /// </summary>
        private bool removeManyToManyRelationshipForDataWithRelationship(otManagedData managedData, otTableModelRelationship relationship, bool cascadeDelete)
        {
            bool failedToDoRelDelete = false;
            long dataID = managedData.GetObjectId();
            otString tableName = managedData.GetTableName();

            if (_doRemoveOfItemInTable(tableName, dataID))
            {
                // The fetch reads the mapping table, not the object's table, so it still finds the
                // rows after the object's own row is gone.
                otArray<otInt64> mappingRowsResults = fetchRowIdsInMappedTableForDataWithIdAndRelationship(dataID, relationship);
                if (mappingRowsResults != null)
                {
                    int arrayLength = mappingRowsResults.Length();
                    for (int ctr = 0; ctr < arrayLength; ++ctr)
                    {
                        otInt64 currMappingRow = mappingRowsResults.GetAt(ctr);
                        if (currMappingRow != null)
                        {
                            if (cascadeDelete)
                            {
                                otTableModelRelationship inverseRelationship = relationship.GetInverseRelationship();
                                long linkedDataRow = mAccessor.GetDataAsInt64ForColumnNamed(relationship.GetToManyInverseMappingTableName(), currMappingRow.GetValue(), inverseRelationship.GetToManyAndInverseMappingTableIdColName());
                                otArray<otInt64> myMappingRows = fetchRowIdsInMappedTableForDataWithIdAndRelationship(linkedDataRow, inverseRelationship);
                                if (myMappingRows != null)
                                {
                                    if (myMappingRows.Length() == 1)
                                    {
                                        otString linkedTableName = relationship.GetDestinationTable().GetTableName();
                                        if (!_doRemoveOfItemInTable(linkedTableName, linkedDataRow))
                                        {
                                            failedToDoRelDelete = true;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // since myMappingRows length is greater than 1 that means the other dataObject is linked to more than just my current managedData reference...
                                        //	therefore we do not delete the object we just remove the mapping row...
                                    }
                                }
                            }
                            if (!_doRemoveOfItemInTable(relationship.GetToManyInverseMappingTableName(), currMappingRow.GetValue()))
                            {
                                failedToDoRelDelete = true;
                                break;
                            }
                        }
                    }
                }
            }

            return !failedToDoRelDelete;
        }

        /// <summary>
        /// Returns the ids of non-deleted mapping rows whose column for this side holds dataId, or
        /// null when dataId is -1 or no relationship is given.
        /// </summary>
        private otArray<otInt64> fetchRowIdsInMappedTableForDataWithIdAndRelationship(long dataId, otTableModelRelationship relationship)
        {
            otArray<otInt64> results = null;
            if (dataId != -1 && relationship != null)
            {
                otString mappingTableName = relationship.GetToManyInverseMappingTableName();
                otFetchRequest fetchRequest = new otFetchRequest();
                fetchRequest.SetTableName(mappingTableName);
                otMutableString predString = otMutableString.CreateMutableString();
                predString.Append(relationship.GetToManyAndInverseMappingTableIdColName(), -1);
                predString.Append(" = ?", -1);
                otSQLArgs predArgs = new otSQLArgs();
                predArgs.AddInt64(dataId);
                otFetchPredicate pred = new otFetchPredicate(predString, predArgs);
                fetchRequest.SetPredicate(pred);

                results = PerformFetchRequest(fetchRequest);
            }

            return results;
        }

        public virtual otArray<otInt64> PerformFetchRequest(otFetchRequest request)
        {
            return PerformFetchRequest(request, false);
        }

        /// <summary>
        /// Runs the request's statement and returns one value per row: the unique-id column itself,
        /// or the separate result column when the request names one. Rows marked deleted are
        /// skipped unless allowDeletedItems is set, which costs one marker lookup per row. Returns
        /// null when there is no model, database, request, statement or cursor, and an empty array
        /// when nothing matches.
        /// </summary>
        public virtual otArray<otInt64> PerformFetchRequest(otFetchRequest request, bool allowDeletedItems)
        {
            otMutableArray<otInt64> retArray = null;
            bool tableExistsInDataModel = (mModel != null) && (mAccessor != null) && (request != null);
            if (tableExistsInDataModel)
            {
                otSQLDatabase database = mAccessor.GetDatabase();
                if (database != null)
                {
                    otString statement = request.GetFetchRequestStatementString();
                    otSQLArgs args = request.GetFetchRequestStatementArgs();
                    if (statement != null)
                    {
                        ISQLCursor cursor = database.CreateCursorFromQueryWithBindArgs(statement, args);
                        if (cursor != null)
                        {
                            retArray = new otMutableArray<otInt64>();
                            while (cursor.Next())
                            {
                                long currIuid = cursor.GetInt64AtCol(request.GetUniqueIdColumnIndex());
                                if (allowDeletedItems || !itemHasBeenMarkedForDeletion(currIuid, request.GetTableName()))
                                {
                                    long resIuid = -1;
                                    // When the result column is the unique-id column, the value
                                    // already read is reused instead of reading the column twice.
                                    if (request.GetUniqueIdColumnIndex() == request.GetResultColumnIndex())
                                    {
                                        resIuid = currIuid;
                                    }
                                    else
                                        {
                                        resIuid = cursor.GetInt64AtCol(request.GetResultColumnIndex());
                                    }
                                    otInt64 toAdd = new otInt64(resIuid);
                                    retArray.Append(toAdd);
                                    toAdd = null;
                                }
                            }
                        }
                        cursor = null;
                    }
                }
            }
            return retArray;
        }

        /// <summary>
        /// Returns the string in column colAsStringIndex for each matching row, filtering deleted
        /// rows by the id in column 0 rather than the request's unique-id column. Rows where that
        /// column does not exist are skipped without a placeholder, so positions in the result need
        /// not match row positions. A negative index returns null.
        /// </summary>
        public virtual otArray<otString> PerformFetchRequestWithAltColAsStringAtIndex(otFetchRequest request, int colAsStringIndex, bool allowDeletedItems)
        {
            otMutableArray<otString> retArray = null;
            bool tableExistsInDataModel = (mModel != null) && (mAccessor != null) && (request != null) && (colAsStringIndex >= 0);
            if (tableExistsInDataModel)
            {
                otSQLDatabase database = mAccessor.GetDatabase();
                if (database != null)
                {
                    otString statement = request.GetFetchRequestStatementString();
                    otSQLArgs args = request.GetFetchRequestStatementArgs();
                    if (statement != null)
                    {
                        mAccessor.BeginSQLTransaction();
                        ISQLCursor cursor = database.CreateCursorFromQueryWithBindArgs(statement, args);
                        if (cursor != null)
                        {
                            retArray = new otMutableArray<otString>();
                            while (cursor.Next())
                            {
                                long currIuid = cursor.GetInt64AtCol(0);
                                if (allowDeletedItems || !itemHasBeenMarkedForDeletion(currIuid, request.GetTableName()))
                                {
                                    if (cursor.ColumnAtIndexExists(colAsStringIndex))
                                    {
                                        otString str = cursor.GetStringAtCol(colAsStringIndex);
                                        retArray.Append(str);
                                    }
                                }
                            }
                        }
                        mAccessor.EndSQLTransaction();
                        cursor = null;
                    }
                }
            }

            return retArray;
        }

        public virtual otArray<otSQLRow> PerformFetchRequestForRows(otFetchRequest request)
        {
            return PerformFetchRequestForRows(request, false);
        }

        /// <summary>
        /// Throws on a null request. Rows are loaded in one database transaction and, unless
        /// allowDeletedItems is set, filtered afterwards by the deletion marker of each row's
        /// unique-id column. Returns null when there is no model, database or statement.
        /// </summary>
        public virtual otArray<otSQLRow> PerformFetchRequestForRows(otFetchRequest request, bool allowDeletedItems)
        {
            otArray<otSQLRow> retArray = null;
            if (request == null) { throw new otArgumentNullException("request"); }
            bool tableExistsInDataModel = (mModel != null) && (mAccessor != null);
            if (tableExistsInDataModel)
            {
                otSQLDatabase database = mAccessor.GetDatabase();
                if (database != null)
                {
                    otString statement = request.GetFetchRequestStatementString();
                    otSQLArgs args = request.GetFetchRequestStatementArgs();
                    if (statement != null)
                    {
                        database.BeginTransaction();
                        otArray<otSQLRow> rowsArray = database.CreateRowsArrayFromQueryNonVirtualized(statement, args);
                        database.EndTransaction();
                        if (allowDeletedItems)
                        {
                            retArray = rowsArray;
                        }
                        else if (rowsArray != null)
                        {
                            otMutableArray<otSQLRow> mutableRetArray = new otMutableArray<otSQLRow>();
                            for (int rowCtr = 0; rowCtr < rowsArray.Length(); ++rowCtr)
                            {
                                otSQLRow currRow = rowsArray.GetAt(rowCtr);
                                long currIUID = currRow.GetValueAsIntegerForColumnAtIndex(request.GetUniqueIdColumnIndex());
                                if (!itemHasBeenMarkedForDeletion(currIUID, request.GetTableName()))
                                {
                                    mutableRetArray.Append(currRow);
                                }
                            }
                            rowsArray = null;
                            retArray = mutableRetArray;
                        }
                    }
                }
            }

            return retArray;
        }

        public virtual otDataModel GetDataModel()
        {
            return mModel;
        }

        /// <summary>
        /// For each many-to-many relationship, reads every (left, right) pair in its mapping table
        /// and passes the pair to fixupAndLogAnyBadMappingDataForAssociationBetween. Rows in which
        /// either id, shifted right by 4, matches highBitValue under the highBitTest mask are
        /// skipped. Stops at the first pair that cannot be fixed and returns false.
        /// </summary>
        public virtual bool PerformDatabaseIntegrityCheck()
        {
            bool success = true;
            otArray<otTableModel> tableModels = mModel.GetTableModels();
            if (tableModels != null)
            {
                int tblModelsCount = tableModels.Length();
                for (int tblCtr = 0; success && (tblCtr < tblModelsCount); ++tblCtr)
                {
                    otTableModel currTableModel = tableModels.GetAt(tblCtr);
                    if (currTableModel != null)
                    {
                        otArray<otTableModelRelationship> tableRelationships = currTableModel.GetAllRelationships();
                        if (tableRelationships != null)
                        {
                            int tblRelationshipsCount = tableRelationships.Length();
                            for (int relCtr = 0; success && (relCtr < tblRelationshipsCount); ++relCtr)
                            {
                                otTableModelRelationship currRel = tableRelationships.GetAt(relCtr);
                                if (currRel != null)
                                {
                                    if (currRel.IsManyToMany())
                                    {
                                        otTableModel otherTable = currRel.GetDestinationTable();
                                        if (otherTable != null)
                                        {
                                            // Each table pair is visited only from the side whose
                                            // name compares lower, so a mapping table is scanned
                                            // once; equal names, as in a self-relationship, are
                                            // not scanned.
                                            if (currTableModel.GetTableName().Compare(otherTable.GetTableName()) < 0)
                                            {
                                                otMutableString query = otMutableString.CreateMutableString("SELECT ");
                                                query.Append(currRel.GetToManyInverseMappingLeftTableIdColName(), -1);
                                                query.Append(",", -1);
                                                query.Append(currRel.GetToManyInverseMappingRightTableIdColName(), -1);
                                                query.Append(" FROM ", -1);
                                                query.Append(currRel.GetToManyInverseMappingTableName(), -1);
                                                ISQLCursor cursor = mAccessor.CreateCursorFromQuery(query.ToOTString());
                                                if (cursor != null)
                                                {
                                                    while (cursor.Next() && (success))
                                                    {
                                                        long row1Id = cursor.GetInt64AtCol(0);
                                                        long row2Id = cursor.GetInt64AtCol(1);

                                                        // Check the uids of each of the items in this mapping and make sure that it is not an old style Iuid (High bit is set (either row col would imply it is)) and make sure it is not a new style for this row
                                                        long highBitTest = 1152640029630136320L;
                                                        long highBitValue = 841328705388150784L;
                                                        if ((((row1Id >> 4) & highBitTest) != highBitValue) && (((row2Id >> 4) & highBitTest) != highBitValue))
                                                        {
                                                            if (!fixupAndLogAnyBadMappingDataForAssociationBetween(currTableModel.GetTableName(), row1Id, otherTable.GetTableName(), row2Id))
                                                            {
                                                                success = false;
                                                            }
                                                        }
                                                    }
                                                }

                                                query = null;
                                                cursor = null;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Makes the mapping table hold exactly one row for the pair, with the id produced by
        /// getManyToManyRowIdForRowIds. Every row for the pair, deleted ones included, whose id
        /// differs from that value has both id columns overwritten with newly generated ids and is
        /// removed unless already marked deleted. If any such row existed, a row with the expected
        /// id is inserted. All of this runs inside one context transaction, and the result is false
        /// only when that insert does not return the expected id.
        /// </summary>
        private bool fixupAndLogAnyBadMappingDataForAssociationBetween(otString mappingTable0, long mappingId0, otString mappingTable1, long mappingId1)
        {
            bool success = true;
            bool extraRowsNeedToBeRemoved = false;
            long mappingRowId = getManyToManyRowIdForRowIds(mappingId0, mappingId1);
            otManagedDataMappingTableStrings mapStrings = new otManagedDataMappingTableStrings(mappingTable0, mappingTable1, mModel);
            otString mapTableName = mapStrings.GetMappingTableName();
            otString mapTableLeftIdColName = mapStrings.GetLeftMappingColName();
            otString mapTableRightIdColName = mapStrings.GetRightMappingColName();
            otString mapTableLeftSortColName = mapStrings.GetLeftSortingColName();
            otString mapTableRightSortColName = mapStrings.GetRightSortingColName();

            long leftIdOfMapping = mappingId0;
            long rightIdOfMapping = mappingId1;
            // ReferenceEquals compares object identity, so the ids are swapped only when the
            // mapping strings return the very otString object passed as mappingTable0.
            if (ReferenceEquals(mapStrings.GetRightTableName(), mappingTable0))
            {
                leftIdOfMapping = mappingId1;
                rightIdOfMapping = mappingId0;
            }

            otFetchRequest mapTableRequest = new otFetchRequest(mapTableName);

            otFetchPredicate pred = new otFetchPredicate();
            pred.AndColumnConstraint(mapStrings.GetLeftMappingColName(), leftIdOfMapping);
            pred.AndColumnConstraint(mapStrings.GetRightMappingColName(), rightIdOfMapping);
            mapTableRequest.SetPredicate(pred);
            BeginContextTransaction();
            otArray<otInt64> bucket = PerformFetchRequest(mapTableRequest, true);
            if (bucket != null)
            {
                for (int rowCtr = 0; rowCtr < bucket.Length(); ++rowCtr)
                {
                    otInt64 currRow = bucket.GetAt(rowCtr);
                    if ((currRow != null) && (currRow.GetValue() != mappingRowId))
                    {
                        extraRowsNeedToBeRemoved = true;
                        long mapRowIuid = currRow.GetValue();
                        otSQLContentValues tblValues = new otSQLContentValues();
                        otMutableString mapPred = otMutableString.CreateMutableString();
                        otSQLArgs mapPredArgs = new otSQLArgs();

                        long uidFlags = 841328705388150784;
                        long highBitValue = 2251799813685247;
                        // In C# shift binds tighter than AND, and AND tighter than OR, so this is
                        // (uidFlags << 4) | (highBitValue & generated id).
                        long leftMapIuid = uidFlags << 4 | highBitValue & GenerateNonDefaultUniqueId();
                        tblValues.AppendInt64Value(mapTableLeftIdColName, leftMapIuid);
                        if (mapTableLeftSortColName != null)
                        {
                            tblValues.AppendInt64Value(mapTableLeftSortColName, rightIdOfMapping);
                        }

                        long rightMapIuid = uidFlags << 4 | highBitValue & GenerateNonDefaultUniqueId();
                        tblValues.AppendInt64Value(mapTableRightIdColName, rightMapIuid);
                        if (mapTableRightSortColName != null)
                        {
                            tblValues.AppendInt64Value(mapTableRightSortColName, rightIdOfMapping);
                        }
                        // In SQLite an INTEGER PRIMARY KEY column is an alias of rowid, so
                        // matching rowid selects the mapping row by its id.
                        mapPred.Append("WHERE rowid = ?", -1);
                        mapPredArgs.AddInt64(mapRowIuid);
                        mAccessor.Update(mapTableName, tblValues, mapPred.ToOTString(), mapPredArgs);
                        if (!itemHasBeenMarkedForDeletion(mapRowIuid, mapTableName))
                        {
                            _doRemoveOfItemInTable(mapTableName, mapRowIuid);
                        }
                        tblValues = null;
                        mapPred = null;
                        mapPredArgs = null;
                    }
                }
            }

            if (extraRowsNeedToBeRemoved)
            {
                otSQLContentValues tblValues = new otSQLContentValues();
                tblValues.AppendInt64Value(mapTableLeftIdColName, leftIdOfMapping);
                tblValues.AppendInt64Value(mapTableRightIdColName, rightIdOfMapping);
                // The explicit id makes the reinserted row carry the hash id the rest of the code
                // expects for this pair.
                tblValues.AppendInt64Value("id", mappingRowId);
                if (mAccessor.AddObjectRowToTableUsingValues(mapTableName, tblValues) != mappingRowId)
                {
                    success = false;
                }
                tblValues = null;
            }

            EndContextTransaction();

            mapStrings = null;
            mapTableRequest = null;
            pred = null;

            return success;
        }

        /// <summary>
        /// Counts distinct local days in the sync log, where a day number is (timestamp + time-zone
        /// offset) / 86400 in integer arithmetic. With an offset of -18000, a timestamp of 90000
        /// gives (90000 - 18000) / 86400 = 0, and 108000 gives 1.
        /// </summary>
        public virtual int GetNumberOfSyncLogDays()
        {
            int numDays = 0;
            otString dayQuery = otString.StringWithFormat("SELECT COUNT(DISTINCT ((cast(%1$@ as integer) + %2$d ) / 86400)) FROM %3$@", "timestamp", otDevice.Instance().GetCurrentTimeZoneOffsetInSeconds(), "__3a_sync_log__");
            ISQLCursor cursor = mAccessor.CreateCursorFromQuery(dayQuery);
            if ((cursor != null) && (cursor.First()))
            {
                numDays = (int)cursor.GetInt64AtCol(0);
            }
            cursor = null;
            return numDays;
        }

        /// <summary>
        /// day is a computed day number as produced by the same formula, not an index; the count is
        /// 0 when no cursor or row comes back.
        /// </summary>
        public virtual int GetNumberOfSyncsInDay(long day)
        {
            int numSyncsInDay = 0;
            otString query = otString.StringWithFormat("SELECT COUNT(*) FROM %1$@ WHERE ((cast(%2$@ as integer) + %3$d ) / 86400) = %4$lli", "__3a_sync_log__", "timestamp", otDevice.Instance().GetCurrentTimeZoneOffsetInSeconds(), day);
            ISQLCursor cursor = mAccessor.CreateCursorFromQuery(query);
            if ((cursor != null) && (cursor.First()))
            {
                numSyncsInDay = (int)cursor.GetInt64AtCol(0);
            }
            cursor = null;
            return numSyncsInDay;
        }

        /// <summary>
        /// Lists distinct day numbers newest first and counts the syncs of the one at position
        /// index. Index 0 (or below) adds no LIMIT and First() takes the newest day; index 2 adds
        /// "LIMIT 1 OFFSET 2" and takes the third newest.
        /// </summary>
        public virtual int GetNumberOfSyncsInDayAtIndex(long index)
        {
            int numSyncsInDay = 0;
            otString dayPred = otString.StringWithFormat("((cast(%1$@ as integer) + %2$d) / 86400)", "timestamp", otDevice.Instance().GetCurrentTimeZoneOffsetInSeconds());
            otMutableString distinctDayQuery = otMutableString.MutableStringWithFormat("SELECT DISTINCT %1$@ FROM %2$@ ORDER BY %3$@ DESC", dayPred.ToPlatformString(), "__3a_sync_log__", dayPred.ToPlatformString());
            if (index > 0)
            {
                distinctDayQuery.AppendFormat(" LIMIT 1 OFFSET %1$lli", index);
            }
            ISQLCursor distinctDayCursor = mAccessor.CreateCursorFromQuery(distinctDayQuery.ToOTString());
            if ((distinctDayCursor != null) && (distinctDayCursor.First()))
            {
                long currDay = distinctDayCursor.GetInt64AtCol(0);
                numSyncsInDay = GetNumberOfSyncsInDay(currDay);
            }
            distinctDayCursor = null;
            return numSyncsInDay;
        }

        /// <summary>
        /// day is a position among distinct days, newest first, and index a position among that
        /// day's syncs, newest first. Returns a cursor over full sync-log rows, or null when no day
        /// exists at that position. With index 0 no LIMIT is added, so the cursor covers every sync
        /// of the day in descending timestamp order.
        /// </summary>
        public virtual ISQLCursor CreateCursorWithSyncAtIndexInDay(long day, long index)
        {
            ISQLCursor syncCursor = null;
            otString dayPred = otString.StringWithFormat("((cast(%1$@ as integer) + %2$d) / 86400)", "timestamp", otDevice.Instance().GetCurrentTimeZoneOffsetInSeconds());
            otMutableString distinctDayQuery = otMutableString.MutableStringWithFormat("SELECT DISTINCT %1$@ FROM %2$@ ORDER BY %3$@ DESC", dayPred.ToPlatformString(), "__3a_sync_log__", dayPred.ToPlatformString());
            if (day > 0)
            {
                distinctDayQuery.AppendFormat(" LIMIT 1 OFFSET %1$lli", day);
            }
            ISQLCursor distinctDayCursor = mAccessor.CreateCursorFromQuery(distinctDayQuery.ToOTString());
            if ((distinctDayCursor != null) && (distinctDayCursor.First()))
            {
                long currDay = distinctDayCursor.GetInt64AtCol(0);
                distinctDayQuery = otMutableString.CreateMutableString();
                distinctDayQuery.Append("SELECT ", -1);
                // The character overload appends "*", selecting every sync-log column.
                distinctDayQuery.Append('*');
                distinctDayQuery.AppendFormat(" FROM %1$@ WHERE %2$@ = %3$lli ORDER BY %4$@ DESC", "__3a_sync_log__", dayPred.ToPlatformString(), currDay, "timestamp");
                if (index > 0)
                {
                    distinctDayQuery.AppendFormat(" LIMIT 1 OFFSET %1$lli", index);
                }

                syncCursor = mAccessor.CreateCursorFromQuery(distinctDayQuery.ToOTString());
            }

            distinctDayCursor = null;
            return syncCursor;
        }

        /// <summary>
        /// Counts rows in the sync-log info table whose sync_log_id equals syncID; returns 0 when
        /// no cursor comes back.
        /// </summary>
        public virtual int GetNumberOfEventsInSync(long syncID)
        {
            int numEventsInSync = 0;
            otMutableString countColString = otMutableString.CreateMutableString();
            countColString.Append('*');
            otString query = otString.StringWithFormat("SELECT COUNT(%1$@) FROM %2$@ WHERE %3$@ = %4$lli",
                countColString.ToPlatformString(), "__3b_sync_log_info__", "sync_log_id", syncID);
            ISQLCursor cursor = mAccessor.CreateCursorFromQuery(query);
            if ((cursor != null) && (cursor.First()))
            {
                numEventsInSync = (int)cursor.GetInt64AtCol(0);
            }
            cursor = null;
            return numEventsInSync;
        }

        /// <summary>
        /// Returns a cursor over a sync's events, newest event timestamp first. A positive index
        /// limits it to the one event at that offset; index 0 leaves every event in the cursor.
        /// </summary>
        public virtual ISQLCursor CreateCursorWithSyncEventAtIndexInSync(long syncID, long index)
        {
            otMutableString retString = otMutableString.CreateMutableString();
            retString.Append('*');
            otMutableString query = otMutableString.MutableStringWithFormat("SELECT %1$@ FROM %2$@ WHERE %3$@ = %4$lli ORDER BY %5$@ DESC",
                retString.ToPlatformString(), "__3b_sync_log_info__", "sync_log_id", syncID, "event_timestamp");
            if (index > 0)
            {
                query.AppendFormat(" LIMIT 1 OFFSET %1$lli", index);
            }
            return mAccessor.CreateCursorFromQuery(query.ToOTString());
        }

        /// <summary>
        /// Chains the persistent hash of the left id into the hash of the right id, so swapping the
        /// arguments gives a different value; callers must order the ids the same way each time for
        /// a pair to map to one row id.
        /// </summary>
        private long getManyToManyRowIdForRowIds(long leftRelationship, long rightRelationship)
        {
            long rowIdHash = GeneralHashFunctions.GetPersistentHash(leftRelationship);
            rowIdHash = GeneralHashFunctions.GetPersistentHash(rightRelationship, rowIdHash);
            return rowIdHash;
        }

        /// <summary>
        /// Finds a relationship from managedData0's table to managedData1's table whose inverse
        /// points back, and links the two objects. For a many-to-many pair it inserts or revives a
        /// mapping row and stops; for a one-to-many pair it writes the "one" object's id into the
        /// "many" object's foreign column and keeps scanning relationships. Returns true when the
        /// last link written succeeded.
        /// </summary>
        public virtual bool AssociateManagedDataWithManagedData(otManagedData managedData0, otManagedData managedData1)
        {
            bool success = false;
            if ((mModel != null) && (mAccessor != null) && (managedData0 != null) && (managedData1 != null))
            {
                otString tableName0 = managedData0.GetTableName();
                otString tableName1 = managedData1.GetTableName();
                otTableModel tableModel0 = mModel.GetTableModel(tableName0);
                otTableModel tableModel1 = mModel.GetTableModel(tableName1);

                if ((tableModel0 != null) && (tableModel1 != null))
                {
                    otArray<otTableModelRelationship> relationships = tableModel0.GetAllRelationships();
                    if (relationships != null)
                    {
                        for (int relCtr = 0; relCtr < relationships.Length(); ++relCtr)
                        {
                            otTableModelRelationship currRel = relationships.GetAt(relCtr);
                            otTableModel dest = (currRel != null) ? currRel.GetDestinationTable() : null;
                            if ((dest != null) && (tableName1.Equals(dest.GetTableName(), true)))
                            {
                                otTableModelRelationship inverseRel = currRel.GetInverseRelationship();
                                if ((inverseRel != null) && inverseRel.GetDestinationTable() != null && tableName0.Equals(inverseRel.GetDestinationTable().GetTableName(), true))
                                {
                                    if (inverseRel.IsManyToMany())
                                    {
                                        otString mapTableName = currRel.GetToManyInverseMappingTableName();

                                        // Runs before the insert so that stray rows for this pair
                                        // are removed and the hash-id row is in place before the
                                        // existence check.
                                        fixupAndLogAnyBadMappingDataForAssociationBetween(managedData0.GetTableName(), managedData0.GetObjectId(), managedData1.GetTableName(), managedData1.GetObjectId());

                                        long mapLeftIuid = managedData0.GetObjectId();
                                        long mapRightIuid = managedData1.GetObjectId();
                                        otString mappingColOfFirstTable = currRel.GetToManyAndInverseMappingTableIdColName();
                                        otString mappingColOfSecondTable = inverseRel.GetToManyAndInverseMappingTableIdColName();
                                        // Ids are ordered by table name: with managedData0 in
                                        // "tags" and managedData1 in "posts", "posts" compares
                                        // lower, so the posts id goes in the left column, keeping
                                        // the hash id stable for the pair.
                                        if (managedData1.GetTableName().Compare(managedData0.GetTableName()) < 0)
                                        {
                                            mapLeftIuid = managedData1.GetObjectId();
                                            mapRightIuid = managedData0.GetObjectId();
                                            mappingColOfFirstTable = inverseRel.GetToManyAndInverseMappingTableIdColName();
                                            mappingColOfSecondTable = currRel.GetToManyAndInverseMappingTableIdColName();
                                        }
                                        otSQLContentValues rowValues = new otSQLContentValues();
                                        rowValues.AppendInt64Value(mappingColOfFirstTable, mapLeftIuid);
                                        rowValues.AppendInt64Value(mappingColOfSecondTable, mapRightIuid);
                                        long mappingRowId = getManyToManyRowIdForRowIds(mapLeftIuid, mapRightIuid);
                                        rowValues.AppendInt64Value("id", mappingRowId);

                                        mAccessor.BeginSQLTransaction();
                                        bool insert = true;
                                        otMutableString query = otMutableString.CreateMutableString("SELECT ");
                                        query.Append("syncable_item_id", -1);
                                        query.Append(" FROM ", -1);
                                        query.Append(mapTableName, -1);
                                        query.Append(" WHERE rowid == ?", -1);
                                        otSQLArgs args = new otSQLArgs();
                                        args.AddInt64(mappingRowId);
                                        ISQLCursor cursor = mAccessor.CreateCursorFromQueryWithBindArgs(query.ToOTString(), args);
                                        // An existing row with a positive syncable_item_id is
                                        // reused by clearing its delete flag; the flag is cleared
                                        // only when the earlier conditions hold, and a reused row
                                        // skips the insert.
                                        if ((cursor != null) && cursor.First() && (cursor.GetInt64AtCol(0) > 0) && mAccessor.ClearDeleteFlagForObjectRowFromTableWithId(mapTableName, mappingRowId))
                                        {
                                            insert = false;
                                            success = true;
                                        }

                                        // Any return other than -1 from the insert counts as
                                        // success.
                                        if (insert && (mAccessor.AddObjectRowToTableUsingValues(mapTableName, rowValues) != -1))
                                        {
                                            success = true;
                                        }
                                        mAccessor.EndSQLTransaction();
                                        cursor = null;
                                        query = null;
                                        args = null;
                                        rowValues = null;
                                        break;
                                    }
                                    otTableModelRelationship toManyRelationship = null;
                                    otManagedData currToManyData = null;
                                    otManagedData currToOneData = null;
                                    // If authors is one-to-many to books and managedData0 is an
                                    // author, the book in managedData1 gets the author's id in its
                                    // foreign column.
                                    if (currRel.IsOneToMany())
                                    {
                                        toManyRelationship = currRel;
                                        currToManyData = managedData1;
                                        currToOneData = managedData0;
                                    }
                                    else if (inverseRel.IsOneToMany())
                                    {
                                        toManyRelationship = inverseRel;
                                        currToManyData = managedData0;
                                        currToOneData = managedData1;
                                    }
                                    if (toManyRelationship != null)
                                    {
                                        success = PutInt64ForManagedDataAtColumnNamed(currToManyData, toManyRelationship.GetToManyAndInverseMappingTableIdColName(), currToOneData.GetObjectId());
                                        removeObjectFromRowCache(currToManyData);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Reverses AssociateManagedDataWithManagedData. For many-to-many it removes every mapping
        /// row holding both ids in the columns named by the relationship and its inverse, each
        /// removal in its own transaction, so success reflects the last removal and stays false
        /// when no rows match. For one-to-many it clears the foreign column on the "many" object
        /// and evicts its cached row.
        /// </summary>
        public virtual bool DeassociateManagedDataWithManagedData(otManagedData managedData0, otManagedData managedData1)
        {
            bool success = false;
            if ((mModel != null) && (mAccessor != null) && (managedData0 != null) && (managedData1 != null))
            {
                otString tableName0 = managedData0.GetTableName();
                otString tableName1 = managedData1.GetTableName();
                otTableModel tableModel0 = mModel.GetTableModel(tableName0);
                otTableModel tableModel1 = mModel.GetTableModel(tableName1);

                if ((tableModel0 != null) && (tableModel1 != null))
                {
                    otArray<otTableModelRelationship> relationships = tableModel0.GetAllRelationships();
                    if (relationships != null)
                    {
                        for (int relCtr = 0; relCtr < relationships.Length(); ++relCtr)
                        {
                            otTableModelRelationship currRel = relationships.GetAt(relCtr);
                            otTableModel dest = (currRel != null) ? currRel.GetDestinationTable() : null;
                            if ((dest != null) && (tableName1.Equals(dest.GetTableName(), true)))
                            {
                                otTableModelRelationship inverseRel = currRel.GetInverseRelationship();
                                if ((inverseRel != null) && inverseRel.GetDestinationTable() != null && (tableName0.Equals(inverseRel.GetDestinationTable().GetTableName(), true)))
                                {
                                    if (inverseRel.IsManyToMany())
                                    {
                                        otFetchRequest request = new otFetchRequest();
                                        request.SetTableName(currRel.GetToManyInverseMappingTableName());
                                        otMutableString predString = otMutableString.CreateMutableString();
                                        predString.Append(currRel.GetToManyAndInverseMappingTableIdColName(), -1);
                                        predString.Append(" = ? AND ", -1);
                                        predString.Append(inverseRel.GetToManyAndInverseMappingTableIdColName(), -1);
                                        predString.Append(" = ?", -1);
                                        otSQLArgs predArgs = new otSQLArgs();
                                        predArgs.AddInt64(managedData0.GetObjectId());
                                        predArgs.AddInt64(managedData1.GetObjectId());
                                        otFetchPredicate pred = new otFetchPredicate(predString, predArgs);
                                        predArgs = null;
                                        request.SetPredicate(pred);
                                        pred = null;

                                        otArray<otInt64> rels = PerformFetchRequest(request);
                                        request = null;

                                        // A null fetch result, such as when no database is open,
                                        // ends the search with success still false.
                                        if (rels == null)
                                        {
                                            break;
                                        }
                                        int relsLength = rels.Length();
                                        for (int relsCtr = 0; relsCtr < relsLength; ++relsCtr)
                                        {
                                            otInt64 currMappingRow = rels.GetAt(relsCtr);
                                            mAccessor.BeginSQLTransaction();
                                            success = _doRemoveOfItemInTable(currRel.GetToManyInverseMappingTableName(), currMappingRow.GetValue());
                                            mAccessor.EndSQLTransaction();
                                        }
                                        break;
                                    }
                                    otTableModelRelationship toManyRelationship = null;
                                    otManagedData currToManyData = null;
                                    if (currRel.IsOneToMany())
                                    {
                                        toManyRelationship = currRel;
                                        currToManyData = managedData1;
                                    }
                                    else if (inverseRel.IsOneToMany())
                                    {
                                        toManyRelationship = inverseRel;
                                        currToManyData = managedData0;
                                    }
                                    if (toManyRelationship != null)
                                    {
                                        success = ClearValueForManagedDataAtColumnNamed(currToManyData, toManyRelationship.GetToManyAndInverseMappingTableIdColName());
                                        removeObjectFromRowCache(currToManyData);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Silently ignored when the listener is null or no database is open.
        /// </summary>
        public virtual void AddDatabaseListener(ISQLDatabaseChangeListener listener)
        {
            if (listener != null && (mAccessor != null) && (mAccessor.GetDatabase() != null))
            {
                mAccessor.GetDatabase().AddChangeListener(listener);
            }
        }

        /// <summary>
        /// Silently ignored when the listener is null or no database is open.
        /// </summary>
        public virtual void RemoveDatabaseListener(ISQLDatabaseChangeListener listener)
        {
            if (listener != null && (mAccessor != null) && (mAccessor.GetDatabase() != null))
            {
                mAccessor.GetDatabase().RemoveChangeListener(listener);
            }
        }

        /// <summary>
        /// Requires an initialized accessor; calling it before a successful open dereferences a
        /// null accessor.
        /// </summary>
        public virtual bool BeginContextTransaction()
        {
            return mAccessor.BeginSQLTransaction();
        }

        public virtual bool EndContextTransaction()
        {
            return mAccessor.EndSQLTransaction();
        }

        /// <summary>
        /// Only syncable tables carry a deletion marker here; rows of other tables never count as
        /// deleted.
        /// </summary>
        private bool itemHasBeenMarkedForDeletion(long iuid, otString referringTable)
        {
            bool retVal = false;
            if (mAccessor != null && mAccessor.TableIsSyncable(referringTable))
            {
                long delHasHappenedMarker = mAccessor.GetItemsDeletionMarker(iuid, referringTable);
                retVal = (otSQLStatements.SYNC_DELETED_MARKER == delHasHappenedMarker);
            }
            return retVal;
        }
        /// <summary>
        /// Requires an initialized accessor, like the begin and end wrappers.
        /// </summary>
        public virtual void RollbackContextTransaction()
        {
            mAccessor.RollbackSQLTransaction();
        }

        /// <summary>
        /// Looks up the row under the lock of the selected cache and, on a miss, loads it from the
        /// accessor and stores it. The database read happens while the lock is held, so with the
        /// shared cache every context waits on one lock during a load. A row that cannot be loaded
        /// is not cached, so a missing row is queried on every call.
        /// </summary>
        private otSQLRow getRowForItem(otManagedData managedData)
        {
            otSQLRow currRow = null;
            if (managedData != null)
            {
                bool privateCache = mRowCacheType == CACHE_TYPE_PRIVATE;
                otThreadMutex cacheLock = privateCache ? mRowCacheLock : mSharedRowCacheLock;
                otDictionaryCache rowCache = privateCache ? mRowCacheByManagedDataObject : mSharedRowCacheByManagedDataObject;
                lock (cacheLock)
                {
                    currRow = rowCache.GetValueForKey(managedData) as otSQLRow;
                    if (currRow == null)
                    {
                        currRow = mAccessor.GetRowInTableWithId(managedData.GetTableName().ToPlatformString(), managedData.GetObjectId());
                        if (currRow != null)
                        {
                            rowCache.SetValueForKey(managedData, currRow);
                        }
                    }
                }
            }
            return currRow;
        }

        /// <summary>
        /// Returns 0 when the query yields no row or no column; the read runs in its own database
        /// transaction.
        /// </summary>
        public virtual long GetLastSyncTimestamp()
        {
            long lastSyncTimestamp = 0;
            otString lastSyncQuery = otSQLStatements.SELECT_MOST_RECENT_SYNC_TIMESTAMP_STATEMENT();
            otSQLDatabase database = mAccessor.GetDatabase();
            if (database != null && lastSyncQuery != null)
            {
                database.BeginTransaction();
                ISQLCursor cursor = database.CreateCursorFromQuery(lastSyncQuery);
                if ((cursor != null) && (cursor.First()) && (cursor.ColumnAtIndexExists(0)))
                {
                    lastSyncTimestamp = cursor.GetInt64AtCol(0);
                }
                database.EndTransaction();
                cursor = null;
            }
            return lastSyncTimestamp;
        }

        /// <remarks>
        /// Get the last error string result that happened during sync.  If an error has happened with sync.
        /// </remarks>
        /// <returns>The last error description for sync.</returns>
        public virtual otString GetLastErrorString()
        {
            // Finds the id of the sync-log row with the greatest timestamp, then reads column
            // index 4 of its first event flagged as an error. Returns null when there is no sync,
            // no error event, or no database.
            otString lastErrorString = null;

            otSQLDatabase currDB = mAccessor.GetDatabase();
            if (currDB != null)
            {
                otMutableString query = otMutableString.CreateMutableString("SELECT ");
                query.Append("id", -1);
                query.Append(" FROM ", -1);
                query.Append("__3a_sync_log__", -1);
                query.Append(" WHERE ", -1);
                query.Append("timestamp", -1);
                query.Append(" == (SELECT MAX(", -1);
                query.Append("timestamp", -1);
                query.Append(") FROM ", -1);
                query.Append("__3a_sync_log__", -1);
                query.Append(" LIMIT 1)", -1);
                currDB.BeginTransaction();
                ISQLCursor cursor = currDB.CreateCursorFromQuery(query.ToOTString());
                if ((cursor != null) && cursor.First())
                {
                    long lastSyncId = cursor.GetInt64AtCol(0);
                    otMutableString query2 = otMutableString.CreateMutableString("SELECT * FROM ");
                    query2.Append("__3b_sync_log_info__", -1);
                    query2.Append(" WHERE ", -1);
                    query2.Append("sync_log_id", -1);
                    query2.Append(" == ? AND ", -1);
                    query2.Append("event_is_error", -1);
                    query2.Append(" == 1", -1);
                    otSQLArgs args = new otSQLArgs();
                    args.AddInt64(lastSyncId);
                    ISQLCursor eventCursor = currDB.CreateCursorFromQueryWithBindArgs(query2.ToOTString(), args);
                    if ((eventCursor != null) && eventCursor.First())
                    {
                        lastErrorString = eventCursor.GetStringAtCol(4);
                    }
                    args = null;
                    query2 = null;
                    eventCursor = null;
                }
                currDB.EndTransaction();
                query = null;
                cursor = null;
            }

            return lastErrorString;
        }

        /// <remarks>
        /// Get the last error code result that happened during sync.  If an error has happened with sync.
        /// </remarks>
        /// <returns>The last error code from sync.</returns>
        public virtual int GetLastErrorCode()
        {
            // -1 stands for "no sync client", which happens before initialization or after a
            // failed open.
            int lastErrorCode = -1;
            if (mSyncClient != null)
            {
                lastErrorCode = mSyncClient.GetLastErrorCode();
            }
            return lastErrorCode;
        }

        /// <summary>
        /// Registration goes to the coordinator singleton, so the listener is not tied to this
        /// context.
        /// </summary>
        public virtual void AddDatabaseHandleChangeListener(ISyncClientDatabaseHandleChangeEventListener listener)
        {
            otManagedDataPersistentStoreCoordinator.Instance().AddDatabaseHandleChangeListener(listener);
        }

        /// <summary>
        /// Removes the listener from the coordinator singleton.
        /// </summary>
        public virtual void RemoveDatabaseHandleChangeListener(ISyncClientDatabaseHandleChangeEventListener listener)
        {
            otManagedDataPersistentStoreCoordinator.Instance().RemoveDatabaseHandleChangeListener(listener);
        }

        /// <summary>
        /// Reopens the store in newFolder and carries the dirty-listener delegate over to the new
        /// accessor. Returns the result of the reopen; on failure a sync event is logged through
        /// the sync client when one is present.
        /// </summary>
        public virtual bool PersistentStoreWasRelocated(IStorageFolder newFolder)
        {
            // The name is copied first because InitWithPersistentStoreNamed clears
            // mPersistentStoreName before reading its argument.
            otString persistentStoreName = otString.CreateString(mPersistentStoreName);
            otSyncDataAccessor accessor = GetAccessor();
            // The delegate is taken from the old accessor before reinitialization replaces it.
            IManagedDataDirtyListenerDelegate dirtyListenerDelegate = accessor != null ? accessor.GetDirtyDelegate() : null;

            bool success = InitWithPersistentStoreNamed(persistentStoreName, newFolder);
            if (!success)
            {
                otGenericSyncClient syncClient = GetSyncClient();
                if (syncClient != null)
                {
                    syncClient.LogSyncEvent(4100, true, "Unable to locate local datastore for customer id.");
                }
            }
            if (GetAccessor() != null)
            {
                GetAccessor().SetDirtyDelegate(dirtyListenerDelegate);
            }
            persistentStoreName = null;
            return success;
        }

        /// <summary>
        /// Closes only the accessor's database; the sync client stays as it is, and the result is
        /// always true.
        /// </summary>
        public virtual bool PrepareForPersistentStoreRelocation()
        {
            if (mAccessor != null)
            {
                mAccessor.CloseDB();
            }
            return true;
        }

        /// <summary>
        /// Switching to the private cache allocates an empty cache of mPrivateRowCacheSize entries;
        /// switching to any other value drops the private cache. Rows this context already placed
        /// in the shared cache remain there after a switch.
        /// </summary>
        public virtual void SetCacheType(int cacheType)
        {
            lock (mRowCacheLock)
            {
                if (cacheType != mRowCacheType)
                {
                    if (cacheType == CACHE_TYPE_PRIVATE)
                    {
                        mRowCacheByManagedDataObject = null;
                        mRowCacheByManagedDataObject = new otDictionaryCache(mPrivateRowCacheSize);
                    }
                    else
                    {
                        mRowCacheByManagedDataObject = null;
                    }
                    mRowCacheType = cacheType;
                }
            }
        }

        /// <summary>
        /// Has no effect unless the private cache is active, and the size is not even stored
        /// otherwise, so call SetCacheType with CACHE_TYPE_PRIVATE first.
        /// </summary>
        public virtual void SetPrivateCacheSize(int cacheSize)
        {
            lock (mRowCacheLock)
            {
                if (mRowCacheType == CACHE_TYPE_PRIVATE)
                {
                    mPrivateRowCacheSize = cacheSize;
                    mRowCacheByManagedDataObject.SetCacheSize(mPrivateRowCacheSize);
                }
            }
        }

        /// <summary>
        /// Resizes the static shared cache, affecting every context that uses it.
        /// </summary>
        internal static void SetSharedCacheSize(int cacheSize)
        {
            lock (mSharedRowCacheLock)
            {
                mSharedRowCacheByManagedDataObject.SetCacheSize(cacheSize);
            }
        }

    }
}
