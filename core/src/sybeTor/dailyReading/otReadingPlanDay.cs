using System.Collections.Generic;
using core.deprecated.dortaRia;
using core.talleVia;
using core.deprecated.dortaRia.common;
using core.talleVia.storage;
using core.otData.managedData;
using core.otData.sql;
using core.sybeTor.dailyReading.readingTemplate;
using core.sybeTor.dailyReading.readingTemplateAssignment;
using core.talleVia.logging;
using core.talleVia.types;
using core.pelmeTia;
using core.sybeTor.dailyReading.readingTemplateDay;
using core.talleVia.util;
using core.talleVia.device;
using core.talleVia.prideDexs;

namespace core.sybeTor.dailyReading
{
	/// <summary>
	/// One row per day of a reading plan, holding the template day it is built on and the time the
	/// day was finished; a date_completed of 0 means not finished.
	/// </summary>
	internal class otReadingPlanDay : otManagedData, IReadingPlanDay
	{
		protected IReadingTemplateDay mTemplateDay;

		IList<long> IReadingPlanDay.GetCompletedAssignmentIds()
		{
			// Unwraps the boxed ids into plain longs for callers that only see the interface.
			return GetCompletedAssignmentIds().SafeToList<otInt64, long> (x => x.GetValue (), false);
		}

		private void convHelper()
		{
		}

		// DateCompleted accessors 
		internal virtual long GetDateCompleted ()
		{
			return (getInt64AtColumnNamed (DATE_COMPLETED_COL_WCHAR));
		}

		internal virtual void SetDateCompleted (long DateCompleted)
		{
			putInt64AtColumnNamed (DATE_COMPLETED_COL_WCHAR, DateCompleted);
		}

		// TemplateDayId accessors 
		internal virtual long GetTemplateDayId ()
		{
			return (getInt64AtColumnNamed (TEMPLATE_DAY_ID_COL_WCHAR));
		}

		internal virtual void SetTemplateDayId (long TemplateDayId)
		{
			putInt64AtColumnNamed (TEMPLATE_DAY_ID_COL_WCHAR, TemplateDayId);
		}

		/*! 
		    @method CreateNewReadingPlanDay 
		    @abstract Create a new ReadingPlanDay object and add it to the database. 
		    @result Success/failure. 
		 */
		public static otReadingPlanDay CreateNewReadingPlanDay (otReadingPlan parentReadingPlan, IReadingTemplateDay associatedTemplateDay)
		{
			otReadingPlanDay result = null;
			var values = new otSQLContentValues ();

			values.AppendInt64Value (TEMPLATE_DAY_ID_COL_WCHAR, associatedTemplateDay.GetObjectId ());
			var manager = otDailyReadingManager.Instance ();
			var context = manager.GetManagedDataContext ();
			// The row id is derived from the plan id and template day id, so the same pair always
			// yields the same row and can be found again without a lookup table.
			var planDayId = _getPlanDayIdFromPlanIdAndTemplateDayId (parentReadingPlan.GetObjectId (), associatedTemplateDay.GetObjectId ());
			// Returns null when the row cannot be created; the parent association is made only
			// after the row exists.
			if (context.CreateNewManagedDataWithIdInTableWithValues (planDayId, TableName (), values)) {
				result = new otReadingPlanDay (planDayId, manager, associatedTemplateDay);
				manager.AssociateManagedDataObjects (result, parentReadingPlan);
			}
			values = null;
			return result;
		}

		/*! 
		    @method CreateExistingReadingPlanDay 
		    @abstract Create a new ReadingPlanDay from an existing object in the database. 
		    @result Success/failure. 
		 */
		public static otReadingPlanDay CreateExistingReadingPlanDay (long planDayId, IReadingTemplateDay templateDay)
		{
			otReadingPlanDay result = null;
			var manager = otDailyReadingManager.Instance ();
			var context = manager.GetManagedDataContext ();
			// Returns null rather than an object when no row with this id is in the table.
			if (context.ObjectExistsWithIdInTable (planDayId, TableName ())) {
				result = new otReadingPlanDay (planDayId, manager, templateDay);
			}
			return result;
		}

