/*
 * Wraps one database handle obtained through IoC and runs SQL against it: Open creates and opens
 * the handle lazily, Close and Dispose release it, and the query and write methods return false,
 * null or -1 while it is closed. Statements are prepared, bound with 1-based parameters and
 * stepped to the end, and they count as successful only when the final status is Done. Nested
 * transactions share one depth counter: BEGIN is issued only at depth 0, each level adds a
 * SAVEPOINT, and COMMIT is issued when the count returns to 0. Schema changes go through their own
 * entry point, which flags the connection for a pool reset, and a second flag marks the connection
 * as no longer reusable.
 */
using System;
using static core.deprecated.dortaRia.common.otEnum;
using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.util;

namespace core.otData.sql.util;

internal class otSQLConnection: otObject, IDisposable, ISQLConnection
{
#pragma warning disable 414
    /// <summary>
    /// Set once in the constructor and passed to the database's Open each time a new handle is
    /// created.
    /// </summary>
    private IStorageFile? mDatabaseFile = null;
    private int mOpenMode;
    /// <summary>
    /// Counts nested BeginTransaction levels; 0 means no transaction, and only the outermost level
    /// issues BEGIN and COMMIT.
    /// </summary>
    private int mTransactionDepthCount = 0;
    /// <summary>
    /// Null whenever the connection is closed or the last Open failed; every method that touches
    /// the database checks this first.
    /// </summary>
    private IDatabase? mInternalDatabase = null;
    /// <summary>
    /// Set by ExecuteSchemaChange and cleared only when a depth-0 transaction begins, so it reports
    /// schema changes made since the last outermost BEGIN.
    /// </summary>
    private bool mConnectionPoolResetRequired = false;
    /// <summary>
    /// Starts true, and only InvalidateConnectionForReuse changes it, to false; nothing here sets
    /// it back.
    /// </summary>
    private bool mValidForReuse = true;
    private TextEncodingType mEncoding;
#pragma warning restore 414
    
    public otSQLConnection(IStorageFile databaseFile, int openMode, TextEncodingType encoding): base()
    {
        mDatabaseFile = databaseFile;
        mOpenMode = openMode;
        mTransactionDepthCount = 0;
        mInternalDatabase = null;
        mConnectionPoolResetRequired = false;
        mValidForReuse = true;
        mEncoding = encoding;
    }

    public virtual void Dispose()
    {
        Close();
    }

    public virtual bool Open()
    {
        bool success = true;

        // When a handle already exists, this returns true without reopening it.
        if (mInternalDatabase == null)
        {
            mInternalDatabase = IoC.Get<IDatabase>();

            // The encoding is assigned before Open is called, so it is in place when the file is
            // opened.
            mInternalDatabase!.Encoding = mEncoding;
            success = mInternalDatabase!.Open(mDatabaseFile!, mOpenMode);
            if (!success)
            {
                // Dropping the failed handle lets a later Open try again and makes the other
                // methods treat the connection as closed.
                mInternalDatabase = null;
            }
        }

        return success;
    }

    public virtual void Close()
    {
        // A second call, or a call before Open, finds null and does nothing.
        if (mInternalDatabase != null)
        {
            mInternalDatabase!.Close();
            mInternalDatabase = null;
        }
    }

    public virtual bool BeginTransaction()
    {
        bool success = true;
        if (mTransactionDepthCount == 0)
        { 
            // Starting a new transaction at depth 0.
            // If the open mode is READWRITE, use an IMMEDIATE TRANSACTION, which immediately acquires a RESERVED lock 
            // for the database. This way, if there are any competing READWRITE connections at the time this is done
            // we lose now, rather than later. We can't do this for a READONLY connection, because the operation is not allowed.
            // Therefore for READONLY connections we must use a regular transaction which simply starts a DEFERRED TRANSACTION
            // that defers its table read locks as long as it can.
            mConnectionPoolResetRequired = false;

            if (mOpenMode == otSQLConstants.OT_SQLITE_READWRITE)
            {
                success = execute("BEGIN IMMEDIATE TRANSACTION", null);
            }
            else
            {
                success = execute("BEGIN", null);
            }
        }

        // When already nested, success is still true here, so the only step is adding a savepoint.
        if (success)
        {
            // Increment the transaction depth counter and call SAVEPOINT
            mTransactionDepthCount++;
            // Every level, including the outermost, pushes a savepoint under the same name;
            // SQLite's RELEASE and ROLLBACK TO act on the most recent savepoint with that name, so
            // each level pairs with its own.
            success = execute("SAVEPOINT save", null);
        }

        return success;
    }

