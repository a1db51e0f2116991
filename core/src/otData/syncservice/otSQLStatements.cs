/*
 * Builds the SQL text for the SQLite bookkeeping tables that a sync service keeps next to its own
 * data. These tables cover syncable items with sequence numbers and deleted markers, dirty items,
 * mapping tables, a sync log with its events, table process ordering, table-to-table dependencies,
 * table versions and key/value metadata. Table and column names come from the constants below, and
 * each statement method formats them into a new string on every call. Any ? parameters are left
 * for the caller to bind in the order they appear. Statements on per-item tables keep a %1$@ (and
 * for some updates a %2$@) placeholder after this formatting, so the caller must format again with
 * a table name before preparing them. The reserved syncable row with id 1 holds the cached
 * sequence number and has to exist before the statements that read or update it run.
 */
using core.talleVia.types;
using core.talleVia.prideDexs;

namespace core.otData.syncservice
{
	internal class otSQLStatements:otObject
	{
		void convHelper()
		{
		}

	#region Static Constant Variable Definitions

	internal static int SQL_DEFAULT_QUERY_LENGTH = 1024;
	/// <summary>
	/// The value -1 means "not set" for item ids, syncable ids and sequence numbers.
	/// INVALID_SEQ_NUM equals the DEFAULT -1 of the sequence_number column, so a syncable row
	/// created without a sequence number reads back as invalid.
	/// </summary>
	internal static long INVALID_IUID = -1;
	internal static long INVALID_SUID = -1;
	internal static long INVALID_SEQ_NUM = -1;
	internal static long INVALID_CUSTOMER_ID = 0;
	internal static long OT_SQL_OK = 0;

	/// <summary>
	/// Column positions in a joined result row. Positions 0 to 3 follow the same order as the
	/// syncable items table's own columns, and the item's id follows at 4.
	/// </summary>
	internal static int JOINED_SYNC_UNIQUE_ID_COL_ID = 0;
	internal static int JOINED_SEQUENCE_NUMBER_COL_ID = 1;
	internal static int JOINED_DELETED_COL_ID = 2;
	internal static int JOINED_REFERRING_TABLE_COL_ID = 3;
	internal static int JOINED_ITEM_UNIQUE_ID_COL_ID = 4;

	/// <summary>
	/// Values held in the syncable table's deleted column. Every INSERT statement below writes 0,
	/// the not-deleted value, into that column.
	/// </summary>
	internal static long SYNC_UNDELETE_MARKER = -1;
	internal static long SYNC_NOT_DELETED_MARKER = 0;
	internal static long SYNC_DELETED_MARKER = 1;


	#endregion

	#region Conversion Macros

	/// <summary>
	/// One row per synced item: its id, sequence number, deleted marker and the name of the table
	/// that holds the item's data. The _COL_ID values 0 to 3 match the column order of
	/// CREATE_SYNCABLE_TABLE_STATEMENT and the positional VALUES lists of the INSERT statements, so
	/// all three must change together.
	/// </summary>
	internal const string SYNCABLE_ITEMS_TABLE_WCHAR = "__0_syncable_items__";
	/// <summary>
	/// Id of the reserved first row of the syncable items table, which holds the cached sequence
	/// number.
	/// </summary>
	internal const long SYNCABLE_ITEMS_FIRST_ROW_ID = 1;
	internal const int SYNC_UNIQUE_ID_COL_ID = 0;
	internal const string SYNC_UNIQUE_ID_COL_WCHAR = "id";
	internal const int SYNC_SEQUENCE_NUMBER_COL_ID = 1;
	internal const string SYNC_SEQUENCE_NUMBER_COL_WCHAR = "sequence_number";
	internal const int SYNC_DELETED_COL_ID = 2;
	internal const string SYNC_DELETED_COL_WCHAR = "deleted";
	internal const int SYNC_REFERRING_TABLE_COL_ID = 3;
	internal const string SYNC_REFERRING_TABLE_COL_WCHAR = "referring_table";

	/// <summary>
	/// Column names used inside the per-item tables that the %1$@ statements target.
	/// syncable_item_id holds the id of the item's row in the syncable items table, which links the
	/// two tables.
	/// </summary>
	internal const int ITEM_UNIQUE_ID_COL_ID = 0;
	internal const string ITEM_UNIQUE_ID_COL_WCHAR = "id";
	internal const string ITEM_SYNC_UNIQUE_ID_COL_WCHAR = "syncable_item_id";

	/// <summary>
	/// Tracks items whose data changed locally. Each row pairs an item id (iuid_fk) and a table
	/// name with an indicator that the selects treat as dirty when it is above 0.
	/// </summary>
	internal const string DIRTY_ITEMS_TABLE_WCHAR = "__1_dirty_items__";
	internal const int DIRTY_UNIQUE_ID_COL_ID = 0;
	internal const string DIRTY_UNIQUE_ID_COL_WCHAR = "id";
	internal const int DIRTY_ITEM_ID_COL_ID = 1;
	internal const string DIRTY_ITEM_ID_COL_WCHAR = "iuid_fk";
	internal const int DIRTY_ITEM_INDICATOR_COL_ID = 2;
	internal const string DIRTY_ITEM_INDICATOR_COL_WCHAR = "dirty";
	/// <summary>
	/// This holds the same column text as SYNC_REFERRING_TABLE_COL_WCHAR. The dirty-table queries
	/// name the column through that other constant, so the two strings must stay equal.
	/// </summary>
	internal const int DIRTY_ITEM_REFERRING_TABLE_COL_ID = 3;
	internal const string DIRTY_ITEM_REFERRING_TABLE_COL_WCHAR = "referring_table";

