/*
 * Answers Bible-structure questions for one product by querying a read-only SQLite verse index.
 * The constructor opens the index and the finalizer closes it. Most public methods come in pairs:
 * the overload without a spine id passes "main" to the overload that takes one. That overload
 * formats a SQL string, quoting the spine id through EscapeSqlLiteral, and runs it through
 * ExecuteQueryInt or ExecuteQueryIntArray. The constructor records format version 1 or 2 depending
 * on whether a book_index table exists, and that version later chooses tables and sort columns.
 * Top-level book locations, book-number lists and book-name arrays are cached lazily under mLock,
 * while verse stepping moves by verse_index row id and falls back to walking the otKJVBibleInfo
 * sequence.
 */
#region Namespace Imports
using System;
using System.Collections.Generic;

using core.deprecated.dortaRia.common;
using core.sybeTor.ePub;
using core.sybeTor.library;
using core.sybeTor.location;
using core.sybeTor.ePub.util;
using core.otData.sql;
using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.storage;
using core.talleVia.thread;
using core.talleVia.types;
using Int64 = System.Int64;
using core.talleVia.util;
#endregion Namespace Imports

namespace core.sybeTor.bibleInfo
{
	/// <summary>
	/// Extends otBibleInfo with answers read from the product's verse index. The two explicit
	/// IEPubBibleInfo members below only forward to the public members of the same name.
	/// </summary>
	internal class otEPubBibleInfo : otBibleInfo, IEPubBibleInfo
	{
		/// <summary>
		/// Explicit interface member that returns the "main"-spine chapter list from the
		/// one-argument GetChapterNumbersForBook, handed back as IEnumerable&lt;long&gt;.
		/// </summary>
		IEnumerable<long> IEPubBibleInfo.GetChapterNumbersForBook (Int32 bookNum)
		{
			return GetChapterNumbersForBook (bookNum);
		}

        /// <summary>
        /// Casts the interface location to otVerseLocation before checking book, chapter and verse.
        /// Any other IVerseLocation implementation therefore raises InvalidCastException here
        /// rather than returning false.
        /// </summary>
        bool IEPubBibleInfo.IsValid(IVerseLocation verseLoc)
        {
            return IsValid((otVerseLocation)verseLoc);
        }

		#region Helpers

		private void convHelper ()
		{
		}

		#endregion Helpers

        /// <summary>
        /// Finalizer that closes the database handle opened in the constructor. Within this class
        /// the handle is closed only here, so the index file stays open until the instance is
        /// finalized.
        /// </summary>
        ~otEPubBibleInfo()
        {
            if (mDb != null)
            {
                mDb.Close();
            }
        }

        /// <summary>
        /// Opens the index file read-only and throws otException if Open returns a nonzero status.
        /// Every cached list starts as null, so each lazy getter builds its cache on first use.
        /// </summary>
        public otEPubBibleInfo(IStorageFile file, Int64 productId)
        {
            mProductId = productId;

            // private instance fields
            mAllBookNames = null;
            mAllBookNamesAbbr = null;
            mBibleBookNames = null;
            mBibleBookNamesAbbr = null;
            mSybeTorNames = null;
            mSybeTorNamesAbbr = null;
            mNTBookNames = null;
            mNTBookNamesAbbr = null;
            mApocryphaBookNames = null;
            mApocryphaBookNamesAbbr = null;
            mAllBooksCache = null;
            // Canonical ordering stays off until GetTopLevelBookLocations(spineId) first reads the
            // product's setting. mUseCanonicalSet records that this read has happened.
            mUseCanonicalSortOrderForBibleInfoLocation = false;
            mUseCanonicalSet = false;
            // Per-spine cache of book-level locations, filled by GetTopLevelBookLocations.
            mTopLevelBooks = new otDictionary();
            mLock = new otThreadMutex();
            // The value -1 marks the first-book cache as empty. GetFirstBookInBible uses a cached
            // value only when it is above zero.
            mFirstBookInBible = -1;

            // The database object is created with UTF-8 text encoding before the file is opened.
            mDb = otSQLDatabase.Create(otEnum.TextEncodingType.Encoding_UTF_8);

            if (mDb.Open(file, (int)otData.sql.OpenModeEnum.otOpenModeReadOnly) != 0)
            {
                throw new otException("could not open VerseIndex database!");
            }

            // determine index table format version
            otString statment = otString.CreateString("SELECT * FROM sqlite_master WHERE type='table' AND name='book_index'");

            // Probes sqlite_master for a table named book_index. No cursor or no first row means
            // version 1, where everything is read from verse_index. Otherwise it is version 2,
            // where book_index and chapter_index hold the book and chapter rows.
            ISQLCursor result = mDb.CreateCursorFromQuery(statment);
            mIndexFormatVersion = (result == null || !result.First() ? 1 : 2);

            // release resources
            statment = null;
            result = null;
        }

        /// <summary>
        /// Book-level locations for the "main" spine. The returned array is the cached one, so
        /// later calls for "main" get the same instance.
        /// </summary>
        public virtual otArray<otEPubBibleInfoLocation> GetTopLevelBookLocations()
        {
            // use BibleInfo locations
            otString spineId = otString.CreateString("main");

            otArray<otEPubBibleInfoLocation> mutToReturn = GetTopLevelBookLocations(spineId);

            spineId = null;
            return mutToReturn;
        }

        /// <summary>
        /// Lists the direct children of a location in the "main" spine: the chapters of a book, or
        /// the verses of a chapter. A verse-level location returns null, not an empty array.
        /// </summary>
        public virtual otArray<otEPubBibleInfoLocation> GetChildrenLocations(otEPubBibleInfoLocation loc)
        {
            //  base case, verse doesn't have any children
            if (loc.IsVerseLevel())
            {
                return null;
            }

            // use BibleInfo locations
            otString spineId = otString.CreateString("main");

            otArray<otEPubBibleInfoLocation> mutToReturn = GetChildrenLocations(loc, spineId);

            spineId = null;
            return mutToReturn;
        }

        /// <summary>
        /// Returns book-level locations for a spine, building them once per spine id and caching
        /// them in mTopLevelBooks. Later calls with an equal spine id return the cached array
        /// without querying again.
        /// </summary>
        public virtual otArray<otEPubBibleInfoLocation> GetTopLevelBookLocations(otString spineId)
        {
            // On the first call this asks the library for the product's main EPub resource and
            // copies its forced-canonical flag; without a resource the flag stays false. The flag
            // is marked as read either way, so the library lookup is not repeated. This check runs
            // before mLock is taken.
            if (!mUseCanonicalSet)
            {
                otEPubResource resource =  otLibrary.Instance().GetMainEPubFromProductId(mProductId);

                if (resource != null)
                {
                    mUseCanonicalSortOrderForBibleInfoLocation = resource.IsForceVerseCanonical();
                }

                mUseCanonicalSet = true;
            }

            otMutableArray<otEPubBibleInfoLocation> mutToReturn = null;

            // The lookup, the insertion and the filling all happen while mLock is held. Two
            // threads asking for the same spine therefore get the same array, and only one of them
            // runs the query.
            lock (mLock) {
                mutToReturn = mTopLevelBooks.GetValueForKey(spineId) as otMutableArray<otEPubBibleInfoLocation>;

                if (mutToReturn == null)
                {
                    mutToReturn = new otMutableArray<otEPubBibleInfoLocation>();
                    // The empty array is stored in the dictionary before it is filled. The lock is
                    // held until the loop ends, so other callers cannot see it partly built.
                    mTopLevelBooks.SetValueForKey(spineId, mutToReturn);

                    otString statement = null;
                    ISQLCursor result;

                    // Version 1 has no book_index, so GROUP BY book reduces verse_index to one row
                    // per book. For each group SQLite supplies id, file_io_location, block_id and
                    // word_in_block from one of that book's rows.
                    if (mIndexFormatVersion == 1)
                    {   // v 1 db format
                        statement = otString.StringWithFormat("SELECT id, file_io_location, book, block_id, word_in_block FROM verse_index WHERE spine_id = '%1$@' GROUP BY book",
                            EscapeSqlLiteral(spineId.ToPlatformString())
                        );
                    }
                    else
                    {   // v 2 db format
                        // Version 2 orders books by reading position (file_io_location). When the
                        // product forces canonical order, books are sorted by book_index row id
                        // instead.
                        string orderBy = "file_io_location";
                        if (mUseCanonicalSortOrderForBibleInfoLocation)
                        {
                            orderBy = "id";
                        }

                        statement = otString.StringWithFormat("SELECT id, file_io_location, book, block_id, word_in_block FROM book_index WHERE spine_id = '%1$@' ORDER BY %2$@",
                            EscapeSqlLiteral(spineId.ToPlatformString()),
                            orderBy
                        );
                    }

                    result = mDb.CreateCursorFromQuery(statement);
                    while (result != null && result.Next())
                    {
                        // Column positions follow the SELECT list: id, file_io_location, book,
                        // block_id, word_in_block.
                        Int64 rowId = result.GetInt64AtCol(0);
                        Int64 packedFIOLoc = result.GetInt64AtCol(1);
                        Int64 bookNum = result.GetInt64AtCol(2);
                        Int64 blockId = result.GetInt64AtCol(3);
                        Int64 wordCount = result.GetInt64AtCol(4);

                        // Each row becomes a book-level location holding the packed file position,
                        // the block/word position and the row id. In version 2,
                        // GetChildrenLocations later matches that row id against book_id in
                        // chapter_index.
                        otEPubLocation epubLoc = otEPubLocation.CreateFromPackedFileIndexOffsetLocation(mProductId, packedFIOLoc);
                        otEPubWordLocation wordLocation = otEPubWordLocation.CreateWithBlockIdAndWordCount(mProductId, blockId, wordCount);

                        otEPubBibleInfoLocation bibleLoc = otEPubBibleInfoLocation.CreateEPubBibleInfoLocationAtBookLevel(mProductId, (Int32)bookNum, rowId, wordLocation, epubLoc, spineId);

                        mutToReturn.Append(bibleLoc);

                        // release resources
                        bibleLoc = null;
                        wordLocation = null;
                        epubLoc = null;
                    }

                    // release resources
                    result = null;
                }
            }

            return mutToReturn;
        }