    public virtual bool EndTransaction()
    {
        bool success = false;

        if (mTransactionDepthCount > 0)
        {
            success = execute("RELEASE SAVEPOINT save", null);
        }

        // Example: at depth 2 the first call releases the inner savepoint and leaves depth 1
        // without committing; the second call releases the outer savepoint, reaches 0 and returns
        // the COMMIT result in place of the RELEASE result.
        mTransactionDepthCount--;
        if (mTransactionDepthCount == 0)
        { 
            // We have released the outermost, so issue a COMMIT
            success = execute("COMMIT", null);
        }

        return success;
    }

    public virtual void RollbackTransaction()
    {
        // In SQLite, ROLLBACK TO undoes the changes made since the latest savepoint but keeps that
        // savepoint open, and the depth is not changed here, so the caller still closes the level
        // with EndTransaction.
        execute("ROLLBACK TO SAVEPOINT save", null);
    }

    public virtual bool IsInTransaction()
    {
        return mTransactionDepthCount > 0;
    }

    public virtual bool Execute(string? sqlString)
    {
        IString? string16 = otString.CreateString(sqlString);
        bool ret = Execute(string16!, null);
        string16 = null;
        return ret;
    }

    public virtual bool Execute(IString sqlString, otSQLArgs? bindArgs)
    {
        // CREATE TABLE and ALTER TABLE statements are refused with an exception so that they go
        // through ExecuteSchemaChange, which raises the pool-reset flag.
        if (sqlString.StartsWith("CREATE TABLE", false) ||
            sqlString.StartsWith("ALTER TABLE", false))
        {
            throw new otException(otString.StringWithFormat("using CREATE and ALTER statements here can lead to connection inconsistencies. Use the ExecuteSchemaChange API instead. '%1$@'", sqlString.ToPlatformString()).ToPlatformString());
        }

        return execute(sqlString.ToPlatformString(), bindArgs);
    }

    public virtual bool ExecuteSchemaChange(string? sqlString)
    {
        // The flag is raised before the statement runs, so it stays set even if the statement
        // fails.
        mConnectionPoolResetRequired = true;
        return execute(sqlString, null);
    }

    private bool execute(string? sqlString, otSQLArgs? bindArgs)
    {
        if (mInternalDatabase == null)
        {
            return false;
        }

        bool success = false;

        // The using block disposes the statement on every path out of it.
        using (IStatement? statement = mInternalDatabase!.CreateStatement(sqlString!))
        {
            if (statement!.Status() == StatementStatus.Ready)
            {
                if (bindArgs != null)
                {
                    for (int i = 0; i < bindArgs.Length(); i++)
                    {
                        // SQL parameters are 1-based, so bindArgs element 0 binds to parameter 1;
                        // each argument is bound as text or as NULL through bindValue.
                        bindValue(statement, i + 1, bindArgs.GetAt(i)?.ToPlatformString());

                        if (statement.Status() == StatementStatus.Failed)
                        {
                            break;
                        }
                    }
                }

                if (statement.Status() != StatementStatus.Failed)
                {
                    statement.Step();

                    // Any result rows are stepped over and discarded; success requires the final
                    // status to be Done, so an error partway through returns false.
                    while (statement.Status() == StatementStatus.Row)
                    {
                        statement.Step();
                    }

                    success = (statement.Status() == StatementStatus.Done);
                }
            }
        }

        return success;
    }

    public virtual otArray<otSQLRow>? CreateRowsArrayFromQuery(string sqlStatement, otSQLArgs? bindArgs)
    {
        return createRowsArrayFromQuery(sqlStatement, bindArgs);
    }

    public virtual otArray<otSQLRow>? CreateRowsArrayFromQuery(IString sqlStatement, otSQLArgs? bindArgs)
    {
        return createRowsArrayFromQuery(sqlStatement.ToPlatformString(), bindArgs);
    }

    private otArray<otSQLRow>? createRowsArrayFromQuery(string? sqlStatement, otSQLArgs? bindArgs)
    {
        if (sqlStatement == null)
        {
            throw new otArgumentNullException("sqlStatement");
        }

        if (mInternalDatabase == null)
        {
            // Returns null, not an empty array, when the connection is closed.
            return null;
        }

        otMutableArray<otSQLRow>? rowsArray = null;
        IStatement? statement = null;

        using (statement = mInternalDatabase!.CreateStatement(sqlStatement))
        {
            if (statement!.Status() == StatementStatus.Ready)
            {
                if (bindArgs != null)
                {
                    for (int i = 0; i < bindArgs.Length(); i++)
                    {
                        bindValue(statement, i + 1, bindArgs.GetAt(i)?.ToPlatformString());

                        if (statement.Status() == StatementStatus.Failed)
                        {
                            break;
                        }
                    }
                }

                if (statement.Status() != StatementStatus.Failed)
                {
                    // The array is created only after binding succeeds, so a query with no rows
                    // returns an empty array while a binding failure returns null.
                    rowsArray = new otMutableArray<otSQLRow>();
                    while (statement.Step() == StatementStatus.Row)
                    {
                        // Each row becomes an otSQLRow that holds its column values in column
                        // order.
                        int count = statement.ColumnCount();
                        otSQLRow? sqlRow = new otSQLRow();

                        for (int i = 0; i < count; i++)
                        {
                            sqlRow.AddColumn(statement.ColumnValue(i));
                        }

                        rowsArray!.Append(sqlRow);
                        sqlRow = null;
                    }

                    if (statement.Status() != StatementStatus.Done)
                    {
                        // If stepping ended in anything other than Done, the rows read so far are
                        // discarded and null is returned.
                        rowsArray = null;
                    }
                }
                else
                {
                    otLogger.Instance().LogWarning(otString.StringWithWChars("IStatement error status!"));
                }
            }
        }

        statement = null;
        return rowsArray;
    }

