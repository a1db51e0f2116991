/*
 * Puts a thin layer over the SQL database in mSQLDb, which SetDatabase sets: guarded pass-through
 * calls, typed reads and writes of one column of one row, removal of synced rows, and storage of a
 * table dependency graph. The pass-through methods check mSQLDb first and return false, -1 or null
 * when no database is set; the typed accessors, the dependency methods and the sequence readers
 * use mSQLDb without that check. Column-index accessors turn an index into a column name through a
 * per-table cache of names, then call the column-name form, which builds a SELECT or an UPDATE
 * keyed on rowid. Each successful put, clear or add also calls IncrementDirtyCount for the row.
 * SetTableDependency rebuilds two bookkeeping tables inside one transaction by walking the graph
 * depth-first.
 */
using System;
using System.Linq;

using core.talleVia.application;
using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;

using core.otData.syncservice;
using core.otData.sql;

namespace core.otData.managedData
{
    /// <summary>
    /// Registers itself as a change listener on each database passed to SetDatabase, so mSQLDb can
    /// call RowInTableChanged on it.
    /// </summary>
    internal class otSyncDataAccessor : otSyncDatabase, ISQLDatabaseChangeListener
    {

        /// <summary>
        /// Maps a table name, as a platform string, to an otMutableArray&lt;otString&gt; of that
        /// table's column names in cursor order; it stays null until MapOfColIndexToColNameForTable
        /// first has to query a table.
        /// </summary>
        protected otDictionary mCachedColumnNames;
        protected otDictionary mCachedRowData;
        /// <summary>
        /// Next value written to the id column of __4_process_orderings__; the constructor starts
        /// it at 1 and each addDependency call takes the current value and then increments it.
        /// </summary>
        protected int mNextAvailId;

        void convHelper()
        {
        }

        /// <summary>
        /// Both caches start null; MapOfColIndexToColNameForTable creates the column-name cache the
        /// first time it needs it.
        /// </summary>
        public otSyncDataAccessor()
            : base()
        {
            mCachedColumnNames = null;
            mCachedRowData = null;

            mNextAvailId = 1;
        }

		/// <summary>
		/// Logs the statement at debug level under the "SQL" tag before running it as a schema
		/// change; returns false when no database is set.
		/// </summary>
		public virtual bool ExecuteSchemaChangeSQLStatement(otString /* _Nonnull */ sqlStatement) {

			if (mSQLDb == null) {
				return false;
			}

			otLogger.Instance().LogDebug(otStringExtensions.PrintF("%1$@", sqlStatement.ToPlatformString()), "SQL");
			return mSQLDb.ExecuteSchemaChange(sqlStatement);
		}

        /// <summary>
        /// Same as the otString overload, except that this one writes no debug log.
        /// </summary>
        public virtual bool ExecuteSchemaChangeSQLStatement(string /* _Nonnull */ sqlStatement)
        {
            if (mSQLDb == null)
            {
                return false;
            }

						return mSQLDb.ExecuteSchemaChange(sqlStatement);
        }

        /// <summary>
        /// For statements that are not schema changes; logs the text under the "SQL" tag, then
        /// returns the database's own success flag.
        /// </summary>
        public virtual bool ExecuteSQLStatement(otString /* _Nonnull */ sqlStatement)
        {
            if (mSQLDb == null)
            {
                return false;
            }

			otLogger.Instance().LogDebug(otStringExtensions.PrintF("%1$@", sqlStatement.ToPlatformString()), "SQL");
            return mSQLDb.Execute(sqlStatement);
        }

        public virtual bool ExecuteSQLStatement(string /* _Nonnull */ sqlStatement)
        {
            if (mSQLDb == null)
            {
                return false;
            }

            return mSQLDb.Execute(sqlStatement);
        }

        /// <summary>
        /// Logs only the statement text, not the bound values; each "?" placeholder takes the
        /// matching entry of bindArgs in order.
        /// </summary>
        public virtual bool ExecuteSQLStatementWithBindArgs(otString /* _Nonnull */ sqlStatement, otSQLArgs /* _Nonnull */ bindArgs)
        {
            if (mSQLDb == null)
            {
                return false;
            }

			otLogger.Instance().LogDebug(otStringExtensions.PrintF("%1$@", sqlStatement.ToPlatformString()), "SQL");
			return mSQLDb.ExecuteWithBindArgs(sqlStatement, bindArgs);
        }

        public virtual bool ExecuteSQLStatementWithBindArgs(string /* _Nonnull */ sqlStatement, otSQLArgs /* _Nonnull */ bindArgs)
        {
            if (mSQLDb == null)
            {
                return false;
            }

						return mSQLDb.ExecuteWithBindArgs(sqlStatement, bindArgs);
        }

        /// <summary>
        /// Returns -1 when no database is set, which is the same value the insert-based methods in
        /// this class treat as failure, so callers can check a single sentinel.
        /// </summary>
        public virtual long Insert(otString /* _Nonnull */ tableName, otSQLContentValues /* _Nonnull */ values)
        {

            if (mSQLDb == null)
            {
                return -1;
            }

            return mSQLDb.Insert(tableName, values);
        }

        public virtual long Insert(string /* _Nonnull */ tableName, otSQLContentValues /* _Nonnull */ values)
        {
            if (mSQLDb == null)
            {
                return -1;
            }

            return mSQLDb.Insert(tableName, values);
        }

        /// <summary>
        /// The four Update overloads differ only in whether the table name and where clause arrive
        /// as string or otString; all of them return -1 when no database is set.
        /// </summary>
        public virtual long Update(otString /* _Nonnull */ tableName, otSQLContentValues /* _Nonnull */ values, otString /* _Nonnull */ whereClause, otSQLArgs /* _Nonnull */ whereArgs)
        {
            if (mSQLDb == null)
            {
                return -1;
            }

            return mSQLDb.Update(tableName, values, whereClause, whereArgs);
        }

        public virtual long Update(string /* _Nonnull */ tableName, otSQLContentValues /* _Nonnull */ values, otString /* _Nonnull */ whereClause, otSQLArgs /* _Nonnull */ whereArgs)
        {
            if (mSQLDb == null)
            {
                return -1;
            }

			return mSQLDb.Update(tableName, values, whereClause, whereArgs);
        }

        public virtual long Update(otString /* _Nonnull */ tableName, otSQLContentValues /* _Nonnull */ values, string /* _Nonnull */ whereClause, otSQLArgs /* _Nonnull */ whereArgs)
        {
            if (mSQLDb == null)
            {
                return -1;
            }

			return mSQLDb.Update(tableName, values, whereClause, whereArgs);
        }

