/*
 * Represents one row of the history_events table as a managed-data object and adds
 * history-specific views of it: a display name, a friendly date label, a document location, and
 * links to neighbouring events. Typed getters and setters read and write the row's columns by
 * name, and the static TableModel describes those same columns and is built once on first use.
 * GetLocation reads the row's location columns by position with a raw query, while SetLocation
 * writes them through the named setters. Previous and next events form a chain through the
 * parentid column: GetPrevious follows this row's parent id, and GetNext finds the row whose
 * parent id is this row's id.
 */
using System;
using System.Linq;
using core.talleVia.types;
using core.talleVia.util;
using core.otData.managedData;
using core.otData.sql;
using core.sybeTor.library;
using core.sybeTor.location;

namespace core.sybeTor.history {
internal class otHistoryEvent : otManagedData, IHistoryEvent {
	//// M E M B E R   V A R I A B L E S
    private string _name = null;
	public string Name {
        get {
            // The name is built once and then reused, so later location changes do not refresh it.
            // If no document matches the product id, _name stays null and the lookup runs again on
            // the next read.
            if (_name == null) {        // Lazy name loading
                var doc = otLibrary.Instance().GetDocumentFromProductId(GetProductId());
                
                if (doc != null)
                {
                    // A missing title becomes an empty string, so the name can still be just the
                    // verse suffix.
                    string name = (string)(doc.GetTitle() ?? (otString)"");
                    _name = name;

                    var location = GetLocation();
                    if (location != null)
                    {
                        var verseLocation = location.CreateVerseLocation();
                        if (verseLocation != null)
                        {
                            // For a document title "T" with a verse location, the result is "T - "
                            // followed by the verse's formatted string.
                            _name += string.Format(" - {0}", verseLocation.GetFormattedString(false));
                        }
                    }
                }
            }
            return _name;
        }
    }
    
    public long DocId
    {
        get { return GetProductId(); }
    }

    IDocumentLocation IHistoryEvent.GetLocation()
    {
        return GetLocation();
    }

    IHistoryContent IHistoryEvent.GetAuxiliaryContent()
    {
        return GetAuxiliaryContent();
    }

	/// <summary>
	/// Linked events and the manager that owns this row. mAccessor is filled lazily by GetLocation
	/// and then reused.
	/// </summary>
	protected otHistoryEvent mPrevEvent;
	protected otSyncDataAccessor mAccessor;
	protected otHistoryManager mManager;
    
    /// <summary>
    /// Timestamps are seconds counted from this UTC instant.
    /// </summary>
    private static readonly DateTime Epoch = new DateTime(1970,01,01,0,0,0,DateTimeKind.Utc) ;
    
    public string FormattedDate
    {
        get
        {
            DateTime local = new DateTime();
            {
                var utc = Epoch;

                // The stored timestamp is a double, so fractional seconds are kept when they are
                // added to Epoch.
                double seconds = GetTimestamp();
                utc = utc.AddSeconds(seconds);

                local = utc.ToLocalTime();
            }
            
            // Any local time at or after today's midnight, including a future one, gives "Today".
            // A time between yesterday's midnight and today's midnight gives "Yesterday". Anything
            // older falls through to the full date.
            if (local.CompareTo(DateTime.Today) >= 0)
            {
                return "Today";
            }
            else if (local.CompareTo(DateTime.Today.AddDays(-1)) >= 0)
            {
                return "Yesterday";
            }

            // Produces the month name, a two-digit day and a four-digit year, using the current
            // culture's month names.
            return local.ToString("MMMM dd, yyyy");
        }

    }
    
