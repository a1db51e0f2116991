/*
 * Stores one search range as a row of six 64-bit integer columns: book, chapter and verse for a
 * start point and for an end point. The getters and setters read and write those columns by name
 * through the base row's int64 accessors. TableModel builds the table schema on first use and
 * caches it in a static field. The constructor gets the table name through that schema, so the
 * schema exists before any instance does. The remaining methods turn the stored numbers into book
 * locations, a list of book numbers, or a book membership test.
 */
using System;
using core.otData.managedData;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
namespace core.sybeTor.search
{
	internal class otManagedSearchRangeFilter : otManagedData
	{
		/// <summary>
		/// These names are used both when the schema is built and by every accessor, so renaming
		/// one changes which stored column is read or written.
		/// </summary>
		internal static System.String SEARCH_RANGE_FILTER_TABLE_NAME_WCHAR = "search_range_filters";
		/// <summary>
		/// The IDs 1 to 6 follow the order in which TableModel adds the columns: start book,
		/// chapter and verse, then end book, chapter and verse.
		/// </summary>
		internal static long SEARCH_RANGE_FILTER_START_BOOK_COL_ID = 1;
		internal static System.String SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR = "start_book";
		internal static long SEARCH_RANGE_FILTER_START_CHAPTER_COL_ID = 2;
		internal static System.String SEARCH_RANGE_FILTER_START_CHAPTER_COL_WCHAR = "start_chapter";
		internal static long SEARCH_RANGE_FILTER_START_VERSE_COL_ID = 3;
		internal static System.String SEARCH_RANGE_FILTER_START_VERSE_COL_WCHAR = "start_verse";
		internal static long SEARCH_RANGE_FILTER_END_BOOK_COL_ID = 4;
		internal static System.String SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR = "end_book";
		internal static long SEARCH_RANGE_FILTER_END_CHAPTER_COL_ID = 5;
		internal static System.String SEARCH_RANGE_FILTER_END_CHAPTER_COL_WCHAR = "end_chapter";
		internal static long SEARCH_RANGE_FILTER_END_VERSE_COL_ID = 6;
		internal static System.String SEARCH_RANGE_FILTER_END_VERSE_COL_WCHAR = "end_verse";
		/// <summary>
		/// Schema shared by all instances; it stays null until TableModel first runs.
		/// </summary>
		internal static core.otData.managedData.otTableModel mTableModel = null;

		private void convHelper()
		{
		}

		internal virtual long GetStartBook()
		{
			return getInt64AtColumnNamed(SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR);
		}

		internal virtual void SetStartBook(long StartBook)
		{
			putInt64AtColumnNamed(SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR, StartBook);
		}

		internal virtual long GetStartChapter()
		{
			return getInt64AtColumnNamed(SEARCH_RANGE_FILTER_START_CHAPTER_COL_WCHAR);
		}

		internal virtual void SetStartChapter(long StartChapter)
		{
			putInt64AtColumnNamed(SEARCH_RANGE_FILTER_START_CHAPTER_COL_WCHAR, StartChapter);
		}

		internal virtual long GetStartVerse()
		{
			return getInt64AtColumnNamed(SEARCH_RANGE_FILTER_START_VERSE_COL_WCHAR);
		}

		internal virtual void SetStartVerse(long StartVerse)
		{
			putInt64AtColumnNamed(SEARCH_RANGE_FILTER_START_VERSE_COL_WCHAR, StartVerse);
		}

		internal virtual long GetEndBook()
		{
			return getInt64AtColumnNamed(SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR);
		}

		internal virtual void SetEndBook(long EndBook)
		{
			putInt64AtColumnNamed(SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR, EndBook);
		}

		internal virtual long GetEndChapter()
		{
			return getInt64AtColumnNamed(SEARCH_RANGE_FILTER_END_CHAPTER_COL_WCHAR);
		}

		internal virtual void SetEndChapter(long EndChapter)
		{
			putInt64AtColumnNamed(SEARCH_RANGE_FILTER_END_CHAPTER_COL_WCHAR, EndChapter);
		}

		internal virtual long GetEndVerse()
		{
			return getInt64AtColumnNamed(SEARCH_RANGE_FILTER_END_VERSE_COL_WCHAR);
		}

		internal virtual void SetEndVerse(long EndVerse)
		{
			putInt64AtColumnNamed(SEARCH_RANGE_FILTER_END_VERSE_COL_WCHAR, EndVerse);
		}

		// constructors

		public otManagedSearchRangeFilter(long iuid, otSearchContextManager manager) : base(iuid, TableName(), (manager != null) ? manager.GetManagedDataContext() : null)
		{
			/* empty */
		}

		// public functions
		/**
		 public functions
		*/
		public override otString GetTableName()
		{
			// Reads the static cache directly. It is already set here, because constructing an
			// instance calls TableName, which builds the model.
			return mTableModel.GetTableName();
		}