        /// <summary>
        /// Builds one SELECT from four parts (column list, FROM, WHERE and ORDER BY) chosen by the
        /// format version and by whether loc is at book or chapter level. For example, a version 2
        /// book-level location with row id 7 in spine "main" becomes SELECT id, file_io_location,
        /// book, chapter, block_id, word_in_block FROM chapter_index WHERE spine_id = 'main' AND
        /// book_id = 7 ORDER BY file_io_location.
        /// </summary>
        public virtual otArray<otEPubBibleInfoLocation> GetChildrenLocations(otEPubBibleInfoLocation loc, otString spineId)
        {
            otMutableArray<otEPubBibleInfoLocation> mutToReturn = new otMutableArray<otEPubBibleInfoLocation>();

            bool isV1 = (mIndexFormatVersion == 1);
            // A chapter-level parent yields verse rows, so a seventh column, verse, is added to
            // the select list. A book-level parent yields chapter rows with six columns.
            bool isChapterLevel = loc.IsChapterLevel();

            otMutableString statement = otMutableString.StringWithWChars("SELECT id, file_io_location, book, chapter, block_id, word_in_block");

            if (isChapterLevel)
            {
                statement.Append(", verse", -1);
            }

            // In version 1 both levels read verse_index. In version 2 book children come from
            // chapter_index and chapter children from verse_index. The FROM clause is set only for
            // these cases.
            otString fromClause = null;
            if (isV1)
            {
                fromClause = otString.StringWithWChars("FROM verse_index");
            }
            else if (loc.IsBookLevel())
            {
                fromClause = otString.StringWithWChars("FROM chapter_index");
            }
            else if (loc.IsChapterLevel())
            {
                fromClause = otString.StringWithWChars("FROM verse_index");
            }

            // Canonical ordering applies only in version 2. It sorts children by chapter or verse
            // number instead of by reading position.
            string orderBy = "file_io_location";
            if (!isV1 && mUseCanonicalSortOrderForBibleInfoLocation)
            {
                if (loc.IsBookLevel())
                {
                    orderBy = "chapter";
                }
                else if (loc.IsChapterLevel())
                {
                    orderBy = "verse";
                }
            }

            otMutableString whereClause = otMutableString.MutableStringWithFormat("WHERE spine_id = '%1$@'", EscapeSqlLiteral(spineId.ToPlatformString()));
            // Version 1 filters verse_index by book number, grouping to one row per chapter, or by
            // book and chapter. Version 2 filters the child table by the parent's row id, which
            // loc carries from an earlier query.
            if (isV1)
            {
                if (loc.IsBookLevel())
                {
                    whereClause.Append(otString.StringWithFormat(" AND book = %1$d GROUP BY chapter ",
                                                                            loc.GetVerseLocation().GetBook()), -1);
                }
                else if (loc.IsChapterLevel())
                {
                    whereClause.Append(otString.StringWithFormat(" AND book = %1$d AND chapter = %2$d",
                                                                        loc.GetVerseLocation().GetBook(), 
                                                                        loc.GetVerseLocation().GetChapter()), -1);
                }
            }
            else
            {
                if (loc.IsBookLevel())
                {
                    whereClause.Append(otString.StringWithFormat(" AND book_id = %1$lld", loc.GetRowId()),-1);
                }
                else if (loc.IsChapterLevel())
                {
                    whereClause.Append(otString.StringWithFormat(" AND chapter_id = %1$lld", loc.GetRowId()),-1);
                }
            }

            // build and execute query
            ISQLCursor result = mDb.CreateCursorFromQuery(otString.StringWithFormat("%1$@ %2$@ %3$@ ORDER BY %4$@",
                                                                                    statement.ToPlatformString(),
                                                                                    fromClause.ToPlatformString(),
                                                                                    whereClause.ToPlatformString(),
                                                                                    orderBy));
            // Columns 0 to 5 are the same at both levels. Column 6 exists only when the verse
            // column was added above.
            while (result != null && result.Next())
            {
                Int64 rowId = result.GetInt64AtCol(0);
                Int64 packedFIOLoc = result.GetInt64AtCol(1);
                Int64 bookNum = result.GetInt64AtCol(2);
                Int64 chapterNum = result.GetInt64AtCol(3);
                Int64 blockId = result.GetInt64AtCol(4);
                Int64 wordCount = result.GetInt64AtCol(5);

                otEPubLocation epubLoc = otEPubLocation.CreateFromPackedFileIndexOffsetLocation(mProductId, packedFIOLoc);
                otEPubWordLocation wordLocation = otEPubWordLocation.CreateWithBlockIdAndWordCount(mProductId, blockId, wordCount);

                otEPubBibleInfoLocation bibleLoc = null;
                // The level of each new location follows its parent: verses under a chapter,
                // chapters under a book. Every child carries the spine id passed in.
                if (isChapterLevel)
                {
                    Int64 verseNum = result.GetInt64AtCol(6);

                    bibleLoc = otEPubBibleInfoLocation.CreateEPubBibleInfoLocationAtVerseLevel(mProductId,
                        (Int32)bookNum,
                        (Int32)chapterNum,
                        (Int32)verseNum,
                        rowId,
                        wordLocation,
                        epubLoc,
                        spineId);
                }
                else
                {
                    bibleLoc = otEPubBibleInfoLocation.CreateEPubBibleInfoLocationAtChapterLevel(mProductId,
                        (Int32)bookNum,
                        (Int32)chapterNum,
                        rowId,
                        wordLocation,
                        epubLoc,
                        spineId);
                }

                mutToReturn.Append(bibleLoc);
                bibleLoc = null;
            }

            // release resources
            result = null;
            return mutToReturn;
        }

        /// <summary>
        /// Counts the distinct book numbers in verse_index for the "main" spine.
        /// </summary>
        public override int NumberOfBooksInBible()
        {
            // use BibleInfo locations
            otString spineId = otString.CreateString("main");

            Int32 num = NumberOfBooksInBible(spineId);

            spineId = null;

            return num;
        }

        public virtual Int32 NumberOfBooksInBible(otString spineId)
        {
            // Counts from verse_index in both format versions. An empty spine yields 0.
            otString query = otString.StringWithFormat("        SELECT COUNT(DISTINCT book) "
                + "        FROM verse_index "
                + "        WHERE spine_id = '%1$@'",
                    EscapeSqlLiteral(spineId.ToPlatformString()));

            return (int)ExecuteQueryInt(query);
        }

        public override Int32 NumberOfChaptersInBook(Int32 bookNum)
        {
            // use BibleInfo locations
            otString spineId = otString.CreateString("main");

            Int32 num = NumberOfChaptersInBook(bookNum, spineId);

            spineId = null;

            return num;
        }

        public virtual Int32 NumberOfChaptersInBook(Int32 bookNum, otString spineId)
        {
            // Counts the distinct chapter numbers of one book in the spine. An unknown book gives
            // 0.
            otString query = otString.StringWithFormat("        SELECT COUNT(DISTINCT chapter) "
                + "        FROM verse_index "
                + "        WHERE book = %1$d AND spine_id = '%2$@'",
                    bookNum,
                    EscapeSqlLiteral(spineId.ToPlatformString()));

            return (int)ExecuteQueryInt(query);
        }

        public override Int32 NumberOfVersesInBook(Int32 bookNum)
        {
            // use BibleInfo locations
            otString spineId = otString.CreateString("main");

            Int32 num = NumberOfVersesInBook(bookNum, spineId);

            spineId = null;

            return num;
        }

        public virtual Int32 NumberOfVersesInBook(Int32 bookNum, otString spineId)
        {
            // COUNT(verse) counts verse rows, not distinct verse numbers. A verse number stored in
            // two rows of the book counts twice, and rows with a NULL verse are not counted.
            otString query = otString.StringWithFormat("        SELECT COUNT(verse) "
                + "        FROM verse_index "
                + "        WHERE book = %1$d AND spine_id = '%2$@'",
                    bookNum,
                    EscapeSqlLiteral(spineId.ToPlatformString()));

            return (int)ExecuteQueryInt(query);
        }