	//// C O L U M N   A C C E S S O R S
	internal virtual long GetProductId()
	{
		// Each accessor reads or writes one column by the same name used in TableModel, so
		// renaming a column constant changes both the schema and these accessors.
		return getInt64AtColumnNamed (HISTORY_EVENT_PRODUCT_ID_COL_WCHAR);
	}
	internal virtual void SetProductId (long ProductId)
	{
		putInt64AtColumnNamed (HISTORY_EVENT_PRODUCT_ID_COL_WCHAR, ProductId);
	}
	internal virtual double GetTimestamp()
	{
		return getDoubleAtColumnNamed (HISTORY_EVENT_TIMESTAMP_COL_WCHAR);
	}
	internal virtual void SetTimestamp (double Timestamp)
	{
		putDoubleAtColumnNamed (HISTORY_EVENT_TIMESTAMP_COL_WCHAR, Timestamp);
	}
	internal virtual long GetSurpressGlobally()
	{
		return getInt64AtColumnNamed (HISTORY_EVENT_SURPRESS_COL_WCHAR);
	}
	internal virtual void SetSurpressGlobally (long SurpressGlobally)
	{
		putInt64AtColumnNamed (HISTORY_EVENT_SURPRESS_COL_WCHAR, SurpressGlobally);
	}
	internal virtual long GetRecord()
	{
		return getInt64AtColumnNamed (HISTORY_EVENT_RECORD_COL_WCHAR);
	}
	internal virtual void SetRecord (long Record)
	{
		putInt64AtColumnNamed (HISTORY_EVENT_RECORD_COL_WCHAR, Record);
	}
	internal virtual long GetOffset()
	{
		return getInt64AtColumnNamed (HISTORY_EVENT_OFFSET_COL_WCHAR);
	}
	internal virtual void SetOffset (long Offset)
	{
		putInt64AtColumnNamed (HISTORY_EVENT_OFFSET_COL_WCHAR, Offset);
	}
	internal virtual long GetBook()
	{
		return getInt64AtColumnNamed (HISTORY_EVENT_BOOK_COL_WCHAR);
	}
	internal virtual void SetBook (long Book)
	{
		putInt64AtColumnNamed (HISTORY_EVENT_BOOK_COL_WCHAR, Book);
	}
	internal virtual long GetChapter()
	{
		return getInt64AtColumnNamed (HISTORY_EVENT_CHAPTER_COL_WCHAR);
	}
	internal virtual void SetChapter (long Chapter)
	{
		putInt64AtColumnNamed (HISTORY_EVENT_CHAPTER_COL_WCHAR, Chapter);
	}
	internal virtual long GetVerse()
	{
		return getInt64AtColumnNamed (HISTORY_EVENT_VERSE_COL_WCHAR);
	}
	internal virtual void SetVerse (long Verse)
	{
		putInt64AtColumnNamed (HISTORY_EVENT_VERSE_COL_WCHAR, Verse);
	}
	internal virtual long GetParentId()
	{
		return getInt64AtColumnNamed (HISTORY_EVENT_PARENT_COL_WCHAR);
	}
	internal virtual void SetParentId (long ParentId)
	{
		putInt64AtColumnNamed (HISTORY_EVENT_PARENT_COL_WCHAR, ParentId);
	}
	internal virtual long GetSourceEngine()
	{
		return getInt64AtColumnNamed (HISTORY_EVENT_SOURCE_COL_WCHAR);
	}
	internal virtual void SetSourceEngine (long SourceEngine)
	{
		putInt64AtColumnNamed (HISTORY_EVENT_SOURCE_COL_WCHAR, SourceEngine);
	}
	internal virtual long GetDaysSinceEpoch()
	{
		return getInt64AtColumnNamed (HISTORY_EVENT_DAYS_COL_WCHAR);
	}
	internal virtual void SetDaysSinceEpoch (long DaysSinceEpoch)
	{
		putInt64AtColumnNamed (HISTORY_EVENT_DAYS_COL_WCHAR, DaysSinceEpoch);
	}
	//// P U B L I C   M E T H O D S
	public  otHistoryEvent(long iuid, otHistoryManager manager)
        : base(iuid, TableName(), manager != null ? manager.GetManagedDataContext() : null)
	{
        
		mManager = manager;
		mAccessor = null;
		mPrevEvent = null;
		// mLocationColumnsQuery is static, so every new event clears the shared cached query, and
		// the next LocationColumnsQuery call rebuilds it.
		mLocationColumnsQuery = null;
	}
	/// <summary>
	/// Uses the static mTableModel directly, so TableModel() must already have run; the base
	/// constructor call through TableName() does that.
	/// </summary>
	public override otString GetTableName()
	{
		return mTableModel.GetTableName ();
	}
	public static otString TableName()
	{
		return TableModel().GetTableName ();
	}
	/// <summary>
	/// Builds the shared schema once and then returns the same instance. Each of the 11 columns is
	/// optional and not unique, with a zero or false default.
	/// </summary>
	public static otTableModel TableModel()
	{
		if (mTableModel == null) {
			// The order of the AddAttribute calls below matches the _COL_ID values 1 through 11.
			// GetLocation reads SELECT * results by those positions, so reordering these blocks
			// would make it read the wrong columns.
			mTableModel = new otTableModel (HISTORY_EVENT_TABLE_NAME_WCHAR, false);
			long l_zero_long = 0;
			{
				var attr = new otTableModelAttribute ();
				attr.SetName (HISTORY_EVENT_PRODUCT_ID_COL_WCHAR);
				attr.SetType (otDataModel.MODEL_TYPE_INT64);
				attr.SetOptional (true);
				attr.SetDefaultValue (l_zero_long);
				attr.SetUnique (false);
				mTableModel.AddAttribute (attr);
			}
			{
				var attr = new otTableModelAttribute ();
				attr.SetName (HISTORY_EVENT_TIMESTAMP_COL_WCHAR);
				attr.SetType (otDataModel.MODEL_TYPE_DOUBLE);
				attr.SetOptional (true);
				attr.SetDefaultValue (0.0);
				attr.SetUnique (false);
				mTableModel.AddAttribute (attr);
			}
			{
				var attr = new otTableModelAttribute ();
				attr.SetName (HISTORY_EVENT_SURPRESS_COL_WCHAR);
				attr.SetType(otDataModel.MODEL_TYPE_INT64);
				attr.SetOptional (true);
				attr.SetDefaultValue (false);
				attr.SetUnique (false);
				mTableModel.AddAttribute (attr);
			}
			{
				var attr = new otTableModelAttribute();
				attr.SetName (HISTORY_EVENT_RECORD_COL_WCHAR);
				attr.SetType (otDataModel.MODEL_TYPE_INT64);
				attr.SetOptional (true);
				attr.SetDefaultValue (l_zero_long);
				attr.SetUnique (false);
				mTableModel.AddAttribute (attr);
			}
			{
				var attr = new otTableModelAttribute();
				attr.SetName (HISTORY_EVENT_OFFSET_COL_WCHAR);
				attr.SetType (otDataModel.MODEL_TYPE_INT64);
				attr.SetOptional (true);
				attr.SetDefaultValue (l_zero_long);
				attr.SetUnique (false);
				mTableModel.AddAttribute (attr);
			}
			{
				var attr = new otTableModelAttribute ();
				attr.SetName (HISTORY_EVENT_BOOK_COL_WCHAR);
				attr.SetType (otDataModel.MODEL_TYPE_INT64);
				attr.SetOptional (true);
				attr.SetDefaultValue (l_zero_long);
				attr.SetUnique (false);
				mTableModel.AddAttribute (attr);
			}
			{
				var attr = new otTableModelAttribute ();
				attr.SetName (HISTORY_EVENT_CHAPTER_COL_WCHAR);
				attr.SetType (otDataModel.MODEL_TYPE_INT64);
				attr.SetOptional (true);
				attr.SetDefaultValue (l_zero_long);
				attr.SetUnique (false);
				mTableModel.AddAttribute (attr);
			}
			{
				var attr = new otTableModelAttribute ();
				attr.SetName (HISTORY_EVENT_VERSE_COL_WCHAR);
				attr.SetType (otDataModel.MODEL_TYPE_INT64);
				attr.SetOptional (true);
				attr.SetDefaultValue (l_zero_long);
				attr.SetUnique (false);
				mTableModel.AddAttribute (attr);
			}
			{
				var attr = new otTableModelAttribute ();
				attr.SetName (HISTORY_EVENT_PARENT_COL_WCHAR);
				attr.SetType (otDataModel.MODEL_TYPE_INT64);
				attr.SetOptional (true);
				attr.SetDefaultValue (l_zero_long);
				attr.SetUnique (false);
				mTableModel.AddAttribute (attr);
			}
			{
				var attr = new otTableModelAttribute ();
				attr.SetName (HISTORY_EVENT_SOURCE_COL_WCHAR);
				attr.SetType (otDataModel.MODEL_TYPE_INT64);
				attr.SetOptional (true);
				attr.SetDefaultValue (l_zero_long);
				attr.SetUnique (false);
				mTableModel.AddAttribute (attr);
			}
			{
				var attr = new otTableModelAttribute ();
				attr.SetName (HISTORY_EVENT_DAYS_COL_WCHAR);
				attr.SetType (otDataModel.MODEL_TYPE_INT64);
				attr.SetOptional (true);
				attr.SetDefaultValue (l_zero_long);
				attr.SetUnique (false);
				mTableModel.AddAttribute (attr);
			}
		}
		return mTableModel;
	}
	public static otString LocationColumnsQuery()
	{
		if (mLocationColumnsQuery == null) {
			// %1$@ is replaced by the table name, and the ? is later bound to the object id as the
			// rowid.
			mLocationColumnsQuery = otString.StringWithFormat("SELECT * FROM %1$@ WHERE rowid = ?", TableName().ToPlatformString());
		}
		return mLocationColumnsQuery;
	}
	/// <summary>
	/// Reads the location columns directly from the database rather than through the named getters,
	/// inside a begin/end transaction pair on the accessor. It returns null when no accessor is
	/// available, the row is not found, or none of the conditions below hold.
	/// </summary>
	public virtual otDocumentLocation GetLocation()
	{
        otDocumentLocation location = null;
        
        var args = new otSQLArgs();
        args.AddInt64(GetObjectId());
        if (mAccessor == null) {
            // The accessor is fetched once from the manager's context and kept for later calls.
            mAccessor = mManager.GetManagedDataContext().GetAccessor();
        }
        if (mAccessor != null) {
            mAccessor.BeginSQLTransaction();
            var cursor = mAccessor.CreateCursorFromQueryWithBindArgs(LocationColumnsQuery(), args);
            if (cursor != null) {
                if (cursor.First()) {
                    long productId = cursor.GetInt64AtCol((int) HISTORY_EVENT_PRODUCT_ID_COL_ID);
                    int block = (int) cursor.GetInt64AtCol((int) HISTORY_EVENT_RECORD_COL_ID);
                    int word = (int) cursor.GetInt64AtCol((int) HISTORY_EVENT_OFFSET_COL_ID);
                    int book = (int) cursor.GetInt64AtCol((int) HISTORY_EVENT_BOOK_COL_ID);
                    int chapter = (int)cursor.GetInt64AtCol((int)HISTORY_EVENT_CHAPTER_COL_ID);
                    int verse =(int) cursor.GetInt64AtCol((int)HISTORY_EVENT_VERSE_COL_ID);
                    // A word location needs a positive product id and block and a non-negative
                    // word offset. For example, product 7, block 3, word 0 gives a word location;
                    // block 0 gives none.
                    if (productId > 0 && block > 0 && word >= 0) {
                        location = otEPubWordLocation.CreateWithBlockIdAndWordCount(productId, block, word);
                    }
                    // A positive book adds a verse location. It is attached to the word location
                    // when one exists, otherwise it becomes the result. With book 0 and no word
                    // location, null is returned.
                    if (book > 0) {
                        var verseLocation = new otVerseLocation(productId, book, chapter, verse, 0);
                        if (location != null) {
                            location.SetVerseLocation(verseLocation);
                        }
                        else {
                            location = verseLocation;
                        }
                    }
                }
            }
            args = null;
            mAccessor.EndSQLTransaction();
        }
        return location;
	}
	/// <summary>
	/// Writes only what the location can supply. Verse columns change only when a verse location
	/// exists, and record/offset only when a word location exists; otherwise the old values stay in
	/// the row.
	/// </summary>
	public virtual void SetLocation(otDocumentLocation location)
	{
        long productId = GetProductId();
        long locationProductId = location.GetProductId();
        // A stored product id of 0 means unset and accepts any location. Otherwise the location
        // must carry the same product id or an exception is thrown.
        if (productId != 0 && locationProductId != productId) {
            throw new talleVia.exception.otException("Updating history event with a different product id.");
        }
        // A location with product id 0 leaves the stored product id unchanged.
        if (locationProductId != 0) {
		    SetProductId(locationProductId);
        }
        var verseLocation = location.CreateVerseLocation();
        if (verseLocation != null) {
            SetBook(verseLocation.GetBook());
            SetChapter(verseLocation.GetChapter());
            SetVerse(verseLocation.GetVerse());
        }
        var wordLocation = location.CreateWordLocation();
        if (wordLocation != null) {
            SetRecord(wordLocation.GetBlockId());
            SetOffset(wordLocation.GetWordCountInBlock());
        }
	}
	/// <summary>
	/// Wraps the raw timestamp in an otDate, which interprets it as UTC.
	/// </summary>
	public virtual otDate GetDate()
	{
		var date = new otDate(false);
        date.SetDateFromUTC (GetTimestamp ());
		return date;
	}
	public virtual bool IsCurrentEvent()
	{
		// Falls back to the shared manager when none was given. The event is current only if its
		// object id matches the current event for the same source engine.
		var historyMan = mManager ?? otHistoryManager.Instance();
		var currentEvent = historyMan.GetCurrentEvent (GetSourceEngine ());
		return currentEvent != null && currentEvent.GetObjectId () == GetObjectId ();
	}
	/// <summary>
	/// Looks up history content rows whose target-event column equals this event's object id and
	/// wraps the first match. It returns null when there is none.
	/// </summary>
	public virtual otHistoryContent GetAuxiliaryContent()
	{
		var request = new otFetchRequest();
        request.SetTableName (otHistoryContent.TableName ());
		var predicate = otString.StringWithFormat("%1$@ = ?", otHistoryContent.HISTORY_CONTENT_TARGET_EVENT_COL_WCHAR);
		otArray<otInt64> targets;
		var args = new otSQLArgs();
        args.AddInt64 (GetObjectId ());
		var fetchPredicate = new otFetchPredicate(predicate, args);
		request.SetPredicate (fetchPredicate);
		fetchPredicate = null;
		args = null;
		targets = mManagedDataContext.PerformFetchRequest (request);
		request = null;

		if (targets == null || targets.Length() == 0)
			return null;

		// If several content rows point at this event, only the first one returned by the fetch is
		// used.
		return new otHistoryContent(targets.GetAt(0).GetValue(), mManager);
	}
	/// <summary>
	/// The previous event is the row whose id is stored in this row's parentid. An event with
	/// object id 0 gets null without any lookup.
	/// </summary>
	public virtual otHistoryEvent GetPrevious()
	{
        otHistoryEvent previousEvent = null;
        
        if (GetObjectId() != 0) {
            previousEvent = otHistoryManager.Instance().CreateExistingManagedHistoryEventHavingId(GetParentId());
        }
        
        return previousEvent;
	}
	/// <summary>
	/// The next event is the first row whose parentid equals this event's object id. The id is
	/// formatted into the SQL text as a 64-bit integer instead of being bound as an argument.
	/// </summary>
	public virtual otHistoryEvent GetNext()
	{
		var query = otString.StringWithFormat(
                                       @"         SELECT id" +
                                       @"         FROM %1$@" +
                                       @"         WHERE %2$@ = %3$lld",
                                       TableName().ToPlatformString(), HISTORY_EVENT_PARENT_COL_WCHAR, GetObjectId()
                                       );
        
        otHistoryEvent newEvent = null;
        otSyncDataAccessor accessor = mManagedDataContext.GetAccessor();
        accessor.BeginSQLTransaction();
        var cursor = accessor.CreateCursorFromQuery (query);
        if (cursor != null) {
            if (cursor.First()) {
                // Column 0 is the only selected column, the id.
                long nid =cursor.GetInt64AtCol (0);
                newEvent = otHistoryManager.Instance().CreateExistingManagedHistoryEventHavingId(nid);
            }
        }
        cursor = null;

        accessor.EndSQLTransaction();
        return newEvent;
	}

