/*
 * Reads query results by running the stored statement with its bind arguments through
 * otSQLDatabase.CreateResultsArrayFromQuery and holding all returned rows in memory. It then steps
 * through them with an index. Rows are loaded lazily by the first call that needs them, whether
 * Next or a column-metadata query. Reset discards them, so the next access re-runs the query.
 * Column names and counts come from the first row, and the typed getters read the row at the
 * current index.
 */
using core.talleVia.types;
using core.talleVia.prideDexs;

namespace core.otData.sql
{
	internal class otCoreSQLCursor : otObject, ISQLCursor
	{
		private otSQLDatabase mDatabase;
		private otString mStatement;
		private otSQLArgs mBindArgs;
		/// <summary>
		/// -1 means positioned before the first row.
		/// </summary>
		private int mCurrentIndex;
		private otSQLResultsArray mLoadedRows;
		public otCoreSQLCursor (otSQLDatabase database, otString statementStr, otSQLArgs bindArgs)
		{
			mDatabase = database;
			mStatement = statementStr;
			// Kept by reference, so changes made to these args before a reload show up in the
			// re-run query.
			mBindArgs = bindArgs;
			mCurrentIndex = -1;
			mLoadedRows = null;
		}
		public virtual otString GetColumnName (int index)
		{
			// Metadata comes from row 0, so a result with no rows gives null here. Loading rows
			// does not move the current index.
			if (mLoadedRows == null) {
				if (!loadRowsFromCurrentPosition ()) {
					return null;
				}
			}
			otSQLRow firstRow = mLoadedRows.GetAt (0);
			return firstRow != null ? firstRow.GetColumnName (index) : null;
		}
		public virtual int GetColumnCount ()
		{
			if (mLoadedRows == null) {
				if (!loadRowsFromCurrentPosition ()) {
					return 0;
				}
			}
			otSQLRow firstRow = mLoadedRows.GetAt (0);
			return firstRow != null ? firstRow.GetColumnCount () : 0;
		}
		public virtual int GetColumnIndex (string columnName)
		{
			// Linear search over row 0's names with Stricmp. The first match wins, and -1 means
			// there were no rows or no name matched.
			if (mLoadedRows != null || loadRowsFromCurrentPosition ()) {
				otSQLRow firstRow = mLoadedRows.GetAt (0);
				int colCount = firstRow != null ? firstRow.GetColumnCount () : 0;
				for (int i = 0; i < colCount; i++) {
					if (otStringUtilities.Stricmp (firstRow.GetColumnName (i).ToPlatformString (), columnName) == 0) {
						return i;
					}
				}
			}
			return -1;
		}
		public virtual bool Reset ()
		{
			// Dropping the rows makes the next access run the query again with the same statement
			// and bind args.
			mLoadedRows = null;
			mCurrentIndex = -1;
			return true;
		}
		public virtual bool First ()
		{
			return (Reset () && Next ());
		}
		public virtual bool Next ()
		{
			if (mLoadedRows == null) {
				loadRowsFromCurrentPosition ();
			}
			if (mLoadedRows == null) {
				return false;
			}
			// Advances before reading, so from the initial -1 the first call lands on row 0. Past
			// the last row GetAt yields null and the method reports false.
			mCurrentIndex++;
			otSQLRow nextRow = mLoadedRows.GetAt (mCurrentIndex);
			return (nextRow != null);
		}
		private bool loadRowsFromCurrentPosition ()
		{
			mLoadedRows = null;
			mLoadedRows = mDatabase.CreateResultsArrayFromQuery (mStatement, mBindArgs);
			// A result with no rows counts as a failed load, even if an array came back.
			return (mLoadedRows != null && mLoadedRows.GetAt (0) != null);
		}
		public virtual otSQLRow GetCurrent ()
		{
			if (mLoadedRows == null) {
				return null;
			}
			return mLoadedRows.GetAt (mCurrentIndex);
		}
		public virtual bool ColumnAtIndexExists (int index)
		{
			if (index < 0) {
				return false;
			}
			if (mLoadedRows == null) {
				loadRowsFromCurrentPosition ();
			}
			return (mLoadedRows != null && mLoadedRows.Length () > 0 && mLoadedRows.GetAt (0).GetColumnCount () > index);
		}
		public virtual long GetInt64AtCol (int index)
		{
			otSQLRow nextRow = GetCurrent ();
			// GetColumnCount may itself load rows. Having no current row, or an index outside 0 to
			// count-1, gives the fallback 0.
			if (nextRow != null && 0 <= index && index < GetColumnCount ()) {
				return nextRow.GetValueAsIntegerForColumnAtIndex (index);
			}
			return 0;
		}
		public virtual double GetDoubleAtCol (int index)
		{
			otSQLRow nextRow = GetCurrent ();
			if (nextRow != null && 0 <= index && index < GetColumnCount ()) {
				return nextRow.GetValueAsDoubleForColumnAtIndex (index);
			}
			return 0;
		}
		public virtual otString GetStringAtCol (int index)
		{
			otSQLRow nextRow = GetCurrent ();
			if (nextRow != null && 0 <= index && index < GetColumnCount ()) {
				return nextRow.GetValueAsStringForColumnAtIndex (index);
			}
			return null;
		}
		public virtual int GetSQLTypeAtCol (int index)
		{
			otSQLRow nextRow = GetCurrent ();
			if (nextRow != null && 0 <= index && index < GetColumnCount ()) {
				return nextRow.GetSQLTypeForColumnAtIndex (index);
			}
			return 0;
		}
		public virtual otByteArray GetBlobAtCol (int index)
		{
			otSQLRow nextRow = GetCurrent ();
			if (nextRow != null && (index >= 0 && index < GetColumnCount ())) {
				return nextRow.GetValueAsBlobForColumnAtIndex (index);
			}
			return null;
		}
		/// <summary>
		/// No cache version is kept: the setter stores nothing, the getter reports -1 and
		/// CursorShouldBeCached answers false.
		/// </summary>
		public virtual void SetValidCacheVersion (int version)
		{
		}
		public virtual int GetValidCacheVersion ()
		{
			return -1;
		}
		public virtual bool CursorShouldBeCached ()
		{
			return false;
		}
		public virtual void Close ()
		{
		}
	}
}