        public override Int32 NumberOfVersesInChapter(Int32 bookNum, Int32 chapterNum)
        {
            // use BibleInfo locations
            otString spineId = otString.CreateString("main");

            Int32 num = NumberOfVersesInChapter(bookNum, chapterNum, spineId);

            spineId = null;

            return num;
        }

        public virtual Int32 NumberOfVersesInChapter(Int32 bookNum, Int32 chapterNum, otString spineId)
        {
            // Same row count limited to one chapter. An unknown book or chapter gives 0.
            otString query = otString.StringWithFormat("        SELECT COUNT(verse) "
                + "        FROM verse_index "
                + "        WHERE book = %1$d AND chapter = %2$d AND spine_id = '%3$@'",
                    bookNum,
                    chapterNum,
                    EscapeSqlLiteral(spineId.ToPlatformString()));

            return (int)ExecuteQueryInt(query);
        }

        public virtual bool HasNTBooks()
        {
            // use BibleInfo locations
            otString spineId = otString.CreateString("main");

            bool has = HasNTBooks(spineId);

            spineId = null;

            return has;
        }

        /// <summary>
        /// True when at least one book numbered 40 to 66 appears in the spine. The list query runs
        /// on each call; this path uses no cache.
        /// </summary>
        public virtual bool HasNTBooks(otString spineId)
        {
            return (GetNTBookNumbers(spineId).Length() != 0);
        }

        public virtual bool HasOTBooks()
        {
            // use BibleInfo locations
            otString spineId = otString.CreateString("main");

            bool has = HasOTBooks(spineId);

            spineId = null;

            return has;
        }

        /// <summary>
        /// True when at least one book numbered 1 to 39 appears in the spine, based on
        /// GetSybeTorNumbers.
        /// </summary>
        public virtual bool HasOTBooks(otString spineId)
        {
            return (GetSybeTorNumbers(spineId).Length() != 0);
        }

        public virtual bool HasApocryphaBooks()
        {
            // use BibleInfo locations
            otString spineId = otString.CreateString("main");

            bool has = HasApocryphaBooks(spineId);

            spineId = null;

            return has;
        }

        /// <summary>
        /// True when at least one book numbered 67 to 93 appears in the spine.
        /// </summary>
        public virtual bool HasApocryphaBooks(otString spineId)
        {
            return (GetApocryphaBookNumbers(spineId).Length() != 0);
        }

        public virtual Int32 GetFirstBookInBible()
        {
            // use BibleInfo locations
            otString spineId = otString.CreateString("main");

            Int32 firstBook = GetFirstBookInBible(spineId);

            spineId = null;

            return firstBook;
        }

        /// <summary>
        /// Returns the book at the smallest file_io_location for the spine. Only the "main" result
        /// is cached.
        /// </summary>
        public virtual Int32 GetFirstBookInBible(otString spineId)
        {
            bool isMain = spineId.Equals("main", false);

            // use cached value, if available
            if (mFirstBookInBible > 0 && isMain)
            {
                return mFirstBookInBible;
            }

            Int32 firstBook = -1;

            // execute db query
            otString statement = otString.StringWithFormat("        SELECT book, min(file_io_location) "
                + "        FROM %1$@ "
                + "        WHERE spine_id = '%2$@'",
                    (mIndexFormatVersion == 1) ? "verse_index" : "book_index",
                    EscapeSqlLiteral(spineId.ToPlatformString()));

            firstBook = (int)ExecuteQueryInt(statement);

            // A result of 0 or -1 is still stored for "main", but the positive check above ignores
            // it, so the query runs again on the next call.
            if (isMain)
            {
                // cache first book
                mFirstBookInBible = firstBook;
            }

            return firstBook;
        }

        public virtual IArray<Int64> GetAllBookNumbers()
        {
            // The "main" book list is computed once under mLock and then shared. Every caller gets
            // the same cached array instance.
            lock (mLock)
            {
                if (mAllBooksCache == null)
                {
                    // use BibleInfo locations
                    otString spineId = otString.CreateString("main");

                    mAllBooksCache = GetAllBookNumbers(spineId);

                    spineId = null;
                }
            }

            return mAllBooksCache;
        }

        /// <summary>
        /// Book numbers for the spine in reading order, read from book_index first. If that yields
        /// no rows, it falls back to the distinct books found in verse_index.
        /// </summary>
        public virtual IArray<Int64> GetAllBookNumbers(otString spineId)
        {
            // The spine id is escaped once and reused by both queries.
            string spineIdString = EscapeSqlLiteral(spineId.ToPlatformString());

            otString query = otString.StringWithFormat(@"SELECT book FROM book_index WHERE spine_id = '%1$@' ORDER BY file_io_location",
                                                       spineIdString);
            IArray<Int64> bookNumbers = ExecuteQueryIntArray(query);
            if (bookNumbers == null || bookNumbers.Length() <= 0)
            {
                query = otString.StringWithFormat("SELECT DISTINCT book FROM verse_index WHERE spine_id = '%1$@' ORDER BY file_io_location",
                                                  spineIdString);
                bookNumbers = ExecuteQueryIntArray(query);
            }

            return bookNumbers;
        }

        public virtual IArray<Int64> GetBibleBookNumbers()
        {
            // use BibleInfo locations
            otString spineId = otString.CreateString("main");

            IArray<Int64> bookNumbers = GetBibleBookNumbers(spineId);

            spineId = null;

            return bookNumbers;
        }

        public virtual IArray<Int64> GetBibleBookNumbers(otString spineId)
        {
            // Book numbers 1 through 66 present in the spine, ordered by file position. A book
            // appears once because of DISTINCT.
            otString query = otString.StringWithFormat("        SELECT DISTINCT book "
                + "        FROM verse_index "
                + "        WHERE book >= 1 AND book <= 66 "
                + "            AND spine_id = '%1$@' "
                + "        ORDER BY file_io_location",
                        EscapeSqlLiteral(spineId.ToPlatformString()));

            return ExecuteQueryIntArray(query);
        }

        public virtual IArray<Int64> GetSybeTorNumbers()
        {
            // use BibleInfo locations
            otString spineId = otString.CreateString("main");

            IArray<Int64> bookNumbers = GetSybeTorNumbers(spineId);

            spineId = null;

            return bookNumbers;
        }

        public virtual IArray<Int64> GetSybeTorNumbers(otString spineId)
        {
            // Book numbers 1 through 39 present in the spine, ordered by file position.
            otString query = otString.StringWithFormat("        SELECT DISTINCT book "
                + "        FROM verse_index "
                + "        WHERE book >= 1 AND book <= 39 "
                + "            AND spine_id = '%1$@' "
                + "        ORDER BY file_io_location",
                        EscapeSqlLiteral(spineId.ToPlatformString()));

            return ExecuteQueryIntArray(query);
        }

        public virtual IArray<Int64> GetNTBookNumbers()
        {
            // use BibleInfo locations
            otString spineId = otString.CreateString("main");

            IArray<Int64> bookNumbers = GetNTBookNumbers(spineId);

            spineId = null;

            return bookNumbers;
        }

        public virtual IArray<Int64> GetNTBookNumbers(otString spineId)
        {
            // Book numbers 40 through 66 present in the spine, ordered by file position.
            otString query = otString.StringWithFormat("        SELECT DISTINCT book "
                + "        FROM verse_index "
                + "        WHERE book >= 40 AND book <= 66 "
                + "            AND spine_id = '%1$@' "
                + "        ORDER BY file_io_location",
                        EscapeSqlLiteral(spineId.ToPlatformString()));

            return ExecuteQueryIntArray(query);
        }

        public virtual IArray<Int64> GetApocryphaBookNumbers()
        {
            // use BibleInfo locations
            otString spineId = otString.CreateString("main");

            IArray<Int64> bookNumbers = GetApocryphaBookNumbers(spineId);

            spineId = null;

            return bookNumbers;
        }

        public virtual IArray<Int64> GetApocryphaBookNumbers(otString spineId)
        {
            // Book numbers 67 through 93 present in the spine, ordered by file position.
            otString query = otString.StringWithFormat("        SELECT DISTINCT book "
                + "        FROM verse_index "
                + "        WHERE book >= 67 AND book <= 93 "
                + "            AND spine_id = '%1$@' "
                + "        ORDER BY file_io_location",
                        EscapeSqlLiteral(spineId.ToPlatformString()));

            return ExecuteQueryIntArray(query);
        }

        public virtual IArray<Int64> GetChapterNumbersForBook(Int32 bookNum)
        {
            // use BibleInfo locations
            otString spineId = otString.CreateString("main");

            IArray<Int64> chapterNums = GetChapterNumbersForBook(bookNum, spineId);

            spineId = null;

            return chapterNums;
        }

        public virtual IArray<Int64> GetChapterNumbersForBook(Int32 bookNum, otString spineId)
        {
            // Distinct chapter numbers of one book in reading order. An unknown book gives an
            // empty array, because ExecuteQueryIntArray never returns null.
            otString query = otString.StringWithFormat("        SELECT DISTINCT chapter "
                + "        FROM verse_index "
                + "        WHERE book = %1$d AND spine_id = '%2$@' "
                + "        ORDER BY file_io_location",
                        bookNum,
                        EscapeSqlLiteral(spineId.ToPlatformString()));

            return ExecuteQueryIntArray(query);
        }

