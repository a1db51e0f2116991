/*
 * A database connection offering transactions, plain and bound SQL execution, and row queries. It
 * can also insert and update rows from content values. Further methods report encoding validity
 * and whether the connection needs a pool reset or is still valid for reuse.
 */
using core.talleVia.thread;
using core.talleVia.util;
using core.talleVia.prideDexs;
using core.talleVia.types;

namespace core.otData.sql.util
{
	internal interface ISQLConnection : IObject
	{
		bool Open ();

		void Close ();

		/// <summary>
		/// Beginning and ending a transaction each return a bool, while RollbackTransaction returns
		/// nothing, so a failed rollback cannot be seen from its result.
		/// </summary>
		bool BeginTransaction ();

		bool EndTransaction ();

		void RollbackTransaction ();

		bool IsInTransaction ();

		bool Execute (string sqlString);

		bool Execute (IString sqlString, otSQLArgs bindArgs);

		/// <summary>
		/// Schema changes go through their own entry point rather than plain Execute.
		/// </summary>
		bool ExecuteSchemaChange (string sqlString);

		otArray<otSQLRow> CreateRowsArrayFromQuery (string sqlStatement, otSQLArgs bindArgs);

		/// <summary>
		/// Update takes a where clause with separately bound arguments; Insert takes only the table
		/// and its values.
		/// </summary>
		long Update (IString tableName, otSQLContentValues values, IString whereClause, otSQLArgs whereArgs);

		long Insert (IString tableName, otSQLContentValues values);

		string GetLastErrorMessage ();

		bool ConnectionRequiresPoolReset ();

		void InvalidateConnectionForReuse ();

		bool ValidForReuse ();

		bool IsDatabaseEncodingValid ();

		bool MigrateToProperEncoding ();
	}
}
