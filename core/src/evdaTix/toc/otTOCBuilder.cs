/*
 * Builds a table-of-contents database for an EPUB. Entries from the navigation tree are stored as
 * rows in toc_index, with each row linked to its parent through parent_id. After the rows are
 * inserted, each row gets its child count, and then a word count taken from the block index.
 * Leaves are counted first, and parents are filled in level by level as their children complete.
 * Everything runs in one transaction on tocDB, and the database is closed at the end.
 */
using core.talleVia.types;
using core.otData.sql;
using core.sybeTor.ePub;
using core.sybeTor.ePub.index;
using core.sybeTor.navigation;
using core.sybeTor.location;

namespace core.evdaTix.toc {
    internal class otTOCBuilder {
		/// <summary>
		/// Closes tocDB before returning, so the caller cannot use the connection afterward. The
		/// steps must run in order: insert the rows, then count the children, then compute the
		/// lengths, because each step reads what the previous one wrote.
		/// </summary>
		public static void BuildTOCFromEPub(otEPubResource ePub, otSQLDatabase tocDB, otSQLDatabase anchorDB) {
			tocDB.SetAllowDatabaseChangeEvents(false);
			tocDB.BeginTransaction();
			
			// block_id, word_id and word_count are written and read below for the word counts.
			tocDB.ExecuteSchemaChange("CREATE TABLE toc_index(id INTEGER PRIMARY KEY, parent_id INTEGER, title VARCHAR, file_index INTEGER, file_offset INTEGER, num_children INTEGER, anchor TEXT, block_id INTEGER, word_id INTEGER, word_count INTEGER)");
			
			tocDB.ExecuteSchemaChange("CREATE INDEX parent_index ON toc_index (parent_id)");
			
			otEPubAnchorIndex anchorind = new otEPubAnchorIndex(anchorDB, ePub.GetProductId());
			
			// The EPUB3 navigation is tried first; the older navigation is used only when the
			// EPUB3 one yields null. With neither, only the empty table is created.
			IDocumentNavigationNode toc = otEPub3TOCNavigation.CreateEPub3TOCNavigation(ePub);
			if (toc == null)
				toc = otEPubTOCNavigation.CreateEPubTOCNavigation(ePub);
			
			if (toc != null) {
				// Top-level entries are stored with parent_id -1.
				AddTocLocationsFromControllerToIndex(toc, -1, tocDB, anchorind);
				SetTOCChildrenCounts(tocDB);
				ComputeTOCLengths(tocDB, ePub);
			}			
			
			toc = null;
			anchorind = null;
			
			tocDB.EndTransaction();
			// Runs after the transaction ends, just before the database is closed.
			tocDB.Execute("PRAGMA journal_mode=DELETE");
			tocDB.Close();
		}
		
		/// <summary>
		/// Runs one COUNT query per row. COUNT returns 0 when a row has no children, so every row
		/// ends with num_children set, and leaves get 0.
		/// </summary>
		protected static void SetTOCChildrenCounts(otSQLDatabase tocDb) {
			otString query = otString.CreateString("SELECT id FROM toc_index");
			tocDb.BeginTransaction();
			ISQLCursor cursor = tocDb.CreateCursorFromQuery(query);
			
			if (cursor != null) {
				while(cursor.Next()) {
					long _id = cursor.GetInt64AtCol(0);
					otString query2 = otString.CreateStringWithFormat("SELECT COUNT(id) FROM toc_index WHERE parent_id = %1$lld", _id);
					ISQLCursor results2 = tocDb.CreateCursorFromQuery(query2.ToPlatformString());
					
					if (results2 != null && results2.Next()) {
						long count = results2.GetInt64AtCol(0);
						otString query3 = otString.CreateStringWithFormat("UPDATE toc_index SET num_children = %1$lld WHERE id = %2$lld", count, _id);
						tocDb.Execute(query3.ToPlatformString());
						query3 = null;
					}
					query2 = null;
					results2 = null;
				}
			}
			
			tocDb.EndTransaction();
			
			query = null;
			cursor = null;
		}
		
		/// <summary>
		/// Returns the words from this entry's block and word position to the next entry in
		/// document order, or to the end of the book when none follows. It returns -1 if the entry
		/// row is not found.
		/// </summary>
		protected static long _getWordCountToNextEntry(long entry_id, otSQLDatabase tocDb, otEPubResource ePub) {
			long word_count_to_here = -1;
			
			otEPubBlockIndex blockind = ePub.GetBlockIndex();
			otString query = otString.CreateStringWithFormat("SELECT block_id, word_id FROM toc_index WHERE id = %1$lli", entry_id);
			ISQLCursor cursor = tocDb.CreateCursorFromQuery(query);
			if (cursor != null && cursor.First()) {
				long block_id = cursor.GetInt64AtCol(0);
				long word_id = cursor.GetInt64AtCol(1);
				
				otEPubWordLocation eloc = otEPubWordLocation.CreateWithBlockIdAndWordCount(ePub.GetProductId(), block_id, word_id);
				
				// The next entry is the first later position ordered by (block_id, word_id), of
				// any depth. An entry at exactly the same position is skipped because word_id must
				// be strictly greater.
				otString query2 = otString.CreateStringWithFormat("SELECT block_id, word_id FROM toc_index                                                                WHERE (block_id = %1$lli AND word_id > %2$lli) OR block_id > %3$lli                                                                ORDER BY block_id ASC, word_id ASC LIMIT 1", block_id, word_id, block_id);
				ISQLCursor results2 = tocDb.CreateCursorFromQuery(query2);
				
				if (results2 != null && results2.First()) {
					long next_block_id = results2.GetInt64AtCol(0);
					long next_word_id = results2.GetInt64AtCol(1);
					otEPubWordLocation nextloc = otEPubWordLocation.CreateWithBlockIdAndWordCount(ePub.GetProductId(), next_block_id, next_word_id);
					word_count_to_here = blockind.GetNumWordsBetweenWordLocations(eloc, nextloc);
					nextloc = null;
				} else {
					// No later entry exists, so the count runs to the end of the book.
					word_count_to_here = blockind.GetNumWordsAfterWordLocation(eloc);
				}
				
				eloc = null;
				query2 = null;
				results2 = null;
			}
			
			cursor = null;
			query = null;
			return word_count_to_here;
		}

