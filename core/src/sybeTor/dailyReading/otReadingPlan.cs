/*
 * Represents one user's reading plan as a row in the reading_plans table, linked to a reading
 * template by its id and revision number. Progress is not stored on the plan row; it is counted
 * from plan-day rows whose completion date is above zero. Several queries and cleanups attach the
 * template's database under an alias, run SQL that joins plan rows with template rows, and then
 * detach it. Cleanup removes plan assignments and plan days whose template rows no longer exist,
 * duplicate assignment rows, and duplicate mappings kept in the template days. The table schema is
 * built lazily in a static model that every instance relies on for its table name.
 */
using core.otData.managedData;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using System;
using core.sybeTor.dailyReading.readingTemplate;
using core.sybeTor.dailyReading.readingTemplateAssignment.Windows;
using core.sybeTor.dailyReading.readingTemplateDay;
using core.otData.sql;
using core.talleVia.application;
using core.talleVia.device;
using core.talleVia.logging;
using core.melreTor;

namespace core.sybeTor.dailyReading
{
    class otReadingPlan : otManagedData, IReadingPlan
    {
        /// <summary>
        /// Filled on first use by TableModel(); the instance GetTableName() reads this field
        /// directly and relies on the constructor's call to TableName() having built it already.
        /// </summary>
        internal static otTableModel mTableModel = null;
        /// <summary>
        /// Hides the base table-name constant, so the static model and the queries here use this
        /// class's own table.
        /// </summary>
        internal new static string TABLE_NAME_WCHAR = "reading_plans";
        internal static string NAME_COL_WCHAR = "name";
        internal static string LOCKED_TO_CALENDAR_COL_WCHAR = "locked_to_calendar";
        /// <summary>
        /// This and the next two date columns hold UTC times as 64-bit values; zero means unset,
        /// which IsComplete, GetDateTime and UpdateCompletionStatus all rely on.
        /// </summary>
        internal static string DATE_STARTED_COL_WCHAR = "date_started";
        internal static string DATE_LAST_READ_COL_WCHAR = "date_last_read";
        internal static string DATE_COMPLETED_COL_WCHAR = "date_completed";
        internal static string TEMPLATE_REVISION_NUMBER_COL_WCHAR = "template_revision_number";
        internal static string READING_TEMPLATE_ID_COL_WCHAR = "reading_template_id";

        /// <summary>
        /// Cache for GetReadingTemplate; Init clears it, and it stays null while the template
        /// lookup keeps failing.
        /// </summary>
        protected IReadingTemplate mReadingTemplate;
        protected otArray<otObject> mReadingDays;


        public string CompletedStatus { get { return (string)GetDaysCompleteString(); } }

        public int TotalDays { get { return GetTotalDays(); } }

        public int CompletedDays { get { return GetTotalCompletedDays(); } }

        /// <summary>
        /// The DateTime to DateTimeOffset conversion takes its offset from the value's Kind: zero
        /// for UTC, the local offset otherwise.
        /// </summary>
        public DateTimeOffset? StartedDateTime
        {
            get
            {
                DateTime? date = GetDateTime(GetDateStarted());
                return date == null ? (DateTimeOffset?)null : (DateTimeOffset)date;
            }
        }

        public DateTimeOffset? LastReadDateTime
        {
            get
            {
                DateTime? date = GetDateTime(GetDateLastRead());
                return date == null ? (DateTimeOffset?)null : (DateTimeOffset)date;
            }
        }

        /// <summary>
        /// True once at least one plan day is completed, as long as the template reports a positive
        /// number of days.
        /// </summary>
        public bool IsStarted { get { return GetPercentComplete() > 0; } }

        public bool IsInstalled { get { return IsTemplateInstalled(); } }


