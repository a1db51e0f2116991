/*
 * Answers table-of-contents queries against a toc_index SQL table opened read-only at
 * construction: children of an entry, a single entry, the entry containing a word position, where
 * an entry ends, and the title for a file position. ExecuteQuery turns rows into otEPubNavDataItem
 * objects, reading the first seven columns by position and the word columns by name. Word-based
 * queries depend on mHasWordData, set once by probing for a block_id column; without it they
 * return null or -1. Rows with a negative file_index are excluded by every query passed to
 * ExecuteQuery and by the title lookups.
 */
using core.otData;
using core.otData.sql;
using core.talleVia.exception;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.prideDexs;
using core.sybeTor.location;
using core.sybeTor.navigation;
using core.deprecated.dortaRia.common;

namespace core.sybeTor.ePub.index
{
    internal class otEPubTocIndex : otObject
    {
        protected otSQLDatabase mDb;
        protected long mProductId;
        /// <summary>
        /// True only when toc_index has a block_id column and at least one row, since the probe
        /// inspects a fetched row.
        /// </summary>
        protected bool mHasWordData;

        private void convHelper()
        {
        }

        public otEPubTocIndex(IStorageFile file, long productId)
        {
            mProductId = productId;
            mDb = otSQLDatabase.Create(deprecated.dortaRia.common.otEnum.TextEncodingType.Encoding_UTF_8);
            mHasWordData = false;

            if (mDb.Open(file, (int)otData.sql.OpenModeEnum.otOpenModeReadOnly) != 0)
            {
                throw new otException("could not open TocIndex database!");
            }

            // check for version of database with word ids
            ISQLCursor c = mDb.CreateCursorFromQuery("SELECT * FROM toc_index LIMIT 1");
            // An empty table leaves mHasWordData false even if the column exists.
            if (c != null && c.First())
            {
                mHasWordData = c.GetColumnIndex("block_id") >= 0;
            }
            c = null;
        }

        ~otEPubTocIndex()
        {
            mDb.Close();
        }

        /// <summary>
        /// -1 is used as the parent of top-level entries, as in isEmpty and GetTotalWordCount.
        /// </summary>
        public virtual otArray<otEPubNavDataItem> GetChildrenFromId(long id)
        {
            otMutableString statement = otMutableString.CreateMutableString(256);
            statement.Append("SELECT * FROM ", -1);
            statement.Append("toc_index WHERE parent_id = ", -1);
            statement.AppendInt64(id);
            statement.Append(" AND file_index >= 0", -1);
            otArray<otEPubNavDataItem> results = ExecuteQuery(statement);
            statement = null;
            return results;
        }

        public virtual otEPubNavDataItem GetItemFromId(long id)
        {
            otMutableString statement = otMutableString.CreateMutableStringWithFormat(
                "        SELECT *         FROM toc_index         WHERE id = %1$lli AND file_index >= 0     ", id);
            otArray<otEPubNavDataItem> results = ExecuteQuery(statement);
            statement = null;
            // validate data
            if (results != null && results.Length() > 0)
            {
                return results.GetAt(0);
            }
            return null;
        }

        public virtual otEPubNavDataItem GetContainingItemForWordLocation(otEPubWordLocation loc)
        {
            if (!mHasWordData)
            {
                return null;
            }

            // Picks the last entry starting at or before loc in (block_id, word_id) order, at any
            // depth. Example: loc at block 5, word 10 with entries starting at (4,90), (5,3) and
            // (5,12): (5,12) starts after loc and is excluded, and descending order picks (5,3).
            otMutableString statement = otMutableString.CreateMutableStringWithFormat(
                "        SELECT *         FROM toc_index         WHERE ((block_id = %lli AND word_id <= %lli) OR (block_id < %lli))             AND file_index >= 0         ORDER BY block_id DESC, word_id DESC LIMIT 1     ", loc.GetBlockId(), loc.GetWordCountInBlock(), loc.GetBlockId());
            otArray<otEPubNavDataItem> results = ExecuteQuery(statement);
            statement = null;
            // validate data
            if (results != null && results.Length() > 0)
            {
                return results.GetAt(0);
            }
            return null;
        }

