/*
 * Builds the data model for the study-guide configuration (sections, section documents, section
 * classes and settings) and hands out one shared manager through Instance. DataModel links
 * sections to documents and to classes with two-way relationships, and keeps the section-side
 * relationships in static fields that the fetch methods use to name the foreign key column. Each
 * create method inserts a row through the managed data context and wraps the new id in the
 * matching object, and each fetch method runs a fetch request and wraps every returned id.
 * GetAllSections reads each stored section's type to choose its subclass, and most subclass
 * constructors rewrite and save the row. When the stored database version is below 2, the
 * section-document table is dropped in the pre-upgrade step.
 */
using System;
using System.Linq;
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;

namespace core.pelteTo.sections
{
    /// <summary>
    /// Process-wide manager for the study-guide configuration data set: sections, their documents
    /// and classes, and settings.
    /// </summary>
    internal class RCUserSectionDataManager : otManagedDataManager
    {
        //Singleton Data
        static otDataModel mDataModel = null;
        /// <summary>
        /// Set by the first call to Instance, and every later call returns the same object.
        /// </summary>
        static RCUserSectionDataManager mInstance = null;
        /// <summary>
        /// Guards the null check and construction in Instance, so only one of several threads
        /// calling at once builds the manager.
        /// </summary>
        static otThreadMutex mLock = new otThreadMutex();

        /// <summary>
        /// Section-to-documents side of the document pair. It stays null until DataModel runs, and
        /// GetDocumentsForContentSection reads its foreign key column name from it.
        /// </summary>
        static otTableModelRelationship mSectionToDocMapping = null;
        /// <summary>
        /// Section-to-classes side of the class pair. It stays null until DataModel runs, and
        /// GetSectionClassesForContentSection builds its where clause from it.
        /// </summary>
        static otTableModelRelationship mSectionToClassMapping = null;

        //Manager Data
        static int CURRENT_VERSION = 2;
        /// <summary>
        /// Internal data-set name given to the base constructor, paired with the UI name on the
        /// next line.
        /// </summary>
        static string MANAGED_DATA_SET_NAME_WCHAR = "managed_study_guide_config";
        static string MANAGED_DATA_SET_NAME_FOR_UI_WCHAR = "Study Guide Config";

        /// <summary>
        /// The lock covers only creation; the instance is returned after it is released.
        /// </summary>
        public static RCUserSectionDataManager Instance()
        {
            // A thread arriving while another is constructing waits here, then finds mInstance
            // already set and skips construction.
            lock (mLock)
            {
                if (mInstance == null)
                {
                    mInstance = new RCUserSectionDataManager();
                }
            }
            return mInstance;
        }

        /// <summary>
        /// Both data-set names go to the base constructor before the context is prepared.
        /// </summary>
        public RCUserSectionDataManager() : base(MANAGED_DATA_SET_NAME_WCHAR, MANAGED_DATA_SET_NAME_FOR_UI_WCHAR)
        {
            mManagedDataContext = null;
            // Context is cleared first so the base setup creates it.
            InitContextManager(true, false);
        }

