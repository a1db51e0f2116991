using core.talleVia.exception;
using core.talleVia.types;
using core.talleVia.util;
using core.otData.syncservice;
using core.otData.managedData;

namespace core.otData.managedData
{
    using otException = core.talleVia.exception.otException;
using otArgumentException = core.talleVia.exception.otArgumentException;
using otArgumentNullException = core.talleVia.exception.otArgumentNullException;
using otObject = core.talleVia.prideDexs.otObject;
using otString = core.talleVia.types.otString;
using otSyncDependencyGraph = core.otData.syncservice.otSyncDependencyGraph;

    /// <summary>
    /// <para>Container class for containing model meta-data about a Table.</para>
    /// </summary>
    internal class otTableModel : otObject
    {
        private void convHelper() { }

        /// <summary>
        /// <para>Create a new otTableModel object and initialize it with an empty list
        /// of Attributes and Relationships and a specified Table Name.</para>
        /// <para>You will want to then go-on to add one or more Attributes and Relationships
        /// to the new Table Model.</para>
        /// </summary>
        /// <param name="tableName">Specifies the name to use for the SQLite database table.</param>
        public otTableModel(string tableName) {
            // Tables are syncable by default, so the name keeps no "zz_" prefix.
            _init(tableName, true);
        }
        
        /// <summary>
        /// <para>Create a new otTableModel object and initialize it with an empty list
        /// of Attributes and Relationships and a specified Table Name. Also specify if it is to
        /// be saved on the server.
        /// </para>
        /// <para>You will want to then go-on to add one or more Attributes and Relationships
        /// to the new Table Model.</para>
        /// </summary>
        /// <param name="tableName">Specifies the name to use for the SQLite database table.</param>
        /// <param name="isSyncable">If true, the table will save remotely on our sync server. If false, the table will be local and prefixed with zz_.</param>
        public otTableModel(string tableName, bool isSyncable) {
            _init(tableName, isSyncable);
        }
        
        /// <summary>
        /// <para>This method should be called by subclasses to perform their initialization code.
        /// </para>
        /// </summary>
        protected virtual void _init(string tableName, bool isSyncable) {
            // Always set if this table is "syncable" or not and call set table name. This will make sure the table name is properly set.
            mIsSyncable = isSyncable;
            // mIsSyncable must be assigned before SetTableName, which reads it to decide on the
            // "zz_" prefix. Clearing mTableName first lets the reference check in SetTableName
            // pass even if the same instance is passed again.
            mTableName = null;
            SetTableName(tableName);
            
            mTableVersion1Attributes = new otMutableArray<otTableModelAttribute>();
            mTableVersion1Relationships = new otMutableArray<otTableModelRelationship>();

            // Entry i of each migration list holds the columns or relationships added in version i
            // + 2; version 1 lives in the separate version 1 lists.
            mMigrationsAttributes = new otMutableArray<otMutableArray<otTableModelAttribute>>();
            mMigrationsRelationships = new otMutableArray<otMutableArray<otTableModelRelationship>>();

            // Init the dependency graph node for this table.
            mDepGraphNode = new otSyncDependencyGraph();
            // Runs after SetTableName, so the graph node gets the final name with any "zz_"
            // prefix.
            mDepGraphNode.SetTableName(mTableName);

            // Reset to table version 1 (version 1 has no migrations to execute).
            mAtMigrationVersion = 1;
        }

        /// <summary>
        /// <para>Sets a new table name to use for this SQLite database table.</para>
        /// </summary>
        /// <param name="tableName">Specifies the name to use for the SQLite database table.</param>
        virtual public void SetTableName(string tableName)
        {
            otString tableNameObj = otString.CreateString(tableName);
            SetTableName(tableNameObj);
            tableNameObj = null;
        }
        
        /// <summary>
        /// <para>Sets a new table name to use for this SQLite database table.</para>
        /// </summary>
        /// <param name="tableName">Specifies an otString containing the name to use for the SQLite database table.</param>
        virtual public void SetTableName(otString tableName)
        {
            // Reference comparison against the stored name; for a non-syncable table the stored
            // name is the prefixed copy, so passing it back in adds a second "zz_".
            if ((object)tableName != (object)mTableName)
            {
                mTableName = null;
                // For a non-syncable table "orders", the stored name becomes "zz_orders".
                if (!mIsSyncable)
                {
                    // We add the zz_ to the name to ensure that non-synced tables show up last in the list of tables.
                    mTableName = otString.StringWithFormat("zz_%1$@", tableName.ToPlatformString());
                }
                else
                {
                    mTableName = tableName;
                }
            }
        }

