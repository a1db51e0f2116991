/*
 * Builds book, chapter and verse lookup tables in a SQL database from each spine item's DOM.
 * CreateBuilder creates the three tables and their indexes in one transaction. AddVerseDataFromDom
 * then walks the body, and a tagger counts finished words, so each row records the block id and
 * word offset where its verse, chapter or book starts. Book and chapter rows are added only when
 * the book or chapter changes. Each verse row points to its chapter row, and each chapter row
 * points to its book row. CloseDatabase resets the journal mode and closes the connection.
 */
using System;
using core.talleVia.xml.dom2;
using core.talleVia.util;
using core.talleVia.types;
using core.talleVia.xml.sax2.nodes;
using core.evdaTix.builder.util;
using core.talleVia.prideDexs;
using core.sybeTor.ePub;
using core.otData.sql;
using core.sybeTor.location;


namespace core.evdaTix.builder.workers
{
	internal class otPubVerseIndexBuilder : otObject, otLinguisticTaggerDelegate
	{
		private otSQLDatabase mDb;
		private otLinguisticTagger mWordTagger;
		private long mCurrentWordCount;
		private long mCurrentBlockId;
		/// <summary>
		/// When set, an existing book or chapter row with the same numbers and spine id is reused
		/// instead of adding another.
		/// </summary>
		private bool mForceCanonical;

		/// <summary>
		/// Previous verse, used to detect book and chapter changes. It is not reset between spines.
		/// </summary>
		private otVerseLocation mPrevVerseForBuildingVerseIndex;
		private long mCurrentBookRowIdForBuildingVerseIndex;
		private long mCurrentChapterRowIdForBuildingVerseIndex;

		private void convHelper()
		{
		}

		/// <summary>
		/// Plain CREATE TABLE statements are used, so the database must not already contain these
		/// tables. mForceCanonical is set by the initializer after the constructor has set it to
		/// false.
		/// </summary>
		public static otPubVerseIndexBuilder CreateBuilder(otSQLDatabase database, otEPubResource epub)
		{
			database.SetAllowDatabaseChangeEvents(false);
			database.BeginTransaction();
			database.ExecuteSchemaChange("CREATE TABLE book_index(id INTEGER PRIMARY KEY, file_io_location INTEGER, book INTEGER, block_id INTEGER, word_in_block INTEGER, spine_id VARCHAR)");
			database.ExecuteSchemaChange("CREATE INDEX book_spine_index ON book_index (spine_id)");
			database.ExecuteSchemaChange("CREATE TABLE chapter_index(id INTEGER PRIMARY KEY, book_id INTEGER, file_io_location INTEGER, book INTEGER, chapter INTEGER, block_id INTEGER, word_in_block INTEGER, spine_id VARCHAR)");
			database.ExecuteSchemaChange("CREATE INDEX chapter_spine_index ON chapter_index (spine_id, book_id)");
			database.ExecuteSchemaChange("CREATE TABLE verse_index(id INTEGER PRIMARY KEY, chapter_id INTEGER, file_io_location INTEGER, book INTEGER, chapter INTEGER, verse INTEGER, block_id INTEGER, word_in_block INTEGER, spine_id VARCHAR)");
			database.ExecuteSchemaChange("CREATE INDEX verse_spine_index ON verse_index (spine_id, chapter_id)");
			database.ExecuteSchemaChange("CREATE INDEX location_index ON verse_index (file_io_location)");
			database.ExecuteSchemaChange("CREATE INDEX block_id_index ON verse_index (block_id)");
			database.ExecuteSchemaChange("CREATE INDEX bcv_index ON verse_index (book, chapter, verse, spine_id)");
			database.ExecuteSchemaChange("CREATE INDEX spine_index ON verse_index (spine_id)");
			database.EndTransaction();
			return new otPubVerseIndexBuilder(database){mForceCanonical = epub.IsForceVerseCanonical()};
		}

		private otPubVerseIndexBuilder(otSQLDatabase database)
		{
			mDb = database;
			mWordTagger = null;
			mCurrentWordCount = 0;
			mCurrentBlockId = - 1;
			mForceCanonical = false;
			mPrevVerseForBuildingVerseIndex = null;
			mCurrentBookRowIdForBuildingVerseIndex = - 1;
			mCurrentChapterRowIdForBuildingVerseIndex = - 1;
		}


		public virtual otSQLDatabase GetDatabase()
		{
			return mDb;
		}