        /// <summary>
        /// Also fills mSectionToDocMapping and mSectionToClassMapping, which the fetch methods use
        /// for their where clauses, so this must run before those fetches.
        /// </summary>
        public static otDataModel DataModel()
        {
            // The model is built only once, so the static relationship fields keep the objects
            // created on this first pass.
            if (mDataModel == null)
            {
                //Build The Data Model
                mDataModel = new otDataModel();

                //1. build the individual tables
                otTableModel rcContentSectionTable = RCContentSection.TableModel();
                // Each entity type supplies its own table model, and the relationships below
                // connect these same instances.
                otTableModel rcContentSectionDocTable = RCContentSectionDocument.TableModel();
                otTableModel rcContentSectionClassTable = RCContentSectionClass.TableModel();
                otTableModel rcSettingTable = RCSetting.TableModel();

                //2. Associate RCContentSection <-> RCContentSectionDocument
                mSectionToDocMapping = new otTableModelRelationship(rcContentSectionTable);
                // To-many from the section side: one section can own many document rows.
                mSectionToDocMapping.SetToMany(true);
                mSectionToDocMapping.SetDestinationTable(rcContentSectionDocTable);
                rcContentSectionTable.AddRelationship(mSectionToDocMapping);

                otTableModelRelationship tmrSectionDocument = new otTableModelRelationship(rcContentSectionDocTable);
                // Back side of the pair: each document points to one section, and the delete rule
                // nullifies that link rather than deleting the section.
                tmrSectionDocument.SetToMany(false);
                tmrSectionDocument.SetDestinationTable(rcContentSectionTable);
                tmrSectionDocument.SetInverseRelationship(mSectionToDocMapping);
                // With the nullify rule, deleting a section leaves its document rows in place with
                // an empty link.
                tmrSectionDocument.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_NILLIFY);
                rcContentSectionDocTable.AddRelationship(tmrSectionDocument);

                // Both sides must name each other, which is only possible once the second
                // relationship exists.
                mSectionToDocMapping.SetInverseRelationship(tmrSectionDocument);
                //done

                //3. Associate RCContentSection <-> RCContentSectionClass
                mSectionToClassMapping = new otTableModelRelationship(rcContentSectionTable);
                // One section can own many section-class rows, which is how book-category and
                // location-class sections store their classes.
                mSectionToClassMapping.SetToMany(true);
                mSectionToClassMapping.SetDestinationTable(rcContentSectionClassTable);
                // Here the rule sits on the section side, the opposite of the document pair.
                mSectionToClassMapping.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_NILLIFY);
                rcContentSectionTable.AddRelationship(mSectionToClassMapping);

                otTableModelRelationship tmrSectionClass = new otTableModelRelationship(rcContentSectionClassTable);
                // This back side points to a single section and sets no delete rule of its own.
                tmrSectionClass.SetToMany(false);
                tmrSectionClass.SetDestinationTable(rcContentSectionTable);
                tmrSectionClass.SetInverseRelationship(mSectionToClassMapping);
                rcContentSectionClassTable.AddRelationship(tmrSectionClass);

                mSectionToClassMapping.SetInverseRelationship(tmrSectionClass);
                //done

