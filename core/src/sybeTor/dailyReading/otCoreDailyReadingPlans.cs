using System;
using core.otData;
using core.otData.managedData;
using core.talleVia;
using core.talleVia.device;
using core.talleVia.types;
using core.talleVia.util;
using core.otData.sql;
using core.sybeTor.dailyReading.readingTemplateAssignment;
using core.sybeTor.dailyReading.readingTemplate;
using core.sybeTor.dailyReading;

namespace core.sybeTor.dailyReading {
	/**
	 * class DailyReadingManager
	 * Nexus for bulk functions
	 * Depends extremely heavily on otDailyReadingManager
	 */

	public static class DailyReadingManager {
		/**
		 * public static String TemplateListUpdated()
		 * Gets the notification string that clients should subscribe to for template list update notifications
		 * @return The string to subscribe to
		 */
		public static string TemplateListUpdated {
			get {
				return core.sybeTor.dailyReading.otDailyReadingManager.TEMPLATE_LIST_UPDATED_NOTIFICATION;
			}
		}
	};

	//------------------------ Reading Assignment ------------------------

	internal class otReadingAssignment : otManagedData, IReadingAssignment {
		private void convHelper() {
		}

		// Reading Time methods
		internal virtual long GetReadingTime() {
			// Return stored data
			return getInt64AtColumnNamed(READING_TIME_COL_WCHAR);
		}
		internal virtual void SetReadingTime(long ReadingTime) {
			// Assign data as-is
			putInt64AtColumnNamed(READING_TIME_COL_WCHAR, ReadingTime);
		}


		// Date Completed methods
		internal virtual long GetDateCompleted() {
			// Return stored data
			return getInt64AtColumnNamed(DATE_COMPLETED_COL_WCHAR);
		}
		internal virtual void SetDateCompleted(long DateCompleted) {
			// Assign data as-is
			putInt64AtColumnNamed(DATE_COMPLETED_COL_WCHAR, DateCompleted);
		}


		// Template Assignment Id methods
		internal virtual long GetTemplateAssignmentId() {
			// Return stored data
			return getInt64AtColumnNamed(TEMPLATE_ASSIGNMENT_ID_COL_WCHAR);
		}
		internal virtual void SetTemplateAssignmentId(long TemplateAssignmentId) {
			// Assign data as-is
			putInt64AtColumnNamed(TEMPLATE_ASSIGNMENT_ID_COL_WCHAR, TemplateAssignmentId);
		}

		// Note: parentReadingDay may be null
		public static otReadingAssignment CreateNewReadingAssignment(
			otReadingPlan parentReadingPlan,
			otReadingPlanDay parentReadingDay,
			IReadingTemplateAssignment associatedTemplateAssignment) {
			// Result holder
			otReadingAssignment result = null;

			// Without a plan or template assignment the method returns null and writes nothing.
			if (parentReadingPlan != null && associatedTemplateAssignment != null) {
				// Obtain the manager and data context

				otDailyReadingManager mgr = otDailyReadingManager.Instance();
				otManagedDataContext ctx = mgr.GetManagedDataContext();
				if(ctx != null) {

					// Assign col/value pairs
					otSQLContentValues v = new otSQLContentValues();

					// Generate an id for the assignment
					long assignmentId = _generateAssignmentIdFromPlanIdAndTemplateAssignmentId(parentReadingPlan.GetObjectId(), associatedTemplateAssignment.GetObjectId());

					// Now assign the mapping table ids
					otManagedDataMappingTableStrings planMappingTableStrings = mgr.GetMappingTableStringsForTables(TableName(), otReadingPlan.TableName());
					// Both mapping lookups pair this table with a parent table; the left column
					// name is where the parent object id is written.
					otManagedDataMappingTableStrings dayMappingTableStrings = mgr.GetMappingTableStringsForTables(TableName(), otReadingPlanDay.TableName());

					v.AppendInt64Value(TEMPLATE_ASSIGNMENT_ID_COL_WCHAR, associatedTemplateAssignment.GetObjectId());
					v.AppendInt64Value(planMappingTableStrings.GetLeftMappingColName(), parentReadingPlan.GetObjectId());
					// The day link is optional; with no day, its mapping column is left to
					// whatever the store supplies.
					if (parentReadingDay != null) {
						v.AppendInt64Value(dayMappingTableStrings.GetLeftMappingColName(), parentReadingDay.GetObjectId());
					}

					// Assign the current date as the creation date
					v.AppendInt64Value(DATE_COMPLETED_COL_WCHAR, otDevice.Instance().GetUTCTime());

					// The row only counts as created when the context reports success; otherwise
					// null is returned and no object is built.
					if(ctx.CreateNewManagedDataWithIdInTableWithValues(assignmentId, TableName(), v)) {
						// Create my return object
						result = new otReadingAssignment(assignmentId, mgr);
					}

					v = null;
				}
			} // end check for null plan or template assignment

			return result;
		}
		/// <summary>
		/// Recomputes the hashed id from the pair and returns null when no row exists for it.
		/// </summary>
		public static otReadingAssignment CreateExistingReadingAssignmentFromPlanIdAndTemplateAssignmentId(long planId, long templateAssignmentId) {
			return CreateExistingReadingAssignment(_generateAssignmentIdFromPlanIdAndTemplateAssignmentId(planId, templateAssignmentId));
		}
		public static otReadingAssignment CreateExistingReadingAssignment(long assignmentId) {
			// Result holder
			otReadingAssignment result = null;

			// Obtain the DB handle
			otDailyReadingManager mgr = otDailyReadingManager.Instance();
			// Unlike the creation path, the context is not checked for null here.
			otManagedDataContext ctx = mgr.GetManagedDataContext();
			// Ensure the object exists
			if(ctx.ObjectExistsWithIdInTable(assignmentId, TableName())) {
				// Create my return object
				result = new otReadingAssignment(assignmentId, mgr);
			}

			return result;
		}