        /// <summary>
        /// Null until a start date is stored; otherwise the otDate built with true is moved forward
        /// by the days still to read, e.g. 365 total and 100 completed gives 265 days.
        /// </summary>
        public DateTimeOffset? ProjectedEndDateTime
        {
            get
            {
                DateTimeOffset? started = StartedDateTime;
                if (started != null)
                {
                    otDate projectedDate = new otDate(true);
                    int daysToCatchUp = GetTotalDays() - GetTotalCompletedDays();
                    projectedDate.AdjustDate(daysToCatchUp);
                    return (DateTimeOffset)projectedDate.GetDateTime();
                }
                return null;
            }
        }

        public long TemplateRevisionNumber { get { return GetTemplateRevisionNumber(); } }

        /// <summary>
        /// Empty when every day is complete or the next incomplete day has no unread assignment
        /// left for this plan.
        /// </summary>
        public string NextAssignment
        {
            get
            {
                IReadingTemplateDay day = GetNextIncompleteReadingDay();
                if (day != null)
                {
                    IReadingTemplateAssignment assignment = day.GetNextUnreadAssignment(GetObjectId()) as IReadingTemplateAssignment;
                    if (assignment != null) return assignment.GetAssignmentAsString(false);
                }
                return string.Empty;
            }
        }

        public long ReadingTemplateId { get { return GetReadingTemplateId(); } }

        #region IReadingPlan

        /// <summary>
        /// The as cast yields null if the template object does not implement the windows-specific
        /// interface.
        /// </summary>
        readingTemplate.windows.IReadingTemplate IReadingPlan.GetReadingTemplate()
        {
            return GetReadingTemplate() as readingTemplate.windows.IReadingTemplate;
        }

        readingTemplateDay.windows.IReadingTemplateDay IReadingPlan.GetNextIncompleteReadingDay()
        {
            return GetNextIncompleteReadingDay() as readingTemplateDay.windows.IReadingTemplateDay;
        }

        public string Name
        {
            get { return (string)GetName(); }
            set { SetName(value); }
        }

        #endregion

        /// <summary>
        /// Values of zero or below count as unset and give null instead of a date.
        /// </summary>
        static DateTime? GetDateTime(long value)
        {
            if (value > 0)
            {
                otDate date = new otDate(false);
                date.SetDateFromUTC(value);
                return date.GetDateTime();
            }
            return null;
        }

        void convHelper() { }

        #region attribute accessors

        internal virtual otString GetName()
        {
            return getStringAtColumnNamed(NAME_COL_WCHAR);
        }

        internal virtual void SetName(otString Name)
        {
            putStringAtColumnNamed(NAME_COL_WCHAR, Name);
        }

        /// <summary>
        /// Wraps the managed string in an otString and stores it through the otString overload.
        /// </summary>
        internal virtual void SetName(string Name)
        {
            otString tempName = otString.CreateString(Name);
            SetName(tempName);
            tempName = null;
        }

        internal virtual long GetLockedToCalendar()
        {
            return getInt64AtColumnNamed(LOCKED_TO_CALENDAR_COL_WCHAR);
        }

        internal virtual void SetLockedToCalendar(long LockedToCalendar)
        {
            putInt64AtColumnNamed(LOCKED_TO_CALENDAR_COL_WCHAR, LockedToCalendar);
        }

        internal virtual long GetDateStarted()
        {
            return getInt64AtColumnNamed(DATE_STARTED_COL_WCHAR);
        }

        internal virtual void SetDateStarted(long DateStarted)
        {
            putInt64AtColumnNamed(DATE_STARTED_COL_WCHAR, DateStarted);
        }

        internal virtual long GetDateLastRead()
        {
            return getInt64AtColumnNamed(DATE_LAST_READ_COL_WCHAR);
        }

        internal virtual void SetDateLastRead(long DateLastRead)
        {
            putInt64AtColumnNamed(DATE_LAST_READ_COL_WCHAR, DateLastRead);
        }

        internal virtual long GetDateCompleted()
        {
            return getInt64AtColumnNamed(DATE_COMPLETED_COL_WCHAR);
        }

        internal virtual void SetDateCompleted(long DateCompleted)
        {
            putInt64AtColumnNamed(DATE_COMPLETED_COL_WCHAR, DateCompleted);
        }