	internal const string MAPPING_TABLES_TABLE_WCHAR = "__2_mapping_tables__";
	internal const int MAPPING_TABLES_UNIQUE_ID_COL_ID = 0;
	internal const string MAPPING_TABLES_UNIQUE_ID_COL_WCHAR = "id";
	internal const int MAPPING_TABLES_TABLE_NAME_COL_ID = 1;
	internal const string MAPPING_TABLES_TABLE_NAME_COL_WCHAR = "table_name";

	internal const string SYNC_LOG_TABLE_WCHAR = "__3a_sync_log__";
	internal const int SYNC_LOG_UNIQUE_ID_COL_ID = 0;
	internal const string SYNC_LOG_UNIQUE_ID_COL_WCHAR = "id";
	internal const int SYNC_LOG_SYNC_TYPE_COL_ID = 1;
	internal const string SYNC_LOG_SYNC_TYPE_COL_WCHAR = "sync_type";
	internal const int SYNC_LOG_SYNC_STATE_COL_ID = 2;
	internal const string SYNC_LOG_SYNC_STATE_COL_WCHAR = "sync_state";
	internal const int SYNC_LOG_DAYS_SINCE_EPOCH_COL_ID = 3;
	internal const string SYNC_LOG_DAYS_SINCE_EPOCH_COL_WCHAR = "days_since_epoch";
	internal const int SYNC_LOG_TIMESTAMP_COL_ID = 4;
	internal const string SYNC_LOG_TIMESTAMP_COL_WCHAR = "timestamp";

	/// <summary>
	/// Events that belong to one sync log row. The row is linked through sync_log_id, which the
	/// schema requires on every insert.
	/// </summary>
	internal const string SYNC_LOG_INFO_TABLE_WCHAR = "__3b_sync_log_info__";
	internal const int SYNC_LOG_INFO_UNIQUE_ID_COL_ID = 0;
	internal const string SYNC_LOG_INFO_UNIQUE_ID_COL_WCHAR = "id";
	internal const int SYNC_LOG_INFO_SYNC_LOG_ID_COL_ID = 1;
	internal const string SYNC_LOG_INFO_SYNC_LOG_ID_COL_WCHAR = "sync_log_id";
	internal const int SYNC_LOG_INFO_EVENT_IS_ERROR_COL_ID = 2;
	internal const string SYNC_LOG_INFO_EVENT_IS_ERROR_COL_WCHAR = "event_is_error";
	internal const int SYNC_LOG_INFO_EVENT_CODE_ID_COL_ID = 3;
	internal const string SYNC_LOG_INFO_EVENT_CODE_ID_COL_WCHAR = "event_code";
	internal const int SYNC_LOG_INFO_EVENT_MESSAGE_COL_ID = 4;
	internal const string SYNC_LOG_INFO_EVENT_MESSAGE_COL_WCHAR = "event_message";
	internal const int SYNC_LOG_INFO_EVENT_TIMESTAMP_COL_ID = 5;
	internal const string SYNC_LOG_INFO_EVENT_TIMESTAMP_COL_WCHAR = "event_timestamp";

	/// <summary>
	/// Tables in the order they are to be processed. Their ids are what the dependency map's
	/// process_ordering_id column stores.
	/// </summary>
	internal const string PROCESS_ORDER_TABLE_WCHAR = "__4_process_orderings__";
	internal const int PROCESS_UNIQUE_ID_COL_ID = 0;
	internal const string PROCESS_UNIQUE_ID_COL_WCHAR = "id";
	internal const int PROCESS_TABLE_NAME_COL_ID = 1;
	internal const string PROCESS_TABLE_NAME_COL_WCHAR = "table_name";

	/// <summary>
	/// Each row links a parent table, given by its process orderings id, to a child table. It also
	/// records the parent column that the child refers to.
	/// </summary>
	internal const string DEPENDENCY_MAP_TABLE_WCHAR = "__5_table_to_table_dependencies__";
	internal const int DEPENDENCY_MAP_UNIQUE_ID_COL_ID = 0;
	internal const string DEPENDENCY_MAP_UNIQUE_ID_COL_WCHAR = "id";
	internal const int DEPENDENCY_MAP_PARENT_ID_COL_ID = 1;
	internal const string DEPENDENCY_MAP_PARENT_ID_COL_WCHAR = "process_ordering_id";
	internal const int DEPENDENCY_MAP_CHILD_TABLE_NAME_COL_ID = 2;
	internal const string DEPENDENCY_MAP_CHILD_TABLE_NAME_COL_WCHAR = "child_table_name";
	internal const int DEPENDENCY_MAP_REFERRING_COL_NAME_COL_ID = 3; 
	internal const string DEPENDENCY_MAP_REFERRING_COL_NAME_COL_WCHAR = "parent_referring_column_name"; 

	internal const string TABLE_VERSIONS_TABLE_WCHAR = "__6_table_versions__";
	internal const int TABLE_VERSIONS_ID_COL_ID = 0;
	internal const string TABLE_VERSIONS_ID_COL_WCHAR = "id";
	internal const int TABLE_VERSIONS_TABLE_NAME_COL_ID = 1;
	internal const string TABLE_VERSIONS_TABLE_NAME_COL_WCHAR = "table_name";
	internal const int TABLE_VERSIONS_TABLE_VERSION_COL_ID = 2;
	internal const string TABLE_VERSIONS_TABLE_VERSION_COL_WCHAR = "version";