        /// <summary>
        /// Does nothing when the EPUB has no block index, which leaves word_count NULL on every
        /// row.
        /// </summary>
        protected static void ComputeTOCLengths(otSQLDatabase tocDb, otEPubResource ePub) {
            if (ePub.GetBlockIndex() != null) {
                string query_str = "UPDATE toc_index SET word_count = %1$lli WHERE id = %2$lli";

                // Selects leaves, which are rows that no other row names as parent. A leaf's count
                // is only the span up to the next entry.
                ISQLCursor cursorFromQuery = tocDb.CreateCursorFromQuery("SELECT id FROM toc_index t1 WHERE NOT EXISTS (SELECT id FROM toc_index WHERE parent_id = t1.id)");
                while(cursorFromQuery != null && cursorFromQuery.Next()) {
                    long id = cursorFromQuery.GetInt64AtCol(0);
                    long word_count = _getWordCountToNextEntry(id, tocDb, ePub);
                    otString query = otString.CreateStringWithFormat(query_str, word_count, id);
                    tocDb.Execute(query);
                    query = null;
                }
                cursorFromQuery = null;
                
                // Parents only qualify once every child has a count, so each pass of the loop below
                // climbs one level of the tree.
                otString query2 = otString.CreateString("SELECT id FROM toc_index t1 WHERE word_count IS NULL                                                           AND EXISTS (SELECT * FROM toc_index WHERE parent_id = t1.id AND word_count IS NOT NULL) AND NOT EXISTS (SELECT * FROM toc_index WHERE parent_id = t1.id AND word_count IS NULL)");
                otSQLResultsArray results2 = tocDb.CreateResultsArrayFromQuery(query2, null);

                while (results2 != null && results2.Length() > 0) {            
                    for (int i = 0; i < results2.Length(); i++) {
                        long id = results2.GetAt(i).GetValueAsIntegerForColumnAtIndex(0);
                        long word_count = _getWordCountToNextEntry(id, tocDb, ePub);
                        
                        // A parent's total is its own span up to the next entry, usually its first
                        // child, plus the sum of its children's totals. For a tree three levels
                        // deep, the first loop pass fills the middle level and the second fills
                        // the root entries.
                        otString query3 = otString.CreateStringWithFormat("SELECT SUM(word_count) FROM toc_index WHERE parent_id = %1$lli", id);
                        ISQLCursor resultsCursor3 = tocDb.CreateCursorFromQuery(query3);
                        if (resultsCursor3 != null && resultsCursor3.First())
                            word_count += resultsCursor3.GetInt64AtCol(0);
                        query3 = null;
                        resultsCursor3 = null;
                        
                        otString query = otString.CreateStringWithFormat(query_str, word_count, id);
                        tocDb.Execute(query);
                        query = null;
                    }
                    results2 = null;
                    // Re-run after each pass; the loop ends when no uncounted parent has all its
                    // children counted.
                    results2 = tocDb.CreateResultsArrayFromQuery(query2, null);
                }
                results2 = null;
                query2 = null;
            }
        }

        ///////////////////////////////////////////////////////////////
		protected static void AddTocLocationsFromControllerToIndex(IDocumentNavigationNode parent, long parentId, otSQLDatabase tocDb, otEPubAnchorIndex anchorIndex) {
            // Inserts each row of this navigation node before descending into that row's child, so
            // parents always have ids before their children reference them.
            for (int i = 0, rows = parent.GetNumberOfRows();(i < rows); i++) {
				otSQLContentValues cv = new otSQLContentValues();
				cv.AppendInt64Value("parent_id", parentId);
				
				otMutableString title = parent.GetTitleForRow(i);
				if (title != null)
					cv.AppendStringValue("title", title.ToPlatformString());
				
				// With no location, the row keeps only parent_id and an optional title. The file,
				// word and anchor columns stay NULL, and so does the anchor even when the row has
				// one.
				otDocumentLocation dloc = parent.GetLocationForRow(i, anchorIndex);
				if (dloc != null) {
					otEPubLocation eloc = dloc.GetPhysicalLocationAsEPubLocation();
					cv.AppendInt64Value("file_index", eloc.GetFileIndexInSpine());
					cv.AppendInt64Value("file_offset", eloc.GetFileOffset());
					otEPubWordLocation wordLoc = dloc.GetWordLocation();
					
					// Rows without a word location keep NULL block_id and word_id.
					if (wordLoc != null) {
						cv.AppendInt64Value("block_id", wordLoc.GetBlockId());
						cv.AppendInt64Value("word_id", wordLoc.GetWordCountInBlock());
					}
					
					otString anchor = parent.GetAnchorForRow(i);
					if (anchor != null)
						cv.AppendStringValue("anchor", anchor.ToPlatformString());
				}
				
				long newid = tocDb.Insert("toc_index", cv);
				
                cv = null;
				
                // Only children that are otEPubTOCNavigation instances are descended into. Any
                // other node type yields null, and its subtree is not added.
                IDocumentNavigationNode child = parent.GetNodeForRow(i) as otEPubTOCNavigation;
				if (child != null)
					AddTocLocationsFromControllerToIndex(child, newid, tocDb, anchorIndex);
			}
		}
    }
}
