/*
 * Maps one row of the assignment_locations table, keyed by a verse location hash, to an object.
 * CreateNewAssignmentLocation inserts the hash, book, chapter and verse, then returns an object
 * over the same id. The constructor stores only the id and the database and marks every column as
 * unloaded, so each getter reads its own column on first use. GetLocation combines the three verse
 * columns and returns null when any of them is zero.
 */
using core.talleVia.types;
using core.otData.sql;
using core.otData;
using core.talleVia.prideDexs;
using core.sybeTor.location;

namespace core.sybeTor.dailyReading.assignmentLocation
{
    /// <summary>
    /// Verse location row keyed by its location hash. The getters load each column lazily and cache
    /// it, using -1 as "not loaded".
    /// </summary>
    class otAssignmentLocation : otObject, IAssignmentLocation
    {
        /// <summary>
        /// These names are used both by the insert and by every getter's lookup, so the two must
        /// agree with the table's columns.
        /// </summary>
        internal static  string TABLE_NAME_WCHAR = "assignment_locations";
        internal static  string LOCATION_ID_COL_WCHAR = "id";
        internal static  string PRODUCT_ID_COL_WCHAR = "product_id";
        internal static  string PRODUCT_VERSION_COL_WCHAR = "product_version";
        internal static  string BOOK_COL_WCHAR = "book";
        internal static  string CHAPTER_COL_WCHAR = "chapter";
        internal static  string VERSE_COL_WCHAR = "verse";


        /// <summary>
        /// The only database handle this object has; every lazy read goes through it, and it is
        /// never opened or closed here.
        /// </summary>
        protected otReadingTemplateDatabase mDRDB;
        protected long mLocationId;
        protected long mProductId;
        protected long mProductIdVersion;
        protected long mBook;
        protected long mChapter;
        protected long mVerse;
    
        //====================================================================
        void convHelper()
        {
        }
        
        public static IAssignmentLocation CreateNewAssignmentLocation(otVerseLocation loc, otReadingTemplateDatabase db)
        {    
        	otSQLContentValues values = new otSQLContentValues();	
    		// Only the hash and the three verse parts are written; the product id and version
    		// columns are not set by this insert.
    		values.AppendInt64Value(LOCATION_ID_COL_WCHAR, loc.GetLocationHash());
        	values.AppendInt64Value(BOOK_COL_WCHAR, loc.GetBook());
			values.AppendInt64Value(CHAPTER_COL_WCHAR, loc.GetChapter());
			values.AppendInt64Value(VERSE_COL_WCHAR, loc.GetVerse());
			// The hash doubles as the primary key, so each distinct verse gets at most one row;
			// the parser checks for an existing row first.
			db.InsertNewReadingTemplateObjectWithValues(values, TABLE_NAME_WCHAR);
			
			// The id is read back from the values just inserted, and the new object has nothing
			// cached, so its first getter calls query this row.
			return new otAssignmentLocation(values.GetValueAsInt64(LOCATION_ID_COL_WCHAR), db);
        }
        
        public static otString TableName()
        {
            return otString.CreateString(TABLE_NAME_WCHAR);
        }
        
        public otAssignmentLocation(long locationId, otReadingTemplateDatabase db)
        {
            mDRDB = db;
            mLocationId = locationId;
            // -1 marks each column as not loaded, while the location id keeps the value passed in.
            mProductId = -1;
            mProductIdVersion = -1;
            mBook = -1;
            mChapter = -1;
            mVerse = -1;
        }
        
        public virtual long GetObjectId()
        {
            return this.mLocationId;
        }
        
        public virtual long GetProductId()
        {
            // A stored value below zero is never cached, so each call reads the database again.
            if (this.mProductId < 0)
            {
                this.mProductId = mDRDB.GetInt64ValueForColumnHavingIdInTable(PRODUCT_ID_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mProductId;
        }
        
        public virtual long GetProductIdVersion()
        {
            if (this.mProductIdVersion < 0)
            {
                // Cached the same way as the product id, so a stored negative version is read
                // again on every call.
                this.mProductIdVersion = mDRDB.GetInt64ValueForColumnHavingIdInTable(PRODUCT_VERSION_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mProductIdVersion;
        }
        
        public virtual long GetBook()
        {
            if (this.mBook < 0)
            {
                this.mBook = mDRDB.GetInt64ValueForColumnHavingIdInTable(BOOK_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mBook;
        }
        
        public virtual long GetChapter()
        {
            if (this.mChapter < 0)
            {
                this.mChapter = mDRDB.GetInt64ValueForColumnHavingIdInTable(CHAPTER_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mChapter;
        }
        
        public virtual long GetVerse()
        {
            if (this.mVerse < 0)
            {
                this.mVerse = mDRDB.GetInt64ValueForColumnHavingIdInTable(VERSE_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mVerse;
        }
        
        public virtual otVerseLocation GetLocation()
        {
            // Each column is read from the database on first use and then narrowed from long to
            // int.
            int book = (int)GetBook();
            int chapter = (int)GetChapter();
            int verse = (int)GetVerse();

            otVerseLocation rvalue = null;

            // if it's 0 we can assume we aren't properly set.
            if (book != 0 && chapter != 0 && verse != 0)
            {
                rvalue = new otVerseLocation(book, chapter, verse);
            }
                                    
            return rvalue;
        }
        
    }
}