                //4. add the tables to the model
                mDataModel.AddTable(rcContentSectionDocTable);
                mDataModel.AddTable(rcContentSectionTable);
                mDataModel.AddTable(rcContentSectionClassTable);
                mDataModel.AddTable(rcSettingTable);
            }
            return mDataModel;
        }

        /// <summary>
        /// Returns true to let the upgrade continue.
        /// </summary>
        protected override bool performUpgradePreDataManager()
        {
            bool retVal = false;

            //if we're versioning RCContentSectionDoc, delete table if exists.
            if (this.GetCurrentDatabaseVersion() < 2)
            {
                // The placeholders are positional: %1$@ takes the first argument and so on. This
                // removes rows in the dirty-items table whose referring_table names the
                // section-document table, so none refer to the dropped table.
                otString cleanup = otString.CreateStringWithFormat("DELETE FROM %1$@ WHERE %2$@ = '%3$@'", "__1_dirty_items__", "referring_table", RCContentSectionDocument.TableName().ToPlatformString());
                otString sql = otString.CreateStringWithFormat("DROP TABLE IF EXISTS %1$@", RCContentSectionDocument.TableName().ToPlatformString());
                // The drop and the cleanup run together inside one SQL transaction.
                mManagedDataContext.GetAccessor().BeginSQLTransaction();
                mManagedDataContext.GetAccessor().ExecuteSQLStatement(sql);
                mManagedDataContext.GetAccessor().ExecuteSQLStatement(cleanup);
                mManagedDataContext.GetAccessor().EndSQLTransaction();
                // After the transaction, the accessor's list of known tables is reset because the
                // document table no longer exists.
                mManagedDataContext.GetAccessor().ResetKnownTables();

                cleanup = null;
                sql = null;
            }

            // retVal is never set, so this always reports success.
            return !retVal;
        }

        /// <summary>
        /// No work is needed after the data manager is set up, so this reports success.
        /// </summary>
        protected override bool performUpgradePostDataManager()
        {
            return (true);
        }

        public override otDataModel GetDataModel()
        {
            return DataModel();
        }

        /// <summary>
        /// Compared with GetCurrentDatabaseVersion, for example in the pre-upgrade step, where a
        /// stored version of 1 is below 2 and triggers the drop.
        /// </summary>
        public override int GetExpectedVersion()
        {
            return CURRENT_VERSION;
        }

        /// <summary>
        /// Uses the caller's id instead of a generated one; returns null when there is no context
        /// or the insert fails, for example on a duplicate identifier.
        /// </summary>
        public virtual RCSetting CreateNewSetting(long udid, string settingIdentifier)
        {
            RCSetting retVal = null;

            if (mManagedDataContext != null)
            {
                // The new row holds only the identifier string; its value is set later through the
                // returned RCSetting.
                otSQLContentValues values = new otSQLContentValues();
                values.AppendStringValue(RCSetting.RC_SETTINGS_ID_TYPE_COL_WCHAR, settingIdentifier);
                // A setting object is created only when the insert reports true; otherwise retVal
                // stays null.
                if (mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(udid, RCSetting.TableName(), values) == true)
                {
                    retVal = new RCSetting(udid, this);
                }
                values = null;
            }

            return retVal;
        }

        public virtual RCSetting GetSettingsForIdentifier(string settingIdentifier)
        {
            // mManagedDataContext is used here without a null check, so the context must exist
            // before this is called.
            otFetchRequest fetchReq = new otFetchRequest();
            fetchReq.SetTableName(RCSetting.TableName());
            otMutableString predicateText = otMutableString.CreateMutableString();
            // The predicate reads column = "identifier". For example, identifier rescan gives the
            // column name, then = "rescan".
            predicateText.Append(RCSetting.RC_SETTINGS_ID_TYPE_COL_WCHAR, -1);
            predicateText.Append(" = \"", -1);
            // The identifier is placed inside double quotes in the predicate, so embedded quotes
            // are doubled: a"b becomes "a""b".
            predicateText.Append(settingIdentifier != null ? settingIdentifier.Replace("\"", "\"\"") : null, -1);
            predicateText.Append("\"", -1);
            otFetchPredicate fetchPred = new otFetchPredicate(predicateText, null);
            fetchReq.SetPredicate(fetchPred);
            // The result holds the ids of matching rows, or null, which is handled below by
            // returning null.
            otArray<otInt64> results = mManagedDataContext.PerformFetchRequest(fetchReq);
            fetchReq = null;
            fetchPred = null;
            RCSetting setting = null;
            if (results != null)
            {
                // Only the first match is used; the unique identifier column allows at most one.
                if (results.Length() > 0)
                {
                    otInt64 setIds = results.GetAt(0);
                    if (setIds != null)
                    {
                        // The row is checked again before it is wrapped.
                        if (mManagedDataContext.ObjectExistsWithIdInTable(setIds.GetValue(), RCSetting.TableName()) == true)
                        {
                            setting = new RCSetting(setIds.GetValue(), this);
                        }
                    }
                }
            }
            return (setting);
        }

        public virtual bool NeedsToDoLibraryScanOnNextConfigurationSetup()
        {
            // Looks up the rescan setting by its fixed identifier and reads its value as a bool.
            RCSetting setting = GetSettingsForIdentifier(RCSetting.RESCAN_LIBRARY_ID_WCHAR);
            // A missing setting means no rescan is needed.
            return (setting != null) && (setting.IsSettingValueAsBool());
        }

        /// <summary>
        /// Inserts a section row with a generated id and wraps it as a book-category section.
        /// </summary>
        public virtual RCContentBookCategorySection CreateNewBookCategorySection()
        {
            RCContentBookCategorySection newSection = null;
            if (mManagedDataContext != null)
            {
                // Generated ids of 0 or less mean the insert failed, and null is returned.
                long id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTable(RCContentSection.TableName());
                if (id > 0)
                {
                    newSection = new RCContentBookCategorySection(id, this);
                    // Book-category sections do not set their own type in the constructor, so it
                    // is set here.
                    newSection.SetSectionType(RCContentSection.CONTENT_SECTION_BOOK_TYPE);
                    // A second save stores the type that was set after construction.
                    newSection.Save();
                }
            }
            return newSection;
        }

        /// <summary>
        /// Entity type and title are not set here; SetEntityTypeForSection sets them later on the
        /// returned section.
        /// </summary>
        public virtual RCContentEntitySection CreateNewEntitySection()
        {
            RCContentEntitySection newSection = null;
            if (mManagedDataContext != null)
            {
                long id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTable(RCContentSection.TableName());
                if (id > 0)
                {
                    // The constructor sets the entity section type and saves, so no extra save is
                    // needed here.
                    newSection = new RCContentEntitySection(id, this);
                }
            }
            return newSection;
        }

        public virtual RCContentLocationClassSection CreateNewLocationTypeSection()
        {
            RCContentLocationClassSection newSection = null;
            if (mManagedDataContext != null)
            {
                long id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTable(RCContentSection.TableName());
                if (id > 0)
                {
                    // The constructor sets the location section type and saves, and leaves the
                    // class cache empty.
                    newSection = new RCContentLocationClassSection(id, this);
                }
            }
            return newSection;
        }

        /// <summary>
        /// The new class row has no section link until AddBookClass or AddContentClass associates
        /// it.
        /// </summary>
        public virtual RCContentSectionClass CreateNewSectionClass()
        {
            RCContentSectionClass newClass = null;
            if (mManagedDataContext != null)
            {
                long id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTable(RCContentSectionClass.TableName());
                if (id > 0)
                {
                    // The class id is still unset; callers call SetClassId and then Save.
                    newClass = new RCContentSectionClass(id, this);
                }
            }
            return newClass;
        }

        public virtual RCContentUserNoteSection CreateNewUserNotesSection()
        {
            RCContentUserNoteSection newSection = null;
            if (mManagedDataContext != null)
            {
                long id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTable(RCContentSection.TableName());
                if (id > 0)
                {
                    // The constructor sets the "My Notes" title and user-note type and saves.
                    newSection = new RCContentUserNoteSection(id, this);
                }
            }
            return newSection;
        }

        public virtual RCContentTagSection CreateNewTagSection()
        {
            RCContentTagSection newSection = null;
            if (mManagedDataContext != null)
            {
                long id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTable(RCContentSection.TableName());
                if (id > 0)
                {
                    // The constructor sets the "Tags" title and tag type and saves.
                    newSection = new RCContentTagSection(id, this);
                }
            }
            return newSection;
        }

        /// <summary>
        /// Returns the class rows whose foreign key column points at this section; an empty array
        /// when nothing matches.
        /// </summary>
        public virtual otArray<otObject> GetSectionClassesForContentSection(RCContentSection section)
        {
            // Finds the section-class rows linked to one section through the class relationship's
            // foreign key.
            otFetchRequest fetchRequest = new otFetchRequest();
            fetchRequest.SetTableName(RCContentSectionClass.TableName());

            otSQLArgs tempArgs = new otSQLArgs();
            // The section id is bound as a parameter instead of being written into the SQL text.
            tempArgs.AddInt64(section.GetObjectId());

            otMutableString whereText = otMutableString.CreateMutableString();
           // This reads mSectionToClassMapping, so DataModel must already have run, or the field
           // is still null.
           whereText.Append((string)mSectionToClassMapping.GetToManyAndInverseMappingTableIdColName(), -1);
            whereText.Append(" = ?", -1);

            otFetchPredicate datePred = new otFetchPredicate(whereText, tempArgs);

            fetchRequest.SetPredicate(datePred);

            // Like the other fetches, this uses the context without a null check.
            otArray<otInt64> ids = mManagedDataContext.PerformFetchRequest(fetchRequest);
            fetchRequest = null;
            tempArgs = null;
            datePred = null;

            otMutableArray<otObject> retVal = new otMutableArray<otObject>();
            if (ids != null)
            {
                for (int i = 0, size = ids.Length(); i < size; i++)
                {
                    // New wrapper objects are built on every call, so callers that want reuse must
                    // cache them, as RCContentLocationClassSection does.
                    RCContentSectionClass newItem = new RCContentSectionClass(ids.GetAt(i).GetValue(), this);
                    retVal.Append((otObject)newItem);
                    newItem = null;

                }
            }

            return retVal;
        }

        /// <summary>
        /// Ordered by the section sort-order column; each row is read once as a plain section to
        /// learn its type, then rebuilt as the matching subclass.
        /// </summary>
        public virtual otMutableArray<otObject> GetAllSections()
        {
            // Loads every section row in the table, with no filter.
            otFetchRequest fetchRequest = new otFetchRequest();
            fetchRequest.SetTableName(RCContentSection.TableName());

            otMutableArray<otString> sortOrder = new otMutableArray<otString>();
            // Sorting uses the section sort-order column as the only descriptor.
            otString sortDesc = otString.CreateString(RCContentSection.SECTION_SORT_ORDER_COL_WCHAR);
            sortOrder.Append(sortDesc);
            fetchRequest.SetSortDescriptors(sortOrder);
            sortOrder = null;
            sortDesc = null;

            otMutableArray<otObject> retVal = new otMutableArray<otObject>();
            otArray<otInt64> ids = mManagedDataContext.PerformFetchRequest(fetchRequest);
            fetchRequest = null;
            if (ids != null)
            {
                for (int i = 0, size = ids.Length(); i < size; i++)
                {
                    otInt64 id = ids.GetAt(i);

                    // A second object is built for the same id just to read the type.
                    RCContentSection section = new RCContentSection(id.GetValue(), this);
                    // The type read from the plain section decides which subclass is built for
                    // this id.
                    long type = section.GetSectionType();

                    // A type that matches none of the five branches is skipped, so the result can
                    // have fewer items than ids. For example, 3 ids with one unknown type give 2
                    // sections.
                    if (type == RCContentSection.CONTENT_SECTION_BOOK_TYPE)
                    {
                        // Unlike the other four subclasses, this constructor neither sets the type
                        // nor saves.
                        RCContentBookCategorySection section1 = new RCContentBookCategorySection(id.GetValue(), this);
                        retVal.Append((otObject)section1);
                    }
                    else if (type == RCContentSection.CONTENT_SECTION_ENTITY_TYPE)
                    {
                        // Building this also rewrites the entity section type and saves the row
                        // again.
                        RCContentEntitySection section1 = new RCContentEntitySection(id.GetValue(), this);
                        retVal.Append((otObject)section1);
                    }
                    else if (type == RCContentSection.CONTENT_SECTION_LOCATION_TYPE)
                    {
                        // Building this also rewrites the location type and saves, with a fresh
                        // empty class cache.
                        RCContentLocationClassSection section1 = new RCContentLocationClassSection(id.GetValue(), this);
                        retVal.Append((otObject)section1);
                    }
                    else if (type == RCContentSection.CONTENT_SECTION_USER_NOTE_TYPE)
                    {
                        RCContentUserNoteSection section1 = new RCContentUserNoteSection(id.GetValue(), this);
                        retVal.Append((otObject)section1);
                    }
                    else if (type == RCContentSection.CONTENT_SECTION_TAG_TYPE)
                    {
                        RCContentTagSection section1 = new RCContentTagSection(id.GetValue(), this);
                        retVal.Append((otObject)section1);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Deletes the document row through the context, and does nothing when there is no context.
        /// </summary>
        public virtual void RemoveSectionDocument(RCContentSectionDocument doc)
        {
            if (mManagedDataContext != null)
            {
                mManagedDataContext.RemoveExistingManagedData(doc);
            }
        }

        /// <summary>
        /// Inserts the document with its product id, enabled flag (1 or 0) and sort index; it is
        /// not linked to a section here, and null is returned on failure.
        /// </summary>
        public virtual RCContentSectionDocument CreateNewSectionDocument(long productId, bool enabled, long sortIndex)
        {
            RCContentSectionDocument newSectionDocument = null;
            if (mManagedDataContext != null)
            {
                otSQLContentValues values = new otSQLContentValues();
                values.AppendInt64Value(RCContentSectionDocument.PRODUCT_ID_WCHAR, productId);
                // The bool is stored as an integer column: true becomes 1 and false becomes 0.
                values.AppendInt64Value(RCContentSectionDocument.PRODUCT_ENABLED_WCHAR, enabled == true ? (long)1 : (long)0);
                values.AppendInt64Value(RCContentSectionDocument.PRODUCT_SORT_INDEX_WCHAR, sortIndex);
                // The insert uses a generated id together with the three values, and the result is
                // checked for an id above 0 below.
                long idx = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(RCContentSectionDocument.TableName(), values);

                if (idx > 0)
                {
                    newSectionDocument = new RCContentSectionDocument(idx, this);
                }
                values = null;
            }
            return newSectionDocument;
        }

        /// <summary>
        /// Finds a section's document rows through the document relationship's foreign key, so
        /// DataModel must have run first.
        /// </summary>
        public virtual otMutableArray<RCContentSectionDocument> GetDocumentsForContentSection(RCContentSection section)
        {
            otFetchRequest fetchRequest = new otFetchRequest();
            fetchRequest.SetTableName(RCContentSectionDocument.TableName());

            otSQLArgs tempArgs = new otSQLArgs();
            tempArgs.AddInt64(section.GetObjectId());

            otMutableString whereText = otMutableString.CreateMutableString();
            // Column name from mSectionToDocMapping, compared with the bound section id.
            whereText.Append((string)mSectionToDocMapping.GetToManyAndInverseMappingTableIdColName(), -1);
            whereText.Append(" = ?", -1);

            otFetchPredicate datePred = new otFetchPredicate(whereText, tempArgs);

            fetchRequest.SetPredicate(datePred);

            // Documents come back ordered by their sort index.
            otMutableArray<otString> sortOrder = new otMutableArray<otString>();
            otString sortDesc = otString.CreateString(RCContentSectionDocument.PRODUCT_SORT_INDEX_WCHAR);
            sortOrder.Append(sortDesc);
            fetchRequest.SetSortDescriptors(sortOrder);
            sortOrder = null;
            sortDesc = null;

            otArray<otInt64> ids = mManagedDataContext.PerformFetchRequest(fetchRequest);
            fetchRequest = null;
            tempArgs = null;
            datePred = null;

            otMutableArray<RCContentSectionDocument> retVal = new otMutableArray<RCContentSectionDocument>();
            if (ids != null)
            {
                for (int i = 0, size = ids.Length(); i < size; i++)
                {
                    // Each id is wrapped in a new document object that is linked to this manager.
                    RCContentSectionDocument newDoc = new RCContentSectionDocument(ids.GetAt(i).GetValue(), this);

                    retVal.Append(newDoc);
                    newDoc = null;

                }
            }

            return retVal;
        }
    }
}