        public virtual long Update(string /* _Nonnull */ tableName, otSQLContentValues /* _Nonnull */ values, string /* _Nonnull */ whereClause, otSQLArgs /* _Nonnull */ whereArgs)
        {
            if (mSQLDb == null)
            {
                return -1;
            }

			return mSQLDb.Update(tableName, values, whereClause, whereArgs);
        }

        /// <summary>
        /// Returns null when no database is set, so callers must null-check the cursor before
        /// calling Next or First.
        /// </summary>
        public virtual ISQLCursor CreateCursorFromQuery(otString /* _Nonnull */ sqlStatement)
        {

            if (mSQLDb == null)
            {
	            return null;
            }

            return mSQLDb.CreateCursorFromQuery(sqlStatement);
        }

        public virtual ISQLCursor CreateCursorFromQuery(string /* _Nonnull */ sqlStatement)
        {

            if (mSQLDb == null)
            {
                return null;
            }

            return mSQLDb.CreateCursorFromQuery(sqlStatement);
        }

        public virtual ISQLCursor CreateCursorFromQueryWithBindArgs(otString /* _Nonnull */ sqlStatement, otSQLArgs /* _Nonnull */ bindArgs)
        {
            if (mSQLDb == null)
            {
                return null;
            }

            return mSQLDb.CreateCursorFromQueryWithBindArgs(sqlStatement, bindArgs);
        }

				public virtual ISQLCursor CreateCursorFromQueryWithBindArgs(string /* _Nonnull */ sqlStatement, otSQLArgs /* _Nonnull */ bindArgs)
        {
            if (mSQLDb == null)
            {
                return null;
            }

            return mSQLDb.CreateCursorFromQueryWithBindArgs(sqlStatement, bindArgs);
        }

				/// <summary>
				/// Returns a whole result set as an array rather than a cursor; null when no
				/// database is set.
				/// </summary>
				public virtual otSQLResultsArray /* _Nullable */ CreateResultsArrayFromQuery(string /* _Nonnull */ sqlStatement, otSQLArgs /* _Nonnull */ bindArgs)
        {
            if (mSQLDb == null)
            {
                return null;
            }

            return mSQLDb.CreateResultsArrayFromQuery(sqlStatement, bindArgs);
        }

				public virtual otSQLResultsArray /* _Nullable */ CreateResultsArrayFromQuery(otString /* _Nonnull */ sqlStatement, otSQLArgs /* _Nonnull */ bindArgs)
        {
            if (mSQLDb == null)
            {
                return null;
            }

            return mSQLDb.CreateResultsArrayFromQuery(sqlStatement, bindArgs);
        }

				/// <summary>
				/// Another whole-result form that returns an array of otSQLRow; like the other
				/// query helpers it returns null when no database is set.
				/// </summary>
				public virtual otArray<otSQLRow> /* _Nullable */ CreateRowsArrayFromQueryNonVirtualized(string /* _Nonnull */ sqlStatement, otSQLArgs /* _Nonnull */ bindArgs)
        {
            if (mSQLDb == null)
            {
                return null;
            }

            return mSQLDb.CreateRowsArrayFromQueryNonVirtualized(sqlStatement, bindArgs);
        }

				public virtual otArray<otSQLRow> /* _Nullable */ CreateRowsArrayFromQueryNonVirtualized(otString /* _Nonnull */ sqlStatement, otSQLArgs /* _Nonnull */ bindArgs)
        {
            if (mSQLDb == null)
            {
                return null;
            }

            return mSQLDb.CreateRowsArrayFromQueryNonVirtualized(sqlStatement, bindArgs);
        }

        /// <summary>
        /// The listener is removed from the current mSQLDb first, then the base class closes the
        /// database.
        /// </summary>
        public override void CloseDB()
        {
            if (mSQLDb != null)
            {
                mSQLDb.RemoveChangeListener(this);
            }

            base.CloseDB();
        }

        /// <summary>
        /// Registration happens on the incoming database before the base class stores it, and only
        /// when it is non-null.
        /// </summary>
        public override void SetDatabase(otSQLDatabase sqlDb)
        {
            if (sqlDb != null)
            {
                sqlDb.AddChangeListener(this);
            }

            base.SetDatabase(sqlDb);
        }

        /// <summary>
        /// This is the ISQLDatabaseChangeListener callback; here it does nothing, and because it is
        /// virtual a subclass can override it.
        /// </summary>
        public virtual void RowInTableChanged(otString /* _Nonnull */ tableName, long rowid)
        {
        }

		/// <summary>
		/// Fetches the whole row whose SQLite rowid equals iuid, or null.
		/// </summary>
		public virtual otSQLRow /* _Nullable */ GetRowInTableWithId(string tableName, long iuid)
        {
			otSQLRow retVal = null;

			// Only tableName is checked here; it is formatted into the SQL text, while iuid is
			// passed as a bound argument.
			if (tableName == null) {
				throw new otArgumentNullException("tableName");
			}

			otString sql = otString.CreateStringWithFormat("SELECT * FROM %1$@ WHERE rowid = ?", tableName);
			otSQLArgs sqlArgs = new otSQLArgs();
			sqlArgs.AddInt64 (iuid);

			otSQLResultsArray resultsArray = mSQLDb.CreateResultsArrayFromQuery (sql, sqlArgs);
			sql = null;
			sqlArgs = null;

			// A row comes back only when the query returns exactly one result; no match, or a null
			// results array, leaves retVal null.
			if (resultsArray != null && resultsArray.Length () == 1) {
				retVal = resultsArray.GetAt (0);
			}
			resultsArray = null;

			return retVal;
        }

				/// <summary>
				/// The string form converts the table name to otString and defers to the otString
				/// overload below.
				/// </summary>
				public virtual otString /* _Nullable */ GetDataAsStringForColumnIndex(string /* _Nonnull */ tableName, long objectId, int colIndex)
				{
					otString tableNameOT = otString.CreateString(tableName);
						otString retVal = GetDataAsStringForColumnIndex(tableNameOT, objectId, colIndex);
						tableNameOT = null;
						return retVal;
				}

