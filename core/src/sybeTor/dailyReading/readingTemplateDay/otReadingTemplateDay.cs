/*
 * Models one day of a reading template, reading its description, day number, template id and
 * ordered assignments from the template's database on first use and caching them in fields.
 * Marking a day complete goes through each assignment, then the matching plan day, then the plan,
 * and ends with a status-change notification; the async wrappers run the same work on the thread
 * pool. A plan day is looked up by plan id and template day. When none is found, or cleanup is
 * forced, every matching plan day row for the plan is scanned, and duplicates are merged into one
 * kept day whose completion date is recomputed.
 */
using System.Collections.Generic;
using System.Linq;
using core.sybeTor.dailyReading.readingTemplateDay.windows;
using core.sybeTor.dailyReading.readingTemplateAssignment;
using core.otData.managedData;
using core.otData.sql;
using core.pelmeTia;
using core.talleVia.application;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using System.Threading.Tasks;

namespace core.sybeTor.dailyReading.readingTemplateDay
{
    /// <summary>
    /// One day of a template, linking its ordered assignments to the matching day record of a given
    /// plan.
    /// </summary>
    internal class otReadingTemplateDay : otObject, windows.IReadingTemplateDay, IReadingTemplateDay, IReadingTemplateObject
    {
        /// <summary>
        /// Every lazy getter and the assignment fetch read from this database.
        /// GetReadingAssignments returns null while it is null, but the column getters use it
        /// without a check.
        /// </summary>
        protected otReadingTemplateDatabase mDRDB;

        public string AssignmentDescription => null;

        //properties
        protected long mDayId;
        protected otString mDescription;
        /// <summary>
        /// -1 is the unloaded marker for this field and the template id. The getters treat any
        /// negative value as unloaded, so a stored negative value is queried again on every call.
        /// </summary>
        protected long mDayNumber;
        protected long mReadingTemplateId;
        /// <summary>
        /// Null until a fetch succeeds, then holds the assignments in assignment order. Only
        /// ReloadData clears it.
        /// </summary>
        protected otMutableArray<IReadingTemplateAssignment> mReadingAssignments;

        public long DayNumber => GetDayNumber();

        public int NumAssignments
        {
            get
            {
                var assignments = GetReadingAssignments();
                // A missing assignment list reports 0, so callers cannot tell an empty day from
                // one whose fetch failed.
                if (assignments != null) return (int)assignments.Length();
                return 0;
            }
        }

        public virtual IList<readingTemplateAssignment.Windows.IReadingTemplateAssignment> GetAssignments()
        {
            // Each element is cast explicitly to the platform-facing assignment interface, so an
            // element that does not implement it would throw an InvalidCastException.
            return (GetReadingAssignments().SafeToList(x => (readingTemplateAssignment.Windows.IReadingTemplateAssignment)x));
        }

        string windows.IReadingTemplateDay.GetDescription()
        {
            return GetDescription();
        }

        public Task MarkAsCompleteAsync(long planId)
        {
            // Runs on a thread-pool task, so callers must not assume it finishes before the task
            // completes.
            return Task.Run(() => { this.MarkAsComplete(planId); });
        }

        public Task MarkAsIncompleteAsync(long planId)
        {
            // Because the work runs inside Task.Run, an exception from MarkAsIncomplete surfaces
            // through the returned task and not at the call site.
            return Task.Run(() => { this.MarkAsIncomplete(planId); });
        }

        IReadingPlanDay windows.IReadingTemplateDay.GetAssociatedReadingDay (long planId)
        {
            return GetAssociatedReadingDay(planId);
        }

        /// <summary>
        /// The template class also uses the day number column as its sort key when it lists the
        /// days of a template.
        /// </summary>
        internal static string TABLE_NAME_WCHAR = "template_days";
        internal static string DAY_ID_COL_WCHAR = "id";
        internal static string DESCRIPTION_COL_WCHAR = "description";
        internal static string DAY_NUMBER_COL_WCHAR = "day_number";
        internal static string READING_TEMPLATE_ID_COL_WCHAR = "reading_template_id";

        void convHelper() { }

        //"constructors"
        public static IReadingTemplateDay CreateNewReadingTemplateDay(otSQLContentValues values, otReadingTemplateDatabase db)
        {
            // A day row that could not be stored gives null, so the builder can report it.
            if (!db.InsertNewReadingTemplateObjectWithValues(values, TABLE_NAME_WCHAR))
            {
                return null;
            }
            // The object is built from the id in the supplied values, so they must already contain
            // the id column. The id is not read back from the insert.
            return new otReadingTemplateDay(values.GetValueAsInt64(DAY_ID_COL_WCHAR), db);
        }