        internal virtual long GetTemplateRevisionNumber()
        {
            return getInt64AtColumnNamed(TEMPLATE_REVISION_NUMBER_COL_WCHAR);
        }

        internal virtual void SetTemplateRevisionNumber(long TemplateRevisionNumber)
        {
            putInt64AtColumnNamed(TEMPLATE_REVISION_NUMBER_COL_WCHAR, TemplateRevisionNumber);
        }

        internal virtual long GetReadingTemplateId()
        {
            return getInt64AtColumnNamed(READING_TEMPLATE_ID_COL_WCHAR);
        }

        internal virtual void SetReadingTemplateId(long ReadingTemplateId)
        {
            putInt64AtColumnNamed(READING_TEMPLATE_ID_COL_WCHAR, ReadingTemplateId);
        }

        #endregion attribute accessors


        /// <summary>
        /// Inserts the row with name, template revision and template id, then fills the
        /// calendar-lock flag and start date on the new object and saves them in a second write.
        /// Returns null when the generated id is not positive, and in that case no notification is
        /// posted.
        /// </summary>
        public static otReadingPlan CreateNewReadingPlanForTemplate(otString name, IReadingTemplate readingTemplate)
        {
            otReadingPlan readingPlan = null;

            otDailyReadingManager readingPlansManager = otDailyReadingManager.Instance();

            otManagedDataContext mdc = readingPlansManager.GetManagedDataContext();
            otSQLContentValues cv = new otSQLContentValues();
            cv.AppendStringValue(NAME_COL_WCHAR, name);
            cv.AppendInt64Value(TEMPLATE_REVISION_NUMBER_COL_WCHAR, readingTemplate.GetRevisionNumber());
            cv.AppendInt64Value(READING_TEMPLATE_ID_COL_WCHAR, readingTemplate.GetObjectId());

            long result = mdc.CreateNewManagedDataWithGeneratedIdInTableWithValues(TableName(), cv);
            cv = null;
            if (result > 0)
            {
                readingPlan = new otReadingPlan(result, readingPlansManager);
                // A template whose type matches the locked plan type gives 1, any other type gives
                // 0.
                bool isLockedToCalendar = readingTemplate.GetTemplateType().Equals(otReadingTemplate.PLAN_TYPE_LOCKED, true);

                readingPlan.SetLockedToCalendar(isLockedToCalendar ? 1 : 0);

                double now = otDevice.Instance().GetUTCTime();
                readingPlan.SetDateStarted((long)now);

                readingPlan.Save();

                // Clears the manager's caches after the save so that later lookups can find the
                // new plan.
                readingPlansManager.ClearCaches();

                otNotificationCenter.Instance().PostNotification(null,
                                                                 otDailyReadingManager.NotifCreatedNewReadingPlan);
            }

            return readingPlan;
        }

        /// <summary>
        /// Returns null when no row with this id exists, so callers get no object for a stale id.
        /// </summary>
        public static otReadingPlan CreateExistingReadingPlanFromId(long planId)
        {
            otDailyReadingManager planManager = otDailyReadingManager.Instance();
            otManagedDataContext mdc = planManager.GetManagedDataContext();
            otReadingPlan plan = null;
            if (mdc.ObjectExistsWithIdInTable(planId, TableName()))
            {
                plan = new otReadingPlan(planId, planManager);
            }
            return plan;
        }


        /// <summary>
        /// A null manager passes a null data context to the base.
        /// </summary>
        public otReadingPlan(long iuid, otManagedDataManager manager)
            : base(iuid, TableName(), manager != null ? manager.GetManagedDataContext() : null)
        {
            Init();
        }

        public virtual void Init()
        {
            mReadingTemplate = null;
            mReadingDays = null;
        }

        /// <summary>
        /// Looked up once through the manager by the stored template id; a null result is not
        /// cached, so later calls look it up again.
        /// </summary>
        public virtual IReadingTemplate GetReadingTemplate()
        {
            if (mReadingTemplate == null)
            {
                long readingTemplateId = GetReadingTemplateId();
                mReadingTemplate = otDailyReadingManager.Instance().GetReadingTemplateHavingId(readingTemplateId);
            }
            return mReadingTemplate;
        }