	internal const string METADATA_TABLE_WCHAR = "__7_metadata__";
	internal const int METADATA_ID_COL_ID = 0;
	internal const string METADATA_ID_COL_WCHAR = "id";
	internal const int METADATA_KEY_COL_ID = 1;
	internal const string METADATA_KEY_COL_WCHAR = "key";
	internal const int METADATA_VALUE_COL_ID = 2;
	internal const string METADATA_VALUE_COL_WCHAR = "value";

	#endregion

	#region Method Declarations

	/// <summary>
	/// The caller binds the parent's process orderings id first and then the child table name.
	/// </summary>
	public static otString SELECT_REFERRING_COL_FROM_DEPENDENCY_MAP_WHERE_PARENT_ID_AND_CHILD_TABLE_NAME_STATEMENT()
	{ 
		return otString.StringWithFormat("        SELECT %1$@ " +
		"        FROM %2$@ " +
		"        WHERE %3$@ = ? AND %4$@ = ? " +
		"    ",DEPENDENCY_MAP_REFERRING_COL_NAME_COL_WCHAR
				,DEPENDENCY_MAP_TABLE_WCHAR
				,DEPENDENCY_MAP_PARENT_ID_COL_WCHAR
				,DEPENDENCY_MAP_CHILD_TABLE_NAME_COL_WCHAR); 
	}


	/// <summary>
	/// The inner query finds the process_ordering_id recorded for the child table named by ?, and
	/// the outer query returns that parent's id and name. In SQLite, a scalar subquery used with =
	/// supplies only its first row, so a child that has several parents yields one parent here. The
	/// first column is named through SYNC_UNIQUE_ID_COL_WCHAR, which holds the same text "id" as
	/// the process table's id column.
	/// </summary>
	public static otString SELECT_ROWID_AND_DEPENDENT_TABLE_FROM_TABLE_NAMED_STATEMENT()
	{
		return otString.StringWithFormat("        SELECT %1$@, %2$@ " +
		"        FROM %3$@ " +
		"        WHERE rowid = (SELECT %4$@ " +
		"                       FROM %5$@ " +
		"                       WHERE %6$@ = ? " +
		"                        ) " +
		"    ",SYNC_UNIQUE_ID_COL_WCHAR
				,PROCESS_TABLE_NAME_COL_WCHAR
				,PROCESS_ORDER_TABLE_WCHAR
				,DEPENDENCY_MAP_PARENT_ID_COL_WCHAR
				,DEPENDENCY_MAP_TABLE_WCHAR
				,DEPENDENCY_MAP_CHILD_TABLE_NAME_COL_WCHAR);
	}

	/// <summary>
	/// An indicator of 0 or below counts as clean. For example, rows with indicator 2 are returned,
	/// while rows with 0 are not.
	/// </summary>
	public static otString SELECT_ITEM_FROM_DIRTY_TABLE_WHERE_DIRTY_INDICATION_AND_REFERRING_TABLE_STATEMENT()
	{
		return otString.StringWithFormat("        SELECT * " +
		"        FROM %1$@ " +
		"        WHERE %2$@ > 0 AND %3$@ = ? " +
		"   ",DIRTY_ITEMS_TABLE_WCHAR,DIRTY_ITEM_INDICATOR_COL_WCHAR,SYNC_REFERRING_TABLE_COL_WCHAR);
	}

	/// <summary>
	/// id is INTEGER PRIMARY KEY AUTOINCREMENT, so rowid follows insertion order and a deleted id
	/// is never reused. A table that is removed and added again therefore sorts after every table
	/// already present.
	/// </summary>
	public static otString SELECT_TABLE_NAME_COL_FROM_PROCESS_TABLE_ORDERED_BY_ROWID_STATEMENT()
	{
		return otString.StringWithFormat("        SELECT %1$@ " +
		"        FROM %2$@ " +
		"        ORDER BY rowid " +
		"    ",PROCESS_TABLE_NAME_COL_WCHAR,PROCESS_ORDER_TABLE_WCHAR);
	}


	/// <summary>
	/// Lists every child of one parent together with the referring column. The bound value is a
	/// process orderings id, not a table name.
	/// </summary>
	public static otString SELECT_CHILD_TABLE_NAME_AND_REFERRING_COL_FROM_DEPENDENCY_MAP_WHERE_PARENT_ID_STATEMENT()
	{
		return otString.StringWithFormat("        SELECT %1$@, %2$@ " +
		"        FROM %3$@ " +
		"        WHERE %4$@ = ? " +
		"    ",DEPENDENCY_MAP_CHILD_TABLE_NAME_COL_WCHAR
				,DEPENDENCY_MAP_REFERRING_COL_NAME_COL_WCHAR
				,DEPENDENCY_MAP_TABLE_WCHAR
				,DEPENDENCY_MAP_PARENT_ID_COL_WCHAR);
	}

	/// <summary>
	/// In these tables rowid is the same value as the id column, because id is declared INTEGER
	/// PRIMARY KEY.
	/// </summary>
	public static otString SELECT_ROWID_FROM_PROCESS_TABLE_WHERE_TABLE_NAME_STATEMENT()
	{
		return otString.StringWithFormat("        SELECT rowid " +
		"        FROM %1$@ " +
		"        WHERE %2$@ = ? " +
		"    ",PROCESS_ORDER_TABLE_WCHAR,PROCESS_TABLE_NAME_COL_WCHAR);
	}