        //statics
        public static otString TableName()
        {
            // A new string object is created on each call.
            return otString.CreateString(TABLE_NAME_WCHAR);
        }

        public static otString DayColumnName()
        {
            return otString.CreateString(DAY_NUMBER_COL_WCHAR);
        }

        //constructors
        public otReadingTemplateDay(long templateDayId, otReadingTemplateDatabase db)
        {
            mDRDB = db;
            // Nothing is read from the database here. The null and -1 values mark each column as
            // not loaded, and each getter fills it on first use.
            mReadingAssignments = null;
            mDayId = templateDayId;
            mDescription = null;
            mDayNumber = -1;
            mReadingTemplateId = -1;
        }

        //methods
        public virtual void MarkAsComplete(long planId)
        {
            // Assumes the plan id exists; a null plan would fail at the final status update.
            otReadingPlan readingPlan = otReadingPlan.CreateExistingReadingPlanFromId(planId);
            otArray<IReadingTemplateAssignment> assignments = GetReadingAssignments();
            if (assignments == null)
            {
                // With no assignment list the method returns before any status update or
                // notification, so nothing is changed.
                return;
            }

            long numAssigns = assignments.Length();
            for (int i = 0; i < (int)numAssigns; i++)
            {
                IReadingTemplateAssignment assignment = assignments.GetAt(i);
                // Each assignment is marked without its own follow-up, then the day and plan
                // statuses are refreshed once afterwards in that order.
                assignment.MarkAsComplete(readingPlan, false);
            }
            // This lookup does not force cleanup, but it can still run the duplicate merge when no
            // plan day is found.
            otReadingPlanDay planDay = GetAssociatedReadingDay(planId);
            if (planDay != null)
            {
                planDay.UpdateCompletionStatus();
            }

            readingPlan.UpdateCompletionStatus();
            readingPlan = null;
            // The notification is posted only after the day and plan updates, with this template
            // day as the sender.
            otNotificationCenter.Instance().PostNotification(this, otNotificationCenter.DailyReadingAssignmentStatusChanged);
        }

        public virtual void MarkAsIncomplete(long planId)
        {
            // Only the plan day's completed state is cleared; the assignments keep their own
            // completion.
            otReadingPlanDay planDay = GetAssociatedReadingDay(planId);
            if (planDay != null)
            {
                planDay.ClearCompletedStatus();
                // The notification is posted only when a plan day exists. If there is none,
                // nothing is cleared and listeners are not told.
                otNotificationCenter.Instance().PostNotification(this, otNotificationCenter.DailyReadingAssignmentStatusChanged);
            }
        }

        public virtual otArray<IReadingTemplateAssignment> GetReadingAssignments()
        {
            // Assignments are fetched for this day only, sorted by assignment order; without a
            // database the result stays null.
            if (mReadingAssignments == null && mDRDB != null)
            {
                otFetchPredicate predicate = new otFetchPredicate();
                // The filter keeps only assignment rows whose template day id equals this day's
                // id.
                predicate.AndColumnConstraint(otReadingTemplateAssignment.TEMPLATE_DAY_ID_COL_WCHAR, GetObjectId());
                otArray<otString> sortDescriptors = otArray<otString>.CreateArrayFromObject(otString.CreateString(otReadingTemplateAssignment.ASSIGNMENT_ORDER_COL_WCHAR));
                otFetchRequest request = new otFetchRequest(otReadingTemplateAssignment.TableName());
                request.SetSortDescriptors(sortDescriptors);
                request.SetPredicate(predicate);
                otArray<otInt64> results = (otArray<otInt64>)mDRDB.PerformFetchRequest(request);
                // On a null fetch result the cache stays null, so the next call queries again.
                if (results != null)
                {
                    mReadingAssignments = new otMutableArray<IReadingTemplateAssignment>();
                    for (int i = 0; i < results.Length(); i++)
                    {
                        otInt64 objId = results.GetAt(i);
                        // Null ids are skipped, so the list can hold fewer entries than the raw
                        // result, and indexes shift to match.
                        if (objId != null)
                        {
                            IReadingTemplateAssignment assignment = new otReadingTemplateAssignment(objId.GetValue(), mDRDB);
                            mReadingAssignments.Append(assignment);
                        }
                    }
                }
            }
            return mReadingAssignments;
        }

