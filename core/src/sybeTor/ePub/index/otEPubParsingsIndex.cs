/*
 * Looks up a description for a parsing code in the parsings table of a SQL database opened
 * read-only at construction, returning the first matching row's description or null when nothing
 * matches.
 */
using System;
using core.otData;
using core.otData.sql;
using core.talleVia.exception;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.prideDexs;
using core.deprecated.dortaRia.common;

namespace core.sybeTor.ePub.index
{
    internal class otEPubParsingsIndex : otObject
    {
        protected otSQLDatabase mDb;
        protected long mProductId;

        private void convHelper()
        {
        }

        public otEPubParsingsIndex(IStorageFile file, long productId)
        {
            mProductId = productId;
            mDb = otSQLDatabase.Create(deprecated.dortaRia.common.otEnum.TextEncodingType.Encoding_UTF_8);

            // A nonzero result from Open throws, so no instance exists without a database whose
            // Open succeeded.
            if (mDb.Open(file, (int)otData.sql.OpenModeEnum.otOpenModeReadOnly) != 0)
            {
                throw new otException("could not open Parsings database!");
            }
        }

        ~otEPubParsingsIndex()
        {
            mDb.Close();
        }

        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public virtual otString GetParsingsForCode(IString code)
        {
            otString description = null;
            if (mDb != null)
            {
                otMutableString statement = otMutableString.CreateMutableString("SELECT description FROM parsings WHERE code='");
                // Single quotes in the code are doubled so it stays inside the '...' literal; when
                // several rows share a code only the first is used.
                statement.Append(EscapeSqlLiteral(code.ToPlatformString()), -1);
                statement.Append("'", -1);

                ISQLCursor cursor = mDb.CreateCursorFromQuery(statement.ToOTString());
                if (cursor != null && cursor.Next())
                {
                    description = cursor.GetStringAtCol(0);
                }
                statement = null;
                cursor = null;
            }
            return description;
        }
    }
}