    /// <summary>
    /// Table and column names used by the schema, the accessors and the queries. Each _COL_ID value
    /// is the column's position in a SELECT * row, in the same order that TableModel adds the
    /// columns.
    /// </summary>
    internal static string HISTORY_EVENT_TABLE_NAME_WCHAR = "history_events";
    internal static otString mLocationColumnsQuery = null; 
    internal static long HISTORY_EVENT_PRODUCT_ID_COL_ID = 1; 
    internal static string HISTORY_EVENT_PRODUCT_ID_COL_WCHAR = "productId";
    internal static long HISTORY_EVENT_TIMESTAMP_COL_ID = 2;
    internal static string HISTORY_EVENT_TIMESTAMP_COL_WCHAR = "timestamp"; 
    internal static long HISTORY_EVENT_SURPRESS_COL_ID = 3; 
    internal static string HISTORY_EVENT_SURPRESS_COL_WCHAR = "surpress_globally"; 
    internal static long HISTORY_EVENT_RECORD_COL_ID = 4; 
    internal static string HISTORY_EVENT_RECORD_COL_WCHAR = "record"; 
    internal static long HISTORY_EVENT_OFFSET_COL_ID = 5; 
    internal static string HISTORY_EVENT_OFFSET_COL_WCHAR = "offset"; 
    internal static long HISTORY_EVENT_BOOK_COL_ID = 6; 
    internal static string HISTORY_EVENT_BOOK_COL_WCHAR = "book"; 
    internal static long HISTORY_EVENT_CHAPTER_COL_ID = 7; 
    internal static string HISTORY_EVENT_CHAPTER_COL_WCHAR = "chapter"; 
    internal static long HISTORY_EVENT_VERSE_COL_ID = 8; 
    internal static string HISTORY_EVENT_VERSE_COL_WCHAR = "verse"; 
    internal static long HISTORY_EVENT_PARENT_COL_ID = 9; 
    internal static string HISTORY_EVENT_PARENT_COL_WCHAR = "parentid"; 
    internal static long HISTORY_EVENT_SOURCE_COL_ID = 10; 
    internal static string HISTORY_EVENT_SOURCE_COL_WCHAR = "source_engine"; 
    internal static long HISTORY_EVENT_DAYS_COL_ID = 11; 
    internal static string HISTORY_EVENT_DAYS_COL_WCHAR = "days_since_epoch"; 
    /// <summary>
    /// Shared schema, built on the first TableModel() call.
    /// </summary>
    internal static otTableModel mTableModel = null;
}
}