				/// <summary>
				/// Turns a zero-based column position into a column name, looking in
				/// mCachedColumnNames first and querying the table only when the cache cannot
				/// answer; a negative index returns null at once.
				/// </summary>
				public virtual otString /* _Nullable */ MapOfColIndexToColNameForTable(otString /* _Nonnull */ tableName, int colIndex) {
					otString retVal = null;

					if (colIndex >= 0) {

						if (mCachedColumnNames != null) {

							// The cache key is the platform string of the table name, so two
							// otString objects with the same text share one entry.
							otMutableArray<otString> tableColumnNames = mCachedColumnNames.GetValueForKey(tableName.ToPlatformString()) as otMutableArray<otString>;
							// An index beyond the cached list's length falls through to a fresh
							// query. For example, with [title, body] cached, colIndex 1 gives
							// "body" from the cache, while colIndex 5 makes the code query again.
							if (tableColumnNames != null && colIndex < tableColumnNames.Length()) {
								retVal = tableColumnNames.GetAt(colIndex);
							}

						}

						if (retVal == null) {

							// SELECT * with LIMIT 1 is used only to read column metadata from the
							// cursor; the row values are never read.
							otMutableString queryStr = otMutableString.CreateMutableString();
							queryStr.Strcpy("SELECT * FROM ");
							queryStr.Append(tableName, -1);
							queryStr.Append(" LIMIT 1", -1);

							ISQLCursor cursor = mSQLDb.CreateCursorFromQuery(queryStr.ToOTString());
							queryStr = null;

							if (cursor != null) {

                if (mCachedColumnNames == null) {
                  mCachedColumnNames = new otDictionary();
                }
                
							    otMutableArray<otString> tableColumnNames = new otMutableArray<otString>();
							    // The new list is stored before it is filled, replacing any
							    // earlier list for this table, so an out-of-range lookup rebuilds
							    // the whole entry.
							    mCachedColumnNames.SetValueForKey(tableName.ToPlatformString(), tableColumnNames);

							    int colCount = cursor.GetColumnCount();
							    for (int i = 0; i < colCount; i++) {
									otString colName = cursor.GetColumnName(i);

								    // Columns whose name comes back null are not added to the
								    // cached list and are never returned.
								    if (colName != null) {

                        // The match is on the cursor position i, so the name is returned during
                        // the same pass that fills the cache.
                        if (i == colIndex) {
									        retVal = colName;
                        }

									    tableColumnNames.Append(colName);

								    }
							    }
							    tableColumnNames = null;

							}
							cursor = null;
						}
					}
					return retVal;
				}

				/// <summary>
				/// Returns null when tableName is null or the index maps to no column; otherwise
				/// reads that column as text.
				/// </summary>
				public virtual otString /* _Nullable */ GetDataAsStringForColumnIndex(otString /* _Nonnull */ tableName, long objectId, int colIndex)
				{
						otString retVal = null;
						otString colName = null;

						if (tableName != null) {

				// The index is resolved against the cached column order of SELECT *, so it follows
				// the table's column positions rather than any query-specific order.
				colName = MapOfColIndexToColNameForTable(tableName, colIndex);

				if (colName != null) {
					retVal = GetDataAsStringForColumnNamed(tableName, objectId, colName);
				}

		}

						return retVal;
				}

				/// <summary>
				/// Reads one column of one row as text. The column and table names are appended
				/// straight into the SQL text and only the rowid is bound, so both names must be
				/// valid SQL identifiers.
				/// </summary>
				public virtual otString /* _Nullable */ GetDataAsStringForColumnNamed(otString /* _Nonnull */ tableName, long objectId, otString /* _Nonnull */ colName)
				{
						otString retVal = null;

			otMutableString mStr = otMutableString.CreateMutableString();
			mStr.Strcpy("SELECT ");
			mStr.Append(colName, -1);
			mStr.Append(" FROM ", -1);
			mStr.Append(tableName, -1);
			mStr.Append(" WHERE rowid = ?", -1);

					// bind the row ID to the search statement...
					otSQLArgs sqlArgs = new otSQLArgs();
					// objectId fills the single "?" in the WHERE clause.
					sqlArgs.AddInt64(objectId);

					ISQLCursor cursor = mSQLDb.CreateCursorFromQueryWithBindArgs(mStr.ToOTString(), sqlArgs);
					// Only the first row is read, and only column 0 of it, since exactly one
					// column is selected; if there is no row or no cursor, the result stays null.
					if (cursor != null && cursor.Next()) {
							retVal = cursor.GetStringAtCol(0);
					}

					mStr = null;
					sqlArgs = null;
					cursor = null;

					return retVal;
				}

				/// <summary>
				/// This overload and the next two only convert string arguments to otString and
				/// call the otString/otString form.
				/// </summary>
				public virtual otString /* _Nullable */ GetDataAsStringForColumnNamed(string /* _Nonnull */ tableName, long objectId, otString /* _Nonnull */ colName)
				{
					otString tableNameOT = otString.CreateString(tableName);
						otString retVal = GetDataAsStringForColumnNamed(tableNameOT, objectId, colName);
						tableNameOT = null;
						return retVal;
				}

				public virtual otString /* _Nullable */ GetDataAsStringForColumnNamed(otString /* _Nonnull */ tableName, long objectId, string /* _Nonnull */ colName)
				{
					otString colNameOT = otString.CreateString(colName);
						otString retVal = GetDataAsStringForColumnNamed(tableName, objectId, colNameOT);
						colNameOT = null;
						return retVal;
				}

				public virtual otString /* _Nullable */ GetDataAsStringForColumnNamed(string /* _Nonnull */ tableName, long objectId, string /* _Nonnull */ colName)
				{
					otString colNameOT = otString.CreateString(colName);
					otString tableNameOT = otString.CreateString(tableName);
						otString retVal = GetDataAsStringForColumnNamed(tableNameOT, objectId, colNameOT);
					colNameOT = null;
					tableNameOT = null;
						return retVal;
				}

				/// <summary>
				/// Converts the table name and defers to the otString overload, which resolves the
				/// index to a name.
				/// </summary>
				public virtual long GetDataAsInt64ForColumnIndex(string tableName, long objectId, int colIndex)
				{
					otString tableNameOT = otString.CreateString(tableName);
						long retVal = GetDataAsInt64ForColumnIndex(tableNameOT, objectId, colIndex);
						tableNameOT = null;
						return retVal;
				}

				/// <summary>
				/// Returns 0 when the table is null, the index resolves to no column, or the row is
				/// missing, so a caller cannot tell these cases from a stored 0.
				/// </summary>
				public virtual long GetDataAsInt64ForColumnIndex(otString tableName, long objectId, int colIndex)
				{
						long retVal = 0;
						otString colName = tableName != null ? MapOfColIndexToColNameForTable(tableName, colIndex) : null;

						// make sure the column name is valid
						if (colName != null) {
							retVal = GetDataAsInt64ForColumnNamed(tableName, objectId, colName);
						}

						return retVal;
				}