        /// <summary>
        /// The chapter number comes before the book number in both overloads.
        /// </summary>
        public virtual IArray<Int64> GetVerseNumbersForChapterInBook(Int32 chapterNum, Int32 bookNum)
        {
            // use BibleInfo locations
            otString spineId = otString.CreateString("main");

            IArray<Int64> verseNums = GetVerseNumbersForChapterInBook(chapterNum, bookNum, spineId);

            spineId = null;

            return verseNums;
        }

        public virtual IArray<Int64> GetVerseNumbersForChapterInBook(Int32 chapterNum, Int32 bookNum, otString spineId)
        {
            // Returns every verse row of the chapter in file order. There is no DISTINCT, so a
            // repeated verse number appears once per row.
            otString query = otString.StringWithFormat("        SELECT verse "
                + "        FROM verse_index "
                + "        WHERE book = %1$d AND chapter = %2$d "
                + "            AND spine_id = '%3$@' "
                + "        ORDER BY file_io_location",
                        bookNum,
                        chapterNum,
                        EscapeSqlLiteral(spineId.ToPlatformString()));

            return ExecuteQueryIntArray(query);
        }

        // MARK: - file location iteration methods
        public virtual bool FirstVerseInBible(otEPubLocation loc)
        {
            throw new otException("otEPubBibleInfo::FirstVerseInBible not implemented");
        }

        public virtual bool LastVerseInBible(otEPubLocation loc)
        {
            throw new otException("otEPubBibleInfo::LastVerseInBible not implemented");
        }

        /// <summary>
        /// Collects verse locations between start and end from verse_index, with no spine filter
        /// and no ORDER BY. The first two OR clauses match only a row whose book, chapter and verse
        /// equal start's, or end's, exactly. The third compares each component separately, so a row
        /// matches only if its book, chapter and verse each lie within start's and end's values.
        /// For example, with start 2:1:1 and end 2:3:20, row 2:2:7 matches because 2 is in [2,2], 2
        /// is in [1,3] and 7 is in [1,20].
        /// </summary>
        public override otArray<otVerseLocation> GetLocationsInRange(otVerseLocation start, otVerseLocation end)
        {
            otMutableArray<otVerseLocation> mutToReturn = new otMutableArray<otVerseLocation>();

            otString stmt = otString.CreateString("\t\t  SELECT \t\t  book, chapter, verse, block_id, word_in_block \t\t  FROM verse_index  \t\t  WHERE  "
+ "\t\t  (? >= book AND ? >= chapter AND ? >= verse AND \t\t   ? <= book AND ? <= chapter AND ? <= verse) \t\t  OR "
+ "\t\t  (? >= book AND ? >= chapter AND ? >= verse AND \t\t   ? <= book AND ? <= chapter AND ? <= verse) \t\t  OR "
+ "\t\t  (book >= ? AND chapter >= ? AND verse >= ? AND \t\t   book <= ? AND chapter <= ? AND verse <= ?) ");

            // Eighteen bind values fill the eighteen ? markers in order: start twice, end twice,
            // then start and end for the range clause. Changing the SQL means changing this list
            // to match.
            otSQLArgs argArray = new otSQLArgs();

            argArray.AddInt64(start.GetBook());
            argArray.AddInt64(start.GetChapter());
            argArray.AddInt64(start.GetVerse());
            argArray.AddInt64(start.GetBook());
            argArray.AddInt64(start.GetChapter());
            argArray.AddInt64(start.GetVerse());
            argArray.AddInt64(end.GetBook());
            argArray.AddInt64(end.GetChapter());
            argArray.AddInt64(end.GetVerse());
            argArray.AddInt64(end.GetBook());
            argArray.AddInt64(end.GetChapter());
            argArray.AddInt64(end.GetVerse());
            argArray.AddInt64(start.GetBook());
            argArray.AddInt64(start.GetChapter());
            argArray.AddInt64(start.GetVerse());
            argArray.AddInt64(end.GetBook());
            argArray.AddInt64(end.GetChapter());
            argArray.AddInt64(end.GetVerse());

            // The cursor loop runs between BeginTransaction and EndTransaction.
            mDb.BeginTransaction();
            ISQLCursor result = mDb.CreateCursorFromQueryWithBindArgs(stmt, argArray);
            if (result != null)
            {
                while (result.Next())
                {
                    Int32 BookId = (Int32)result.GetInt64AtCol(0);
                    Int32 Chapter = (Int32)result.GetInt64AtCol(1);
                    Int32 Verse = (Int32)result.GetInt64AtCol(2);
                    Int64 blockId = result.GetInt64AtCol(3);
                    Int64 wordCount = result.GetInt64AtCol(4);

                    // Each result carries its block/word position, so callers can map it back into
                    // the EPub text.
                    otVerseLocation currentVerse = new otVerseLocation(BookId, Chapter, Verse);

                    otEPubWordLocation wordLocation = otEPubWordLocation.CreateWithBlockIdAndWordCount(mProductId, blockId, wordCount);

                    currentVerse.SetWordLocation(wordLocation);

                    mutToReturn.Append(currentVerse);

                    // release resources
                    wordLocation = null;
                    currentVerse = null;
                }
            }
            mDb.EndTransaction();

            // release resources
            stmt = null;
            argArray = null;
            result = null;

            return mutToReturn;
        }

        /// <summary>
        /// Returns verses between two locations by verse_index row id in the "main" spine. Each end
        /// uses its stored row id if that is positive. Otherwise a subquery picks the row with the
        /// same book, chapter and verse whose block_id is nearest the location's block.
        /// </summary>
        public override otArray<otVerseLocation> GetOrderedLocationsInRange(otVerseLocation start, otVerseLocation end)
        {
            Int64 startColIndex = start.GetEPubBibleInfoColIndex();
            Int64 endColIndex = end.GetEPubBibleInfoColIndex();

            otEPubWordLocation startLoc = start.GetWordLocation();
            otEPubWordLocation endLoc = end.GetWordLocation();

            otString startIndexString = null, endIndexString = null;

            if (startColIndex <= 0 && startLoc != null)
            {
                // If no row matches the start verse, COALESCE yields otInt64.MaxValue. The later
                // id >= start test then matches nothing, and the result is empty.
                startIndexString = otString.CreateStringWithFormat("COALESCE((SELECT id FROM verse_index WHERE book = %1$i AND chapter = %2$i AND verse = %3$i AND spine_id = 'main' ORDER BY ABS(block_id - %4$lli) LIMIT 1), %5$lli)",
                    start.GetBook(), start.GetChapter(), start.GetVerse(), startLoc.GetBlockId(), otInt64.MaxValue());
            }
            else if (startColIndex > 0)
            {
                startIndexString = otString.CreateStringWithFormat("%1$lli",
                    startColIndex);
            }

            // The end subquery embeds the start expression because it accepts only ids at or after
            // the start. If no end row qualifies, the fallback -1 makes id <= end false for every
            // row.
            if (endColIndex <= 0 && endLoc != null && startIndexString != null)
            {
                endIndexString = otString.CreateStringWithFormat("COALESCE((SELECT id FROM verse_index WHERE book = %1$i AND chapter = %2$i AND verse = %3$i AND id >= %4$@ AND spine_id = 'main' ORDER BY ABS(block_id - %5$lli) LIMIT 1), -1)",
                    end.GetBook(), end.GetChapter(), end.GetVerse(), startIndexString.ToPlatformString(), endLoc.GetBlockId());
            }
            else if (endColIndex > 0)
            {
                endIndexString = otString.CreateStringWithFormat("%1$lli",
                    endColIndex);
            }

            // If either end is unresolved (no positive row id and no word location, or a start
            // that failed to resolve for the end subquery), the result is an empty array.
            if (endIndexString != null && startIndexString != null)
            {
                otString statement = otString.CreateStringWithFormat("SELECT id, book, chapter, verse FROM verse_index WHERE id <= %1$@ AND id >= %2$@ AND spine_id = 'main'", endIndexString.ToPlatformString(), startIndexString.ToPlatformString());
                startIndexString = null;
                endIndexString = null;

                otSQLResultsArray results = mDb.CreateResultsArrayFromQuery(statement, null);
                Int32 count = results.Length();

                otMutableArray<otVerseLocation> mutToReturn = new otMutableArray<otVerseLocation>(count, 10);
                for (Int32 i = 0; i < count; i++)
                {
                    otSQLRow row = results.GetAt(i);
                    Int64 colIndex = row.GetValueAsIntegerForColumnAtIndex(0);
                    Int32 book = (Int32)row.GetValueAsIntegerForColumnAtIndex(1);
                    Int32 chapter = (Int32)row.GetValueAsIntegerForColumnAtIndex(2);
                    Int32 verse = (Int32)row.GetValueAsIntegerForColumnAtIndex(3);

                    // Each result takes its product id and versification scheme from start and
                    // keeps its row id. Later NextVerse or PreviousVerse calls can then step from
                    // that id without a lookup.
                    otVerseLocation verseLoc = new otVerseLocation(start.GetProductId(), book, chapter, verse, start.GetVersisficationScheme());
                    verseLoc.SetEPubBibleInfoColIndex(colIndex);

                    mutToReturn.Append(verseLoc);

                    // release resources
                    verseLoc = null;
                }

                // release resources
                statement = null;
                results = null;

                return mutToReturn;
            }
            return new otArray<otVerseLocation>();
        }

