/*
 * A cursor over query results, positioned by First, Next and Reset, whose columns are read by
 * index through typed getters. A cache version, together with CursorShouldBeCached, supports
 * caching the cursor.
 */
using core.talleVia.types;

namespace core.otData.sql
{
	internal interface ISQLCursor
	{
		otString GetColumnName (int index);

		int GetColumnCount ();

		/// <summary>
		/// Maps a column name to the index that the typed getters take.
		/// </summary>
		int GetColumnIndex (string columnName);

		bool Reset ();

		bool First ();

		bool Next ();

		bool ColumnAtIndexExists (int index);

		long GetInt64AtCol (int index);

		double GetDoubleAtCol (int index);

		otString GetStringAtCol (int index);

		int GetSQLTypeAtCol (int index);

		otByteArray GetBlobAtCol (int index);

		void SetValidCacheVersion (int version);

		int GetValidCacheVersion ();

		bool CursorShouldBeCached ();
	}
}