        public virtual IReadingTemplateAssignment GetReadingAssignmentAtIndex(long index)
        {
            IReadingTemplateAssignment assignment = null;
            otArray<IReadingTemplateAssignment> assignments = GetReadingAssignments();
            // Out-of-range indexes return null instead of throwing.
            if (assignments == null || index >= assignments.Length())
            {
                return assignment;
            }
            assignment = assignments.GetAt(index);

            return assignment;
        }

        /// <summary>
        /// Walks the assignments in assignment order and returns the first one that is not complete
        /// in the given plan. Returns null when every assignment is complete or the day has none.
        /// </summary>
        public virtual IReadingTemplateAssignment GetNextUnreadAssignment(long planId)
        {
            IReadingTemplateAssignment assign = null;
            otArray<IReadingTemplateAssignment> assignments = GetReadingAssignments();
            if (assignments == null)
            {
                return assign;
            }
            long numAssign = assignments.Length();
            for (int i = 0; i < (int)numAssign; i++)
            {
                IReadingTemplateAssignment assignment = assignments.GetAt(i);
                // The second argument is the same cleanup flag that the duplicate merge forwards.
                // It is off here, so this read does not force a cleanup.
                otReadingAssignment assignmentFromPlan = assignment.GetAssociatedReadingAssignment(planId, false);
                // An assignment with no plan record yet counts as unread.
                if (assignmentFromPlan == null || !assignmentFromPlan.IsComplete())
                {
                    assign = assignment;
                    break;
                }
            }
            return assign;
        }

        /// <summary>
        /// No cleanup is forced, so duplicates that coexist with a plan day found by the direct
        /// lookup are left in place.
        /// </summary>
        public virtual otReadingPlanDay GetAssociatedReadingDay(long planId)
        {
            return _getAssociatedReadingDay(planId, false);
        }

