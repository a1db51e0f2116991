/*
 * Maps one row of the saved search options table onto typed accessors for title, sort, database
 * type and context. A lazily built static table model, shared by every instance, defines four
 * columns with defaults of 0, 0, 1 and 2. The link to a search filter lives in a relationship
 * rather than a column of this table. To read that link, GetFilter first finds the join column
 * name and caches it in a static, then selects that column for this row and asks the manager for
 * the matching filter. SetFilter adds or removes the link through the managed data context.
 */
using System;
using System.Linq;

using core.otData.sql;
using core.otData.managedData;
using core.talleVia;
using core.talleVia.device;
using core.talleVia.exception;
using core.talleVia.math;
using core.talleVia.storage;
using core.talleVia.text;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;

namespace core.sybeTor.search
{
    /// <summary>
    /// One row in the search options sets table, holding a saved title, sort, database type and
    /// context setting.
    /// </summary>
    internal class otManagedSearchOptions : otManagedData
    {
        /// <summary>
        /// Used by GetFilter both to create the filter object and, through
        /// BuildFilterToOptionMappingStrings, as the condition for working out the join column
        /// name.
        /// </summary>
        private otSearchContextManager mManager = null;


        // TO CATALOG INDEX SEARCH OPTIONS MANAGED OBJECT

        internal static string SEARCH_OPTIONS_TABLE_NAME_WCHAR = "search_options_sets";

        // MAPPING TO FILTER COLUMN NAME
        internal static otString MAPPING_TO_FILTER_COLUMN_NAME = null;

        // KEY CONSTANTS

        internal static long SEARCH_OPTIONS_TITLE_COL_ID = 1;
        /// <summary>
        /// Column names used by the accessors; their numeric IDs run 1 to 4 in the order TableModel
        /// adds the columns.
        /// </summary>
        internal static string SEARCH_OPTIONS_TITLE_COL_WCHAR = "title";

        internal static long SEARCH_OPTIONS_SORT_COL_ID = 2;
        internal static string SEARCH_OPTIONS_SORT_COL_WCHAR = "sort";

        internal static long SEARCH_OPTIONS_DATABASE_TYPE_COL_ID = 3;
        internal static string SEARCH_OPTIONS_DATABASE_TYPE_COL_WCHAR = "database_type";

        internal static long SEARCH_OPTIONS_CONTEXT_COL_ID = 4;
        internal static string SEARCH_OPTIONS_CONTEXT_COL_WCHAR = "context";

        // SORT CONSTANTS

        internal static long SEARCH_OPTIONS_SORT_LOCATION = 0;
        /// <summary>
        /// Sort codes 0, 1 and 2; SetSort stores any long and does not check it against them.
        /// </summary>
        internal static long SEARCH_OPTIONS_SORT_WORD = 1;
        internal static long SEARCH_OPTIONS_SORT_MORPH = 2;

        // DEFAULT ID

        internal static long SEARCH_OPTIONS_DEFAULT_ID = 0;

        /// <summary>
        /// Shared model cache, null until TableModel() first runs.
        /// </summary>
        internal static otTableModel mTableModel = null;


        // TITLE

        internal virtual otString GetTitle()
        {
            return getStringAtColumnNamed(SEARCH_OPTIONS_TITLE_COL_WCHAR);
        }
        internal virtual void SetTitle(otString Title)
        {
            putStringAtColumnNamed(SEARCH_OPTIONS_TITLE_COL_WCHAR, Title);
        }
        internal virtual void SetTitle(string Title)
        {
            otString TitleString = otString.CreateString(Title);
            this.SetTitle(TitleString);
            TitleString = null;
        }

        // SORT

        internal virtual long GetSort()
        {
            // Returns the raw stored value, which the model defaults to 0.
            return getInt64AtColumnNamed(SEARCH_OPTIONS_SORT_COL_WCHAR);
        }
        internal virtual void SetSort(long Sort)
        {
            putInt64AtColumnNamed(SEARCH_OPTIONS_SORT_COL_WCHAR, Sort);
        }

        // DATABASE TYPE