	/// <summary>
	/// IF NOT EXISTS leaves an existing table exactly as it is, so column changes made here do not
	/// reach databases that already have the table. The deleted column is NOT NULL, and every
	/// INSERT below supplies it explicitly.
	/// </summary>
	public static otString CREATE_SYNCABLE_TABLE_STATEMENT()
	{
		return otString.StringWithFormat("CREATE TABLE IF NOT EXISTS %1$@ " +
		"(%2$@ INTEGER PRIMARY KEY, " +
		"%3$@ INTEGER DEFAULT -1, " +
		"%4$@ BOOL NOT NULL, " +
		"%5$@ TEXT)",new object[]{SYNCABLE_ITEMS_TABLE_WCHAR
				 ,SYNC_UNIQUE_ID_COL_WCHAR
				 ,SYNC_SEQUENCE_NUMBER_COL_WCHAR
				 ,SYNC_DELETED_COL_WCHAR
				 ,SYNC_REFERRING_TABLE_COL_WCHAR});
	}

	/// <summary>
	/// The dropped table's name is not among the constants above. IF EXISTS makes the statement
	/// succeed whether or not that table is present.
	/// </summary>
	public static otString DROP_OLD_SYNC_STATUS_TABLE_STATEMENT()
	{
		return otString.StringWithWChars("DROP TABLE IF EXISTS __3_sync_status_log__");
	}

	public static otString CREATE_SYNC_LOG_TABLE_STATEMENT()
	{
		// The %% escapes leave '%s' for strftime, which gives epoch seconds. Dividing by 86400
		// with integer division gives whole days; for example, 172800 seconds gives day 2. Days
		// are counted from the local clock read as if it were UTC, so the day number changes at
		// local midnight. The timestamp column uses plain UTC seconds.
		return otString.StringWithFormat("CREATE TABLE IF NOT EXISTS %1$@ " +
		"(%2$@ INTEGER PRIMARY KEY, " +
		"%3$@ TEXT DEFAULT 'unknown', " +
		"%4$@ TEXT DEFAULT 'unknown', " +
		"%5$@ INTEGER DEFAULT (strftime('%%s', datetime('now','localtime')) / 86400), " +
		"%6$@ INTEGER DEFAULT (strftime('%%s', datetime('now'))) " +
		")",new object[]{SYNC_LOG_TABLE_WCHAR
				 								,SYNC_LOG_UNIQUE_ID_COL_WCHAR
				 								,SYNC_LOG_SYNC_TYPE_COL_WCHAR
				 								,SYNC_LOG_SYNC_STATE_COL_WCHAR
				 								,SYNC_LOG_DAYS_SINCE_EPOCH_COL_WCHAR
				 								,SYNC_LOG_TIMESTAMP_COL_WCHAR});
	}

	public static otString CREATE_SYNC_LOG_INFO_TABLE_STATEMENT()
	{
		// The text default '-1' is converted to the integer -1 by the column's INTEGER affinity.
		// event_is_error and event_timestamp default to 0 when they are not supplied.
		return otString.StringWithFormat("CREATE TABLE IF NOT EXISTS %1$@ " +
		"(%2$@ INTEGER PRIMARY KEY, " +
		"%3$@ INTEGER NOT NULL, " +
		"%4$@ INTEGER DEFAULT 0, " +
		"%5$@ INTEGER DEFAULT '-1', " +
		"%6$@ TEXT DEFAULT 'Unknown Event', " +
		"%7$@ INTEGER DEFAULT 0 " +
		")",new object[]{SYNC_LOG_INFO_TABLE_WCHAR
				 				,SYNC_LOG_INFO_UNIQUE_ID_COL_WCHAR
				 				,SYNC_LOG_INFO_SYNC_LOG_ID_COL_WCHAR
				 				,SYNC_LOG_INFO_EVENT_IS_ERROR_COL_WCHAR
				 				,SYNC_LOG_INFO_EVENT_CODE_ID_COL_WCHAR
				 				,SYNC_LOG_INFO_EVENT_MESSAGE_COL_WCHAR
				 				,SYNC_LOG_INFO_EVENT_TIMESTAMP_COL_WCHAR});
	}

	/// <summary>
	/// IF NOT EXISTS matches on the index name only. A changed column list under the same name
	/// would therefore not replace an index that already exists.
	/// </summary>
	public static otString CREATE_SYNCABLE_TABLE_INDEX_FOR_SEQUENCE_NUMBER_STATEMENT()
	{ 
		return otString.StringWithFormat("CREATE INDEX IF NOT EXISTS syncable_items_sequence_number_index " +
		"ON %1$@( %2$@ )",SYNCABLE_ITEMS_TABLE_WCHAR,SYNC_SEQUENCE_NUMBER_COL_WCHAR); 
	}

	public static otString CREATE_SYNCABLE_TABLE_INDEX_FOR_REFERRING_TABLE_STATEMENT()
	{ 
		return otString.StringWithFormat("CREATE INDEX IF NOT EXISTS syncable_items_referring_table_index " +
		"ON %1$@( %2$@ )",new object[]{SYNCABLE_ITEMS_TABLE_WCHAR,SYNC_REFERRING_TABLE_COL_WCHAR}); 
	}

	public static otString CREATE_SYNCABLE_TABLE_INDEX_FOR_DELETED_ITEMS_STATEMENT()
	{ 
		return otString.StringWithFormat("CREATE INDEX IF NOT EXISTS syncable_items_dirty_items_index " +
		"ON %1$@( %2$@ )",SYNCABLE_ITEMS_TABLE_WCHAR,SYNC_DELETED_COL_WCHAR); 
	}

