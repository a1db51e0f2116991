/*
 * Looks up related content for Bible verses, words and entities, and turns it into location
 * objects grouped for a reader. The sources are per-document SQL content databases, fast verse
 * indexes and dictionary lookups. Verse queries try a document's fast verse index first, then SQL
 * over stored verse ranges, and finally build one location per verse for documents in certain user
 * categories. Word and entity lookups combine content database rows, dictionary matches in enabled
 * documents, lemma variants and the user's annotations into groups in a fixed order. Open
 * databases and valid indexes are cached by product id, and most callers open a database, query it
 * and close it again at once. A library-change notification empties both caches.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using core.deprecated.dortaRia.common;
using core.sybeTor;
using core.sybeTor.annotations;
using core.sybeTor.bibleInfo;
using core.sybeTor.ePub;
using core.sybeTor.ePub.index;
using core.sybeTor.ePub.util;
using core.sybeTor.library;
using core.sybeTor.location;
using core.sybeTor.parsingInfo;
using core.sybeTor.util;
using core.otData.sql;
using core.pelmeTia;
using core.talleVia.application;
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.prideDexs.windows;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.util;
using core.pelteTo.displayable;
using core.pelteTo.entity;
using core.pelteTo.sections;
using core.melreTor;

namespace core.pelteTo.location
{
    /// <summary>
    /// Derives from otObject so it can receive notifications, and keeps two caches keyed by product
    /// id. Most lookups check doc.ShouldBlockAccess() directly or through a helper. When access is
    /// blocked they return null, zero or an empty result instead of reading files.
    /// </summary>
    internal class RCContentLocationDatabase : otObject, IRCContentLocationDatabase
    {
        #region IRCContentLocationDatabase implementation
        /// <summary>
        /// Runs the word lookup as a thread-pool task. The string is converted to otString first,
        /// and the resulting otArray of RCDisplayableGroup is converted into a list typed by the
        /// interface.
        /// </summary>
        Task<IList<IRCDisplayableGroup>> IRCContentLocationDatabase.GetLocationsForWordAsync(string word, bool checkForEntityMatches, bool includeAnnotations, bool includeStoreLink)
        {
            return Task.Run<IList<IRCDisplayableGroup>>(() =>
            {
                return GetLocationsForWord((otString)word, checkForEntityMatches, includeAnnotations, includeStoreLink).SafeToList<RCDisplayableGroup, IRCDisplayableGroup>(false);
            });
        }

        private void convHelper()
        {

        }
        #endregion

        //*******************************************************************
        //* Constructors 
        //*******************************************************************
        public RCContentLocationDatabase()
        {
            // Both caches map a document's product id to an open object. The database cache holds
            // otSQLDatabase instances, which CloseDatabaseForDocument and ReleaseAllCachedObjects
            // close. The index cache holds only RCFastVerseIndex objects that passed IsValid.
            mFastVerseIndexCache = new otDictionaryCache(20);
            mDBCache = new otDictionaryCache(20);
            // Registering here makes HandleNotification empty both caches whenever the library
            // changes, so later lookups reopen files for the current library.
            otNotificationCenter.Instance().RegisterObjectForNotification(this, "Core_LibraryChangedEvent");
        }


        //*******************************************************************
        // Database and FastVerseIndex caching
        //*******************************************************************
        protected virtual otSQLDatabase GetDatabaseForDocument(otDocument doc)
        {
            //Check cache first
            if (doc.ShouldBlockAccess())
            {
                // A blocked document gets no database at all, even when one is already cached
                // under its product id.
                return null;
            }
            // On a cache hit the open database is returned. On a miss the document's content
            // database file is opened read-only with UTF-8 text encoding and cached. A document
            // without such a file yields null and nothing is cached, so every caller must tolerate
            // a null database. Callers in this class usually pair this call with
            // CloseDatabaseForDocument once their queries finish.
            otSQLDatabase db = mDBCache.GetValueForKey(doc.GetProductId()) as otSQLDatabase;
            if (db == null)
            {
                //Check if the doc has a content db file
                IStorageFile dbFile = doc.GetContentDatabaseFile();
                if (dbFile != null)
                {
                    db = otSQLDatabase.Create(otEnum.TextEncodingType.Encoding_UTF_8);
                    db.Open(dbFile, (int)OpenModeEnum.otOpenModeReadOnly);
                    // The cache holds otObject values, and reads cast back with 'as'. An entry of
                    // another type therefore reads as a miss rather than failing.
                    otObject o = db;
                    mDBCache.SetValueForKey(doc.GetProductId(), o);

                }
            }
            return db;
        }

        protected virtual void CloseDatabaseForDocument(otDocument doc)
        {
            // Closes the cached database for this product and removes its entry; if none is
            // cached, nothing happens. Afterwards a caller must not keep using a db reference it
            // got earlier, because the next GetDatabaseForDocument opens a new one.
            otSQLDatabase db = mDBCache.GetValueForKey(doc.GetProductId()) as otSQLDatabase;
            if (db != null)
            {
                db.Close();
                mDBCache.RemoveValueForKey(doc.GetProductId());
            }
        }

        protected virtual RCFastVerseIndex GetFastVerseIndexForDocument(otDocument doc)
        {
            // A blocked document gets no index, so the verse methods fall through to their other
            // paths.
            if (doc.ShouldBlockAccess())
            {
                return null;
            }
            RCFastVerseIndex index = mFastVerseIndexCache.GetValueForKey(doc.GetProductId()) as RCFastVerseIndex;
            if (index == null)
            {
                // On a miss the index file is opened, and only an index that reports IsValid is
                // cached and returned. An invalid or absent index gives null and is not cached.
                // The file is therefore opened and checked again on every later call for that
                // product.
                IStorageFile indexFile = doc.GetContentIndexFile();
                if (indexFile != null)
                {
                    RCFastVerseIndex idx = new RCFastVerseIndex(indexFile, false);
                    if (idx.IsValid())
                    {
                        mFastVerseIndexCache.SetValueForKey(doc.GetProductId(), idx);
                        index = idx;
                    }
                    idx = null;
                }
            }
            return index;
        }

        public virtual void ReleaseAllCachedObjects()
        {
            // Indexes are simply dropped. Each cached database is closed before the cache is
            // emptied; the variable named keys holds the cached values.
            mFastVerseIndexCache.Clear();
            otArray<otObject> keys = mDBCache.GetValues();
            for (int i = 0; i < keys.Length(); i++)
            {
                otSQLDatabase db = keys.GetAt(i) as otSQLDatabase;
                if (db != null)
                {
                    db.Close();
                }
            }
            mDBCache.Clear();
        }

        //*******************************************************************
        //* Public methods for content lookup (by chapter, verse range and word)
        //*******************************************************************

        // Given a document, return all content locations associated with that document
        // This could be very slow, depending on how many content locations are in the document.
        public virtual otMutableArray<RCDisplayableGroup> GetContentLocationsByClassFromDocument(otDocument doc, otArray<otObject> contentClasses)
        {
            // A null document gives null, as does a document without a content database file. That
            // second check happens below, before any database is opened.
            if (doc == null)
            {
                return null;
            }
            //performance, if the document doesn't have a content db file, don't even try to get a db object by calling GetDatabaseForDocument
            if (doc.GetContentDatabaseFile() != null)
            {
                otSQLDatabase lDb = GetDatabaseForDocument(doc);
                otMutableArray<RCDisplayableGroup> lAry = new otMutableArray<RCDisplayableGroup>();
                // With no classes there is no WHERE clause and every row of content_locations is
                // read. With classes whose identifiers are 8 and 108, the appended text becomes
                // "WHERE content_class_int_identifier = 8 OR content_class_int_identifier = 108".
                // Each entry of contentClasses must be an RCContentLocationClass, because the cast
                // is unchecked.
                otMutableString lMStr = otMutableString.CreateMutableString("                                                              SELECT id                                                               FROM content_locations ");
                if (contentClasses != null && contentClasses.Length() > 0)
                {
                    lMStr.Append("WHERE ");
                    for (int i = 0; i < contentClasses.Length(); i++)
                    {
                        if (i != 0)
                        {
                            lMStr.Append(" OR ");
                        }
                        lMStr.Append("content_class_int_identifier = ");
                        lMStr.AppendInt32(((RCContentLocationClass)contentClasses.GetAt(i)).GetIntIdentifier());
                    }
                }
                // When no database could be opened, for instance for a blocked document, the
                // cursor stays null and the loop is skipped. An empty array is then returned after
                // the close call.
                ISQLCursor lCur = lDb == null ? null : lDb.CreateCursorFromQuery(lMStr.ToOTString());
                lMStr = null;
                while (lCur != null && lCur.Next())
                {
                    int cuid = (int)lCur.GetInt64AtCol(0);
                    // Each id becomes a full location built from its specific table. Ids whose row
                    // or table value cannot be mapped give null and are skipped.
                    RCContentLocation loc = GetContentLocationFromCUID(lDb, doc.GetProductId(), cuid, false);
                    if (loc != null)
                    {
                        // Every location gets its own group titled with the document title. The
                        // result therefore holds one single-item group per location, not one group
                        // for the whole document.
                        RCDisplayableGroup group = new RCDisplayableGroup(doc.GetTitle().ToPlatformString());
                        lAry.Append(group);
                        group.AddItem(loc);
                    }
                }
                lCur = null;
                // The database opened above is closed and evicted here, so every call to this
                // method reopens it.
                CloseDatabaseForDocument(doc);
                // Groups are ordered by RCDisplayableGroup's own sort order.
                lAry.Sort();
                return lAry;
            }
            return null;
        }

        public virtual otMutableArray<RCContentLocation> GetContentLocationsFromVerseRangeFromDocument(otDocument doc, otVerseLocation start, otVerseLocation end)
        {
            // A null class list means no class filter, so every content location for the verses in
            // range is returned. It also means no verse-chooser fallback runs when nothing is
            // found.
            return GetContentLocationsByClassFromVerseRangeFromDocument(doc, start, end, null);
        }

        // Returns the count on content locations that reference the verse range specified in otVerseRange.
        // If that count is zero, then if the doc is a Bible, it looks up in verse chooser and returns that count.
        // If that count is still zero, then it returns zero. (In other words, if the count is zero the "No results found" should be displayed by the reader.)
        // Uses FastVerseIndex always if it is there.
        public virtual int CountContentLocationsByClassFromVersesFromDocument(otDocument doc, otArray<otVerseLocation> verses, otArray<otObject> contentClasses)
        {
            // A blocked document counts as zero, with no fallback.
            if (doc.ShouldBlockAccess())
            {
                return 0;
            }
            int rVal = 0;
            if (doc.HasContentDatabase())
            {
                // A valid fast verse index answers the count from its packed entries alone,
                // without opening the database. Otherwise the SQL path builds every matching
                // location, counts them and then closes the database.
                RCFastVerseIndex index = GetFastVerseIndexForDocument(doc);
                if (index != null && index.IsValid())
                {
                    rVal = CountContentLocationsByClassFromVersesFromDocumentsFastVerseIndex(index, doc, verses, contentClasses);
                }
                else
                {
                    otSQLDatabase db = GetDatabaseForDocument(doc);
                    otArray<RCContentLocation> array = GetContentLocationsByClassFromVersesFromDocumentsContentDatabase(db, doc, verses, contentClasses);
                    CloseDatabaseForDocument(doc);
                    if (array != null)
                    {
                        rVal = array.Length();
                    }
                }
            }
            // When nothing matched, the first class whose identifier is 2, 14 or 1 decides the
            // count. That count comes from the verse-chooser results, one synthesized location per
            // verse valid in the document, and is returned even when it is zero. Later classes in
            // the list are not consulted, and a null contentClasses skips this step.
            if (rVal == 0 && contentClasses != null)
            {
                int contentClassLength = contentClasses.Length();
                for (int i = 0; i < contentClassLength; i++)
                {
                    RCContentLocationClass clz = contentClasses.GetAt(i) as RCContentLocationClass;
                    if (clz.GetIntIdentifier() == 2 || clz.GetIntIdentifier() == 14 || clz.GetIntIdentifier() == 1)
                    {
                        otArray<RCContentLocation> array = GetContentLocationsFromVersesFromDocumentsVerseChooser(doc, verses, clz.GetIntIdentifier());
                        if (array != null)
                        {
                            return array.Length();
                        }
                    }
                }
            }
            return rVal;
        }

        public virtual int CountContentLocationsByClassFromVerseRangeFromDocument(otDocument doc,  otVerseLocation startLoc, otVerseLocation endLoc, otArray<otObject> contentClasses)
        {
            // The verse list is expanded with the verse data of the document that owns startLoc;
            // only the product id of startLoc is consulted, not that of doc. When that document's
            // main ePub resource or its verse data is missing, the shared KJV verse data is used.
            otEPubResource eRes = otLibrary.Instance().GetDocumentFromProductId(startLoc.GetProductId()).GetMainEPubResource();
            otBibleInfo verseData = null;
            if (eRes != null)
            {
                verseData = eRes.GetVerseData();
            }
            if (verseData == null)
            {
                verseData = otKJVBibleInfo.GetInstance();
            }
            // The start..end pair becomes an ordered list of individual verse locations, and the
            // per-verse method counts those.
            otArray<otVerseLocation> locations = verseData.GetOrderedLocationsInRange(startLoc, endLoc);
            return CountContentLocationsByClassFromVersesFromDocument(doc, locations, contentClasses);
        }

        // Gets the content for the array of verses, regardless of whether the verses are contiguous.
        public virtual otMutableArray<RCContentLocation> GetContentLocationsByClassFromVersesFromDocument(otDocument doc, otArray<otVerseLocation> verses, otArray<otObject> contentClasses)
        {
            // performance improvement, first eliminate docs that we do not/should not care about
            // in this method.
            if (doc == null || doc.ShouldBlockAccess())
            {
                // A null or blocked document gives null rather than an empty array.
                return null;
            }
            otMutableArray<RCContentLocation> array = null;
            if (doc.HasContentDatabase())
            {
                // Sources are tried in the same order as in the count method: a valid fast verse
                // index first, then the content database. A document without a content database
                // reaches the fallback with a null array.
                RCFastVerseIndex index = GetFastVerseIndexForDocument(doc);
                if (index != null && index.IsValid())
                {
                    array = GetContentLocationsByClassFromVersesFromDocumentsFastVerseIndex(index, doc, verses, contentClasses);
                }
                else
                {
                    otSQLDatabase db = GetDatabaseForDocument(doc);
                    array = GetContentLocationsByClassFromVersesFromDocumentsContentDatabase(db, doc, verses, contentClasses);
                    CloseDatabaseForDocument(doc);
                }
            }
            // When nothing was found, the first class whose identifier is 2, 14 or 1 is used to
            // synthesize per-verse locations, and the loop stops there. With a null
            // contentClasses, the null or empty array from above is returned unchanged.
            if (array == null || array.Length() == 0)
            {
                if (contentClasses != null)
                {
                    int classLength = contentClasses.Length();
                    for (int i = 0; i < classLength; i++)
                    {
                        RCContentLocationClass clz = contentClasses.GetAt(i) as RCContentLocationClass;
                        // there is also no support yet for querying the verse chooser by multiple
                        // classes yet. Do it for one only as well, for now.
                        if (clz.GetIntIdentifier() == 2 || clz.GetIntIdentifier() == 14 || clz.GetIntIdentifier() == 1)
                        {
                            array = GetContentLocationsFromVersesFromDocumentsVerseChooser(doc, verses, clz.GetIntIdentifier());
                            break;
                        }
                    }
                }
            }
            return array;
        }

        /// <summary>
        /// Same as the count form: the range is expanded into ordered verses, then looked up verse
        /// by verse with the same source order and fallback.
        /// </summary>
        public virtual otMutableArray<RCContentLocation> GetContentLocationsByClassFromVerseRangeFromDocument(otDocument doc,  otVerseLocation startLoc, otVerseLocation endLoc, otArray<otObject> contentClasses)
        {
            // The ePub resource is fetched directly by startLoc's product id. The rule matches the
            // other range methods: use that product's verse data, or the shared KJV data when it
            // is missing.
            otEPubResource eRes = otLibrary.Instance().GetMainEPubFromProductId(startLoc.GetProductId());
            otBibleInfo verseData = null;
            if (eRes != null)
            {
                verseData = eRes.GetVerseData();
            }
            if (verseData == null)
            {
                verseData = otKJVBibleInfo.GetInstance();
            }

            otArray<otVerseLocation> locations = verseData.GetOrderedLocationsInRange(startLoc, endLoc);
            return GetContentLocationsByClassFromVersesFromDocument(doc, locations, contentClasses);
        }

        /// <summary>
        /// Counts entries in the fast verse index for the given verses that pass the class filter,
        /// without touching the database. CreateCUIDsForLocations returns ints whose top byte is
        /// compared with class identifiers. A zero entry ends the list, and at most 177 entries are
        /// read. For example, entry 0x0E00002A has type 14 and is counted only when contentClasses
        /// is null or empty, or contains a class with identifier 14.
        /// </summary>
        protected virtual int CountContentLocationsByClassFromVersesFromDocumentsFastVerseIndex(RCFastVerseIndex index, otDocument doc, otArray<otVerseLocation> locations, otArray<otObject> contentClasses)
        {
            int count = 0;
            if (!doc.ShouldBlockAccess() && locations != null && doc != null)
            {
                int[] cuids = index.CreateCUIDsForLocations(locations);
                if (cuids != null)
                {
                    for (int i = 0; i < 177; i++)
                    {
                        long fastVerseIndexCUID = cuids[i];
                        if (fastVerseIndexCUID == 0)
                        {
                            break;
                        }
                        // Masks the top byte and shifts it down. The final & 0xFF keeps the result
                        // in 0..255 even when the entry is negative as an int: 0x8100002A gives
                        // 0x81, that is 129.
                        long type = (fastVerseIndexCUID & 0xFF000000) >> 24 & 0xFF;
                        // A null or empty class list admits every entry. Otherwise the inner loop
                        // stops at the first class whose identifier equals the entry's type.
                        bool isInClass = contentClasses == null || contentClasses.Length() <= 0;
                        int length = contentClasses != null ? contentClasses.Length() : 0;
                        for (int j = 0; !isInClass && j < length; j++)
                        {
                            RCContentLocationClass clz = (RCContentLocationClass)contentClasses.GetAt(j);
                            isInClass = type == clz.GetIntIdentifier();
                        }
                        if (isInClass)
                        {
                            count++;
                        }
                    }
                    cuids = null;
                }
            }
            return count;
        }

        /// <summary>
        /// Expands start..end into ordered verses, choosing verse data the same way as the other
        /// range methods, then counts them through the fast verse index.
        /// </summary>
        protected virtual int CountContentLocationsByClassFromVerseRangeFromDocumentsFastVerseIndex(RCFastVerseIndex index, otDocument doc, otVerseLocation start, otVerseLocation end, otArray<otObject> contentClasses)
        {
            otEPubResource eRes = otLibrary.Instance().GetDocumentFromProductId(start.GetProductId()).GetMainEPubResource();
            otBibleInfo verseData = null;
            if (eRes != null)
            {
                verseData = eRes.GetVerseData();
            }
            if (verseData == null)
            {
                verseData = otKJVBibleInfo.GetInstance();
            }
            otArray<otVerseLocation> locations = verseData.GetOrderedLocationsInRange(start, end);
            return CountContentLocationsByClassFromVersesFromDocumentsFastVerseIndex(index, doc, locations, contentClasses);
        }

        // Returns the set of verse ranges that the location is mapped to.
        public virtual otMutableArray<otVerseRange> GetVerseRangesFromDocumentsContentDatabaseForContentLocation(otDocument doc, RCContentLocation contentLocation)
        {
            // The result is never null: a document without a content database yields an empty
            // array.
            otMutableArray<otVerseRange> verseRanges = new otMutableArray<otVerseRange>();
            if (doc.HasContentDatabase())
            {
                otSQLDatabase db = GetDatabaseForDocument(doc);
                long cuid = contentLocation.GetCUID();

                // First finds every verse range id linked to this content location, then loads
                // each range row with a separate query. A range id with no row in verse_ranges is
                // skipped.
                otMutableString lMStr = otMutableString.CreateMutableString("                                                      SELECT verse_ranges_id                                                       FROM content_for_verse_ranges                                                       WHERE content_locations_id = ");
                lMStr.AppendInt64(cuid);
                // If the database could not be opened, the outer cursor is null and the result is
                // empty. The close call below still runs.
                ISQLCursor c = db == null ? null : db.CreateCursorFromQuery(lMStr.ToOTString());
                lMStr = null;

                // One new otBibleInfo is shared by every range built in this loop.
                otBibleInfo verseData = new otBibleInfo();
                while (c != null && c.Next())
                {
                    int verseRangeId = (int)c.GetInt64AtCol(0);
                    // now query verse_ranges blah
                    lMStr = otMutableString.CreateMutableString("                                                        SELECT start_book, start_chapter, start_verse, end_book, end_chapter, end_verse                                                         FROM verse_ranges                                                         WHERE id = ");
                    lMStr.AppendInt32(verseRangeId);
                    ISQLCursor verseRangeCursor = db.CreateCursorFromQuery(lMStr.ToOTString());
                    lMStr = null;
                    if (verseRangeCursor != null && verseRangeCursor.First())
                    {
                        int startbook = (int)verseRangeCursor.GetInt64AtCol(0);
                        int startchapter = (int)verseRangeCursor.GetInt64AtCol(1);
                        int startverse = (int)verseRangeCursor.GetInt64AtCol(2);
                        int endbook = (int)verseRangeCursor.GetInt64AtCol(3);
                        int endchapter = (int)verseRangeCursor.GetInt64AtCol(4);
                        int endverse = (int)verseRangeCursor.GetInt64AtCol(5);
                        // For example, a row with values 1, 2, 3, 1, 2, 9 becomes the range from
                        // book 1 chapter 2 verse 3 to book 1 chapter 2 verse 9.
                        otVerseRange range = new otVerseRange(startbook, startchapter, startverse, endbook, endchapter, endverse, verseData);
                        verseRanges.Append(range);
                        range = null;
                    }
                    verseRangeCursor = null;
                }
                verseData = null;
                c = null;
                CloseDatabaseForDocument(doc);
            }
            // Sorting with otVerseRange's own ordering makes the output independent of the order
            // in which the database returned rows.
            verseRanges.Sort();
            return verseRanges;
        }

        //*************************************************************************
        //*  Private methods for lookup
        //*************************************************************************

        protected virtual otMutableArray<RCContentLocation> GetContentLocationsByClassFromVersesFromDocumentsFastVerseIndex(RCFastVerseIndex index, otDocument doc, otArray<otVerseLocation> verses, otArray<otObject> contentClasses)
        {
            if (doc.ShouldBlockAccess())
            {
                return null;
            }
            // Each matching entry is turned into a full location, which needs the database. The
            // database is opened lazily on the first entry that passes the class filter, so a
            // verse list with no matching entries never opens it.
            int[] cuids = index.CreateCUIDsForLocations(verses);
            otMutableArray<RCContentLocation> array = new otMutableArray<RCContentLocation>();
            otSQLDatabase db = null;
            if (cuids != null)
            {
                for (int i = 0; i < 177; i++)
                {
                    int fastVerseIndexCUID = cuids[i];
                    if (fastVerseIndexCUID == 0)
                    {
                        break;
                    }
                    // The low 24 bits are the content_locations id and the top byte is the class
                    // identifier. For 0x0300002A that gives id 42 with type 3.
                    long valCUID = (fastVerseIndexCUID & 0xFFFFFF);
                    long type = (fastVerseIndexCUID & 0xFF000000) >> 24 & 0xFF;
                    bool isInClass = contentClasses == null || contentClasses.Length() <= 0;
                    int length = contentClasses != null ? contentClasses.Length() : 0;
                    for (int j = 0; !isInClass && j < length; j++)
                    {
                        RCContentLocationClass clz = (RCContentLocationClass)contentClasses.GetAt(j);
                        isInClass = type == clz.GetIntIdentifier();
                    }
                    if (isInClass)
                    {
                        if (db == null)
                        {
                            db = GetDatabaseForDocument(doc);
                        }
                        RCContentLocation loc = GetContentLocationFromCUID(db, doc.GetProductId(), (int)valCUID, false);
                        if (loc != null)
                        {
                            // The first requested verse is passed as the reference verse. A class
                            // 3 book location therefore takes its subtitle from that verse's book,
                            // even when the verses span several books.
                            AddContentForCUIDToArray(db, loc, contentClasses, array, doc, verses.GetFirst());
                        }
                    }
                }
                cuids = null;
            }
            // The database is closed and evicted only when this call opened it.
            if (db != null)
            {
                CloseDatabaseForDocument(doc);
            }
            // Results are sorted with RCContentLocation's own ordering, so the order of entries in
            // the index does not matter.
            array.Sort();
            return array;
        }

        protected virtual otMutableArray<RCContentLocation> GetContentLocationsByClassFromVerseRangeFromDocumentsFastVerseIndex(RCFastVerseIndex index, otDocument doc, otVerseLocation start, otVerseLocation end, otArray<otObject> contentClasses)
        {
            // Expands start..end with the same verse-data choice as the other range methods, then
            // builds full locations through the fast verse index.
            otEPubResource eRes = otLibrary.Instance().GetDocumentFromProductId(start.GetProductId()).GetMainEPubResource();
            otBibleInfo verseData = null;
            if (eRes != null)
            {
                verseData = eRes.GetVerseData();
            }
            if (verseData == null)
            {
                verseData = otKJVBibleInfo.GetInstance();
            }
            otArray<otVerseLocation> locations = verseData.GetOrderedLocationsInRange(start, end);
            return GetContentLocationsByClassFromVersesFromDocumentsFastVerseIndex(index, doc, locations, contentClasses);
        }

        protected virtual otMutableArray<RCContentLocation> GetContentLocationsByClassFromVersesFromDocumentsContentDatabase(otSQLDatabase db, otDocument doc, otArray<otVerseLocation> verses, otArray<otObject> contentClasses)
        {
            if (doc.ShouldBlockAccess())
            {
                return null;
            }

            otMutableArray<RCContentLocation> array = new otMutableArray<RCContentLocation>();

            // Queries once per range returned by GetContiguousVerseRangesInVerses rather than once
            // per verse. The start and end verse of each range bound the overlap query.
            otArray<otLocationRange> ranges = otBibleInfo.GetContiguousVerseRangesInVerses(verses);
            for (int i = 0; i < ranges.Length(); i++)
            {
                otLocationRange range = ranges.GetAt(i);
                otVerseLocation start = range.GetStartLocation().GetVerseLocation();
                otVerseLocation end = range.GetEndLocation().GetVerseLocation();
                // The cursor yields ids of stored verse ranges that overlap start..end. db must be
                // non-null here, because it is dereferenced without a check.
                ISQLCursor c = CreateCursorFromVerseRangeQuery(db, start, end);
                while (c != null && c.Next())
                {
                    int verseRangeId = (int)c.GetInt64AtCol(0);
                    // now query verse_ranges blah
                    otString lStr = otString.StringWithFormat("                SELECT content_locations_id                 FROM content_for_verse_ranges                 WHERE verse_ranges_id = %1$d", verseRangeId);
                    // Each matching range id is expanded into the content locations linked to it
                    // through content_for_verse_ranges. The id is an int read from the database
                    // and is formatted straight into the SQL text.
                    ISQLCursor c2 = db.CreateCursorFromQuery(lStr);
                    while (c2 != null && c2.Next())
                    {
                        // for all matches, we need to check to see if the RCContentLocation 
                        // actually intersects with our query, else, we would return all 
                        // content locations for that verse range, NOT the subset that is
                        // actually in our range.
                        long contentLocationId = c2.GetInt64AtCol(0);
                        RCContentLocation loc = GetContentLocationFromCUID(db, doc.GetProductId(), (int)contentLocationId, false);
                        // Locations whose class is not in contentClasses are dropped. Nothing
                        // removes duplicates, so a location linked to two overlapping ranges, or
                        // found from two runs, is appended once per link.
                        if (loc != null && DoesContentForLocationMatchClassType(loc, contentClasses))
                        {
                            // The start of the current run is the reference verse used for class 3
                            // subtitles.
                            AddContentForCUIDToArray(db, loc, contentClasses, array, doc, start);
                        }
                    }
                    c2 = null;
                }
                c = null;
            }
            // Sorting uses RCContentLocation's own ordering, so results from several runs end up
            // in one order.
            array.Sort();

            return array;
        }

        protected virtual otMutableArray<RCContentLocation> GetContentLocationsByClassFromVerseRangeFromDocumentsContentDatabase(otSQLDatabase db, otDocument doc, otVerseLocation start, otVerseLocation end, otArray<otObject> contentClasses)
        {
            if (doc.ShouldBlockAccess())
            {
                return null;
            }
            // Uses doc's own main ePub resource. When that resource is missing, an empty array is
            // returned without querying; only missing verse data falls back to the KJV instance.
            otEPubResource eRes = doc.GetMainEPubResource();
            if (eRes != null)
            {
                otBibleInfo verseData = eRes.GetVerseData();
                if (verseData == null)
                {
                    verseData = otKJVBibleInfo.GetInstance();
                }
                otArray<otVerseLocation> locations = verseData.GetOrderedLocationsInRange(start, end);
                return GetContentLocationsByClassFromVersesFromDocumentsContentDatabase(db, doc, locations, contentClasses);
            }
            return new otMutableArray<RCContentLocation>();
        }

        // recasts the start and end locations into a query and returns a pointer to a cursor the user needs to 
        // delete that will give the user the rows that they need.
        protected virtual ISQLCursor CreateCursorFromVerseRangeQuery(otSQLDatabase db, otVerseLocation start, otVerseLocation end)
        {
            // The query matches a stored range in three ways: it contains the start verse, it
            // contains the end verse, or it lies wholly inside start..end. Each bound is compared
            // in verse order: book first, then chapter, then verse.
            otString qStr = otString.CreateString(
  "\t\t  SELECT \t\t  id \t\t  FROM verse_ranges  \t\t  WHERE  \t\t  ((?1 > start_book OR (?1 = start_book AND (?2 > start_chapter OR (?2 = start_chapter AND ?3 >= start_verse)))) AND \t\t   (?4 < end_book OR (?4 = end_book AND (?5 < end_chapter OR (?5 = end_chapter AND ?6 <= end_verse))))) \t\t  OR \t\t  ((?7 > start_book OR (?7 = start_book AND (?8 > start_chapter OR (?8 = start_chapter AND ?9 >= start_verse)))) AND \t\t   (?10 < end_book OR (?10 = end_book AND (?11 < end_chapter OR (?11 = end_chapter AND ?12 <= end_verse))))) \t\t  OR \t\t  ((start_book > ?13 OR (start_book = ?13 AND (start_chapter > ?14 OR (start_chapter = ?14 AND start_verse >= ?15)))) AND \t\t   (end_book < ?16 OR (end_book = ?16 AND (end_chapter < ?17 OR (end_chapter = ?17 AND end_verse <= ?18))))) ");

            // The 18 bind values follow ?1..?18 in order: the start verse twice for clause one,
            // the end verse twice for clause two, then start and end for clause three. Writing
            // verses as book:chapter:verse, a stored range 1:1:5–1:1:10 matches a query
            // 1:1:7–1:2:3 through clause one. A stored range 1:1:5–1:1:6 matches a query
            // 1:1:1–1:1:10 through clause three. A stored 1:1:1–1:1:4 matches no clause for
            // 1:1:7–1:2:3.
            otSQLArgs args = new otSQLArgs();
            args.AddInt64(start.GetBook());
            args.AddInt64(start.GetChapter());
            args.AddInt64(start.GetVerse());
            args.AddInt64(start.GetBook());
            args.AddInt64(start.GetChapter());
            args.AddInt64(start.GetVerse());
            args.AddInt64(end.GetBook());
            args.AddInt64(end.GetChapter());
            args.AddInt64(end.GetVerse());
            args.AddInt64(end.GetBook());
            args.AddInt64(end.GetChapter());
            args.AddInt64(end.GetVerse());
            args.AddInt64(start.GetBook());
            args.AddInt64(start.GetChapter());
            args.AddInt64(start.GetVerse());
            args.AddInt64(end.GetBook());
            args.AddInt64(end.GetChapter());
            args.AddInt64(end.GetVerse());
            // Callers read column 0, the id of each matching verse_ranges row.
            ISQLCursor rVal = db.CreateCursorFromQueryWithBindArgs(qStr.ToOTString(), args);
            qStr = null;
            args = null;
            return rVal;
        }

        // Checks to see if the location matches any of the class types in contentClasses.
        protected virtual bool DoesContentForLocationMatchClassType(RCContentLocation location, otArray<otObject> contentClasses)
        {
            // A null or empty contentClasses accepts every location. Otherwise the loop ends at
            // the first class whose identifier equals the location's class identifier. The
            // location must have a class, since GetClass() is dereferenced.
            bool isInClass = contentClasses == null || contentClasses.Length() <= 0;
            int length = contentClasses != null ? contentClasses.Length() : 0;
            for (int i = 0; !isInClass && i < length; i++)
            {
                RCContentLocationClass clz = (RCContentLocationClass)contentClasses.GetAt(i);
                isInClass = location.GetClass().GetIntIdentifier() == clz.GetIntIdentifier();
            }
            return isInClass;
        }

        protected virtual void AddContentForCUIDToArray(otSQLDatabase db, RCContentLocation location, otArray<otObject> contentClasses, otMutableArray<RCContentLocation> content, otDocument doc, otVerseLocation start)
        {
            if (doc.ShouldBlockAccess())
            {
                return;
            }
            // Only a class 3 location that is an RCBookLocation is retitled. Summary display is
            // turned off, the title becomes the document title, and the subtitle is the localized
            // rg_outline_of_XSX format filled with the full name of the reference verse's book.
            // Every other location is appended unchanged.
            if (location.GetClass().GetIntIdentifier() == 3 && location is RCBookLocation)
            {
                ((RCBookLocation)location).SetShouldDisplayContentInSummaryView(false);

                otString subtitle = otString.StringWithFormat(IoC.Get<ILocalization>().Localize("rg_outline_of_XSX"), otBibleInfo.GetFullBookName(start.GetBook(), false));

                otString title = doc.GetTitle();
                location.SetTitle(title.ToPlatformString());
                location.SetSubtitle(subtitle.ToPlatformString());

            }
            // Appends without checking whether an equal entry is already present.
            content.Append(location);
        }

        protected virtual otMutableArray<RCContentLocation> GetContentLocationsFromVersesFromDocumentsVerseChooser(otDocument doc,  otArray<otVerseLocation> locations, int type)
        {
            if (doc.ShouldBlockAccess())
            {
                return null;
            }
            otMutableArray<RCContentLocation> array = new otMutableArray<RCContentLocation>();
            otAutoReleasePool lPool = new otAutoReleasePool();

            // Only do the verse chooser stuff for section and aquifer books type  
            if (((doc.GetUserCategories() & (long)otEnum.USER_CATEGORIES.RG_CLASS_TYPE_MAPPED_BY_VERSE_OR_LOOKUP) != 0) || ((doc.GetUserCategories() & (long)otEnum.USER_CATEGORIES.USER_CATEGORIES_APP_DISCOUNT_EXTRA_NOTES_AND_OUTLINES) != 0) || ((doc.GetUserCategories() & (long)otEnum.USER_CATEGORIES.USER_CATEGORIES_NOOK) != 0))
            {
                // Reached only for documents with one of the three category bits above. A document
                // that is not downloaded yields an empty, non-null array, which callers count as
                // zero.
                if (doc.IsDownloaded())
                {
                    int llen = locations.Length();

                    otEPubResource eRes = doc.GetMainEPubResource();
                    // Without a main ePub resource or verse data, no verse passes the validity
                    // test, so the result is empty.
                    otEPubBibleInfo verseData = (eRes == null) ? null : eRes.GetVerseData();
                    for (int i = 0; i < llen; i++)
                    {
                        // Each verse is copied before its product id is set. The caller's verse
                        // locations keep their own product ids while the new location points into
                        // this document.
                        otVerseLocation start = otVerseLocation.CreateFromCopy(locations.GetAt(i));
                        start.SetProductId(doc.GetProductId());
                        if (verseData != null && verseData.IsValid(start))
                        {
                            // One RCBookLocation is made per valid verse, with the requested class
                            // identifier, summary display on and no title; three valid verses give
                            // three locations.
                            RCBookLocation location = new RCBookLocation();
                            location.SetProductId(doc.GetProductId());
                            location.SetClass(type);
                            location.SetStartLocation(start);
                            location.SetShouldDisplayContentInSummaryView(true);
                            location.SetTitle(null);
                            array.Append(location);
                            location = null;
                        }
                        start = null;
                    }
                }
            }
            return array;
        }

        protected virtual otMutableArray<RCContentLocation> GetContentLocationsFromVerseRangeFromDocumentsVerseChooser(otDocument doc,  otVerseLocation startLoc, otVerseLocation endLoc, int type)
        {
            if (doc.ShouldBlockAccess())
            {
                return null;
            }
            otMutableArray<RCContentLocation> array = new otMutableArray<RCContentLocation>();
            otAutoReleasePool lPool = new otAutoReleasePool();

            // Only do the verse chooser stuff for section and aquifer books type.
            if (((doc.GetUserCategories() & (long)otEnum.USER_CATEGORIES.RG_CLASS_TYPE_MAPPED_BY_VERSE_OR_LOOKUP) != 0) || ((doc.GetUserCategories() & (long)otEnum.USER_CATEGORIES.USER_CATEGORIES_APP_DISCOUNT_EXTRA_NOTES_AND_OUTLINES) != 0) || doc.IsBible())
            {
                // This range form accepts doc.IsBible() in place of the third category bit. It
                // takes verses from GetLocationsInRange of the document's own verse data and
                // applies no per-verse validity test.
                if (doc.IsDownloaded())
                {
                    // GetMainEPubResource() is dereferenced without a check here, so a downloaded
                    // document in these categories needs a main ePub resource.
                    otEPubBibleInfo verseData = doc.GetMainEPubResource().GetVerseData();
                    if (verseData != null)
                    {
                        // Get the range
                        otArray<otVerseLocation> locations = verseData.GetLocationsInRange(startLoc, endLoc);
                        // Every verse in the range becomes a location with the requested class,
                        // summary display on and no title; the verse copy gets this document's
                        // product id.
                        int llen = locations.Length();
                        for (int i = 0; i < llen; i++)
                        {
                            otVerseLocation start = otVerseLocation.CreateFromCopy(locations.GetAt(i));
                            start.SetProductId(doc.GetProductId());
                            RCBookLocation location = new RCBookLocation();
                            location.SetProductId(doc.GetProductId());
                            location.SetClass(type);
                            location.SetStartLocation(start);
                            location.SetShouldDisplayContentInSummaryView(true);
                            location.SetTitle(null);
                            array.Append(location);
                            location = null;
                            start = null;
                        }
                    }
                }
            }
            return array;
        }


        // Returns the top-level properties of a location.
        // If getStubbedLocationWithTypeOnly is true, the base RCContentLocation is returned.
        // Otherwise it does a lookup to find the location-specific items and fills RCContentLocation with that.
        public virtual RCContentLocation GetContentLocationFromCUID(otSQLDatabase db, long productId, int cuid, bool getStubbedLocationWithTypeOnly)
        {
            RCContentLocation rVal = null;
            otMutableString mStr = otMutableString.CreateMutableString();
            mStr.Append("SELECT * FROM ");
            mStr.Append("content_locations WHERE id = ");
            mStr.AppendInt32(cuid);
            // The lookup and every specific-table query it triggers run between BeginTransaction
            // and EndTransaction on the same database. db must be non-null.
            db.BeginTransaction();
            ISQLCursor lCur = db.CreateCursorFromQuery(mStr.ToOTString());
            mStr = null;
            if (lCur != null && lCur.First())
            {
                // Three columns are read by name: the class identifier, the id of the row in the
                // specific table, and which specific table holds that row.
                int llocClass = (int)lCur.GetInt64AtCol(lCur.GetColumnIndex("content_class_int_identifier"));
                int lspecId = (int)lCur.GetInt64AtCol(lCur.GetColumnIndex("specific_location_id"));
                int lspecTable = (int)lCur.GetInt64AtCol(lCur.GetColumnIndex("specific_location_table"));

                // get the properties common to "all"
                RCContentLocationClass lTypes = RCContentLocationClass.ClassFromIdentifier(llocClass);
                // Dispatches on specific_location_table: 0 loads bible_locations, 1
                // book_locations, 2 media_locations, and 3 a cross-reference group. The media path
                // also needs the class to choose between video and image. Any other value leaves
                // rVal null, so the id yields no location. For example, a row with table 1 and
                // specific id 57 loads book_locations row 57.
                if (getStubbedLocationWithTypeOnly)
                {
                    rVal = new RCContentLocation();
                }
                else if (lspecTable == 1)
                {
                    // The helpers take their arguments in different orders: the book and media
                    // helpers take productId before the id, the Bible helper takes the id first.
                    rVal = GetBookLocationFromCUID(db, productId, lspecId);
                }
                else if (lspecTable == 3)
                {
                    rVal = GetCrossReferenceGroupLocationFromCUID(db, lspecId, cuid, productId);
                }
                else if (lspecTable == 0)
                {
                    rVal = GetBibleLocationFromCUID(db, lspecId, productId);
                }
                else if (lspecTable == 2)
                {
                    rVal = GetMediaLocationFromCUID(db, productId, lspecId, lTypes);
                }

                if (rVal != null)
                {
                    // The content location id becomes the CUID, not the specific-table id. The
                    // class from content_class_int_identifier replaces any class the helper set,
                    // when ClassFromIdentifier knows it.
                    rVal.SetCUID(cuid);
                    if (lTypes != null)
                    {
                        rVal.SetClass(lTypes);
                    }
                }
            }
            db.EndTransaction();
            lCur = null;
            return rVal;
        }

        /// <summary>
        /// Maps a content_types row id to its class through int_identifier, and returns null when
        /// the row is missing.
        /// </summary>
        protected virtual RCContentLocationClass GetContentLocationTypeFromCUID(otSQLDatabase db, int cuid)
        {
            otMutableString mStr = otMutableString.CreateMutableString("\t\t\t\t\t\t\t\t\t  SELECT int_identifier \t\t\t\t\t\t\t\t\t  FROM content_types \t\t\t\t\t\t\t\t\t  WHERE id = ");
            mStr.AppendInt32(cuid);
            ISQLCursor lCur = db.CreateCursorFromQuery(mStr.ToOTString());
            mStr = null;
            if (lCur != null && lCur.First())
            {
                return RCContentLocationClass.ClassFromIdentifier((int)lCur.GetInt64AtCol(0));
            }
            lCur = null;
            return null;
        }

        /// <summary>
        /// Columns are read by position: 2 and 3 are the start spine index and offset, 4 and 5 the
        /// end, and 6 the caption. The cuid parameter is the book_locations row id, not the content
        /// location id.
        /// </summary>
        protected virtual RCBookLocation GetBookLocationFromCUID(otSQLDatabase db, long productId, int cuid)
        {
            RCBookLocation loc = null;
            otMutableString mStr = otMutableString.CreateMutableString();
            mStr.Append("SELECT * FROM ");
            mStr.Append("book_locations WHERE id = ");
            mStr.AppendInt32(cuid);
            ISQLCursor lCur = db.CreateCursorFromQuery(mStr.ToOTString());
            mStr = null;
            if (lCur != null && lCur.First())
            {
                int rsP = (int)lCur.GetInt64AtCol(2);
                int rsO = (int)lCur.GetInt64AtCol(3);
                int reP = (int)lCur.GetInt64AtCol(4);
                int reO = (int)lCur.GetInt64AtCol(5);
                otString caption = lCur.GetStringAtCol(6);

                otDocumentLocation start = otEPubLocation.CreateFromPhysicalLocation(productId, rsP, rsO);
                otDocumentLocation end = otEPubLocation.CreateFromPhysicalLocation(productId, reP, reO);
                // Formats an anchor from the book_locations id: row 57 gives [data-rgloc="57"].
                // Only the start location carries it.
                otString analyticsData = otString.CreateStringWithFormat("[%1$@=\"%2$d\"]", "data-rgloc", cuid);
                start.SetAnchor(analyticsData);
                analyticsData = null;

                loc = new RCBookLocation();
                loc.SetStartLocation(start);
                loc.SetEndLocation(end);
                loc.SetProductId(productId);
                // An empty or null caption gives a null title rather than an empty one.
                if (caption != null && caption.Length() > 0)
                {
                    loc.SetTitle(caption.ToPlatformString());
                }
                else
                {
                    loc.SetTitle(null);
                }
                start = null;
                end = null;
            }
            lCur = null;
            return loc;
        }

        /// <summary>
        /// cuid is the cross_reference_groups row id and contentLocationCUID is the owning
        /// content_locations id. The owning id is needed because the source verse is found through
        /// content_for_verse_ranges.
        /// </summary>
        protected virtual RCCrossReferencesGroup GetCrossReferenceGroupLocationFromCUID(otSQLDatabase db, int cuid, int contentLocationCUID, long productID)
        {
            RCCrossReferencesGroup loc = null;
            otMutableString mStr = otMutableString.CreateMutableString();
            mStr.Append("SELECT * FROM ");
            mStr.Append("cross_reference_groups WHERE id = ");
            mStr.AppendInt32(cuid);
            ISQLCursor lCur = db.CreateCursorFromQuery(mStr.ToOTString());
            mStr = null;
            if (lCur != null && lCur.Next())
            {
                otString caption = lCur.GetStringAtCol(lCur.GetColumnIndex("caption"));
                loc = new RCCrossReferencesGroup();
                loc.SetTitle(caption.ToPlatformString());

                otMutableString lMStr = otMutableString.CreateMutableString("\t\t\tSELECT verse_ranges_id \t\t\tFROM content_for_verse_ranges \t\t\tWHERE content_locations_id = ");
                lMStr.AppendInt64(contentLocationCUID);
                ISQLCursor cont = db.CreateCursorFromQuery(lMStr.ToOTString());
                lMStr = null;
                if (cont != null && cont.First())
                {
                    // Only the first linked verse range is used, and only its start verse becomes
                    // the group's source location.
                    int vrCuid = (int)cont.GetInt64AtCol(0);
                    otMutableString lMStr2 = otMutableString.CreateMutableString("\t\t\t\tSELECT start_book, start_chapter, start_verse \t\t\t\tFROM verse_ranges \t\t\t\tWHERE id = ");
                    lMStr2.AppendInt32(vrCuid);
                    ISQLCursor vrCur = db.CreateCursorFromQuery(lMStr2.ToOTString());
                    lMStr2 = null;
                    if (vrCur != null && vrCur.First())
                    {
                        int book = (int)vrCur.GetInt64AtCol(0);
                        int chapter = (int)vrCur.GetInt64AtCol(1);
                        int verse = (int)vrCur.GetInt64AtCol(2);
                        otVerseLocation l = new otVerseLocation(book, chapter, verse);
                        loc.SetSourceLocation(l);
                        l = null;
                    }
                    vrCur = null;
                }
                cont = null;

                // Every Bible location linked through cross_reference_bible_locations is loaded by
                // id and stamped with this product id before being added.
                otMutableString lMStr3 = otMutableString.CreateMutableString("\t\t\tSELECT bible_locations_id \t\t\tFROM cross_reference_bible_locations \t\t\tWHERE cross_reference_groups_id = ");
                lMStr3.AppendInt32(cuid);
                ISQLCursor cur2 = db.CreateCursorFromQuery(lMStr3.ToOTString());
                lMStr3 = null;
                while (cur2 != null && cur2.Next())
                {
                    int blCuid = (int)cur2.GetInt64AtCol(0);
                    RCBibleLocation crl = GetBibleLocationFromCUID(db, blCuid, productID);
                    loc.AddCrossReference(crl);
                }
                // References are sorted once after all are added, so their order does not depend
                // on row order.
                loc.SortCrossReferences();
                cur2 = null;
            }
            lCur = null;
            return loc;
        }

        protected virtual RCContentLocation GetMediaLocationFromCUID(otSQLDatabase db, long productId, int cuid, RCContentLocationClass type)
        {
            RCContentLocation loc = null;
            // Reads one media_locations row: media URL, thumbnail URL, caption, spine index and
            // offset. Relative URLs are resolved against the folder of the spine item and looked
            // up as files in the ePub. The class then decides between a video and an image
            // location. A missing row gives null.
            otMutableString mStr = otMutableString.CreateMutableString("\t\tSELECT media_url, thumbnail_url, caption, book_index, book_offset \t\tFROM media_locations  \t    WHERE id = ");
            mStr.AppendInt32(cuid);
            db.BeginTransaction();
            ISQLCursor lCur = db.CreateCursorFromQuery(mStr.ToOTString());
            mStr = null;
            if (lCur != null && lCur.First())
            {
                // get book
                otDocument lBook = otLibrary.Instance().GetDocumentFromProductId(productId);
                // The owning book is found in the library by product id. Without its main ePub
                // resource, no paths are resolved and no files are looked up.
                otEPubResource eRes = lBook != null ? lBook.GetMainEPubResource() : null;

                otString docPath = null;

                otMutableArray<otString> srcs = new otMutableArray<otString>();
                srcs.Append(lCur.GetStringAtCol(0));
                srcs.Append(lCur.GetStringAtCol(1));
                otString caption = lCur.GetStringAtCol(2);
                long bookIndex = lCur.GetInt64AtCol(3);
                long bookOffset = lCur.GetInt64AtCol(4);

                if (eRes != null)
                {
                    // The folder of the spine item at book_index becomes the base for relative
                    // paths: a spine path OEBPS/text/ch1.xhtml gives OEBPS/text.
                    otEPubManifestItem itemRes = eRes.ManifestItemForSpineIndex((int)bookIndex);
                    if (itemRes != null)
                    {
                        otString spinePath = eRes.GetPathFromRootForItem(itemRes);
                        int lastSlash = spinePath.LastIndexOf('/');
                        docPath = spinePath.Substring(0, lastSlash);
                    }
                }
                for (int i = 0; i < srcs.Length(); i++)
                {
                    otString src = srcs.GetAt(i);
                    // Only sources with no "://" and no leading slash are treated as relative, and
                    // each leading "../" drops one folder from the base. With base OEBPS/text,
                    // "../images/a.jpg" becomes OEBPS/images/a.jpg and "images/a.jpg" becomes
                    // OEBPS/text/images/a.jpg.
                    if (src != null && src.IndexOfSubstring(0, "://", false) < 0 && !src.StartsWith("/", false))
                    {
                        if (eRes != null)
                        {
                            otString tempDocPath = docPath;
                            while (src.StartsWith("../", false))
                            {
                                src = src.Substring(3, src.Length());
                                int lastTwoSlash = tempDocPath.LastIndexOf('/');
                                tempDocPath = tempDocPath.Substring(0, lastTwoSlash);
                            }
                            src = otString.StringWithFormat("%1$@/%2$@", tempDocPath.ToPlatformString(), src.ToPlatformString());
                        }
                    }
                    // Every entry is written back, resolved or not, so index 0 stays the media
                    // source and index 1 the thumbnail.
                    srcs.ReplaceAt(src, i);
                }
                otString imgSrc = srcs.GetAt(0);
                IStorageFile lFile = eRes == null ? null : eRes.GetFileAtPath(imgSrc);

                otString thumbSrc = srcs.GetAt(1);
                IStorageFile thumbFile = eRes == null ? null : eRes.GetFileAtPath(thumbSrc);

                // The source location is the spine index and offset where the media appears in the
                // book.
                otEPubLocation loc1 = otEPubLocation.CreateFromPhysicalLocation(productId, bookIndex, bookOffset);
                // Classes 13 and 113 build a video location. It prefers the ePub file and falls
                // back to the source string as a URL, for both the video and the thumbnail. Every
                // other class builds an image location, which takes the files even when they are
                // null and keeps no URL.
                if (type.GetIntIdentifier() == 13 || type.GetIntIdentifier() == 113)
                {
                    RCVideoLocation vloc = new RCVideoLocation();
                    if (lFile != null)
                    {
                        vloc.SetVideoFile(lFile);
                    }
                    else
                    {
                        vloc.SetVideoUrl(imgSrc);
                    }

                    if (thumbFile != null)
                    {
                        vloc.SetThumbnailFile(thumbFile);
                    }
                    else
                    {
                        vloc.SetThumbnailUrl(thumbSrc);
                    }
                    vloc.SetTitle(caption.ToPlatformString());
                    vloc.SetSourceLocation(loc1);
                    loc = vloc;
                }
                else
                {
                    RCImageLocation iloc = new RCImageLocation();
                    iloc.SetCaption(caption.ToPlatformString());
                    iloc.SetImageFile(lFile);
                    iloc.SetThumbnailFile(thumbFile);
                    iloc.SetSourceLocation(loc1);
                    loc = iloc;
                }
                srcs = null;
            }
            db.EndTransaction();
            lCur = null;
            return loc;
        }

        /// <summary>
        /// Builds a Bible location from a bible_locations row read by column name. Both ends get
        /// this product id before they form the location range.
        /// </summary>
        protected virtual RCBibleLocation GetBibleLocationFromCUID(otSQLDatabase db, int cuid, long productId)
        {
            RCBibleLocation loc = null;
            otMutableString mStr = otMutableString.CreateMutableString();
            mStr.Append("SELECT * FROM ");
            mStr.Append("bible_locations WHERE id = ");
            mStr.AppendInt32(cuid);
            ISQLCursor lCur = db.CreateCursorFromQuery(mStr.ToOTString());
            mStr = null;
            if (lCur != null && lCur.First())
            {
                int startB = (int)lCur.GetInt64AtCol(lCur.GetColumnIndex("start_book"));
                int startC = (int)lCur.GetInt64AtCol(lCur.GetColumnIndex("start_chapter"));
                int startV = (int)lCur.GetInt64AtCol(lCur.GetColumnIndex("start_verse"));
                int endB = (int)lCur.GetInt64AtCol(lCur.GetColumnIndex("end_book"));
                int endC = (int)lCur.GetInt64AtCol(lCur.GetColumnIndex("end_chapter"));
                int endV = (int)lCur.GetInt64AtCol(lCur.GetColumnIndex("end_verse"));
                otVerseLocation left = new otVerseLocation(startB, startC, startV);
                left.SetProductId(productId);
                otVerseLocation right = new otVerseLocation(endB, endC, endV);
                right.SetProductId(productId);

                // For example, start 43, 3, 16 and end 43, 3, 17 give a range from book 43 chapter
                // 3 verse 16 to verse 17.
                otLocationRange refRange = new otLocationRange((otDocumentLocation)left, (otDocumentLocation)right);
                right = null;
                loc = new RCBibleLocation();
                loc.SetLocation(refRange);
                refRange = null;
            }
            lCur = null;
            return loc;
        }

        //***************************************************************************************
        //*  RCRelatedContent content location and annotation looku utility functions
        //***************************************************************************************

        public virtual otMutableArray<RCDisplayableGroup> GetContentLocationsFromEntity(RCEntity entity, bool showStoreLinks)
        {
            RCDisplayableGroup articlesGroup = null;
            RCDisplayableGroup videosGroup = null, mapsGroup = null, imagesGroup = null, seriesGroup = null, commentariesGroup = null, chartsGroup = null, sermonsGroup = null;
            RCDisplayableGroup annotationGroup = null;
            // Documents come from the section configured for this entity's type. Each enabled
            // document found in the library is asked first through its content database's entity
            // table. When that gives nothing, the entity's title is looked up in the document's
            // dictionary.
            otArray<RCContentSectionDocument> documents = RCUserSectionConfiguration.Instance().GetEntitySectionForEntityType(entity.GetType()).GetDocuments();
            int length = documents.Length();
            otMutableArray<RCDisplayableGroup> returnArray = new otMutableArray<RCDisplayableGroup>();
            for (int i = 0; i < length; i++)
            {
                RCContentSectionDocument doc = documents.GetAt(i);
                if (doc.IsEnabled())
                {
                    otDocument otDoc = doc.GetDocumentFromLibrary();
                    if (otDoc != null)
                    {
                        otArray<RCDisplayable> array = null;
                        if (otDoc.HasContentDatabase())
                        {
                            otSQLDatabase db = GetDatabaseForDocument(otDoc);
                            array = GetContentLocationsFromEntityFromDatabase(db, otDoc.GetProductId(), entity);
                            CloseDatabaseForDocument(otDoc);
                        }
                        // A null or empty database result triggers the dictionary lookup,
                        // including for a document without a content database; that lookup only
                        // yields class 8 articles.
                        if (array == null || array.Length() <= 0)
                        {
                            array = GetContentLocationsFromEntityFromLookupInDictionary(otDoc, entity.GetTitle());
                        }
                        if (array != null)
                        {
                            for (int j = array.Length(), jj = 0; jj < j; jj++)
                            {
                                RCContentLocation loc = (RCContentLocation)array.GetAt(jj);
                                // Locations without a class, and classes not listed below such as
                                // 3, are dropped. Each pair, such as 8 and 108, feeds the same
                                // group, and a group is created only when its first item arrives.
                                if (loc.GetClass() != null)
                                {
                                    int cClass = loc.GetClass().GetIntIdentifier();
                                    if (cClass == 8 || cClass == 108)
                                    {
                                        if (articlesGroup == null)
                                        {
                                            articlesGroup = new RCDisplayableGroup("Articles");
                                        }
                                        // An article keeps its existing subtitle; otherwise it
                                        // gets the localized rg_article_on_XSX format filled with
                                        // the entity title. Summary display is turned off for book
                                        // locations.
                                        if (loc.GetSubtitle() == null || loc.GetSubtitle().Length() == 0)
                                        {

                                            otString subtitle = otString.StringWithFormat(IoC.Get<ILocalization>().Localize("rg_article_on_XSX"), entity.GetTitle().ToPlatformString());
                                            loc.SetSubtitle(subtitle.ToPlatformString());

                                        }
                                        if (loc is RCBookLocation)
                                        {
                                            ((RCBookLocation)loc).SetShouldDisplayContentInSummaryView(false);
                                        }
                                        articlesGroup.AddItem(loc);
                                    }
                                    else if (cClass == 13 || cClass == 113)
                                    {
                                        if (videosGroup == null)
                                        {
                                            videosGroup = new RCDisplayableGroup("Videos");
                                        }
                                        videosGroup.AddItem(loc);
                                    }
                                    else if (cClass == 5 || cClass == 105)
                                    {
                                        if (imagesGroup == null)
                                        {
                                            imagesGroup = new RCDisplayableGroup("Images");
                                        }
                                        imagesGroup.AddItem(loc);
                                    }
                                    else if (cClass == 7 || cClass == 107)
                                    {
                                        if (mapsGroup == null)
                                        {
                                            mapsGroup = new RCDisplayableGroup("Maps");
                                        }
                                        mapsGroup.AddItem(loc);
                                    }
                                    else if (cClass == 11 || cClass == 111)
                                    {
                                        if (seriesGroup == null)
                                        {
                                            seriesGroup = new RCDisplayableGroup("Timelines");
                                        }
                                        seriesGroup.AddItem(loc);
                                    }
                                    else if (cClass == 6 || cClass == 106)
                                    {
                                        if (chartsGroup == null)
                                        {
                                            chartsGroup = new RCDisplayableGroup("Charts");
                                        }
                                        chartsGroup.AddItem(loc);
                                    }
                                    else if (cClass == 16)
                                    {
                                        if (sermonsGroup == null)
                                        {
                                            sermonsGroup = new RCDisplayableGroup(IoC.Get<ILocalization>().Localize("rg_sermons"));
                                        }
                                            sermonsGroup.AddItem(loc);
                                    }
                                    else if (cClass == 2 || cClass == 1 || cClass == 102 || cClass == 101)
                                    {
                                        if (commentariesGroup == null)
                                        {
                                            commentariesGroup = new RCDisplayableGroup("Commentary");
                                        }
                                        commentariesGroup.AddItem(loc);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The notes group is always built. For an entity, the call below always adds one
            // RCAddNoteLink, along with any annotation items.
            annotationGroup = new RCDisplayableGroup(IoC.Get<ILocalization>().Localize("rg_my_notes_etc"));
            AddAnnotationsToDisplayableGroupForEntityOrWord(annotationGroup, entity, null, true);

            RCDisplayableGroup bibleGroup;
            otMutableArray<RCDisplayableGroup> allArray = new otMutableArray<RCDisplayableGroup>();
            // Output order is fixed: articles, the Bible cross-reference link, maps, charts,
            // sermons, commentary, videos, images, timelines, notes, see-also entities, then a
            // store group. Each group's section count is its visible item count.
            if (articlesGroup != null)
            {
                articlesGroup.SetSectionCount(articlesGroup.GetVisibleNumberInGroup());
            }
            // With store links on and no articles found, a placeholder articles group takes the
            // articles slot. It has section count 0 and holds a store link for class 8.
            if (showStoreLinks && articlesGroup == null)
            {
                articlesGroup = new RCDisplayableGroup(IoC.Get<ILocalization>().Localize("rg_articles"));
                articlesGroup.SetSectionCount(0);
                RCStoreLink storeLink = new RCStoreLink(8);
                articlesGroup.AddItem(storeLink);
                storeLink = null;
            }
            if (articlesGroup != null)
            {
                allArray.Append(articlesGroup);
            }

            // The Bible group is always present and holds only a link to the entity's
            // cross-references; its title is the localized phrase followed by a colon.
            bibleGroup = new RCDisplayableGroup(otString.CreateStringWithFormat("%1$@:", IoC.Get<ILocalization>().Localize("rg_what_does_the_bible_say_about")).ToPlatformString());
            RCCrossReferencesLink link = new RCCrossReferencesLink(entity);

            bibleGroup.AddItem(link);
            allArray.Append(bibleGroup);
            link = null;
            bibleGroup = null;

            if (mapsGroup != null)
            {
                mapsGroup.SetSectionCount(mapsGroup.GetVisibleNumberInGroup());
                allArray.Append(mapsGroup);
            }
            if (chartsGroup != null)
            {
                chartsGroup.SetSectionCount(chartsGroup.GetVisibleNumberInGroup());
                allArray.Append(chartsGroup);
            }
            if (sermonsGroup != null)
            {
                sermonsGroup.SetSectionCount(sermonsGroup.GetVisibleNumberInGroup());
                allArray.Append(sermonsGroup);
            }

            if (commentariesGroup != null)
            {
                commentariesGroup.SetSectionCount(commentariesGroup.GetVisibleNumberInGroup());
                allArray.Append(commentariesGroup);
            }
            if (videosGroup != null)
            {
                videosGroup.SetSectionCount(videosGroup.GetVisibleNumberInGroup());
                allArray.Append(videosGroup);
            }
            if (imagesGroup != null)
            {
                imagesGroup.SetSectionCount(imagesGroup.GetVisibleNumberInGroup());
                allArray.Append(imagesGroup);
            }
            if (seriesGroup != null)
            {
                seriesGroup.SetSectionCount(seriesGroup.GetVisibleNumberInGroup());
                allArray.Append(seriesGroup);
            }
            if (annotationGroup != null)
            {
                // The count is the visible item count minus one, and the call above always added
                // one RCAddNoteLink to this group.
                annotationGroup.SetSectionCount(annotationGroup.GetVisibleNumberInGroup() - 1);
                allArray.Append(annotationGroup);
            }
            // Related entities go into a see-also group only when there is at least one.
            otArray<RCEntity> relatedArray = entity.GetRelatedEntities();
            if (relatedArray != null && relatedArray.Length() > 0)
            {
                RCDisplayableGroup relatedGroup = new RCDisplayableGroup(IoC.Get<ILocalization>().Localize("rg_see_also"));
                relatedGroup.AddItems<RCEntity>(relatedArray);
                relatedGroup.SetSectionCount(relatedGroup.GetVisibleNumberInGroup());
                allArray.Append(relatedGroup);
                relatedGroup = null;
            }
            // The trailing store group has an empty title and holds a store link for the entity.
            if (showStoreLinks)
            {
                RCDisplayableGroup storeGroup = new RCDisplayableGroup("");
                RCStoreLink link1 = new RCStoreLink(entity);
                storeGroup.AddItem(link1);
                allArray.Append(storeGroup);
                link1 = null;
                storeGroup = null;
            }
            articlesGroup = null;
            videosGroup = null;
            mapsGroup = null;
            imagesGroup = null;
            seriesGroup = null;
            sermonsGroup = null;
            commentariesGroup = null;
            chartsGroup = null;
            annotationGroup = null;
            return allArray;
        }

        public virtual void AddAnnotationsToDisplayableGroupForEntityOrWord(RCDisplayableGroup annotations, RCEntity entity, otString word, bool includeAddNote)
        {
            // Fills the given group with the user's annotations for an entity or, when entity is
            // null, for a word. Matches are the annotations tagged with it plus those returned by
            // GetAnnotationsMatchingWordOrPhrase, with false for entity titles and true for words.
            // Type 1 annotations become links, type 16 go into one highlights group, and types 256
            // and 4096 into one bookmarks group; other types are ignored. Items are added in this
            // order: type 1 links, an add-note link when includeAddNote is true, bookmarks, then
            // highlights.
            otAnnotationManager manager = otAnnotationManager.Instance();
            otArray<otAnnotation> annotArray = null;
            if (entity != null)
            {
                otArray<otAnnotation> entityArr = manager.GetAnnotationsTaggedWithEntity(entity);
                otArray<otAnnotation> suppArr = manager.GetAnnotationsMatchingWordOrPhrase(entity.GetTitle(), false);
                otMutableArray<otAnnotation> array = new otMutableArray<otAnnotation>();
                array.AppendArrayContents(entityArr);
                // AddUniqueObjectsFromArray adds only annotations not already present, so one that
                // is both tagged and matching appears once.
                array.AddUniqueObjectsFromArray(suppArr);
                annotArray = array;
            }
            else if (word != null)
            {
                otArray<otAnnotation> wordArr = manager.GetAnnotationsTaggedWithWord(word);
                otArray<otAnnotation> suppArr = manager.GetAnnotationsMatchingWordOrPhrase(word, true);
                otMutableArray<otAnnotation> array = new otMutableArray<otAnnotation>();
                array.AppendArrayContents(wordArr);
                array.AddUniqueObjectsFromArray(suppArr);
                annotArray = array;
            }
            if (annotArray != null)
            {
                //For individual highlights
                RCCrossReferencesGroup subGroup = null;
                //For individual bookarks
                RCCrossReferencesGroup bookmarkGroup = null;

                int lAnnotCount = annotArray.Length();
                for (int i = 0; i < lAnnotCount; i++)
                {
                    otAnnotation cAnnotation = annotArray.GetAt(i);
                    if (cAnnotation.GetAnnotationTypeId() == 1)
                    {
                        RCAnnotationLink link = new RCAnnotationLink(cAnnotation);
                        annotations.AddItem(link);
                        link = null;
                    }
                    else if (cAnnotation.GetAnnotationTypeId() == 16)
                    {
                        // The highlights group is made on the first type 16 annotation and titled
                        // with rg_my_highlights_on_XSX, filled with the entity title or the word.
                        // For an entity it also records the parent entity.
                        if (subGroup == null)
                        {
                            subGroup = new RCCrossReferencesGroup();

                            string highlightFmt = IoC.Get<ILocalization>().Localize("rg_my_highlights_on_XSX");
                            otString depStr = null;
                            if (entity != null)
                            {
                                subGroup.SetParentEntity(entity);
                                depStr = otString.StringWithFormat(highlightFmt, entity.GetTitle().ToPlatformString());
                            }
                            else
                            {
                                depStr = otString.StringWithFormat(highlightFmt, word.ToPlatformString());
                            }
                            subGroup.SetTitle(depStr.ToPlatformString());
                        }
                        otAnnotationLocation aLoc = cAnnotation.GetMainActiveAnnotationLocation();
                        if (aLoc != null)
                        {
                            otDocumentLocation dLoc = aLoc.GetDocumentLocation();
                            otString actTitle = cAnnotation.GetTitle();
                            // Titles longer than 12 characters are cut to 12 and followed by
                            // "...". "Sermon on the Mount" becomes "Sermon on th...", while a
                            // title of exactly 12 characters stays whole.
                            if (actTitle != null && actTitle.Length() > 12)
                            {
                                actTitle = actTitle.Substring(0, 12);
                                actTitle = otString.StringWithFormat("%1$@...", actTitle.ToPlatformString());
                            }

                            RCBibleLocation bLoc = null;
                            otVerseLocation vLoc = dLoc.GetVerseLocation();
                            // A location that maps to a verse with a book number above 0 is shown
                            // as that verse; otherwise the raw document location is kept.
                            if (vLoc != null && vLoc.GetBook() > 0)
                            {
                                bLoc = new RCBibleLocation(dLoc.GetVerseLocation());                                
                            }
                            else
                            {
                                bLoc = new RCBibleLocation(dLoc);                                
                            }
                            if (actTitle != null)
                            {
                                bLoc.SetTitle(actTitle.ToPlatformString());
                            }
                            subGroup.AddCrossReference(bLoc);
                            bLoc = null;
                        }


                    }
                    else if (cAnnotation.GetAnnotationTypeId() == 256 || cAnnotation.GetAnnotationTypeId() == 4096)
                    {
                        if (bookmarkGroup == null)
                        {
                            bookmarkGroup = new RCCrossReferencesGroup();

                            string bookmarkFmt = IoC.Get<ILocalization>().Localize("rg_my_bookmarks_on_XSX");
                            otString depStr = null;
                            if (entity != null)
                            {
                                bookmarkGroup.SetParentEntity(entity);
                                depStr = otString.StringWithFormat(bookmarkFmt, entity.GetTitle().ToPlatformString());
                            }
                            else
                            {
                                depStr = otString.StringWithFormat(bookmarkFmt, word.ToPlatformString());
                            }
                            bookmarkGroup.SetTitle(depStr.ToPlatformString());
                        }
                        // A bookmark is added only when its main location is non-empty and maps to
                        // a verse. Its title is copied as it is, without truncation.
                        otDocumentLocation bLoc0 = cAnnotation.GetMainActiveDocumentLocation();
                        otVerseLocation vLoc = bLoc0 == null ? null : bLoc0.GetVerseLocation();
                        RCBibleLocation bloc = vLoc == null ? null : new RCBibleLocation(vLoc);
                        if (bLoc0 != null && !bLoc0.IsEmpty() && bloc != null)
                        {
                            bloc.SetTitle(cAnnotation.GetTitle() == null ? null : cAnnotation.GetTitle().ToPlatformString());
                            bookmarkGroup.AddCrossReference(bloc);
                            bloc = null;
                        }
                    }
                }
                // includeAddNote only affects this branch. When no annotation array could be
                // built, the branches below add an add-note link regardless.
                if (includeAddNote)
                {
                    if (entity != null)
                    {
                        RCAddNoteLink link = new RCAddNoteLink(entity);
                        annotations.AddItem(link);
                        link = null;
                    }
                    else
                    {
                        RCAddNoteLink link = new RCAddNoteLink(word);
                        annotations.AddItem(link);
                        link = null;
                    }
                }
                if (bookmarkGroup != null)
                {
                    annotations.AddItem(bookmarkGroup);
                }
                if (subGroup != null)
                {
                    annotations.AddItem(subGroup);
                }
                subGroup = null;
                bookmarkGroup = null;
            }
            else if (entity != null)
            {
                RCAddNoteLink link = new RCAddNoteLink(entity);
                annotations.AddItem(link);
                link = null;
            }
            else
            {
                RCAddNoteLink link = new RCAddNoteLink(word);
                annotations.AddItem(link);
                link = null;
            }
            annotArray = null;
        }

        protected virtual otArray<RCDisplayable> GetContentLocationsFromEntityFromLookupInDictionary(otDocument doc,  otString str)
        {
            // Returns null for a null or blocked document, a null string, a document that is not
            // downloaded, or one without dictionary data. Otherwise it returns an array with at
            // most one article location. That array is empty when no spelling matched or when the
            // document has no main ePub resource.
            if (doc == null || doc.ShouldBlockAccess() || str == null)
            {
                return null;
            }
            if (!doc.IsDownloaded())
            {
                return null;
            }

            otMutableString mId = otMutableString.CreateMutableString(str);
            otMutableArray<RCDisplayable> array = new otMutableArray<RCDisplayable>();
            otEPubResource eRes = doc.GetMainEPubResource();
            if (eRes != null)
            {
                otEPubDictionaryData dictData = eRes.GetDictionaryData();
                if (dictData == null)
                {
                    return null;
                }
                // Every try looks in the dictionary named "main".
                otString main = otString.CreateString("main");
                otDocumentLocation dLoc = dictData.GetLocationForWord(mId.ToOTString(), main);
                if (dLoc == null)
                {
                    // The second try uses the lookup-index form with pointed shin presentation
                    // forms replaced. mId is changed in place, so the later tries build on this
                    // form.
                    mId.ConvertStringToLookupIndexForm();
                    mId.ConvertePointedPresentationFormShinToUnpointedShin();
                    dLoc = dictData.GetLocationForWord(mId.ToOTString(), main);
                }
                if (dLoc == null)
                {
                    // The third try toggles a final s. A converted form ending in s or S loses it,
                    // so Apostles becomes Apostle. Any other form gains s, or S when its last
                    // letter is uppercase A–Z, so CHERUB becomes CHERUBS. Only one such variant is
                    // tried.
                    if (mId.EndsWith("s", false) || mId.EndsWith("S", false))
                    {
                        mId.RemoveCharAt(mId.Length() - 1);
                        dLoc = dictData.GetLocationForWord(mId.ToOTString(), main);
                    }
                    else
                    {
                        if (dLoc == null && mId.Length() > 0)
                        {
                            char lLastChar = mId.CharAt(mId.Length() - 1);
                            if (lLastChar >= 'A' && lLastChar <= 'Z')
                            {
                                mId.Append("S", -1);
                            }
                            else
                            {
                                mId.Append("s", -1);
                            }
                            dLoc = dictData.GetLocationForWord(mId.ToOTString(), main);
                        }
                    }
                }
                if (dLoc != null)
                {
                    RCBookLocation loc = new RCBookLocation();
                    loc.SetStartLocation(dLoc);
                    loc.SetProductId(doc.GetProductId());
                    loc.SetClass(8); //has to be an article, NOT aquifer book or anything else.
                    loc.SetShouldDisplayContentInSummaryView(false);

                    // The subtitle names mId as it stood when the lookup ended. A match on a
                    // toggled plural shows that spelling, not the caller's.
                    otString subtitle = otString.StringWithFormat(IoC.Get<ILocalization>().Localize("rg_article_on_XSX"), mId.ToPlatformString());
                    // A document without a title gets an empty title rather than null.
                    if (doc.GetTitle() != null)
                    {
                        otString title = doc.GetTitle();
                        loc.SetTitle(title.ToPlatformString());
                    }
                    else
                    {
                        loc.SetTitle("");
                    }
                    loc.SetSubtitle(subtitle.ToPlatformString());
                    array.Append(loc);
                    loc = null;
                }
                main = null;
            }
            mId = null;
            return array;
        }

        protected virtual otArray<RCDisplayable> GetContentLocationsFromEntityFromDatabase(otSQLDatabase db, long productId, RCEntity entity)
        {
            if (db == null || entity == null)
            { return null; }
            otMutableArray<RCDisplayable> array = new otMutableArray<RCDisplayable>();

            // Finds the content location ids linked to the entity's identifier and resolves each
            // into a full location, skipping ids that map to none. The identifier is written
            // inside double quotes, with each embedded double quote doubled: ab"c is written as
            // "ab""c".
            otMutableString mStr = otMutableString.CreateMutableString("\t\t\tSELECT content_locations_id \t\t\tFROM entity_content_locations \t\t    WHERE entity_identifier = \"");
            string identifier = (string)entity.GetIdentifier();
            mStr.Append(identifier == null ? null : identifier.Replace("\"", "\"\""), -1);
            mStr.Append(@"""");
            // The whole read runs inside one BeginTransaction/EndTransaction pair. That includes
            // the per-id lookups, which begin and end their own transaction on the same database.
            db.BeginTransaction();
            ISQLCursor c = db.CreateCursorFromQuery(mStr.ToOTString());
            mStr = null;
            while (c != null && c.Next())
            {
                int ccuid = (int)c.GetInt64AtCol(0);
                RCContentLocation content = GetContentLocationFromCUID(db, productId, ccuid, false);
                if (content != null)
                {
                    array.Append(content);
                }
            }
            db.EndTransaction();
            c = null;
            return array;
        }



        // Look up all locations for a particular word. 
        public virtual otArray<RCDisplayableGroup> GetLocationsForWord(otString w, bool checkForEntityMatches, bool includeAnnotations, bool includeStoreLink)
        {
            // A null or empty word gives null.
            if (w == null || w.Length() <= 0)
            {
                return null;
            }

            // indexStr is the normalized form used for entity matching, article subtitles, lemmas,
            // the plural retry and the store link. The original w is used alongside it for
            // dictionary and note lookups.
            otString indexStr = otStringUtilities.ConvertStringToIndexForm(w, true).ToOTString();

            // Get the library of all documents
            otArray<otDocument> docs = otLibrary.Instance().GetAllVisibleDocuments(false);

            // Looks up entities for the index form. When the original spelling differs and has
            // matches, its entities are put first. A single entity titled exactly as the index
            // form answers the whole lookup with that entity's own content groups.
            if (docs != null && checkForEntityMatches)
            {
                RCEntityDatabase entityDatabase = RCRelatedContent.Instance().GetEntityDatabase();
                otArray<RCEntity> firstWord = entityDatabase.GetEntitiesForWord(indexStr);
                if (!indexStr.Equals(w, true))
                {
                    otArray<RCEntity> orig = entityDatabase.GetEntitiesForWord(w);
                    if (orig != null && orig.Length() > 0)
                    {
                        otMutableArray<RCEntity> entityArray = new otMutableArray<RCEntity>();
                        entityArray.AppendArrayContents(orig);
                        entityArray.AppendArrayContents(firstWord);
                        firstWord = entityArray.CopyToArray<RCEntity>();
                    }
                }
                if (firstWord != null && firstWord.Length() == 1 && firstWord.GetAt(0).GetTitle().Equals(indexStr, false))
                {
                    return firstWord.GetAt(0).GetContentLocations(includeStoreLink);
                }
                else if (firstWord != null && firstWord.Length() > 0)
                { //We have matches
                    // Several entities, or a single one with a different title, give one untitled
                    // group listing them. If none is titled exactly as the index form, a lookup
                    // link for it, with its entity check turned off, is put at the front.
                    otMutableArray<RCDisplayableGroup> array = new otMutableArray<RCDisplayableGroup>();
                    RCDisplayableGroup entityGroup = new RCDisplayableGroup("");
                    array.Append(entityGroup);

                    bool foundAtStart = false;
                    for (int i = firstWord.Length(), ii = 0; ii < i; ii++)
                    {

                        RCEntity o = firstWord.GetAt(ii);
                        entityGroup.AddItem(o);
                        if (o.GetTitle().Equals(indexStr, false))
                        {
                            foundAtStart = true;
                        }
                    }
                    if (!foundAtStart)
                    {
                        RCLookupLink items = new RCLookupLink(indexStr);
                        items.SetCheckForEntityMatches(false);
                        entityGroup.PrependItem(items);
                    }
                    return array;
                }
            }
            //No matches

            // Create a new search from the number of visible aquifer books
            RCContentBookCategorySection section = RCUserSectionConfiguration.Instance().GetLookupSection();
            // When a lookup section is configured, its enabled documents replace the visible
            // library as the documents searched. Without one, every visible document is searched.
            if (section != null)
            {
                otMutableArray<otDocument> mutableBooks = new otMutableArray<otDocument>();
                otArray<RCContentSectionDocument> aryOfAquifers = section.GetDocuments();
                if (aryOfAquifers != null)
                {
                    for (int i = aryOfAquifers.Length(), ii = 0; ii < i; ii++)
                    {
                        RCContentSectionDocument doc = aryOfAquifers.GetAt(ii);
                        if (doc.IsEnabled())
                        {
                            mutableBooks.Append(doc.GetDocumentFromLibrary());
                        }
                    }
                }
                docs = mutableBooks;
            }

            // Array of things that will eventually be displayed in the reader.
            otMutableArray<RCDisplayableGroup> rARray = new otMutableArray<RCDisplayableGroup>();

            RCDisplayableGroup articles = new RCDisplayableGroup(IoC.Get<ILocalization>().Localize("rg_articles"));

            if (docs != null)
            {
                for (int i = docs.Length(), ii = 0; ii < i; ii++)
                {
                    otDocument doc = docs.GetAt(ii);

                    otMutableString xmlRef = otMutableString.CreateMutableString(w);
                    otMutableArray<RCDisplayable> displayables = new otMutableArray<RCDisplayable>();
                    // Each document is searched with both the original and the index form, and
                    // results are de-duplicated by the anchor of their start location. The same
                    // dictionary entry found by both spellings therefore counts once. Entries
                    // without an anchor are always kept and logged as a warning.
                    otArray<RCDisplayable> results = GetContentLocationsFromEntityFromLookupInDictionary(doc, w);
                    if (results != null && results.Length() > 0)
                    {
                        displayables.AppendArrayContents(results);
                    }
                    results = GetContentLocationsFromEntityFromLookupInDictionary(doc, indexStr);
                    if (results != null && results.Length() > 0)
                    {
                        displayables.AppendArrayContents(results);
                    }
                    otMutableArray<RCDisplayable> duped = new otMutableArray<RCDisplayable>();
                    otDictionary dict = new otDictionary();
                    int dLen = displayables.Length();
                    for (int k = 0; k < dLen; k++)
                    {
                        RCBookLocation loc = displayables.GetAt(k) as RCBookLocation;
                        otDocumentLocation dLoc = loc == null ? null : loc.GetStartLocation();
                        otString anId = dLoc == null ? null : dLoc.GetAnchor();
                        bool valueWasntAlreadyEntered = anId == null || !dict.ContainsKey(anId);
                        dict.SetValueForKey(anId, anId);
                        if (valueWasntAlreadyEntered)
                        {
                            duped.Append(loc);
                        }
                        if (anId == null)
                        {
                            otLogger.Instance().LogWarning("Got an RCDisplayable from dictionary lookup with no anchor".PrintF());
                        }
                    }
                    dict = null;
                    displayables = null;
                    displayables = duped;
                    // If neither spelling matched and the original contains Hebrew, the index form
                    // converted to search-index form is tried once more.
                    if (displayables.Length() == 0 && xmlRef.ContainsHebrew())
                    {
                        // try the relatedcontent algorithm on a second string.
                        otMutableString xmlScrubbed = otMutableString.CreateMutableString(indexStr);
                        xmlScrubbed.ConvertStringToSearchIndexForm();
                        displayables.Clear();
                        displayables.AppendArrayContents(GetContentLocationsFromEntityFromLookupInDictionary(doc, xmlScrubbed.ToOTString()));
                    }
                    if (displayables != null)
                    {
                        // First check for full strings
                        int nB = displayables.Length();
                        // Only classes 8 and 108 are kept as articles. A missing subtitle is
                        // filled from the index form, and the title is then set to the document
                        // title.
                        for (int listItr = 0; listItr < nB; listItr++)
                        {
                            RCContentLocation loc = (RCContentLocation)displayables.GetAt(listItr);
                            int cType = loc.GetClass().GetIntIdentifier();

                            if (cType == 8 || cType == 108)
                            {

                                if (loc.GetSubtitle() == null || loc.GetSubtitle().Length() == 0)
                                {
                                    otString subtitle = otString.StringWithFormat(IoC.Get<ILocalization>().Localize("rg_article_on_XSX"), indexStr.ToPlatformString());
                                    otString title = doc.GetTitle();
                                    loc.SetTitle(title.ToPlatformString());
                                    loc.SetSubtitle(subtitle.ToPlatformString());
                                }
                                if (loc is RCBookLocation)
                                {
                                    ((RCBookLocation)loc).SetShouldDisplayContentInSummaryView(false);
                                }
                                articles.AddItem(loc);
                            }
                        }
                    }
                }
            }
            // Every lemma of the index form that differs from it is looked up, but only in
            // documents with the word-study category bit. An article is skipped when the group
            // already holds a book location with the same product id and the same start location.
            otArray<otString> lemmas = otLemmaLookup.Instance().GetLemmasForWord(indexStr);
            if (lemmas != null && lemmas.Length() > 0 && docs != null)
            {
                for (int i = 0; i < lemmas.Length(); i++)
                {
                    otString lword = lemmas.GetAt(i);
                    if (lword != null && !lword.Equals(indexStr, false))
                    {
                        for (int ii = docs.Length(), iii = 0; iii < ii; iii++)
                        {
                            otDocument doc = docs.GetAt(iii);
                            if ((doc.GetUserCategories() & (long)otEnum.USER_CATEGORIES.RG_CLASS_TYPE_WORD_STUDY_MAPPED_BY_LOOKUP) != 0)
                            {
                                otArray<RCDisplayable> displayables2 = GetContentLocationsFromEntityFromLookupInDictionary(doc, lword);
                                if (displayables2 != null)
                                {
                                    for (int j = displayables2.Length(), listItr = 0; listItr < j; listItr++)
                                    {
                                        RCContentLocation loc = (RCContentLocation)displayables2.GetAt(listItr);
                                        int cType = loc.GetClass().GetIntIdentifier();
                                        if (cType == 8 || cType == 108)
                                        {
                                            if (loc.GetSubtitle() == null || loc.GetSubtitle().Length() == 0)
                                            {
                                                otString subtitle = otString.StringWithFormat(IoC.Get<ILocalization>().Localize("rg_article_on_XSX"), lword.ToPlatformString());
                                                otString title = doc.GetTitle();
                                                loc.SetTitle(title.ToPlatformString());
                                                loc.SetSubtitle(subtitle.ToPlatformString());
                                            }
                                            bool contains = false;
                                            if (loc is RCBookLocation)
                                            {
                                                RCBookLocation bookLoc = (RCBookLocation)loc;
                                                bookLoc.SetShouldDisplayContentInSummaryView(false);
                                                // Scans the articles gathered so far and stops at
                                                // the first duplicate.
                                                for (int itemIndex = 0; !contains && itemIndex < articles.GetVisibleNumberInGroup(); itemIndex++)
                                                {
                                                    RCDisplayable checkerDispable = articles.GetItemAtIndex(itemIndex);
                                                    if (checkerDispable is RCBookLocation)
                                                    {
                                                        RCBookLocation checkerBookLoc = (RCBookLocation)checkerDispable;
                                                        if (checkerBookLoc.GetDocument().GetProductId() == bookLoc.GetDocument().GetProductId()
                                                            && checkerBookLoc.GetStartLocation().CompareToObject(bookLoc.GetStartLocation()) == 0)
                                                        {
                                                            contains = true;
                                                        }
                                                    }
                                                }
                                            }
                                            if (!contains)
                                            {
                                                articles.AddItem(loc);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // With no articles, an index form ending in a single s is retried without it, and that
            // call's complete result is returned instead, notes and store link included. lambs is
            // retried as lamb, but grass is not retried.
            if (articles != null && articles.GetVisibleNumberInGroup() == 0)
            {
                if (indexStr.EndsWith("s", false) && !indexStr.EndsWith("ss", false))
                {
                    otString singular = indexStr.Substring(0, indexStr.Length() - 1);
                    return GetLocationsForWord(singular.ToOTString(), checkForEntityMatches, includeAnnotations, includeStoreLink);
                }
            }
            if (articles != null && articles.GetVisibleNumberInGroup() > 0)
            {
                rARray.Append(articles);
            }

            // The notes group is added even when it holds only add-note links. Notes are gathered
            // for the index form and, when it differs, for the original spelling too, and each of
            // the two calls adds its own add-note link.
            if (includeAnnotations)
            {
                RCDisplayableGroup annotations = new RCDisplayableGroup(IoC.Get<ILocalization>().Localize("rg_my_notes_etc"));
                AddAnnotationsToDisplayableGroupForEntityOrWord(annotations, null, indexStr, true);
                if (!indexStr.IsEqual(w))
                {
                    AddAnnotationsToDisplayableGroupForEntityOrWord(annotations, null, w, true);
                }
                rARray.Append(annotations);
                annotations = null;
            }
            // The store group has an empty title and holds a store link built from the index form.
            if (includeStoreLink)
            {
                RCDisplayableGroup storeGroup = new RCDisplayableGroup("");
                RCStoreLink link = new RCStoreLink(indexStr);
                storeGroup.AddItem(link);
                rARray.Append(storeGroup);
                link = null;
                storeGroup = null;
            }
            return rARray;
        }


        public override void HandleNotification(otObject sender, string notificationName, otObject notificationData)
        {
            // A library change empties both caches, so the next lookup for any product reopens its
            // database and index files.
            if (notificationName == "Core_LibraryChangedEvent")
            {
                mFastVerseIndexCache.Clear();
                mDBCache.Clear();
            }
        }
        // caching
        protected otDictionaryCache mFastVerseIndexCache; // otDocument product id ==> RCFastVerseIndex
        /// <summary>
        /// Both caches are filled only by GetDatabaseForDocument and GetFastVerseIndexForDocument.
        /// Code here removes entries through CloseDatabaseForDocument, ReleaseAllCachedObjects and
        /// the library-change notification.
        /// </summary>
        protected otDictionaryCache mDBCache; // otDocument product id ==> otSQLDatabase
    }
}