        /// <summary>
        /// Steps to the next verse with no spine filter.
        /// </summary>
        public override bool NextVerse(otVerseLocation loc)
        {
            return NextVerse(loc, null);
        }

        /// <summary>
        /// Moves loc forward in place and returns whether it moved. The next row is row id + 1,
        /// taken from loc's stored id or from a lookup of its book, chapter and verse. For example,
        /// if loc stores id 120, row 121 is read, and loc becomes that row's verse with stored id
        /// 121. If that fails, the KJV sequence is walked for up to 500 steps until it reaches a
        /// verse this index contains.
        /// </summary>
        public virtual bool NextVerse(otVerseLocation loc, otString spineID)
        {
            Boolean retval = false;

            Int64 colIndex = -1;

            mDb.BeginTransaction();

            // A positive stored id is used directly, which skips the lookup query.
            if (loc.GetEPubBibleInfoColIndex() > 0)
            {
                colIndex = loc.GetEPubBibleInfoColIndex() + 1;
            }
            else
            {

                otMutableString statement = otMutableString.CreateMutableStringWithFormat("                                                                               SELECT id, file_io_location, block_id, word_in_block "
                                                                       + "                                                                               FROM verse_index "
                                                                       + "                                                                               WHERE book = %1$d AND chapter = %2$d AND verse = %3$d",
                                                                       loc.GetBook(), loc.GetChapter(), loc.GetVerse());
                // With a null or empty spine, rows from any spine can match, and the first row the
                // cursor returns is used.
                if (spineID != null && spineID.Length() > 0)
                {
                    statement.AppendFormat(" AND spine_id = '%1$@'", EscapeSqlLiteral(spineID.ToPlatformString()));
                }
                ISQLCursor result = mDb.CreateCursorFromQuery(statement.ToOTString());

                if (result != null && result.Next())
                {
                    colIndex = result.GetInt64AtCol(0) + 1;
                }

                // release resources
                statement = null;
                result = null;
            }

            // When a spine filter is given and row id + 1 belongs to another spine, no row comes
            // back, so the KJV fallback below runs.
            if (colIndex > 0)
            {
                otMutableString statement = otMutableString.CreateMutableStringWithFormat("SELECT id, book, chapter, verse FROM verse_index WHERE id = %1$lli",
                    colIndex);
                if (spineID != null && spineID.Length() > 0)
                {
                    statement.AppendFormat(" AND spine_id = '%1$@'", EscapeSqlLiteral(spineID.ToPlatformString()));
                }

                ISQLCursor result = mDb.CreateCursorFromQuery(statement.ToPlatformString());
                if (result != null && result.Next())
                {
                    Int64 rowId = result.GetInt64AtCol(0);
                    Int32 bookForLoop = (Int32)result.GetInt64AtCol(1);
                    Int32 chapterForLoop = (Int32)result.GetInt64AtCol(2);
                    Int32 verseForLoop = (Int32)result.GetInt64AtCol(3);
                    // The SQL path passes 0 as the last SetVerse argument. The fallback path
                    // passes loc's own versification scheme instead.
                    loc.SetVerse(loc.GetProductId(), bookForLoop, chapterForLoop, verseForLoop, 0);
                    loc.SetEPubBibleInfoColIndex(rowId);
                    retval = true;
                }

                // release resources
                statement = null; ;
                result = null;
            }

            // The transaction ends before the fallback. IsValid there runs its own transaction
            // through ExecuteQueryInt.
            mDb.EndTransaction();

            if (!retval)
            {
                // The KJV walk works on a copy, so loc changes only when a valid verse is found.
                // IsValid is called without a spine, so a verse in any spine counts. The loop also
                // stops when the KJV sequence reports no next verse.
                otVerseLocation workingLoc = otVerseLocation.CreateFromCopy(loc);

                otKJVBibleInfo kjv = otKJVBibleInfo.GetInstance();

                for (Int32 i = 0; !retval && kjv.NextVerse(workingLoc) && i < 500; i++)
                {
                    if (IsValid(workingLoc.GetBook(), workingLoc.GetChapter(), workingLoc.GetVerse()))
                    {
                        retval = true;
                        loc.SetVerse(loc.GetProductId(), workingLoc.GetBook(), workingLoc.GetChapter(), workingLoc.GetVerse(), loc.GetVersisficationScheme());
                    }
                }

                // release resources
                workingLoc = null;
            }

            return retval;
        }

        /// <summary>
        /// Mirror of NextVerse that steps to row id - 1 and walks the KJV sequence backwards as the
        /// fallback.
        /// </summary>
        public virtual bool PreviousVerse(otVerseLocation loc, otString spineID)
        {
            Boolean retval = false;

            Int64 colIndex = -1;

            mDb.BeginTransaction();

            if (loc.GetEPubBibleInfoColIndex() > 0)
            {
                colIndex = loc.GetEPubBibleInfoColIndex() - 1;
            }
            else
            {
                otMutableString statement = otMutableString.CreateMutableStringWithFormat("                                                          SELECT id, file_io_location, block_id, word_in_block "
                                                          + "                                                          FROM verse_index "
                                                          + "                                                          WHERE book = %1$d AND chapter = %2$d AND verse = %3$d",
                                                          loc.GetBook(), loc.GetChapter(), loc.GetVerse());
                if (spineID != null && spineID.Length() > 0)
                {
                    statement.AppendFormat(" AND spine_id = '%@'", EscapeSqlLiteral(spineID.ToPlatformString()));
                }

                ISQLCursor result = mDb.CreateCursorFromQuery(statement.ToOTString());

                if (result != null && result.Next())
                {
                    colIndex = result.GetInt64AtCol(0) - 1;
                }

                // release resources
                statement = null;
                result = null;
            }

            // The bound here is colIndex >= 0, while the forward step requires colIndex > 0.
            if (colIndex >= 0) {
                otMutableString statement = otMutableString.CreateMutableStringWithFormat("SELECT id, book, chapter, verse FROM verse_index WHERE id = %1$lli",
                    colIndex);
                if (spineID != null && spineID.Length() > 0)
                {
                    statement.AppendFormat(" AND spine_id = '%1$@'", EscapeSqlLiteral(spineID.ToPlatformString()));
                }

                ISQLCursor result = mDb.CreateCursorFromQuery(statement.ToOTString());
                if (result != null && result.Next())
                {
                    Int64 rowId = result.GetInt64AtCol(0);
                    Int32 bookForLoop = (Int32)result.GetInt64AtCol(1);
                    Int32 chapterForLoop = (Int32)result.GetInt64AtCol(2);
                    Int32 verseForLoop = (Int32)result.GetInt64AtCol(3);
                    loc.SetVerse(loc.GetProductId(), bookForLoop, chapterForLoop, verseForLoop, 0);
                    loc.SetEPubBibleInfoColIndex(rowId);
                    retval = true;
                }

                // release resources
                statement = null;
                result = null;
            }

            mDb.EndTransaction();

            if (!retval)
            {
                otVerseLocation workingLoc = otVerseLocation.CreateFromCopy(loc);

                otKJVBibleInfo kjv = otKJVBibleInfo.GetInstance();

                for (Int32 i = 0; !retval && kjv.PreviousVerse(workingLoc) && i < 500; i++)
                {
                    if (IsValid(workingLoc.GetBook(), workingLoc.GetChapter(), workingLoc.GetVerse()))
                    {
                        retval = true;
                        loc.SetVerse(loc.GetProductId(), workingLoc.GetBook(), workingLoc.GetChapter(), workingLoc.GetVerse(), loc.GetVersisficationScheme());
                    }
                }

                // release resources
                workingLoc = null;
            }

            return retval;
        }

        public override bool PreviousVerse(otVerseLocation loc)
        {
            return PreviousVerse(loc, null);
        }

        /// <summary>
        /// Moves loc to the lowest verse number of its chapter in the "main" spine and records that
        /// row's id. If the chapter has no rows, loc is left unchanged and false is returned.
        /// </summary>
        public virtual bool FirstVerseInChapter(otVerseLocation loc)
        {
            Boolean retval = false;

            otString statement = otString.CreateStringWithFormat(
                "SELECT id, book, chapter, verse FROM verse_index WHERE book = %1$i AND chapter = %2$i AND spine_id = 'main' ORDER BY verse ASC LIMIT 1",
                loc.GetBook(),
                loc.GetChapter());

            ISQLCursor result = mDb.CreateCursorFromQuery(statement);

            if (result != null && result.First())
            {
                Int64 rowId = result.GetInt64AtCol(0);
                Int32 bookForLoop = (Int32)result.GetInt64AtCol(1);
                Int32 chapterForLoop = (Int32)result.GetInt64AtCol(2);
                Int32 verseForLoop = (Int32)result.GetInt64AtCol(3);
                loc.SetVerse(loc.GetProductId(), bookForLoop, chapterForLoop, verseForLoop, 0);
                loc.SetEPubBibleInfoColIndex(rowId);
                retval = true;
            }

            // release resources
            statement = null;
            result = null;

            return retval;
        }