        public virtual otEPubNavDataItem GetContainingChildForWordLocation(otEPubWordLocation loc, otEPubNavDataItem parent)
        {
            if (!mHasWordData)
            {
                return null;
            }

            // A parent whose end comes before loc can't contain it; a parent with no computable
            // end, such as the last entry, also returns null.
            if (parent != null)
            {
                // ensure this parent's word range will contain location first
                otEPubWordLocation parentEndLoc = GetEndLocationForItem(parent.getIndex());
                if (parentEndLoc == null || parentEndLoc.IsBefore(loc))
                {
                    return null;
                }
            }

            // A null parent searches the top-level entries through parent_id -1.
            otMutableString statement = otMutableString.CreateMutableStringWithFormat(
                "        SELECT *         FROM toc_index         WHERE ((block_id = %lli AND word_id <= %lli) OR (block_id < %lli))             AND parent_id = %lli AND file_index >= 0         ORDER BY block_id DESC, word_id DESC LIMIT 1     ", loc.GetBlockId(), loc.GetWordCountInBlock(), loc.GetBlockId(), (parent == null) ? -1 : parent.getIndex());
            otArray<otEPubNavDataItem> results = ExecuteQuery(statement);
            statement = null;
            // validate data
            if (results != null && results.Length() > 0)
            {
                return results.GetAt(0);
            }
            return null;
        }

        /// <summary>
        /// The end is the start of the next entry with a higher id, preferring a sibling (same
        /// parent_id) and otherwise the earliest by block and word. For item 7 with a child 8 and a
        /// sibling 9, item 9's start wins even if 8 starts earlier. Returns null when no higher id
        /// exists.
        /// </summary>
        public virtual otEPubWordLocation GetEndLocationForItem(long itemID)
        {
            if (!mHasWordData)
            {
                return null;
            }

            otEPubWordLocation retVal = null;

            // the end of this book is the next item in the toc that occurs after this one.
            // the logic here is to first look for nexts siblings via parent_id==parent_id
            // then, just return the first one available by depth.
            otString statement = otString.CreateStringWithFormat("SELECT block_id, word_id FROM toc_index WHERE id > %1$lli                                                       ORDER BY CASE WHEN parent_id = (SELECT parent_id FROM toc_index WHERE id = %2$lli) THEN 1 ELSE 0 END DESC, block_id ASC, word_id ASC LIMIT 1", itemID, itemID);
            ISQLCursor cursor = mDb.CreateCursorFromQuery(statement);
            statement = null;
            if (cursor != null && cursor.First())
            {
                long nextBlockID = cursor.GetInt64AtCol(0);
                long nextWordCount = cursor.GetInt64AtCol(1);

                retVal = otEPubWordLocation.CreateWithBlockIdAndWordCount(mProductId, nextBlockID, nextWordCount);
            }
            cursor = null;

            return retVal;
        }

        public virtual int GetChildrenCountFromId(long id)
        {
            int count = 0;
            // Uses the same filter as GetChildrenFromId, so the count matches that array's length.
            otString statement = otString.StringWithFormat("SELECT COUNT(*) FROM toc_index WHERE parent_id = %1$lli AND file_index >= 0", id);

            ISQLCursor cursor = mDb.CreateCursorFromQuery(statement);
            if (cursor != null && cursor.First())
            {
                count = (int)cursor.GetInt64AtCol(0);
            }
            cursor = null;

            return count;
        }

        /// <summary>
        /// Sums word_count over the top-level entries; -1 means the table has no word data.
        /// </summary>
        public virtual long GetTotalWordCount()
        {
            long wordCount = -1;
            if (mHasWordData)
            {
                ISQLCursor cursor = mDb.CreateCursorFromQuery("SELECT SUM(word_count) FROM toc_index WHERE parent_id = -1");
                if (cursor != null && cursor.First())
                {
                    wordCount = cursor.GetInt64AtCol(0);
                }
                cursor = null;
            }
            return wordCount;
        }

