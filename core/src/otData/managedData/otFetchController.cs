using core.otData.sql;
using core.pelmeTia;
using core.talleVia.application;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace core.otData.managedData
{
    /// <summary>
    /// A class which handles the fetch requests for various objects.
    /// </summary>
    internal class otFetchController : otObject, IBaseFetchController, ISQLDatabaseChangeListener
    {
        #region member vars

        /// <summary>
		/// The table name from where data will be provided.
		/// </summary>
		protected otString mTableName;

        /// <summary>
        /// The fetch request sent to the database.
        /// </summary>
        protected otFetchRequest mFetchRequest;

        /// <summary>
        /// The select statement set by the caller, kept so it can be put back after sectioning.
        /// </summary>
        private otString mSelectStatement;

        /// <summary>
        /// The data manager.
        /// </summary>
        protected otManagedDataManager mDataManager;

        /// <summary>
        /// The data context, used to prevent trying to re-get the data context.
        /// </summary>
        protected otManagedDataContext mDataContext;

        /// <summary>
        /// This is used to denote the column which contains the sectioning data.
        /// </summary>
        protected otString mColumnNameSectioning;

        /// <summary>
        /// This is used to denote a set of ranges where values will be used for sectioning.
        /// </summary>
        protected otArray<otExtendedRange> mIdRangeSectioning;

        /// <summary>
        /// This is used to provide the cache of theain data rows for the requested sections.
        /// </summary>
        protected otMutableArray<otObject> mRowCacheSections;
        /// <summary>
        /// Whether row cache sections is dirty and needs update
        /// </summary>
        protected bool mRowCacheSectionsDirty;

        /// <summary>
        /// This is used to hold the array of object ids which actually have
        /// the result information needed.
        /// </summary>
        private otMutableArray<otMutableArray<otInt64>> mResultIdSections;
        /// <summary>
        /// Whether resultIdSections is stale
        /// </summary>
        private bool mResultIdSectionsDirty;

        /// <summary>
        /// This holds the unique categories which are used for sectioning
        /// </summary>
        private otMutableArray<otObject> mSectionValues;
        /// <summary>
        /// Whether sectionValues is stale (should be)
        /// </summary>
        private bool mSectionValuesDirty;

        /// <summary>
        /// Provides a lock to use this class.
        /// </summary>
        private otThreadMutex mLock;
        /// <summary>
        /// enables us to modify dirtiness data in non blocking ways, when synchronizing via notifications from anywhere
        /// </summary>
        private otThreadMutex mDirtyLock;

        #endregion member vars

        #region static functions

        /// <summary>
        /// This gets all data items currently stored stored.
        /// </summary>
        /// <typeparam name="T">The template for the returned data type</typeparam>
        /// <param name="manager">The manager.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="createFunc">The create function, use this to create your items</param>
        /// <returns>A list of all the elements in the table. Will be an empty list.</returns>
        [NotNull]
        internal static IList<T> GetAllItems<T>(otManagedDataManager manager, string tableName, Func<long, T> createFunc) where T : class, IObject
        {
            // A fresh controller with no predicate, sort or sectioning yields one section holding
            // every id the table fetch returns.
            var fetchController = new otFetchController(manager, tableName);
            var ids = fetchController.GetResultIdsForSection(0);

            if (ids != null)
            {
                // Null ids are dropped, and so are items for which createFunc returns null, so the
                // list can be shorter than the id count.
                return ids.Select(resultId => new {id = resultId, resultId})
                    .Where(a => a.id != null)
                    .Select(a => new { a.resultId, template = createFunc(a.id.GetValue()) })
                    .Where(a => !Equals(a.template, null))
                    .Select(a => a.template)
                    .ToList();
            }

            // With a null table name there is no fetch request, so no section exists and an empty
            // array is returned instead of null.
            return new T[0];
        }

        #endregion static functions

        #region getter functions

        /// <summary>
        /// This returns the otManagedData element at the given section and row.
        /// This may return null.
        /// </summary>
        /// <param name="section">The section.</param>
        /// <param name="row">The row.</param>
        protected virtual otManagedData GetCurrentDataAt(int section, int row)
        {
            // A null id means the section or row is out of range, and the caller then gets null
            // instead of an exception.
            otInt64 manageID = GetManagedDataIDAt(section, row);
            if (manageID != null)
            {
                return new otManagedData(manageID.GetValue(), mTableName, mDataContext);
            }

            return null;
        }

        IList<long> IBaseFetchController.GetResultIdsForSection(int section)
        {
            // The section's ids are copied into longs, and the false flag is passed to SafeToList,
            // which is not shown.
            return GetResultIdsForSection(section).SafeToList(x => x.GetValue(), false);
        }

        void IBaseFetchController.ReloadData()
        {
            ReloadData();
        }

        void IBaseFetchController.SetSortDescriptors(params string[] sortDescriptors)
        {
            // A null array of descriptors becomes an empty list, so the fetch request still gets
            // set and the caches are still cleared.
            var sortDescriptorsMut = new otMutableArray<otString>();
            if (sortDescriptors != null)
            {
                foreach (var sortDescriptor in sortDescriptors)
                {
                    var sortDescriptorStr = (otString)sortDescriptor;
                    sortDescriptorsMut.Append(sortDescriptorStr);
                }
            }

            SetSortDescriptors(sortDescriptorsMut);
        }

        void IBaseFetchController.SetPredicate(string predicateString, params string[] predicateArgs)
        {
            // A null argument array gives a predicate with no bound arguments.
            var args = new otSQLArgs();
            if (predicateArgs != null)
            {
                foreach (var predicateArg in predicateArgs)
                {
                    args.AddString(predicateArg);
                }
            }

            SetPredicate((otString)predicateString, args);
        }

        /// <summary>
        /// Numbers are formatted with the invariant culture so the predicate text does not change
        /// with the device locale.
        /// </summary>
        void IBaseFetchController.SetPredicate(string predicateString, params long[] predicateArgs)
        {
            ((IBaseFetchController) this).SetPredicate(predicateString,
                predicateArgs?.Select(x => x.ToString(CultureInfo.InvariantCulture)).ToArray());
        }

        void IBaseFetchController.SetSelectStatement(string selectStatement)
        {
            SetSelectStatement((otString)selectStatement);
        }

        #endregion getter functions

        #region setup functions

        /// <summary>
        /// Initializes a new instance of the <see cref="otFetchController" /> class.
        /// </summary>
        /// <param name="manager">The manager.</param>
        /// <param name="tableName">Name of the table.</param>
        public otFetchController(otManagedDataManager manager, otString tableName)
        {
            init(manager, tableName);
        }

        /// <summary>
		/// Initializes a new instance of the <see cref="otFetchController"/> class.
		/// </summary>
		/// <param name="manager">The manager that will be using the controller.</param>
		/// <param name="tableName">The table name that the controller will use.</param>
        public otFetchController(otManagedDataManager manager, string tableName)
        {
            otString tableNameStr = otString.CreateString(tableName);
            init(manager, tableNameStr);
            // Only the local reference is cleared; the string stays as the table name.
            tableNameStr = null;
        }

        private void init(otManagedDataManager manager, otString tableName)
        {
            mRowCacheSections = null;
            mRowCacheSectionsDirty = false;
            mResultIdSections = null;
            mResultIdSectionsDirty = false;

            mTableName = tableName;
            // Without a table name no fetch request exists, and every setter that needs one turns
            // into a no-op.
            if (mTableName != null)
            {
                mFetchRequest = new otFetchRequest();
                mFetchRequest.SetTableName(mTableName);
            }
            else
            {
                mFetchRequest = null;
            }

            mDataManager = manager;
            // The context is cached once here; if it is null, section data is never built and
            // every count stays zero.
            mDataContext = mDataManager.GetManagedDataContext();

            mLock = new otThreadMutex();
            mDirtyLock = new otThreadMutex();

            if (mDataContext != null)
            {
                // Registration lets row changes in the database reach RowInTableChanged, which
                // marks the caches dirty.
                mDataContext.AddDatabaseListener(this);
            }

            mColumnNameSectioning = null;

            mSectionValues = null;
            mSectionValuesDirty = false;

            mIdRangeSectioning = null;

            // Besides database changes, these two notifications also mark the caches dirty when
            // they name this table.
            otNotificationCenter.Instance()
                .RegisterObjectForNotification(this, "CreateNewManagedDataObjectInTable");
            otNotificationCenter.Instance()
                .RegisterObjectForNotification(this, "RemovedManagedDataObjectFromTable");
        }

        /// <summary>
        /// Removes this controller from the data context's database listeners.
        /// </summary>
        ~otFetchController()
        {
            // The finalizer only removes the database listener; the notification center
            // registrations are not undone here.
            if (mDataContext != null)
            {
                mDataContext.RemoveDatabaseListener(this);
            }
        }

        #endregion setup functions

        #region IManagedDataFetchController function implementation

        /// <summary>
		/// This returns the value as a string for the given section.
		/// </summary>
		/// <param name="section">The section to find the category value.</param>
        public virtual otString GetSectionValueAsString(long section)
        {
            otString ret = null;

            buildSectionDataIfNeeded();
            // A negative section is not rejected here and is passed straight to GetAt.
            lock (mLock)
            {
                if (mSectionValues != null && section < mSectionValues.Length())
                {
                    // Range sectioning adds no section values, so this returns null for every range
                    // section.
                    ret = mSectionValues.GetAt(section) as otString;
                }
            }

            return ret;
        }

        /// <summary>
		/// This sets the property name to use for the column information
		/// for the sectioning.
		/// </summary>
		/// <param name="colName">The name of the column to use.</param>
        public virtual void SetColumnNameForSectioning(string colName)
        {
            otString colNameStr = otString.CreateString(colName);
            SetColumnNameForSectioning(colNameStr);
            colNameStr = null;
        }

        /// <summary>
        /// Sets the column name for sectioning.
        /// </summary>
        /// <param name="colName">Name of the column.</param>
        public virtual void SetColumnNameForSectioning(otString colName)
        {
            // The caches are marked dirty before the column changes, so the next read rebuilds
            // with the new column.
            clearCaches();

            mColumnNameSectioning = null;
            mColumnNameSectioning = otString.CreateString(colName);
        }

        /// <summary>
        /// This sets the sectioning to use for each of the id ranges provided. Set to null to turn this off.
        /// </summary>
        /// <param name="ranges">The ranges to use for sectioning.</param>
        public virtual void SetIdRangesForSectioning(otArray<otExtendedRange> ranges)
        {
            // The same array instance passed again keeps the caches; changes made inside that
            // array are not noticed.
            if (!ReferenceEquals(ranges, mIdRangeSectioning))
            {
                clearCaches();

                mIdRangeSectioning = null;
                mIdRangeSectioning = ranges;
            }
        }

        /// <summary>
        /// This returns the total sections that are available.
        /// </summary>
        public virtual int GetTotalSections()
        {
            int ret = 0;

            buildSectionDataIfNeeded();
            lock (mLock)
            {
                if (mResultIdSections != null)
                {
                    ret = mResultIdSections.Length();
                }
            }

            return ret;
        }

        /// <summary>
        /// This returns the total rows in the sections.
        /// </summary>
        /// <param name="section">The selection to get the count of.</param>
        public virtual int GetTotalRowsInSection(long section)
        {
            int ret = 0;

            buildSectionDataIfNeeded();
            // GetResultIdsForSection builds the data again if needed, so the earlier call only
            // makes the order plain.
            otArray<otInt64> ids = GetResultIdsForSection(section);
            if (ids != null)
            {
                ret = ids.Length();
            }

            return ret;
        }

        /// <summary>
        /// Sets the predicate to use for this fetch controller.
        /// </summary>
        /// <param name="fetchPredicate">The predicate to use.</param>
        public virtual void SetPredicate(otFetchPredicate fetchPredicate)
        {
            if (mFetchRequest != null)
            {
                mFetchRequest.SetPredicate(fetchPredicate);
            }

            // The caches are cleared even without a fetch request, so a reload always follows.
            clearCaches();
        }

        /// <summary>
        /// Sets the predicate using the string and the arguments.
        /// </summary>
        /// <param name="predicateString">The predicate string.</param>
        /// <param name="predicateArgs">The predicate arguments.</param>
        public virtual void SetPredicate(otString predicateString, otSQLArgs predicateArgs)
        {
            var fetchPredicate = new otFetchPredicate(predicateString, predicateArgs);
            SetPredicate(fetchPredicate);
        }

        /// <summary>
        /// This returns the predicate that is set on for this fetch controller.
        /// It may return NULL.
        /// </summary>
		public virtual otFetchPredicate GetPredicate()
        {
            if (mFetchRequest != null)
            {
                return mFetchRequest.GetPredicate();
            }

            return null;
        }

        /// <summary>
        /// This sets the otString sort using a set of objects. This can contain
        /// a number of different filters.
        /// </summary>
        /// <param name="descriptors">The descriptors to use for sorting.</param>
        public virtual void SetSortDescriptors(otArray<otString> descriptors)
        {
            if (mFetchRequest != null)
            {
                mFetchRequest.SetSortDescriptors(descriptors);
            }

            clearCaches();
        }

        /// <summary>
        /// This sets a specific select statement to use for the fetch controller.
        /// Set this value to NIL to clear it out.
        /// </summary>
        /// <param name="selectStatement">The full select statement to use.</param>
        public virtual void SetSelectStatement(otString selectStatement)
        {
            if (mFetchRequest != null)
            {
                // The second argument, the select statement's arguments, is always passed as null
                // here.
                mFetchRequest.SetSelectStatement(selectStatement, null);
                mSelectStatement = selectStatement;
            }

            clearCaches();
        }

        /// <summary>
        /// This function forces a human readable version of the data to be
        /// recalculated for this controller.
        /// </summary>
        public virtual void ReloadData()
        {
            clearCaches();
        }

        #endregion IManagedDataFetchController function implementation

        /// <summary>
        /// Clears the caches.
        /// </summary>
        private void clearCaches()
        {
            // Only flags change under this lock, so notification threads never wait while a
            // rebuild holds mLock.
            lock(mDirtyLock)
            {
                mRowCacheSectionsDirty = true;
                mResultIdSectionsDirty = true;
                mSectionValuesDirty = true;
            }
        }
        /// <summary>
        /// Mark the caches as dirty if we are interested in the row/table
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="rowid">The rowid.</param>
        public virtual void RowInTableChanged(otString tableName, long rowid)
        {
            // Table names are matched with the ignore-case flag; a row change in another table
            // keeps the caches.
            if (tableName != null && mTableName != null && tableName.Equals((string)mTableName, true))
            {
                clearCaches();
            }
        }

        /// <summary>
        /// This returns the otDictionaryCache that will be used for the given section.
        /// </summary>
        /// <param name="section">The section.</param>
        protected virtual otDictionaryCache getRowCacheForSection(int section)
        {
            otDictionaryCache ret = null;
            bool cacheNeedsBuilding = false;

            lock (mDirtyLock)
            {
                // The flag is cleared as it is read, so only one caller starts a rebuild for each
                // change.
                if (mRowCacheSectionsDirty || mRowCacheSections == null)
                {
                    cacheNeedsBuilding = true;
                    mRowCacheSectionsDirty = false;
                }
            }

            lock (mLock)
            {
                if (cacheNeedsBuilding)
                {
                    //this gets wiped not just when dirty, but also when we need to rebuild the cache because of changes
                    mRowCacheSections = null;
                    mRowCacheSections = new otMutableArray<otObject>();
                }

                // The row caches are created lazily, one for each section asked for, and not from
                // the section count.
                if (section < mRowCacheSections.Length())
                {
                    ret = mRowCacheSections.GetAt(section) as otDictionaryCache;
                }
                else
                {
                    // Empty caches of 64 entries are appended until the index exists; for example,
                    // asking for section 3 on an empty list adds four.
                    while (ret == null)
                    {
                        ret = new otDictionaryCache(64);
                        mRowCacheSections.Append(ret);

                        ret = null;
                        if (section < mRowCacheSections.Length())
                        {
                            ret = mRowCacheSections.GetAt(section) as otDictionaryCache;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// This returns the id that actually exists inside the Managed Data Table
        /// </summary>
        /// <param name="section">The section.</param>
        /// <param name="row">The row.</param>
        public virtual otInt64 GetManagedDataIDAt(long section, long row)
        {
            otInt64 ret = null;

            otArray<otInt64> results = GetResultIdsForSection(section);
            // The section and row are checked only against the upper bound; a negative row is not
            // checked.
            if (results != null && row < results.Length())
            {
                ret = results.GetAt(row);
            }

            return ret;
        }

        #region data building functions

        /// <summary>
        /// This builds the section data handling the changable section as necessary.
        /// </summary>
        private void buildSectionDataIfNeeded()
        {
            bool needToBuildSectionData = false;

            lock (mDirtyLock)
            {
                // With no data context the dirty flags stay set, and the caches remain null.
                if (mDataContext != null)
                {
                    if (mResultIdSections == null || mResultIdSectionsDirty)
                    {
                        needToBuildSectionData = true;
                        mResultIdSectionsDirty = false;
                        // Section values are rebuilt together with the ids, so both flags are
                        // cleared together.
                        mSectionValuesDirty = false;
                    }
                }
            }

            lock (mLock)
            {
                if (needToBuildSectionData)
                {
                    // The row caches are dropped too, since their indexes follow the section
                    // layout that is about to change.
                    mRowCacheSections = null;
                    mSectionValues = null;
                    mResultIdSections = null;

                    mResultIdSections = new otMutableArray<otMutableArray<otInt64>>();
                    mSectionValues = null;
                    mSectionValues = new otMutableArray<otObject>();

                    // Column sectioning takes priority; the id ranges are used only when no column
                    // is set.
                    if (mColumnNameSectioning != null)
                    {
                        buildSectionsFromColumnName();
                    }
                    else if (mIdRangeSectioning != null)
                    {
                        buildSectionsFromRowIdRanges();
                    }
                    else
                    {
                        // Without sectioning there is a single section, labelled with an empty
                        // string.
                        otString str = otString.CreateString("");
                        mSectionValues.Append(str);
                        str = null;


                        otArray<otSQLRow> rows = mDataContext.PerformFetchRequestForRows(mFetchRequest);
                        if (rows != null)
                        {
                            // Column 0 of each row is taken as the id; if the fetch fails, no
                            // section is added at all.
                            var retVal = new otMutableArray<otInt64>(rows.Length(), 10);
                            for (int i = 0; i < rows.Length(); i++)
                            {
                                otInt64 ob = new otInt64(rows.GetAt(i).GetValueAsIntegerForColumnAtIndex(0));
                                retVal.Append(ob);
                                ob = null;
                            }
                            mResultIdSections.Append(retVal);
                            retVal = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This builds the section data using the column name as a grouping.
        /// </summary>
        private void buildSectionsFromColumnName()
        {
            // The column and table names are put straight into the SQL text, not bound as
            // arguments.
            otString fetchStr = otString.CreateStringWithFormat("SELECT rowid, %1$@ FROM %2$@",
                new object[] {mColumnNameSectioning.ToPlatformString(), mTableName.ToPlatformString()});
            mFetchRequest.SetSelectStatement(fetchStr, null);
            fetchStr = null;

            otArray<otSQLRow> rows = mDataContext.PerformFetchRequestForRows(mFetchRequest);
            // The caller's select statement is put back at once, so later fetches use it again.
            mFetchRequest.SetSelectStatement(mSelectStatement, null);

            if (rows != null)
            {
                int len = rows.Length();
                int count;

                for (count = 0; count < len; count++)
                {
                    otSQLRow aRow = rows.GetAt(count);
                    if (aRow != null)
                    {
                        otString secValue = aRow.GetValueAsStringForColumnAtIndex(1);

                        int i = 0;
                        // A linear search over the values found so far; sections keep the order in
                        // which each value first appears.
                        for (int j = mSectionValues.Length(); i < j; i++)
                        {
                            otString secValueAtIndex = mSectionValues.GetAt(i) as otString;
                            // Values are matched with the ignore-case flag, so values that differ
                            // only in case share a section.
                            if (secValueAtIndex != null && secValueAtIndex.Equals((string)secValue, true))
                            {
                                break;
                            }
                        }

                        // When no match is found, i equals the length, so the new section is the
                        // one appended just below.
                        if (i == mSectionValues.Length())
                        {
                            mSectionValues.Append(secValue);
                            var mutArr = new otMutableArray<otInt64>();
                            mResultIdSections.Append(mutArr);
                            mutArr = null;
                        }

                        otMutableArray<otInt64> idsArr = mResultIdSections.GetAt(i);
                        if (idsArr != null)
                        {
                            long rowid = aRow.GetValueAsIntegerForColumnAtIndex(0);
                            // Rows with a rowid of zero or less still create their section, even
                            // if it is left empty.
                            if (rowid > 0)
                            {
                                otInt64 rowidNum = new otInt64(rowid);
                                idsArr.Append(rowidNum);
                                rowidNum = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This builds the section data from the row id ranges supplied.
        /// </summary>
        private void buildSectionsFromRowIdRanges()
        {
            for (int i = 0; i < mIdRangeSectioning.Length(); i++)
            {
                otExtendedRange aRange = mIdRangeSectioning.GetAt(i);

                otFetchPredicate oldFetchPred = mFetchRequest.GetPredicate();
                // A copy is made so that the range bounds are never added to the caller's own
                // predicate.
                otFetchPredicate newPred = (oldFetchPred == null ? new otFetchPredicate() : oldFetchPred.CreateCopy());

                // A bound of zero or less means that side of the range has no limit; both bounds
                // are inclusive.
                if (aRange.GetRangeStart() > 0)
                {
                    newPred.AndColumnConstraint("rowid", aRange.GetRangeStart(), otFetchPredicate.COND_GT_EQ);
                }
                if (aRange.GetRangeEnd() > 0)
                {
                    newPred.AndColumnConstraint("rowid", aRange.GetRangeEnd(), otFetchPredicate.COND_LT_EQ);
                }

                mFetchRequest.SetPredicate(newPred);

                otArray<otInt64> ids = mDataContext.PerformFetchRequest(mFetchRequest);
                // Empty ranges add no section, so section indexes can shift down from the range
                // indexes.
                if (ids != null && ids.Length() > 0)
                {
                    otMutableArray<otInt64> idsMut = ids.CopyToMutableArray<otInt64>();
                    mResultIdSections.Append(idsMut);
                    idsMut = null;
                }

                newPred = null;
                // The original predicate is put back after each range, so each range starts from
                // the base filter.
                mFetchRequest.SetPredicate(oldFetchPred);
                oldFetchPred = null;
            }
        }

        /// <summary>
        /// This returns the result ids for the given section.
        /// </summary>
        /// <param name="section">The section.</param>
        public virtual otArray<otInt64> GetResultIdsForSection(long section)
        {
            otArray<otInt64> ret = null;

            buildSectionDataIfNeeded();
            // The array returned is the cache's own mutable array, not a copy.
            lock (mLock)
            {
                if (mResultIdSections != null && section < mResultIdSections.Length())
                {
                    ret = mResultIdSections.GetAt(section);
                }
            }

            return ret;
        }

        #endregion data building functions

        #region otObjectObserver Protocol

        /// <summary>
		/// This handles how the data changes when a notification events occurs.  This allows the fetchControllers to be more responsive to application events.  As more
		/// notifications events are created, more cases for this function can easily be added to provide faster/more responsiveness to the fetchController's data.
		/// </summary>
		/// <param name="sender">the sender of the notification being handled.</param>
		/// <param name="notificationName">the name of the notification being handled.</param>
		/// <param name="notificationData">the data that is provided with the notification.</param>
		public override void HandleNotification(otObject sender, string notificationName, otObject notificationData)
        {
            // Notification data is expected to be the table name; anything else is ignored.
            if (notificationName == "CreateNewManagedDataObjectInTable" || notificationName == "RemovedManagedDataObjectFromTable")
            {
                otString tableName = notificationData as otString;
                if (tableName !=null && this.mTableName != null && tableName.Equals((string)this.mTableName, true))
                {
                    this.clearCaches();
                }
            }
        }
        #endregion
    }
}
