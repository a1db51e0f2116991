/*
 * Stores and manages search state: past search events, named filters made of book ranges, the
 * order of those filters, and the default search options, all kept as one managed data set through
 * the otManagedDataManager base class. Instance() builds one shared manager and runs
 * InitContextManager, which runs the base initialization first and then SetDefaults. SetDefaults
 * inserts whichever default filters, their ranges, the anonymous filter and the default options
 * row are missing. DataModel() describes the four tables and the filter/range and filter/options
 * relationships the base class works from. For a database below version 2,
 * performUpgradePreDataManager copies the search event rows out and drops their table, and
 * performUpgradePostDataManager writes them back with doc_id turned into a product id. Filters are
 * ordered by their user priority column, and MoveFilterFromIndexToIndex shifts neighbouring
 * filters so that order stays gap-free whenever a filter is added, hidden or reordered.
 */
using System;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.thread;
using core.talleVia.application;
using core.talleVia.prideDexs;
using core.talleVia.prideDexs.windows;
using core.otData.sql;
using core.otData.managedData;
using core.sybeTor.library;

using core.melreTor;

namespace core.sybeTor.search
{
    /// <summary>
    /// Each wrapper object this manager creates (events, filters, ranges, options) gets the manager
    /// itself as owner. All reads and writes go through the inherited mManagedDataContext, and
    /// several methods below do nothing when that context is null.
    /// </summary>
    internal class otSearchContextManager : otManagedDataManager, ISearchContextManager
    {

        #region - Attributes
        #region - Static Attributes
        // Singleton Attributes
        //
        private static otSearchContextManager mInstance;
        /// <summary>
        /// Instance() locks on this object, so two threads making the first call concurrently still
        /// build and initialize just one manager.
        /// </summary>
        private static otThreadMutex mLock = new otThreadMutex();
        // model attributes
        private static otDataModel mDataModel;

        /* SOME RANGING RESTRICTIONS FOR THE OLD SEARCH SYSTEMS */
        private static long MAX_FILTER_SORT_INDEX = 1000000;
        /// <summary>
        /// Data set name handed to the base constructor.
        /// </summary>
        private static string MANAGED_DATA_SET_NAME_WCHAR = "managed_search_options";
        /// <summary>
        /// Name of the same data set as shown to the user, also handed to the base constructor.
        /// </summary>
        private static string MANAGED_DATA_SET_NAME_FOR_UI_WCHAR = "Search Options";
        /// <summary>
        /// Schema version returned by GetExpectedVersion. performUpgradePreDataManager migrates any
        /// database whose current version is below this value of 2.
        /// </summary>
        private static int CURRENT_VERSION = 2;
        #endregion
        #region - Instance Attributes
        protected otSyncDataAccessor mAccessor;
        /// <summary>
        /// Search event rows copied out by performUpgradePreDataManager and held in memory until
        /// performUpgradePostDataManager writes them back and sets this to null again. Null means
        /// there is nothing to restore.
        /// </summary>
        protected otArray<otSQLRow> mDatabaseUpgradeResults;
        #endregion
        #endregion


        #region - Constructors

        private void convHelper()
        {
        }

        /// <summary>
        /// Hands the data set names to the base class and starts with no context, accessor or
        /// pending upgrade rows. Methods that check mManagedDataContext for null return early or
        /// return null until it is assigned.
        /// </summary>
        public otSearchContextManager()
			: base(MANAGED_DATA_SET_NAME_WCHAR, MANAGED_DATA_SET_NAME_FOR_UI_WCHAR)
		{
			// data member attributes handled via super class constructor
            //
			// Search Controller Attributes
			mManagedDataContext = null;
			mAccessor = null;
			mDatabaseUpgradeResults = null;
		}

		#endregion


		#region - Data Model
		/// <summary>
		/// Builds the schema once and caches it. Each relationship is constructed with one table,
		/// added to that same table's model, and given another table as destination, with an
		/// inverse set on the other side. The search event table is added with no relationships at
		/// all.
		/// </summary>
		public static otDataModel DataModel()
		{
			if (mDataModel == null)
			{
				mDataModel = new otDataModel();

				// Table models come from the wrapper classes, so column definitions live with each
				// wrapper type and not here.
				otTableModel recent_search_model = otManagedSearchEvent.TableModel();
				otTableModel search_range_model = otManagedSearchRangeFilter.TableModel();
				otTableModel search_filter_model = otManagedSearchFilter.TableModel();
				otTableModel search_options_model = otManagedSearchOptions.TableModel();

				// First pair links filters and range filters. The relationship constructed with
				// the filter table is to-many toward range filters and uses the cascade delete
				// rule, so removing a filter is set to take its ranges with it. The inverse is
				// constructed with the range table and is to-one with the nullify rule.
				otTableModelRelationship search_filter_model_relationship_range = new otTableModelRelationship(search_filter_model);
				otTableModelRelationship search_filter_model_relationship_filter = new otTableModelRelationship(search_range_model);

				search_filter_model_relationship_range.SetToMany(true);
				search_filter_model_relationship_filter.SetToMany(false);

				// Each side is registered as the other's inverse before destinations and delete
				// rules are set. Both halves must name each other for the pair to describe one
				// link.
				search_filter_model_relationship_range.SetInverseRelationship(search_filter_model_relationship_filter);
				search_filter_model_relationship_filter.SetInverseRelationship(search_filter_model_relationship_range);

				search_filter_model_relationship_range.SetDestinationTable(search_range_model);
				search_filter_model_relationship_filter.SetDestinationTable(search_filter_model);

				search_filter_model_relationship_range.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_CASCADE);
				search_filter_model_relationship_filter.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_NILLIFY);

				// Each relationship is added to the table model it was constructed with: the
				// to-many half to filters, the to-one half to ranges.
				search_filter_model.AddRelationship(search_filter_model_relationship_range);
				search_range_model.AddRelationship(search_filter_model_relationship_filter);

                search_filter_model_relationship_range = null;
                search_filter_model_relationship_filter = null;
                
				// Second pair links search options and filters. The half constructed with the
				// options table is to-one toward filters with the do-nothing delete rule, which
				// matches an options row having a single filter through GetFilter(). The half
				// constructed with the filter table is the to-many inverse toward options, with
				// the nullify rule.
				otTableModelRelationship search_filter_model_relationship_filter2 = new otTableModelRelationship(search_options_model);
				otTableModelRelationship search_options_model_relationship = new otTableModelRelationship(search_filter_model);

