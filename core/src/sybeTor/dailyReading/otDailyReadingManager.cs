using System;
using System.Collections.Generic;
using core.otData.managedData;
using core.otData.sql;
using core.otData.syncservice;
using core.pelmeTia;
using core.sybeTor.dailyReading.readingTemplateAssignment;
using core.sybeTor.dailyReading.readingTemplate;
using core.sybeTor.dailyReading.templateParser;
using core.talleVia.application;
using core.talleVia.datasource;
using core.talleVia.file;
using core.talleVia.storage;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.prideDexs;
using core.sybeTor.location;
using core.sybeTor.bibleInfo;
using core.melreTor.webTextView;
using core.sybeTor.library;
using core.sybeTor.ePub;
using core.melreTor.readerSettings;

namespace core.sybeTor.dailyReading
{
    /// <summary>
    /// otDailyReadingManager
    /// </summary>
    class otDailyReadingManager : otManagedDataManager, IDailyReadingManager, otIDataSourceIteratorListener, IDRButtonDelegate
    {
        #region Public Methods
        /// <summary>
        /// Returns a list of all reading templates contained in this application.
        /// </summary>
        /// <returns>A list of all reading templates.</returns>
        IList<core.sybeTor.dailyReading.readingTemplate.windows.IReadingTemplate> IDailyReadingManager.GetAllReadingTemplates()
        {        
            // The items are cast directly to otReadingTemplate, so every installed template must
            // be that concrete type. A null list becomes an empty array, so callers never receive
            // null.
            IList<core.sybeTor.dailyReading.readingTemplate.windows.IReadingTemplate> readingTemplates = GetInstalledTemplates().SafeToList<core.sybeTor.dailyReading.readingTemplate.IReadingTemplate, core.sybeTor.dailyReading.readingTemplate.windows.IReadingTemplate>(delegate(core.sybeTor.dailyReading.readingTemplate.IReadingTemplate x)
                { 
                    return (otReadingTemplate)x;
                }, false);
            if(readingTemplates == null)
            {
                readingTemplates = new core.sybeTor.dailyReading.readingTemplate.windows.IReadingTemplate[] { };
            }
            return readingTemplates;   
        }
        
        /// <summary>
        /// Returns a list of reading plans present on this device.
        /// </summary>
        /// <returns>The list of reading plans.</returns>
        IList<IReadingPlan> IDailyReadingManager.GetAllReadingPlans()
        {   
            return GetReadingPlans().SafeToList<otReadingPlan, IReadingPlan>(false);
        }
        
        /// <summary>
        /// Create a new reading plan.
        /// </summary>
        /// <returns>Returns a new reading plan with the given reading template bound to it.</returns>
        /// <param name="name">The name of the reading plan.</param>
        /// <param name="readingTemplate">The reading template for which to create a plan.</param>
        IReadingPlan IDailyReadingManager.CreateNewReadingPlanForTemplate(string name, core.sybeTor.dailyReading.readingTemplate.windows.IReadingTemplate readingTemplate)
        {
            if(name == null)
            {
                throw new ArgumentNullException("name");
            }
            if(readingTemplate == null)
            {
                throw new ArgumentNullException("readingTemplate");
            }
            if(name.IsNullOrWhiteSpace())
            {
                throw new ArgumentException("A name must be specified", "name");
            }
            // The whitespace check runs after the null checks, so a null name raises
            // ArgumentNullException rather than ArgumentException.
            return otReadingPlan.CreateNewReadingPlanForTemplate((otString)name, (core.sybeTor.dailyReading.readingTemplate.IReadingTemplate)readingTemplate);
        }
        
        /// <summary>
        /// Start reading the specified assignment in the given reading plan.
        /// </summary>
        /// <param name="planId">Plan identifier.</param>
        /// <param name="assignment">Assignment to read.</param>
        void IDailyReadingManager.StartReadingAssignment(long planId, core.sybeTor.dailyReading.readingTemplateAssignment.Windows.IReadingTemplateAssignment assignment)
        {
            StartReadingAssignment(planId, (IReadingTemplateAssignment)assignment);
        }
        
        /// <summary>
        /// Deletes the specified reading plan.
        /// </summary>
        /// <returns><c>true</c>, if the reading plan was deleted, <c>false</c> otherwise.</returns>
        /// <param name="plan">Reading plan to delete.</param>
        bool IDailyReadingManager.DeleteReadingPlan(IReadingPlan plan)
        {
            if(plan == null)
            {
                throw new ArgumentNullException("plan");
            }
            return RemoveDailyReadingPlan((otReadingPlan)plan);
        }
        
        /// <summary>
        /// Returns the default reading plan.
        /// </summary>
        /// <returns>The default reading plan.</returns>
        IReadingPlan IDailyReadingManager.GetDefaultReadingPlan()
        {
            return GetDefaultReadingPlan();
        }
        
        /// <summary>
        /// Creates the existing reading plan from id.
        /// </summary>
        /// <returns>The existing reading plan from id.</returns>
        /// <param name="planId">Plan identifier.</param>
        IReadingPlan IDailyReadingManager.CreateExistingReadingPlanFromId(long planId)
        {
            return otReadingPlan.CreateExistingReadingPlanFromId(planId);
        }
        
        /// <summary>
        /// Gets the reading template by id.
        /// </summary>
        /// <returns>The reading template by id.</returns>
        /// <param name="templateId">Template identifier.</param>
        core.sybeTor.dailyReading.readingTemplate.windows.IReadingTemplate IDailyReadingManager.GetReadingTemplateHavingId(long templateId)
        {
            return (core.sybeTor.dailyReading.readingTemplate.windows.IReadingTemplate)GetReadingTemplateHavingId(templateId);
        }
        #endregion
        #region Public Class Methods
        
        internal static string NotifCreatedNewReadingPlan = "NotifCreatedNewReadingPlan";
        internal static string NotifDeletedReadingPlan = "NotifDeletedReadingPlan";
        internal static string NotifReadingTemplatesChanged = "NotifReadingTemplatesChanged";
        #endregion
        #region Internal Methods
        private void convHelper()
        {

        }
        #endregion
        #region Constructors / Finalizers / Factory Methods
        /// <summary>
        /// Returns the otDailyReadingManger singleton instance.
        /// </summary>
        /// <returns>The singleton instance.</returns>
        public static otDailyReadingManager Instance()
        {
            // Creation and sync registration happen under the lock, so concurrent callers share
            // one instance.
            lock (mLock)
            {
                if (mInstance == null)
                {
                    mInstance = new otDailyReadingManager();
                    // The manager registers for sync only when reader setting 1290 is on, and the
                    // setting defaults to on when it is absent.
                    if(otReaderSettings.Instance().GetBoolForId(1290, true))
                        mInstance.RegisterAsSyncable(otManagedDataManager.SYNC_PRIORITY_MEDIUM);
                }
                return mInstance;
            }
        }
        #endregion

        #region Constructors
        
