/*
 * Static string names for two sync log tables and their columns, kept in one place.
 */
namespace core.otData.syncservice.Windows
{
    /// <summary>
    /// A class which declares some of the SQL statements used for sync.
    /// </summary>
    public static class otSQLStatements
    {
        // sync_log table
        public static string SYNC_LOG_UNIQUE_ID_COL = "id";
        public static string SYNC_LOG_SYNC_TYPE_COL = "sync_type";
        public static string SYNC_LOG_SYNC_STATE_COL = "sync_state";
        public static string SYNC_LOG_TIMESTAMP_COL = "timestamp";

        // sync_log_info table columns
        public static string SYNC_LOG_INFO_UNIQUE_ID_COL = "id";
        /// <summary>
        /// These two fields are the table names themselves; the fields around them name columns,
        /// the sync_log ones first and the sync_log_info ones after.
        /// </summary>
        public static string SYNC_LOG_TABLE = "__3a_sync_log__";
        public static string SYNC_LOG_INFO_TABLE = "__3b_sync_log_info__";
        public static string SYNC_LOG_INFO_SYNC_LOG_ID_COL = "sync_log_id";
        public static string SYNC_LOG_INFO_EVENT_TIMESTAMP_COL = "event_timestamp";
        public static string SYNC_LOG_INFO_EVENT_IS_ERROR_COL = "event_is_error";
        public static string SYNC_LOG_INFO_EVENT_CODE_ID_COL = "event_code";
        public static string SYNC_LOG_INFO_EVENT_MESSAGE_COL = "event_message";
    }
}
