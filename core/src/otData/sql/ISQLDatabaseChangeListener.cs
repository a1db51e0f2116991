/*
 * Notified with the table name and row id of a changed row.
 */
using core.talleVia.types;

namespace core.otData.sql
{
    internal interface ISQLDatabaseChangeListener
    {
        void RowInTableChanged (otString tableName, long rowid);
    }
}