				/// <summary>
				/// Builds the same query as the string reader, but reads column 0 with
				/// GetInt64AtCol; stays 0 if there is no row.
				/// </summary>
				public virtual long GetDataAsInt64ForColumnNamed(otString tableName, long objectId, otString colName)
				{
						long retVal = 0;

			otMutableString mStr = otMutableString.CreateMutableString("SELECT ");
			mStr.Append(colName, -1);
			mStr.Append(" FROM ", -1);
			mStr.Append(tableName, -1);
			mStr.Append(" WHERE rowid = ?", -1);

					// bind the row ID to the search statement...
					otSQLArgs sqlArgs = new otSQLArgs();
					sqlArgs.AddInt64(objectId);

					ISQLCursor cursor = mSQLDb.CreateCursorFromQueryWithBindArgs(mStr.ToOTString(), sqlArgs);
					if (cursor != null && cursor.Next()) {
							retVal = cursor.GetInt64AtCol(0);
					}

					mStr = null;
					sqlArgs = null;
					cursor = null;

					return retVal;
				}

				/// <summary>
				/// String-to-otString wrappers for the named Int64 reader; all of them end in the
				/// otString/otString form above.
				/// </summary>
				public virtual long GetDataAsInt64ForColumnNamed(string tableName, long objectId, otString colName)
				{
					otString tableNameOT = otString.CreateString(tableName);
						long retVal = GetDataAsInt64ForColumnNamed(tableNameOT, objectId, colName);
						tableNameOT = null;
						return retVal;
				}

				public virtual long GetDataAsInt64ForColumnNamed(otString tableName, long objectId, string colName)
				{
					otString colNameOT = otString.CreateString(colName);
						long retVal = GetDataAsInt64ForColumnNamed(tableName, objectId, colNameOT);
						colNameOT = null;
						return retVal;
				}

				public virtual long GetDataAsInt64ForColumnNamed(string tableName, long objectId, string colName)
				{
					otString colNameOT = otString.CreateString(colName);
					otString tableNameOT = otString.CreateString(tableName);
						long retVal = GetDataAsInt64ForColumnNamed(tableNameOT, objectId, colNameOT);
					colNameOT = null;
					tableNameOT = null;
						return retVal;
				}

				/// <summary>
				/// Double counterpart of the index-based readers: 0 when the table is null or the
				/// index resolves to no column.
				/// </summary>
				public virtual double GetDataAsDoubleForColumnIndex(otString tableName, long objectId, int colIndex)
                {
						double retVal = 0;
						otString colName = tableName != null ? MapOfColIndexToColNameForTable(tableName, colIndex) : null;

						// make sure the column name is valid
						if (colName != null) {
							retVal = GetDataAsDoubleForColumnNamed(tableName, objectId, colName);
						}

						return retVal;
				}

				public virtual double GetDataAsDoubleForColumnIndex(string tableName, long objectId, int colIndex)
				{
					otString tableNameOT = otString.CreateString(tableName);
						double retVal = GetDataAsDoubleForColumnIndex(tableNameOT, objectId, colIndex);
						tableNameOT = null;
						return retVal;
				}

				/// <summary>
				/// Same query shape as the other named readers; a missing row leaves the result at
				/// 0.
				/// </summary>
				public virtual double GetDataAsDoubleForColumnNamed(otString tableName, long objectId, otString colName)
				{
						double retVal = 0;

			otMutableString mStr = otMutableString.CreateMutableString("SELECT ");
			mStr.Append(colName, -1);
			mStr.Append(" FROM ", -1);
			mStr.Append(tableName, -1);
			mStr.Append(" WHERE rowid = ?", -1);

					// bind the row ID to the search statement...
					otSQLArgs sqlArgs = new otSQLArgs();
					sqlArgs.AddInt64(objectId);

					ISQLCursor cursor = mSQLDb.CreateCursorFromQueryWithBindArgs(mStr.ToOTString(), sqlArgs);
					if (cursor != null && cursor.Next()) {
							retVal = cursor.GetDoubleAtCol(0);
					}

					sqlArgs = null;
					mStr = null;
					cursor = null;

					return retVal;
				}

				/// <summary>
				/// The remaining double readers only convert string arguments to otString.
				/// </summary>
				public virtual double GetDataAsDoubleForColumnNamed(string tableName, long objectId, otString colName)
				{
					otString tableNameOT = otString.CreateString(tableName);
						double retVal = GetDataAsDoubleForColumnNamed(tableNameOT, objectId, colName);
						tableNameOT = null;
						return retVal;
				}

				public virtual double GetDataAsDoubleForColumnNamed(otString tableName, long objectId, string colName)
				{
					otString colNameOT = otString.CreateString(colName);
					double retVal = GetDataAsDoubleForColumnNamed(tableName, objectId, colNameOT);
					colNameOT = null;
						return retVal;
				}

				public virtual double GetDataAsDoubleForColumnNamed(string tableName, long objectId, string colName)
				{
					otString colNameOT = otString.CreateString(colName);
					otString tableNameOT = otString.CreateString(tableName);
					double retVal = GetDataAsDoubleForColumnNamed(tableNameOT, objectId, colNameOT);
					colNameOT = null;
					tableNameOT = null;
					return retVal;
				}

				/// <summary>
				/// Writes text into the column at colIndex of row objectId; returns false without
				/// writing when the index resolves to no name.
				/// </summary>
				public virtual bool PutDataAsStringForColumnIndex(otString /* _Nonnull */ tableName, long objectId, int colIndex, otString /* _Nonnull */ value)
				{
						bool retVal = false;
						otString colName = tableName != null ? MapOfColIndexToColNameForTable(tableName, colIndex) : null;

						if (colName != null) {
							retVal = PutDataAsStringForColumnNamed(tableName, objectId, colName, value);
						}

						return retVal;
				}

				public virtual bool PutDataAsStringForColumnIndex(string /* _Nonnull */ tableName, long objectId, int colIndex, otString /* _Nonnull */ value)
				{
					otString tableNameOT = otString.CreateString(tableName);
						bool retVal = PutDataAsStringForColumnIndex(tableNameOT, objectId, colIndex, value);
						tableNameOT = null;
						return retVal;
				}