		/*! 
		    @method CreateExistingReadingPlanDayFromPlanIdAndTemplateDay 
		    @abstract Create a new ReadingPlanDay from an existing object in the database based on the plan ID 
		    and template day Id. 
		    @result Success/failure. 
		 */
		public static otReadingPlanDay CreateExistingReadingPlanDayFromPlanIdAndTemplateDay (long planId, IReadingTemplateDay templateDay)
		{
			otReadingPlanDay result = null;
			// A non-positive plan id or null template day gives null without touching the
			// database.
			if ((planId > 0) && (templateDay != null)) {
				var manager = otDailyReadingManager.Instance ();
				var context = manager.GetManagedDataContext ();
				var planDayId = _getPlanDayIdFromPlanIdAndTemplateDayId (planId, templateDay.GetObjectId ());
				if (context.ObjectExistsWithIdInTable (planDayId, TableName ())) {
					result = new otReadingPlanDay (planDayId, manager, templateDay);
				}
			}
			return result;
		}

		/*
		 *  This function builds a unique Id that is a hash of the combination of the plan Id and the 
		 *  template day Id. There are cases where we want to be able to look up or verify the existence of 
		 *  a plan day in a given reading plan using only the plan and template day Ids, so that function 
		 *  exists and simply calls this one to get the plan day Id. 
		 *  NOTE : For readings, etc you may then have to do a general hash on the 
		 *  plan day hash and the assignment Id. 
		 */
		protected static long _getPlanDayIdFromPlanIdAndTemplateDayId (long planId, long templateDayId)
		{
			// Argument order is template day first, then plan; swapping them would likely yield
			// different ids and lose every stored day.
			return (GeneralHashFunctions.GetPersistentHash (templateDayId, planId));
		}

		/// <summary>
		/// A null manager gives the base a null context.
		/// </summary>
		public otReadingPlanDay (long iuid, otManagedDataManager manager, IReadingTemplateDay templateDay) : 
				base (iuid, TableName (), (manager != null) ? manager.GetManagedDataContext () : null)
		{

			mTemplateDay = templateDay;
		}

		/*! 
		    @method GetTemplateDay 
		    @abstract Gets the associated Reading Plan Template Day object. 
		    @result The RDD object or nil it it's not in the passed context. 
		 */
		public virtual IReadingTemplateDay  GetTemplateDay ()
		{
			return mTemplateDay;
		}

		/*! 
		    @method updateCompletionStatus 
		    @abstract Update the date completed in this reading plan day based on all reading assignment 
		    objects that are complete. 
		 */
		public virtual void  UpdateCompletionStatus ()
		{
			IReadingTemplateDay rtd = GetTemplateDay ();
			
			// Without a template day there is nothing to compare against, so the stored date is
			// left unchanged and nothing is saved.
			if (rtd == null) {// shouldn't happen 
				return;
			}
			
			otArray<otInt64> completedAssignments = GetCompletedAssignmentIds ();
			otArray<IReadingTemplateAssignment> rtAssignments = rtd.GetReadingAssignments ();
			
			// Completion is judged by count only: the day is done when the number of assignments
			// with a date completed equals the number of template assignments; any null or
			// mismatch clears the date.
			if ((completedAssignments == null) || (rtAssignments == null) || (completedAssignments.Length () != rtAssignments.Length ())) {
				// Writes 0 only when a date is set, avoiding a needless column write.
				if (GetDateCompleted () != 0) {
					SetDateCompleted (0);
				}
			} else if (completedAssignments.Length () == rtAssignments.Length ()) {
				// This day is complete
				// Mark the completed time, but don't use the go notification, since this is only the 
				// day, whereas the plan still might not be finished.. 
				var timeCompleted = otDevice.Instance ().GetUTCTime ();
				// Each call while complete stamps the current UTC time again, so the recorded date
				// moves to the latest update.
				SetDateCompleted (timeCompleted);
			}
			
			Save ();
		}

		/*! 
		    @method clearCompletedStatus 
		    @abstract The inverse of updateCompletionStatus. 
		 */
		public virtual void  ClearCompletedStatus ()
		{
			// Each completed assignment is reset as well, otherwise the next
			// UpdateCompletionStatus would mark the day complete again.
			otArray<otInt64> completedAssignments = GetCompletedAssignmentIds ();
			
			if (completedAssignments != null) {
				for (int i = 0; i < completedAssignments.Length (); i++) {
					otReadingAssignment ra = otReadingAssignment.CreateExistingReadingAssignment (completedAssignments.GetAt (i).GetValue ());
					ra.SetDateCompleted (0);
					ra.Save ();
				}
			}
			
			SetDateCompleted (0);
			
			Save ();
		}