        /// <summary>
        /// Moves loc to the lowest chapter, then the lowest verse within it, of loc's book in the
        /// "main" spine, and records the row id. Returns false and leaves loc unchanged when the
        /// book has no rows.
        /// </summary>
        public virtual bool FirstVerseInBook(otVerseLocation loc)
        {
            Boolean retval = false;

            otString statement = otString.CreateStringWithFormat(
                "SELECT id, book, chapter, verse FROM verse_index WHERE book = %1$i AND spine_id = 'main' ORDER BY chapter ASC, verse ASC LIMIT 1",
                loc.GetBook());

            ISQLCursor result = mDb.CreateCursorFromQuery(statement);

            if (result != null && result.First())
            {
                Int64 rowId = result.GetInt64AtCol(0);
                Int32 bookForLoop = (Int32)result.GetInt64AtCol(1);
                Int32 chapterForLoop = (Int32)result.GetInt64AtCol(2);
                Int32 verseForLoop = (Int32)result.GetInt64AtCol(3);
                loc.SetVerse(loc.GetProductId(), bookForLoop, chapterForLoop, verseForLoop, 0);
                loc.SetEPubBibleInfoColIndex(rowId);
                retval = true;
            }

            // release resources
            statement = null;
            result = null;

            return retval;
        }

        /// <summary>
        /// Fills in a missing chapter or verse. A chapter of 0 or less moves loc to the book's
        /// first verse; otherwise a verse of 0 or less moves it to the chapter's first verse. A
        /// location flagged as a special mapping skips the matching step. For example, book 43 with
        /// chapter 0 becomes that book's first listed verse. Returns false without logging when
        /// nothing needed filling.
        /// </summary>
        public virtual bool SetChapterAndVerseIfNecessary(otVerseLocation loc)
        {
            bool retval = false;

            if (loc.GetChapter() <= 0 && !loc.IsSpecialBookMapping())
            {
                retval = FirstVerseInBook(loc);
                if (!retval)
                {
                    otLogger.Instance().LogWarning(otString.StringWithFormat("Failed to get first verse in book %1$i of product ID %2$lli", loc.GetBook(), mProductId));
                }
            }
            else if (loc.GetVerse() <= 0 && !loc.IsSpecialChapterMapping())
            {
                retval = FirstVerseInChapter(loc);
                if (!retval)
                {
                    otLogger.Instance().LogWarning(otString.StringWithFormat("Failed to get first verse in book %1$i chapter %2$i of product ID %3$lli", loc.GetBook(), loc.GetChapter(), mProductId));
                }
            }

            return retval;
        }

        // MARK: - validation methods

        public virtual bool IsValid(otEPubLocation loc)
        {
            otString query = otString.StringWithFormat("        SELECT COUNT(file_io_location) "
                + "        FROM verse_index "
                + "        WHERE file_io_location = %1$lli",
                    loc.GetPackedFileIndexOffsetLocation());

            return ExecuteQueryInt(query) > 0;
        }

        /// <summary>
        /// Validity is checked on book, chapter and verse alone, with no spine filter.
        /// </summary>
        public override bool IsValid(otVerseLocation loc)
        {
            return IsValid(loc.GetBook(), loc.GetChapter(), loc.GetVerse());
        }

        public virtual bool IsValid(Int32 book, Int32 chapter, Int32 verse)
        {
            return IsValid(book, chapter, verse, null);
        }

        /// <summary>
        /// Builds the filter step by step: a chapter of 0 or less checks only the book, and a verse
        /// of 0 or less checks book and chapter. The verse is ignored whenever the chapter is not
        /// positive. For example, (19, 23, 0) counts rows of book 19 chapter 23, and any count
        /// above 0 returns true.
        /// </summary>
        public virtual bool IsValid(Int32 book, Int32 chapter, Int32 verse, otString spineId)
        {
            otMutableString query = otMutableString.CreateMutableStringWithFormat("        SELECT COUNT(file_io_location) "
                + "        FROM verse_index "
                + "        WHERE book = %1$d",
                    book);

            if (chapter > 0)
            {
                query.AppendFormat(" AND chapter = %1$d", chapter);
                if (verse > 0)
                {
                    query.AppendFormat(" AND verse = %1$d", verse);
                }
            }
            if (spineId != null && spineId.Length() > 0)
            {
                query.AppendFormat(" AND spine_id = '%1$@'", EscapeSqlLiteral(spineId.ToPlatformString()));
            }

            otString queryOT = otString.CreateString(query);

            Boolean retval = ExecuteQueryInt(query.ToOTString()) > 0;

            // release resources
            query = null;

            return retval;
        }

        // MARK: - * relational getters *

        public virtual Int64 GetPackedFIOFromBCV(Int32 book, Int32 chapter, Int32 verse)
        {
            otVerseLocation loc = new otVerseLocation(book, chapter, verse);

            Int64 toReturn = GetPackedFIOFromVerseLocation(loc);

            // release resources
            loc = null;

            return toReturn;
        }

        /// <summary>
        /// Same as above for a given spine.
        /// </summary>
        public virtual Int64 GetPackedFIOFromBCV(Int32 book, Int32 chapter, Int32 verse, otString spineId)
        {
            otVerseLocation loc = new otVerseLocation(book, chapter, verse);

            Int64 toReturn = GetPackedFIOFromVerseLocation(loc, spineId);

            // release resources
            loc = null;

            return toReturn;
        }

        /// <summary>
        /// "main"-spine packed file position of the verse, or of the nearest earlier one, from
        /// PerformClosestMatchQueryForColumn.
        /// </summary>
        public virtual Int64 GetPackedFIOFromVerseLocation(otVerseLocation loc)
        {
            // use BibleInfo locations
            otString spineId = otString.StringWithWChars("main");

            Int64 packedFIOLoc = GetPackedFIOFromVerseLocation(loc, spineId);

            // release resources
            spineId = null;

            return packedFIOLoc;
        }

        /// <summary>
        /// The closest-match query on the file_io_location column.
        /// </summary>
        public virtual Int64 GetPackedFIOFromVerseLocation(otVerseLocation loc, otString spineId)
        {
            otString colName = otString.StringWithWChars("file_io_location");

            return PerformClosestMatchQueryForColumn(loc, spineId, colName);
        }

        /// <summary>
        /// "main"-spine block id of the verse, or of the nearest earlier one.
        /// </summary>
        public virtual Int64 GetBlockIDFromBCV(Int32 book, Int32 chapter, Int32 verse)
        {
            otVerseLocation loc = new otVerseLocation(book, chapter, verse);

            Int64 toReturn = GetBlockIDFromVerseLocation(loc);

            //release resources
            loc = null;

            return toReturn;
        }

        public virtual Int64 GetBlockIDFromBCV(Int32 book, Int32 chapter, Int32 verse, otString spineId)
        {
            otVerseLocation loc = new otVerseLocation(book, chapter, verse);

            Int64 toReturn = GetBlockIDFromVerseLocation(loc, spineId);

            // release resources
            loc = null;

            return toReturn;
        }

        public virtual Int64 GetBlockIDFromVerseLocation(otVerseLocation loc)
        {
            otString spineId = otString.StringWithWChars("main");

            Int64 blockId = GetBlockIDFromVerseLocation(loc, spineId);

            // release resources
            spineId = null;

            return blockId;
        }

        /// <summary>
        /// The closest-match query on the block_id column.
        /// </summary>
        public virtual Int64 GetBlockIDFromVerseLocation(otVerseLocation loc, otString spineId)
        {
            otString colName = otString.StringWithWChars("block_id");

            return PerformClosestMatchQueryForColumn(loc, spineId, colName);
        }

        /// <summary>
        /// Returns colName's value for the verse or, failing that, for an earlier position in the
        /// spine, by trying the subqueries in COALESCE order. For example, if book 5 chapter 3
        /// verse 10 is missing, it takes the largest column value among verses below 10 in chapter
        /// 3. If there are none, it takes the largest among chapters below 3 of book 5, then the
        /// largest among books below 5. The last fallback is the smallest value among books below
        /// 200. The outer query has no spine filter, and ExecuteQueryInt reads its first row, or
        /// returns 0 when nothing matches.
        /// </summary>
        public virtual Int64 PerformClosestMatchQueryForColumn(otVerseLocation loc, otString spineId, otString colName)
        {
            Int32 book = loc.GetBook();
            Int32 chapter = loc.GetChapter();
            Int32 verse = loc.GetVerse();
            // colName is inserted into the SQL as a bare identifier. Callers in this class pass
            // only file_io_location or block_id.
            String colNameString = colName.ToPlatformString();
            String spineIdString = EscapeSqlLiteral(spineId.ToPlatformString());

            /*  executed queries in order:
                1 - look for exact match
                2 - look for previous verse
                3 - look for previous chapter
                4 - look for previous book
                5 - fall back to the lowest value */
            otString query = otString.StringWithFormat("        SELECT %1$@ "
                + "        FROM verse_index "
                + "        WHERE %2$@ = coalesce("
                + "            (SELECT %3$@ FROM verse_index WHERE book = %4$d AND chapter = %5$d AND verse = %6$d AND spine_id = '%7$@'), "
                + "            (SELECT max(%8$@) FROM verse_index WHERE book = %9$d AND chapter = %10$d AND verse < %11$d AND spine_id = '%12$@'), "
                + "            (SELECT max(%13$@) FROM verse_index WHERE book = %14$d AND chapter < %15$d AND spine_id = '%16$@'), "
                + "            (SELECT max(%17$@) FROM verse_index WHERE book < %18$d AND spine_id = '%19$@'), "
                + "            (SELECT min(%20$@) FROM verse_index WHERE book < %21$d AND spine_id = '%22$@') "
                + "        )    ",
                    colNameString,              // %1$@
                    colNameString,              // %2$@
                    colNameString,              // %3$@
                    book,                       // %4$d
                    chapter,                    // %5$d
                    verse,                      // %6$d
                    spineIdString,               // %7$@
                    colNameString,              // %8$@
                    book,                       // %9$d
                    chapter,                    // %10$d
                    verse,                      // %11$d
                    spineIdString,               // %12$@
                    colNameString,              // %13$@
                    book,                       // %14$d
                    chapter,                    // %15$d
                    spineIdString,               // %16$@
                    colNameString,              // %17$@
                    book,                       // %18$d
                    spineIdString,               // %19$@
                    colNameString,              // %20$@
                    200,                        // %21$d
                    spineIdString);               // %22$@

            return ExecuteQueryInt(query);
        }