		/// <summary>
		/// The id is a persistent hash of the template assignment id and plan id, so the same pair
		/// always maps to the same assignment row; this is what lets
		/// CreateExistingReadingAssignmentFromPlanIdAndTemplateAssignmentId find a row without a
		/// lookup table. The argument order passed to the hash must not change, or existing rows
		/// become unreachable.
		/// </summary>
		public static long _generateAssignmentIdFromPlanIdAndTemplateAssignmentId(long planId, long templateAssignmentId) {
			return GeneralHashFunctions.GetPersistentHash(templateAssignmentId, planId);
		}

		// Constructor
		public otReadingAssignment(long iuid, otManagedDataManager manager) :
			base(iuid, 
				otReadingAssignment.TableName(), 
				manager != null ? manager.GetManagedDataContext() : null) {
		}
		/// <summary>
		/// A stored value of zero, the column default, means not completed; any positive time means
		/// completed.
		/// </summary>
		public virtual bool IsComplete() {
			// That's easy - is the date complete > 0?
			return GetDateCompleted() > 0;
		}

		// Table Name
		public override otString GetTableName() {
			// Reads the cached field directly, so it relies on TableModel having run first, as it
			// does when the constructor calls TableName.
			return mTableModel.GetTableName();
		}
		public static otString TableName() {
			return TableModel().GetTableName();
		}

		/** Table model */
		internal static otTableModel mTableModel = null;
		/// <summary>
		/// The model is built lazily on first use and cached in a static field shared by all
		/// instances.
		/// </summary>
		public static otTableModel TableModel() {
			if (mTableModel == null) {
				mTableModel = new otTableModel(TABLE_NAME_WCHAR);

				otTableModelAttribute attr = new otTableModelAttribute();

				attr.SetName(READING_TIME_COL_WCHAR);
				attr.SetType(otDataModel.MODEL_TYPE_INT64);
				attr.SetOptional(false);
				attr.SetDefaultValue((long) 0);
				attr.SetUnique(false);

				mTableModel.AddAttribute(attr);

				attr = null;

				attr = new otTableModelAttribute();

				attr.SetName(DATE_COMPLETED_COL_WCHAR);
				attr.SetType(otDataModel.MODEL_TYPE_INT64);
				attr.SetOptional(false);
				attr.SetDefaultValue((long) 0);
				attr.SetUnique(false);

				mTableModel.AddAttribute(attr);

				attr = null;

				attr = new otTableModelAttribute();

				// This column has no default value, unlike the two columns above, so every insert
				// must supply it.
				attr.SetName(TEMPLATE_ASSIGNMENT_ID_COL_WCHAR);
				attr.SetType(otDataModel.MODEL_TYPE_INT64);
				attr.SetOptional(false);
				attr.SetUnique(false);

				mTableModel.AddAttribute(attr);

				attr = null;
			}

			return mTableModel;
		}

		/** Schema Columns */
		internal static string TABLE_NAME_WCHAR = "reading_plan_assignments";

		internal static string READING_TIME_COL_WCHAR = "reading_time";
		internal static string DATE_COMPLETED_COL_WCHAR = "date_completed";
		internal static string TEMPLATE_ASSIGNMENT_ID_COL_WCHAR = "zz_template_assignment_id";
	}
}