				/// <summary>
				/// Writes a single text column, then calls IncrementDirtyCount. Because of the
				/// &amp;&amp;, the dirty count is raised only when the update touched exactly one
				/// row, and the method returns true only if both steps succeed.
				/// </summary>
				public virtual bool PutDataAsStringForColumnNamed(otString /* _Nonnull */ tableName, long objectId, otString /* _Nonnull */ colName, otString /* _Nonnull */ value)
				{
						bool retVal = false;

						otSQLContentValues values = new otSQLContentValues();
						values.AppendStringValue(colName, value);

						if (putObjectValues(tableName, objectId, values) && IncrementDirtyCount(objectId, tableName)) {
							retVal = true;
						}

						values = null;

						return retVal;
				}

				/// <summary>
				/// These overloads convert string table or column names and forward to the
				/// otString/otString writer.
				/// </summary>
				public virtual bool PutDataAsStringForColumnNamed(string /* _Nonnull */ tableName, long objectId, otString /* _Nonnull */ colName, otString /* _Nonnull */ value)
				{
					otString tableNameOT = otString.CreateString(tableName);
						bool retVal = PutDataAsStringForColumnNamed(tableNameOT, objectId, colName, value);
						tableNameOT = null;
						return retVal;
				}

				public virtual bool PutDataAsStringForColumnNamed(otString /* _Nonnull */ tableName, long objectId, string /* _Nonnull */ colName, otString /* _Nonnull */ value)
				{
					otString colNameOT = otString.CreateString(colName);
						bool retVal = PutDataAsStringForColumnNamed(tableName, objectId, colNameOT, value);
						colNameOT = null;
						return retVal;
				}

				public virtual bool PutDataAsStringForColumnNamed(string /* _Nonnull */ tableName, long objectId, string /* _Nonnull */ colName, otString /* _Nonnull */ value)
				{
					otString colNameOT = otString.CreateString(colName);
					otString tableNameOT = otString.CreateString(tableName);
						bool retVal = PutDataAsStringForColumnNamed(tableNameOT, objectId, colNameOT, value);
					colNameOT = null;
					tableNameOT = null;
						return retVal;
				}

				/// <summary>
				/// Int64 form of the index-based writer; false when tableName is null or the index
				/// maps to no column.
				/// </summary>
				public virtual bool PutDataAsInt64ForColumnIndex(otString /* _Nonnull */ tableName, long objectId, int colIndex, long value)
				{
						bool retVal = false;
						otString colName = tableName != null ? MapOfColIndexToColNameForTable(tableName, colIndex) : null;

						if (colName != null) {
							retVal = PutDataAsInt64ForColumnNamed(tableName, objectId, colName, value);
						}

						return retVal;
				}

				public virtual bool PutDataAsInt64ForColumnIndex(string /* _Nonnull */ tableName, long objectId, int colIndex, long value)
				{
					otString tableNameOT = otString.CreateString(tableName);
						bool retVal = PutDataAsInt64ForColumnIndex(tableNameOT, objectId, colIndex, value);
						tableNameOT = null;
						return retVal;
				}

				/// <summary>
				/// Same two-step write as the text version, using an Int64 content value.
				/// </summary>
				public virtual bool PutDataAsInt64ForColumnNamed(otString /* _Nonnull */ tableName, long objectId, otString /* _Nonnull */ colName, long /* _Nonnull */ value)
				{
						bool retVal = false;

						otSQLContentValues values = new otSQLContentValues();
						values.AppendInt64Value(colName, value);

						if (putObjectValues(tableName, objectId, values) && IncrementDirtyCount(objectId, tableName)) {
							retVal = true;
						}

						values = null;

						return retVal;
				}

				public virtual bool PutDataAsInt64ForColumnNamed(string /* _Nonnull */ tableName, long objectId, otString /* _Nonnull */ colName, long value)
				{
					otString tableNameOT = otString.CreateString(tableName);
						bool retVal = PutDataAsInt64ForColumnNamed(tableNameOT, objectId, colName, value);
						tableNameOT = null;
						return retVal;
				}

				public virtual bool PutDataAsInt64ForColumnNamed(otString tableName, long objectId, string colName, long value)
				{
					otString colNameOT = otString.CreateString(colName);
						bool retVal = PutDataAsInt64ForColumnNamed(tableName, objectId, colNameOT, value);
						colNameOT = null;
						return retVal;
				}

				public virtual bool PutDataAsInt64ForColumnNamed(string tableName, long objectId, string colName, long value)
				{
					otString colNameOT = otString.CreateString(colName);
					otString tableNameOT = otString.CreateString(tableName);
						bool retVal = PutDataAsInt64ForColumnNamed(tableNameOT, objectId, colNameOT, value);
					colNameOT = null;
					tableNameOT = null;
						return retVal;
				}

				/// <summary>
				/// Double form of the index-based writer; false when tableName is null or the index
				/// maps to no column.
				/// </summary>
				public virtual bool PutDataAsDoubleForColumnIndex(otString tableName, long objectId, int colIndex, double value)
					{
						bool retVal = false;
						otString colName = tableName != null ? MapOfColIndexToColNameForTable(tableName, colIndex) : null;

						if (colName != null) {
							retVal = PutDataAsDoubleForColumnNamed(tableName, objectId, colName, value);
						}

						return retVal;
				}

				public virtual bool PutDataAsDoubleForColumnIndex(string tableName, long objectId, int colIndex, double value)
				{
					otString tableNameOT = otString.CreateString(tableName);
						bool retVal = PutDataAsDoubleForColumnIndex(tableNameOT, objectId, colIndex, value);
						tableNameOT = null;
						return retVal;
				}

				/// <summary>
				/// Writes a double with the same update-then-IncrementDirtyCount rule as the other
				/// named writers.
				/// </summary>
				public virtual bool PutDataAsDoubleForColumnNamed(otString tableName, long objectId, otString colName, double value)
				{
						bool retVal = false;

						otSQLContentValues values = new otSQLContentValues();
						values.AppendDoubleValue(colName, value);

						if (putObjectValues(tableName, objectId, values) && IncrementDirtyCount(objectId, tableName)) {
							retVal = true;
						}

						values = null;
						return retVal;
				}

				public virtual bool PutDataAsDoubleForColumnNamed(string tableName, long objectId, otString colName, double value)
				{
					otString tableNameOT = otString.CreateString(tableName);
						bool retVal = PutDataAsDoubleForColumnNamed(tableNameOT, objectId, colName, value);
						tableNameOT = null;
						return retVal;
				}

				public virtual bool PutDataAsDoubleForColumnNamed(otString tableName, long objectId, string colName, double value)
				{
					otString colNameOT = otString.CreateString(colName);
						bool retVal = PutDataAsDoubleForColumnNamed(tableName, objectId, colNameOT, value);
						colNameOT = null;
						return retVal;
				}