        public otDailyReadingManager() :
            base(otDailyReadingManager.MANAGED_DATA_SET_NAME_WCHAR,
                 otDailyReadingManager.MANAGED_DATA_SET_NAME_FOR_UI_WCHAR)
        {
            InitContextManager(true, true);
            mScanningForTemplates = false;
            mScanningBundle = false;
            mBuildingTemplates = false;
            mGoToDefaultPlan = true;
            mCancelUpdateReadingPlansRequested = false;
            mReadingPlansNeedingUpdate = null;
            mReadingPlans = null;
            mReadingTemplateFiles = null;
            mReadingTemplates = null;
            mActiveReadingTemplateDay = null;
            mActiveReadingPlanId = -1;
            mTemplateScanCheckRequired = true;
            // The schema migrations run in order, from older thresholds to newer ones, on
            // databases whose previous version is older than each threshold.
            if(mPreviousDatabaseVersion < SCHEMA_VERSION_FIRST_ITERATION)
            {
                _dropDeprecatedTables();
            }
            if(mPreviousDatabaseVersion < SCHEMA_VERSION_INTRODUCTION_OF_UPDATED_TEMPLATES)
            {
                _cleanUpDirtyTemplateItems();
            }
            otNotificationCenter.Instance().RegisterObjectForNotification(this, NotifCreatedNewReadingPlan);
            otNotificationCenter.Instance().RegisterObjectForNotification(this, NotifReadingTemplatesChanged);
            // Plan creation, template changes and a finished sync all clear the cached lists.
            otNotificationCenter.Instance().RegisterObjectForNotification(this, "SyncDidFinishOnOtherThread");
        }
        #endregion
        #region Constants
        #region CURRENT_VERSION
        private static readonly int CURRENT_VERSION = SCHEMA_VERSION_INTRODUCTION_OF_UPDATED_TEMPLATES;
        #endregion
        #region ATTACHED_DATABASE_ALIAS_WCHAR
        static internal readonly string ATTACHED_DATABASE_ALIAS_WCHAR = "templateDB";
        #endregion
        #region TEMPLATE_LIST_UPDATED_NOTIFICATION
        static internal readonly string TEMPLATE_LIST_UPDATED_NOTIFICATION = "TEMPLATE_LIST_UPDATED_NOTIFICATION";
        #endregion
        #endregion
        #region Variables
        #region MANAGED_DATA_SET_NAME
        private static readonly string MANAGED_DATA_SET_NAME_WCHAR = "managed_daily_reading";
        #endregion
        #region MANAGED_DATA_SET_NAME_FOR_UI
        private static readonly string MANAGED_DATA_SET_NAME_FOR_UI_WCHAR = "Daily Reading";
        #endregion

        /// <summary>
        /// The template meta data key.
        /// </summary>
        private static readonly string TEMPLATES_SCANNED_META_DATA_KEY = "templates_last_scanned_version";

        /// <summary>
        /// The singleton instance.
        /// </summary>
        private static otDailyReadingManager mInstance = null;

        /// <summary>
        /// The data model.
        /// </summary>
        private static otDataModel mDataModel = null;

        /// <summary>
        /// The singleton lock.
        /// </summary>
        private static otThreadMutex mLock = new otThreadMutex();

        /// <summary>
        /// The scanning for templates flag.
        /// </summary>
        protected bool mScanningForTemplates;

        /// <summary>
        /// The scanning bundle flag.
        /// </summary>
        protected bool mScanningBundle;

        /// <summary>
        /// The building templates flag.
        /// </summary>
        protected bool mBuildingTemplates;

        /// <summary>
        /// The go to default plan flag.
        /// </summary>
        protected bool mGoToDefaultPlan;

        /// <summary>
        /// The template scan check required flag.
        /// </summary>
        protected bool mTemplateScanCheckRequired;

        /// <summary>
        /// The cancel update reading plans requested flag.
        /// </summary>
        protected bool mCancelUpdateReadingPlansRequested;

        /// <summary>
        /// The reading plans needing update.
        /// </summary>
        protected otMutableArray<otReadingPlan> mReadingPlansNeedingUpdate;

        /// <summary>
        /// The reading plans.
        /// </summary>
        protected otMutableArray<otReadingPlan> mReadingPlans;

        /// <summary>
        /// The reading template files.
        /// </summary>
        protected otMutableArray<otReadingTemplateFile> mReadingTemplateFiles;

        /// <summary>
        /// The reading templates.
        /// </summary>
        protected otMutableArray<core.sybeTor.dailyReading.readingTemplate.IReadingTemplate> mReadingTemplates;

        /// <summary>
        /// The active reading plan identifier.
        /// </summary>
        protected long mActiveReadingPlanId;

        /// <summary>
        /// The active reading template day.
        /// </summary>
        protected core.sybeTor.dailyReading.readingTemplateDay.IReadingTemplateDay mActiveReadingTemplateDay;

        /// <summary>
        /// The D r button.
        /// </summary>
        private static otDRButton mDRButton = null;
        #endregion

        #region SCHEMA_VERSIONS

        /// <summary>
        /// First iteration
        /// </summary>
        const int SCHEMA_VERSION_FIRST_ITERATION = 3;

        /// <summary>
        /// introduction of updated templates
        /// 1) This version removes legacy tables that are no longer in use
        /// </summary>
        const int SCHEMA_VERSION_INTRODUCTION_OF_UPDATED_TEMPLATES = 4;


        #endregion


        /// <summary>
        /// Clears the caches.
        /// </summary>
        public virtual void ClearCaches() 
        {
            mReadingPlans = null;
            mReadingTemplateFiles = null;
            mReadingTemplates = null;
        }
        
        /// <summary>
        /// Cleans the dirty template items.
        /// </summary>
        protected virtual void _cleanUpDirtyTemplateItems()
        {
            if(mManagedDataContext != null)
            {
                otSyncDataAccessor accessor = mManagedDataContext.GetAccessor();
                if(accessor != null)
                {
                    var ssb = core.talleVia.types.otMutableString.CreateMutableString("DELETE FROM ");
                    ssb.Append("__1_dirty_items__", -1);
                    ssb.Append(" WHERE ", -1);
                    ssb.Append("referring_table", -1);
                    ssb.Append(" == 'reading_templates'", -1);

                    accessor.BeginSQLTransaction();
                    accessor.ExecuteSQLStatement(ssb.ToOTString());
                    accessor.EndSQLTransaction();
                }
            }
        }  
        
        /// <summary>
        /// _s the drop deprecated tables.
        /// </summary>
        protected virtual void _dropDeprecatedTables()
        {
            if(mManagedDataContext != null)
            {
                otSyncDataAccessor accessor = mManagedDataContext.GetAccessor();
                if(accessor != null)
                {
                    accessor.BeginSQLTransaction();
                    accessor.ExecuteSQLStatement("DROP TABLE IF EXISTS zz_template_days");
                    accessor.ExecuteSQLStatement("DROP TABLE IF EXISTS zz_template_assignments");
                    accessor.ExecuteSQLStatement("DROP TABLE IF EXISTS zz_assignment_locations");
                    accessor.ExecuteSQLStatement("DROP TABLE IF EXISTS zz_reading_template_file_data");

                    // The old library metadata table is renamed to the daily reading name, after
                    // any table that already has that name is dropped, so the rename cannot
                    // collide.
                    if(accessor.TableExists("zz_library_meta_data"))
                    {
                        accessor.ExecuteSQLStatement("DROP TABLE IF EXISTS zz_daily_reading_meta_data");
                        accessor.ExecuteSQLStatement("ALTER TABLE zz_library_meta_data RENAME TO zz_daily_reading_meta_data");
                    }
                    accessor.EndSQLTransaction();
                    // VACUUM runs after the transaction ends. SQLite does not allow VACUUM inside
                    // a transaction.
                    accessor.ExecuteSQLStatement("VACUUM");
                }
            }
        }
        