        /// <summary>
        /// Assumes column order 0 id, 1 level, 2 title, 3 file_index, 4 file_offset, 5 flag, 6
        /// anchor from SELECT *. All rows are read inside one transaction, ended after the loop.
        /// </summary>
        private otArray<otEPubNavDataItem> ExecuteQuery(otMutableString stmt)
        {
            otMutableArray<otEPubNavDataItem> array = new otMutableArray<otEPubNavDataItem>();

            mDb.BeginTransaction();
            ISQLCursor cursor = mDb.CreateCursorFromQuery(stmt.ToOTString());
            while (cursor != null && cursor.Next())
            {
                long index = cursor.GetInt64AtCol(0);
                long level = cursor.GetInt64AtCol(1);
                otString title = cursor.GetStringAtCol(2);
                if (title == null)
                {
                    // A null title becomes an empty string so each item still gets a title.
                    title = otString.StringWithWChars("");
                }
                long fileIndex = cursor.GetInt64AtCol(3);
                long fileOffset = cursor.GetInt64AtCol(4);
                // The flag is true when column 5 holds 0.
                bool flag = cursor.GetInt64AtCol(5) == 0;
                otString anchor = cursor.GetStringAtCol(6);

                otEPubLocation loc = otEPubLocation.CreateFromPhysicalLocation(mProductId, fileIndex, fileOffset);

                // The anchor becomes an attribute selector: id intro gives [id="intro"]; without
                // one, the enclosing block of the physical location gives, for block 42,
                // [data-block_id="42"].
                if (anchor != null)
                {
                    otString anchorAtt = otString.CreateStringWithFormat("[id=\"%1$@\"]", anchor.ToPlatformString());
                    loc.SetAnchor(anchorAtt);
                    anchorAtt = null;
                }
                else
                {
                    otString anchorAtt = otString.CreateStringWithFormat("[%1$@=\"%2$lld\"]", "data-block_id", loc.GetEnclosingBlock().GetBlockId());
                    loc.SetAnchor(anchorAtt);
                    anchorAtt = null;
                }
                long wordCount = 0;

                // this column may not always exist in the toc db
                int blockIdColIndex = cursor.GetColumnIndex("block_id");
                int wordIdColIndex = cursor.GetColumnIndex("word_id");
                int wordCountColIndex = cursor.GetColumnIndex("word_count");
                // All three word columns must be present; otherwise the item gets no word location
                // and a word count of 0.
                if (blockIdColIndex >= 0 && wordIdColIndex >= 0 && wordCountColIndex >= 0)
                {
                    long blockId = cursor.GetInt64AtCol(blockIdColIndex);
                    long wordId = cursor.GetInt64AtCol(wordIdColIndex);
                    otEPubWordLocation wLoc = otEPubWordLocation.CreateWithBlockIdAndWordCount(mProductId, blockId, wordId);
                    loc.SetWordLocation(wLoc);
                    wLoc = null;

                    wordCount = cursor.GetInt64AtCol(wordCountColIndex);
                }

                otEPubNavDataItem tocItem = new otEPubNavDataItem(loc, title.ToOTMutableString(), wordCount, index, level, flag);
                array.Append(tocItem);
                tocItem = null;
                loc = null;
            }
            mDb.EndTransaction();

            cursor = null;
            return array;
        }

        /// <summary>
        /// True when there are no top-level entries with a non-negative file_index.
        /// </summary>
        public virtual bool isEmpty()
        {
            bool empty = true;

            otArray<otEPubNavDataItem> results = GetChildrenFromId(-1);
            if (results.Length() != 0)
            {
                empty = false;
            }

            return empty;
        }

        public virtual bool HasWordData()
        {
            return mHasWordData;
        }

        /// <summary>
        /// Finds the last entry at or before the location in (file_index, file_offset) order, else
        /// falls back to the first entry. Example: file 3 offset 200 with entries at (2,0), (3,150)
        /// and (3,250) gives (3,150); file 0 offset 5 with the first entry at (1,0) falls back to
        /// (1,0).
        /// </summary>
        public virtual otMutableString GetTitleForPhysicalLocation(otEPubLocation location)
        {
            mDb.BeginTransaction();
            otMutableString results = null;

            // first check this file
            long fileIndex = location.GetFileIndexInSpine();
            long fileOffset = location.GetFileOffset();

            otSQLArgs args = new otSQLArgs();
            // Arguments bind to the ? marks in order: fileIndex for file_index <, fileIndex again
            // for ==, then fileOffset for <=.
            args.AddInt64(fileIndex);
            args.AddInt64(fileIndex);
            args.AddInt64(fileOffset);

            otString sql = otString.CreateString("SELECT title FROM toc_index WHERE " +
                                      "file_index >= 0 AND " +
                                      "(file_index < ? OR " +
                                      "(file_index == ? AND file_offset <= ?)) " +
                                      "ORDER BY file_index DESC, file_offset DESC LIMIT 1");
            otArray<otSQLRow> resultNodes = mDb.CreateResultsArrayFromQuery(sql, args);
            if (resultNodes != null && resultNodes.Length() > 0)
            {
                results = resultNodes.GetAt(0).GetValueAsStringForColumnAtIndex(0).ToOTMutableString();
            }
            args = null;
            sql = null;
            resultNodes = null;

            // otherwise check the first file
            if (results == null)
            {
                sql = otString.CreateString("SELECT title FROM toc_index WHERE file_index >= 0 ORDER BY file_index, file_offset LIMIT 1");
                resultNodes = mDb.CreateResultsArrayFromQuery(sql, null);
                if (resultNodes != null && resultNodes.Length() > 0)
                {
                    results = resultNodes.GetAt(0).GetValueAsStringForColumnAtIndex(0).ToOTMutableString();
                }
                sql = null;
                resultNodes = null;
            }
            mDb.EndTransaction();
            return results;
        }
    }
}
