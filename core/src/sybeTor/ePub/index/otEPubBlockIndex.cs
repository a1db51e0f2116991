/*
 * Answers position and word-count questions about an EPUB's blocks using the block_index table of
 * a SQL database. The database is opened over a storage file in the constructor and closed by the
 * finalizer. Most single-block lookups build a SELECT of the same eight columns and pass it to
 * ExecuteStandardSelect, which turns the first row into an otEPubBlockElement tagged with the
 * product id given at construction. Word-count methods combine SUM queries over num_words_in_block
 * with per-block counts fetched through GetBlockWithBlockId. Several methods map a file index to
 * the range of file_io_location values whose high 32 bits hold that index.
 */
using core.deprecated.dortaRia.common;
using core.sybeTor.ePub.util;
using core.sybeTor.location;
using core.otData.sql;
using core.talleVia.exception;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.util;
using System;

namespace core.sybeTor.ePub.index
{
    internal class otEPubBlockIndex : core.talleVia.prideDexs.otObject
    {
        /// <summary>
        /// Copied into every element and location built here, and compared with word locations'
        /// product ids so that locations from another product are rejected.
        /// </summary>
        private long mProductId;
        /// <summary>
        /// Opened in the constructor; methods that check it for null return -1 or null, while
        /// others call it directly.
        /// </summary>
        private core.otData.sql.otSQLDatabase mDb;
        private void convHelper()
        {
        }
        /// <summary>
        /// Doubles each occurrence of the given quote character so the value can sit inside a
        /// literal delimited by that character, e.g. O'Neil with a single quote becomes O''Neil;
        /// null stays null. Callers pass the quote that matches their literal: single for '...' and
        /// double for "...".
        /// </summary>
        private static string EscapeSqlLiteral(string value, char quote)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace(quote.ToString(), new string(quote, 2));
        }
        /// <summary>
        /// Creates a UTF-8 database and opens the file; any nonzero result from Open throws, so a
        /// constructed instance holds an open database.
        /// </summary>
        public otEPubBlockIndex(IStorageFile file, long productId)
        {
            mProductId = productId;
            mDb = core.otData.sql.otSQLDatabase.Create(otEnum.TextEncodingType.Encoding_UTF_8);
            int openResult = mDb.Open(file, 1);
            if (openResult != 0)
            {
                throw new core.talleVia.exception.otException("Could not open block index database!");
            }
        }
        /// <summary>
        /// Closes the database when the object is finalized; no other method in this class closes
        /// it.
        /// </summary>
        ~otEPubBlockIndex()
        {
            mDb.Close();
        }
        /// <summary>
        /// Finds the nearest block in the same spine, other than the given one, whose key is
        /// nonzero. One subquery takes the largest lower id and the other takes the smallest higher
        /// id. The outer ORDER BY distance, id DESC picks the closer one and prefers the higher id
        /// on a tie, e.g. block 10 with candidates 8 and 12 (distance 2 each) returns 12. The
        /// result is null when neither side has a candidate.
        /// </summary>
        public virtual otEPubBlockElement GetClosestBlockElementWithValidWordHashAndCount(otEPubBlockElement block)
        {
            otString prefix = null;
            otMutableString query = otMutableString.CreateMutableString();
            query.Append("SELECT id, key, dom, file_io_location, num_words_in_block, num_words_before_block, column_break, spine_id, abs(id - ", -1);
            query.AppendInt64(block.GetBlockId());
            query.Append(") as distance FROM block_index ", -1);
            query.Append("WHERE id = (SELECT id FROM block_index WHERE ", -1);
            // prefix captures the select list, the distance column and the opening of the
            // subquery, so the second half of the UNION repeats them exactly and both rows have
            // matching columns.
            prefix = query.ToOTString();
            query.Append("id < ", -1);
            query.AppendInt64(block.GetBlockId());
            query.Append(" AND key != 0 AND spine_id = '", -1);
            query.Append(EscapeSqlLiteral((string)block.GetSpineId(), '\''), -1);
            query.Append("' ORDER BY id DESC LIMIT 1) ", -1);
            query.Append(" UNION ", -1);
            query.Append((string)prefix, -1);
            query.Append("id > ", -1);
            query.AppendInt64(block.GetBlockId());
            query.Append(" AND key != 0 AND spine_id = '", -1);
            query.Append(EscapeSqlLiteral((string)block.GetSpineId(), '\''), -1);
            query.Append("' ORDER BY id ASC LIMIT 1) ", -1);
            query.Append("ORDER BY distance, id DESC LIMIT 1", -1);
            otString queryString = query.ToOTString();
            return this.ExecuteStandardSelect(queryString, null);
        }
        public virtual otEPubBlockElement GetFirstBlockInFileIndex(long fileIndex)
        {
            // Shift binds tighter than & and |, so rangeStart is fileIndex moved into bit 32 and
            // up with the sign bit cleared, and rangeEnd also sets all 32 low bits. E.g. fileIndex
            // 3 gives 12884901888 to 17179869183, covering every location in that file.
            long rangeStart = 9223372032559808512L & fileIndex << 32;
            long rangeEnd = 9223372036854775807L & fileIndex << 32 | 4294967295L;
            // Takes the block with the lowest file_io_location in the range, or returns null when
            // the file has no blocks.
            otString query = otString.StringWithFormat("SELECT id, key, dom, file_io_location, num_words_in_block, num_words_before_block, column_break, spine_id                      FROM block_index                      WHERE (file_io_location BETWEEN %1$lld AND %2$lld)                      ORDER BY file_io_location                      LIMIT 1", new object[]
					{
						rangeStart,
						rangeEnd
					});
            return this.ExecuteStandardSelect(query, null);
        }
        public virtual otArray<otInt64> GetAllBlocksInFileIndex(long fileIndex)
        {
            long rangeStart = 9223372032559808512L & fileIndex << 32;
            long rangeEnd = 9223372036854775807L & fileIndex << 32 | 4294967295L;
            core.otData.sql.otSQLDatabase dballock = this.mDb;
            if (dballock != null)
            {
                // Only ids are read, each boxed as otInt64; a null cursor yields an empty array,
                // and null is returned only when there is no database.
                otString query = otString.CreateStringWithFormat("SELECT id FROM block_index WHERE file_io_location BETWEEN %1$lli AND %2$lli", new object[]
							{
								rangeStart,
								rangeEnd
							});
                otMutableArray<core.talleVia.types.otInt64> arr = new otMutableArray<core.talleVia.types.otInt64>();
                core.otData.sql.ISQLCursor result = dballock.CreateCursorFromQuery(query);
                query = null;
                while (result != null && result.Next())
                {
                    long blockId = result.GetInt64AtCol(0);
                    core.talleVia.types.otInt64 boxedId = new core.talleVia.types.otInt64(blockId);
                    arr.Append(boxedId);
                    boxedId = null;
                }
                return arr;
            }
            return null;
        }
        public virtual otEPubBlockElement GetBlockWithBlockId(long blockId)
        {
            otString query = otString.StringWithFormat("        SELECT id, key, dom, file_io_location, num_words_in_block, num_words_before_block, column_break, spine_id         FROM block_index         WHERE id = %1$lld", new object[]
			{
				blockId
			});
            return this.ExecuteStandardSelect(query, null);
        }
        public virtual otEPubBlockElement GetBlockWithHash(otString hash)
        {
            // The hash is compared with key as a single-quoted string literal after its single
            // quotes are escaped.
            otString query = otString.StringWithFormat("        SELECT id, key, dom, file_io_location, num_words_in_block, num_words_before_block, column_break, spine_id         FROM block_index         WHERE key = '%1$@'", new object[]
			{
				EscapeSqlLiteral(hash.ToPlatformString(), '\'')
			});
            return this.ExecuteStandardSelect(query, null);
        }
        public virtual otEPubBlockElement GetEnclosingBlockForEPubLocation(otEPubLocation loc)
        {
            long fileIndexInSpine = loc.GetFileIndexInSpine();
            long packedFileIndexOffsetLocation = loc.GetPackedFileIndexOffsetLocation();
            // Uses the same bounds as GetFirstBlockInFileIndex; the packed location itself serves
            // as the upper bound of the first subquery.
            long rangeStart = 9223372032559808512L & fileIndexInSpine << 32;
            long rangeEnd = 9223372036854775807L & fileIndexInSpine << 32 | 4294967295L;
            // COALESCE picks the last block that starts at or before the location within its file.
            // If there is none, it falls back to the first block of that file, and the result is
            // null when the file has no blocks.
            otString query = otString.StringWithFormat("         SELECT id, key, dom, file_io_location, num_words_in_block, num_words_before_block, column_break, spine_id         FROM block_index         WHERE id = COALESCE(             (SELECT b2.id                 FROM block_index b2                 WHERE b2.file_io_location BETWEEN %1$lli AND %2$lli                 ORDER BY b2.file_io_location DESC                 LIMIT 1),             (SELECT b3.id                 FROM block_index b3                 WHERE b3.file_io_location BETWEEN %3$lli AND %4$lli                 ORDER BY b3.file_io_location                 LIMIT 1)         )     ", new object[]
					{
						rangeStart,
						packedFileIndexOffsetLocation,
						rangeStart,
						rangeEnd
					});
            return this.ExecuteStandardSelect(query, null);
        }
        /// <summary>
        /// Returns null for a null block. Candidates are limited to the same spine, and the spine
        /// id is escaped for double quotes because the literal is written in double quotes.
        /// </summary>
        public virtual otEPubBlockElement GetNextBlock(otEPubBlockElement block)
        {
            if (block == null)
            {
                return null;
            }
            long blockId = block.GetBlockId();
            string spineId = EscapeSqlLiteral(block.GetSpineId().ToPlatformString(), '"');
            otString query = otString.StringWithFormat("        SELECT id, key, dom, file_io_location, num_words_in_block, num_words_before_block, column_break, spine_id         FROM block_index         WHERE id > %1$lli AND spine_id = \"%2$@\"         LIMIT 1     ", new object[]
			{
				blockId,
				spineId
			});
            return this.ExecuteStandardSelect(query, null);
        }
        public virtual otEPubBlockElement GetPreviousBlock(otEPubBlockElement block)
        {
            if (block == null)
            {
                return null;
            }
            long blockId = block.GetBlockId();
            string spineId = EscapeSqlLiteral(block.GetSpineId().ToPlatformString(), '"');
            // ORDER BY id DESC puts the nearest lower id in the same spine first.
            otString query = otString.StringWithFormat("        SELECT id, key, dom, file_io_location, num_words_in_block, num_words_before_block, column_break, spine_id         FROM block_index         WHERE id < %1$lli AND spine_id = \"%2$@\" ORDER BY id DESC         LIMIT 1         ", new object[]
			{
				blockId,
				spineId
			});
            return this.ExecuteStandardSelect(query, null);
        }
        /// <summary>
        /// Finds the block reached after numberWords more words within the same spine. The target
        /// is the block's num_words_before_block plus numberWords, and the first scalar subquery
        /// takes the block with the smallest num_words_before_block at or past it. If the spine
        /// runs out first, coalesce falls back to the spine's highest id. E.g. 100 words before and
        /// numberWords 500 asks for the first block with at least 600 words before it.
        /// </summary>
        public virtual otEPubBlockElement GetSectionEndFromBlock(otEPubBlockElement block, long numberWords)
        {
            string spineId = EscapeSqlLiteral(block.GetSpineId().ToPlatformString(), '\'');
            long targetWords = block.GetNumWordsBeforeBlock() + numberWords;
            otString query = otString.StringWithFormat("        SELECT id, key, dom, file_io_location, num_words_in_block, num_words_before_block, column_break, spine_id         FROM block_index         WHERE id = coalesce(             (SELECT id              FROM block_index              WHERE spine_id = '%1$@' AND num_words_before_block >= %2$lli              ORDER BY num_words_before_block)             ,             (SELECT id              FROM block_index              WHERE spine_id = '%3$@'              ORDER BY id DESC))", new object[]
					{
						spineId,
						targetWords,
						spineId
					});
            return this.ExecuteStandardSelect(query, null);
        }
        public virtual otEPubBlockElement GetSectionStartFromBlock(otEPubBlockElement block, long numberWords)
        {
            string spineId = EscapeSqlLiteral(block.GetSpineId().ToPlatformString(), '\'');
            long blockId = block.GetBlockId();
            // Clamped at zero so that a window longer than the text before the block targets the
            // spine start; e.g. 300 words before and numberWords 500 gives -200, then 0.
            long targetWords = block.GetNumWordsBeforeBlock() - numberWords;
            if (targetWords < 0L)
            {
                targetWords = 0L;
            }
            // Takes the block, at or before the given id, with the largest num_words_before_block
            // not above the target; if there is none, it falls back to the spine's lowest id.
            otString query = otString.StringWithFormat("        SELECT id, key, dom, file_io_location, num_words_in_block, num_words_before_block, column_break, spine_id         FROM block_index         WHERE id = coalesce(             (SELECT id              FROM block_index              WHERE spine_id = '%1$@' AND num_words_before_block <= %2$lli AND id <= %3$lli              ORDER BY num_words_before_block DESC)             ,             (SELECT id              FROM block_index              WHERE spine_id = '%4$@'              ORDER BY id))", new object[]
					{
						spineId,
						targetWords,
						blockId,
						spineId
					});
            return this.ExecuteStandardSelect(query, null);
        }
        /// <summary>
        /// Both bounds are inclusive and results come back in id order; null rows are skipped and a
        /// null result set gives an empty array. Rows are mapped exactly as in
        /// ExecuteStandardSelect, so the two must change together.
        /// </summary>
        public virtual otArray<otEPubBlockElement> GetBlocksBetween(long first, long last)
        {
            otMutableArray<otEPubBlockElement> blocks = new otMutableArray<otEPubBlockElement>();
            otString query = otString.StringWithFormat("        SELECT id, key, dom, file_io_location, num_words_in_block, num_words_before_block, column_break, spine_id         FROM block_index         WHERE id BETWEEN %1$lli AND %2$lli         ORDER BY id", new object[]
			{
				first,
				last
			});
            otArray<core.otData.sql.otSQLRow> rows = this.mDb.CreateRowsArrayFromQueryNonVirtualized(query, (otSQLArgs)null);
            if (rows != null)
            {
                int count = rows.Length();
                for (int i = 0; i < count; i++)
                {
                    core.otData.sql.otSQLRow row = rows.GetAt(i);
                    if (row != null)
                    {
                        long id = row.GetValueAsIntegerForColumnAtIndex(0);
                        otString key = row.GetValueAsStringForColumnAtIndex(1);
                        otString dom = row.GetValueAsStringForColumnAtIndex(2);
                        long fileIoLocation = row.GetValueAsIntegerForColumnAtIndex(3);
                        long numWordsInBlock = row.GetValueAsIntegerForColumnAtIndex(4);
                        long numWordsBeforeBlock = row.GetValueAsIntegerForColumnAtIndex(5);
                        long columnBreak = row.GetValueAsIntegerForColumnAtIndex(6);
                        otString spineId = row.GetValueAsStringForColumnAtIndex(7);
                        otEPubBlockElement element = new otEPubBlockElement(id, key, dom, this.mProductId, fileIoLocation, numWordsInBlock, numWordsBeforeBlock, -1L, columnBreak != 0L, spineId);
                        blocks.Append(element);
                        element = null;
                    }
                }
                rows = null;
            }
            return blocks;
        }
        public virtual otEPubBlockElement GetFirstBlockInSpine(otString spine)
        {
            otString query = otString.StringWithFormat("                                                    SELECT id, key, dom, file_io_location, num_words_in_block, num_words_before_block, column_break, spine_id                                                     FROM block_index                                                     WHERE spine_id = \"%1$@\" ORDER BY id ASC LIMIT 1", new object[]
					{
						EscapeSqlLiteral(spine.ToPlatformString(), '"')
					});
            return this.ExecuteStandardSelect(query, null);
        }
        /// <summary>
        /// Shared mapper for the single-block queries. The select list must keep the column order
        /// id, key, dom, file_io_location, num_words_in_block, num_words_before_block,
        /// column_break, spine_id, because values are read by index. Only the first row is used,
        /// and a null database or null result gives null.
        /// </summary>
        private otEPubBlockElement ExecuteStandardSelect(otString query, otSQLArgs args)
        {
            otEPubBlockElement result = null;
            core.otData.sql.otSQLDatabase db = this.mDb;
            if (db == null)
            {
                return null;
            }
            otArray<core.otData.sql.otSQLRow> rows = db.CreateResultsArrayFromQuery(query, args);
            if (rows == null)
            {
                return null;
            }
            otSQLRow row = rows.GetAt(0L);
            if (row != null)
            {
                long id = row.GetValueAsIntegerForColumnAtIndex(0);
                otString key = row.GetValueAsStringForColumnAtIndex(1);
                otString dom = row.GetValueAsStringForColumnAtIndex(2);
                long fileIoLocation = row.GetValueAsIntegerForColumnAtIndex(3);
                long numWordsInBlock = row.GetValueAsIntegerForColumnAtIndex(4);
                long numWordsBeforeBlock = row.GetValueAsIntegerForColumnAtIndex(5);
                long columnBreak = row.GetValueAsIntegerForColumnAtIndex(6);
                otString spineId = row.GetValueAsStringForColumnAtIndex(7);
                // -1 fills the constructor slot between the before-count and the column-break
                // flag, and any nonzero column_break becomes true.
                result = new otEPubBlockElement(id, key, dom, this.mProductId, fileIoLocation, numWordsInBlock, numWordsBeforeBlock, -1L, columnBreak != 0L, spineId);
            }
            rows = null;
            return result;
        }
        /// <summary>
        /// Returns -1 when either location is null or belongs to another product. When start comes
        /// before end, the result adds the words in the blocks strictly between them, the end
        /// location's count within its block (negative treated as 0), and what remains of the start
        /// block after its count. E.g. start block 5 at word 3 of 10, end block 8 at word 4, and
        /// blocks 6 and 7 totalling 20 give 20 + 4 + 7 = 31.
        /// </summary>
        public virtual long GetNumWordsBetweenWordLocations(otEPubWordLocation startLoc, otEPubWordLocation endLoc)
        {
            long result = -1L;
            if (startLoc != null && endLoc != null)
            {
                if (startLoc.GetProductId() == this.mProductId && endLoc.GetProductId() == this.mProductId)
                {
                    if (startLoc.GetBlockId() < endLoc.GetBlockId())
                    {
                        long wordsBetween = 0L;
                        core.otData.sql.otSQLDatabase db = this.mDb;
                        if (db != null)
                        {
                            otString query = otString.CreateStringWithFormat("SELECT SUM(num_words_in_block) FROM block_index WHERE id > %lli and id < %lli", new object[]
								{
									startLoc.GetBlockId(),
									endLoc.GetBlockId()
								});
                            core.otData.sql.ISQLCursor cursor = db.CreateCursorFromQuery(query);
                            if (cursor != null && cursor.First())
                            {
                                wordsBetween = cursor.GetInt64AtCol(0);
                            }
                            cursor = null;
                            query = null;
                        }
                        long wordsInEndBlock = endLoc.GetWordCountInBlock();
                        if (wordsInEndBlock < 0L)
                        {
                            wordsInEndBlock = 0L;
                        }
                        long wordsInStartBlock = 0L;
                        otEPubBlockElement startBlock = this.GetBlockWithBlockId(startLoc.GetBlockId());
                        if (startBlock != null)
                        {
                            wordsInStartBlock = startBlock.GetNumWordsInBlock() - startLoc.GetWordCountInBlock();
                        }
                        else
                        {
                            // If the start block is missing, a warning is logged and that block
                            // adds nothing, so the result still sums the other two parts.
                            core.talleVia.logging.otLogger.Instance().LogWarning(core.talleVia.types.otStringExtensions.PrintF("Failed to get block element for ID %lli in product %lli", new object[]
								{
									startLoc.GetBlockId(),
									startLoc.GetProductId()
								}));
                        }
                        result = wordsBetween + wordsInEndBlock + wordsInStartBlock;
                    }
                    else
                    {
                        // The same block gives the plain difference of counts, which is negative
                        // when end precedes start; an end block before the start block gives 0.
                        if (startLoc.GetBlockId() == endLoc.GetBlockId())
                        {
                            return endLoc.GetWordCountInBlock() - startLoc.GetWordCountInBlock();
                        }
                        return 0L;
                    }
                }
            }
            return result;
        }
        public virtual otEPubWordLocation GetLocationDistanceAfterLocation(otEPubWordLocation startLoc, long wordsAfter)
        {
            otEPubWordLocation result = null;
            if (startLoc != null)
            {
                // A start block id that is not in the index gives null.
                otEPubBlockElement startBlock = this.GetBlockWithBlockId(startLoc.GetBlockId());
                if (startBlock == null)
                {
                    return null;
                }
                // The start offset is the start block's num_words_before_block plus the start's
                // word count. The query picks the highest-id block whose num_words_before_block is
                // below offset + wordsAfter, which is the block where the target word falls.
                otString query = otString.CreateStringWithFormat("SELECT id, num_words_in_block, num_words_before_block FROM block_index                                                           WHERE (num_words_before_block - (%lli + %lli)) < %lli ORDER BY id DESC LIMIT 1", new object[]
				{
					startBlock.GetNumWordsBeforeBlock(),
					startLoc.GetWordCountInBlock(),
					wordsAfter
				});
                core.otData.sql.ISQLCursor cursor = this.mDb.CreateCursorFromQuery(query);
                if (cursor != null && cursor.First())
                {
                    long blockId = cursor.GetInt64AtCol(0);
                    cursor.GetInt64AtCol(1);
                    long numWordsBeforeBlock = cursor.GetInt64AtCol(2);
                    // wordCount is how far into that block the target lies. E.g. a start block
                    // with 100 words before, start word 5 and wordsAfter 50 give offset 105. The
                    // block with 150 before qualifies (45 < 50), so the result is word 5 of that
                    // block.
                    long wordsToBlock = numWordsBeforeBlock - (startBlock.GetNumWordsBeforeBlock() + startLoc.GetWordCountInBlock());
                    long wordCount = wordsAfter - wordsToBlock;
                    result = otEPubWordLocation.CreateWithBlockIdAndWordCount(this.mProductId, blockId, wordCount);
                }
                query = null;
                cursor = null;
            }
            return result;
        }
        /// <summary>
        /// Returns -1 for a null location, another product's location, no database, or a start
        /// block missing from the index (which also logs a warning). Otherwise it adds the summed
        /// words of later blocks in the same spine to the words remaining in the start block.
        /// </summary>
        public virtual long GetNumWordsAfterWordLocation(otEPubWordLocation startLoc)
        {
            long result = -1L;
            if (startLoc != null && startLoc.GetProductId() == this.mProductId)
            {
                long wordsAfterBlock = 0L;
                core.otData.sql.otSQLDatabase db = this.mDb;
                if (db != null)
                {
                    otEPubBlockElement startBlock = this.GetBlockWithBlockId(startLoc.GetBlockId());
                    if (startBlock != null)
                    {
                        otString spineId = startBlock.GetSpineId();
                        // Values are bound as parameters here rather than formatted into the text,
                        // so no escaping is needed.
                        otString query = otString.CreateString("SELECT SUM(num_words_in_block) FROM block_index WHERE id > ? AND spine_id = ?");
                        core.otData.sql.otSQLArgs queryArgs = core.otData.sql.otSQLArgs.CreateSQLArgsWithInt64(startLoc.GetBlockId());
                        queryArgs.AddString(spineId);
                        core.otData.sql.ISQLCursor cursor = db.CreateCursorFromQueryWithBindArgs(query, queryArgs);
                        if (cursor != null && cursor.First())
                        {
                            wordsAfterBlock = cursor.GetInt64AtCol(0);
                        }
                        cursor = null;
                        query = null;
                        queryArgs = null;
                        long wordsLeftInBlock = startBlock.GetNumWordsInBlock() - startLoc.GetWordCountInBlock();
                        result = wordsAfterBlock + wordsLeftInBlock;
                    }
                    else
                    {
                        core.talleVia.logging.otLogger.Instance().LogWarning(core.talleVia.types.otStringExtensions.PrintF("Failed to get block element for ID %lli in product %lli", new object[]
							{
								startLoc.GetBlockId(),
								startLoc.GetProductId()
							}));
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Sums num_words_in_block over all blocks; returns -1 when there is no database or no row.
        /// </summary>
        public virtual long GetTotalWordCount()
        {
            long result = -1L;
            core.otData.sql.otSQLDatabase db = this.mDb;
            if (db != null)
            {
                core.otData.sql.ISQLCursor cursor = db.CreateCursorFromQuery("SELECT SUM(num_words_in_block) FROM block_index");
                if (cursor != null && cursor.First())
                {
                    result = cursor.GetInt64AtCol(0);
                }
                cursor = null;
            }
            return result;
        }
        /// <summary>
        /// Reads num_search_words_in_block, a column not among the eight mapped into elements;
        /// returns -1 when the block has no row or there is no database.
        /// </summary>
        public virtual long GetNumSearchWordsInBlock(otEPubBlockElement block)
        {
            long result = -1L;
            otString query = otString.CreateStringWithFormat("SELECT num_search_words_in_block FROM block_index WHERE id=%1$lld", new object[]
				{
					block.GetBlockId()
				});
            core.otData.sql.otSQLDatabase db = this.mDb;
            if (db != null)
            {
                otArray<core.otData.sql.otSQLRow> rows = db.CreateResultsArrayFromQuery(query, (otSQLArgs)null);
                if (rows != null && rows.Length() > 0)
                {
                    otSQLRow row = rows.GetAt(0L);
                    if (row != null)
                    {
                        result = row.GetValueAsIntegerForColumnAtIndex(0);
                    }
                }
                rows = null;
            }
            query = null;
            return result;
        }
        /// <summary>
        /// Returns one range from the lowest to the highest block id in the given spine. The
        /// minimum comes from the outer aggregate and the maximum from a scalar subquery on the
        /// same row, both with the spine escaped for single quotes. The result is null when there
        /// is no database or no first row.
        /// </summary>
        public virtual core.talleVia.util.otExtendedRange GetBlockRange(string spine_id)
        {
            otExtendedRange result = null;
            core.otData.sql.otSQLDatabase db = this.mDb;
            if (db != null)
            {
                string escapedSpineId = EscapeSqlLiteral(spine_id, '\'');
                otString query = otString.CreateStringWithFormat("             SELECT min(id), (SELECT max(id) FROM block_index WHERE spine_id='%1$@')             FROM block_index             WHERE spine_id='%2$@'", new object[]
					{
						escapedSpineId,
						escapedSpineId
					});
                core.otData.sql.ISQLCursor cursor = db.CreateCursorFromQuery(query);
                if (cursor != null && cursor.First())
                {
                    long maxId = cursor.GetInt64AtCol(1);
                    long minId = cursor.GetInt64AtCol(0);
                    result = new otExtendedRange(minId, maxId);
                }
                cursor = null;
                query = null;
            }
            return result;
        }
    }
}