		/// <summary>
		/// Puts the database back in DELETE journal mode before closing it. Later calls do nothing
		/// because mDb is cleared.
		/// </summary>
		public virtual void CloseDatabase()
		{
			if(mDb != null)
			{
				mDb.Execute("PRAGMA journal_mode=DELETE");
				mDb.Close();
				mDb = null;
			}
		}

		/// <summary>
		/// Uses a new tagger for each spine. Block id and word count stay -1 until a data-block_id
		/// element is reached, so verses before any block are stored with -1 for both.
		/// </summary>
		public virtual void AddVerseDataFromDom(otPubDomNode node, string spineId)
		{
			mWordTagger = null;
			mWordTagger = new otLinguisticTagger();
			mWordTagger.SetDelegate(this);
			mWordTagger.BeginStringTaggingSequence();
			mCurrentBlockId = - 1;
			mCurrentWordCount = - 1;

			_addVerseData(otPubDomNode.GetFirstChildWithName(node, "body"), spineId);
		}

		/// <summary>
		/// Doubles single quotes so the spine id can sit inside a quoted SQL literal; null stays
		/// null.
		/// </summary>
		static string _escapeSqlLiteral(string value)
		{
			return value != null ? value.Replace("'", "''") : null;
		}

		/// <summary>
		/// For each element, word breaks come first, then the block, then the verse. word_in_block
		/// is therefore the number of words ended since the block started, before this element's
		/// own text. Example: a block holding "a b" followed by a verse element records 2.
		/// </summary>
		void _addVerseData(otPubDomNode node, string spineId)
		{
			otXmlNode aNode = node.GetNode();
			if(aNode is otXmlTextNode)
			{
				otString text = otString.CreateString(aNode.GetText());
				// Text is tagged without a marker, so no text is excluded from the count, unlike
				// in the search index builder.
				mWordTagger.TagString(text);
				text = null;
			}
			else
				if(aNode is otXmlElement)
			{
				otXmlElement elem = aNode as otXmlElement;
				if(evdaTix.IsWordBreakElement(elem))
				{
					mWordTagger.EndStringTaggingSequence();
					mWordTagger.BeginStringTaggingSequence();
				}
				if(elem.GetAttr("data-block_id") != null)
				{
					mCurrentBlockId = otString.StringWithWChars(elem.GetAttr("data-block_id")).ToINT64();
					mCurrentWordCount = 0;
				}
				if(elem.GetAttr("data-verse") != null)
				{
					otString verseAttr = otString.StringWithWChars(elem.GetAttr("data-verse"));
					otVerseLocation verse = otVerseLocation.CreateFromInternalVerseReference(verseAttr);
					if(verse == null) throw new evdaTixException(otMutableString.MutableStringWithFormat("Invalid Verse in data-verse attribute: %1$@",verseAttr.ToPlatformString()));
					// Needs SetLocation to have been called on every verse node before this walk.
					otDocumentLocation location = node.GetLocation();
					otEPubLocation epubLocation = location.GetPhysicalLocationAsEPubLocation();

					// Book rows are only handled for book > 0. For book 0 the chapter and verse
					// rows are still added, using whatever book row id is current (-1 if none).
					if(verse.GetBook() > 0)
					{
						if(mPrevVerseForBuildingVerseIndex == null || verse.GetBook() != mPrevVerseForBuildingVerseIndex.GetBook())
						{
							bool insertWithNewId = true;
							if(mForceCanonical)
							{
								otString query = otString.CreateStringWithFormat("SELECT id FROM book_index WHERE book=%1$d AND spine_id='%2$@'", verse.GetBook(), _escapeSqlLiteral(spineId));
								ISQLCursor cursor = mDb.CreateCursorFromQuery(query);
								if(cursor != null)
								{
									if(cursor.First())
									{
										insertWithNewId = false;
										mCurrentBookRowIdForBuildingVerseIndex = cursor.GetInt64AtCol(0);
									}
								}
								cursor = null;
								query = null;
							}
							if(insertWithNewId)
							{
								otSQLContentValues cv = new otSQLContentValues();
								cv.AppendInt64Value("file_io_location", epubLocation.GetPackedFileIndexOffsetLocation());
								cv.AppendInt64Value("book", (long)verse.GetBook());
								cv.AppendInt64Value("block_id", mCurrentBlockId);
								cv.AppendInt64Value("word_in_block", mCurrentWordCount);
								cv.AppendStringValue("spine_id", spineId);
								mCurrentBookRowIdForBuildingVerseIndex = mDb.Insert("book_index", cv);
								cv = null;
							}
							// Clears the chapter row id so the chapter step below runs for the new
							// book.
							mCurrentChapterRowIdForBuildingVerseIndex = - 1;
						}
					}
					// Example: after 1:2:5, verse 1:2:6 adds no chapter row, while 1:3:1 adds or
					// looks up one.
					if(mPrevVerseForBuildingVerseIndex == null || mCurrentChapterRowIdForBuildingVerseIndex < 0 || verse.GetBook() != mPrevVerseForBuildingVerseIndex.GetBook() || verse.GetChapter() != mPrevVerseForBuildingVerseIndex.GetChapter())
					{
						bool insertWithNewId = true;
						if(mForceCanonical)
						{
							otString query = otString.StringWithFormat("SELECT id FROM chapter_index WHERE book=%1$d AND chapter=%2$d AND spine_id='%3$@'", verse.GetBook(), verse.GetChapter(), _escapeSqlLiteral(spineId));
							ISQLCursor cursor = mDb.CreateCursorFromQuery(query);
							if(cursor != null)
							{
								if(cursor.First())
								{
									insertWithNewId = false;
									mCurrentChapterRowIdForBuildingVerseIndex = cursor.GetInt64AtCol(0);
								}
							}
							cursor = null;
						}
						if(insertWithNewId)
						{
							otSQLContentValues cv = new otSQLContentValues();
							cv.AppendInt64Value("book_id", mCurrentBookRowIdForBuildingVerseIndex);
							cv.AppendInt64Value("file_io_location", epubLocation.GetPackedFileIndexOffsetLocation());
							cv.AppendInt64Value("book", (long)verse.GetBook());
							cv.AppendInt64Value("chapter", (long)verse.GetChapter());
							cv.AppendInt64Value("block_id", mCurrentBlockId);
							cv.AppendInt64Value("word_in_block", mCurrentWordCount);
							cv.AppendStringValue("spine_id", spineId);
							mCurrentChapterRowIdForBuildingVerseIndex = mDb.Insert("chapter_index", cv);
							cv = null;
						}
					}
					// Every data-verse element adds one verse row, so a repeated verse gets
					// another row.
					otSQLContentValues cv2 = new otSQLContentValues();
					cv2.AppendInt64Value("chapter_id", mCurrentChapterRowIdForBuildingVerseIndex);
					cv2.AppendInt64Value("file_io_location", epubLocation.GetPackedFileIndexOffsetLocation());
					cv2.AppendInt64Value("book", (long)verse.GetBook());
					cv2.AppendInt64Value("chapter", (long)verse.GetChapter());
					cv2.AppendInt64Value("verse", (long)verse.GetVerse());
					cv2.AppendInt64Value("block_id", mCurrentBlockId);
					cv2.AppendInt64Value("word_in_block", mCurrentWordCount);
					cv2.AppendStringValue("spine_id", spineId);
					mDb.Insert("verse_index", cv2);
					cv2 = null;
					mPrevVerseForBuildingVerseIndex = null;
					mPrevVerseForBuildingVerseIndex = verse;
				}
				otArray<otPubDomNode> children = node.GetChildren();
				int num_children = children != null ? children.Length() : 0;
				for(int i = 0; i < num_children; i++)
				{
					_addVerseData(children.GetAt(i), spineId);
				}
			}
		}

		public virtual void DidStartWordAtOffsetInString(otLinguisticTagger tagger, int offset, otString str, otDictionary userInfo)
		{
		}

		public virtual bool DidFindTextInWordAtOffsetInString(otLinguisticTagger tagger, otString text, int offset, otString str, otDictionary userInfo)
		{
			// All text counts toward word positions here.
			return true;
		}

		public virtual void DidEndWordAtOffsetInString(otLinguisticTagger tagger, otString word, int offset, otString str, otMutableArray<otDictionary> userInfo)
		{
			// Every ended word advances the count, empty or not.
			mCurrentWordCount+= 1;
		}

		public virtual void DidFindWhitespaceAtOffsetInString(otLinguisticTagger tagger, otString whitespace, int offset, otString str, otDictionary userInfo)
		{
		}

		public virtual void DidFindPunctuationAtOffsetInString(otLinguisticTagger tagger, otString punctuation, int offset, otString str, otDictionary userInfo)
		{
		}

		public virtual otString TextForDecryptWordId(otLinguisticTagger tagger, int wordId, otString str, otDictionary userInfo)
		{
			return null;
		}
	}
}
