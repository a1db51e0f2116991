/*
 * Groups history events into table-view sections and serves them by section and row. In document
 * order there is one section per document, sorted by title with a letter index; in date order
 * there is one section per local calendar day, newest first. LoadSections builds section keys and
 * titles lazily on the first count or lookup. LoadRowsForSection fetches each section's event row
 * ids and caches them in section order. The public accessors and the nested enumerator all go
 * through GetTotalRowsInSection and GetManagedDataIDAt, so they trigger loading as needed.
 * Changing the order, reloading or a row-change notice clears the caches so the next access
 * rebuilds them, and a source id above zero restricts every query to that source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using core.sybeTor.library;
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.types;
using core.talleVia.util;

using core.talleVia.device;
using core.melreTor;

namespace core.sybeTor.history
{

//-----------------------------------------------------------------
// otHistoryFetchController - Controller class for tracking indexed
// access to otHistoryEvent related data.
//-----------------------------------------------------------------
    internal class otHistoryFetchController : otFetchController, IHistoryFetchController, IEnumerable<IHistoryEvent>
//-----------------------------------------------------------------
    {
        /// <summary>
        /// Order values accepted by SetOrderByFlag; any value of zero or below falls back to date
        /// order.
        /// </summary>
        internal static long HISTORY_FETCH_CONTROLLER_ORDER_BY_DATE = 1;
        internal static long HISTORY_FETCH_CONTROLLER_ORDER_BY_DOCUMENT = 2;
        /// <summary>
        /// For location order LoadSections runs neither query, so no sections are built.
        /// </summary>
        internal static long HISTORY_FETCH_CONTROLLER_ORDER_BY_LOCATION = 3;

        /// <summary>
        /// Current order constant; it picks which queries LoadSections and LoadRowsForSection
        /// build.
        /// </summary>
        private long mOrderByFlag;
        /// <summary>
        /// When above zero, every query adds an equality test on the event source column with this
        /// value.
        /// </summary>
        private long mSourceTextEngineId;
        /// <summary>
        /// Display title of each section, parallel by position to mSectionData.
        /// </summary>
        private otMutableArray<otMutableString> mSectionTitles;
        /// <summary>
        /// Key of each section: the product id in document order, or the local day number counted
        /// from 1970-01-01 in date order. LoadRowsForSection turns it into the row predicate.
        /// </summary>
        private otMutableArray<otInt64> mSectionData;
        /// <summary>
        /// Cached row ids per section; position n holds section n, so entries must be added in
        /// section order. Cleared whenever sections are rebuilt.
        /// </summary>
        private otMutableArray<otArray<otInt64>> mSectionDataRowIds;
        private otMutableArray<otMutableString> mSectionIndexTitles; //< Contains single character index titles to display in table view.
        /// <summary>
        /// For each entry in mSectionIndexTitles, the position of the first section whose title
        /// starts with that letter.
        /// </summary>
        private otMutableArray<otInt64> mSectionIndices;

        //-----------------------------------------------------------------
        protected override otManagedData GetCurrentDataAt(int section, int row)
        {
            // Builds a fresh event object for the row; null when the position has no row.
            return this.GetHistoryEventAt(section, row);
        }

        /// <summary>
        /// Walks every row of every section in order, loading sections and rows lazily through the
        /// controller as it goes.
        /// </summary>
        class HistoryFetchControllerEnumerator : IEnumerator<IHistoryEvent>
        {
            private readonly otHistoryFetchController _fetchController;

            private int _sectionId;
            /// <summary>
            /// Starts one before the first row so the first MoveNext lands on section 0, row 0.
            /// </summary>
            private int _rowId = -1;
            
            public HistoryFetchControllerEnumerator(otHistoryFetchController fetchController)
            {
                if (fetchController == null)
                {
                    throw new ArgumentNullException("fetchController");
                }

                _fetchController = fetchController;
            }

            public bool MoveNext()
            {
                // Steps to the next row first. Once that passes the end of the current section, it
                // moves to row 0 of the next section that has rows, and enumeration ends only when
                // no section is left.
                _rowId++;

                // Asking for a section's row count loads its rows if needed; a section past the
                // end reports 0, which keeps the loop advancing until the section check ends it.
                while (_rowId >= _fetchController.GetTotalRowsInSection(_sectionId))
                {
                    _sectionId++;
                    _rowId = 0;
                    // Example: sections with 2, 0 and 1 rows yield (0,0), (0,1), (2,0), then false
                    // once section 3 is reached.
                    if (_sectionId >= _fetchController.GetTotalSections())
                    {
                        return false;
                    }
                }

                return true;
            }

            public void Reset()
            {
                _sectionId = 0;
                _rowId = -1;
            }

            public IHistoryEvent Current
            {
                // A new event object is built on each read; null if the position is outside the
                // loaded rows.
                get { return _fetchController.GetHistoryEventAt(_sectionId, _rowId); }
            }

            object IEnumerator.Current
            {
                get { return this.Current; }
            }

            public void Dispose()
            {
            }
        }

        //-----------------------------------------------------------------
        public IEnumerator<IHistoryEvent> GetEnumerator()
        //-----------------------------------------------------------------
        {
            // Each call returns an independent cursor positioned before the first row.
            return new HistoryFetchControllerEnumerator(this);
        }

        //-----------------------------------------------------------------
        IEnumerator IEnumerable.GetEnumerator()
        //-----------------------------------------------------------------
        {
            return this.GetEnumerator();
        }

        //-----------------------------------------------------------------
        private void convHelper() { }
        //-----------------------------------------------------------------

        //-----------------------------------------------------------------
        public otHistoryFetchController(otHistoryManager manager, long sourceEngineId)
            : base(manager, otHistoryEvent.TableName())
        //-----------------------------------------------------------------
        {
            // The source id is stored as given; only values above zero add a filter.
            this.mSourceTextEngineId = sourceEngineId;
            this.mSectionTitles = new otMutableArray<otMutableString>();
            this.mSectionData = new otMutableArray<otInt64>();
            this.mSectionDataRowIds = new otMutableArray<otArray<otInt64>>();
            this.mSectionIndexTitles = new otMutableArray<otMutableString>();
            this.mSectionIndices = new otMutableArray<otInt64>();

            // Keeps a request the base class may already hold; otherwise creates one targeting the
            // history table, since every load call sets its select, predicate and sort on this
            // shared request.
            if (this.mFetchRequest == null)
            {
                this.mFetchRequest = new otFetchRequest();
                this.mFetchRequest.SetTableName(otHistoryEvent.TableName());
            }

            // Zero selects the default order by date.
            this.SetOrderByFlag(0);
        }

        //-----------------------------------------------------------------
        public virtual void SetOrderByFlag(long orderByFlag)
        //-----------------------------------------------------------------
        {
            // Clear out any pre-cached sections
            this.mSectionTitles.Clear();
            // Only titles and keys are cleared here; the lazy checks on empty titles or keys then
            // call LoadSections, which also resets the row cache and the letter index.
            this.mSectionData.Clear();

            this.mOrderByFlag = orderByFlag;

            // Example: 0 or -5 becomes date order; 3 is stored as location order.
            if (this.mOrderByFlag <= 0)
            {
                this.mOrderByFlag = HISTORY_FETCH_CONTROLLER_ORDER_BY_DATE;
            }
        }

        //-----------------------------------------------------------------
        public virtual void LoadSections()
        //-----------------------------------------------------------------
        {
            // All section state is rebuilt from scratch on each call.
            this.mSectionTitles.Clear();
            this.mSectionData.Clear();
            this.mSectionIndexTitles.Clear();
            this.mSectionIndices.Clear();

            // Document order: one section per distinct product id in the history, then reordered
            // by document title.
            if (this.mOrderByFlag == HISTORY_FETCH_CONTROLLER_ORDER_BY_DOCUMENT)
            {
                otMutableString selectStatement = otMutableString.CreateMutableString("SELECT DISTINCT ");
                selectStatement.Append(otHistoryEvent.HISTORY_EVENT_PRODUCT_ID_COL_WCHAR);
                selectStatement.Append(" FROM ");
                selectStatement.Append(otHistoryEvent.TableName());

                this.mFetchRequest.SetSelectStatement(selectStatement.ToOTString());
                selectStatement = null;

                // The filter is set or cleared explicitly because the shared request keeps its
                // last predicate between calls.
                if (this.mSourceTextEngineId > 0)
                {
                    otMutableString predicate = otMutableString.CreateMutableString();
                    predicate.Append(otHistoryEvent.HISTORY_EVENT_SOURCE_COL_WCHAR);
                    predicate.Append(" = ?");
                    otSQLArgs predicateArgs = new otSQLArgs();
                    predicateArgs.AddInt64(this.mSourceTextEngineId);
                    otFetchPredicate fetchPredicate = new otFetchPredicate(predicate, predicateArgs);
                    this.mFetchRequest.SetPredicate(fetchPredicate);
                    predicateArgs = null;
                    fetchPredicate = null;
                }
                else
                {
                    this.mFetchRequest.SetPredicate(null);
                }

                otString sortDescriptor = otString.CreateString("timestamp DESC");
                otMutableArray<otString> sortDescriptors = new otMutableArray<otString>();
                sortDescriptors.Append(sortDescriptor);
                this.mFetchRequest.SetSortDescriptors(sortDescriptors);
                sortDescriptors = null;
                sortDescriptor = null;

                // The fetch result is read as a list of product ids; with no results the sections
                // stay empty.
                otArray<otInt64> resultsArr = mDataContext.PerformFetchRequest(this.mFetchRequest);
                if (resultsArr == null || resultsArr.Length() == 0)
                {
                    return;
                }

                int total = resultsArr.Length();
                for (int i = 0; i < total; i++)
                {
                    otInt64 productId = resultsArr.GetAt(i);

                    // Products the library cannot resolve get no section, so their events are
                    // never listed.
                    otDocument document = otLibrary.Instance().GetDocumentFromProductId((int)productId.GetValue());
                    if (document != null)
                    {
                        otMutableString title = otMutableString.CreateMutableString(document.GetTitle());
                        this.mSectionTitles.Append(title);
                        title = null;
                        this.mSectionData.Append(productId);
                    }
                }


                // Titles are sorted on a copy so the original positions still line up with
                // mSectionData while the keys are reordered.
                otMutableArray<otMutableString> sortedTitles = this.mSectionTitles.CopyToMutableArray<otMutableString>();
                otMutableArray<otInt64> sortedData = new otMutableArray<otInt64>();
                sortedTitles.Sort();

                new otInt32();
                // Marks which original entries have been matched, so two documents with equal
                // titles each get their own product id instead of the first one twice.
                bool[] usedData = new bool[this.mSectionTitles.Length()];
                char currentTag = ' ';
                char newTag = ' ';

                int totalTitles = sortedTitles.Length();
                for (int i = 0; i < totalTitles; i++)
                {
                    otMutableString title = sortedTitles.GetAt(i);

                    int totalBooks = this.mSectionTitles.Length();
                    for (int j = 0; j < totalBooks; j++)
                    {
                        otMutableString currentTitle = this.mSectionTitles.GetAt(j);
                        // Picks the first unused original entry whose title matches the sorted
                        // title, and moves its product id to the same sorted position.
                        if (!usedData[j] && title.Equals(currentTitle, true))
                        {
                            usedData[j] = true;
                            sortedData.Append(this.mSectionData.GetAt(j));
                            break;
                        }
                    }

                    // Builds the letter index: because titles are ascending, a first character
                    // above the last recorded one starts a new letter. Example: Acts, Amos, Bible
                    // give A at 0 and B at 2. The starting space lets any higher first character
                    // open the first entry.
                    newTag = title.CharAt(0);
                    if (newTag > currentTag)
                    {
                        currentTag = newTag;
                        otMutableString indexTitle = otMutableString.CreateMutableString();
                        indexTitle.Append(newTag);

                        otInt64 indexPosition = new otInt64(i);
                        this.mSectionIndexTitles.Append(indexTitle);
                        this.mSectionIndices.Append(indexPosition);
                        indexPosition = null;
                        indexTitle = null;
                    }
                }

                // Titles and keys are replaced with the sorted order, and cached rows are dropped
                // because section positions have changed.
                this.mSectionTitles.Clear();
                this.mSectionTitles.AppendArrayContents(sortedTitles);
                this.mSectionData.Clear();
                this.mSectionData.AppendArrayContents(sortedData);
                this.mSectionDataRowIds.Clear();
                sortedData = null;
                sortedTitles = null;
            }
            //-----------------------------------------------------------------
            else if (this.mOrderByFlag != HISTORY_FETCH_CONTROLLER_ORDER_BY_LOCATION)
            //-----------------------------------------------------------------
            {
                this.mOrderByFlag = HISTORY_FETCH_CONTROLLER_ORDER_BY_DATE;
                // Groups events by local day: adding the time zone offset before dividing by 86400
                // gives a day number counted from 1970-01-01. Example: timestamp 1641000000 with
                // offset 3600 gives 1641003600 / 86400 = 18993.
                otMutableString selectStatement = otMutableString.CreateMutableString("SELECT (cast( ");
                selectStatement.Append(otHistoryEvent.HISTORY_EVENT_TIMESTAMP_COL_WCHAR);
                selectStatement.Append(" as integer) + ");
                selectStatement.AppendInt32(otDevice.Instance().GetCurrentTimeZoneOffsetInSeconds());
                selectStatement.Append(") / 86400 as timegroup FROM ");
                selectStatement.Append(otHistoryEvent.TableName());


                if (this.mSourceTextEngineId > 0)
                {
                    selectStatement.Append(" WHERE ");
                    selectStatement.Append(otHistoryEvent.HISTORY_EVENT_SOURCE_COL_WCHAR);
                    selectStatement.Append(" = ");
                    selectStatement.AppendInt64(this.mSourceTextEngineId);
                }
                // Newest day first, so today's section is section 0 when it has events.
                selectStatement.Append(" GROUP BY timeGroup ORDER BY timegroup DESC");

                // The cursor is read inside a context transaction, which is ended after all rows
                // are read.
                mDataContext.BeginContextTransaction();

                ISQLCursor result = mDataContext.GetAccessor().CreateCursorFromQuery(selectStatement.ToOTString());
                if (result != null)
                {
                    // Today and yesterday come from the device's local time, for comparison with
                    // the group dates.
                    otDate todayDate = new otDate(false);
                    todayDate.SetDateFromUTC(otDevice.Instance().GetLocalTime());

                    otDate yesterdayDate = new otDate(false);
                    yesterdayDate.SetDateFromUTC(otDevice.Instance().GetLocalTime());
                    yesterdayDate.AdjustDate(-1);

                    while (result.Next())
                    {
                        // Column 0 is the day number produced by the grouping query.
                        long timeGroup = result.GetInt64AtCol(0);

                        otDate groupDate = new otDate(false);
                        // Turns the day number back into a calendar date by counting days from
                        // 1970-01-01.
                        groupDate.SetDate(1, 1, 1970);
                        groupDate.AdjustDate((int)timeGroup);

                        otString dateString = null;
                        // Today and yesterday get localized labels; other days get a localized
                        // date string.
                        if (groupDate.Equals(todayDate))
                        {
                            dateString = otString.CreateString(IoC.Get<ILocalization>().Localize("history_today"));
                        }
                        else if (groupDate.Equals(yesterdayDate))
                        {
                            dateString = otString.CreateString(IoC.Get<ILocalization>().Localize("history_yesterday"));
                        }
                        else
                        {
                            dateString = groupDate.GetLocalizedDateStringUTC(true);
                        }

                        // A title already present is skipped together with its day number, so each
                        // title appears once and stays paired with the first day that produced it.
                        if (!this.mSectionTitles.ContainsObject(dateString.ToOTMutableString()))
                        {
                            this.mSectionTitles.Append(dateString.ToOTMutableString());
                            this.mSectionData.Append(otInt64.Int64WithValue(timeGroup));
                        }

                        dateString = null;
                        groupDate = null;
                    }

                    todayDate = null;
                    yesterdayDate = null;
                }

                mDataContext.EndContextTransaction();
                // Cached rows belong to the old sections and are dropped.
                this.mSectionDataRowIds.Clear();
                selectStatement = null;
                result = null;
            }
        }

        //-----------------------------------------------------------------
        public virtual void LoadRowsForSection(long section)
        //-----------------------------------------------------------------
        {
            // Out-of-range sections, including any requested before LoadSections has produced
            // keys, are ignored and leave the row cache unchanged.
            if (section < 0 || section >= this.mSectionData.Length())
            {
                return;
            }

            otInt64 sectionData = mSectionData.GetAt((int)section);
            if (sectionData != null)
            {
                otArray<otInt64> resultsArr = null;
                // Clears the distinct product-id select that LoadSections may have left on the
                // shared request, so this fetch uses the request's default selection.
                this.mFetchRequest.SetSelectStatement(null);

                //-----------------------------------------------------------------
                if (this.mOrderByFlag == HISTORY_FETCH_CONTROLLER_ORDER_BY_DOCUMENT)
                //-----------------------------------------------------------------
                {
                    otInt64 productId = sectionData;

                    otMutableString predicate = otMutableString.CreateMutableString();
                    // Placeholders are bound in order, so the source id argument is added before
                    // the product id, matching the predicate text.
                    if (this.mSourceTextEngineId > 0)
                    {
                        predicate.Append(otHistoryEvent.HISTORY_EVENT_SOURCE_COL_WCHAR);
                        predicate.Append(" = ? AND ");
                    }
                    predicate.Append(otHistoryEvent.HISTORY_EVENT_PRODUCT_ID_COL_WCHAR);
                    predicate.Append(" = ?");
                    otSQLArgs predicateArgs = new otSQLArgs();
                    if (this.mSourceTextEngineId > 0)
                    {
                        predicateArgs.AddInt64(this.mSourceTextEngineId);
                    }
                    predicateArgs.AddInt64(productId.GetValue());

                    otFetchPredicate fetchPredicate = new otFetchPredicate(predicate, predicateArgs);
                    this.mFetchRequest.SetPredicate(fetchPredicate);

                    fetchPredicate = null;
                    predicateArgs = null;
                    predicate = null;

                    // Rows within a section are ordered newest first.
                    otString sortDescriptor = otString.CreateString("timestamp DESC");
                    otMutableArray<otString> sortDescriptors = new otMutableArray<otString>();
                    sortDescriptors.Append(sortDescriptor);
                    this.mFetchRequest.SetSortDescriptors(sortDescriptors);
                    sortDescriptors = null;
                    sortDescriptor = null;

                    resultsArr = mDataContext.PerformFetchRequest(this.mFetchRequest);
                }
                    //-----------------------------------------------------------------
                else if (this.mOrderByFlag == HISTORY_FETCH_CONTROLLER_ORDER_BY_DATE)
                //-----------------------------------------------------------------
                {
                    otInt64 timeInterval = sectionData;

                    otMutableString predicate = otMutableString.CreateMutableString();
                    if (this.mSourceTextEngineId > 0)
                    {
                        predicate.Append(otHistoryEvent.HISTORY_EVENT_SOURCE_COL_WCHAR);
                        predicate.Append(" = ? AND ");
                    }
                    // Repeats the day grouping from LoadSections: the current offset is bound as
                    // the argument after any source id, and the day number is written into the
                    // text, so rows match when their local day equals the section key.
                    predicate.Append("CAST(");
                    predicate.Append(otHistoryEvent.HISTORY_EVENT_TIMESTAMP_COL_WCHAR);
                    predicate.Append(" + ? as integer) / 86400 = ");
                    predicate.AppendInt64(timeInterval.GetValue());

                    otSQLArgs predicateArgs = new otSQLArgs();
                    if (this.mSourceTextEngineId > 0)
                    {
                        predicateArgs.AddInt64(this.mSourceTextEngineId);
                    }
                    predicateArgs.AddInt64(otDevice.Instance().GetCurrentTimeZoneOffsetInSeconds());

                    otFetchPredicate fetchPredicate = new otFetchPredicate(predicate, predicateArgs);
                    this.mFetchRequest.SetPredicate(fetchPredicate);
                    fetchPredicate = null;
                    predicateArgs = null;
                    predicate = null;

                    otString sortDescriptor = otString.CreateString("timestamp DESC");
                    otMutableArray<otString> sortDescriptors = new otMutableArray<otString>();
                    sortDescriptors.Append(sortDescriptor);
                    this.mFetchRequest.SetSortDescriptors(sortDescriptors);
                    sortDescriptors = null;
                    sortDescriptor = null;

                    resultsArr = mDataContext.PerformFetchRequest(this.mFetchRequest);
                }
                // Location order or an empty fetch still stores an array, so the section reports
                // zero rows.
                if (resultsArr == null)
                {
                    resultsArr = new otArray<otInt64>();
                }
                // The cache is positional, so earlier sections are loaded first and each recursive
                // call stores its own section. Example: with 1 entry cached and section 3
                // requested, section 0 is replaced, 1 and 2 are appended, then 3 is appended.
                if (this.mSectionDataRowIds.Length() < section)
                {
                    // Preload dependent sections to make sure they are sync'd properly
                    for (int i = 0; i < section; i++)
                    {
                        this.LoadRowsForSection(i);
                    }
                }

                // Equal length appends a new section; a longer cache replaces the stale entry in
                // place.
                if (this.mSectionDataRowIds.Length() == section)
                {
                    this.mSectionDataRowIds.Append(resultsArr);
                }
                else if (this.mSectionDataRowIds.Length() > section)
                {
                    this.mSectionDataRowIds.ReplaceAt(resultsArr, (int)section);
                }
            }
        }

        //-----------------------------------------------------------------
        public override int GetTotalSections()
        //-----------------------------------------------------------------
        {
            // An empty title list triggers a load, so a history with no sections runs the queries
            // again on every call.
            if (this.mSectionTitles.Length() == 0)
            {
                this.LoadSections();
            }
            return this.mSectionTitles.Length();
        }

        //-----------------------------------------------------------------
        public override int GetTotalRowsInSection(long section)
        //-----------------------------------------------------------------
        {
            int total = 0;
            if (section >= 0)
            {
                if (this.mSectionData.Length() == 0)
                {
                    this.LoadSections();
                }

                // Rows are fetched only for sections not yet cached; cached sections keep their
                // rows until the cache is cleared.
                if (section >= this.mSectionDataRowIds.Length())
                {
                    this.LoadRowsForSection(section);
                }

                if (section < this.mSectionDataRowIds.Length())
                {
                    // Sections that could not be loaded report zero.
                    total = this.mSectionDataRowIds.GetAt((int)section).Length();
                }
            }
            return total;
        }

        //-----------------------------------------------------------------
        public virtual otMutableString GetTitleForSection(long section)
        //-----------------------------------------------------------------
        {
            otMutableString title = null;
            // Titles are loaded on demand; a position outside the list gives null.
            if (this.mSectionTitles.Length() == 0)
            {
                this.LoadSections();
            }

            if (section >= 0 && section < this.mSectionTitles.Length())
            {
                title = this.mSectionTitles.GetAt((int)section);
            }
            return title;
        }

        //-----------------------------------------------------------------
        public override void ReloadData()
        //-----------------------------------------------------------------
        {
            // Clears the section caches after the base reload, so the next count or lookup
            // rebuilds them with the same order.
            base.ReloadData();
            this.SetOrderByFlag(this.mOrderByFlag);
        }

        //-----------------------------------------------------------------
        public override otInt64 GetManagedDataIDAt(long section, long row)
        //-----------------------------------------------------------------
        {
            // Returns null for negative positions or for a row past the end of its section.
            otInt64 rowId = null;
            if (section >= 0 && row >= 0)
            {
                if (this.mSectionData.Length() == 0)
                {
                    this.LoadSections();
                }

                if (section >= this.mSectionDataRowIds.Length())
                {
                    this.LoadRowsForSection(section);
                }

                if (section < this.mSectionDataRowIds.Length())
                {
                    otArray<otInt64> resultData = this.mSectionDataRowIds.GetAt((int)section);
                    if (row < resultData.Length())
                    {
                        rowId = resultData.GetAt((int)row);
                    }
                }
            }

            return rowId;
        }

        //-----------------------------------------------------------------
        public virtual otHistoryEvent GetHistoryEventAt(long section, long row)
        //-----------------------------------------------------------------
        {
            otHistoryEvent history = null;
            otInt64 historyId = this.GetManagedDataIDAt(section, row);
            if (historyId != null)
            {
                // Built from the history manager singleton rather than from the manager passed to
                // the constructor.
                history = new otHistoryEvent(historyId.GetValue(), otHistoryManager.Instance());
            }
            return history;
        }

        //-----------------------------------------------------------------
        public virtual otArray<otInt64> GetResultIds()
        //-----------------------------------------------------------------
        {
            // Always returns null.
            return null;
        }

        //-----------------------------------------------------------------
        public virtual otArray<otMutableString> GetSectionIndexTitles()
        //-----------------------------------------------------------------
        {
            if (this.mSectionTitles == null)
            {
                this.LoadSections();
            }

            // The letter index is filled only by a document-order load; otherwise this returns
            // null.
            if (this.mSectionIndexTitles != null && this.mSectionIndexTitles.Length() > 0)
            {
                return this.mSectionIndexTitles;
            }

            return null;
        }

        //-----------------------------------------------------------------
        public virtual int GetIndexSectionForTitleAtIndex(otMutableString title, long index)
        //-----------------------------------------------------------------
        {
            // Returns the section position for a letter: the entry whose title matches, or else
            // the entry at the given index once the loop reaches it, or 0 when neither occurs.
            // Example: A at 0, B at 2, C at 5; title B gives 2, while an unmatched title with
            // index 2 gives 5.
            if (this.mSectionIndices == null || this.mSectionIndexTitles == null)
            {
                return (0);
            }

            int total = this.mSectionIndexTitles.Length();
            for (int i = 0; i < total; i++)
            {
                otMutableString indexTitle = this.mSectionIndexTitles.GetAt(i);
                if (indexTitle.Equals(title, true))
                {
                    return (int)this.mSectionIndices.GetAt(i).GetValue();
                }

                if (i == index)
                {
                    return (int)this.mSectionIndices.GetAt(i).GetValue();
                }
            }

            return 0;
        }

        //-----------------------------------------------------------------
        public virtual otArray<otInt64> GetSectionIndices()
        //-----------------------------------------------------------------
        {
            if (this.mSectionTitles == null)
            {
                this.LoadSections();
            }

            // Null unless a document-order load recorded letter positions.
            if (this.mSectionIndices != null && this.mSectionIndices.Length() > 0)
            {
                return this.mSectionIndices;
            }

            return null;
        }

        //-----------------------------------------------------------------
        public override void RowInTableChanged(otString tableName, long rowid)
        //-----------------------------------------------------------------
        {
            // Each row change notification drops the caches, so sections and rows are queried
            // again on the next access.
            base.RowInTableChanged(tableName, rowid);
            this.ReloadData();
        }
    }
}