        /// <summary>
        /// Returns false when the template is missing. The three steps run in order with
        /// short-circuit evaluation, so a failed assignment cleanup skips day and mapping cleanup.
        /// The template database stays attached while they run because their SQL refers to it by
        /// alias.
        /// </summary>
        public virtual bool CleanupPlanData()
        {
            bool success = false;

            IReadingTemplate template = GetReadingTemplate();
            if (template == null)
            {
                return success;
            }

            otString templatePath = template.GetDatabase().GetDatabasePath();
            otDailyReadingManager planManager = otDailyReadingManager.Instance();
            planManager.AttachToTemplateDatabase(templatePath);
            success = CleanUpPlanAssignments() && CleanUpPlanDays() && CleanUpOldMappings();
            planManager.DetachFromTemplateDatabase();

            return success;
        }

        protected virtual bool CleanUpOldMappings()
        {
            // Need to delete erroneous mappings for this reading plan in the template
            // database
            IReadingTemplate template = GetReadingTemplate();
            if (template == null)
            {
                return false;
            }

            // The transaction is opened only when a data context is available, and closed under
            // the same test.
            otManagedDataContext mdc = null;
            otDailyReadingManager planManager = otDailyReadingManager.Instance();
            if (planManager != null)
            {
                mdc = planManager.GetManagedDataContext();
            }
            if (mdc != null)
            {
                mdc.BeginContextTransaction();
            }

            // Each template day index from 0 to the total minus 1 is visited, and days the
            // template cannot return are skipped. Returns true whenever the template exists.
            int totalDays = template.GetTotalNumDays();
            for (int day = 0; day < totalDays; day++)
            {
                IReadingTemplateDay templateDay = template.GetReadingTemplateDayAtIndex(day);
                if (templateDay != null)
                {
                    templateDay.CleanUpDuplicateEntriesForAssociatedReadingDay(GetObjectId());
                }
            }

            if (mdc != null)
            {
                mdc.EndContextTransaction();
            }

            return true;
        }