		public static otString TableName()
		{
			return TableModel().GetTableName();
		}

		public static otTableModel TableModel()
		{
			// Builds the model only on the first call; every later call returns the same cached
			// object.
			if (mTableModel == null)
			{
				mTableModel = new otTableModel(SEARCH_RANGE_FILTER_TABLE_NAME_WCHAR);
				// Every column gets this same default, is marked required and is not unique, so
				// many rows may hold identical ranges.
				var defaultInt = (long)0;
				otTableModelAttribute startBook = new otTableModelAttribute();
				startBook.SetName(SEARCH_RANGE_FILTER_START_BOOK_COL_WCHAR);
				startBook.SetType(otDataModel.MODEL_TYPE_INT64);
				startBook.SetOptional(false);
				startBook.SetDefaultValue(defaultInt);
				startBook.SetUnique(false);
				mTableModel.AddAttribute(startBook);
				startBook = null;
				otTableModelAttribute startChapter = new otTableModelAttribute();
				startChapter.SetName(SEARCH_RANGE_FILTER_START_CHAPTER_COL_WCHAR);
				startChapter.SetType(otDataModel.MODEL_TYPE_INT64);
				startChapter.SetOptional(false);
				startChapter.SetDefaultValue(defaultInt);
				startChapter.SetUnique(false);
				mTableModel.AddAttribute(startChapter);
				startChapter = null;
				otTableModelAttribute startVerse = new otTableModelAttribute();
				startVerse.SetName(SEARCH_RANGE_FILTER_START_VERSE_COL_WCHAR);
				startVerse.SetType(otDataModel.MODEL_TYPE_INT64);
				startVerse.SetOptional(false);
				startVerse.SetDefaultValue(defaultInt);
				startVerse.SetUnique(false);
				mTableModel.AddAttribute(startVerse);
				startVerse = null;
				otTableModelAttribute endBook = new otTableModelAttribute();
				endBook.SetName(SEARCH_RANGE_FILTER_END_BOOK_COL_WCHAR);
				endBook.SetType(otDataModel.MODEL_TYPE_INT64);
				endBook.SetOptional(false);
				endBook.SetDefaultValue(defaultInt);
				endBook.SetUnique(false);
				mTableModel.AddAttribute(endBook);
				endBook = null;
				otTableModelAttribute endChapter = new otTableModelAttribute();
				endChapter.SetName(SEARCH_RANGE_FILTER_END_CHAPTER_COL_WCHAR);
				endChapter.SetType(otDataModel.MODEL_TYPE_INT64);
				endChapter.SetOptional(false);
				endChapter.SetDefaultValue(defaultInt);
				endChapter.SetUnique(false);
				mTableModel.AddAttribute(endChapter);
				endChapter = null;
				otTableModelAttribute endVerse = new otTableModelAttribute();
				endVerse.SetName(SEARCH_RANGE_FILTER_END_VERSE_COL_WCHAR);
				endVerse.SetType(otDataModel.MODEL_TYPE_INT64);
				endVerse.SetOptional(false);
				endVerse.SetDefaultValue(defaultInt);
				endVerse.SetUnique(false);
				mTableModel.AddAttribute(endVerse);
				endVerse = null;
			}
			return mTableModel;
		}

		public virtual core.sybeTor.util.ot_DeprecatedBookLocation GetStartLocation()
		{
			var loc = new core.sybeTor.util.ot_DeprecatedBookLocation();
			// Each stored 64-bit value is cast to int before the location is built, so only its
			// low 32 bits reach the location.
			loc.SetVerse((int)GetStartBook(), (int)GetStartChapter(), (int)GetStartVerse());
			return loc;
		}

		public virtual core.sybeTor.util.ot_DeprecatedBookLocation GetEndLocation()
		{
			var loc = new core.sybeTor.util.ot_DeprecatedBookLocation();
			// Same conversion as GetStartLocation, applied to the three end columns.
			loc.SetVerse((int)GetEndBook(), (int)GetEndChapter(), (int)GetEndVerse());
			return loc;
		}

		public virtual otArray<otInt32> GetRangeAsArrayOfBooks()
		{
			var arr = new otMutableArray<otInt32>();
			var start = (int)GetStartBook();
			var end = (int)GetEndBook();
			// Both ends are inclusive, so start 3 and end 5 yields 3, 4, 5. If start is greater
			// than end the loop never runs and the array is empty. The chapter and verse columns
			// play no part.
			for (int i = start; i <= end; i++)
			{
				var num = new otInt32(i);
				arr.Append(num);
				num = null;
			}
			return arr;
		}

		public virtual bool ContainsBook_ChangeToBCV(int book)
		{
			// Inclusive at both ends and compares book numbers only: with start 40 and end 42,
			// books 40 to 42 return true and 43 returns false. If start exceeds end, no book is
			// contained.
			return ((book >= GetStartBook()) && (!(book > GetEndBook())));
		}
	}
}