		/*! 
		    @method isCompleted 
		    @abstract Whether or not the day has been completed based on the completed assignments. 
		 */
		public virtual bool IsCompleted ()
		{
			IReadingTemplateDay rtd = GetTemplateDay ();
			if (rtd == null) {
				otLogger.Instance ().LogError ("otReadingPlanDay::IsCompleted ended up with null templateDay".PrintF ());
				return false;
			}
			var completedAssignments = GetCompletedAssignmentIds ();
			var rtAssignments = rtd.GetReadingAssignments ();
			// Throws if either fetch returns null, unlike UpdateCompletionStatus which treats null
			// as not complete.
			return (completedAssignments.Length () == rtAssignments.Length ());
		}

		/*! 
		    @method getCompletedAssignmentIds 
		    @abstract Returns all of the completed assignments for this plan day. 
		 */
		public virtual otArray<otInt64> GetCompletedAssignmentIds ()
		{
			otManagedDataMappingTableStrings mappingTableStrings = otDailyReadingManager.Instance ().GetMappingTableStringsForTables (TableName (), otReadingAssignment.TableName ());
			var fetchPredicate = new otFetchPredicate ();
			// Joins through the mapping table's left column to this day's id and keeps only
			// assignments whose date completed is greater than 0.
			fetchPredicate.AndColumnConstraint (mappingTableStrings.GetLeftMappingColName (), GetObjectId ());
			fetchPredicate.AndColumnConstraint (otReadingAssignment.DATE_COMPLETED_COL_WCHAR, 0, otFetchPredicate.COND_GT);
			
			var request = new otFetchRequest (otReadingAssignment.TableName ());
			request.SetPredicate (fetchPredicate);
			fetchPredicate = null;

			var result = otDailyReadingManager.Instance ().PerformFetchRequest (request);
			
			request = null;
			return (result);
		}

		/*! 
		    @overload 
		    @method tableName 
		    @abstract Return the Name of the Database Table that we store these objects in. 
		 */
		public override core.talleVia.types.otString GetTableName ()
		{
			// Relies on TableModel having already run, since mTableModel is built lazily there.
			return mTableModel.GetTableName ();
		}

		public static otString TableName ()
		{
			return TableModel ().GetTableName ();
		}

		/*! 
		    @method tableModel 
		    @abstract */
		public static otTableModel TableModel ()
		{
			// Built once and cached in a static; this check-then-set is not locked, so two threads
			// can both build it.
			if (mTableModel == null) {
				mTableModel = new otTableModel (TABLE_NAME_WCHAR);
				// date_completed int 
				var dateCompleted = new otTableModelAttribute ();
				dateCompleted.SetName (DATE_COMPLETED_COL_WCHAR);
				dateCompleted.SetType (otDataModel.MODEL_TYPE_INT64);
				dateCompleted.SetOptional (false);
				// Defaults to 0 so a new day starts as not completed.
				dateCompleted.SetDefaultValue (0);
				dateCompleted.SetUnique (false);
				mTableModel.AddAttribute (dateCompleted);
				dateCompleted = null;
				// template_day_id int 
				var templateDayId = new otTableModelAttribute ();
				templateDayId.SetName (TEMPLATE_DAY_ID_COL_WCHAR);
				templateDayId.SetType (otDataModel.MODEL_TYPE_INT64);
				templateDayId.SetOptional (false);
				templateDayId.SetUnique (false);
				mTableModel.AddAttribute (templateDayId);
				templateDayId = null;
			}
			return (mTableModel);
		}

		internal static otTableModel mTableModel = null;

		internal static string TABLE_NAME_WCHAR = "reading_plan_days";

		internal static string DATE_COMPLETED_COL_WCHAR = "date_completed";
		/// <summary>
		/// Column name must match the stored schema; renaming it orphans existing data.
		/// </summary>
		internal static string TEMPLATE_DAY_ID_COL_WCHAR = "zz_template_day_id";
		internal static string READING_PLAN_ID_COL_WCHAR = "reading_plan_id";
	}
}