        /// <summary>
        /// Lazily builds the names for the "main" book list, with full and abbreviated variants
        /// cached separately under mLock.
        /// </summary>
        public virtual otArray<otString> GetAllBookNames(Boolean abbreviated)
        {
            lock (mLock)
            {
                if (abbreviated)
                {
                    if (mAllBookNamesAbbr == null)
                    {
                        // GetAllBookNumbers takes mLock again while this method holds it. C# lock
                        // is re-entrant for the same thread, so this nested acquisition does not
                        // block.
                        mAllBookNamesAbbr = BuildBookNamesArray(GetAllBookNumbers(), true);
                    }
                    return mAllBookNamesAbbr;
                }

                if (mAllBookNames == null)
                {
                    mAllBookNames = BuildBookNamesArray(GetAllBookNumbers(), false);
                }
                return mAllBookNames;
            }
        }

        /// <summary>
        /// Same lazy, locked pattern over books 1 to 66.
        /// </summary>
        public virtual otArray<otString> GetBibleBookNames(Boolean abbreviated)
        {
            lock (mLock)
            {
                if (abbreviated)
                {
                    if (mBibleBookNamesAbbr == null)
                    {
                        mBibleBookNamesAbbr = BuildBookNamesArray(GetBibleBookNumbers(), true);
                    }
                    return mBibleBookNamesAbbr;
                }

                if (mBibleBookNames == null)
                {
                    mBibleBookNames = BuildBookNamesArray(GetBibleBookNumbers(), false);
                }
                return mBibleBookNames;
            }
        }

        /// <summary>
        /// Same lazy, locked pattern over books 1 to 39.
        /// </summary>
        public virtual otArray<otString> GetSybeTorNames(Boolean abbreviated)
        {
            lock (mLock)
            {
                if (abbreviated)
                {
                    if (mSybeTorNamesAbbr == null)
                    {
                        mSybeTorNamesAbbr = BuildBookNamesArray(GetSybeTorNumbers(), true);
                    }
                    return mSybeTorNamesAbbr;
                }

                if (mSybeTorNames == null)
                {
                    mSybeTorNames = BuildBookNamesArray(GetSybeTorNumbers(), false);
                }
                return mSybeTorNames;
            }
        }

        /// <summary>
        /// Same lazy, locked pattern over books 40 to 66.
        /// </summary>
        public virtual otArray<otString> GetNTBookNames(Boolean abbreviated)
        {
            lock (mLock)
            {
                if (abbreviated)
                {
                    if (mNTBookNamesAbbr == null)
                    {
                        mNTBookNamesAbbr = BuildBookNamesArray(GetNTBookNumbers(), true);
                    }
                    return mNTBookNamesAbbr;
                }

                if (mNTBookNames == null)
                {
                    mNTBookNames = BuildBookNamesArray(GetNTBookNumbers(), false);
                }
                return mNTBookNames;
            }
        }

        /// <summary>
        /// Same lazy, locked pattern over books 67 to 93.
        /// </summary>
        public virtual otArray<otString> GetApocryphaBookNames(Boolean abbreviated)
        {
            lock (mLock)
            {
                if (abbreviated)
                {
                    if (mApocryphaBookNamesAbbr == null)
                    {
                        mApocryphaBookNamesAbbr = BuildBookNamesArray(GetApocryphaBookNumbers(), true);
                    }
                    return mApocryphaBookNamesAbbr;
                }

                if (mApocryphaBookNames == null)
                {
                    mApocryphaBookNames = BuildBookNamesArray(GetApocryphaBookNumbers(), false);
                }
                return mApocryphaBookNames;
            }
        }

        /// <summary>
        /// Maps each book number to its name through the static otBibleInfo.GetBookName, keeping
        /// the input order. Each number is narrowed to Int32 first.
        /// </summary>
        public virtual otArray<otString> BuildBookNamesArray(IArray<Int64> bookNumbers, bool abbreviated)
        {
            otMutableArray<otString> mutToReturn = new otMutableArray<otString>();

            Int32 count = bookNumbers.Length();
            for (Int32 i = 0; i < count; i++)
            {
                otString bookName = otString.CreateString(otBibleInfo.GetBookName((Int32)bookNumbers.GetAt(i), abbreviated));
                mutToReturn.Append(bookName);
                bookName = null;
            }

            return mutToReturn;
        }


        #region Query evaluation helpers.

        /// <summary>
        /// Doubles each single quote so the value can sit inside a single-quoted SQL literal; for
        /// example, it's becomes it''s. Null passes through as null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return (value == null) ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Runs a query inside a transaction and returns column 0 of the first row as Int64. It
        /// returns 0 when there is no cursor or no row, so callers cannot tell a real 0 from an
        /// empty result.
        /// </summary>
        private Int64 ExecuteQueryInt(otString stmt, otSQLArgs args = null)
        {
            Int64 result = 0;

            mDb.BeginTransaction();

            ISQLCursor cursor = mDb.CreateCursorFromQueryWithBindArgs(stmt, args);
            if (cursor != null && cursor.Next())
            {
                result = cursor.GetInt64AtCol(0);
            }

            mDb.EndTransaction();

            // release resources
            cursor = null;

            return result;
        }

        /// <summary>
        /// Collects column 0 of every row, in cursor order, into a new array inside a transaction.
        /// With no cursor or no rows it returns an empty array, not null.
        /// </summary>
        private IArray<Int64> ExecuteQueryIntArray(otString stmt)
        {
            IArrayList<Int64> resultArray = otObjectFactory.CreateList<Int64>();

            mDb.BeginTransaction();

            ISQLCursor curs = mDb.CreateCursorFromQuery(stmt);
            while (curs != null && curs.Next())
            {
                resultArray.Append(curs.GetInt64AtCol(0));
            }

            // release resources
            curs = null;

            mDb.EndTransaction();

            IArray<Int64> resultArrayFinal = resultArray.ToArray();

            // release resources
            resultArray = null;

            return resultArrayFinal;
        }
        #endregion Query evaluation helpers.

        /// <summary>
        /// Finds the verse containing a block/word position, with no spine filter. The order is:
        /// the row starting exactly there, else the row before the first later-starting row the
        /// subquery returns, else a row from the final subquery (ordered by id descending). max(1,
        /// id - 1) keeps the chosen id at 1 or more. Returns null for a null location, a block id
        /// of 0 or less, or a negative word count.
        /// </summary>
        public virtual otVerseLocation GetVerseAtWordLocation(otEPubWordLocation loc)
        {
            if (loc == null || loc.GetBlockId() <= 0 || loc.GetWordCountInBlock() < 0)
            {
                return null;
            }

            otVerseLocation toReturn = null;

            //Parameters for query
            Int64 blockId = loc.GetBlockId();
            // Example: verses start at (block 12, word 30) with id 55 and (12, 60) with id 56, and
            // the lookup is block 12, word 40. There is no exact row, so if the second subquery
            // returns id 56 first, id 55 is chosen.
            Int64 wordCountInBlock = loc.GetWordCountInBlock();

            otString queryString = otString.CreateStringWithFormat("        SELECT book, chapter, verse "
+ "        FROM verse_index "
+ "        WHERE id = COALESCE( "
+ "            (SELECT id FROM verse_index WHERE block_id = %1$lld AND word_in_block = %2$lld), "
+ "            (SELECT max(1, id - 1) FROM verse_index WHERE (block_id = %3$lld AND word_in_block > %4$lld) OR block_id > %5$lld), "
+ "            (SELECT id FROM verse_index ORDER BY id DESC) "
+ "            )", blockId, wordCountInBlock, blockId, wordCountInBlock, blockId);

            otArray<otSQLRow> rowsArray = mDb.CreateRowsArrayFromQueryNonVirtualized(queryString, null);

            if (rowsArray != null && rowsArray.Length() > 0)
            {
                otSQLRow row = rowsArray.GetAt(0);
                Int32 book = (Int32)row.GetValueAsIntegerForColumnAtIndex(0);
                Int32 chapter = (Int32)row.GetValueAsIntegerForColumnAtIndex(1);
                Int32 verse = (Int32)row.GetValueAsIntegerForColumnAtIndex(2);
                toReturn = new otVerseLocation(this.mProductId, book, chapter, verse, 0);
            }

            // release resources
            rowsArray = null;
            queryString = null;

            return toReturn;
        }

