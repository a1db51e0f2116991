/*
 * Stores a named, prioritized search filter as a row of the "search_filters" table and works out
 * which books it covers by following its links to range-filter rows. The table model is built
 * lazily, once, and shared by all instances. The constructor forces that build through
 * TableName(), so instance methods can read mTableModel directly. Range ids are fetched with a
 * predicate on a mapping column whose name is found once in the search data model's relationships
 * and cached in a static field. Book queries, book edits and equality then load each range through
 * the search context manager and combine their answers.
 */
using System;
using System.Threading.Tasks;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.prideDexs;
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.application;
using core.talleVia.text;
using core.melreTor;


namespace core.sybeTor.search
{
    
    internal class otManagedSearchFilter : otManagedData, IManagedSearchFilter
    {
        /// <summary>
        /// Name of the column that links range filters back to a filter. It stays null until
        /// BuildFilterToRangeMappingStrings finds it, and once set it is shared by every instance.
        /// </summary>
        private static otString MAPPING_TO_FILTER_COLUMN_NAME = null;

        private static String SEARCH_FILTER_TABLE_NAME_WCHAR = "search_filters";

        internal static long SEARCH_FILTER_TITLE_COL_ID = 1;
        internal static String SEARCH_FILTER_TITLE_COL_WCHAR = "filter_title";

        internal static long SEARCH_FILTER_USER_PRIORITY_COL_ID = 2;
        internal static String SEARCH_FILTER_USER_PRIORITY_COL_WCHAR = "user_priority";

        internal static long SEARCH_FILTER_DEFAULT_ANONYMOUS_RANGE_ID = -1879048192L;
        internal static String SEARCH_FILTER_DEFAULT_ANONYMOUS_RANGE_WCHAR = "Book Filter";
    
        internal static long SEARCH_FILTER_DEFAULT_RANGE_0_ID = 1;
        /// <summary>
        /// These localized titles come from static initializers, so each is resolved through IoC
        /// once, when the type is first used, and keeps that text afterwards.
        /// </summary>
        internal static String SEARCH_FILTER_DEFAULT_RANGE_0_WCHAR = IoC.Get<ILocalization>().Localize("search_range_old_testament");

        internal static long SEARCH_FILTER_DEFAULT_RANGE_1_ID = 2;
        internal static String SEARCH_FILTER_DEFAULT_RANGE_1_WCHAR = IoC.Get<ILocalization>().Localize("search_range_new_testament");

        internal static long SEARCH_FILTER_DEFAULT_RANGE_2_ID = 3;
        internal static String SEARCH_FILTER_DEFAULT_RANGE_2_WCHAR = IoC.Get<ILocalization>().Localize("search_range_law");

        internal static long SEARCH_FILTER_DEFAULT_RANGE_3_ID = 4;
        internal static String SEARCH_FILTER_DEFAULT_RANGE_3_WCHAR = IoC.Get<ILocalization>().Localize("search_range_history");

        internal static long SEARCH_FILTER_DEFAULT_RANGE_4_ID = 5;
        internal static String SEARCH_FILTER_DEFAULT_RANGE_4_WCHAR = IoC.Get<ILocalization>().Localize("search_range_psalms");

        internal static long SEARCH_FILTER_DEFAULT_RANGE_5_ID = 6;
        internal static String SEARCH_FILTER_DEFAULT_RANGE_5_WCHAR = IoC.Get<ILocalization>().Localize("search_range_wisdom_incl_psalms");

        internal static long SEARCH_FILTER_DEFAULT_RANGE_6_ID = 7;
        internal static String SEARCH_FILTER_DEFAULT_RANGE_6_WCHAR = IoC.Get<ILocalization>().Localize("search_range_prophets");

        internal static long SEARCH_FILTER_DEFAULT_RANGE_7_ID = 8;
        internal static String SEARCH_FILTER_DEFAULT_RANGE_7_WCHAR = IoC.Get<ILocalization>().Localize("search_range_gospels");

        internal static long SEARCH_FILTER_DEFAULT_RANGE_8_ID = 9;
        internal static String SEARCH_FILTER_DEFAULT_RANGE_8_WCHAR = IoC.Get<ILocalization>().Localize("search_range_acts");

        internal static long SEARCH_FILTER_DEFAULT_RANGE_9_ID = 10;
        internal static String SEARCH_FILTER_DEFAULT_RANGE_9_WCHAR = IoC.Get<ILocalization>().Localize("search_range_all_epistles");