        /// <summary>
        /// Works in two phases and returns false if any removal fails. Phase one deletes this
        /// plan's assignments whose template assignment id no longer matches a row in the attached
        /// template database. Phase two deletes duplicate assignments. A failure in phase one skips
        /// phase two and its log entry.
        /// </summary>
        protected virtual bool CleanUpPlanAssignments()
        {
            bool failure = false;

            otDailyReadingManager planManager = otDailyReadingManager.Instance();
            otManagedDataMappingTableStrings mapStrings =
              planManager.GetMappingTableStringsForTables(TableName(), otReadingAssignment.TableName());

            // The subquery reads the template assignment table through the attached-database
            // alias, so this needs the attach done by CleanupPlanData.
            otString query =
              otString.CreateStringWithFormat(
                "        SELECT rowid         FROM %1$@         WHERE %2$@ NOT IN (SELECT rowid FROM %3$@.%4$@)              AND %5$@ = '%6$lld'",
                otReadingAssignment.TableName().ToPlatformString(),
                otReadingAssignment.TEMPLATE_ASSIGNMENT_ID_COL_WCHAR,
                otDailyReadingManager.ATTACHED_DATABASE_ALIAS_WCHAR,
                readingTemplateAssignment.otReadingTemplateAssignment.TableName().ToPlatformString(),
                mapStrings.GetMappingColNameBasedOnTableName(TableName()).ToPlatformString(),
                GetObjectId());

            otFetchRequest fetch = new otFetchRequest(otReadingAssignment.TableName());
            fetch.SetSelectStatement(query, null);
            query = null;

            otArray<otInt64> objectIds = planManager.PerformFetchRequest(fetch);
            fetch = null;
            if (objectIds != null)
            {
                for (int i = 0; i < objectIds.Length(); i++)
                {
                    long objectId = objectIds.GetAt(i).GetValue();
                    // Zero ids are skipped; the loop stops at the first removal that fails.
                    if (objectId != 0)
                    {
                        otReadingAssignment assignment = otReadingAssignment.CreateExistingReadingAssignment(objectId);
                        if (assignment != null && !planManager.RemoveExistingDailyReadingObject(assignment))
                        {
                            failure = true;
                            break;
                        }
                    }
                }
            }

            if (!failure)
            {
                int totalDeleted = 0;
                // Delete duplicate reading assignment rows of this reading plan
                otFetchPredicate whereMapForPlan = new otFetchPredicate();
                whereMapForPlan.AndColumnConstraint(
                  mapStrings.GetMappingColNameBasedOnTableName(TableName()),
                  GetObjectId());
                otFetchRequest fetchReadingAssignment = new otFetchRequest();
                fetchReadingAssignment.SetTableName(otReadingAssignment.TableName());
                fetchReadingAssignment.SetPredicate(whereMapForPlan);
                whereMapForPlan = null;
                otArray<otInt64> readingAssignmentObjIds =
                  planManager.PerformFetchRequest(fetchReadingAssignment);
                fetchReadingAssignment = null;
                if (readingAssignmentObjIds != null)
                {
                    for (int i = 0; i < readingAssignmentObjIds.Length(); i++)
                    {
                        otInt64 obj = readingAssignmentObjIds.GetAt(i);
                        if (obj != null)
                        {
                            otReadingAssignment readingAssignment =
                              otReadingAssignment.CreateExistingReadingAssignment(obj.GetValue());
                            if (readingAssignment != null)
                            {
                                // The canonical id is derived from this plan's id and the template
                                // assignment id. A row whose own id differs from it is removed
                                // only if a row with the canonical id also exists, so the one row
                                // kept per template assignment is the canonical one.
                                long assignmentId = readingAssignment.GetTemplateAssignmentId();
                                long objectId =
                                  otReadingAssignment._generateAssignmentIdFromPlanIdAndTemplateAssignmentId(
                                    GetObjectId(),
                                    assignmentId);
                                otReadingAssignment assignmentCheck =
                                  otReadingAssignment.CreateExistingReadingAssignment(objectId);
                                if (objectId != obj.GetValue())
                                {
                                    if (assignmentCheck != null)
                                    {
                                        if (!planManager.RemoveExistingDailyReadingObject(readingAssignment))
                                        {
                                            failure = true;
                                            break;
                                        }
                                        otLogger.Instance().LogInfo(
                                          otStringExtensions.PrintF(
                                            "Deleted a duplicate reading assignment (ID %1$lli) for template assignment %2$lli",
                                            obj.GetValue(),
                                            assignmentId));
                                        totalDeleted++;
                                    }
                                }
                            }
                        }
                    }
                }

                // The count is logged in both outcomes; on failure it covers only the rows deleted
                // before the failing removal.
                if (!failure)
                {
                    otLogger.Instance().LogInfo((string)otString.StringWithFormat("Deleted %1$i duplicate reading plan assignment(s)", totalDeleted));
                }
                else
                {
                    otLogger.Instance().LogWarning((string)otString.StringWithFormat("Deleted %1$i duplicate reading plan assignment(s) and then failed", totalDeleted));
                }
            }

            return !failure;
        }