				search_filter_model_relationship_filter2.SetToMany(false);
				search_options_model_relationship.SetToMany(true);

				search_filter_model_relationship_filter2.SetInverseRelationship(search_options_model_relationship);
				search_options_model_relationship.SetInverseRelationship(search_filter_model_relationship_filter2);

				search_filter_model_relationship_filter2.SetDestinationTable(search_filter_model);
				search_options_model_relationship.SetDestinationTable(search_options_model);

				search_filter_model_relationship_filter2.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_DO_NOTHING);
				search_options_model_relationship.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_NILLIFY);

				search_options_model.AddRelationship(search_filter_model_relationship_filter2);
				search_filter_model.AddRelationship(search_options_model_relationship);

                search_filter_model_relationship_filter2 = null;
                search_options_model_relationship = null;
                
				// The tables are added only after all relationships are wired, and only inside the
				// null check, so later calls return the finished model without rebuilding it.
				mDataModel.AddTable(recent_search_model);
				mDataModel.AddTable(search_range_model);
				mDataModel.AddTable(search_filter_model);
				mDataModel.AddTable(search_options_model);

            }

			return mDataModel;
		}

		/// <summary>
		/// Every instance returns the same static model, so the base class sees one schema
		/// regardless of which manager asks.
		/// </summary>
		public override otDataModel GetDataModel()
		{
			return otSearchContextManager.DataModel();
		}
		#endregion


		#region - Upgrade
		/// <summary>
		/// Runs the part of the version 2 migration that must come before the data manager's own
		/// setup. It copies every row of the search event table into mDatabaseUpgradeResults, drops
		/// that table, and deletes the event table's entries from __1_dirty_items__.
		/// performUpgradePostDataManager later reads the array, so this step has to run first or
		/// the saved rows are lost with the dropped table.
		/// </summary>
		protected override bool performUpgradePreDataManager()
		{
			bool error = false;

			// The migration applies only to databases below version 2. A database already at
			// version 2 skips it, leaves mDatabaseUpgradeResults null, and so also makes the
			// post-upgrade step do nothing.
			if (GetCurrentDatabaseVersion() < 2)
			{
				// All three statements are formatted up front with the event table's name
				// substituted for the first placeholder.
				otString select_query = otString.CreateStringWithFormat("SELECT * FROM %1$@", otManagedSearchEvent.TableName().ToPlatformString());
				// Deletes the rows in __1_dirty_items__ whose referring_table column holds the
				// event table's name, so nothing there still points into the table being dropped.
				otString remove_query = otString.CreateStringWithFormat("DELETE FROM %1$@ WHERE %2$@ = '%3$@'", "__1_dirty_items__", "referring_table", otManagedSearchEvent.TableName().ToPlatformString());
				otString drop_table_query = otString.CreateStringWithFormat("DROP TABLE IF EXISTS %1$@", otManagedSearchEvent.TableName().ToPlatformString());

				// The existence check, copy, drop and cleanup run between one begin and end pair,
				// so they are grouped as one transaction.
				mManagedDataContext.GetAccessor().BeginSQLTransaction();


				// Looks the table up in sqlite_master first, so SELECT * runs only when the event
				// table exists. On a database without that table nothing is copied and
				// mDatabaseUpgradeResults stays null.
				ISQLCursor cursor = mManagedDataContext.GetAccessor().CreateCursorFromQuery(otString.StringWithFormat("SELECT * FROM sqlite_master WHERE name = '%1$@'", otManagedSearchEvent.TableName().ToPlatformString()));
                if (cursor != null && cursor.First())
				{
					mDatabaseUpgradeResults = null;
					// The whole table is read into an array before the drop below, because these
					// rows have to outlive the table they came from.
					mDatabaseUpgradeResults = mManagedDataContext.GetAccessor().CreateRowsArrayFromQueryNonVirtualized(select_query, null);
				}

				// DROP TABLE IF EXISTS does not fail when the table is absent, so this runs
				// whether or not the copy above happened.
				mManagedDataContext.GetAccessor().ExecuteSQLStatement(drop_table_query);
				mManagedDataContext.GetAccessor().ExecuteSQLStatement(remove_query);

				mManagedDataContext.GetAccessor().EndSQLTransaction();
				// Called after the transaction ends, once the event table is gone, so the
				// accessor's record of existing tables is refreshed to match.
				mManagedDataContext.GetAccessor().ResetKnownTables();

                select_query = null;
                remove_query = null;
                drop_table_query = null;
                cursor = null;
            }

			return !error;
		}


		/// <summary>
		/// Writes the rows saved by performUpgradePreDataManager back into the event table through
		/// the managed context, inside one transaction, and then clears the array. A second call
		/// finds null and does nothing.
		/// </summary>
		protected override bool performUpgradePostDataManager()
		{
			bool error = false;

			if (mDatabaseUpgradeResults != null)
			{
				// The count is taken once. Rows that are null inside the array are skipped without
				// stopping the loop.
				int count = mDatabaseUpgradeResults.Length();
				mManagedDataContext.GetAccessor().BeginSQLTransaction();
				for (int i = 0; i < count; i++)
				{
					otSQLRow result = mDatabaseUpgradeResults.GetAt(i);

					otSQLContentValues cv = null;
					long id = -1;

					if (result != null)
					{
						// Column 0 of each saved row is taken as its row id. The remaining columns
						// are copied by name into cv as string values.
						id = result.GetValueAsIntegerForColumnAtIndex(0);
						cv = new otSQLContentValues();

						int column_count = result.GetColumnCount();
						// Starts at column 1 so the id column is used only as the explicit id,
						// never as a value.
						for (int j = 1; j < column_count; j++)
						{
							otString column_name = result.GetColumnName(j);
							otString column_value = result.GetValueAsStringForColumnAtIndex(j);
							
							// Renames the old doc_id column, matched through Equals with its
							// second argument true. Example: a saved row (id 12, search string,
							// doc_id) keeps its search string. Its doc_id integer goes through
							// otLibrary.GetProductIdFrom_DeprecatedDocId, is formatted back to a
							// decimal string by %1$lli, and is stored under the product id column
							// name.
							if (column_name.Equals("doc_id", true))
							{
								column_name = otString.StringWithWChars(otManagedSearchEvent.SEARCH_EVENT_PRODUCT_ID_COL_WCHAR);
								long product_id = otLibrary.GetProductIdFrom_DeprecatedDocId(result.GetValueAsIntegerForColumnAtIndex(j));
								column_value = otString.StringWithFormat("%1$lli", product_id);
							}

							// Empty column names and null values are skipped, so columns that were
							// NULL in the old row are left out of the new insert entirely.
							if (column_name != null && (long)column_name.Length() > 0 && column_value != null)
							{
								cv.AppendStringValue(column_name, column_value);
							}
                        }

						// Rows whose id is 0 or below are not restored. Positive ids are
						// re-created with the same id, so each restored event keeps the id it had
						// before the migration.
						if (id > 0)
						{
							mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(id, otManagedSearchEvent.TableName(), cv);
						}

                        cv = null;
                    }
				}

				mManagedDataContext.GetAccessor().EndSQLTransaction();
				// Releasing the array marks the migration as done for this manager.
				mDatabaseUpgradeResults = null;
			}

			return !error;
		}
		#endregion

		#region - Ini
		/// <summary>
		/// Compared by the base class against the stored database version. It matches the &lt; 2
		/// test in performUpgradePreDataManager.
		/// </summary>
		public override int GetExpectedVersion()
		{
			return CURRENT_VERSION;
		}

		/// <summary>
		/// Makes sure the built-in rows exist. Each block checks one fixed filter id and creates
		/// that filter and its ranges only when the id is missing, so running this at every
		/// initialization fills gaps and leaves existing rows, and any ranges they lost, untouched.
		/// A failure in one block sets error but the later blocks still run. The result is true
		/// only when no create or association call reported failure.
		/// </summary>
		public virtual bool SetDefaults()
		{
            bool error = false;
            // Default filter 0. Like every default filter below, it is stored under its fixed id
            // with a constant title and a user priority equal to that id, so default filters sort
            // by their ids. It gets two book ranges: 1 to 39 and 67 to 93.
            if (!mManagedDataContext.ObjectExistsWithIdInTable(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_0_ID, otManagedSearchFilter.TableName()))
            {

                otSQLContentValues cv = new otSQLContentValues();
                cv.AppendStringValue(otManagedSearchFilter.SEARCH_FILTER_TITLE_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_0_WCHAR);
                cv.AppendInt64Value(otManagedSearchFilter.SEARCH_FILTER_USER_PRIORITY_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_0_ID);
                // aff is false when the filter row could not be inserted. In that case no ranges
                // are added and the else branch records the error.
                bool aff = mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_0_ID, otManagedSearchFilter.TableName(), cv);
                cv = null;

                if (aff)
                {
                    // The wrapper is built only after the insert succeeded. It serves as the
                    // owning side of every association made in this block.
                    otManagedSearchFilter filter = new otManagedSearchFilter(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_0_ID, this);

                    cv = new otSQLContentValues();
                    // Each range row holds only a start and an end book number and gets a
                    // generated id. It is tied to its filter afterwards, not by a column set here.
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 1);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 39);
                    long range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    // A generated id of 0 or below means the range insert failed. That range is
                    // then not associated and the error is recorded, but the next range in the
                    // block is still attempted.
                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        // Links the range to the filter through the filter/range relationship
                        // defined in DataModel.
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    // Second range of filter 0, books 67 to 93, built the same way with a fresh
                    // content values object.
                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 67);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 93);
                    range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    filter = null;
                }
                else
                {
                    error = true;
                }
            }

            // Default filter 1, with one range covering books 40 to 66.
            if (!mManagedDataContext.ObjectExistsWithIdInTable(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_1_ID, otManagedSearchFilter.TableName()))
            {
                otSQLContentValues cv = new otSQLContentValues();
                cv.AppendStringValue(otManagedSearchFilter.SEARCH_FILTER_TITLE_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_1_WCHAR);
                cv.AppendInt64Value(otManagedSearchFilter.SEARCH_FILTER_USER_PRIORITY_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_1_ID);
                bool aff = mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_1_ID, otManagedSearchFilter.TableName(), cv);
                cv = null;

                if (aff)
                {
                    otManagedSearchFilter filter = new otManagedSearchFilter(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_1_ID, this);

                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 40);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 66);
                    long range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    filter = null;
                }
                else
                {
                    error = true;
                }
            }

            // Default filter 2, with one range covering books 1 to 5.
            if (!mManagedDataContext.ObjectExistsWithIdInTable(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_2_ID, otManagedSearchFilter.TableName()))
            {
                otSQLContentValues cv = new otSQLContentValues();
                cv.AppendStringValue(otManagedSearchFilter.SEARCH_FILTER_TITLE_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_2_WCHAR);
                cv.AppendInt64Value(otManagedSearchFilter.SEARCH_FILTER_USER_PRIORITY_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_2_ID);
                bool aff = mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_2_ID, otManagedSearchFilter.TableName(), cv);
                cv = null;

                if (aff)
                {
                    otManagedSearchFilter filter = new otManagedSearchFilter(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_2_ID, this);

                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 1);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 5);
                    long range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    filter = null;
                }
                else
                {
                    error = true;
                }
            }

            // Default filter 3, with six ranges: 6 to 17, 67 to 68, 77 to 79, 82 to 84, 88 to 89
            // and 91 to 91. When start equals end, as in 91 to 91, the range covers a single book
            // number.
            if (!mManagedDataContext.ObjectExistsWithIdInTable(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_3_ID, otManagedSearchFilter.TableName()))
            {
                otSQLContentValues cv = new otSQLContentValues();
                cv.AppendStringValue(otManagedSearchFilter.SEARCH_FILTER_TITLE_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_3_WCHAR);
                cv.AppendInt64Value(otManagedSearchFilter.SEARCH_FILTER_USER_PRIORITY_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_3_ID);
                bool aff = mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_3_ID, otManagedSearchFilter.TableName(), cv);
                cv = null;

                if (aff)
                {
                    otManagedSearchFilter filter = new otManagedSearchFilter(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_3_ID, this);

                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 6);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 17);
                    long range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    // Later ranges of filter 3 reuse range_id and cv. Each gets its own check, so
                    // one failed insert does not stop the others.
                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 67);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 68);
                    range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 77);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 79);
                    range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 82);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 84);
                    range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 88);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 89);
                    range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 91);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 91);
                    range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    filter = null;
                }
                else
                {
                    error = true;
                }
            }

            // Default filter 4, with one single-book range, 19 to 19.
            if (!mManagedDataContext.ObjectExistsWithIdInTable(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_4_ID, otManagedSearchFilter.TableName()))
            {
                otSQLContentValues cv = new otSQLContentValues();
                cv.AppendStringValue(otManagedSearchFilter.SEARCH_FILTER_TITLE_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_4_WCHAR);
                cv.AppendInt64Value(otManagedSearchFilter.SEARCH_FILTER_USER_PRIORITY_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_4_ID);
                bool aff = mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_4_ID, otManagedSearchFilter.TableName(), cv);
                cv = null;

                if (aff)
                {
                    otManagedSearchFilter filter = new otManagedSearchFilter(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_4_ID, this);

                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 19);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 19);
                    long range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    filter = null;
                }
                else
                {
                    error = true;
                }
            }

            // Default filter 5, with three ranges: 18 to 22, 70 to 71 and 86 to 87.
            if (!mManagedDataContext.ObjectExistsWithIdInTable(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_5_ID, otManagedSearchFilter.TableName()))
            {
                otSQLContentValues cv = new otSQLContentValues();
                cv.AppendStringValue(otManagedSearchFilter.SEARCH_FILTER_TITLE_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_5_WCHAR);
                cv.AppendInt64Value(otManagedSearchFilter.SEARCH_FILTER_USER_PRIORITY_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_5_ID);
                bool aff = mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_5_ID, otManagedSearchFilter.TableName(), cv);
                cv = null;

                if (aff)
                {
                    otManagedSearchFilter filter = new otManagedSearchFilter(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_5_ID, this);

                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 18);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 22);
                    long range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 70);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 71);
                    range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 86);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 87);
                    range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    filter = null;
                }
                else
                {
                    error = true;
                }
            }

            // Default filter 6, with five ranges: 23 to 39, 72 to 73, 75 to 76, 90 to 90 and 92 to
            // 93.
            if (!mManagedDataContext.ObjectExistsWithIdInTable(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_6_ID, otManagedSearchFilter.TableName()))
            {
                otSQLContentValues cv = new otSQLContentValues();
                cv.AppendStringValue(otManagedSearchFilter.SEARCH_FILTER_TITLE_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_6_WCHAR);
                cv.AppendInt64Value(otManagedSearchFilter.SEARCH_FILTER_USER_PRIORITY_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_6_ID);
                bool aff = mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_6_ID, otManagedSearchFilter.TableName(), cv);
                cv = null;

                if (aff)
                {
                    otManagedSearchFilter filter = new otManagedSearchFilter(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_6_ID, this);

                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 23);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 39);
                    long range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 72);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 73);
                    range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 75);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 76);
                    range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 90);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 90);
                    range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 92);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 93);
                    range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    filter = null;
                }
                else
                {
                    error = true;
                }
            }

            // Default filter 7, with one range covering books 40 to 43.
            if (!mManagedDataContext.ObjectExistsWithIdInTable(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_7_ID, otManagedSearchFilter.TableName()))
            {
                otSQLContentValues cv = new otSQLContentValues();
                cv.AppendStringValue(otManagedSearchFilter.SEARCH_FILTER_TITLE_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_7_WCHAR);
                cv.AppendInt64Value(otManagedSearchFilter.SEARCH_FILTER_USER_PRIORITY_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_7_ID);
                bool aff = mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_7_ID, otManagedSearchFilter.TableName(), cv);
                cv = null;

                if (aff)
                {
                    otManagedSearchFilter filter = new otManagedSearchFilter(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_7_ID, this);

                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 40);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 43);
                    long range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    filter = null;
                }
                else
                {
                    error = true;
                }
            }

            // Default filter 8, with one single-book range, 44 to 44.
            if (!mManagedDataContext.ObjectExistsWithIdInTable(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_8_ID, otManagedSearchFilter.TableName()))
            {
                otSQLContentValues cv = new otSQLContentValues();
                cv.AppendStringValue(otManagedSearchFilter.SEARCH_FILTER_TITLE_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_8_WCHAR);
                cv.AppendInt64Value(otManagedSearchFilter.SEARCH_FILTER_USER_PRIORITY_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_8_ID);
                bool aff = mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_8_ID, otManagedSearchFilter.TableName(), cv);
                cv = null;

                if (aff)
                {
                    otManagedSearchFilter filter = new otManagedSearchFilter(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_8_ID, this);

                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 44);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 44);
                    long range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    filter = null;
                }
                else
                {
                    error = true;
                }
            }

            // Default filter 9, with one range covering books 45 to 65.
            if (!mManagedDataContext.ObjectExistsWithIdInTable(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_9_ID, otManagedSearchFilter.TableName()))
            {
                otSQLContentValues cv = new otSQLContentValues();
                cv.AppendStringValue(otManagedSearchFilter.SEARCH_FILTER_TITLE_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_9_WCHAR);
                cv.AppendInt64Value(otManagedSearchFilter.SEARCH_FILTER_USER_PRIORITY_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_9_ID);
                bool aff = mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_9_ID, otManagedSearchFilter.TableName(), cv);
                cv = null;

                if (aff)
                {
                    otManagedSearchFilter filter = new otManagedSearchFilter(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_9_ID, this);

                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 45);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 65);
                    long range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    filter = null;
                }
                else
                {
                    error = true;
                }
            }

            // Default filter 10, with one range covering books 45 to 57. That range lies inside
            // filter 9's range, so ranges from different filters may overlap.
            if (!mManagedDataContext.ObjectExistsWithIdInTable(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_10_ID, otManagedSearchFilter.TableName()))
            {
                otSQLContentValues cv = new otSQLContentValues();
                cv.AppendStringValue(otManagedSearchFilter.SEARCH_FILTER_TITLE_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_10_WCHAR);
                cv.AppendInt64Value(otManagedSearchFilter.SEARCH_FILTER_USER_PRIORITY_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_10_ID);
                bool aff = mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_10_ID, otManagedSearchFilter.TableName(), cv);
                cv = null;

                if (aff)
                {
                    otManagedSearchFilter filter = new otManagedSearchFilter(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_10_ID, this);

                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 45);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 57);
                    long range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    filter = null;
                }
                else
                {
                    error = true;
                }
            }

            // Default filter 11, with one single-book range, 66 to 66.
            if (!mManagedDataContext.ObjectExistsWithIdInTable(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_11_ID, otManagedSearchFilter.TableName()))
            {
                otSQLContentValues cv = new otSQLContentValues();
                cv.AppendStringValue(otManagedSearchFilter.SEARCH_FILTER_TITLE_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_11_WCHAR);
                cv.AppendInt64Value(otManagedSearchFilter.SEARCH_FILTER_USER_PRIORITY_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_11_ID);
                bool aff = mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_11_ID, otManagedSearchFilter.TableName(), cv);
                cv = null;

                if (aff)
                {
                    otManagedSearchFilter filter = new otManagedSearchFilter(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_RANGE_11_ID, this);

                    cv = new otSQLContentValues();
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, 66);
                    cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, 66);
                    long range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
                    cv = null;

                    if (range_id > 0)
                    {
                        otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
                        error = error || !mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
                        range = null;
                    }
                    else
                    {
                        error = true;
                    }

                    filter = null;
                }
                else
                {
                    error = true;
                }
            }

            // A filter row stored under id -1 is removed on every run when present.
            // RemoveExistingManagedData takes a wrapper, so one is built just for this call.
            if (mManagedDataContext.ObjectExistsWithIdInTable(-1, otManagedSearchFilter.TableName()))
            {
                otManagedSearchFilter filter = new otManagedSearchFilter(-1, this);
                mManagedDataContext.RemoveExistingManagedData(filter);
                filter = null;
            }

            // The anonymous filter is created with no ranges. Its title is the same anonymous
            // title that CreateNewManagedSearchFilterWithTitleAndBookArray gives to unnamed
            // filters, and its priority equals its id, as with the other defaults.
            if (!mManagedDataContext.ObjectExistsWithIdInTable(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_ANONYMOUS_RANGE_ID, otManagedSearchFilter.TableName()))
            {
                otSQLContentValues cv = new otSQLContentValues();
                cv.AppendStringValue(otManagedSearchFilter.SEARCH_FILTER_TITLE_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_ANONYMOUS_RANGE_WCHAR);
                cv.AppendInt64Value(otManagedSearchFilter.SEARCH_FILTER_USER_PRIORITY_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_ANONYMOUS_RANGE_ID);
                if (!mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_ANONYMOUS_RANGE_ID, otManagedSearchFilter.TableName(), cv))
                {
                    error = true;
                }
                cv = null;
            }

            // The default options row gets only a title, taken from the localization service under
            // the key search_my_default_options. Sort, database type and filter are not set by
            // this insert.
            if (!mManagedDataContext.ObjectExistsWithIdInTable(otManagedSearchOptions.SEARCH_OPTIONS_DEFAULT_ID, otManagedSearchOptions.TableName()))
            {
                otSQLContentValues cv = new otSQLContentValues();
                cv.AppendStringValue(otManagedSearchOptions.SEARCH_OPTIONS_TITLE_COL_WCHAR, IoC.Get<ILocalization>().Localize("search_my_default_options"));
                if (!mManagedDataContext.CreateNewManagedDataWithIdInTableWithValues(otManagedSearchOptions.SEARCH_OPTIONS_DEFAULT_ID, otManagedSearchOptions.TableName(), cv))
                {
                    error = true;
                }
                cv = null;
            }
            
            return !error;
        }


		/// <summary>
		/// The base always receives false for migrateEncodingIfNecessary, whatever the caller
		/// passes, while allowBackup is passed through unchanged. Because || stops at the first
		/// true operand, SetDefaults runs only when the base initialization succeeded.
		/// </summary>
		public override bool InitContextManager(bool migrateEncodingIfNecessary, bool allowBackup)
		{
			bool error = false;

			if (!base.InitContextManager(false, allowBackup) || !SetDefaults())
			{
				error = true;
			}

			return !error;
		}


		/// <summary>
		/// Creation and initialization both happen inside the lock. A thread arriving during the
		/// first call waits there until defaults have been written, and then sees the non-null
		/// instance.
		/// </summary>
		public static otSearchContextManager Instance()
		{
			lock (mLock)
			{
				if (mInstance == null)
				{
					mInstance = new otSearchContextManager();
					mInstance.InitContextManager(false, false);
				}
			}
			return mInstance;
		}

		#endregion

		#region - Context Management
		/// <summary>
		/// Returns null when there is no context or no event row with this id. Otherwise it returns
		/// a wrapper for the existing row, so a stale id never yields an object.
		/// </summary>
		public virtual otManagedSearchEvent CreateExistingManagedSearchEventHavingId(long iuid)
		{
			otManagedSearchEvent new_obj = null;

			if (mManagedDataContext != null && mManagedDataContext.ObjectExistsWithIdInTable(iuid, otManagedSearchEvent.TableName()))
			{
				new_obj = new otManagedSearchEvent(iuid, this);
			}
			return new_obj;
		}

		/// <summary>
		/// Records a search for a product, reusing the latest event when it matches instead of
		/// adding a duplicate. The default options supply sort, database type and filter. When
		/// those options are missing, the empty-string, product and duplicate checks are all
		/// skipped and a new row is written straight away.
		/// </summary>
		public virtual void CreateNewManagedSearchEvent(otString searchString, otString displayString, double timestamp, long productId)
		{
			if (mManagedDataContext != null)
			{
				otManagedSearchOptions search_options = GetDefaultSearchOptions();
				otManagedSearchFilter search_filter;

				if (search_options != null)
				{
					search_filter = search_options.GetFilter();
					// The latest event is the product's newest by timestamp, as picked by
					// getMostRecentSearchEvent.
					otManagedSearchEvent last_event = getMostRecentSearchEvent(productId);

					// An empty or null search or display string hides the latest event and stops.
					// If the product has no event yet, execution falls through to the checks
					// below.
					if (searchString == null || (long)searchString.Length() == 0 || displayString == null || (long)displayString.Length() == 0)
					{
						if (last_event != null)
						{
							last_event.SetHidden(true);
							last_event.Save();
							return;
						}
					}
					// Product ids below 1 stop here, but only on the path where default options
					// exist.
					if (productId < 1)
						return;
					// A repeat needs equal search and display strings, each compared through
					// Equals with true, plus equal sort and database type.
					if (last_event != null && searchString.Equals((string)last_event.GetSearchString(), true) && displayString.Equals((string)last_event.GetDisplayString(), true) && last_event.GetSort() == search_options.GetSort() && last_event.GetDatabaseType() == search_options.GetDatabaseType())
					{
						// The filters must also match: either neither side has a filter (no
						// options filter and a stored filter id of 0), or the options filter
						// equals the event's filter.
						if ((search_filter == null && last_event.GetFilterId() == 0) || (search_filter != null && search_filter.Equals(last_event.GetFilter())))
						{
							// A repeated search refreshes the existing event's timestamp and
							// unhides it, which makes it the most recent again for
							// getMostRecentSearchEvent.
							last_event.SetTimestamp(timestamp);
							last_event.SetHidden(false);
							last_event.Save();
							return;
						}
					}
				}

				// New event row. The product id is stored as given; it was checked above only when
				// default options exist.
				otSQLContentValues cv = new otSQLContentValues();
				cv.AppendStringValue(otManagedSearchEvent.SEARCH_EVENT_SEARCH_STRING_COL_WCHAR, searchString);
				cv.AppendStringValue(otManagedSearchEvent.SEARCH_EVENT_DISPLAY_STRING_COL_WCHAR, displayString);
				cv.AppendDoubleValue(otManagedSearchEvent.SEARCH_EVENT_TIMESTAMP_COL_WCHAR, timestamp);
				cv.AppendInt64Value(otManagedSearchEvent.SEARCH_EVENT_PRODUCT_ID_COL_WCHAR, productId);

				if (search_options != null)
				{
					cv.AppendInt64Value(otManagedSearchEvent.SEARCH_EVENT_SORT_COL_WCHAR, search_options.GetSort());
					cv.AppendInt64Value(otManagedSearchEvent.SEARCH_EVENT_DATABASE_TYPE_COL_WCHAR, search_options.GetDatabaseType());

					// The filter is read again from the options because this path is also reached
					// when search_options was null above, where search_filter was left unassigned.
					search_filter = search_options.GetFilter();
					if (search_filter != null)
					{
						// A filter with negative priority is not stored by reference; a copy is
						// made from its books. The copy is created at 1000000 and moved to 1,
						// which shifts filters at 1..999999 up by one. The move below sends it
						// from 1 back to 1000000, which shifts filters at 2..1000000 down by one,
						// so a filter first at 4 goes to 5 and then back to 4. The copy then takes
						// the anonymous priority and the event stores the copy's id.
						if (search_filter.GetPriority() < 0)
						{
							otManagedSearchFilter cur =  CreateNewManagedSearchFilterWithTitleAndBookArray(null, search_filter.GetFilterAsArrayOfBooks());
							if (cur != null)
							{
								MoveFilterFromIndexToIndex(cur.GetPriority(), MAX_FILTER_SORT_INDEX);
								cur.SetPriority(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_ANONYMOUS_RANGE_ID);
								cur.Save();
								cv.AppendInt64Value(otManagedSearchEvent.SEARCH_EVENT_FILTER_ID_COL_WCHAR, cur.GetObjectId());
							}
							cur = null;
						}
						else
						{
							// Filters with zero or positive priority are referenced directly by
							// id.
							cv.AppendInt64Value(otManagedSearchEvent.SEARCH_EVENT_FILTER_ID_COL_WCHAR, search_filter.GetObjectId());
						}
					}
				}

				// The row gets a generated id. Nothing in this method reads that id back.
				mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchEvent.TableName(), cv);
				cv = null;
			}
		}


		/// <summary>
		/// Finds the product's latest event. The fetch matches the product id through a bound
		/// parameter, sorts by timestamp descending and keeps the first id. Example: events for
		/// product 5 with timestamps 10 and 20 give the one at 20. Returns null when there is no
		/// context or no match.
		/// </summary>
		public virtual otManagedSearchEvent getMostRecentSearchEvent(long productId)
		{
			otManagedSearchEvent search_event = null;

			if (mManagedDataContext != null)
			{
				otFetchRequest request = new otFetchRequest();

                request.SetTableName(otManagedSearchEvent.TableName());

                otMutableString query1 = otMutableString.CreateMutableString();
                query1.Append(otManagedSearchEvent.SEARCH_EVENT_PRODUCT_ID_COL_WCHAR);
				query1.Append(" = ?");
				
				otSQLArgs args = new otSQLArgs();
				args.AddInt64(productId);

				otFetchPredicate predicate = new otFetchPredicate(query1, args);
				args = null;

				request.SetPredicate(predicate);
				predicate = null;

				// A single descriptor of the form column DESC puts the newest timestamp first, so
				// result 0 is the latest event.
				otString sort = otString.StringWithFormat("%1$@ DESC", otManagedSearchEvent.SEARCH_EVENT_TIMESTAMP_COL_WCHAR);
				otMutableArray<otString> descriptors = new otMutableArray<otString>();
                descriptors.Append(sort);
				request.SetSortDescriptors(descriptors);
				descriptors = null;

				// The fetch yields row ids only. The wrapper is built through
				// CreateExistingManagedSearchEventHavingId, which checks the row again.
				otArray<otInt64> results = mManagedDataContext.PerformFetchRequest(request);
				if (results != null && results.Length() > 0)
				{
					otInt64 result = results.GetAt(0);
					search_event = CreateExistingManagedSearchEventHavingId(result.GetValue());
				}

				request = null;
			}

			return search_event;
		}

		/// <summary>
		/// Returns null when there is no context or no filter row with this id.
		/// </summary>
		public virtual otManagedSearchFilter CreateExistingManagedSearchFilterHavingId(long iuid)
		{
			otManagedSearchFilter new_obj = null;

			if (mManagedDataContext != null && mManagedDataContext.ObjectExistsWithIdInTable(iuid, otManagedSearchFilter.TableName()))
			{
				new_obj = new otManagedSearchFilter(iuid, this);
			}
			return new_obj;
		}

		/// <summary>
		/// Returns null when there is no context or no range filter row with this id.
		/// </summary>
		public virtual otManagedSearchRangeFilter CreateExistingManagedSearchRangeFilterHavingId(long iuid)
		{
			otManagedSearchRangeFilter new_obj = null;
			if (mManagedDataContext != null && mManagedDataContext.ObjectExistsWithIdInTable(iuid, otManagedSearchRangeFilter.TableName()))
			{
				new_obj = new otManagedSearchRangeFilter(iuid, this);
			}
			return new_obj;
		}


		/// <summary>
		/// Creates a filter, gives it one single-book range per entry in books, and places it first
		/// in the order. Returns null when both name and books are null or empty. A null name falls
		/// back to the anonymous title, while an empty non-null name is stored as given. Example:
		/// books [3, 7] create ranges 3 to 3 and 7 to 7, and every filter at 1..999999 moves up one
		/// place.
		/// </summary>
		public virtual otManagedSearchFilter CreateNewManagedSearchFilterWithTitleAndBookArray(otMutableString name, otArray<otInt32> books)
		{
            if ((name == null || (long)name.Length() == 0) && (books == null || (long)books.Length() == 0))
            {
                return null;
            }

            otManagedSearchFilter filter = null;
			if (mManagedDataContext != null)
            {

                otSQLContentValues cv = new otSQLContentValues();
                if (name != null)
                {
                    cv.AppendStringValue(otManagedSearchFilter.SEARCH_FILTER_TITLE_COL_WCHAR, name.ToPlatformString());
                }
                else
                {
                    cv.AppendStringValue(otManagedSearchFilter.SEARCH_FILTER_TITLE_COL_WCHAR, otManagedSearchFilter.SEARCH_FILTER_DEFAULT_ANONYMOUS_RANGE_WCHAR);
                }
                // Inserting at 1000000 parks the new filter at the end of the order, where the
                // move below can find it by priority.
                cv.AppendInt64Value(otManagedSearchFilter.SEARCH_FILTER_USER_PRIORITY_COL_WCHAR, MAX_FILTER_SORT_INDEX);

                long id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchFilter.TableName(), cv);
                cv = null;

                // An id of 0 or below leaves filter null, so null is returned, yet the
                // notification below is still posted.
                if (id > 0)
                {
                    filter = new otManagedSearchFilter(id, this);

                    // Each book becomes its own range through
                    // AddBookForFilter_ChangeToBCVRangeForFilter, which posts one notification per
                    // book.
                    for (int i = 0; books != null && i < books.Length(); i++)
                    {
                        otInt32 book = books.GetAt(i);
                        AddBookForFilter_ChangeToBCVRangeForFilter(book.GetValue(), filter);
                    }

                    // Moving from 1000000 to 1 shifts every filter at 1..999999 up by one, making
                    // the new filter first. With books [3, 7] a caller sees four
                    // SearchRangesChanged posts: two from the books, one from this move and one at
                    // the end.
                    MoveFilterFromIndexToIndex(MAX_FILTER_SORT_INDEX, 1);
                }
            }

			// Posted on every call that passes the empty-input check, including when there is no
			// context or the insert failed.
			otNotificationCenter.Instance().PostNotification(this, "SearchRangesChanged");
            return filter;
		}


		/// <summary>
		/// Removes a filter from the order, then deletes it, or keeps it hidden when history still
		/// refers to it. Parking it at 1000000 first closes the gap: with filters at 1, 2 and 3,
		/// deleting the one at 2 moves 3 to 2. A filter with events is kept under the anonymous
		/// priority so those events still point at an existing row. Otherwise it is removed, which
		/// DataModel sets to cascade to its ranges.
		/// </summary>
		public virtual void DeleteOrHideFilter(otManagedSearchFilter filter)
		{
			MoveFilterFromIndexToIndex(filter.GetPriority(), MAX_FILTER_SORT_INDEX);

			otFetchRequest request = new otFetchRequest();
			request.SetTableName(otManagedSearchEvent.TableName());

			otFetchPredicate predicate = new otFetchPredicate();
			// Matches events whose filter id column equals this filter's object id.
			predicate.AndColumnConstraint(otManagedSearchEvent.SEARCH_EVENT_FILTER_ID_COL_WCHAR, filter.GetObjectId());
			request.SetPredicate(predicate);

			otArray<otInt64> results = mManagedDataContext.PerformFetchRequest(request);
			predicate = null;
			request = null;
			if (results != null && results.Length() > 0)
			{
				filter.SetPriority(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_ANONYMOUS_RANGE_ID);
				filter.Save();
			}
			else
			{
				// Only filters that no event references reach this removal.
				mManagedDataContext.RemoveExistingManagedData(filter);
			}

			otNotificationCenter.Instance().PostNotification(this, "SearchRangesChanged");
		}


		/// <summary>
		/// Returns the first filter whose user priority equals index, or null when none does. No
		/// sort descriptor is set, so when several filters share a priority the one returned is not
		/// fixed by this code.
		/// </summary>
		public virtual otManagedSearchFilter GetFilterAtSortIndex(long index)
		{
			otManagedSearchFilter filter = null;

			otFetchRequest request = new otFetchRequest();
			request.SetTableName(otManagedSearchFilter.TableName());

			otMutableString query = otMutableString.CreateMutableString();
			query.Append(otManagedSearchFilter.SEARCH_FILTER_USER_PRIORITY_COL_WCHAR);
			query.Append(" = ?");

			otSQLArgs args = new otSQLArgs();
			args.AddInt64(index);

			otFetchPredicate predicate = new otFetchPredicate(query, args);
			args = null;

			request.SetPredicate(predicate);
			predicate = null;

			otArray<otInt64> results = mManagedDataContext.PerformFetchRequest(request);
			request = null;

			if (results != null && results.Length() > 0)
			{
				otInt64 result = results.GetAt(0);
				filter = CreateExistingManagedSearchFilterHavingId(result.GetValue());
			}

			return filter;
		}

		/// <summary>
		/// Looks a filter up by exact title through a bound parameter and returns the first match
		/// or null. Unnamed filters all share the anonymous title, so looking up that title returns
		/// just one of them.
		/// </summary>
		public virtual otManagedSearchFilter GetFilterForName(otMutableString name)
		{
			otManagedSearchFilter mcur = null;
			otFetchRequest request = new otFetchRequest();
			request.SetTableName(otManagedSearchFilter.TableName());

            otMutableString query = otMutableString.CreateMutableString();
            query.Append(otManagedSearchFilter.SEARCH_FILTER_TITLE_COL_WCHAR);
			query.Append(" = ?");

			otSQLArgs args = new otSQLArgs();
			args.AddString(name.ToOTString());

			otFetchPredicate predicate = new otFetchPredicate(query, args);
			args = null;

			request.SetPredicate(predicate);
			predicate = null;

			otArray<otInt64> results = mManagedDataContext.PerformFetchRequest(request);
			request = null;
			if (results != null && results.Length() > 0)
			{
				otInt64 result = results.GetAt(0);
				mcur = CreateExistingManagedSearchFilterHavingId(result.GetValue());
			}

			return mcur;
		}


		/// <summary>
		/// Moves one filter to a new priority and shifts everything between by one step so the
		/// order stays gap-free. Example, 2 to 5: filters at 3, 4 and 5 become 2, 3 and 4, and the
		/// moved filter takes 5. Example, 5 to 2: filters at 2, 3 and 4 become 3, 4 and 5, and the
		/// moved filter takes 2. Equal indexes return without any change or notification.
		/// </summary>
		public virtual void MoveFilterFromIndexToIndex(long fromIndex, long toIndex)
		{
			if (fromIndex == toIndex)
				return;
			// The filter at fromIndex is looked up before any shifting. Its priority is changed in
			// memory here and saved only at the end, with toIndex.
			otManagedSearchFilter cur = GetFilterAtSortIndex(fromIndex);
			cur.SetPriority(MAX_FILTER_SORT_INDEX);
	
			// Moving toward a higher index pulls the filters in between down by one. Moving toward
			// a lower index pushes them up by one.
			bool addOrRemoveOne = true;
			long begin = fromIndex + 1;
			long end = toIndex;
			if (fromIndex > toIndex)
			{
				addOrRemoveOne = false;
				begin = toIndex;
				end = fromIndex - 1;
			}

			otFetchRequest request = new otFetchRequest();
			request.SetTableName(otManagedSearchFilter.TableName());

			otFetchPredicate predicate = new otFetchPredicate();
			// Both bounds are inclusive, and fromIndex is left outside the range in either
			// direction, so the moved filter is not shifted along with its neighbours.
			predicate.AndColumnConstraint(otManagedSearchFilter.SEARCH_FILTER_USER_PRIORITY_COL_WCHAR, begin, otFetchPredicate.COND_GT_EQ);
			predicate.AndColumnConstraint(otManagedSearchFilter.SEARCH_FILTER_USER_PRIORITY_COL_WCHAR, end, otFetchPredicate.COND_LT_EQ);
			request.SetPredicate(predicate);
			predicate = null;

			// Ascending priority order. Each filter is saved one at a time in this order.
			otMutableArray<otString> descriptors = new otMutableArray<otString>();
			otString descriptor = otString.CreateString(otManagedSearchFilter.SEARCH_FILTER_USER_PRIORITY_COL_WCHAR);
            descriptors.Append(descriptor);
			request.SetSortDescriptors(descriptors);
			descriptor = null;
			descriptors = null;

			otArray<otInt64> results = mManagedDataContext.PerformFetchRequest(request);
			// Ids that no longer resolve to a filter are skipped.
			for (int i = 0; i < results.Length(); i++)
			{
				otInt64 result = results.GetAt(i);
				otManagedSearchFilter curFilter = CreateExistingManagedSearchFilterHavingId(result.GetValue());
				if (curFilter != null)
				{
					if (addOrRemoveOne)
					{
						curFilter.SetPriority(curFilter.GetPriority() - 1);
					}
					else
					{
						curFilter.SetPriority(curFilter.GetPriority() + 1);
					}
					curFilter.Save();
				}
				curFilter = null;
			}
			request = null;

			// Saved last, after the neighbours, so the moved filter's final index is written over
			// its old one.
			cur.SetPriority(toIndex);
			cur.Save();

			otNotificationCenter.Instance().PostNotification(this, "SearchRangesChanged");
		}


		/// <summary>
		/// Returns null when there is no context or no options row with this id.
		/// </summary>
		public virtual otManagedSearchOptions CreateExistingManagedSearchOptionsHaveId(long iuid)
		{
			otManagedSearchOptions new_obj = null;
			if (mManagedDataContext != null && mManagedDataContext.ObjectExistsWithIdInTable(iuid, otManagedSearchOptions.TableName()))
			{
				new_obj = new otManagedSearchOptions(iuid, this);
			}
			return new_obj;
		}


		/// <summary>
		/// Wraps the fixed options row that SetDefaults creates. It is null only if that row is
		/// missing or there is no context.
		/// </summary>
		public virtual otManagedSearchOptions GetDefaultSearchOptions()
		{
			return CreateExistingManagedSearchOptionsHaveId(otManagedSearchOptions.SEARCH_OPTIONS_DEFAULT_ID);
		}



		/// <summary>
		/// Removes one range row from its filter. The notification is posted even when there is no
		/// context and nothing was removed.
		/// </summary>
		public virtual void DeleteSearchRangeFilter(otManagedSearchRangeFilter filter)
		{
			if(mManagedDataContext != null)
			{
				mManagedDataContext.RemoveExistingManagedData(filter);
			}

			otNotificationCenter.Instance().PostNotification(this, "SearchRangesChanged");
		}


		/// <summary>
		/// Adds a range covering a single book to the filter, with both start and end set to that
		/// number. Example: book 12 gives a range from 12 to 12. The range is associated only when
		/// its insert produced a positive id, while the notification is posted whenever a context
		/// exists.
		/// </summary>
		public virtual void AddBookForFilter_ChangeToBCVRangeForFilter(int book, otManagedSearchFilter filter)
		{
			if (mManagedDataContext != null)
			{
				otSQLContentValues cv = new otSQLContentValues();
				cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, book);
				cv.AppendInt64Value(otManagedSearchRangeFilter.SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, book);

				long range_id = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otManagedSearchRangeFilter.TableName(), cv);
				if (range_id > 0)
				{
					otManagedSearchRangeFilter range = new otManagedSearchRangeFilter(range_id, this);
					mManagedDataContext.AssociateManagedDataWithManagedData(filter, range);
					range = null;
				}
				cv = null;

				otNotificationCenter.Instance().PostNotification(this, "SearchRangesChanged");
			}
		}
		#endregion
	}

}