        internal virtual long GetDatabaseType()
        {
            // Read as a raw int64; the model gives this column a default of 1, not 0.
            return getInt64AtColumnNamed(SEARCH_OPTIONS_DATABASE_TYPE_COL_WCHAR);
        }
        internal virtual void SetDatabaseType(long DatabaseType)
        {
            putInt64AtColumnNamed(SEARCH_OPTIONS_DATABASE_TYPE_COL_WCHAR, DatabaseType);
        }

        // SHOW CONTEXT

        internal virtual long GetShowContext()
        {
            // Read and written as a raw int64; the model defaults it to 2.
            return getInt64AtColumnNamed(SEARCH_OPTIONS_CONTEXT_COL_WCHAR);
        }
        internal virtual void SetShowContext(long ShowContext)
        {
            putInt64AtColumnNamed(SEARCH_OPTIONS_CONTEXT_COL_WCHAR, ShowContext);
        }


        /// <summary>
        /// TableName() is evaluated before the base constructor runs, so the shared model exists
        /// from the first instance on.
        /// </summary>
        public otManagedSearchOptions(long iuid, otSearchContextManager manager) : base(iuid, TableName(), (manager != null ? manager.GetManagedDataContext() : null))
        {
            mManager = manager;
        }


        public virtual otManagedSearchFilter GetFilter()
        {
            otManagedSearchFilter filter = null;

            // Must run first so the select names the join column; with no manager it stays null
            // and the select has no column.
            BuildFilterToOptionMappingStrings();

            // The request names this table, a custom select on the join column, and a rowid
            // predicate; the context runs it and returns int64 IDs.
            otFetchRequest FetchRequest = new otFetchRequest();

            FetchRequest.SetTableName(TableName());
            otMutableString selectStatement = otMutableString.CreateMutableString("SELECT ");
            selectStatement.Append(MAPPING_TO_FILTER_COLUMN_NAME);
            selectStatement.Append(" FROM ");
            selectStatement.Append(TableName());
            FetchRequest.SetSelectStatement(selectStatement.ToOTString());
            selectStatement = null;
            // create fetch request and predicate
            otMutableString FetchPredicateString = otMutableString.CreateMutableString("rowid = ?");
            otSQLArgs FetchPredicateArgs = new otSQLArgs();
            // The row's own object ID fills the rowid placeholder, so the fetch covers only this
            // row.
            FetchPredicateArgs.AddInt64(GetObjectId());
            otFetchPredicate FetchPredicate = new otFetchPredicate(FetchPredicateString, FetchPredicateArgs);
            FetchPredicateArgs = null;
            FetchRequest.SetPredicate(FetchPredicate);
            FetchPredicate = null;
            // attempt fetch
            otArray<otInt64> objectIdArray = mManagedDataContext.PerformFetchRequest(FetchRequest);
            FetchRequest = null;

            otSearchContextManager manager = mManager;
            // A filter is returned only when exactly one row comes back with a non-zero ID; 0
            // means no filter.
            if ((objectIdArray != null) && (objectIdArray.Length() == 1))
            {
                // For example, a single row holding 7 yields the filter with ID 7, while a row
                // holding 0, no rows at all, or two rows all leave the result null.
                long filterObjectId = objectIdArray.GetAt(0).GetValue();
                if (filterObjectId != 0)
                {
                    filter = manager.CreateExistingManagedSearchFilterHavingId(filterObjectId);
                }
            }

            return filter;
        }


        /// <summary>
        /// Linking and unlinking are both delegated to the managed data context, which writes the
        /// association between the two rows.
        /// </summary>
        public virtual void SetFilter(otManagedSearchFilter filter)
        {
            // Passing null removes the current link, if any, instead of setting an empty filter.
            if (filter == null)
            {
                // GetFilter runs its fetch here only to find which filter to detach.
                otManagedSearchFilter localFilter = GetFilter();
                if (localFilter != null)
                {
                    mManagedDataContext.DeassociateManagedDataWithManagedData(this, localFilter);
                }
            }
            else
            {
                // A new association is made without first removing one that may already exist.
                mManagedDataContext.AssociateManagedDataWithManagedData(this, filter);
            }
        }