        /// <summary>
        /// Deletes this plan's plan-day rows whose template day id is not in the attached
        /// template's day table. Each orphan is removed through a plain otManagedData on the
        /// plan-day table. Removal results are not checked, so this always returns true.
        /// </summary>
        protected virtual bool CleanUpPlanDays()
        {
            otDailyReadingManager planManager = otDailyReadingManager.Instance();
            otManagedDataMappingTableStrings mapStrings =
              planManager.GetMappingTableStringsForTables(TableName(), otReadingPlanDay.TableName());

            otString query =
              otString.CreateStringWithFormat(
                "        SELECT rowid         FROM %1$@         WHERE %2$@ NOT IN (SELECT rowid FROM %3$@.%4$@)              AND %5$@ = '%6$lld'",
                otReadingPlanDay.TableName().ToPlatformString(),
                otReadingPlanDay.TEMPLATE_DAY_ID_COL_WCHAR,
                otDailyReadingManager.ATTACHED_DATABASE_ALIAS_WCHAR,
                otReadingTemplateDay.TableName().ToPlatformString(),
                mapStrings.GetMappingColNameBasedOnTableName(TableName()).ToPlatformString(),
                GetObjectId());

            otFetchRequest fetchReadingDay = new otFetchRequest(otReadingPlanDay.TableName());
            fetchReadingDay.SetSelectStatement(query, null);
            query = null;

            otArray<otInt64> objectIds = planManager.PerformFetchRequest(fetchReadingDay);
            fetchReadingDay = null;

            if (objectIds != null)
            {
                if (objectIds.Length() > 0)
                {
                    for (int i = 0; i < objectIds.Length(); i++)
                    {
                        long objectId = objectIds.GetAt(i).GetValue();
                        if (objectId != 0)
                        {
                            otManagedData readingDay = new otManagedData(objectId, otReadingPlanDay.TableName(),
                                                                  planManager.GetManagedDataContext());
                            planManager.RemoveExistingDailyReadingObject(readingDay);
                            readingDay = null;
                        }
                    }
                }
            }

            return true;
        }

        public virtual bool UpdateCompletionStatus()
        {
            long now = otDevice.Instance().GetUTCTime();
            if (GetTotalCompletedDays() == GetTotalDays())
            {
                SetDateLastRead(now);
                SetDateCompleted(now);
            }
            else if (GetDateCompleted() != 0)
            {
                SetDateCompleted(0);
            }
            else
            {
                SetDateLastRead(now);
            }
            return Save();
        }

        public virtual bool IsComplete()
        {
            return GetDateCompleted() > 0;
        }

        public virtual bool IsTemplateInstalled()
        {
            return GetReadingTemplate() != null;
        }

        /// <summary>
        /// Returns null when the template, its database or its path is missing, when the attach
        /// fails, or when no day is left.
        /// </summary>
        public virtual IReadingTemplateDay GetNextIncompleteReadingDay()
        {
            otReadingTemplateDay day = null;

            IReadingTemplate template = GetReadingTemplate();
            if (template == null)
            {
                return day;
            }

            otReadingTemplateDatabase database = template.GetDatabase();
            if (database == null)
            {
                return day;
            }

            otString templatePath = database.GetDatabasePath();
            if (templatePath == null)
            {
                return day;
            }

            otDailyReadingManager planManager = otDailyReadingManager.Instance();
            if (!planManager.AttachToTemplateDatabase(templatePath))
            {
                return day;
            }

            otManagedDataMappingTableStrings mapStrings =
              planManager.GetMappingTableStringsForTables(otReadingPlanDay.TableName(), TableName());

            // Picks this template's lowest-numbered day that has no plan-day row for this plan
            // with a completion date above zero; LIMIT 1 keeps only that first day.
            otString query =
              otString.CreateStringWithFormat(
                "        SELECT rowid         FROM %1$@         WHERE rowid NOT IN (SELECT %2$@                             FROM %3$@                             WHERE %4$@ = %5$lld                             AND %6$@ > 0)             AND %7$@ = %8$lld         ORDER BY %9$@         LIMIT 1",
                otReadingTemplateDay.TableName().ToPlatformString(),
                otReadingPlanDay.TEMPLATE_DAY_ID_COL_WCHAR,
                otReadingPlanDay.TableName().ToPlatformString(),
                mapStrings.GetMappingColNameBasedOnTableName(TableName()).ToPlatformString(),
                GetObjectId(),
                otReadingPlanDay.DATE_COMPLETED_COL_WCHAR,
                READING_TEMPLATE_ID_COL_WCHAR,
                GetReadingTemplate().GetObjectId(),
                otReadingTemplateDay.DAY_NUMBER_COL_WCHAR);

            otFetchRequest dayFetch = new otFetchRequest(otReadingTemplateDay.TableName());
            dayFetch.SetSelectStatement(query, null);
            query = null;
            otArray<otInt64> results = planManager.PerformFetchRequest(dayFetch);
            dayFetch = null;
            // Detaches as soon as the fetch returns and before the result is checked, so every
            // path that attached also detaches.
            planManager.DetachFromTemplateDatabase();

            if (results == null || results.Length() == 0)
            {
                return day;
            }

            otInt64 iuid = results.GetAt(0);
            if (iuid == null)
            {
                return day;
            }

            // The day object is bound to the template database rather than the plans context.
            day = new otReadingTemplateDay(iuid.GetValue(), database);
            return day;
        }