	/// <summary>
	/// Only id is constrained. Nothing prevents two rows for the same item and table, and the
	/// IUID_AND_REFERRING_TABLE select and update would match both of them.
	/// </summary>
	public static otString CREATE_DIRTY_ITEMS_TABLE_STATEMENT()
	{
		return otString.StringWithFormat("CREATE TABLE IF NOT EXISTS %1$@ " +
		"(%2$@ INTEGER PRIMARY KEY, " +
		"%3$@ INTEGER, " +
		"%4$@ INTEGER, " +
		"%5$@ TEXT)",new object[]{DIRTY_ITEMS_TABLE_WCHAR,DIRTY_UNIQUE_ID_COL_WCHAR,DIRTY_ITEM_ID_COL_WCHAR
				 ,DIRTY_ITEM_INDICATOR_COL_WCHAR,DIRTY_ITEM_REFERRING_TABLE_COL_WCHAR});
	}

	/// <summary>
	/// The index covers iuid_fk and then referring_table, which suits the dirty-table lookups and
	/// updates that filter on both columns.
	/// </summary>
	public static otString CREATE_DIRTY_ITEMS_TABLE_INDEX_FOR_REFERRING_TABLE_AND_ITEM_UNIQUE_ID_STATEMENT()
	{ 
		return otString.StringWithFormat("CREATE INDEX IF NOT EXISTS dirty_items_referring_table_and_iuid_index " +
		"ON %1$@( %2$@,%3$@ )",new object[]{DIRTY_ITEMS_TABLE_WCHAR,DIRTY_ITEM_ID_COL_WCHAR
				,DIRTY_ITEM_REFERRING_TABLE_COL_WCHAR}); 
	}

	/// <summary>
	/// UNIQUE on table_name means adding the same table name twice fails with a constraint error
	/// instead of creating a second ordering.
	/// </summary>
	public static otString CREATE_PROCESS_ORDER_TABLE_STATEMENT()
	{
		return otString.StringWithFormat("CREATE TABLE IF NOT EXISTS %1$@ " +
		"(%2$@ INTEGER PRIMARY KEY AUTOINCREMENT, " +
		"%3$@ TEXT UNIQUE)",new object[]{PROCESS_ORDER_TABLE_WCHAR,PROCESS_UNIQUE_ID_COL_WCHAR
				  	 ,PROCESS_TABLE_NAME_COL_WCHAR});
	}


	/// <summary>
	/// Table names are unique, so a lookup by name returns at most one row.
	/// </summary>
	public static otString CREATE_MAPPING_TABLES_TABLE_STATEMENT()
	{
		return otString.StringWithFormat("CREATE TABLE IF NOT EXISTS %1$@ " +
		"(%2$@ INTEGER PRIMARY KEY AUTOINCREMENT, " +
		"%3$@ TEXT UNIQUE)",new object[]{MAPPING_TABLES_TABLE_WCHAR,MAPPING_TABLES_UNIQUE_ID_COL_WCHAR
				,MAPPING_TABLES_TABLE_NAME_COL_WCHAR});
	}

	/// <summary>
	/// Parent id is INTEGER; the child table name and the referring column are TEXT.
	/// </summary>
	public static otString CREATE_DEPENDENCY_MAP_TABLE_STATEMENT()
	{
		return otString.StringWithFormat("CREATE TABLE IF NOT EXISTS %1$@ " +
		"(%2$@ INTEGER PRIMARY KEY AUTOINCREMENT, " +
		"%3$@ INTEGER, " +
		"%4$@ TEXT,%5$@ TEXT)",new object[]{DEPENDENCY_MAP_TABLE_WCHAR,DEPENDENCY_MAP_UNIQUE_ID_COL_WCHAR
				 ,DEPENDENCY_MAP_PARENT_ID_COL_WCHAR,DEPENDENCY_MAP_CHILD_TABLE_NAME_COL_WCHAR
				 ,DEPENDENCY_MAP_REFERRING_COL_NAME_COL_WCHAR});
	}	

	/// <summary>
	/// There is no UNIQUE constraint here, so the schema allows more than one version row for the
	/// same table name.
	/// </summary>
	public static otString CREATE_TABLE_VERSIONS_TABLE_STATEMENT()
	{
		return otString.StringWithFormat("CREATE TABLE IF NOT EXISTS %1$@ " +
		"(%2$@ INTEGER PRIMARY KEY AUTOINCREMENT, " +
		"%3$@ INTEGER, " +
		"%4$@ TEXT)",new object[]{TABLE_VERSIONS_TABLE_WCHAR,TABLE_VERSIONS_ID_COL_WCHAR,TABLE_VERSIONS_TABLE_NAME_COL_WCHAR
				  	 ,TABLE_VERSIONS_TABLE_VERSION_COL_WCHAR});
	}

	/// <summary>
	/// Keys are unique and both key and value are required. Inserting an existing key fails unless
	/// the caller handles the conflict.
	/// </summary>
	public static otString CREATE_METADATA_TABLE_STATEMENT()
	{
		return otString.StringWithFormat("CREATE TABLE IF NOT EXISTS %1$@ " +
		"(%2$@ INTEGER PRIMARY KEY AUTOINCREMENT, " +
		"%3$@ TEXT UNIQUE NOT NULL, " +
		"%4$@ TEXT NOT NULL)",new object[]{METADATA_TABLE_WCHAR,METADATA_ID_COL_WCHAR
				  	 					 ,METADATA_KEY_COL_WCHAR,METADATA_VALUE_COL_WCHAR});
	}