				public virtual bool PutDataAsDoubleForColumnNamed(string tableName, long objectId, string colName, double value)
				{
					otString colNameOT = otString.CreateString(colName);
					otString tableNameOT = otString.CreateString(tableName);
						bool retVal = PutDataAsDoubleForColumnNamed(tableNameOT, objectId, colNameOT, value);
					colNameOT = null;
					tableNameOT = null;
					return retVal;
				}

				/// <summary>
				/// String-name wrapper for the otString removal method further down.
				/// </summary>
				public virtual bool RemoveObjectRowFromTableWithId(string /* _Nonnull */ tableName, long iuid)
				{
					otString tableNameOT = otString.CreateString(tableName);
						bool retVal = RemoveObjectRowFromTableWithId(tableNameOT, iuid);
						tableNameOT = null;
						return retVal;
				}

				/// <summary>
				/// Sets the column at colIndex to NULL; false when the index cannot be resolved.
				/// </summary>
				public virtual bool ClearDataValueForColumnIndex(otString /* _Nonnull */ tableName, long objectId, int colIndex)
				{
						bool retVal = false;

						otString colName = tableName != null ? MapOfColIndexToColNameForTable(tableName, colIndex) : null;
						if (colName != null) {
							retVal = ClearDataValueForColumnNamed(tableName, objectId, colName);
						}

						return retVal;
				}

				public virtual bool ClearDataValueForColumnIndex(string /* _Nonnull */ tableName, long objectId, int colIndex)
				{
					otString tableNameOT = otString.CreateString(tableName);
						bool retVal = ClearDataValueForColumnIndex(tableNameOT, objectId, colIndex);
						tableNameOT = null;
						return retVal;
				}

				/// <summary>
				/// AppendNillValue puts an SQL NULL into the one column; as with the other writers,
				/// success needs exactly one updated row and a successful IncrementDirtyCount.
				/// </summary>
				public virtual bool ClearDataValueForColumnNamed(otString /* _Nonnull */ tableName, long objectId, otString /* _Nonnull */ colName)
				{
						bool retVal = false;

						otSQLContentValues values = new otSQLContentValues();
						values.AppendNillValue(colName);

						if (putObjectValues(tableName, objectId, values) && IncrementDirtyCount(objectId, tableName)) {
							retVal = true;
						}

						values = null;

						return retVal;
				}
				/// <summary>
				/// The clear overloads below only convert string arguments to otString.
				/// </summary>
				public virtual bool ClearDataValueForColumnNamed(string /* _Nonnull */ tableName, long objectId, otString /* _Nonnull */ colName)
				{
					otString tableNameOT = otString.CreateString(tableName);
						bool retVal = ClearDataValueForColumnNamed(tableNameOT, objectId, colName);
						tableNameOT = null;
						return retVal;
				}

				public virtual bool ClearDataValueForColumnNamed(otString /* _Nonnull */ tableName, long objectId, string /* _Nonnull */ colName)
				{
					otString colNameOT = otString.CreateString(colName);
						bool retVal = ClearDataValueForColumnNamed(tableName, objectId, colNameOT);
						colNameOT = null;
						return retVal;
				}

				public virtual bool ClearDataValueForColumnNamed(string /* _Nonnull */ tableName, long objectId, string /* _Nonnull */ colName)
				{
					otString colNameOT = otString.CreateString(colName);
					otString tableNameOT = otString.CreateString(tableName);
						bool retVal = ClearDataValueForColumnNamed(tableNameOT, objectId, colNameOT);
					colNameOT = null;
					tableNameOT = null;
						return retVal;
				}

				/// <summary>
				/// Removes row iuid from tableName; if the row has no local entry, there is nothing
				/// to remove and the method reports success.
				/// </summary>
				public virtual bool RemoveObjectRowFromTableWithId(otString /* _Nonnull */ tableName, long iuid)
				{
						bool retVal = false;

			if (ItemExistsLocally(iuid, tableName))
            {
                // A row that has a syncable entry is not dropped; instead its sync unique id is
                // looked up and its deletion marker is set to SYNC_DELETED_MARKER.
                if (ItemHasSyncableEntryLocally(otSQLStatements.INVALID_SUID, iuid, tableName))
                {
                    long suid = GetSyncUniqueId(iuid, tableName);
                    retVal = SetItemsDeletionMarker(suid, otSQLStatements.SYNC_DELETED_MARKER, true);
                }
                else
                {
                    // A row with no syncable entry is dropped through
                    // DropItemWithIuidFromReferringTable.
                    retVal = DropItemWithIuidFromReferringTable(iuid, tableName);
                }

                if (retVal)
                {
                    // The notification carries the table name as its object and is posted only
                    // when the mark or the drop succeeded.
                    otNotificationCenter.Instance().PostNotification(this, "RemovedManagedDataObjectFromTable", tableName);
                }
            }
            else
            {
                retVal = true;
            }

            return retVal;
				}

				/// <summary>
				/// Sets the deletion marker back to SYNC_NOT_DELETED_MARKER for a row that has a
				/// syncable entry; returns false when no such entry exists.
				/// </summary>
				public virtual bool ClearDeleteFlagForObjectRowFromTableWithId(otString /* _Nonnull */ tableName, long iuid)
				{
						bool retVal = false;

						if (ItemHasSyncableEntryLocally(otSQLStatements.INVALID_SUID, iuid, tableName)) {
							long suid = GetSyncUniqueId(iuid, tableName);
							retVal = SetItemsDeletionMarker(suid, otSQLStatements.SYNC_NOT_DELETED_MARKER, true);
						}

						return retVal;
				}

				/// <summary>
				/// Inserts a row and returns its new rowid, or -1 if no database is set, the insert
				/// fails, or IncrementDirtyCount fails for the new row.
				/// </summary>
				public virtual long AddObjectRowToTableUsingValues(otString /* _Nonnull */ tableName, otSQLContentValues /* _Nonnull */ values)
				{
						long retVal = -1;

						if (mSQLDb != null) {
							retVal = mSQLDb.Insert(tableName, values);
						}

						// The || short-circuits, so IncrementDirtyCount is called only with a real
						// rowid, never with -1.
						if ((retVal == -1) || !IncrementDirtyCount(retVal, tableName)) {
							retVal = -1;
						}

						return retVal;
				}

				public virtual long AddObjectRowToTableUsingValues(string /* _Nonnull */ tableName, otSQLContentValues /* _Nonnull */ values)
				{
					otString tableNameOT = otString.CreateString(tableName);
						long retVal = AddObjectRowToTableUsingValues(tableNameOT, values);
						tableNameOT = null;
						return retVal;
				}