        protected virtual otReadingPlanDay _getAssociatedReadingDay(long planId, bool forceCleanup)
        {
            otReadingPlanDay planDay = null;
            // The direct lookup by plan id and this template day is tried first. Its result is
            // kept as the day that survives any merge.
            planDay = otReadingPlanDay.CreateExistingReadingPlanDayFromPlanIdAndTemplateDay(planId, this);

            // The duplicate scan runs only when no plan day is found or cleanup is forced.
            if ((planDay == null) || forceCleanup)
            {
                otReadingPlan readingPlan = otReadingPlan.CreateExistingReadingPlanFromId(planId);
                // If the plan does not exist, the result of the direct lookup is returned
                // unchanged, which is null unless cleanup was forced.
                if (readingPlan != null)
                {
                    otFetchPredicate predicate = new otFetchPredicate();
                    predicate.AndColumnConstraint(otReadingPlanDay.TEMPLATE_DAY_ID_COL_WCHAR, GetObjectId());
                    otDailyReadingManager drManager = otDailyReadingManager.Instance();
                    otManagedDataMappingTableStrings mts = drManager.GetMappingTableStringsForTables(otReadingPlan.TableName(), otReadingPlanDay.TableName());
                    // The left column of the plan-to-plan-day mapping is constrained to the plan
                    // id, so only this plan's rows for this template day match.
                    predicate.AndColumnConstraint(mts.GetLeftMappingColName(), planId);
                    otFetchRequest request = new otFetchRequest(otReadingPlanDay.TableName());
                    request.SetPredicate(predicate);
                    otArray<otInt64> results = (otArray<otInt64>)drManager.PerformFetchRequest(request);

                    // The plan day is created only when at least one matching row exists, so a day
                    // with no records in the plan still returns null.
                    if (results != null && results.Length() > 0)
                    {
                        if (planDay == null)
                        {
                            // If the direct lookup found nothing but matching rows exist, a new
                            // plan day is created. Each fetched row with a different id is then
                            // merged into it.
                            planDay = otReadingPlanDay.CreateNewReadingPlanDay(readingPlan, this);
                        }
                        // The merge starts from the kept day's own completion date. The merged
                        // date can only rise from there, unless an incomplete assignment resets it
                        // to 0.
                        long lastCompletedDate = planDay.GetDateCompleted();
                        long completedDate = 0;
                        bool incompleteAssignFound = false;
                        for (int i = 0; i < (int)results.Length(); i++)
                        {
                            otInt64 objId = results.GetAt(i);
                            if (objId != null)
                            {
                                // Every row other than the kept plan day is a duplicate; its
                                // assignments are moved to the kept day and the row is deleted.
                                if (objId.GetValue() != planDay.GetObjectId())
                                {
                                    otReadingPlanDay duplicatePlanDay = otReadingPlanDay.CreateExistingReadingPlanDay(objId.GetValue(), this);
                                    if (duplicatePlanDay != null)
                                    {
                                        otArray<IReadingTemplateAssignment> assignments = GetReadingAssignments();
                                        if (assignments != null)
                                        {
                                            for (int iCounter = 0; iCounter < assignments.Length(); iCounter++)
                                            {
                                                IReadingTemplateAssignment assignment = assignments.GetAt(iCounter);
                                                if (assignment != null)
                                                {
                                                    otReadingAssignment readingAssign = assignment.GetAssociatedReadingAssignment(planId, forceCleanup);
                                                    if (readingAssign != null)
                                                    {
                                                        completedDate = readingAssign.GetDateCompleted();
                                                        // A completion date of 0 means incomplete. For
                                                        // example, assignment dates 5 and 9 with duplicate
                                                        // date 7 give 9; any 0 forces the day to stay
                                                        // incomplete.
                                                        if (completedDate == 0)
                                                        {
                                                            incompleteAssignFound = true;
                                                        }
                                                        else if (completedDate > lastCompletedDate)
                                                        {
                                                            lastCompletedDate = completedDate;
                                                        }
                                                        // The plan assignment is re-associated with the kept
                                                        // day before the duplicate is deleted, so it stays
                                                        // attached. The inner loop runs once for each
                                                        // duplicate, so with several duplicates the same
                                                        // associations are repeated.
                                                        drManager.AssociateManagedDataObjects(planDay, readingAssign);
                                                    }
                                                }
                                            }
                                        }
                                        completedDate = duplicatePlanDay.GetDateCompleted();
                                        if (completedDate > lastCompletedDate)
                                        {
                                            lastCompletedDate = completedDate;
                                        }
                                        // The duplicate row is removed only after its assignments
                                        // have been moved and its completion date has been
                                        // counted.
                                        drManager.RemoveExistingDailyReadingObject(duplicatePlanDay);
                                    }
                                }
                            }
                        }
                        // Writes only happen when the merged date differs from the stored one.
                        if (incompleteAssignFound)
                        {
                            if (planDay.GetDateCompleted() != 0)
                            {
                                planDay.SetDateCompleted(0);
                            }
                        }
                        else if (planDay.GetDateCompleted() != lastCompletedDate)
                        {
                            planDay.SetDateCompleted(lastCompletedDate);
                        }
                    }
                }
            }
            return planDay;
        }

        public virtual void CleanUpDuplicateEntriesForAssociatedReadingDay(long planId)
        {
            // Forces a duplicate merge even when a plan day is already found.
            _getAssociatedReadingDay(planId, true);
        }

        //managed object interface
        public virtual long GetObjectId() { return mDayId; }

        /// <summary>
        /// Null is the unloaded marker, so a description column that reads back as null is queried
        /// again on every call.
        /// </summary>
        public virtual otString GetDescription()
        {
            if (mDescription == null)
            {
                mDescription = mDRDB.GetStringValueForColumnHavingIdInTable(DESCRIPTION_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mDescription;
        }

        public virtual long GetDayNumber()
        {
            if (mDayNumber < 0)
            {
                // A value read from the database is cached only if it is non-negative. For
                // example, 3 is kept after the first call.
                mDayNumber = mDRDB.GetInt64ValueForColumnHavingIdInTable(DAY_NUMBER_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mDayNumber;
        }

        public virtual long GetReadingTemplateId()
        {
            if (mReadingTemplateId < 0)
            {
                mReadingTemplateId = mDRDB.GetInt64ValueForColumnHavingIdInTable(READING_TEMPLATE_ID_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mReadingTemplateId;
        }

        public override bool IsEqual(IObject obj)
        {
            bool isEqual = false;
            IReadingTemplateDay day = obj as IReadingTemplateDay;
            if (day != null)
            {
                // Equality compares ids only. Two day objects read from different template
                // databases that share an id therefore count as equal.
                isEqual = (GetObjectId() == day.GetObjectId());
            }
            return isEqual;
        }

        public virtual void ReloadData()
        {
            // Only the assignment list is dropped; cached description, day number and template id
            // stay.
            mReadingAssignments = null;
        }
    }
}