	/// <summary>
	/// The leading parent-id column also lets SQLite use this index for lookups by parent id alone,
	/// such as SELECT_CHILD_TABLE_NAME... and DELETE_FROM_DEPENDENCY_MAP....
	/// </summary>
	public static otString CREATE_DEPENDENCY_MAP_TABLE_INDEX_FOR_PARENT_ID_AND_CHILD_TABLE_NAME_STATEMENT()
	{ 
		return otString.StringWithFormat("CREATE INDEX IF NOT EXISTS table_to_table_dependencies_process_ordering_id_and_child_table_name_index " +
		"ON %1$@( %2$@,%3$@ )",new object[]{DEPENDENCY_MAP_TABLE_WCHAR,DEPENDENCY_MAP_PARENT_ID_COL_WCHAR
				,DEPENDENCY_MAP_CHILD_TABLE_NAME_COL_WCHAR}); 
	}

	/// <summary>
	/// There is no WHERE clause, so the reserved row 1 is included in the maximum. On an empty
	/// table, MAX returns NULL.
	/// </summary>
	public static otString SELECT_MASTER_SEQUENCE_NUMBER_STATEMENT()
	{
		return otString.StringWithFormat("        SELECT MAX(%1$@) " +
		"        FROM %2$@ " +
		"    ",SYNC_SEQUENCE_NUMBER_COL_WCHAR,SYNCABLE_ITEMS_TABLE_WCHAR);
	}

	/// <summary>
	/// There is no ORDER BY, so the row order is unspecified. Use the ORDERED_BY_ROWID statement
	/// when the order matters.
	/// </summary>
	public static otString SELECT_SYNCABLE_TABLE_NAMES_STATEMENT()
	{
		return otString.StringWithFormat("        SELECT %1$@" +
		"        FROM %2$@ " +
		"    ",PROCESS_TABLE_NAME_COL_WCHAR,PROCESS_ORDER_TABLE_WCHAR);
	}

	/// <summary>
	/// The literal 1 is the reserved row (SYNCABLE_ITEMS_FIRST_ROW_ID). It is written into the text
	/// directly, so changing that constant does not change this statement.
	/// </summary>
	public static otString SELECT_CACHED_SEQUENCE_NUMBER_STATEMENT()
	{
		return otString.StringWithFormat("        SELECT *" +
		"        FROM %1$@ " +
		"        WHERE %2$@ = 1 " +
		"    ",SYNCABLE_ITEMS_TABLE_WCHAR,SYNC_UNIQUE_ID_COL_WCHAR);
	}

	/// <summary>
	/// Binding 5 returns the rows with sequence numbers 6, 7 and higher, oldest first. The strict
	/// &gt; excludes a row whose number equals the bound value.
	/// </summary>
	public static otString SELECT_UPDATED_ITEMS_FROM_SYNCABLE_TABLE_STATEMENT()
	{
		return otString.StringWithFormat("        SELECT *" +
		"        FROM %1$@ " +
		"        WHERE %2$@ > ? " +
		"        ORDER BY %3$@ ASC " +
		"    ",SYNCABLE_ITEMS_TABLE_WCHAR
				 ,SYNC_SEQUENCE_NUMBER_COL_WCHAR
				 ,SYNC_SEQUENCE_NUMBER_COL_WCHAR);
	}

	public static otString SELECT_REFERRING_TABLE_FROM_SYNCABLE_TABLE_WHERE_SUID_STATEMENT()
	{
		return otString.StringWithFormat("SELECT %1$@ FROM %2$@ WHERE %3$@ = ?",SYNC_REFERRING_TABLE_COL_WCHAR
				,SYNCABLE_ITEMS_TABLE_WCHAR,SYNC_UNIQUE_ID_COL_WCHAR); 
	}

	/// <summary>
	/// Passing "%1$@" as an argument puts the placeholder back into the result, so the FROM table
	/// is filled in by a second formatting with the item table's name.
	/// </summary>
	public static otString SELECT_IUID_FROM_REFERRING_TABLE_WHERE_SUID_STATEMENT()
	{
		return otString.StringWithFormat("SELECT %1$@ FROM %2$@ WHERE %3$@ = ?",ITEM_UNIQUE_ID_COL_WCHAR
				,"%1$@",ITEM_SYNC_UNIQUE_ID_COL_WCHAR); 
	}

	/// <summary>
	/// The caller binds the syncable id and then one of the SYNC_*_MARKER values.
	/// </summary>
	public static otString SELECT_ITEM_FROM_SYNCABLE_TABLE_WHERE_SUID_AND_DELETED_MARKER_STATEMENT()
	{
		return otString.StringWithFormat("        SELECT * " +
		"        FROM %1$@ " +
		"        WHERE %2$@ = ? AND %3$@ = ? " +
		"    ",SYNCABLE_ITEMS_TABLE_WCHAR,SYNC_UNIQUE_ID_COL_WCHAR,SYNC_DELETED_COL_WCHAR);
	}

	public static otString SELECT_FROM_MAPPING_TABLES_TABLE_WHERE_TABLE_NAME_STATEMENT()
	{
		return otString.StringWithFormat("        SELECT * " +
		"        FROM %1$@ " +
		"        WHERE %2$@ = ? " +
		"    ",MAPPING_TABLES_TABLE_WCHAR,MAPPING_TABLES_TABLE_NAME_COL_WCHAR);
	}

	/// <summary>
	/// %%1$@ comes out as %1$@ after this formatting, leaving the table name for the caller. The
	/// single %1$@ is filled here with the id column.
	/// </summary>
	public static otString SELECT_ITEM_FROM_REFERRING_TABLE_WHERE_IUID_STATEMENT()
	{
		return otString.StringWithFormat("        SELECT * " +
		"        FROM %%1$@ " +
		"        WHERE %1$@ = ? " +
		"    ",ITEM_UNIQUE_ID_COL_WCHAR);
	}

