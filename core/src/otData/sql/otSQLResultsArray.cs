/*
 * Presents the results of a query as a lazily loaded array. Length runs a COUNT over the statement
 * wrapped as a subquery, and GetAt fetches pages of 20 rows with LIMIT and OFFSET, caching each
 * page under its starting offset. On a read-only database the count is cached after the first
 * query; on a writable one every Length call counts again and drops the page cache when the count
 * differs.
 */
namespace core.otData.sql
{
	internal class otSQLResultsArray : core.talleVia.util.otArray<otSQLRow>
	{
		protected otSQLDatabase mDB;
		protected core.talleVia.types.otString mSQLStmt;
		protected otSQLArgs mBindArgs;
		protected core.talleVia.util.otDictionary mCachedResults;
		/// <summary>
		/// Number of rows per page that GetAt fetches.
		/// </summary>
		protected int mLimitSize;
		/// <summary>
		/// -1 means that no count is known yet.
		/// </summary>
		protected int mCachedLength;
		
		public otSQLResultsArray(otSQLDatabase db, core.talleVia.types.otString sqlStmt, otSQLArgs bindArgs)
		{
			mDB = db;
			mSQLStmt = sqlStmt;
			mBindArgs = bindArgs;
			mCachedResults = new core.talleVia.util.otDictionary();
			mLimitSize = 20;
			mCachedLength = -1;
		}
		
		#region otImmutableArray implementation
		public override int Length()
		{
			bool cacheResults = mDB.IsReadOnly();
			int count = 0;
			if (cacheResults && mCachedLength >= 0) {
				count = mCachedLength;
			} else {
				core.talleVia.types.otString query = core.talleVia.types.otString.StringWithFormat("SELECT COUNT (*) FROM (%1$@)", (object) (mSQLStmt.ToPlatformString()));
				core.talleVia.util.otArray<otSQLRow> results = mDB.CreateRowsArrayFromQueryNonVirtualized(query, mBindArgs);
				if (results != null && results.Length() > 0) {
					count = (int) results.GetAt(0).GetValueAsIntegerForColumnAtIndex(0);
					if (cacheResults) {
						mCachedLength = count;
					} else if (count != mCachedLength) {
						// On a writable database a new count means rows were inserted or deleted, so
						// the cached pages are dropped and GetAt fetches them again.
						mCachedResults = new core.talleVia.util.otDictionary();
						mCachedLength = count;
					}
				}
			}
			return count;
		}
		
		public override otSQLRow GetAt(long index)
		{
			// Rounds the index down to the start of its page: index 45 gives 45 / 20 * 20 = 40,
			// and actualIndex below becomes 45 % 20 = 5.
			int offset = (int) index / mLimitSize * mLimitSize;
			long offsetKey = offset;
			core.talleVia.util.otArray<otSQLRow> rows = mCachedResults.GetValueForKey(offsetKey) as core.talleVia.util.otArray<otSQLRow>;
			// On a writable database the cached pages are dropped when Length finds a new count.
			if (rows == null) {
				core.talleVia.types.otString query = core.talleVia.types.otString.StringWithFormat("SELECT * FROM (%1$@) LIMIT %2$d OFFSET %3$d", (object) (mSQLStmt.ToPlatformString()), (object) (mLimitSize), (object) (offset));
				rows = mDB.CreateRowsArrayFromQueryNonVirtualized(query, mBindArgs);
				// A null result is not cached, so the next GetAt on this page queries again.
				if (rows != null) {					
					mCachedResults.SetValueForKey(offsetKey, rows);
				}
			}
			
			otSQLRow row = null;
			if (rows != null) {
				long actualIndex = index % mLimitSize;
				if (actualIndex < rows.Length()) {
					row = rows.GetAt(actualIndex);
				}
			}
			rows = null;
			return row;
		}
		
		public override int GetIndexOfInstance(otSQLRow row)
		{
			// Rows are not searched; -1 is returned for every row.
			return -1;
		}
		
		public override int GetIndexOfObject(otSQLRow row)
		{
			return -1;
		}
		#endregion
	}
}
