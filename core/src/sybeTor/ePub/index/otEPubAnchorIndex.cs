/*
 * Maps EPUB anchor ids to document locations using an SQL table named anchor_index, in a database
 * that is either passed in or opened from a storage file. The static helper goes from product id
 * to document, then to the main EPUB resource, the manifest item and the file index, and then
 * calls the anchor index held by that resource. Both constructors check whether the table has a
 * block_id column. When it does, lookups also read block and word ids and attach a word location;
 * otherwise only the file offset is fetched. The finalizer closes the database only when this
 * object opened it.
 */
using core.sybeTor.location;
using core.sybeTor.library;
using core.sybeTor.ePub.util;
using core.deprecated.dortaRia.common;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.exception;
using core.otData.sql;

namespace core.sybeTor.ePub.index
{
	internal class otEPubAnchorIndex : otObject
	{
		protected otSQLDatabase mDB;
		/// <summary>
		/// True only when the file constructor opened the database itself; the finalizer checks it
		/// so that a database passed in by a caller is not closed here.
		/// </summary>
		protected bool mCloseDatabase;
		protected long mProductId;
		/// <summary>
		/// Set when anchor_index has a block_id column, and decides which query path
		/// GetDocumentLocationForAnchorInFileAtIndex takes.
		/// </summary>
		protected bool mHasWordData;
		private void convHelper() {
		}
		/// This is a util method for getting a document location for an anchor given the local file path and productId (maps to document).
		public static otDocumentLocation LocationForAnchorAtFilePathInDocument(otString anchorId, otString localFilePath, long productId)
		{
			// Stays null when the document, resource or manifest item is missing, or when the
			// anchor lookup throws otException.
			otDocumentLocation retVal = null;
			otDocument doc = otLibrary.Instance().GetDocumentFromProductId(productId);
			if (doc != null)
			{
				otEPubResource res = doc.GetMainEPubResource();
				if (res != null)
				{
					otEPubManifestItem file = res.ManifestItemForPathFromRoot(localFilePath);
					if (file != null)
					{
						// The position of the manifest item in the resource's file list, which is
						// matched against the file_index column.
						long fileIndex = res.IndexOfFileItem(file);
						try
						{
							retVal = res.GetAnchorIndex().GetDocumentLocationForAnchorInFileAtIndex(anchorId, fileIndex);
						}
						catch (otException)
						{
							//Anchor location not found
						}
					}
				}
			}
			return retVal;
		}

		public otEPubAnchorIndex(otSQLDatabase db, long productId)
		{
			mProductId = productId;
			mDB = db;
			mCloseDatabase = false;
			mHasWordData = false;
			otArray<otString> columnNames = mDB.ColumnNamesForTable(otString.StringWithWChars("anchor_index"));
			// A null column list is treated the same as a table without block_id.
			mHasWordData = columnNames != null && columnNames.ContainsObject(otString.StringWithWChars("block_id"));
		}

		public otEPubAnchorIndex(IStorageFile file, long productId)
		{
			mProductId = productId;
			mDB = otSQLDatabase.Create(otEnum.TextEncodingType.Encoding_UTF_8);
			mHasWordData = false;
			// A nonzero result from Open throws, and mCloseDatabase is set only after the open
			// succeeds, so a failed construction leaves it false.
			if (mDB.Open(file, 1) != 0) {
				throw new otException("could not open AnchorIndex database!");
			}
			otArray<otString> columnNames = mDB.ColumnNamesForTable(otString.StringWithWChars("anchor_index"));
			mHasWordData = columnNames != null && columnNames.ContainsObject(otString.StringWithWChars("block_id"));
			mCloseDatabase = true;
		}

		~otEPubAnchorIndex()
		{
			if (mCloseDatabase) mDB.Close();
		}