        internal static long SEARCH_FILTER_DEFAULT_RANGE_10_ID = 11;
        internal static String SEARCH_FILTER_DEFAULT_RANGE_10_WCHAR = IoC.Get<ILocalization>().Localize("search_range_pauline_epistles");

        internal static long SEARCH_FILTER_DEFAULT_RANGE_11_ID = 12;
        internal static String SEARCH_FILTER_DEFAULT_RANGE_11_WCHAR = IoC.Get<ILocalization>().Localize("search_range_revelation");

        /// <summary>
        /// Created by TableModel() on its first call and reused after that.
        /// </summary>
        internal static otTableModel mTableModel = null;

        private otSearchContextManager mManager;



        internal virtual otString GetTitle()
        {
            return getStringAtColumnNamed(SEARCH_FILTER_TITLE_COL_WCHAR);
        }

        internal virtual void SetTitle(otString Title)
        {
            putStringAtColumnNamed(SEARCH_FILTER_TITLE_COL_WCHAR, Title);
        }

        internal virtual void SetTitle(string Title)
        {
            otString val = otString.CreateString(Title);
            SetTitle(val);
            val = null;
        }

        internal virtual long GetPriority()
        {
            return getInt64AtColumnNamed(SEARCH_FILTER_USER_PRIORITY_COL_WCHAR);
        }

        internal virtual void SetPriority(long Priority)
        {
            putInt64AtColumnNamed(SEARCH_FILTER_USER_PRIORITY_COL_WCHAR, Priority);
        }



        /// <summary>
        /// The base call builds the table model through TableName() before this body runs. With a
        /// null manager the base receives a null data context, and GetRangeIds then returns null
        /// without querying.
        /// </summary>
        public otManagedSearchFilter(long iuid, otSearchContextManager manager) :
            base(iuid, TableName(), (manager != null ? manager.GetManagedDataContext() : null))
        {
            mManager = manager;
        }

        /// <summary>
        /// Reads the static model directly; it is non-null here because every constructor call
        /// builds it through TableName().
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
        /// On the first call, creates the model with a title string column and a priority int64
        /// column, both required and non-unique, and returns that same instance on later calls.
        /// </summary>
        public static otTableModel TableModel()
        {
            if (mTableModel == null)
            {
                mTableModel = new otTableModel(SEARCH_FILTER_TABLE_NAME_WCHAR);

                long nullAsLong = 0;    // 0 is psuedo-"null" for ints

                // Add a SearchFilter Title column
                otTableModelAttribute attribute = new otTableModelAttribute();
                attribute.SetName(SEARCH_FILTER_TITLE_COL_WCHAR);
                attribute.SetType(otDataModel.MODEL_TYPE_STRING);
                attribute.SetOptional(false);
                attribute.SetDefaultValue(nullAsLong);
                attribute.SetUnique(false);
                mTableModel.AddAttribute(attribute);
                attribute = null;

                // Add a SearchFilter Priority column
                attribute = new otTableModelAttribute();
                attribute.SetName(SEARCH_FILTER_USER_PRIORITY_COL_WCHAR);
                attribute.SetType(otDataModel.MODEL_TYPE_INT64);
                attribute.SetOptional(false);
                attribute.SetDefaultValue(nullAsLong);
                attribute.SetUnique(false);
                mTableModel.AddAttribute(attribute);
                attribute = null;
            }

            return mTableModel;
        }


        /// <summary>
        /// Queries the range-filter table for rows whose mapping column equals this filter's object
        /// id, using the predicate "&lt;mapping column&gt; = ?" with GetObjectId() bound to the
        /// placeholder. Returns null when there is no managed data context.
        /// </summary>
        public virtual otArray<otInt64> GetRangeIds()
        {
            // Must run first so that MAPPING_TO_FILTER_COLUMN_NAME is known before the predicate
            // text is built.
            BuildFilterToRangeMappingStrings();


            otFetchRequest fetchRequest = new otFetchRequest();
            fetchRequest.SetTableName(otManagedSearchRangeFilter.TableName());

            otMutableString predicateMutableString = otMutableString.CreateMutableString();
            predicateMutableString.Append((string)MAPPING_TO_FILTER_COLUMN_NAME, -1);
            predicateMutableString.Append(" = ?", -1);
            otSQLArgs predicateArgs = new otSQLArgs();
            predicateArgs.AddInt64(GetObjectId());
            otFetchPredicate predicate = new otFetchPredicate(predicateMutableString, predicateArgs);
            predicateArgs = null;
            fetchRequest.SetPredicate(predicate);
            predicate = null;


            otArray<otInt64> result = null;
            if (mManagedDataContext != null)
            {
                result = mManagedDataContext.PerformFetchRequest(fetchRequest);
            }

            fetchRequest = null;
            return result;
        }

