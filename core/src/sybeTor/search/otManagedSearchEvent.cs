/*
 * Maps one row of the search events table onto typed getters and setters, each reading or writing
 * one named column through the base managed-data helpers. A single static table model defines
 * eight columns and is built the first time TableModel runs. The constructor calls TableName(),
 * which builds that model before the base constructor receives the table name. The optional
 * context manager supplies the managed data context to the base, and GetFilter later uses it to
 * turn the stored filter ID into a filter object.
 */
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
    /// One row in the search events table, holding a past search with its display text, time, sort,
    /// filter and visibility.
    /// </summary>
    internal class otManagedSearchEvent : otManagedData
    {
        /// <summary>
        /// Kept alongside the context the base already received; in this class only GetFilter reads
        /// it.
        /// </summary>
        private otSearchContextManager mManager = null;


        // TO CATALOG INDEX SEARCH EVENT MANAGED OBJECT

        internal static string SEARCH_EVENT_TABLE_NAME_WCHAR = "search_events";

        /// <summary>
        /// Each column pairs a numeric ID with a name; the IDs run 1 to 8 in the same order the
        /// attributes are added in TableModel, while the accessors below use the names.
        /// </summary>
        internal static long SEARCH_EVENT_SEARCH_STRING_COL_ID = 1;
        internal static string SEARCH_EVENT_SEARCH_STRING_COL_WCHAR = "search_string";

        internal static long SEARCH_EVENT_DISPLAY_STRING_COL_ID = 2;
        internal static string SEARCH_EVENT_DISPLAY_STRING_COL_WCHAR = "display_string";

        internal static long SEARCH_EVENT_TIMESTAMP_COL_ID = 3;
        internal static string SEARCH_EVENT_TIMESTAMP_COL_WCHAR = "timestamp";

        internal static long SEARCH_EVENT_PRODUCT_ID_COL_ID = 4;
        internal static string SEARCH_EVENT_PRODUCT_ID_COL_WCHAR = "product_id";

        internal static long SEARCH_EVENT_SORT_COL_ID = 5;
        internal static string SEARCH_EVENT_SORT_COL_WCHAR = "sort";

        internal static long SEARCH_EVENT_FILTER_ID_COL_ID = 6;
        internal static string SEARCH_EVENT_FILTER_ID_COL_WCHAR = "filter_id";

        internal static long SEARCH_EVENT_DATABASE_TYPE_COL_ID = 7;
        internal static string SEARCH_EVENT_DATABASE_TYPE_COL_WCHAR = "database_type";

        internal static long SEARCH_EVENT_HIDDEN_COL_ID = 8;
        internal static string SEARCH_EVENT_HIDDEN_COL_WCHAR = "hidden";

        /// <summary>
        /// Shared model cache, null until TableModel() first runs; GetTableName reads this field
        /// directly rather than going through TableModel().
        /// </summary>
        internal static otTableModel mTableModel = null;


        // SEARCH STRING

        internal virtual otString GetSearchString()
        {
            // The base class resolves the column by name and returns its stored string.
            return getStringAtColumnNamed(SEARCH_EVENT_SEARCH_STRING_COL_WCHAR);
        }
        internal virtual void SetSearchString(otString SearchString)
        {
            putStringAtColumnNamed(SEARCH_EVENT_SEARCH_STRING_COL_WCHAR, SearchString);
        }
        /// <summary>
        /// Wraps the plain string in an otString and delegates, so both overloads write the same
        /// column in the same way.
        /// </summary>
        internal virtual void SetSearchString(string SearchString)
        {
            otString SearchStringString = otString.CreateString(SearchString);
            this.SetSearchString(SearchStringString);
            SearchStringString = null;
        }

        // DISPLAY STRING

        internal virtual otString GetDisplayString()
        {
            return getStringAtColumnNamed(SEARCH_EVENT_DISPLAY_STRING_COL_WCHAR);
        }
        internal virtual void SetDisplayString(otString DisplayString)
        {
            putStringAtColumnNamed(SEARCH_EVENT_DISPLAY_STRING_COL_WCHAR, DisplayString);
        }
        internal virtual void SetDisplayString(string DisplayString)
        {
            otString DisplayStringString = otString.CreateString(DisplayString);
            this.SetDisplayString(DisplayStringString);
            DisplayStringString = null;
        }

        // TIMESTAMP

        internal virtual double GetTimestamp()
        {
            // Holds the raw double that GetDate hands to SetDateFromUTC.
            return getDoubleAtColumnNamed(SEARCH_EVENT_TIMESTAMP_COL_WCHAR);
        }
        internal virtual void SetTimestamp(double Timestamp)
        {
            putDoubleAtColumnNamed(SEARCH_EVENT_TIMESTAMP_COL_WCHAR, Timestamp);
        }

        // PRODUCT ID

        internal virtual long GetProductId()
        {
            // Read and written as a raw int64 with no range check here.
            return getInt64AtColumnNamed(SEARCH_EVENT_PRODUCT_ID_COL_WCHAR);
        }
        internal virtual void SetProductId(long ProductId)
        {
            putInt64AtColumnNamed(SEARCH_EVENT_PRODUCT_ID_COL_WCHAR, ProductId);
        }

        // SORT
        internal virtual long GetSort()
        {
            // The sort value is stored as given; nothing here maps it to named sort codes.
            return getInt64AtColumnNamed(SEARCH_EVENT_SORT_COL_WCHAR);
        }
        internal virtual void SetSort(long Sort)
        {
            putInt64AtColumnNamed(SEARCH_EVENT_SORT_COL_WCHAR, Sort);
        }

        // FILTER ID

        internal virtual long GetFilterId()
        {
            // Holds the ID that GetFilter passes to the manager; nothing here checks that a filter
            // with that ID exists.
            return getInt64AtColumnNamed(SEARCH_EVENT_FILTER_ID_COL_WCHAR);
        }
        internal virtual void SetFilterId(long FilterId)
        {
            putInt64AtColumnNamed(SEARCH_EVENT_FILTER_ID_COL_WCHAR, FilterId);
        }

        // DATABASE TYPE

        internal virtual long GetDatabaseType()
        {
            // Stored as a raw int64; the model gives it a default of 0.
            return getInt64AtColumnNamed(SEARCH_EVENT_DATABASE_TYPE_COL_WCHAR);
        }
        internal virtual void SetDatabaseType(long DatabaseType)
        {
            putInt64AtColumnNamed(SEARCH_EVENT_DATABASE_TYPE_COL_WCHAR, DatabaseType);
        }

        // HIDDEN

        internal virtual bool IsHidden()
        {
            // Any non-zero stored value counts as hidden.
            return (getInt64AtColumnNamed(SEARCH_EVENT_HIDDEN_COL_WCHAR) != 0 ? true : false);
        }
        internal virtual void SetHidden(bool Hidden)
        {
            // Stored as 1 or 0 because the column is an int64.
            putInt64AtColumnNamed(SEARCH_EVENT_HIDDEN_COL_WCHAR, (Hidden ? 1 : 0));
        }


        /// <summary>
        /// The manager may be null, in which case the base is given a null context.
        /// </summary>
        public otManagedSearchEvent(long iuid, otSearchContextManager manager) : base(iuid, TableName(), (manager != null ? manager.GetManagedDataContext() : null))
        {
            // Set after the base constructor has already taken the manager's context, so the base
            // gets only that context and never the manager itself.
            mManager = manager;
        }


        /// <summary>
        /// Timestamp column is treated as a UTC value when turned into a date.
        /// </summary>
        public virtual otDate GetDate()
        {
            // A fresh date object is built on each call, so changing the returned date does not
            // write anything back to the row.
            otDate date = new otDate(false);
            date.SetDateFromUTC(this.GetTimestamp());
            return date;
        }


        /// <summary>
        /// Needs a non-null manager; only the stored filter ID is used to look up the filter.
        /// </summary>
        public virtual otManagedSearchFilter GetFilter()
        {
            // Unlike the options class, this passes the stored ID straight through with no zero
            // check, so a filter ID of 0 is still handed to the manager.
            return mManager.CreateExistingManagedSearchFilterHavingId(GetFilterId());
        }


        // define required base class functions

        public override otString GetTableName()
        {
            // Depends on the static model already being built; constructing any instance ensures
            // this through the TableName() call in the constructor.
            return mTableModel.GetTableName();
        }

        public static otString TableName()
        {
            // Goes through TableModel(), so the first call from anywhere builds the shared model.
            return TableModel().GetTableName();
        }

        /// <summary>
        /// Built once on first use and shared by every instance; the column order here defines the
        /// table model.
        /// </summary>
        public static otTableModel TableModel()
        {
            // The null check runs on every call, but attributes are added only on the first; later
            // calls return the cached model unchanged.
            if (mTableModel == null)
            {
                // The model takes its name from the table-name constant, and TableName() returns
                // that name.
                mTableModel = new otTableModel(SEARCH_EVENT_TABLE_NAME_WCHAR);

                // Every column, including the string ones, gets 0 as its default.
                long cDefaultValue = 0;

                // Each attribute follows the same steps (name, type, required, default, not
                // unique) and is added in column-ID order, starting with the search string.
                otTableModelAttribute attr_search_string = new otTableModelAttribute();
                attr_search_string.SetName(SEARCH_EVENT_SEARCH_STRING_COL_WCHAR);
                attr_search_string.SetType(otDataModel.MODEL_TYPE_STRING);
                attr_search_string.SetOptional(false);
                attr_search_string.SetDefaultValue(cDefaultValue);
                attr_search_string.SetUnique(false);
                mTableModel.AddAttribute(attr_search_string);
                attr_search_string = null;

                otTableModelAttribute attr_display_string = new otTableModelAttribute();
                attr_display_string.SetName(SEARCH_EVENT_DISPLAY_STRING_COL_WCHAR);
                attr_display_string.SetType(otDataModel.MODEL_TYPE_STRING);
                attr_display_string.SetOptional(false);
                attr_display_string.SetDefaultValue(cDefaultValue);
                attr_display_string.SetUnique(false);
                mTableModel.AddAttribute(attr_display_string);
                attr_display_string = null;

                // Timestamp is the only double column, yet its default is the same long 0 used for
                // the others.
                otTableModelAttribute attr_timestamp = new otTableModelAttribute();
                attr_timestamp.SetName(SEARCH_EVENT_TIMESTAMP_COL_WCHAR);
                attr_timestamp.SetType(otDataModel.MODEL_TYPE_DOUBLE);
                attr_timestamp.SetOptional(false);
                attr_timestamp.SetDefaultValue(cDefaultValue);
                attr_timestamp.SetUnique(false);
                mTableModel.AddAttribute(attr_timestamp);
                attr_timestamp = null;

                otTableModelAttribute attr_product_id = new otTableModelAttribute();
                attr_product_id.SetName(SEARCH_EVENT_PRODUCT_ID_COL_WCHAR);
                attr_product_id.SetType(otDataModel.MODEL_TYPE_INT64);
                attr_product_id.SetOptional(false);
                attr_product_id.SetDefaultValue(cDefaultValue);
                attr_product_id.SetUnique(false);
                mTableModel.AddAttribute(attr_product_id);
                attr_product_id = null;

                // Sort, filter ID and database type are plain int64 columns that share the same
                // settings.
                otTableModelAttribute attr_sort = new otTableModelAttribute();
                attr_sort.SetName(SEARCH_EVENT_SORT_COL_WCHAR);
                attr_sort.SetType(otDataModel.MODEL_TYPE_INT64);
                attr_sort.SetOptional(false);
                attr_sort.SetDefaultValue(cDefaultValue);
                attr_sort.SetUnique(false);
                mTableModel.AddAttribute(attr_sort);
                attr_sort = null;

                otTableModelAttribute attr_filter_id = new otTableModelAttribute();
                attr_filter_id.SetName(SEARCH_EVENT_FILTER_ID_COL_WCHAR);
                attr_filter_id.SetType(otDataModel.MODEL_TYPE_INT64);
                attr_filter_id.SetOptional(false);
                attr_filter_id.SetDefaultValue(cDefaultValue);
                attr_filter_id.SetUnique(false);
                mTableModel.AddAttribute(attr_filter_id);
                attr_filter_id = null;

                otTableModelAttribute attr_database_type = new otTableModelAttribute();
                attr_database_type.SetName(SEARCH_EVENT_DATABASE_TYPE_COL_WCHAR);
                attr_database_type.SetType(otDataModel.MODEL_TYPE_INT64);
                attr_database_type.SetOptional(false);
                attr_database_type.SetDefaultValue(cDefaultValue);
                attr_database_type.SetUnique(false);
                mTableModel.AddAttribute(attr_database_type);
                attr_database_type = null;

                // Hidden is an int64 column; IsHidden and SetHidden convert it to and from bool.
                otTableModelAttribute attr_hidden = new otTableModelAttribute();
                attr_hidden.SetName(SEARCH_EVENT_HIDDEN_COL_WCHAR);
                attr_hidden.SetType(otDataModel.MODEL_TYPE_INT64);
                attr_hidden.SetOptional(false);
                attr_hidden.SetDefaultValue(cDefaultValue);
                attr_hidden.SetUnique(false);
                mTableModel.AddAttribute(attr_hidden);
                attr_hidden = null;
            }

            // Returned whether just built or cached, so every caller gets the same model instance.
            return mTableModel;
        }
    }
}