        /// <summary>
        /// Requires an installed template; a null template would throw here.
        /// </summary>
        protected virtual int GetTotalDays()
        {
            return GetReadingTemplate().GetTotalNumDays();
        }

        // Total reading plan days marked as completed
        public virtual int GetTotalCompletedDays()
        {
            int daysComplete = 0;

            otManagedDataContext managedDataContext = otDailyReadingManager.Instance().GetManagedDataContext();
            if (managedDataContext != null)
            {
                // Builds the predicate "<plan mapping column> == ? AND date_completed > 0", with
                // the plan id bound as the single argument.
                otMutableString nameColumn =
                  otMutableString.CreateMutableString(otDailyReadingManager
                    .Instance()
                    .GetMappingTableStringsForTables(GetTableName(), otReadingPlanDay.TableName())
                    .GetLeftMappingColName());
                nameColumn.Append(" == ? AND ", -1);
                nameColumn.Append(otReadingPlanDay.DATE_COMPLETED_COL_WCHAR, -1);
                nameColumn.Append(" > 0 ", -1);
                otSQLArgs args = new otSQLArgs();
                args.AddInt64(GetObjectId());
                otFetchPredicate constraint = new otFetchPredicate(nameColumn, args);
                otFetchRequest fetch = new otFetchRequest(otReadingPlanDay.TableName());
                fetch.SetPredicate(constraint);

                // The count is the number of matching plan-day rows, and 0 when the fetch returns
                // null or no data context exists.
                managedDataContext.BeginContextTransaction();
                otArray<otInt64> readingDays = managedDataContext.PerformFetchRequest(fetch);
                if (readingDays != null)
                {
                    daysComplete = readingDays.Length();
                }
                managedDataContext.EndContextTransaction();
                args = null;
                constraint = null;
                fetch = null;
            }

            return daysComplete;
        }

        /// <summary>
        /// Floating-point division: 30 of 365 gives about 0.082, and a template with zero days
        /// gives NaN instead of throwing.
        /// </summary>
        public virtual double GetPercentComplete()
        {
            return (double)GetTotalCompletedDays() / GetTotalDays();
        }

        /// <summary>
        /// The checks run in order, and the not-installed check comes first so the day-count calls
        /// below never run without a template. When days are done, the text is formatted with the
        /// completed and total counts, e.g. 12 and 365.
        /// </summary>
        public virtual otString GetDaysCompleteString()
        {
            if (!IsTemplateInstalled())
            {
                return otString.StringWithWChars(IoC.Get<ILocalization>().Localize("dr_not_installed"));
            }
            if (IsComplete())
            {
                return otString.StringWithWChars(IoC.Get<ILocalization>().Localize("dr_completed"));
            }
            if (GetPercentComplete() <= 0)
            {
                return otString.StringWithWChars(IoC.Get<ILocalization>().Localize("dr_not_started"));
            }
            return
              otString.StringWithFormat(
                IoC.Get<ILocalization>().Localize("dr_days_complete"),
                GetTotalCompletedDays(),
                GetTotalDays());
        }

