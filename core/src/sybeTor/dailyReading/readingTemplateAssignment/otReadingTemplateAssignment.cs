/*
 * Represents one reading within a template day, stored as a row of the template database and read
 * column by column on demand. Each getter caches its column in a field that starts at -1 and is
 * fetched the first time it is asked for. Once the field holds a non-negative value, it is not
 * queried again for that instance. Completion is not stored on this row: MarkAsComplete and
 * MarkAsIncomplete work on the reading assignment for a given plan, found from the plan id and
 * this row's id, and on the plan day reached through the parent template day. The async methods
 * run the same work on the thread pool through Task.Run.
 */
using System.Threading.Tasks;
using core.sybeTor.dailyReading.assignmentLocation;
using core.sybeTor.dailyReading.readingTemplateDay;
using core.sybeTor.location;
using core.sybeTor.util;
using core.otData.sql;
using core.talleVia.application;
using core.talleVia.device;
using core.talleVia.prideDexs;
using core.talleVia.types;

namespace core.sybeTor.dailyReading.readingTemplateAssignment
{
    /// <summary>
    /// One reading of a template day: a passage from a start location to an end location, kept in
    /// the template's database. Its completion for a plan is kept in that plan's reading assignment.
    /// </summary>
    internal class otReadingTemplateAssignment : otObject, Windows.IReadingTemplateAssignment, IReadingTemplateAssignment, IReadingTemplateObject
    {
        /// <summary>
        /// These table and column names are shared with the database helpers;
        /// CreateNewReadingTemplateAssignment also reads the new id back out of the inserted values
        /// by the id column name.
        /// </summary>
        internal static string TABLE_NAME_WCHAR = "template_assignments";
        internal static string ASSIGNMENT_ID_COL_WCHAR = "id";
        internal static string START_LOCATION_ID_COL_WCHAR = "start_location_id";
        internal static string END_LOCATION_ID_COL_WCHAR = "end_location_id";
        internal static string TEMPLATE_DAY_ID_COL_WCHAR = "template_day_id";
        internal static string ASSIGNMENT_ORDER_COL_WCHAR = "assignment_order";

        /// <summary>
        /// The template database that owns the row; every lazy getter, and every location and day
        /// object built here, queries it.
        /// </summary>
        protected otReadingTemplateDatabase mDRDB;
        protected long mAssignmentId;
        protected long mStartLocationId;
        protected long mEndLocationId;
        protected long mTemplateDayId;
        protected long mAssignmentOrder;

        /// <summary>
        /// Inserts the values as a new row, then builds the object from the id taken from those
        /// same values, so the values must carry the id column; the cached columns start unread.
        /// </summary>
        public static IReadingTemplateAssignment CreateNewReadingTemplateAssignment(otSQLContentValues values, otReadingTemplateDatabase db)
        {
            db.InsertNewReadingTemplateObjectWithValues(values, TABLE_NAME_WCHAR);
            return new otReadingTemplateAssignment(values.GetValueAsInt64(ASSIGNMENT_ID_COL_WCHAR), db);
        }

        public static otString TableName()
        {
            return otString.CreateString(TABLE_NAME_WCHAR);
        }

        /// <summary>
        /// Every cached column starts at -1, meaning "not read yet"; the id is taken as given and
        /// is not checked against the table.
        /// </summary>
        public otReadingTemplateAssignment(long assignmentId, otReadingTemplateDatabase db)
        {
            mDRDB = db;
            mAssignmentId = assignmentId;
            mStartLocationId = -1;
            mEndLocationId = -1;
            mTemplateDayId = -1;
            mAssignmentOrder = -1;
        }

        public virtual long GetObjectId() { return mAssignmentId; }

