using System;

namespace core.otData.sql
{
    /// <summary>
    /// Result codes of the native sqlite3 calls that SqliteStatement checks.
    /// </summary>
    internal enum SQLiteResult
    {
        OK = 0,
        ROW = 100,
        DONE = 101
    }

    /// <summary>
    /// Column types returned by sqlite3_column_type.
    /// </summary>
    internal enum SQLColType
    {
        INTEGER = 1,
        FLOAT = 2,
        TEXT = 3,
        BLOB = 4,
        NULL = 5
    }

    internal static class Sqlite3
    {
        /// <summary>
        /// Tells sqlite3_bind_* to copy the value before the call returns.
        /// </summary>
        public static readonly IntPtr SQLITE_TRANSIENT = new IntPtr(-1);
    }
}