        /// <summary>
        /// The stored value goes to otDate unchanged, so an unset zero date is formatted rather
        /// than rejected as in GetDateTime.
        /// </summary>
        public virtual otMutableString GetDateStartedString(bool abbreviated)
        {
            otDate date = new otDate(false);
            date.SetDateFromUTC(GetDateStarted());
            return date.GetLocalizedDateString(abbreviated).ToOTMutableString();
        }

        public virtual otMutableString GetDateLastReadString(bool abbreviated)
        {
            otDate date = new otDate(false);
            date.SetDateFromUTC(GetDateLastRead());
            return date.GetLocalizedDateString(abbreviated).ToOTMutableString();
        }

        /// <summary>
        /// Uses the same projection as ProjectedEndDateTime but does not check for a start date
        /// first.
        /// </summary>
        public virtual otMutableString GetProjectedCompletionDateString(bool abbreviated)
        {
            otDate date = new otDate(true);
            int daysToCatchUp = GetTotalDays() - GetTotalCompletedDays();
            date.AdjustDate(daysToCatchUp);
            return date.GetLocalizedDateString(abbreviated).ToOTMutableString();
        }

        public virtual otMutableString GetDateCompletedString(bool abbreviated)
        {
            otDate date = new otDate(false);
            date.SetDateFromUTC(GetDateCompleted());
            return date.GetLocalizedDateString(abbreviated).ToOTMutableString();
        }

        #region table management
        /// <summary>
        /// Reads the static model field directly instead of calling TableModel().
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
        /// Builds the schema once: name as a string, and the calendar-lock and three date columns
        /// as optional int64. The revision number and template id are int64 columns that are not
        /// marked optional, and no column is unique.
        /// </summary>
        public static otTableModel TableModel()
        {
            if (mTableModel == null)
            {
                mTableModel = new otTableModel(TABLE_NAME_WCHAR);
                otTableModelAttribute attr;

                attr = new otTableModelAttribute();
                attr.SetName(NAME_COL_WCHAR);
                attr.SetType(otDataModel.MODEL_TYPE_STRING);
                attr.SetUnique(false);
                mTableModel.AddAttribute(attr);
                attr = null;

                attr = new otTableModelAttribute();
                attr.SetName(LOCKED_TO_CALENDAR_COL_WCHAR);
                attr.SetType(otDataModel.MODEL_TYPE_INT64);
                attr.SetOptional(true);
                attr.SetUnique(false);
                mTableModel.AddAttribute(attr);
                attr = null;

                attr = new otTableModelAttribute();
                attr.SetName(DATE_STARTED_COL_WCHAR);
                attr.SetType(otDataModel.MODEL_TYPE_INT64);
                attr.SetOptional(true);
                attr.SetUnique(false);
                mTableModel.AddAttribute(attr);
                attr = null;

                attr = new otTableModelAttribute();
                attr.SetName(DATE_LAST_READ_COL_WCHAR);
                attr.SetType(otDataModel.MODEL_TYPE_INT64);
                attr.SetOptional(true);
                attr.SetUnique(false);
                mTableModel.AddAttribute(attr);
                attr = null;

                attr = new otTableModelAttribute();
                attr.SetName(DATE_COMPLETED_COL_WCHAR);
                attr.SetType(otDataModel.MODEL_TYPE_INT64);
                attr.SetOptional(true);
                attr.SetUnique(false);
                mTableModel.AddAttribute(attr);
                attr = null;

                attr = new otTableModelAttribute();
                attr.SetName(TEMPLATE_REVISION_NUMBER_COL_WCHAR);
                attr.SetType(otDataModel.MODEL_TYPE_INT64);
                attr.SetUnique(false);
                mTableModel.AddAttribute(attr);
                attr = null;

                attr = new otTableModelAttribute();
                attr.SetName(READING_TEMPLATE_ID_COL_WCHAR);
                attr.SetType(otDataModel.MODEL_TYPE_INT64);
                attr.SetUnique(false);
                mTableModel.AddAttribute(attr);
                attr = null;
            }
            return mTableModel;
        }
        #endregion table management
    }
}