        /// <summary>
        /// Returns the verse at or after the word position, using the spine of the block enclosing
        /// it. Returns null when there is no enclosing block. Unlike GetVerseAtWordLocation, there
        /// is no fallback to an earlier verse.
        /// </summary>
        public virtual otVerseLocation GetWholeVerseFromWordLocation(otEPubWordLocation loc)
        {
            Int64 blockId = loc.GetBlockId();
            Int64 wordCountInBlock = loc.GetWordCountInBlock();

            otEPubBlockElement block = loc.GetEnclosingBlock();

            if (block == null)
            {
                return null;
            }

            otString spineId = block.GetSpineId();

            // The spine filter sits on the outer query. If the inner LIMIT 1 pick belongs to
            // another spine, no row comes back and null is returned.
            otString queryString = otString.CreateStringWithFormat("        SELECT book, chapter, verse "
+ "        FROM verse_index "
+ "        WHERE id = (SELECT id "
+ "            FROM verse_index "
+ "            WHERE ((block_id = %1$lld AND word_in_block >= %2$lld) OR block_id > %3$lld) "
+ "            LIMIT 1) AND spine_id = '%4$@'", blockId, wordCountInBlock, blockId, EscapeSqlLiteral(spineId.ToPlatformString()));

            otVerseLocation toReturn = null;

            otArray<otSQLRow> rowsArray = mDb.CreateRowsArrayFromQueryNonVirtualized(queryString, null);

            if (rowsArray != null && rowsArray.Length() > 0)
            {
                otSQLRow row = rowsArray.GetAt(0);
                Int32 book = (Int32)row.GetValueAsIntegerForColumnAtIndex(0);
                Int32 chapter = (Int32)row.GetValueAsIntegerForColumnAtIndex(1);
                Int32 verse = (Int32)row.GetValueAsIntegerForColumnAtIndex(2);

                toReturn = new otVerseLocation(mProductId, book, chapter, verse, 0);
            }

            // release resources
            queryString = null;
            rowsArray = null;

            return toReturn;

        }

        /// <summary>
        /// Same three-step COALESCE as the word-location lookup, applied to the packed file
        /// position: the exact row, else id - 1 of a later row, else a row from the final subquery.
        /// For example, if a position lies between rows starting at ids 80 and 81 and the subquery
        /// returns 81, the verse of row 80 is returned.
        /// </summary>
        public virtual otVerseLocation GetVerseAtEPubLocation(otEPubLocation loc)
        {
            if (loc == null)
            {
                return null;
            }

            otVerseLocation toReturn = null;

            Int64 packedPos = loc.GetPackedFileIndexOffsetLocation();

            // No lower bound is applied to id - 1 here, so when the first later row has id 1 the
            // outer query looks for id 0.
            otString queryString = otString.CreateStringWithFormat("        SELECT book, chapter, verse "
                + "        FROM verse_index "
                + "        WHERE id = COALESCE( "
                + "            (SELECT id FROM verse_index WHERE file_io_location = %1$lld), "
                + "            (SELECT id - 1 FROM verse_index WHERE file_io_location > %2$lld), "
                + "            (SELECT id FROM verse_index ORDER BY id DESC) "
                + "            )", packedPos, packedPos);

            otArray<otSQLRow> rowsArray = mDb.CreateRowsArrayFromQueryNonVirtualized(queryString, null);

            if (rowsArray != null && rowsArray.Length() > 0)
            {
                otSQLRow row = rowsArray.GetAt(0);

                Int32 bookForLoop = (Int32)row.GetValueAsIntegerForColumnAtIndex(0);
                Int32 chapterForLoop = (Int32)row.GetValueAsIntegerForColumnAtIndex(1);
                Int32 verseForLoop = (Int32)row.GetValueAsIntegerForColumnAtIndex(2);
                toReturn = new otVerseLocation(mProductId, bookForLoop, chapterForLoop, verseForLoop, 0);
            }

            // release resources
            rowsArray = null;
            queryString = null;

            return toReturn;
        }

        /// <summary>
        /// Reads one verse_index row by id and looks up its columns by name because the query
        /// selects *. Returns null when the id is absent.
        /// </summary>
        public virtual otVerseLocation GetVerseFromRowId(Int64 rowId)
        {
            otVerseLocation toReturn = null;

            otString queryString = otString.StringWithFormat("SELECT * FROM verse_index WHERE id = %1$lli", rowId);
            ISQLCursor cursor = mDb.CreateCursorFromQuery(queryString);
            if (cursor != null && cursor.First())
            {
                Int32 bookCol = cursor.GetColumnIndex("book");
                Int32 bookForLoop = (Int32)cursor.GetInt64AtCol(bookCol);
                Int32 chapterCol = cursor.GetColumnIndex("chapter");
                Int32 chapterForLoop = (Int32)cursor.GetInt64AtCol(chapterCol);
                Int32 verseCol = cursor.GetColumnIndex("verse");
                Int32 verseForLoop = (Int32)cursor.GetInt64AtCol(verseCol);

                toReturn = new otVerseLocation(mProductId, bookForLoop, chapterForLoop, verseForLoop, 0);
            }

            // release resources
            cursor = null;

            return toReturn;
        }

        public virtual otEPubWordLocation GetWordLocationAtVerse(otVerseLocation verse)
        {
            otString spineId = otString.StringWithWChars("main");

            otEPubWordLocation loc = GetWordLocationAtVerse(verse, spineId);

            // release resources
            spineId = null;

            return loc;
        }

        /// <summary>
        /// Returns the exact block/word start of a verse in the given spine, or null when the verse
        /// is absent. Only the first row is used.
        /// </summary>
        public virtual otEPubWordLocation GetWordLocationAtVerse(otVerseLocation verse, otString spineId)
        {
            otString statment = otString.StringWithFormat("                                                   SELECT block_id, word_in_block "
                                                   + "                                                   FROM verse_index "
                                                   + "                                                   WHERE spine_id = '%1$@' AND book = %2$d AND chapter = %3$d AND verse = %4$d",
                                         EscapeSqlLiteral(spineId.ToPlatformString()), verse.GetBook(), verse.GetChapter(), verse.GetVerse());

            otEPubWordLocation toReturn = null;

            ISQLCursor result = mDb.CreateCursorFromQuery(statment);
            if (result != null && result.Next())
            {

                Int64 blockId = result.GetInt64AtCol(0);
                Int64 wordCount = result.GetInt64AtCol(1);
                toReturn = otEPubWordLocation.CreateWithBlockIdAndWordCount(mProductId, blockId, wordCount);
            }

            // release resources
            result = null;
            statment = null;

            return toReturn;
        }

        #region Private members
        /// <summary>
        /// Cached first book for the "main" spine. Any value of 0 or less means nothing is cached.
        /// </summary>
        private Int32 mFirstBookInBible;
        private Int64 mProductId; // this is sometimes needed
        /// <summary>
        /// 1 when book_index is absent and 2 when it exists; set once in the constructor.
        /// </summary>
        private Int32 mIndexFormatVersion;

        /// <summary>
        /// When true, version 2 queries order books, chapters and verses by row id or number
        /// instead of by file position.
        /// </summary>
        private Boolean mUseCanonicalSortOrderForBibleInfoLocation;
        /// <summary>
        /// Set once the canonical flag has been read from the library, whether or not a resource
        /// was found.
        /// </summary>
        private Boolean mUseCanonicalSet;
        /// <summary>
        /// "main" book numbers, filled on the first GetAllBookNumbers() call and then returned to
        /// every caller.
        /// </summary>
        private IArray<Int64> mAllBooksCache;

        /// The Sqlite database containing the local Bible data.
        private otSQLDatabase mDb;

        /// <summary>
        /// cached topLevelBooks arrays, useful for doing things like enumerating a
        /// Bible. lazily initialized.
        /// key = spine id
        /// value = array of otEPubBibleInfoLocations
        /// </summary>
        private otDictionary mTopLevelBooks;

        /// cached lists, lazy loaded
        private otArray<otString> mAllBookNames;
        private otArray<otString> mBibleBookNames;
        private otArray<otString> mSybeTorNames;
        private otArray<otString> mNTBookNames;
        private otArray<otString> mApocryphaBookNames;
        /// <summary>
        /// Abbreviated variants, built and cached separately from the full names.
        /// </summary>
        private otArray<otString> mAllBookNamesAbbr;
        private otArray<otString> mBibleBookNamesAbbr;
        private otArray<otString> mSybeTorNamesAbbr;
        private otArray<otString> mNTBookNamesAbbr;
        private otArray<otString> mApocryphaBookNamesAbbr;

        /// for lazy loading, and other operations on me, eh?
        private otThreadMutex mLock;

        #endregion Private members
	}
}