        private void convHelper()
        {
        }

        /// <summary>
        /// Concatenates the book numbers of every linked range that can still be loaded, then sorts
        /// them. Nothing removes repeats, so ranges yielding [40, 41] and [41, 1] give [1, 40, 41,
        /// 41].
        /// </summary>
        public virtual otArray<otInt32> GetFilterAsArrayOfBooks()
        {
            otMutableArray<otInt32> result = new otMutableArray<otInt32>();

            otArray<otInt64> rangeIds = GetRangeIds();
            for (int i = 0; i < rangeIds.Length(); i++) {
                otInt64 rangeId = rangeIds.GetAt(i);
                otManagedSearchRangeFilter range = mManager.CreateExistingManagedSearchRangeFilterHavingId(rangeId.GetValue());
                // An id whose range can no longer be loaded is skipped rather than causing a
                // failure.
                if (range != null) {
                    result.AppendArrayContents(range.GetRangeAsArrayOfBooks());
                }
                range = null;
            }

            result.Sort();

            return result;
        }


        /// <summary>
        /// Does work only while the cached column name is null and a manager exists. It scans this
        /// table's relationships in the search data model and takes the to-many mapping column of
        /// the relationship whose destination is the range-filter table. The loop does not stop at
        /// the first match, so the last matching relationship wins.
        /// </summary>
        public virtual void BuildFilterToRangeMappingStrings()
        {
            if (MAPPING_TO_FILTER_COLUMN_NAME == null && mManager != null) {
                otDataModel dataModel = otSearchContextManager.DataModel();
                if (dataModel != null) {
                    otArray<otTableModelRelationship> relationships = dataModel.GetTableModel(TableName()).GetAllRelationships();
                    if (relationships != null) {
                        for (int i = 0; i < relationships.Length(); i++) {
                            otTableModelRelationship relationship = relationships.GetAt(i);
                            if (relationship != null && relationship.GetDestinationTable() != null && relationship.GetDestinationTable().GetTableName().Equals((string)otManagedSearchRangeFilter.TableName(), true)) {
                                MAPPING_TO_FILTER_COLUMN_NAME = relationship.GetToManyAndInverseMappingTableIdColName();
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns true as soon as one linked range reports the book. The !result term in the loop
        /// condition stops any further ranges from being loaded.
        /// </summary>
        public virtual bool ContainsBook_ChangeToBCV(int book)
        {
            bool result = false;

            // check if this filter contains the book
            otArray<otInt64> rangeIds = GetRangeIds();
            for (int i = 0; i < rangeIds.Length() && !result; i++) {
                otInt64 rangeId = rangeIds.GetAt(i);
                otManagedSearchRangeFilter range = mManager.CreateExistingManagedSearchRangeFilterHavingId(rangeId.GetValue());
                if (range != null) {
                    if (range.ContainsBook_ChangeToBCV(book)) {
                        result = true;
                    }
                }
                range = null;
            }

            return result;
        }

        /// <summary>
        /// Deletes every whole range that contains the book, not just the book, so a range holding
        /// books 40 to 43 is removed entirely when 41 is removed. The "SearchRangesChanged"
        /// notification is posted once, after the loop, even if no range was deleted.
        /// </summary>
        public virtual void RemoveBook_ChangeToBCV(int book)
        {
            otArray<otInt64> rangeIds = GetRangeIds();
            for (int i = 0; i < rangeIds.Length(); i++) {
                otInt64 rangeId = rangeIds.GetAt(i);
                otManagedSearchRangeFilter range = mManager.CreateExistingManagedSearchRangeFilterHavingId(rangeId.GetValue());
                if (range != null) {
                    if (range.ContainsBook_ChangeToBCV(book)) {
                        mManager.DeleteSearchRangeFilter(range);
                    }
                }
                range = null;
            }

            otNotificationCenter.Instance().PostNotification((otObject)this, "SearchRangesChanged");
        }

        /// <summary>
        /// The manager creates the range, with this filter passed as its owner.
        /// </summary>
        public virtual void AddBook_ChangeToBCVRange(int book)
        {
            mManager.AddBookForFilter_ChangeToBCVRangeForFilter(book, this);
        }

        /// <summary>
        /// Reads the title on a thread-pool thread through Task.Run and casts the otString to
        /// string.
        /// </summary>
        public virtual Task<string> GetTitleAsync()
        {
            return Task.Run(() =>
            {
                return (string)(GetTitle());
            });
        }

        /// <summary>
        /// Deletes every linked range through the manager; unlike RemoveBook_ChangeToBCV, it posts
        /// no notification.
        /// </summary>
        public virtual void RemoveAllRanges()
        {
            otArray<otInt64> rangeIds = GetRangeIds();
            for (int i = 0; i < rangeIds.Length(); i++) {
                otInt64 rangeId = rangeIds.GetAt(i);
                otManagedSearchRangeFilter range = mManager.CreateExistingManagedSearchRangeFilterHavingId(rangeId.GetValue());
                if (range != null) {
                    mManager.DeleteSearchRangeFilter(range);
                }
                range = null;
            }
        }

        /// <summary>
        /// Compares the sorted book lists, requiring equal length and the same value at each index.
        /// A null other counts as equal only when this filter has no books. This is an overload
        /// rather than an override of Equals(object), so it is chosen only when the argument's
        /// static type is otManagedSearchFilter. For example, [1, 2, 2] and [1, 2, 3] have equal
        /// length but differ at index 2, so the result is false.
        /// </summary>
        public virtual bool Equals(otManagedSearchFilter other)
        {
            bool result = true;

            otMutableArray<otInt32> thisBooks = GetFilterAsArrayOfBooks().CopyToMutableArray<otInt32>();

            if (other == null)
            {
                // if thisBooks is no books then it is the same
                return thisBooks.Length() == 0;
            }

            otMutableArray<otInt32> otherBooks = other.GetFilterAsArrayOfBooks().CopyToMutableArray<otInt32>();

            if (thisBooks.Length() != otherBooks.Length()) {
                result = false;
            } else {
                // The arrays already come back sorted; sorting the copies again keeps the
                // index-by-index comparison correct regardless of that.
                thisBooks.Sort();
                otherBooks.Sort();

                for (int i = 0; i < thisBooks.Length(); i++) {
                    otInt32 thisBook = thisBooks.GetAt(i);
                    otInt32 otherBook = otherBooks.GetAt(i);

                    if (thisBook.GetValue() != otherBook.GetValue()) {
                        result = false;
                        break;
                    }
                }

            }
            otherBooks = null;

            return result;
        }
    }
    
    /// <summary>
    /// otManagedSearchFilter is internal, so callers outside the assembly get its table name and
    /// priority column name here as String.
    /// </summary>
    public static class ManagedSearchFilter
    {
        public static String TableName()
        {
            return (String) otManagedSearchFilter.TableName();
        }
        
        public static String USER_PRIORITY_COL
        {
            get
            {
                return otManagedSearchFilter.SEARCH_FILTER_USER_PRIORITY_COL_WCHAR;
            }
        }
        
    }
    
    /// <summary>
    /// Holds an autocomplete title and its hit count, both set only in the constructor. The
    /// one-argument constructor sets the count to -1, and ToString returns the title.
    /// </summary>
    internal class otSearchAutocompleteHit : otObject, ISearchAutocompleteHit
    {
        private otString mTitle;
        private int mHitCount;
        
        public string Title
        {
            get
            {
                return (string) GetTitle();
            }
        }
        
        public int HitCount
        {
            get
            {
                return GetHitCount();
            }
        }
        
        public otSearchAutocompleteHit(otString title)
        : this(title, -1)
        {
        }
        
        public otSearchAutocompleteHit(otString title, int hitCount)
        {
            mTitle = title;
            mHitCount = hitCount;
        }
        
        private void convHelper()
        {
        }
        
        public override String ToString()
        {
            return (String) GetTitle();
        }
        
        public virtual otString GetTitle()
        {
            return mTitle;
        }
        
        public virtual int GetHitCount()
        {
            return mHitCount;
        }
    }
}