				/// <summary>
				/// Public form of putObjectValues: updates several columns at once, then calls
				/// IncrementDirtyCount for the row.
				/// </summary>
				public virtual bool PutObjectValues(otString /* _Nonnull */ tableName, long objectId, otSQLContentValues /* _Nonnull */ values)
				{
						bool retVal = false;

						if (putObjectValues(tableName, objectId, values) && IncrementDirtyCount(objectId, tableName)) {
							retVal = true;
						}

						return retVal;
				}



				/// <summary>
				/// Updates the row whose rowid is objectId and succeeds only when exactly one row
				/// is affected; with zero matches or several, it returns false and the caller skips
				/// IncrementDirtyCount.
				/// </summary>
				protected virtual bool putObjectValues(otString /* _Nonnull */ tableName, long objectId, otSQLContentValues /* _Nonnull */ values)
				{
						bool retVal = false;

					otSQLArgs sqlArgs = new otSQLArgs();
						sqlArgs.AddInt64(objectId);

						if (mSQLDb.Update(tableName, values, " WHERE rowid = ?", sqlArgs) == 1) {
							retVal = true;
						}

					sqlArgs = null;

						return retVal;
				}

				/// <summary>
				/// Rebuilds __4_process_orderings__ and __5_table_to_table_dependencies__ from the
				/// children of dependencyGraph inside one transaction; the root's own table is not
				/// written, only each child subtree.
				/// </summary>
				public virtual bool SetTableDependency(otSyncDependencyGraph /* _Nonnull */ dependencyGraph)
				{
					bool retVal = false;

			mSQLDb.BeginTransaction();

			// make sure the process_orderings table exists and is fully cleared
            if (!TableExists("__4_process_orderings__"))
            {
                // A missing table is created; the dependency map also gets an index on its parent
                // id and child table name.
                mSQLDb.ExecuteSchemaChange(otSQLStatements.CREATE_PROCESS_ORDER_TABLE_STATEMENT());
            }
            else
            {
                otString sql = otString.StringWithFormat("DELETE FROM %1$@", "__4_process_orderings__");
                if (mSQLDb.Execute(sql))
                {
                    // Deleting the table's sqlite_sequence row restarts its SQLite AUTOINCREMENT
                    // counter, so the cleared table numbers new rows again from the start. This
                    // runs only if the DELETE succeeded.
                    sql = otString.StringWithFormat("DELETE FROM sqlite_sequence where name='%1$@'", "__4_process_orderings__");
                    mSQLDb.Execute(sql);
                }
            }

            // make sure the table_to_table_dependency_map table exists and is fully cleared
            if (!TableExists("__5_table_to_table_dependencies__"))
            {
                mSQLDb.ExecuteSchemaChange(otSQLStatements.CREATE_DEPENDENCY_MAP_TABLE_STATEMENT());
                mSQLDb.ExecuteSchemaChange(otSQLStatements.CREATE_DEPENDENCY_MAP_TABLE_INDEX_FOR_PARENT_ID_AND_CHILD_TABLE_NAME_STATEMENT());
            }
            else
            {
                otString sql = otString.StringWithFormat("DELETE FROM %1$@", "__5_table_to_table_dependencies__");
                if (mSQLDb.Execute(sql))
                {
                    sql = otString.StringWithFormat("DELETE from sqlite_sequence where name='%1$@'", "__5_table_to_table_dependencies__");
                    mSQLDb.Execute(sql);
                }
            }

		// In this method retVal means that a failure happened: a null child or a failed
		// addDependency sets it and stops the loop.
		int childCount = dependencyGraph.getTotalChildren();
					for (int i = 0; i < childCount; i++) {
						otSyncDependencyGraph dependency = dependencyGraph.getChildAt(i);

						if (dependency == null || !addDependency(dependency)) {
							retVal = true;
							break;
						}
					}

            // EndTransaction is reached on both success and failure; the return value negates
            // retVal, so true means every child was added.
            mSQLDb.EndTransaction();

			return !retVal;
				}

				/// <summary>
				/// Writes one node and its whole subtree depth-first. Each node's process-order row
				/// is inserted before its children's rows, so with root A having children B (with
				/// child C) and D, the ids follow the order A, B, C, D from the current
				/// mNextAvailId.
				/// </summary>
				protected virtual bool addDependency(otSyncDependencyGraph /* _Nonnull */ dependencyGraph) {

					bool errorOccurred = false;

					if (dependencyGraph != null) {

			// Will hold the rowid of the newly inserted process-order row, which becomes
			// process_ordering_id for this node's dependency-map rows.
			long processOrderId = -1;

			// see if dependency graph already exists in table
            long parentId = -1;

			// The table name is bound once and reused both for the lookup and for the delete of
			// the old process-order row.
			otSQLArgs sqlArgs = new otSQLArgs();
			sqlArgs.AddString(dependencyGraph.GetTableName());

			ISQLCursor cursor = mSQLDb.CreateCursorFromQueryWithBindArgs(otSQLStatements.SELECT_ROWID_FROM_PROCESS_TABLE_WHERE_TABLE_NAME_STATEMENT(), sqlArgs);
				if (cursor != null && cursor.First())
                {
					// A table that was written earlier in the same walk is found here, and its old
					// dependency-map rows are cleared before it is written again.
					parentId = cursor.GetInt64AtCol(0);

					// if found then clear the child_dep rows so it can be reset
                    if (parentId != -1)
                    {
						otSQLArgs tempBindArgs = new otSQLArgs();
						tempBindArgs.AddInt64(parentId);
						mSQLDb.ExecuteWithBindArgs(otSQLStatements.DELETE_FROM_DEPENDENCY_MAP_TABLE_WHERE_PARENT_ID_STATEMENT(), tempBindArgs);
						tempBindArgs = null;
                    }

                }
            // The old process-order row for this table is deleted next, so the insert below leaves
            // one row per table name, carrying the newest id.
            cursor = null;

            // delete the entry from the process order table using bind-arg
            mSQLDb.ExecuteWithBindArgs(otSQLStatements.DELETE_FROM_PROCESS_ORDER_TABLE_WHERE_TABLE_NAME_STATEMENT(), sqlArgs);

			// add a new entry to the process order table using content values
			otSQLContentValues values = new otSQLContentValues();

			values.AppendStringValue("table_name", dependencyGraph.GetTableName());
			// The post-increment stores the current value, then advances the field for the next
			// node.
			values.AppendInt64Value("id", (long)mNextAvailId++);

            // Insert returns the new rowid, or -1 on failure; -1 marks this node as failed and
            // skips all of its children.
            if ((processOrderId = mSQLDb.Insert("__4_process_orderings__", values)) != -1)
            {

					int childCount = dependencyGraph.getTotalChildren();
					for (int i = 0; i < childCount; i++) {

						otString childRefColName = dependencyGraph.getChildRefColNameAt(i);
						otSyncDependencyGraph child = dependencyGraph.getChildAt(i);
						// A child reference column is recorded only if it is non-null and is not
						// the literal text "null".
						if (childRefColName != null && !childRefColName.Equals("null", true)) {
							otSQLContentValues values2 = new otSQLContentValues();

							// Each dependency-map row links this node's process-order rowid to the
							// child table name and to the column through which the parent refers
							// to the child.
							values2.AppendInt64Value("process_ordering_id", processOrderId);
							values2.AppendStringValue("child_table_name", child.GetTableName());
							values2.AppendStringValue("parent_referring_column_name", childRefColName);

							mSQLDb.Insert("__5_table_to_table_dependencies__", values2);

							values2 = null;
						}

						// Recursion follows right after the child's map row, and the first failure
						// anywhere in the subtree stops this loop.
						if (child != null && !addDependency(child)) {
							errorOccurred = true;
							break;
						}

					}

             }
            else
            {
				errorOccurred = true;
            }

					values = null;
					sqlArgs = null;

					}

					// Returns true when dependencyGraph is null, because no error was recorded.
					return !errorOccurred;
				}

