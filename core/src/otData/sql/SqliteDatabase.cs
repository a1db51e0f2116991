/*
 * Wraps the native SQLite library through P/Invoke as an IDatabase. The static constructor sets
 * process-wide data and temp directories and registers close and reopen callbacks with
 * WindowsFileTracker. Open opens the file under a per-path lock, records it with the tracker,
 * switches to WAL and enforces the configured text encoding; if an existing file differs, it is
 * rebuilt into a new file and reopened. Open and Close swap the native handle atomically, and
 * statements run on whichever handle is current. The encoding must be set before Open, because
 * Open reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using static core.deprecated.dortaRia.common.otEnum;
using core.otData.sql.util;
using core.talleVia.exception;
using core.talleVia.file.windows;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.types;

namespace core.otData.sql
{
    class SqliteDatabase : IDatabase, IObject
    {
        /// <summary>
        /// SQLite open flags; Open combines them, for example FullMutex|SharedCache|ReadOnly =
        /// 0x30001.
        /// </summary>
        private const int OpenReadOnly = 0x00000001;
        private const int OpenReadWrite = 0x00000002;
        private const int OpenCreate = 0x00000004;
        private const int OpenFullMutex = 0x00010000;
        private const int OpenSharedCache = 0x00020000;

        /// <summary>
        /// Native connection handle, swapped with Interlocked so that each handle is closed once
        /// even when Open and Close race.
        /// </summary>
        private IntPtr _dbPtr;
        /// <summary>
        /// Tracker id returned by FileOpened and handed back to FileClosed.
        /// </summary>
        private Guid _fileId;
        private TextEncodingType _encoding;

        /// <summary>
        /// Raw entry point that takes a pointer to a zero-terminated UTF-8 file name.
        /// </summary>
        [DllImport("sqlite3", EntryPoint = "sqlite3_open_v2", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int sqlite3_open_v2(IntPtr filename, out IntPtr db, int flags, IntPtr vfs);
        /// <summary>
        /// Encodes the name as UTF-8 and appends a zero byte, so "a.db" becomes a 5-byte buffer.
        /// The buffer is freed in finally even if the call throws.
        /// </summary>
        private static int sqlite3_open_v2(string filename, out IntPtr db, int flags, IntPtr vfs)
        {
            var ptr = Encoding.UTF8.GetBytes(filename);
            var unmanagedPointer = IntPtr.Zero;

            try
            {
                unmanagedPointer = Marshal.AllocHGlobal(ptr.Length + 1);
                Marshal.Copy(ptr, 0, unmanagedPointer, ptr.Length);
                Marshal.WriteByte(unmanagedPointer, ptr.Length, 0);

                return sqlite3_open_v2(unmanagedPointer, out db, flags, vfs);
            }
            finally
            {
                Marshal.FreeHGlobal(unmanagedPointer);
            }
        }

        [DllImport("sqlite3", EntryPoint = "sqlite3_close", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int sqlite3_close(IntPtr db);

        [DllImport("sqlite3", EntryPoint = "sqlite3_total_changes", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int sqlite3_total_changes(IntPtr db);

        [DllImport("sqlite3", EntryPoint = "sqlite3_last_insert_rowid", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern long sqlite3_last_insert_rowid(IntPtr db);

        [DllImport("sqlite3", EntryPoint = "sqlite3_busy_timeout", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int sqlite3_busy_timeout(IntPtr db, int ms);

        /// <summary>
        /// Returns the connection's last error as UTF-16 text, read back with PtrToStringUni.
        /// </summary>
        [DllImport("sqlite3", EntryPoint = "sqlite3_errmsg16", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern IntPtr sqlite3_errmsg16(IntPtr db);

        static SqliteDatabase()
        {
            var applicationData = otApplicationData.Instance();
            var dataStoreLocation = ToSqlPath(applicationData.GetLocalFolder());
            var tempFileLocation = ToSqlPath(applicationData.GetTemporaryFolder());
            var db = IntPtr.Zero;

            try
            {
                sqlite3_open_v2(":memory:", out db, OpenReadWrite, IntPtr.Zero);

                // Paths come from ToSqlPath, so quotes inside them cannot end the SQL literal
                // early.
                using (var statement = new SqliteStatement(db, string.Format("PRAGMA data_store_directory='{0}'", dataStoreLocation)))
                {
                    if (statement.Status() == StatementStatus.Ready) statement.Step();
                }

                using (var statement = new SqliteStatement(db, string.Format("PRAGMA temp_store_directory='{0}'", tempFileLocation)))
                {
                    if (statement.Status() == StatementStatus.Ready) statement.Step();
                }
            }
            finally
            {
                sqlite3_close(db);
            }

            // The first callback closes the database tied to a tracked file. The second reopens it
            // with the OpenMode stored in the state dictionary that Open passes to FileOpened.
            WindowsFileTracker.RegisterType<SqliteDatabase>(f =>
            {
                var database = f.GetObject<SqliteDatabase>();

                if (database != null)
                {
                    database.Close();
                }
            }, fileConnection =>
            {
                var database = fileConnection.GetObject<SqliteDatabase>();

                if (database != null)
                {
                    try
                    {
                        var dbFile = otApplicationData.Instance().GetItemFromPath(fileConnection.FullPath) as IStorageFile;
                        database.Open(dbFile, (int) ((IDictionary<string, object>) fileConnection.State)["OpenMode"]);
                    }
                    finally
                    {
                    }
                }
            });
        }

        /// <summary>
        /// Maps the enum to SQLite's encoding names; any other value falls back to "UTF-8".
        /// </summary>
        private static string _nameForEncoding(TextEncodingType encoding)
        {
            switch (encoding)
            {
                case TextEncodingType.Encoding_UTF_16:
                    return "UTF-16";
                case TextEncodingType.Encoding_UTF_16LE:
                    return "UTF-16le";
                case TextEncodingType.Encoding_UTF_16BE:
                    return "UTF-16be";
                default:
                    return "UTF-8";
            }
        }

        TextEncodingType IDatabase.Encoding { set { _encoding = value; } }

        public long CompareToObject(IObject obj)
        {
            throw new NotSupportedException();
        }

        public bool IsEqual(IObject obj)
        {
            throw new NotSupportedException();
        }

        public otString ToOTString()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Finalizer closing the handle and the tracker entry of an instance that was never closed.
        /// </summary>
        ~SqliteDatabase()
        {
            Close();
        }

        public bool Open(IStorageFile databaseFile, int openMode)
        {
            if (databaseFile == null)
            {
                return false;
            }

            int outCode;
            var dbPtr = IntPtr.Zero;

            try
            {
                // Read-only mode gives 0x30001 (shared cache, read-only). Any other mode gives
                // 0x10006 (read-write, create), both with the full mutex.
                var flags = OpenFullMutex | (openMode == (int)OpenModeEnum.otOpenModeReadOnly ? OpenSharedCache | OpenReadOnly : OpenReadWrite | OpenCreate);
                // The open, the handle swap and the tracker registration for one path happen under
                // that path's lock.
                var fileSystemLock = FileSystemLocker.GetFileSystemLock(databaseFile.GetPath());
                var locked = false;

                try
                {
                    // The ref flag records whether the lock was taken, so finally exits it only in
                    // that case.
                    Monitor.Enter(fileSystemLock, ref locked);
                    outCode = sqlite3_open_v2(databaseFile.GetPath(), out dbPtr, flags, IntPtr.Zero);
                    // Reopening an instance closes its previous handle instead of leaking it.
                    var dbPtrTemp = Interlocked.Exchange(ref _dbPtr, dbPtr);
                    if (dbPtrTemp != IntPtr.Zero)
                    {
                        sqlite3_close(dbPtrTemp);
                    }
                    // The file is registered before outCode is checked. OpenMode is stored so that
                    // the tracker's reopen callback can repeat the same mode.
                    _fileId = WindowsFileTracker.FileOpened(this, databaseFile.GetPath(), new Dictionary<string, object>
                    {
                        {  "OpenMode", openMode }
                    });
                }
                finally
                {
                    if (locked)
                    {
                        Monitor.Exit(fileSystemLock);
                    }
                }

                if (outCode == 0)
                {
                    // Write-ahead logging is requested on every successful open.
                    using (var statement = CreateStatement("PRAGMA journal_mode='WAL'"))
                    {
                        statement.Step();
                    }
                }

                if (outCode == 0 && !IsDatabaseEncodingValid())
                {
                    using (var statement = new SqliteStatement(dbPtr, string.Format("PRAGMA encoding=\"{0}\"", _nameForEncoding(_encoding))))
                    {
                        if (statement.Status() != StatementStatus.Ready)
                        {
                            return false;
                        }
                        // A step that does not finish marks the open as failed, so the handle is
                        // closed below.
                        if (statement.Step() != StatementStatus.Done)
                        {
                            outCode = 1;
                        }
                    }
                    // Migration rewrites the file and reopens it. If that also fails, the
                    // exception is caught below and the open reports false.
                    if (!IsDatabaseEncodingValid() && !_migrateToProperEncoding(databaseFile, openMode))
                    {
                        throw new otException("Could not set the database encoding.");
                    }
                }

                // Close clears both the native handle and the tracker entry.
                if (outCode != 0 && dbPtr != IntPtr.Zero)
                {
                    Close();
                }
            }
            catch
            {
                outCode = 1;
            }

            if (outCode == 0)
            {
                // Makes locked operations retry for up to 10000 ms, that is 10 seconds, on the
                // current handle, which a migration may have replaced.
                sqlite3_busy_timeout(_dbPtr, 10000);
            }

            return outCode == 0;
        }

        /// <summary>
        /// Safe to call twice, for example explicitly and then from the finalizer: the exchange
        /// leaves zero behind, so the native close happens once.
        /// </summary>
        public void Close()
        {
            WindowsFileTracker.FileClosed(_fileId);
            var dbPtr = Interlocked.Exchange(ref _dbPtr, IntPtr.Zero);
            if (dbPtr != IntPtr.Zero)
            {
                sqlite3_close(dbPtr);
            }
        }

        /// <summary>
        /// Same as GetStatement; each call prepares a new statement on the current handle.
        /// </summary>
        public IStatement CreateStatement(string sqlString)
        {
            return GetStatement(sqlString);
        }

        public IStatement GetStatement(string sqlString)
        {
            return new SqliteStatement(_dbPtr, sqlString);
        }

        public long LastInsertedRowId()
        {
            return sqlite3_last_insert_rowid(_dbPtr);
        }

        public long TotalChanges()
        {
            return sqlite3_total_changes(_dbPtr);
        }

        /// <summary>
        /// All three queries read per-connection state of the current handle.
        /// </summary>
        public string LastErrorMessage()
        {
            return Marshal.PtrToStringUni(sqlite3_errmsg16(_dbPtr));
        }

        /// <summary>
        /// Compares the encoding reported by SQLite with the configured one. SQLite reports UTF-16 as
        /// UTF-16le or UTF-16be, so plain UTF-16 matches either byte order.
        /// </summary>
        public bool IsDatabaseEncodingValid()
        {
            using (var statement = new SqliteStatement(_dbPtr, "PRAGMA encoding"))
            {
                if (statement.Status() != StatementStatus.Ready || statement.Step() != StatementStatus.Row)
                {
                    return false;
                }

                var encoding = statement.ColumnValue(0).GetValueAsString().ToPlatformString();
                // Example: with Encoding_UTF_16 configured and SQLite reporting "UTF-16le", the
                // names differ but the prefix matches, so this returns true.
                return encoding == _nameForEncoding(_encoding) || (_encoding == TextEncodingType.Encoding_UTF_16 && encoding != null && encoding.StartsWith("UTF-16"));
            }
        }

        /// <summary>
        /// The public entry point always returns false; migration only happens from inside Open.
        /// </summary>
        public bool MigrateToProperEncoding()
        {
            return false;
        }

        /// <summary>
        /// Builds a copy of the open database in a uniquely named temp file with the configured
        /// encoding. It then replaces the original file with the copy and reopens it.
        /// </summary>
        private bool _migrateToProperEncoding(IStorageFile dbFile, int openMode)
        {
            var tempFile = otApplicationData.Instance().GetTemporaryFolder().CreateFile(otInt64.GenerateUniqueId() + ".sqlite");
            IntPtr newDb;

            // The encoding is set before any object is created, so it takes effect on the new
            // file.
            sqlite3_open_v2(tempFile.GetPath(), out newDb, OpenReadWrite, IntPtr.Zero);

            using (var statement = new SqliteStatement(newDb, string.Format("PRAGMA encoding=\"{0}\"", _nameForEncoding(_encoding))))
            {
                statement.Step();
            }

            // Skips SQLite's internal objects and entries without SQL, such as automatic indexes.
            // Each table sorts before its indexes and triggers, so they are created after the
            // table exists.
            using (var allSchemaQuery = new SqliteStatement(_dbPtr,
                @"
                SELECT type, name, sql
                FROM sqlite_master
                WHERE sql NOT NULL AND name NOT LIKE 'sqlite_%'
                ORDER BY tbl_name, CASE type WHEN 'table' THEN 0 ELSE 1 END
                "))
            {
                while (allSchemaQuery.Step() == StatementStatus.Row)
                {
                    var name = allSchemaQuery.ColumnValue(1).GetValueAsString().ToPlatformString();

                    using (var createStatement = new SqliteStatement(newDb, (string) allSchemaQuery.ColumnValue(2).GetValueAsString()))
                    {
                        createStatement.Step();
                    }

                    if ((string)(allSchemaQuery.ColumnValue(0).GetValueAsString()) != "table")
                    {
                        continue;
                    }

                    // Names are quoted, so a table or column named like a keyword or containing
                    // quotes still works.
                    using (var dataQuery = new SqliteStatement(_dbPtr, string.Format("SELECT * FROM {0}", QuoteIdentifier(name))))
                    {
                        var columnCount = dataQuery.ColumnCount();
                        var columnIndices = Enumerable.Range(0, columnCount).ToArray();
                        var columnNames = columnIndices.Select(i => QuoteIdentifier((string) dataQuery.ColumnName(i)));
                        var columnParams = columnIndices.Select(i => "?");
                        // For table t with columns a and b this produces INSERT INTO "t" ("a","b")
                        // VALUES (?,?).
                        var insertCommand = string.Format(
@"INSERT INTO {0}
                                              ({1})
                                              VALUES ({2})", QuoteIdentifier(name), string.Join(",", columnNames), string.Join(",", columnParams));

                        using (var inserter = new SqliteStatement(newDb, insertCommand))
                        {
                            while (dataQuery.Step() == StatementStatus.Row)
                            {
                                // Reset lets the one prepared insert be rebound for each row.
                                inserter.Reset();

                                foreach (var i in columnIndices)
                                {
                                    // Parameters are 1-based, hence i + 1; integers and blobs keep
                                    // their type, other values are bound as text and NULL as null.
                                    var value = dataQuery.ColumnValue(i);
                                    if (value.GetSQLType() == (int)otSQLArgType.OT_SQL_ARG_TYPE_INT64)
                                    {
                                        inserter.BindInt64(i + 1, value.GetValueAsInteger());
                                    }
                                    else if (value.GetSQLType() == (int)otSQLArgType.OT_SQL_ARG_TYPE_BLOB)
                                    {
                                        inserter.BindBlob(i + 1, value.GetValueAsBlob());
                                    }
                                    else
                                    {
                                        inserter.BindValue(i + 1, (string) value.GetValueAsString());
                                    }
                                }

                                inserter.Step();
                            }
                        }
                    }
                }
            }

            // Both handles are closed before the move so that neither file is held open while the
            // original is overwritten.
            Close();
            sqlite3_close(newDb);

            // The temp file replaces the original under its own name, overwriting it.
            tempFile.Move(dbFile.GetParent(), dbFile.GetName(), true);

            // Reopening runs the full Open again, and this time the encoding check should pass.
            return Open(dbFile, openMode);
        }

        /// <summary>
        /// Converts backslashes to forward slashes and doubles single quotes for use in a quoted
        /// SQL literal; for example C:\a'b\c becomes C:/a''b/c.
        /// </summary>
        internal static string ToSqlPath(IStorageFolder folder)
        {
            return folder.GetPath().Replace('\\', '/').Replace("'", "''");
        }

        /// <summary>
        /// Wraps the name in double quotes and doubles any embedded ones, so my"tab becomes
        /// "my""tab". A null name becomes "".
        /// </summary>
        private static string QuoteIdentifier(string identifier)
        {
            return "\"" + (identifier ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
    }
}