        /// <summary>
        /// <para>Returns true if the table is syncable (actually being saved for sync later), otherwise false if the table is just a normal table which will not be saved.</para>
        /// </summary>
        virtual public bool IsSyncable()
        {
            return mIsSyncable;
        }
        
        /// <summary>
        /// <para>Adds an otTableModelAttribute to this table object, at the
        /// current migration version.</para>
        /// </summary>
        /// <param name="attribute">A non-null reference to the otTableModelAttribute to add to this table.</param>
        virtual public void AddAttribute(otTableModelAttribute attribute)
        {
            // A version below 1 matches neither branch, so the attribute is silently dropped.
            if (mAtMigrationVersion == 1) {
                AddAttributeToTableVersion1(attribute);
            }
            else if(mAtMigrationVersion > 1){
                AddAttributeToCurrentMigrationVersion(attribute);
            }
        }

        protected virtual void AddAttributeToTableVersion1(otTableModelAttribute attribute) {
            // Version 1 columns can no longer be added once any migration version has been
            // started.
            if (mMigrationsAttributes.Length() > 0)
            {
                throw new otException();
            }

            if (attribute == null)
            {
                throw new otArgumentNullException("attribute");
            }

            mTableVersion1Attributes.Append(attribute);
        }

        protected virtual void AddAttributeToCurrentMigrationVersion(otTableModelAttribute attribute) {
            if (attribute == null)
            {
                throw new otArgumentNullException("attribute");
            }

            // Version v maps to migration slot v - 2; StartMigrationVersion must have padded the
            // list first.
            otMutableArray<otTableModelAttribute> currentMigrationAttributes = mMigrationsAttributes.GetAt(mAtMigrationVersion - 2);
            if (currentMigrationAttributes != null)
            {
                currentMigrationAttributes.Append(attribute);
            }
            else
            {
                throw new otException();
            }
        }
        
        /// <summary>
        /// <para>Adds an otTableModelRelationship to this table object, at the
        /// current migration version.</para>
        /// </summary>
        /// <param name="relationship">A non-null reference to the otTableModelRelationship to add to this table.</param>
        virtual public void AddRelationship(otTableModelRelationship relationship)
        {
            // A version below 1 silently drops the relationship. Unlike attributes, version 1
            // relationships may still be added after migrations exist.
            if (mAtMigrationVersion == 1) {
                AddRelationshipToTableVersion1(relationship);
            }
            else if(mAtMigrationVersion > 1){
                AddRelationshipToCurrentMigrationVersion(relationship);
            }
        }

        protected virtual void AddRelationshipToTableVersion1(otTableModelRelationship relationship) {
            if (relationship == null)
            {
                throw new otArgumentNullException("relationship");
            }

            mTableVersion1Relationships.Append(relationship);
        }

        protected virtual void AddRelationshipToCurrentMigrationVersion(otTableModelRelationship relationship) {
            if (relationship == null)
            {
                throw new otArgumentNullException("relationship");
            }

            otMutableArray<otTableModelRelationship> currentMigrationRelationships = mMigrationsRelationships.GetAt(mAtMigrationVersion - 2);
            if (currentMigrationRelationships != null)
            {
                currentMigrationRelationships.Append(relationship);
            }
            else
            {
                throw new otException();
            }
        }
        
        /// <summary>
        /// <para>Retrieves the SQLite Database table name from this table object.</para>
        /// </summary>
        /// <returns>An otString containing this SQLite Database table name.</returns>
        virtual public otString GetTableName()
        {
            return mTableName;
        }
        
        virtual public otArray<otTableModelAttribute> GetAllAttributes()
        {
            otMutableArray<otTableModelAttribute> returned = null;
            // With migrations, this returns a new list in version order; without them, it returns
            // the live version 1 list itself.
            if (mMigrationsAttributes.Length() > 0)
            {
                returned = new otMutableArray<otTableModelAttribute>();

                // Copy all attributtes from the table version 1.
                returned.AppendArrayContents(mTableVersion1Attributes);

                // Now get the rest from each migration version, copying their attributes to build up our return object.
                int limit = mMigrationsAttributes.Length();
                for (int i = 0; i < limit; i++)
                {
                    otMutableArray<otTableModelAttribute> versionAttributes = mMigrationsAttributes.GetAt(i);
                    if (versionAttributes != null)
                    {
                        returned.AppendArrayContents(versionAttributes);
                    }
                }
            }
            else
            {
                returned = mTableVersion1Attributes;
            }

            return returned;
        }

        virtual public otArray<otTableModelAttribute> GetAttributesForTableVersion1()
        {
            return mTableVersion1Attributes;
        }