        public virtual long GetStartLocationId()
        {
            // A negative value means not fetched yet, so a column that really stores a negative
            // value is fetched again on every call.
            if (mStartLocationId < 0)
            {
                mStartLocationId = mDRDB.GetInt64ValueForColumnHavingIdInTable(START_LOCATION_ID_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mStartLocationId;
        }

        public virtual long GetEndLocationId()
        {
            if (mEndLocationId < 0)
            {
                mEndLocationId = mDRDB.GetInt64ValueForColumnHavingIdInTable(END_LOCATION_ID_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mEndLocationId;
        }

        public virtual long GetAssignmentOrder()
        {
            if (mAssignmentOrder < 0)
            {
                mAssignmentOrder = mDRDB.GetInt64ValueForColumnHavingIdInTable(ASSIGNMENT_ORDER_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mAssignmentOrder;
        }

        public virtual long GetTemplateDayId()
        {
            if (mTemplateDayId < 0)
            {
                mTemplateDayId = mDRDB.GetInt64ValueForColumnHavingIdInTable(TEMPLATE_DAY_ID_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mTemplateDayId;
        }

        public virtual bool SetTemplateDayId(long templateDayId)
        {
            // The cache is updated only when the write succeeds, so a failed write leaves the
            // previous cached value, or -1, in place.
            bool success = mDRDB.PutInt64ValueInColumnHavingIdInTable(templateDayId, TEMPLATE_DAY_ID_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            if (success)
            {
                mTemplateDayId = templateDayId;
            }
            return success;
        }

        /// <summary>
        /// Stamps the plan's reading assignment for this one with the current time, creating it
        /// (and the plan day it belongs to) the first time.
        /// </summary>
        public virtual void MarkAsComplete(otReadingPlan plan, bool updateCompletionStatuses)
        {
            // A null plan leaves everything untouched and posts no notification.
            if (plan == null)
            {
                return;
            }
            IReadingTemplateDay templateDay = GetParentReadingTemplateDay();
            // The plan day is looked up by plan id on the parent template day; when it is missing
            // it is created, so the new reading assignment has a day to belong to.
            otReadingPlanDay planDay = templateDay.GetAssociatedReadingDay(plan.GetObjectId());
            if (planDay == null)
            {
                planDay = otReadingPlanDay.CreateNewReadingPlanDay(plan, templateDay);
            }

            // The lookup uses only the plan id and this id; the cleanup flag plays no part in it.
            otReadingAssignment readingAssignment = GetAssociatedReadingAssignment(plan.GetObjectId(), false);
            if (readingAssignment == null)
            {
                // A new reading assignment is stamped with the current time when it is created.
                otReadingAssignment.CreateNewReadingAssignment(plan, planDay, this);
            }
            else
            {
                // An existing assignment is restamped with the device's current UTC time and
                // saved, so marking a reading complete twice moves its completion time forward.
                readingAssignment.SetDateCompleted(otDevice.Instance().GetUTCTime());
                readingAssignment.Save();
            }

            // Callers marking many readings can pass false and update the statuses once
            // themselves; with true, the day's status is updated before the plan's, and listeners
            // are notified last.
            if (updateCompletionStatuses)
            {
                if (planDay != null)
                {
                    planDay.UpdateCompletionStatus();
                }
                plan.UpdateCompletionStatus();
                otNotificationCenter.Instance().PostNotification(this, otNotificationCenter.DailyReadingAssignmentStatusChanged);
            }
        }

        public virtual void MarkAsIncomplete(long planId)
        {
            // When the plan has no assignment for this reading, nothing happens, not even a
            // notification.
            otReadingAssignment readingAssignment = GetAssociatedReadingAssignment(planId, false);
            if (readingAssignment != null)
            {
                // A completion date of 0 marks the assignment incomplete; the row itself is kept.
                readingAssignment.SetDateCompleted(0);
                readingAssignment.Save();
                // Only the plan day's status is updated here; the plan's own status is left as it
                // was.
                otReadingPlanDay planDay = GetParentReadingTemplateDay().GetAssociatedReadingDay(planId);
                if (planDay != null)
                {
                    planDay.UpdateCompletionStatus();
                }
                otNotificationCenter.Instance().PostNotification(this, otNotificationCenter.DailyReadingAssignmentStatusChanged);
            }
        }

        /// <summary>
        /// The reading assignment's id is a hash of the plan id and this id, so there is one row at
        /// most for the pair and nothing to clean up.
        /// </summary>
        public virtual otReadingAssignment GetAssociatedReadingAssignment(long planId, bool forceCleanup)
        {
            return otReadingAssignment.CreateExistingReadingAssignmentFromPlanIdAndTemplateAssignmentId(planId, GetObjectId());
        }

        public virtual IReadingTemplateDay GetParentReadingTemplateDay()
        {
            // A new day object is built on each call from the cached day id, so that object reads
            // its own columns fresh.
            return new readingTemplateDay.otReadingTemplateDay(GetTemplateDayId(), mDRDB);
        }

        public virtual otString GetAssignmentAsString(bool useFullBookName)
        {
            // The flag is inverted because the range formatter takes "abbreviate": for example,
            // useFullBookName true passes false.
            return otString.CreateString(otVerseRange.GetStringForRange(GetStartLocation(), GetEndLocation(), !useFullBookName));
        }

        public virtual IAssignmentLocation GetAssignmentStartLocation()
        {
            // Each call builds a new location object from the start id; GetStartLocation then
            // reads its verse from that object.
            return new otAssignmentLocation(GetStartLocationId(), mDRDB);
        }

        public virtual otVerseLocation GetStartLocation()
        {
            return GetAssignmentStartLocation().GetLocation();
        }

        public virtual IAssignmentLocation GetAssignmentEndLocation()
        {
            return new otAssignmentLocation(GetEndLocationId(), mDRDB);
        }

        public virtual otVerseLocation GetEndLocation()
        {
            return GetAssignmentEndLocation().GetLocation();
        }

        public override bool IsEqual(IObject obj)
        {
            IReadingTemplateAssignment assignment = obj as IReadingTemplateAssignment;
            // Equality is by id only, so two objects for the same row compare equal whatever their
            // cached fields hold.
            return assignment != null && GetObjectId() == assignment.GetObjectId();
        }

        string Windows.IReadingTemplateAssignment.GetAssignmentAsString(bool useFullBookName)
        {
            // The app-facing version converts the otString result to a platform string.
            return (string)GetAssignmentAsString(useFullBookName);
        }

        public virtual string GetDescription(bool abbreviate)
        {
            return otVerseRange.GetStringForRange(GetStartLocation(), GetEndLocation(), abbreviate);
        }

        public Task MarkAsCompleteAsync(IReadingPlan plan, bool updateCompletionStatuses)
        {
            // The plan is cast with "as", so an IReadingPlan that is not an otReadingPlan arrives
            // as null, and MarkAsComplete then returns without doing anything.
            return Task.Run(() => MarkAsComplete(plan as otReadingPlan, updateCompletionStatuses));
        }

        public Task MarkAsIncompleteAsync(long planId)
        {
            return Task.Run(() => MarkAsIncomplete(planId));
        }

        IReadingAssignment Windows.IReadingTemplateAssignment.GetAssociatedReadingAssignment(long planId)
        {
            // The app-facing version takes no cleanup flag and passes false.
            return GetAssociatedReadingAssignment(planId, false);
        }
    }
}