        /// <summary>
        /// Returns the expected data version.
        /// </summary>
        /// <returns>The expected version.</returns>
        public override int GetExpectedVersion()
        {
            return CURRENT_VERSION;
        }

        /// <summary>
        /// Determines if a scan for reading templates is required.
        /// </summary>
        /// <returns><c>true</c>, if a scan is required <c>false</c> otherwise.</returns>
        public virtual bool TemplateScanRequired()
        {
            // The stored scan version is read only while a check is still pending. Once a check
            // finds the current version, the result stays cached for the rest of the run.
            if(mTemplateScanCheckRequired)
            {
                int templateScannedVersion = -1;
                otSyncDataAccessor accessor = mManagedDataContext.GetAccessor();
                if (accessor != null)
                {
                    accessor.BeginSQLTransaction();
                    var ssb = core.talleVia.types.otMutableString.CreateMutableString("SELECT ");
                    ssb.Append("value", -1);
                    ssb.Append(" FROM ", -1);
                    ssb.Append("__7_metadata__", -1);
                    ssb.Append(" WHERE ", -1);
                    ssb.Append("key", -1);
                    ssb.Append(" == ?", -1);

                    otSQLArgs metaDataKeyArg = new otSQLArgs();
                    metaDataKeyArg.AddString(TEMPLATES_SCANNED_META_DATA_KEY);
                    ISQLCursor cursor = accessor.CreateCursorFromQueryWithBindArgs(ssb.ToOTString(), metaDataKeyArg);
                    if (cursor != null && cursor.First())
                    {
                        templateScannedVersion = (int)cursor.GetInt64AtCol(0);
                    }
                    accessor.EndSQLTransaction();
                }
                // A missing row leaves the value at -1. That never equals CURRENT_VERSION, so a
                // scan is required.
                mTemplateScanCheckRequired = ((templateScannedVersion != CURRENT_VERSION));
            }
            return mTemplateScanCheckRequired;
        }
        
        /// <summary>
        /// Marks a required scan for later when all managed dbs are open.
        /// </summary>
        /// <returns><c>true</c>, if template scan needed was marked, <c>false</c> otherwise.</returns>
        public virtual bool MarkTemplateScanNeeded()
        {
            // Version 0 never equals CURRENT_VERSION, so the next TemplateScanRequired call after
            // a fresh check will request a scan.
            return _setTemplateScanToVersion(0);
        }
        
        /// <summary>
        /// Updates the template scan to version of code if scan completed successfully.
        /// </summary>
        /// <returns><c>true</c>, if template scan to version of code if scan completed successfully, <c>false</c> otherwise.</returns>
        public virtual bool UpdateTemplateScanToCurrentVersion()
        {
            return _setTemplateScanToVersion(CURRENT_VERSION);
        }
        
        /// <summary>
        /// Sets the template scan to version.
        /// </summary>
        /// <returns><c>true</c>, if template scan was set to version, <c>false</c> otherwise.</returns>
        /// <param name="version">Version.</param>
        protected virtual bool _setTemplateScanToVersion(int version)
        {
            bool success = false;
            otSyncDataAccessor accessor = mManagedDataContext.GetAccessor();
            if (accessor != null)
            {
                accessor.BeginSQLTransaction();
                otSQLContentValues values = new otSQLContentValues();
                values.AppendInt64Value("value", version);
                otMutableString whereClause = otMutableString.CreateMutableString(" WHERE ");
                whereClause.Append("key", -1);
                whereClause.Append(" == ? ", -1);

                otSQLArgs whereArgs = new otSQLArgs();
                whereArgs.AddString(TEMPLATES_SCANNED_META_DATA_KEY);
                // Tries to update the existing metadata row first and inserts only when the update
                // changed no rows. This keeps a single row for the key, all inside one
                // transaction.
                if (accessor.Update("__7_metadata__", values, whereClause.ToOTString(), whereArgs) == 1)
                {
                    success = true;
                }
                else
                {
                    otSQLContentValues cvs = new otSQLContentValues();
                    cvs.AppendStringValue("key", TEMPLATES_SCANNED_META_DATA_KEY);
                    cvs.AppendInt64Value("value", version);
                    if (accessor.Insert("__7_metadata__", cvs) != otSQLStatements.INVALID_IUID)
                    {
                        success = true;
                    }
                }
                accessor.EndSQLTransaction();
            }
            // Only a successful write of the current version clears the pending check. Writing 0
            // through MarkTemplateScanNeeded leaves the flag alone.
            if(success && version == CURRENT_VERSION)
            {
                mTemplateScanCheckRequired = false;
            }
            return success;
        }
        
        /// <summary>
        /// Returns the identifiers of all reading plans stored in the data manager (sorted by most recently read).
        /// </summary>
        /// <returns>The reading plan identifiers.</returns>
        public virtual otArray<otInt64> GetReadingPlanIds()
        {
            otFetchRequest fetchRequest = new otFetchRequest(otReadingPlan.TableName());
            otMutableArray<otString> sortDescriptors = new otMutableArray<otString>();
            // Plans are ordered by last read date, newest first.
            otString sortDescriptor = otString.StringWithFormat("%1$@ DESC", otReadingPlan.DATE_LAST_READ_COL_WCHAR);
            sortDescriptors.Append(sortDescriptor);
            fetchRequest.SetSortDescriptors(sortDescriptors);
            return PerformFetchRequest(fetchRequest);
        }
        
        /// <summary>
        /// Returns the available reading plans.
        /// </summary>
        /// <returns>The available reading plans.</returns>
        public virtual otArray<otReadingPlan> GetReadingPlans()
        {
            // Returns null without caching when the id fetch fails, so the next call tries again.
            if(mReadingPlans == null)
            {
                otArray<otInt64> ids = GetReadingPlanIds();
                if(ids == null)
                {
                    return mReadingPlans;
                }
                mReadingPlans = new otMutableArray<otReadingPlan>();
                for(int i = 0; i < ids.Length(); i++)
                {
                    otInt64 dataId = ids.GetAt(i);
                    if(dataId != null)
                    {
                        otReadingPlan plan = otReadingPlan.CreateExistingReadingPlanFromId(dataId.GetValue());
                        mReadingPlans.Append(plan);
                    }
                }
            }
            return mReadingPlans;
        }
        
        /// <summary>
        /// Gets the reading template file identifiers.
        /// </summary>
        /// <returns>The reading template file dentifiers.</returns>
        public virtual otArray<otInt64> GetReadingTemplateFileIds()
        {
            otFetchRequest fetchRequest = new otFetchRequest(otReadingTemplateFile.TableName());
            return PerformFetchRequest(fetchRequest);
        }
        
        /// <summary>
        /// Returns a list of currently installed reading templates.
        /// </summary>
        /// <returns>The reading template files.</returns>
        public virtual otArray<otReadingTemplateFile> GetReadingTemplateFiles()
        {
            if(mReadingTemplateFiles == null)
            {
                // A pending scan runs before the file list is built, so newly found templates are
                // included.
                if(TemplateScanRequired())
                {
                    ScanForTemplates();
                }
                otArray<otInt64> ids = GetReadingTemplateFileIds();
                if(ids == null)
                {
                    return mReadingTemplateFiles;
                }
                mReadingTemplateFiles = new otMutableArray<otReadingTemplateFile>();
                for(int i = 0; i < ids.Length(); i++)
                {
                    otInt64 dataId = ids.GetAt(i);
                    if(dataId != null)
                    {
                        long templateId = dataId.GetValue();
                        otReadingTemplateFile file = otReadingTemplateFile.CreateExistingReadingTemplateFileForTemplateIdWithManager(this, templateId);
                        if(file != null)
                        {
                            mReadingTemplateFiles.Append(file);
                        }
                    }
                }
            }
            return mReadingTemplateFiles;
        }
        