    public virtual long Update(IString tableName, otSQLContentValues? values, IString whereClause, otSQLArgs? whereArgs)
    {
        return update(tableName.ToPlatformString(), values, whereClause.ToPlatformString(), whereArgs);
    }

    private long update(string? tableName, otSQLContentValues? values, string whereClause, otSQLArgs? whereArgs)
    {
        if (tableName == null)
        {
            throw new otArgumentNullException("tableName");
        }
        if (values == null)
        {
            throw new otArgumentNullException("values");
        }
        if (whereClause == null)
        {
            throw new otArgumentNullException("whereClause");
        }
        if (mInternalDatabase == null)
        {
            return -1;
        }

        long nRows = -1;
        // The statement is built as "UPDATE t SET a = @a, b = @b " followed by whereClause, so
        // whereClause has to carry its own WHERE keyword.
        otMutableString sqlString = otMutableString.CreateMutableStringWithFormat("UPDATE %1$@ SET ", tableName);

        int count = 0;
        for (int i = 0; i < values.Length(); i++)
        {
            otString key = values.GetKeyAt(i)!;

            if (count++ > 0)
            {
                sqlString!.Append(", ");
            }

            sqlString!.Append(key);
            sqlString!.Append(" = @");
            sqlString!.Append(key);
        }

        sqlString!.Append(' ');
        sqlString!.Append(whereClause);
        // With no values, no statement is run and -1 is returned.
        if (count > 0)
        {
            // The number of rows changed is taken as the growth of the database's total change
            // count across this one statement.
            long totalChanges = mInternalDatabase!.TotalChanges();
            IStatement? statement = null;

            using (statement = mInternalDatabase.CreateStatement(sqlString.ToPlatformString()))
            {
                if (statement!.Status() == StatementStatus.Ready)
                {
                    // Bind the column values
                    int whereArgsCount = 0;
                    int parameterCount = statement.ParameterCount();
                    // Example: for "UPDATE t SET name = @name WHERE id = ?", parameter 1 is named
                    // "@name" and is bound from values using the name after its first character,
                    // "name". Parameter 2 has no name and takes whereArgs element 0, so unnamed
                    // parameters consume whereArgs in order. The loop stops once the status leaves
                    // Ready.
                    for (int i = 1; (statement!.Status() == StatementStatus.Ready) && (i <= parameterCount); i++)
                    {
                        string? parameterName = statement.ParameterName(i);
                        IString? parameterString = (parameterName != null) ? otString.CreateString(parameterName) : null;
                        IString? value = (parameterString == null || parameterString!.Length() == 0) ?
                            whereArgs!.GetAt(whereArgsCount++)!.ToOTString() : values.GetValueAsString(parameterString.Substring(1, parameterString.Length()));
                        bindValue(statement, i, value?.ToPlatformString());
                        parameterString = null;
                    }

                    if (statement!.Status() == StatementStatus.Ready)
                    {
                        // Execute the query
                        statement!.Step();
                        if (statement!.Status() == StatementStatus.Done)
                        {
                            nRows = mInternalDatabase!.TotalChanges() - totalChanges;
                        }
                    }
                }
            }

            statement = null;
        }

        sqlString = null;
        return nRows;
    }

    public virtual long Insert(IString tableName, otSQLContentValues? values)
    {
        return insert(tableName.ToPlatformString(), values);
    }

