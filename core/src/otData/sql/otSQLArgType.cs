namespace core.otData.sql
{
    /// <summary>
    /// Value types of a column, as otSQLCol.GetSQLType and ISQLCursor.GetSQLTypeAtCol report them.
    /// </summary>
    internal enum otSQLArgType
    {
        OT_SQL_ARG_TYPE_INT64 = 160,
        OT_SQL_ARG_TYPE_DOUBLE = 161,
        OT_SQL_ARG_TYPE_STRING = 162,
        OT_SQL_ARG_TYPE_BLOB = 163,
        OT_SQL_ARG_TYPE_NULL = 164
    }
}