	#pragma warning disable 1998
	public static otString SELECT_ALL_FROM_REFERRING_TABLE_STATEMENT()
	{
		return otString.StringWithWChars("SELECT * FROM %%1$@"); 
	}
	#pragma warning restore 1998

	public static otString SELECT_ITEM_FROM_REFERRING_TABLE_WHERE_SUID_STATEMENT()
	{
		return otString.StringWithFormat("SELECT * FROM %%1$@ WHERE %1$@ = ?",ITEM_SYNC_UNIQUE_ID_COL_WCHAR); 
	}

	/// <summary>
	/// The caller binds the item id and then the referring table's name.
	/// </summary>
	public static otString SELECT_ITEM_FROM_DIRTY_TABLE_WHERE_IUID_AND_REFERRING_TABLE_STATEMENT()
	{
		return otString.StringWithFormat("        SELECT * " +
		"        FROM %1$@ " +
		"        WHERE %2$@ = ? AND %3$@ = ? " +
		"    ",DIRTY_ITEMS_TABLE_WCHAR,DIRTY_ITEM_ID_COL_WCHAR,SYNC_REFERRING_TABLE_COL_WCHAR);
	}


	/// <summary>
	/// Returns only the referring column, once for each child of the bound parent id.
	/// </summary>
	public static otString SELECT_REFERRING_COL_NAME_FROM_DEPENDENCY_MAP_TABLE_WHERE_PARENT_ID_STATEMENT()
	{
		return otString.StringWithFormat("        SELECT %1$@ " +
		"        FROM %2$@ " +
		"        WHERE %3$@ = ? " +
		"    ",DEPENDENCY_MAP_REFERRING_COL_NAME_COL_WCHAR,DEPENDENCY_MAP_TABLE_WCHAR
				,DEPENDENCY_MAP_PARENT_ID_COL_WCHAR);
	}

	/// <summary>
	/// Only rows whose state is exactly 'success' count. With no such row, the result is NULL.
	/// </summary>
	public static otString SELECT_MOST_RECENT_SYNC_TIMESTAMP_STATEMENT()
	{
		return otString.StringWithFormat("        SELECT MAX(%1$@) " +
		"        FROM %2$@ " +
		"        WHERE %3$@ = 'success' " +
		"    ",SYNC_LOG_TIMESTAMP_COL_WCHAR,SYNC_LOG_TABLE_WCHAR,SYNC_LOG_SYNC_STATE_COL_WCHAR);
	}

	/// <summary>
	/// Counts every logged attempt whatever its state, including rows that kept the 'unknown'
	/// default.
	/// </summary>
	public static otString SELECT_LAST_ATTEMPTED_SYNC_TIMESTAMP_STATEMENT()
	{
		return otString.StringWithFormat("        SELECT MAX(%1$@) " +
		"        FROM %2$@ " +
		"    ",SYNC_LOG_TIMESTAMP_COL_WCHAR,SYNC_LOG_TABLE_WCHAR);
	}

	public static otString UPDATE_ITEMS_SEQUENCE_NUMBER_IN_SYNCABLE_TABLE_WHERE_SUID_STATEMENT()
	{
		return otString.StringWithFormat("        UPDATE %1$@ " +
		"        SET %2$@ = ? " +
		"        WHERE %3$@ = ? " +
		"    ",SYNCABLE_ITEMS_TABLE_WCHAR,SYNC_SEQUENCE_NUMBER_COL_WCHAR,SYNC_UNIQUE_ID_COL_WCHAR);
	}

	public static otString UPDATE_ITEMS_DELETED_FLAG_IN_SYNCABLE_TABLE_WHERE_SUID_STATEMENT()
	{
		return otString.StringWithFormat("        UPDATE %1$@ " +
		"        SET %2$@ = ? " +
		"        WHERE %3$@ = ? " +
		"    ",SYNCABLE_ITEMS_TABLE_WCHAR,SYNC_DELETED_COL_WCHAR,SYNC_UNIQUE_ID_COL_WCHAR);
	}

	/// <summary>
	/// Bind order is the deleted marker, then the sequence number, then the syncable id.
	/// </summary>
	public static otString UPDATE_ITEMS_DELETED_FLAG_AND_SEQUENCE_NUMBER_IN_SYNCABLE_TABLE_WHERE_SUID_STATEMENT()
	{
		return otString.StringWithFormat("        UPDATE %1$@ " +
		"        SET %2$@ = ?, %3$@ = ? " +
		"        WHERE %4$@ = ? " +
		"    ",SYNCABLE_ITEMS_TABLE_WCHAR,SYNC_DELETED_COL_WCHAR,SYNC_SEQUENCE_NUMBER_COL_WCHAR
				,SYNC_UNIQUE_ID_COL_WCHAR);
	}

	/// <summary>
	/// Both the table and the SET list are left as placeholders. The SET list's own ? parameters
	/// come first, so they are bound before the item id and then the syncable id.
	/// </summary>
	public static otString UPDATE_ITEMS_VALUES_IN_REFERRING_TABLE_WHERE_SUID_AND_IUID_STATEMENT()
	{
		return otString.StringWithFormat("        UPDATE %%1$@ " +
		"        SET %%2$@ " +
		"        WHERE %1$@ = ? AND %2$@ = ? " +
		"    ",ITEM_UNIQUE_ID_COL_WCHAR,ITEM_SYNC_UNIQUE_ID_COL_WCHAR);
	}

	public static otString UPDATE_ITEMS_VALUES_IN_REFERRING_TABLE_WHERE_IUID_STATEMENT()
	{
		return otString.StringWithFormat("        UPDATE %%1$@ " +
		"        SET %%2$@ " +
		"        WHERE %1$@ = ? " +
		"    ",ITEM_UNIQUE_ID_COL_WCHAR);
	}