        /// <summary>
        /// Returns a list of currently installed reading templates.
        /// </summary>
        /// <returns>The installed templates.</returns>
        public virtual otArray<core.sybeTor.dailyReading.readingTemplate.IReadingTemplate> GetInstalledTemplates()
        {
            if(mReadingTemplates == null)
            {
                otArray<otReadingTemplateFile> files = GetReadingTemplateFiles();
                if(files == null)
                {
                    return mReadingTemplates;
                }
                mReadingTemplates = new otMutableArray<core.sybeTor.dailyReading.readingTemplate.IReadingTemplate>();
                for(int i = 0; i < files.Length(); i++)
                {
                    otReadingTemplateFile file = files.GetAt(i);
                    // Hidden template files are left out, and the resulting list is sorted.
                    if(file != null && file.IsVisible())
                    {
                        core.sybeTor.dailyReading.readingTemplate.IReadingTemplate template = otReadingTemplate.CreateExistingReadingTemplate(file);
                        if(template != null)
                        {
                            mReadingTemplates.Append(template);
                        }
                    }
                }
                mReadingTemplates.Sort();
            }
            return mReadingTemplates;
        }
        
        /// <summary>
        /// Gets the reading template having the given id.
        /// </summary>
        /// <returns>The reading template with the given id or <c>null</c> if not found.</returns>
        /// <param name="templateId">Template identifier.</param>
        public virtual core.sybeTor.dailyReading.readingTemplate.IReadingTemplate GetReadingTemplateHavingId(long templateId)
        {
            core.sybeTor.dailyReading.readingTemplate.IReadingTemplate result = null;
            otArray<core.sybeTor.dailyReading.readingTemplate.IReadingTemplate> templates = GetInstalledTemplates();
            if(templates != null && templates.Length() > 0)
            {
                for(int i = 0; i < templates.Length(); i++)
                {
                    core.sybeTor.dailyReading.readingTemplate.IReadingTemplate template = templates.GetAt(i);
                    // Linear search over visible templates only. A hidden template's id returns
                    // null.
                    if(template.GetObjectId() == templateId)
                    {
                        result = template;
                        break;
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Reloads the data.
        /// </summary>
        public virtual void ReloadData()
        {
            mReadingPlans = null;
            mReadingTemplateFiles = null;
            mReadingTemplates = null;
        }
        
        /// <summary>
        /// Scans for templates.
        /// </summary>
        public virtual void ScanForTemplates()
        {
            mScanningForTemplates = true;
            _scanForDailyReadingFiles();
            mScanningForTemplates = false;
        }
        
        /// <summary>
        /// Scans for and builds templates from xml.
        /// </summary>
        public virtual void ScanForTemplatesToBuild()
        {
            mBuildingTemplates = true;
            _scanForDailyReadingFiles();
            mBuildingTemplates = false;
        }
        
        /// <summary>
        /// Determines if there are reading plans that need updating.
        /// </summary>
        /// <returns><c>true</c>, If there are reading plans needing update <c>false</c> otherwise.</returns>
        public virtual bool HasReadingPlansNeedingUpdate()
        {
            bool needsUpdate = false;
            otArray<otReadingPlan> plans = GetReadingPlans();
            if(plans == null)
            {
                return needsUpdate;
            }
            bool templatesNeedUpdating = GetReadingPlansNeedUpgrading();
            for(int i = 0; i < plans.Length(); i++)
            {
                otReadingPlan plan = plans.GetAt(i);
                if(plan != null && !plan.IsComplete())
                {
                    core.sybeTor.dailyReading.readingTemplate.IReadingTemplate template = otReadingTemplate.CreateExistingReadingTemplate(plan.GetReadingTemplateId());
                    if(template != null)
                    {
                        // A plan needs an update when the global upgrade flag is set, or when its
                        // stored template revision differs from the installed template's revision.
                        // Plans that are complete, and plans whose template cannot be loaded, are
                        // skipped.
                        if(templatesNeedUpdating || (template.GetRevisionNumber() != plan.GetTemplateRevisionNumber()))
                        {
                            if(mReadingPlansNeedingUpdate == null)
                            {
                                mReadingPlansNeedingUpdate = new otMutableArray<otReadingPlan>();
                            }
                            mReadingPlansNeedingUpdate.Append(plan);
                            needsUpdate = true;
                        }
                    }
                }
            }
            return needsUpdate;
        }
        
        /// <summary>
        /// Updates the reading plans.
        /// </summary>
        /// <returns>The reading plans.</returns>
        public virtual bool UpdateReadingPlans()
        {
            bool success = false;
            if(HasReadingPlansNeedingUpdate())
            {
                // Checks the cancel flag before each plan, so a cancel request stops the loop
                // between plans, not in the middle of one. mReadingPlansNeedingUpdate is only
                // appended to and never cleared here, so a second call can add the same plans
                // again.
                for(int i = 0; !mCancelUpdateReadingPlansRequested && i < mReadingPlansNeedingUpdate.Length(); i++)
                {
                    otReadingPlan plan = mReadingPlansNeedingUpdate.GetAt(i);
                    // When cleanup or the completion update fails, success is set to true. Despite
                    // its name, this flag records a failure: it stops the revision update for that
                    // plan and for every plan after it, and the method returns false.
                    if(!plan.CleanupPlanData() || !plan.UpdateCompletionStatus())
                    {
                        success = true;
                    }
                    if(!success)
                    {
                        plan.SetTemplateRevisionNumber(plan.GetReadingTemplate().GetRevisionNumber());
                        plan.Save();
                    }
                }
            }
            // The upgrade flag is cleared even after a failed or cancelled update.
            SetReadingPlansNeedUpgrading(false);
            return !success;
        }
        
        /// <summary>
        /// Requests cancellation of a plan update.
        /// </summary>
        /// <param name="cancel">Cancellation flag.</param>
        public virtual void RequestCancelReadingPlanUpdate(bool cancel)
        {
            mCancelUpdateReadingPlansRequested = cancel;
        }
        
        /// <summary>
        /// Scans for daily reading template files.
        /// </summary>
        protected virtual void _scanForDailyReadingFiles()
        {            
            // The bundled install folder is scanned only in template-scan mode, and before the
            // local reading plans folder. Bundled files are first copied into the local folder,
            // and the second pass then registers them. The scan version is stored as current even
            // when no iterator could be created.
            IStorageFolder libraryReadingPlansFolder = otApplicationData.ReadingPlansFolder();
            otIDataSourceIterator iterator = otIDataSourceIterator.CreateInstance();
            if(iterator != null)
            {
                iterator.AddListener(this);
                if(mScanningForTemplates)
                {
                    IStorageFolder installFolder = otApplicationData.Instance().GetInstallFolder();
                    // mScanningBundle makes FoundReadingTemplateFile copy files rather than
                    // install them while the install folder is being walked.
                    mScanningBundle = true;
                    iterator.FindFilesInPath(installFolder, false);
                    mScanningBundle = false;
                }
                iterator.FindFilesInPath(libraryReadingPlansFolder, false);
                iterator.RemoveListener(this);
            }
            UpdateTemplateScanToCurrentVersion();
        }
        
        /// <summary>
        /// Attachs to template database.
        /// </summary>
        /// <returns><c>true</c>, if to template database was attached, <c>false</c> otherwise.</returns>
        /// <param name="dbPath">database path.</param>
        public virtual bool AttachToTemplateDatabase(otString dbPath)
        {
            string escapedPath = dbPath.ToPlatformString();
            if(escapedPath != null)
            {
                // Doubles single quotes so the path stays inside the quoted SQL literal.
                escapedPath = escapedPath.Replace("'", "''");
            }
            otString attachSql = otString.StringWithFormat("ATTACH '%1$@' as %2$@", escapedPath, ATTACHED_DATABASE_ALIAS_WCHAR);
            return GetManagedDataContext().GetAccessor().ExecuteSQLStatement(attachSql);
        }
        
        /// <summary>
        /// Detachs from template database.
        /// </summary>
        /// <returns><c>true</c>, if from template database was detached, <c>false</c> otherwise.</returns>
        public virtual bool DetachFromTemplateDatabase()
        {
            otString detachSql = otString.StringWithFormat("DETACH %1$@", ATTACHED_DATABASE_ALIAS_WCHAR);
            return GetManagedDataContext().GetAccessor().ExecuteSQLStatement(detachSql.ToOTString());
        }
        
        /// <summary>
        /// Determines if the user should be taken to the default reading plan.
        /// </summary>
        /// <returns><c>true</c>, If the default plan should be loaded <c>false</c> otherwise.</returns>
        public virtual bool ShouldGoToDefaultPlan()
        {
            bool shouldGoToDefaultPlan = false;
            if(!HasDefaultReadingPlan())
            {
                return shouldGoToDefaultPlan;
            }
            otReadingPlan defaultPlan = GetDefaultReadingPlan();
            if(defaultPlan == null)
            {
                return shouldGoToDefaultPlan;
            }
            if(!defaultPlan.IsTemplateInstalled())
            {
                return shouldGoToDefaultPlan;
            }
            // The default plan is not opened automatically while its stored revision differs from
            // the installed template's revision, since the plan is still waiting for an update.
            if(defaultPlan.GetTemplateRevisionNumber() != defaultPlan.GetReadingTemplate().GetRevisionNumber())
            {
                return shouldGoToDefaultPlan;
            }
            shouldGoToDefaultPlan = mGoToDefaultPlan;
            return shouldGoToDefaultPlan;
        }
        
        /// <summary>
        /// Sets the go to default plan value.
        /// </summary>
        /// <param name="goToDefaultPlan">Go to default plan.</param>
        public virtual void SetShouldGoToDefaultPlan(bool goToDefaultPlan)
        {
            mGoToDefaultPlan = goToDefaultPlan;
        }
        
        //Meta Data Methods
        
        /// <summary>
        /// Determines if a default reading plan has been selected.
        /// </summary>
        /// <returns><c>true</c>, if the reading plan is default, <c>false</c> otherwise.</returns>
        public virtual bool HasDefaultReadingPlan()
        {
            // Plan id 0 means no default plan. RemoveDailyReadingPlan writes 0 when it deletes the
            // default plan.
            return GetDefaultReadingPlanId() != 0;
        }
        
        /// <summary>
        /// Gets the default reading plan id.
        /// </summary>
        /// <returns>The default reading plan id.</returns>
        public virtual long GetDefaultReadingPlanId()
        {
            long defaultReadingPlanId = 0;
            otDailyReadingMetaData defaultReadingPlanMetaDataObject = GetDailyReadingMetaDataObject(otDailyReadingMetaData.DEFAULT_PLAN_META_DATA_ID);
            if(defaultReadingPlanMetaDataObject == null) 
            {
                return defaultReadingPlanId;
            }   
            defaultReadingPlanId = defaultReadingPlanMetaDataObject.GetMetaDataValueAsInt();            
            return defaultReadingPlanId;
        }
        
        /// <summary>
        /// Gets the default reading plan.
        /// </summary>
        /// <returns>The default reading plan.</returns>
        public virtual otReadingPlan GetDefaultReadingPlan()
        {
            return otReadingPlan.CreateExistingReadingPlanFromId(GetDefaultReadingPlanId());
        }
        
        /// <summary>
        /// Sets the default reading plan.
        /// </summary>
        /// <param name="readingPlanId">Reading plan identifier.</param>
        public virtual void SetDefaultReadingPlan(long readingPlanId) 
        {
            otDailyReadingMetaData defaultReadingPlanMetaDataObject = GetDailyReadingMetaDataObject(otDailyReadingMetaData.DEFAULT_PLAN_META_DATA_ID);
            if(defaultReadingPlanMetaDataObject == null) 
            {
                defaultReadingPlanMetaDataObject = CreateDailyReadingMetaDataObject(otDailyReadingMetaData.DEFAULT_PLAN_META_DATA_ID, 
                                                                            otDailyReadingMetaData.DEFAULT_PLAN_META_DATA_TITLE_WCHAR);
            }
            defaultReadingPlanMetaDataObject.SetMetaDataValueAsInt(readingPlanId);
            defaultReadingPlanMetaDataObject.Save();        
        }
        
        /// <summary>
        /// Determines if the notificatio feature is active.
        /// </summary>
        /// <returns><c>true</c>, if active <c>false</c> otherwise.</returns>
        public virtual bool NotificationsActive()
        {
            bool active = false;
            otDailyReadingMetaData notificationsActiveMetaDataObject = GetDailyReadingMetaDataObject(otDailyReadingMetaData.NOTIFICATIONS_ENABLED_META_DATA_ID);
            if(notificationsActiveMetaDataObject == null) 
            {
                return active;
            }
            // Only the stored value 1 counts as enabled, and a missing row counts as disabled.
            active = (notificationsActiveMetaDataObject.GetMetaDataValueAsInt() == 1);
            return active;
        }
        
        /// <summary>
        /// Determines if reading plans need upgrading.
        /// </summary>
        /// <returns><c>true</c>, If the plans need upgrading <c>false</c> otherwise.</returns>
        public virtual bool GetReadingPlansNeedUpgrading()
        {
            bool needsUpgrade = false;
            otArray<otReadingPlan> plans = GetReadingPlans();
            // With no plans there is nothing to upgrade, so the stored flag is ignored.
            if(plans != null && plans.Length() > 0)
            {
                otDailyReadingMetaData plansNeedUpdatingMetaDataObject = GetDailyReadingMetaDataObject(otDailyReadingMetaData.READING_PLANS_NEED_UPDATING_ID);
                if(plansNeedUpdatingMetaDataObject == null) 
                {
                    return needsUpgrade;
                }
                needsUpgrade = (plansNeedUpdatingMetaDataObject.GetMetaDataValueAsInt() == 1);
            }    
            return needsUpgrade;
        }
        
        /// <summary>
        /// Sets the reading plans need upgrading flag.
        /// </summary>
        /// <param name="needsUpgrading">If set to <c>true</c> needs upgrading.</param>
        public virtual void SetReadingPlansNeedUpgrading(bool needsUpgrading)
        {
            otDailyReadingMetaData plansNeedUpdatingMetaDataObject = GetDailyReadingMetaDataObject(otDailyReadingMetaData.READING_PLANS_NEED_UPDATING_ID);
            if(plansNeedUpdatingMetaDataObject == null) 
            {
                plansNeedUpdatingMetaDataObject = CreateDailyReadingMetaDataObject(otDailyReadingMetaData.READING_PLANS_NEED_UPDATING_ID, 
                                                                                    otDailyReadingMetaData.READING_PLANS_NEED_UPDATING_WCHAR);
            }
            int needsUpgradingInt = (needsUpgrading) ? 1 : 0;
            plansNeedUpdatingMetaDataObject.SetMetaDataValueAsInt(needsUpgradingInt);
            plansNeedUpdatingMetaDataObject.Save();    
        }
        
        /// <summary>
        /// Gets the daily reading meta data object.
        /// </summary>
        /// <returns>The daily reading meta data object.</returns>
        /// <param name="metaDataId">Meta data identifier.</param>
        public virtual otDailyReadingMetaData GetDailyReadingMetaDataObject(long metaDataId)
        {
            otManagedDataContext context = GetManagedDataContext();
            otDailyReadingMetaData dailyReadingMetaDataObject = null;
            if(context.ObjectExistsWithIdInTable(metaDataId, otDailyReadingMetaData.TableName()))
            {
                dailyReadingMetaDataObject = new otDailyReadingMetaData(metaDataId, this);
            }
            return dailyReadingMetaDataObject;
        }
        
        /// <summary>
        /// Creates the daily reading meta data object.
        /// </summary>
        /// <returns>The daily reading meta data object.</returns>
        /// <param name="metaDataId">Meta data identifier.</param>
        /// <param name="metaDataTitle">Meta data title.</param>
        public virtual otDailyReadingMetaData CreateDailyReadingMetaDataObject(long metaDataId, string metaDataTitle)
        {
            otManagedDataContext context = GetManagedDataContext();
            otSQLContentValues vals = new otSQLContentValues();
            vals.AppendStringValue(otDailyReadingMetaData.META_DATA_TITLE_COL_WCHAR, metaDataTitle);
            otDailyReadingMetaData dailyReadingMetaDataObject = null;
            if(context.CreateNewManagedDataWithIdInTableWithValues(metaDataId, otDailyReadingMetaData.TableName(), vals))
            {
                dailyReadingMetaDataObject = new otDailyReadingMetaData(metaDataId, this);
            }
            return dailyReadingMetaDataObject;
        }
        
        /// <summary>
        /// Removes the existing daily reading object.
        /// </summary>
        /// <returns><c>true</c>, if the object was removed, <c>false</c> otherwise.</returns>
        /// <param name="dailyReadingObject">Daily reading object to remove.</param>
        public virtual bool RemoveExistingDailyReadingObject(otManagedData dailyReadingObject)
        {
            bool success = GetManagedDataContext().RemoveExistingManagedData(dailyReadingObject);
            // Only plan removals invalidate the plan cache.
            if(dailyReadingObject is otReadingPlan)
            {
                mReadingPlans = null;
                mReadingPlans = null;
            }
            return success;
        }
        
        /// <summary>
        /// Starts reading the given reading assignment.
        /// </summary>
        /// <param name="planId">Reading plan id.</param>
        /// <param name="assignment">Assignment to read.</param>
        public virtual void StartReadingAssignment(long planId, IReadingTemplateAssignment assignment)
        {
            if(assignment != null)
            {
                mActiveReadingPlanId = planId;
                mActiveReadingTemplateDay = null;
                mActiveReadingTemplateDay = assignment.GetParentReadingTemplateDay();
                StartReading(assignment);
            }
        }
        
        /// <summary>
        /// Starts the next unread assignment.
        /// </summary>
        public virtual void StartNextUnreadAssignment(long planId)
        {
            mActiveReadingPlanId = planId;
            mActiveReadingTemplateDay = null;
            otReadingPlan plan = otReadingPlan.CreateExistingReadingPlanFromId(mActiveReadingPlanId);
            if(plan == null)
            {
                return;
            }
            mActiveReadingTemplateDay = plan.GetNextIncompleteReadingDay();
            if(mActiveReadingTemplateDay != null)
            {
                IReadingTemplateAssignment assignment = mActiveReadingTemplateDay.GetNextUnreadAssignment(mActiveReadingPlanId);
                StartReading(assignment);
            }
        }
        
        /// <summary>
        /// Begins reading in the web view using the given assignment.
        /// </summary>
        /// <param name="assignmentToRead">Assignment to read.</param>
        public virtual void StartReading(IReadingTemplateAssignment assignmentToRead)
        {
            if(assignmentToRead == null)
            {
                return;
            }
            //get a mutable copy of the ending verse location
            otVerseLocation endVerseLocation = otVerseLocation.CreateFromCopy(assignmentToRead.GetEndLocation());
            // The assignment order is used as the index into the active day's assignments. The
            // next assignment is looked up at index + 1, and the button keeps this index so
            // ButtonPressed can find this assignment again.
            int index = (int)assignmentToRead.GetAssignmentOrder();

            //get the start location of the next assignment
            //check for next key first
            IReadingTemplateAssignment nextAssignment = mActiveReadingTemplateDay.GetReadingAssignmentAtIndex(index+1);
            otVerseLocation nextKeyStartLocation = null;
            if(nextAssignment != null)
            {
                nextKeyStartLocation = nextAssignment.GetStartLocation();
            }
            otWebTextView webTextView = otWebTextViewManager.Instance().GetWebTextViewForType(1);

            otDocument doc = webTextView.GetDocument();           
            if(doc != null)
            {
                //check if the doc is a bible
                if(doc.IsBible() == false)
                {                               
                    // When the view is not showing a Bible, the default Bible for verse hyperlinks
                    // supplies the product id and verse data instead.
                    doc = otLibrary.Instance().GetDefaultBibleForVerseHyperlinks();
                }
                if(doc == null)
                {
                    return;
                }
                // The end and start locations both get the product id of the document being shown,
                // so they point at the same Bible.
                endVerseLocation.SetProductId(doc.GetProductId());

                otEPubResource mainEPubResource = doc.GetMainEPubResource();
                otEPubBibleInfo verseData = (mainEPubResource == null) ? null : mainEPubResource.GetVerseData();
                if(verseData != null)
                {
                    // Steps the end location back one verse at a time until the Bible's verse data
                    // accepts it. The loop also stops when PrevLocation returns false, so the
                    // location can still be invalid after the loop.
                    for(bool foundInvalid = true; !verseData.IsValid(endVerseLocation) && foundInvalid; foundInvalid = endVerseLocation.PrevLocation())
                    {
                    }
                }

                if(mDRButton != null)
                {
                    mDRButton = null;
                }
                // Only one daily reading button exists at a time. A new one replaces the previous
                // one and listens on this manager for presses.
                mDRButton = new otDRButton(endVerseLocation, nextKeyStartLocation, index);
                mDRButton.SetButtonListener(this);

                otVerseLocation startVerseLocation = otVerseLocation.CreateFromCopy(assignmentToRead.GetStartLocation());
                startVerseLocation.SetProductId(doc.GetProductId());
                // The reader moves to the start location before the script adds the button to the
                // page.
                webTextView.ChangeLocation(startVerseLocation);
                webTextView.RunJavascriptOnPage(otJavascriptManager.AddDailyReadingButton(mDRButton));
            }        
        }
        
        /// <summary>
        /// Determines if there is a d r button.
        /// </summary>
        /// <returns><c>true</c>, if there is D r button, <c>false</c> otherwise.</returns>
        public virtual bool HasDRButton()
        {
            return (mDRButton != null);
        }

        
        /// <summary>
        /// Gets the D r button.
        /// </summary>
        /// <returns>The D r button.</returns>
        public virtual otDRButton GetDRButton() 
        {
            return mDRButton;
        }
        
        /// <summary>
        /// Handles the D r button pressed event.
        /// </summary>
        public virtual void ButtonPressed() 
        {
            // Marks the assignment for the current button as complete, then opens the next
            // assignment in the same day if there is one. After the last assignment of the day,
            // the active plan id goes back to -1 and the active day is cleared.
            int index = mDRButton.GetAssignmentIndex();

            IReadingTemplateAssignment readingAssignment = mActiveReadingTemplateDay.GetReadingAssignmentAtIndex(index);
            otReadingPlan plan = otReadingPlan.CreateExistingReadingPlanFromId(mActiveReadingPlanId);
            readingAssignment.MarkAsComplete(plan, true);
            plan = null;
            mDRButton = null;
            // The cached plan list is dropped so the completion status is read again on the next
            // fetch.
            mReadingPlans = null;
            mReadingPlans = null;

            index++;
            readingAssignment = mActiveReadingTemplateDay.GetReadingAssignmentAtIndex(index);
            if (readingAssignment != null)
            {
                StartReading(readingAssignment);
                return;
            }
            mActiveReadingPlanId = -1;
            mActiveReadingTemplateDay = null;
        }
        
        /// <summary>
        /// Gets the data model.
        /// </summary>
        /// <returns>The data model.</returns>
        public override otDataModel GetDataModel()
        {
            return DataModel();
        }
        
        /// <summary>
        /// Gets the data model.
        /// </summary>
        /// <returns>The data model.</returns>
        public static otDataModel DataModel()
        {
            if(mDataModel == null)
            {
                mDataModel = new otDataModel();
                //create plan table
                otTableModel otReadingPlanTable = otReadingPlan.TableModel();
                otTableModel otReadingPlanDayTable = otReadingPlanDay.TableModel();
                otTableModel otReadingAssignmentTable = otReadingAssignment.TableModel();
                otTableModel otDailyReadingMetaDataTable = otDailyReadingMetaData.TableModel();
                otTableModel otReadingTemplateFileTable = otReadingTemplateFile.TableModel();
                
                //establish relationships between plan, day, and assignment tables
                otTableModelRelationship planRel = new otTableModelRelationship(otReadingPlanTable);
                otTableModelRelationship dayRel = new otTableModelRelationship(otReadingPlanDayTable);
                // The plan owns many days, and deleting a plan cascades to its days. Deleting a
                // day does not touch its plan.
                planRel.SetToMany(true);
                dayRel.SetToMany(false);
                planRel.SetInverseRelationship(dayRel);
                dayRel.SetInverseRelationship(planRel);
                planRel.SetDestinationTable(otReadingPlanDayTable);
                dayRel.SetDestinationTable(otReadingPlanTable);
                
                planRel.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_CASCADE);
                dayRel.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_DO_NOTHING);
                
                otReadingPlanTable.AddRelationship(planRel);
                otReadingPlanDayTable.AddRelationship(dayRel);
                
                // Deleting a plan also cascades directly to its assignments.
                otTableModelRelationship planRelForAssignment = new otTableModelRelationship(otReadingPlanTable);
                otTableModelRelationship assignmentRelForPlan = new otTableModelRelationship(otReadingAssignmentTable);
                planRelForAssignment.SetToMany(true);
                assignmentRelForPlan.SetToMany(false);
                planRelForAssignment.SetInverseRelationship(assignmentRelForPlan);
                assignmentRelForPlan.SetInverseRelationship(planRelForAssignment);
                planRelForAssignment.SetDestinationTable(otReadingAssignmentTable);
                assignmentRelForPlan.SetDestinationTable(otReadingPlanTable);
                
                planRelForAssignment.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_CASCADE);
                assignmentRelForPlan.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_DO_NOTHING);
                
                otReadingPlanTable.AddRelationship(planRelForAssignment);
                otReadingAssignmentTable.AddRelationship(assignmentRelForPlan);
                
                // Deleting a day cascades to its assignments. An assignment does not delete its
                // day.
                otTableModelRelationship dayRelForAssignment = new otTableModelRelationship(otReadingPlanDayTable);
                otTableModelRelationship assignmentRelForDay = new otTableModelRelationship(otReadingAssignmentTable);
                dayRelForAssignment.SetToMany(true);
                assignmentRelForDay.SetToMany(false);
                dayRelForAssignment.SetInverseRelationship(assignmentRelForDay);
                assignmentRelForDay.SetInverseRelationship(dayRelForAssignment);
                dayRelForAssignment.SetDestinationTable(otReadingAssignmentTable);
                assignmentRelForDay.SetDestinationTable(otReadingPlanDayTable);
                
                dayRelForAssignment.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_CASCADE);
                assignmentRelForDay.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_DO_NOTHING); 
                