    private long insert(string? tableName, otSQLContentValues? values)
    {
        if (tableName == null)
        {
            throw new otArgumentNullException("tableName");
        }
        if (mInternalDatabase == null)
        {
            return -1;
        }

        long insertedRowid = -1;
        otDictionary? columnValueDict = null;
        // Build the INSERT statement
        otMutableString sqlString = otMutableString.CreateMutableString("INSERT INTO ");
        sqlString!.Append(tableName);
        // With no values, the statement becomes "INSERT INTO t DEFAULT VALUES" and nothing is
        // bound.
        if (values != null && values.Length() > 0)
        {
            bool failed = false;
            columnValueDict = new otDictionary();
            otMutableString columnString = otMutableString.CreateMutableString(" (");
            otMutableString valuesString = otMutableString.CreateMutableString(" VALUES (");
            int columnCount = 0;

            // Form a command string
            for (int i = 0; !failed && (i < values.Length()); i++)
            {
                otString? key = values.GetKeyAt(i);

                if (key == null)
                {
                    failed = true;
                }
                else
                {
                    otString? valueString = values.GetValueAsString(key);
                    otByteArray? value = values.GetValueAsBlob(key);

                    if (columnCount++ > 0)
                    {
                        columnString!.Append(", ");
                        valuesString!.Append(", ");
                    }

                    columnString!.Append(key);
                    valuesString!.Append('@');
                    valuesString!.Append(key);

                    // Keep track so we can bind them
                    if (valueString != null || value == null)
                    {
                        columnValueDict.SetValueForKey(key, valueString);
                    }
                    else
                    {
                        columnValueDict.SetValueForKey(key, value);
                    }
                }
            }

            if (!failed)
            {
                columnString!.Append(") ");
                valuesString!.Append(") ");
                // Put it all together
                sqlString!.Append(columnString);
                sqlString!.Append(valuesString);
            }

            columnString = null;
            valuesString = null;
        }
        else
        {
            sqlString!.Append(" DEFAULT VALUES");
        }

        // Now prepare this command string
        IStatement? statement = null;

        using (statement = mInternalDatabase!.CreateStatement(sqlString.ToPlatformString()))
        {
            if (statement!.Status() == StatementStatus.Ready)
            {
                // We can bind the columns
                if (columnValueDict != null)
                {
                    otArray<otObject>? keysArray = columnValueDict.GetKeys();

                    for (int i = 0; i < keysArray!.Length(); i++)
                    {
                        IString? key = (keysArray.GetAt(i) as IString)!;
                        otMutableString paramName = otMutableString.CreateMutableString("@");
                        paramName!.Append(key.ToPlatformString());
                        // Parameters are looked up by their "@key" name rather than by position,
                        // so the binding does not depend on the order in which GetKeys returns the
                        // keys.
                        int index = statement!.ParameterIndex(paramName.ToPlatformString());
                        paramName = null;

                        IString? value = columnValueDict.GetValueForKey(keysArray.GetAt(i)!) as IString;
                        otByteArray? blob = columnValueDict.GetValueForKey(keysArray.GetAt(i)!) as otByteArray;

                        if (value != null || blob == null)
                        {
                            bindValue(statement, index, value?.ToPlatformString());
                        }
                        else
                        {
                            bindBlob(statement, index, blob);
                        }

                        if (statement!.Status() == StatementStatus.Failed)
                        {
                            break;
                        }
                    }
                }

                if (statement!.Status() == StatementStatus.Ready)
                {
                    // Now execute the statement
                    statement!.Step();
                    if (statement!.Status() == StatementStatus.Done)
                    {
                        // The new row's rowid is returned only when the step finished with Done;
                        // otherwise the result stays -1.
                        insertedRowid = mInternalDatabase!.LastInsertedRowId();
                    }
                }
            }
        }

        sqlString = null;
        columnValueDict = null;
        statement = null;
        return insertedRowid;
    }

    public virtual string? GetLastErrorMessage()
    {
        if (mInternalDatabase == null)
        {
            return null;
        }

        return mInternalDatabase.LastErrorMessage();
    }

    public virtual bool ConnectionRequiresPoolReset()
    {
        return mConnectionPoolResetRequired;
    }

    private void bindValue(IStatement statement, int index, string? value)
    {
        // A null value, or text that matches the NULL constant under Stricmp's case-insensitive
        // comparison, is bound as SQL NULL, so the text "null" in any letter case reaches the
        // database as NULL.
        if (value == null || otStringUtilities.Stricmp(value, otSQLConstants.OT_SQLITE_null_VALUE_STRING) == 0)
        {
            statement!.BindValue(index, null);
        }
        else
        {
            statement!.BindValue(index, value);
        }
    }

    private void bindBlob(IStatement statement, int index, otByteArray value)
    {
        statement.BindBlob(index, value);
    }

    public virtual void InvalidateConnectionForReuse()
    {
        mValidForReuse = false;
    }

    public virtual bool ValidForReuse()
    {
        return mValidForReuse;
    }

    public virtual bool IsDatabaseEncodingValid()
    {
        // Reports false while the connection is closed.
        return (mInternalDatabase != null) && mInternalDatabase.IsDatabaseEncodingValid();
    }

    public virtual bool MigrateToProperEncoding()
    {
        return (mInternalDatabase != null) && mInternalDatabase.MigrateToProperEncoding();
    }
}