        virtual public otArray<otTableModelAttribute> GetMigrationAttributesAtTableVersion(int version)
        {
            otMutableArray<otTableModelAttribute> returned = null;
            // Valid versions are 2 through GetMigrationCount() + 1; anything else throws,
            // including version 1.
            if (version > 1 && (version - 2) < mMigrationsAttributes.Length())
            {
                returned = mMigrationsAttributes.GetAt(version - 2);
            }
            else {
                throw new otArgumentException("version", "was outside of the expected range");
            }
            
            return returned;
        }


        virtual public otArray<otTableModelRelationship> GetAllRelationships()
        {
            otMutableArray<otTableModelRelationship> returned = null;
            // As with attributes, a new combined list is built only when migrations exist;
            // otherwise the live version 1 list is returned.
            if (mMigrationsRelationships.Length() > 0)
            {
                returned = new otMutableArray<otTableModelRelationship>();

                // Copy all relationships from the table version 1.
                returned.AppendArrayContents(mTableVersion1Relationships);

                // Now get the rest from each migration version, copying their relationships to build up our return object.
                int limit = mMigrationsRelationships.Length();
                for (int i = 0; i < limit; i++)
                {
                    otMutableArray<otTableModelRelationship> versionRelationships = mMigrationsRelationships.GetAt(i);
                    if (versionRelationships != null)
                    {
                        returned.AppendArrayContents(versionRelationships);
                    }
                }
            }
            else
            {
                returned = mTableVersion1Relationships;
            }

            return returned;
        }

        virtual public otArray<otTableModelRelationship> GetRelationshipsForTableVersion1()
        {
            return mTableVersion1Relationships;
        }

        virtual public otArray<otTableModelRelationship> GetMigrationRelationshipsAtTableVersion(int version)
        {
            otMutableArray<otTableModelRelationship> returned = null;
            if (version > 1 && (version - 2) < mMigrationsRelationships.Length())
            {
                returned = mMigrationsRelationships.GetAt(version - 2);
            }
            else {
                throw new otArgumentException("version", "was outside of the expected range");
            }
            
            return returned;
        }

        virtual public otSyncDependencyGraph GetDependencyGraphNode()
        {
            return mDepGraphNode;
        }

        /// <summary>
        /// Counts only attribute migration slots; the relationship list is padded in step, so both
        /// lengths match.
        /// </summary>
        virtual public int GetMigrationCount()
        {
            return mMigrationsAttributes.Length();
        }

        virtual public void ResetMigrationVersion() {
            StartMigrationVersion(1);
        }

        virtual public void StartMigrationVersion(int version) {
            // Starting version v adds empty slots until there are v - 1 of them. For example,
            // jumping from 1 to 4 creates slots for versions 2, 3 and 4. Moving back never removes
            // any slots.
            if (version != mAtMigrationVersion) {
                mAtMigrationVersion = version;

                // Pad the migration arrays.
                if (mAtMigrationVersion > 1) {
                    while ((mAtMigrationVersion - 1) > mMigrationsAttributes.Length()) {
                        otMutableArray<otTableModelAttribute> migrationAttribute = new otMutableArray<otTableModelAttribute>();
                        mMigrationsAttributes.Append(migrationAttribute);
                        
                        otMutableArray<otTableModelRelationship> migrationRelationship = new otMutableArray<otTableModelRelationship>();
                        mMigrationsRelationships.Append(migrationRelationship);
                    }
                }
            }
        }
        
        /// <summary>
        /// <para>In the tool that generates the model classes this is the table name to
        /// use in the SQLite database.</para>
        /// </summary>
        protected otString mTableName;
        
        /// <summary>
        /// <para>In the tool that generates the model this is the list of table attributes.</para>
        /// </summary>
        protected otMutableArray<otTableModelAttribute> mTableVersion1Attributes;
        
        /// <summary>
        /// <para>In the tool that generates the model this is the list of table relationship columns.</para>
        /// </summary>
        protected otMutableArray<otTableModelRelationship> mTableVersion1Relationships;

        protected otMutableArray<otMutableArray<otTableModelAttribute>> mMigrationsAttributes;
        protected otMutableArray<otMutableArray<otTableModelRelationship>> mMigrationsRelationships;

        /// <summary>
        /// <para>In the tool that generates the model this is the node that contains
        /// all of this table's relationships to other tables for the purpose of
        /// sychronizing.</para>
        /// </summary>
        protected otSyncDependencyGraph mDepGraphNode;
        
        /// <summary>
        /// <para>In the tool that generates the model this if set to false 
        /// this table will be prefixed with zz_.</para>
        /// </summary>
        protected bool mIsSyncable;

        protected int mAtMigrationVersion;
    }
}
