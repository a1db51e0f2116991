/*
 * Holds the two open-mode codes a connection compares against, and the text that binding turns
 * into SQL NULL.
 */
using core.talleVia.prideDexs;
using core.talleVia.types;

namespace core.otData.sql.util;

internal class otSQLConstants: otObject
{
    internal const int OT_SQLITE_READWRITE = 0;
    internal const int OT_SQLITE_READONLY = 1;

    public otSQLConstants()
    {
    }

    static internal otString OT_SQLITE_null_VALUE_STRING = otString.CreateString("NULL")!;
}