				/// <summary>
				/// Looks up the sequence number for row iuid of tableName by joining it with
				/// __0_syncable_items__; returns INVALID_SUID if there is no joined row.
				/// </summary>
				public virtual long GetSequenceNumber(otString tableName, long iuid)
		    {
						long retVal = otSQLStatements.INVALID_SUID;

						// SELECT * over "__0_syncable_items__, tableName" lists the syncable-items
						// columns first, which keeps the fixed JOINED_* column indexes stable
						// whatever the columns of tableName are.
						otMutableString mStr = otMutableString.CreateMutableString(otSQLStatements.SQL_DEFAULT_QUERY_LENGTH);
			mStr.Strcpy("SELECT * FROM ");
			mStr.Append("__0_syncable_items__", -1);
			mStr.Append(",", -1);
			mStr.Append(tableName, -1);
			mStr.Append(" WHERE ", -1);
			mStr.Append("__0_syncable_items__", -1);
			mStr.Append(".", -1);
			mStr.Append("id", -1);
			mStr.Append("=", -1);
			mStr.Append(tableName, -1);
			mStr.Append(".", -1);
			mStr.Append("syncable_item_id", -1);
			mStr.Append(" AND ", -1);
			mStr.Append(tableName, -1);
			mStr.Append(".rowid = ?", -1);

					otSQLArgs sqlArgs = new otSQLArgs();
					sqlArgs.AddInt64(iuid);

					ISQLCursor cursor = mSQLDb.CreateCursorFromQueryWithBindArgs(mStr.ToOTString(), sqlArgs);

		    // Only the first joined row is read, and only when the cursor reports that the checked
		    // column index exists.
		    if ((cursor != null) && cursor.First() && cursor.ColumnAtIndexExists(otSQLStatements.JOINED_SYNC_UNIQUE_ID_COL_ID))
            {
				retVal = cursor.GetInt64AtCol(otSQLStatements.JOINED_SEQUENCE_NUMBER_COL_ID);
            }

					mStr = null;
					sqlArgs = null;
					cursor = null;

					return retVal;
		    }

				/// <summary>
				/// Forwards directly to mSQLDb.
				/// </summary>
				public virtual otArray<otString> GetColumnNamesForTable(otString tableName)
				{
						return mSQLDb.ColumnNamesForTable(tableName);
				}

				/// <summary>
				/// Reads column 1 of the first row returned by
				/// SELECT_CACHED_SEQUENCE_NUMBER_STATEMENT; returns 0 if there is no row or that
				/// column does not exist.
				/// </summary>
				public virtual long GetCachedSequenceNumber()
		    {
						long retVal = 0;

			ISQLCursor cursor = mSQLDb.CreateCursorFromQuery(otSQLStatements.SELECT_CACHED_SEQUENCE_NUMBER_STATEMENT());

            if ((cursor != null) && cursor.First() && cursor.ColumnAtIndexExists(1))
            {
				retVal = cursor.GetInt64AtCol(1);
            }

					cursor = null;

					return retVal;

		    }

		    /// <summary>
		    /// Delegates id generation entirely to otInt64.GenerateUniqueId.
		    /// </summary>
		    public virtual long GenerateUniqueId()
		    {
		        return otInt64.GenerateUniqueId();
		    }

				/// <summary>
				/// BeginSQLTransaction and EndSQLTransaction return false when no database is set;
				/// otherwise they return the database's own result.
				/// </summary>
				public virtual bool BeginSQLTransaction()
				{
						if (mSQLDb == null) {
							return false;
						}
						return mSQLDb.BeginTransaction();
				}

				public virtual bool EndSQLTransaction()
				{
						if (mSQLDb == null) {
							return false;
						}
						return mSQLDb.EndTransaction();
				}

				/// <summary>
				/// With no database set, rollback is a silent no-op.
				/// </summary>
				public virtual void RollbackSQLTransaction()
				{
						if (mSQLDb != null) {
							mSQLDb.RollbackTransaction();
						}
				}

				/// <summary>
				/// Null listeners are ignored, and so is any call made while no database is set.
				/// </summary>
				public virtual void AddChangeListener(ISQLDatabaseChangeListener listener)
				{
						if (mSQLDb != null && listener != null) {
							mSQLDb.AddChangeListener(listener);
						}
				}

				public virtual void RemoveChangeListener(ISQLDatabaseChangeListener listener)
				{
						if (mSQLDb != null && listener != null) {
							mSQLDb.RemoveChangeListener(listener);
						}
				}

			/// <summary>
			/// Forwards the hold flag to the database.
			/// </summary>
			public virtual void HoldDatabaseChangedEvents(bool hold)
			{
						if (mSQLDb != null) {
							mSQLDb.HoldDatabaseChangedEvents(hold);
						}
			}

				public virtual bool MigrateEncodingIfNecessary()
				{
			bool retVal = false;

			// Encoding migration runs only when a database is set.
			if (mSQLDb != null)
			{
				mSQLDb.MigrateEncodingIfNecessary();
			}

			return retVal;
				}

		}
}