        /// <summary>
        /// Finds the relationship on the filter table whose destination is this table and takes its
        /// join-table ID column name as the select column.
        /// </summary>
        public virtual void BuildFilterToOptionMappingStrings()
        {
            // Computed once and kept in a static, so every instance shares the first result.
            if ((MAPPING_TO_FILTER_COLUMN_NAME == null) && (mManager != null))
            {
                // The data model comes from the context manager's static accessor, so the manager
                // instance serves only as the gate above.
                otDataModel dataModel = otSearchContextManager.DataModel();
                if (dataModel != null)
                {
                    // Relationships are read from the filter table's side of the link, not from
                    // this table's model.
                    otArray<otTableModelRelationship> allRelationships = dataModel.GetTableModel(otManagedSearchFilter.TableName()).GetAllRelationships();
                    if (allRelationships != null)
                    {
                        for (int i = 0; i < allRelationships.Length(); i++)
                        {
                            otTableModelRelationship relationship = allRelationships.GetAt(i);
                            if ((relationship != null) &&
                                (relationship.GetDestinationTable() != null) &&
                                (relationship.GetDestinationTable().GetTableName().Equals(TableName(), true)))
                            {
                                // No break, so if several relationships point to this table the
                                // last one wins.
                                MAPPING_TO_FILTER_COLUMN_NAME = relationship.GetToManyAndInverseMappingTableIdColName();
                            }
                        }
                    }
                }
            }
        }


        // define required base class functions

        public override otString GetTableName()
        {
            // Needs the static model already built, which the constructor's TableName() call
            // ensures.
            return mTableModel.GetTableName();
        }

        public static otString TableName()
        {
            return TableModel().GetTableName();
        }

        public static otTableModel TableModel()
        {
            // Built only on the first call; later calls skip straight to the return.
            if (mTableModel == null)
            {
                mTableModel = new otTableModel(SEARCH_OPTIONS_TABLE_NAME_WCHAR);

                // Title and sort both take 0 as their default.
                long cDefaultValue = 0;

                // Title is the only string column in this model.
                otTableModelAttribute attr_title = new otTableModelAttribute();
                attr_title.SetName(SEARCH_OPTIONS_TITLE_COL_WCHAR);
                attr_title.SetType(otDataModel.MODEL_TYPE_STRING);
                attr_title.SetOptional(false);
                attr_title.SetDefaultValue(cDefaultValue);
                attr_title.SetUnique(false);
                mTableModel.AddAttribute(attr_title);
                attr_title = null;

                otTableModelAttribute attr_sort = new otTableModelAttribute();
                attr_sort.SetName(SEARCH_OPTIONS_SORT_COL_WCHAR);
                attr_sort.SetType(otDataModel.MODEL_TYPE_INT64);
                attr_sort.SetOptional(false);
                attr_sort.SetDefaultValue(cDefaultValue);
                attr_sort.SetUnique(false);
                mTableModel.AddAttribute(attr_sort);
                attr_sort = null;

                // Database type defaults to 1, unlike the columns above.
                cDefaultValue = 1;

                otTableModelAttribute attr_database_type = new otTableModelAttribute();
                attr_database_type.SetName(SEARCH_OPTIONS_DATABASE_TYPE_COL_WCHAR);
                attr_database_type.SetType(otDataModel.MODEL_TYPE_INT64);
                attr_database_type.SetOptional(false);
                attr_database_type.SetDefaultValue(cDefaultValue);
                attr_database_type.SetUnique(false);
                mTableModel.AddAttribute(attr_database_type);
                attr_database_type = null;

                // Context defaults to 2.
                cDefaultValue = 2;

                otTableModelAttribute attr_context = new otTableModelAttribute();
                attr_context.SetName(SEARCH_OPTIONS_CONTEXT_COL_WCHAR);
                attr_context.SetType(otDataModel.MODEL_TYPE_INT64);
                attr_context.SetOptional(false);
                attr_context.SetDefaultValue(cDefaultValue);
                attr_context.SetUnique(false);
                mTableModel.AddAttribute(attr_context);
                attr_context = null;
            }

            // Returned whether just built or cached, so every caller shares one instance.
            return mTableModel;
        }
    }
}