	/// <summary>
	/// Writes the link from an item row back to its syncable row. The caller binds the syncable id
	/// first and the item id second.
	/// </summary>
	public static otString UPDATE_ITEMS_SUID_IN_REFERRING_TABLE_WHERE_IUID_STATEMENT()
	{
		return otString.StringWithFormat("        UPDATE %%1$@ " +
		"        SET %1$@ = ? " +
		"        WHERE %2$@ = ? " +
		"    ",ITEM_SYNC_UNIQUE_ID_COL_WCHAR,ITEM_UNIQUE_ID_COL_WCHAR);
	}

	/// <summary>
	/// The caller binds the new indicator value, then the item id, then the referring table's name.
	/// </summary>
	public static otString UPDATE_ITEM_IN_DIRTY_TABLE_SET_DIRTY_WHERE_IUID_AND_REFERRING_TABLE_STATEMENT()
	{
		return otString.StringWithFormat("        UPDATE %1$@ " +
		"        SET %2$@ = ? " +
		"        WHERE %3$@ = ? AND %4$@ = ? " +
		"    ",DIRTY_ITEMS_TABLE_WCHAR,DIRTY_ITEM_INDICATOR_COL_WCHAR,DIRTY_ITEM_ID_COL_WCHAR
				,SYNC_REFERRING_TABLE_COL_WCHAR);
	}

	/// <summary>
	/// Writes the cached sequence number into the reserved row, so only the new number is bound.
	/// </summary>
	public static otString UPDATE_ITEMS_SEQUENCE_NUMBER_IN_SYNCABLE_TABLE_WHERE_SUID_1_STATEMENT()
	{
		return otString.StringWithFormat("        UPDATE %1$@ " +
		"        SET %2$@ = ? " +
		"        WHERE %3$@ = 1 " +
		"    ",SYNCABLE_ITEMS_TABLE_WCHAR,SYNC_SEQUENCE_NUMBER_COL_WCHAR,SYNC_UNIQUE_ID_COL_WCHAR);
	}


	/// <summary>
	/// Creates the reserved row 1 that holds the cached sequence number, starting at 0. Running it
	/// a second time fails, because id 1 is already taken as the primary key.
	/// </summary>
	public static otString INSERT_EMPTY_ITEM_INTO_SYNCABLE_TABLE_STATEMENT()
	{
		return otString.StringWithFormat("INSERT INTO %1$@ VALUES(1, 0, 0, \"\")",SYNCABLE_ITEMS_TABLE_WCHAR);
	}

	/// <summary>
	/// NULL for the INTEGER PRIMARY KEY makes SQLite assign a new rowid. The caller binds the
	/// sequence number and then the referring table name.
	/// </summary>
	public static otString INSERT_NEW_ITEM_INTO_SYNCABLE_TABLE_SET_SEQUENCE_NUMBER_AND_REFERRING_TABLE_NAME_STATEMENT()
	{
		return otString.StringWithFormat("INSERT INTO %1$@ VALUES(NULL, ?, 0, ?)",SYNCABLE_ITEMS_TABLE_WCHAR);
	}

	/// <summary>
	/// This form takes an explicit syncable id as the first parameter. The insert fails if that id
	/// already exists.
	/// </summary>
	public static otString INSERT_NEW_ITEM_INTO_SYNCABLE_TABLE_SET_SUID_AND_SEQUENCE_NUMBER_AND_REFERRING_TABLE_NAME_STATEMENT()
	{
		return otString.StringWithFormat("INSERT INTO %1$@ VALUES(?, ?, 0, ?)",SYNCABLE_ITEMS_TABLE_WCHAR);
	}

	public static otString DELETE_FROM_SYNCABLE_TABLE_WHERE_SUID_STATEMENT()
	{
		return otString.StringWithFormat("        DELETE FROM %1$@ " +
		"        WHERE %2$@ = ? " +
		"    ",SYNCABLE_ITEMS_TABLE_WCHAR,SYNC_UNIQUE_ID_COL_WCHAR);
	}

	/// <summary>
	/// Filters on the item id alone, so dirty rows for that id are removed for every referring
	/// table.
	/// </summary>
	public static otString DELETE_FROM_DIRTY_TABLE_WHERE_IUID_STATEMENT()
	{
		return otString.StringWithFormat("        DELETE FROM %1$@ " +
		"        WHERE %2$@ = ? " +
		"    ",DIRTY_ITEMS_TABLE_WCHAR,DIRTY_ITEM_ID_COL_WCHAR);
	}

	public static otString DELETE_FROM_PROCESS_ORDER_TABLE_WHERE_TABLE_NAME_STATEMENT()
	{
		return otString.StringWithFormat("        DELETE FROM %1$@ " +
		"        WHERE %2$@ = ? " +
		"    ",PROCESS_ORDER_TABLE_WCHAR,PROCESS_TABLE_NAME_COL_WCHAR);
	}

	/// <summary>
	/// Removes every dependency row of the bound parent id at once.
	/// </summary>
	public static otString DELETE_FROM_DEPENDENCY_MAP_TABLE_WHERE_PARENT_ID_STATEMENT()
	{
		return otString.StringWithFormat("        DELETE FROM %1$@ " +
		"        WHERE %2$@ = ? " +
		"    ",DEPENDENCY_MAP_TABLE_WCHAR,DEPENDENCY_MAP_PARENT_ID_COL_WCHAR);
	}

	#endregion
	}
}