                otReadingPlanDayTable.AddRelationship(dayRelForAssignment);
                otReadingAssignmentTable.AddRelationship(assignmentRelForDay);
                
                mDataModel.AddTable(otReadingPlanTable);
                mDataModel.AddTable(otReadingPlanDayTable);
                mDataModel.AddTable(otReadingAssignmentTable);
                mDataModel.AddTable(otDailyReadingMetaDataTable);
                mDataModel.AddTable(otReadingTemplateFileTable);
            }
            return mDataModel;
        }        
        #region Remove Methods
        /// <summary>
        /// Removes the daily reading plan.
        /// </summary>
        /// <returns><c>true</c>, if plan was removed <c>false</c> otherwise.</returns>
        /// <param name="plan">Plan.</param>
        public virtual bool RemoveDailyReadingPlan(otReadingPlan plan)
        {
            if(GetDefaultReadingPlanId() == plan.GetObjectId())
            {
                SetDefaultReadingPlan(0);
            }
            return RemoveExistingDailyReadingObject(plan);
        }
        #endregion
        
        #region IDataSourceIteratorListener methods
        /// <summary>
        /// Files the found.
        /// </summary>
        /// <param name="item">found item.</param>
        /// <param name="forceReplace">flag to force replacement.</param>
        public virtual void FileFound(IStorageItem item, bool forceReplace)
        {
            IStorageFile file = item as IStorageFile;
            if(file == null)
            {
                return;
            }
            core.talleVia.types.otMutableString fileName = core.talleVia.types.otMutableString.CreateMutableString(file.GetName());
            //process the file based on file type
            if(mBuildingTemplates && IsReadingTemplateXML(fileName))
            {
                FoundReadingTemplateForBuilding(file);
            }
            else if(mScanningForTemplates && IsReadingTemplateFile(fileName))
            {
                FoundReadingTemplateFile(file);
            }
        }
        
        /// <summary>
        /// Search the specified path.
        /// </summary>
        /// <returns><c>true</c> if path should be searched, <c>false</c> otherwise.</returns>
        /// <param name="path"> path.</param>
        public virtual bool SearchPath(core.talleVia.types.otMutableString path)
        {
            return true;
        }
        
        /// <summary>
        /// Determines if the specified fileName corresponds to a reading template.
        /// </summary>
        /// <returns><c>true</c>, if reading template file name <c>false</c> otherwise.</returns>
        /// <param name="fileName">Filename.</param>
        public virtual bool IsReadingTemplateFile(core.talleVia.types.otMutableString fileName)
        {
            return (fileName.StartsWith("readingtemplate_", false) && fileName.EndsWith(".sqlite", false));
        }
        
        /// <summary>
        /// Determines if the specified fileName corresponds to a reading template xml file.
        /// </summary>
        /// <returns><c>true</c>, if reading template xml file <c>false</c> otherwise.</returns>
        /// <param name="fileName">Filename.</param>
        public virtual bool IsReadingTemplateXML(core.talleVia.types.otMutableString fileName)
        {
            return (fileName.StartsWith("readingtemplate_", false) && fileName.EndsWith(".xml", false));
        }
        
        /// <summary>
        /// Found a reading template file.
        /// </summary>
        /// <param name="file">file.</param>
        void FoundReadingTemplateFile(IStorageFile file)
        {
            if(mScanningBundle)
            {
                CopyBundledTemplateToLocalTemplatesDirectory(file);
            }
            else
            {
                InstallReadingTemplate(file, true);
            }
        }
        
        /// <summary>
        /// Copies the bundled template to the local templates directory.
        /// </summary>
        /// <returns><c>true</c> if a template was installed, <c>false</c> otherwise.</returns>
        /// <param name="file">file.</param>
        bool CopyBundledTemplateToLocalTemplatesDirectory(IStorageFile file)
        {
            bool needToInstall = false;
            string fileName = file.GetName();
            IStorageFolder deviceReadingPlanFolder = otApplicationData.ReadingPlansFolder();
            IStorageFile copiedFile = deviceReadingPlanFolder.GetFile(fileName);            
            if(copiedFile != null)
            {
                //compute revision number of copied file
                long copiedFileRevision = 0;
                long bundledFileRevision = 0;
                //parse the id of the bundled file
                long bundledTemplateId = ParseReadingTemplateId(otString.StringWithWChars(fileName));
                
                otReadingTemplateDatabase copiedTemplate = otReadingTemplateDatabase.CreateExistingReadingTemplateDatabase(copiedFile);
                if(copiedTemplate != null)
                {
                    copiedFileRevision = copiedTemplate.GetInt64ValueForColumnHavingIdInTable(otReadingTemplate.REVISION_NUMBER_COL_WCHAR, bundledTemplateId,
                                                                                              otReadingTemplate.TABLE_NAME_WCHAR);
                    copiedTemplate.Close();
                }
                copiedTemplate = null;
                
                otReadingTemplateDatabase bundledTemplate = otReadingTemplateDatabase.CreateExistingReadingTemplateDatabase(file);
                if(bundledTemplate != null)
                {
                    bundledFileRevision = bundledTemplate.GetInt64ValueForColumnHavingIdInTable(otReadingTemplate.REVISION_NUMBER_COL_WCHAR, bundledTemplateId,
                                                                                               otReadingTemplate.TABLE_NAME_WCHAR);
                    bundledTemplate.Close();
                }
                bundledTemplate = null;
                
                // The bundled copy replaces the local one only when its revision is strictly
                // higher. Replacing it also marks every plan as needing an upgrade. A local file
                // that has no matching row reads as revision 0 and is replaced by any bundled
                // revision above 0.
                if(bundledFileRevision > copiedFileRevision)
                {
                    copiedFile.Delete();
                    Instance().SetReadingPlansNeedUpgrading(true);
                    needToInstall = true;
                }
            }
            else
            {
                needToInstall = true;
            }
            if(needToInstall)
            {
                // Overwrites any file of the same name in the device reading plans folder.
                file.Copy(deviceReadingPlanFolder, file.GetName(), true);
            }
            return needToInstall;
        }
        
        /// <summary>
        /// Installs the template after download.
        /// </summary>
        /// <returns><c>true</c>, if template after download was installed, <c>false</c> otherwise.</returns>
        /// <param name="file">downloaded file.</param>
        public virtual bool InstallReadingTemplateAfterDownload(IStorageFile file)
        {
            return InstallReadingTemplate(file, false); 
        }               
        
        /// <summary>
        /// Installs the reading template from the given file.
        /// </summary>
        /// <returns><c>true</c> if the template was installed, <c>false</c> otherwise.</returns>
        /// <param name="file">file containing the reading template.</param>
        /// <param name="duringFullScan">Flag indicating that this method was called during a full template scan.</param>
        bool InstallReadingTemplate(IStorageFile file, bool duringFullScan)
        {            
            bool needToInstall = false;

            if(file == null)
            {
                return false;
            }
            
            otString fileName = otString.StringWithWChars(file.GetName());
            
            //all we need to do is parse the id from the file!
            long templateId = ParseReadingTemplateId(fileName);
            
            //if the template file already exists, all we need to do is mark it as visible
            //if it doesn't exist, create a new entry
            otReadingTemplateFile templateFile = otReadingTemplateFile.CreateExistingReadingTemplateFileForTemplateIdWithManager(this, templateId);
            if(templateFile != null)
            {
                // During a full scan the existing visibility is left unchanged, so templates the
                // user has hidden stay hidden. A download makes the template visible again.
                if(duringFullScan == false)
                {
                    templateFile.SetVisible(true);                    
                }
                templateFile.SetFileName(fileName);
            }
            else
            {
                // needToInstall is true only when a new template file row was created.
                templateFile = otReadingTemplateFile.CreateNewReadingTemplateFileWithIdWithManager(this, templateId, fileName);
                if(templateFile != null)
                {
                    needToInstall = true;
                }
            }
            if(templateFile != null)
            {
                templateFile.Save();
            }
            templateFile = null;
            // A full scan leaves the caches alone because the callers rebuild them. After a single
            // install, the caches are cleared and listeners are told the template list changed.
            if(duringFullScan == false)
            {
                mReadingTemplates = null;
                mReadingTemplateFiles = null;
                otNotificationCenter.Instance().PostNotificationDelayed(this, TEMPLATE_LIST_UPDATED_NOTIFICATION);                
            }
            return needToInstall;
        }
        
        /// <summary>
        /// Parses the template identifier from file name.
        /// </summary>
        /// <returns>The reading template identifier.</returns>
        /// <param name="fileName">File name.</param>
        long ParseReadingTemplateId(otString fileName)
        {
            // The id is the text between the "readingtemplate_" prefix and ".sqlite". For example,
            // "readingtemplate_12.sqlite" gives 12. This assumes the name already passed
            // IsReadingTemplateFile.
            int templatePrefixLength = otString.CreateString("readingtemplate_").Length();
            int fileExtensionIndex = fileName.IndexOfSubstring(0, ".sqlite", false);
            return fileName.Substring(templatePrefixLength, fileExtensionIndex).ToINT64();
        }
        
        /// <summary>
        /// Found a reading template for building.
        /// </summary>
        /// <param name="file">found file.</param>
        void FoundReadingTemplateForBuilding(IStorageFile file)
        {
            otReadingTemplateBuilder builder = new otReadingTemplateBuilder();
            builder.BuildTemplate(file);
        }
        #endregion
        
        /// <summary>
        /// Method to handle notifications.
        /// </summary>
        /// <param name="sender">Object notification is coming from.</param>
        /// <param name="notificationName">Notification name.</param>
        /// <param name="notificationData">Notification data.</param>
        public override void HandleNotification(otObject sender, string notificationName, otObject notificationData)
        {
            if(notificationName == NotifCreatedNewReadingPlan
                || notificationName == "SyncDidFinishOnOtherThread"
                || notificationName == NotifReadingTemplatesChanged)
            {
                ClearCaches();
            }
        }
    }
}