		public virtual otDocumentLocation GetDocumentLocationForAnchor(otString anchor)
		{
			otDocumentLocation retVal = null;
			// The anchor is placed in the SQL text with single quotes doubled, so O'Neil becomes
			// O''Neil and stays inside the literal; there is no file_index filter, and only the
			// first returned row is used.
			otString queryStr = otString.CreateStringWithFormat("SELECT file_index, file_offset FROM anchor_index WHERE anchor_id='%1$@'", anchor.ToPlatformString().Replace("'", "''"));
			otArray<otSQLRow> results = mDB.CreateRowsArrayFromQueryNonVirtualized(queryStr, null);
			if ((results != null) && (results.Length() > 0))
			{
				otSQLRow row = results.GetAt(0);
				long fileIndex = row.GetValueAsIntegerForColumnAtIndex(0);
				long fileOffset = row.GetValueAsIntegerForColumnAtIndex(1);
			
				otEPubLocation epLoc = new otEPubLocation(mProductId, fileIndex, fileOffset);
				// The stored anchor always carries one leading '#': "ch1" becomes "#ch1", and
				// "#ch1" is kept as it is.
				if (anchor.StartsWith("#", false))
				{
					epLoc.SetAnchor(anchor);
				}
				else
				{
					otString locAnchor = otString.CreateStringWithFormat("#%1$@", anchor.ToPlatformString());
					epLoc.SetAnchor(locAnchor);
				}
				retVal = epLoc;
			}
			return retVal;
		}
		/// This is a util method for getting a document location for an anchor given a file index (maps to document's table of contents items files).
		public virtual otDocumentLocation GetDocumentLocationForAnchorInFileAtIndex(otString anchorId, long fileIndex)
		{
			otEPubLocation epLoc = null;
			if (mHasWordData)
			{
				// Bound arguments are added in placeholder order: file index first, then anchor
				// id.
				otString queryOffsetStr = otString.StringWithWChars("SELECT file_offset, block_id, word_id FROM anchor_index WHERE file_index = ? AND anchor_id = ?");
				otSQLArgs queryOffsetStrArgs = otSQLArgs.CreateSQLArgsWithInt64(fileIndex);
				queryOffsetStrArgs.AddString(anchorId);
				ISQLCursor cursor = mDB.CreateCursorFromQueryWithBindArgs(queryOffsetStr, queryOffsetStrArgs);
				if (cursor != null && cursor.First())
				{
					long fileOffset = cursor.GetInt64AtCol(0);
					long blockId = cursor.GetInt64AtCol(1);
					long wordId = cursor.GetInt64AtCol(2);
					epLoc = otEPubLocation.CreateFromPhysicalLocation(mProductId, fileIndex, fileOffset);
					// A negative block id means no word location is attached; on this path the
					// location's anchor is not set, unlike in the else branch.
					if (blockId >= 0)
					{
												otEPubWordLocation wordLoc = otEPubWordLocation.CreateWithBlockIdAndWordCount(mProductId, blockId, wordId);
						epLoc.SetWordLocation(wordLoc);
												wordLoc = null;
					}
				}
									cursor = null;
			}
			else
			{
				long fileOffset = GetFileOffsetForAnchorInFileAtIndex(anchorId, fileIndex);
				// -1 is the not-found result of GetFileOffsetForAnchorInFileAtIndex, so no
				// location is built for it.
				if (fileOffset > -1) //We successfully got the file offset
				{
					epLoc = otEPubLocation.CreateFromPhysicalLocation(mProductId, fileIndex, fileOffset);
					epLoc.SetAnchor(anchorId);
				}
			}

			return epLoc;
		}
		// this returns the offset of the anchor from the beginning of the file
		public virtual long GetFileOffsetForAnchorInFileAtIndex(otString anchorId, long fileIndex)
		{
			long retVal = -1;
			otString queryOffsetStr = otString.StringWithWChars("SELECT file_offset FROM anchor_index WHERE file_index = ? AND anchor_id = ?");
			otSQLArgs queryOffsetStrArgs = otSQLArgs.CreateSQLArgsWithInt64(fileIndex);
			queryOffsetStrArgs.AddString(anchorId);
			// The cursor is created and read between BeginTransaction and EndTransaction, and the
			// offset is taken before the transaction ends.
			mDB.BeginTransaction();
			ISQLCursor cursor = mDB.CreateCursorFromQueryWithBindArgs(queryOffsetStr, queryOffsetStrArgs);
			if (cursor != null && cursor.First())
			{
				retVal = cursor.GetInt64AtCol(0); 
			}
						mDB.EndTransaction();
			cursor = null;
			return retVal;
		}
	}
}
