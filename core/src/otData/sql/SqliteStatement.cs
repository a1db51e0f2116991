/*
 * Wraps one native SQLite prepared statement behind IStatement using P/Invoke. The constructor
 * compiles the SQL. Callers then bind parameters, call Step while it returns Row, read columns
 * with ColumnValue or ColumnAsBlob, optionally Reset to run it again, and finally Dispose to
 * finalize the handle. The _status field holds the outcome of the most recent prepare, bind, step
 * or reset call, and Status reports it without touching the native handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using static core.deprecated.dortaRia.common.otEnum;
using core.otData.sql;
using core.otData.sql.util;
using core.talleVia.prideDexs;
using core.talleVia.types;
using Int64 = System.Int64;

namespace core.otData.sql
{
    internal class SqliteStatement : IStatement
    {
        /// <summary>
        /// Native statement handle. It is set to zero by Dispose, and no method in this class
        /// checks it before use.
        /// </summary>
        IntPtr _stmt;
        /// <summary>
        /// BindInt64 does not update this field, so after that call Status still reports the
        /// earlier outcome.
        /// </summary>
        StatementStatus _status;

        /// <summary>
        /// A negative nBytes makes SQLite read up to the string's terminator. ptrRemain points at
        /// any SQL after the first statement and is ignored here.
        /// </summary>
        [DllImport("sqlite3", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
        static extern int sqlite3_prepare16_v2(
            IntPtr db, //Database handle
            [MarshalAs(UnmanagedType.LPWStr)]String pSql, //SQL Statement, UTF-16 encoded
            int nBytes, //Maximum length in bytes of zSql
            out IntPtr stmt, //OUT: Statement handle
            out IntPtr ptrRemain //OUT: pointer to unused portion of zSql
        );

        [DllImport("sqlite3", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
        static extern int sqlite3_bind_null(
            IntPtr stmt,
            Int32 index
        );

        [DllImport("sqlite3", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
        static extern int sqlite3_bind_int64(
            IntPtr stmt,
            Int32 index,
            Int64 value
        );

        /// <summary>
        /// The managed array is only valid for the duration of the call, which is why the callers
        /// pass SQLITE_TRANSIENT so that SQLite copies the bytes.
        /// </summary>
        [DllImport("sqlite3", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
        static extern int sqlite3_bind_blob(
        IntPtr stmt,
        int index,
        [MarshalAs(UnmanagedType.LPArray)]byte[] value,
        int byteCount,
        IntPtr pvReserved
        );

        [DllImport("sqlite3", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
        static extern int sqlite3_bind_text16(
            IntPtr stmt,
            Int32 index,
            [MarshalAs(UnmanagedType.LPWStr)]String value,
            int nlen,
            IntPtr pvReserved
        );

        /// <summary>
        /// This overload takes a raw pointer because SQLite expects a UTF-8 name here, whereas
        /// CharSet.Unicode would marshal a string as UTF-16. The overload below builds that UTF-8
        /// buffer.
        /// </summary>
        [DllImport("sqlite3", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
        static extern int sqlite3_bind_parameter_index(
            IntPtr stmt,
            IntPtr strName //Parameter Name as UTF-8 with Null Marshalled this way..
        );

        /// <summary>
        /// The returned pointer is owned by SQLite and is zero for nameless or out-of-range
        /// parameters.
        /// </summary>
        [DllImport("sqlite3", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
        static extern IntPtr sqlite3_bind_parameter_name(
            IntPtr stmt,
            Int32 index
        );

        static int sqlite3_bind_parameter_index(
            IntPtr stmt,
            string strName
        )
        {
            // For example, ":id" encodes to 3 bytes, which are copied into a 4-byte buffer whose
            // last byte is the terminator.
            byte[] psName = Encoding.UTF8.GetBytes(strName);

            IntPtr pStr = IntPtr.Zero;

            try
            {
                pStr = Marshal.AllocHGlobal(psName.Length + 1);
                Marshal.Copy(psName, 0, pStr, psName.Length);

                //Null Terminate..
                Marshal.WriteByte(pStr, psName.Length, 0x00);

                // SQLite returns 0 when no parameter has this name.
                return sqlite3_bind_parameter_index(stmt, pStr);
            }
            finally
            {
                // The buffer is freed even when the copy or the native call throws.
                if (pStr != IntPtr.Zero)
                    Marshal.FreeHGlobal(pStr);
            }
        }

        [DllImport("sqlite3", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
        static extern int sqlite3_bind_parameter_count(
            IntPtr stmt
        );

        [DllImport("sqlite3", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
        static extern int sqlite3_step(
            IntPtr stmt
        );

        [DllImport("sqlite3", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
        static extern int sqlite3_finalize(
            IntPtr stmt
        );

        [DllImport("sqlite3", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
        static extern int sqlite3_column_count(
            IntPtr stmt
        );

        [DllImport("sqlite3", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
        static extern IntPtr sqlite3_column_name16(
            IntPtr stmt,
            int index
        );

        [DllImport("sqlite3", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
        static extern int sqlite3_reset(
            IntPtr stmt
        );

        [DllImport("sqlite3", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
        static extern int sqlite3_column_bytes(
            IntPtr stmt,
            int index
        );

        [DllImport("sqlite3", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
        static extern IntPtr sqlite3_column_blob(
            IntPtr stmt,
            int index
        );

        [DllImport("sqlite3", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
        static extern Int64 sqlite3_column_int64(
            IntPtr stmt,
            int index
        );

        [DllImport("sqlite3", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
        static extern Double sqlite3_column_double(
            IntPtr stmt,
            int index
        );

        [DllImport("sqlite3", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
        static extern IntPtr sqlite3_column_text16(
            IntPtr stmt,
            int index
        );

        [DllImport("sqlite3", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
        static extern int sqlite3_column_type(
            IntPtr stmt,
            int index
        );

        /// <summary>
        /// Status is Ready only when prepare returns OK, and Invalid otherwise. In that case the
        /// handle is left as SQLite set it, and later calls use it as is.
        /// </summary>
        public SqliteStatement(IntPtr dbPtr, string sql)
        {
            IntPtr remainingPtr;
            int status = sqlite3_prepare16_v2(dbPtr, sql, -1, out _stmt, out remainingPtr);

            _status = status == (int)SQLiteResult.OK ? StatementStatus.Ready : StatementStatus.Invalid;
        }

        /// <summary>
        /// These IObject members are not supported and always throw.
        /// </summary>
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

        public StatementStatus Status()
        {
            return _status;
        }

        /// <summary>
        /// DONE maps to Done and ROW maps to Row. Every other code, busy or error alike, maps to
        /// Failed, so callers can only see that a step failed, not why.
        /// </summary>
        public StatementStatus Step()
        {
            int status = sqlite3_step(_stmt);

            switch (status)
            {
                case (int) SQLiteResult.DONE:
                    _status = StatementStatus.Done;
                    break;
                case (int) SQLiteResult.ROW:
                    _status = StatementStatus.Row;
                    break;
                default:
                    _status = StatementStatus.Failed;
                    break;
            }

            return _status;
        }

        /// <summary>
        /// Reset rewinds the statement so that it can be stepped again from the start. SQLite keeps
        /// the existing bindings across a reset.
        /// </summary>
        public StatementStatus Reset()
        {
            int status = sqlite3_reset(_stmt);

            return _status = (status == (int)SQLiteResult.OK ? StatementStatus.Ready : StatementStatus.Failed);
        }

        public int ColumnCount()
        {
            return sqlite3_column_count(_stmt);
        }

        public otString ColumnName(int index)
        {
            // The UTF-16 name is owned by SQLite and is copied into a managed string immediately.
            return (otString)Marshal.PtrToStringUni(sqlite3_column_name16(_stmt, index));
        }

        /// <summary>
        /// This is only meaningful while the last Step returned Row. The column name is always set.
        /// If the type code matches none of the five cases, the column is returned with no value
        /// set.
        /// </summary>
        public otSQLCol ColumnValue(int index)
        {
            int sqlColType = sqlite3_column_type(_stmt, index);

            otString colName = ColumnName(index);

            otSQLCol col = new otSQLCol();

            col.SetName(colName);

            switch (sqlColType)
            {
                case (int) SQLColType.INTEGER:
                {
                    Int64 intVal = sqlite3_column_int64(_stmt, index);
                    col.SetIntegerValue(intVal);
                    break;
                }
                case (int) SQLColType.FLOAT:
                {
                    Double doubleVal = sqlite3_column_double(_stmt, index);
                    col.SetDoubleValue(doubleVal);
                    break;
                }
                case (int) SQLColType.TEXT:
                {
                    string stringVal = Marshal.PtrToStringUni(sqlite3_column_text16(_stmt, index));
                    col.SetStringValue(stringVal);
                    break;
                }
                case (int) SQLColType.BLOB:
                {
                    // The column type is already known to be BLOB here, so ColumnAsBlob returns an
                    // array, which is empty for a zero-length blob.
                    byte[] blob = ColumnAsBlob(index);
                    col.SetBlobValue(new otByteArray(blob, blob.Length, true));
                    break;
                }
                case (int) SQLColType.NULL:
                {
                    col.SetValueAsNull();
                    break;
                }
            }
            return col;
        }

        public int ParameterCount()
        {
            return sqlite3_bind_parameter_count(_stmt);
        }

        public string ParameterName(int index)
        {
            IntPtr name = sqlite3_bind_parameter_name(_stmt, index);
            if (name == IntPtr.Zero) return null;

            // This returns null when SQLite gives no name. Otherwise the UTF-8 name is read with
            // the ANSI decoder.
            return Marshal.PtrToStringAnsi(name);
        }

        public int ParameterIndex(string name)
        {
            return sqlite3_bind_parameter_index(_stmt, name);
        }

        /// <summary>
        /// Parameter indexes start at 1. A null value and the text "null" in any letter case, such
        /// as "Null", both bind SQL NULL, so that exact word cannot be stored as text through this
        /// method.
        /// </summary>
        public void BindValue(int index, String value)
        {
            int status;
            // if null is passed in sqlite thinks it is empty string so we need to call the text bind method
            // in order for it to work as an actual null
            if (value == null || value.Equals("null", StringComparison.OrdinalIgnoreCase))
            {
                status = sqlite3_bind_null(_stmt, index);
            }
            else
            {
                // A length of -1 reads up to the terminator. SQLITE_TRANSIENT makes SQLite copy
                // the text, because the marshalled buffer is released when the call returns.
                status = sqlite3_bind_text16(_stmt, index, value, -1, Sqlite3.SQLITE_TRANSIENT);
            }
            _status = status == (int) SQLiteResult.OK ? StatementStatus.Ready : StatementStatus.Failed;
        }

        public void BindInt64(int index, long value)
        {
            // The native result is discarded and _status is left unchanged.
            sqlite3_bind_int64(_stmt, index, value);
        }

        public void BindBlob(int index, otByteArray value)
        {
            BindBlob(index, value.GetBytes());
        }

        public void BindBlob(int index, byte[] data)
        {
            // The byte count is the whole array. SQLITE_TRANSIENT copies the data so the caller
            // may reuse the array afterwards.
            int status = sqlite3_bind_blob(_stmt, index, data, data.Length, Sqlite3.SQLITE_TRANSIENT);
            _status = status == (int)SQLiteResult.OK ? StatementStatus.Ready : StatementStatus.Failed;
        }

        public byte[] ColumnAsBlob(int index)
        {
            int type = sqlite3_column_type(_stmt, index);
            // Any non-BLOB column returns null. For example, an INTEGER column is not converted to
            // bytes.
            if (type != (int)SQLColType.BLOB)
                return null;

            IntPtr bytes = sqlite3_column_blob(_stmt, index);

            int len = sqlite3_column_bytes(_stmt, index);

            byte[] blob = new byte[len];

            // For a zero-length blob the copy is skipped and an empty array is returned rather
            // than null.
            if (len > 0)
                Marshal.Copy(bytes, blob, 0, len);

            return blob;
        }

        public void Dispose()
        {
            // Once the handle is zeroed, a second Dispose passes a zero handle, which
            // sqlite3_finalize treats as a no-op.
            sqlite3_finalize(_stmt);
            _stmt = IntPtr.Zero;
        }
    }
}
