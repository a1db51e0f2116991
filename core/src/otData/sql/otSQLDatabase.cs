/*
 * Provides the shared base for SQL databases: subclasses supply opening, closing, statement
 * execution, queries, inserts, updates and transactions, while this class adds convenience
 * overloads and change and error reporting. Each string overload wraps its text with
 * otString.CreateString and forwards to the otString or abstract version. Change notifications go
 * through FireDatabaseChangedEvent, which either calls the weakly held listeners right away or,
 * while HoldDatabaseChangedEvents has raised the hold depth, queues them until the depth returns
 * to zero. Error and warning messages go out to the registered status loggers and to the global
 * logger.
 */
namespace core.otData.sql
{
	internal abstract class otSQLDatabase : core.talleVia.prideDexs.otObject
	{
		/// <summary>
		/// Held weakly, so registering a listener does not keep it alive; FireDatabaseChangedEvent
		/// only reaches the listeners that are still alive.
		/// </summary>
		protected core.talleVia.util.otWeakReferenceArray mChangeListeners;
		protected core.talleVia.util.otMutableArray<core.talleVia.logging.IStatusLogger> mErrorLoggers;
		/// <summary>
		/// Nesting depth of HoldDatabaseChangedEvents(true) calls; change events are queued while
		/// it is above zero.
		/// </summary>
		protected int mHoldDatabaseChangedEvents;
		/// <summary>
		/// While this is false, FireDatabaseChangedEvent returns right after logging; as a bool
		/// field it starts false until SetAllowDatabaseChangeEvents(true) is called.
		/// </summary>
		protected bool mAllowDatabaseChangeEvents;
		/// <summary>
		/// Specific table and row events waiting for the hold to end; set to null whenever a
		/// generic event is queued, since that single event replaces them.
		/// </summary>
		protected core.talleVia.util.otMutableArray<otSQLDatabaseChangeEvent> mQueuedDatabaseChangedEvents;
		/// <summary>
		/// Set once a change with no table name arrives during a hold; it then takes precedence
		/// over all specific events.
		/// </summary>
		protected bool mGenericChangeEventQueued;
		
		protected int mOpenMode;
		protected core.talleVia.storage.IStorageFile mDatabaseFile;
		protected core.deprecated.dortaRia.common.otEnum.TextEncodingType mEncoding;
		
		public otSQLDatabase(core.deprecated.dortaRia.common.otEnum.TextEncodingType type)
		{
		}
		
		public static otSQLDatabase Create(core.deprecated.dortaRia.common.otEnum.TextEncodingType encoding)
		{
			// Every database made through Create is an otCoreSQLDatabase.
			return new otCoreSQLDatabase(encoding);
		}

		public virtual bool IsReadOnly()
		{
			// Open mode 1 is treated as read-only; otSQLResultsArray uses this to decide whether
			// its count may be cached.
			return (mOpenMode == 1);
		}

		public virtual int GetOpenMode()
		{
			return this.mOpenMode;
		}
		
		public virtual core.talleVia.types.otString GetFilePath()
		{
			if (mDatabaseFile == null) {
				return null;
			}
			return core.talleVia.types.otString.StringWithWChars(this.mDatabaseFile.GetPath());
		}
		
		public virtual core.talleVia.storage.IStorageFile GetFile()
		{
			return this.mDatabaseFile;
		}
		
		public abstract int Open(core.talleVia.storage.IStorageFile databaseFile, int openMode);
		
		public abstract void Close();
		
		public virtual bool Execute(string sqlStatement)
		{
			core.talleVia.types.otString _sqlStatement = core.talleVia.types.otString.CreateString(sqlStatement);
			bool result = this.ExecuteWithBindArgs(_sqlStatement, null);
			_sqlStatement = null;
			return result;
		}

		public virtual bool ExecuteWithBindArgs(string sqlStatement, otSQLArgs bindArgs)
		{
			core.talleVia.types.otString sqlStr = core.talleVia.types.otString.CreateString(sqlStatement);
			bool result = this.ExecuteWithBindArgs(sqlStr, bindArgs);
			sqlStr = null;
			return result;
		}
		public virtual bool Execute(core.talleVia.types.otString sqlStatement)
		{
			return this.ExecuteWithBindArgs(sqlStatement, null);
		}
		
		public abstract bool ExecuteWithBindArgs(core.talleVia.types.otString sqlStatement, otSQLArgs bindArgs);

		public virtual bool ExecuteSchemaChange(core.talleVia.types.otString sqlStatement)
		{
			// Converts back to a platform string because the abstract overload takes string, the
			// reverse direction of the other convenience pairs.
			return ExecuteSchemaChange(sqlStatement.ToPlatformString());
		}
		
		public abstract bool ExecuteSchemaChange(string sqlStatement);

		public virtual ISQLCursor CreateCursorFromQuery(string sqlStatement)
		{
			core.talleVia.types.otString _sqlStmt = core.talleVia.types.otString.CreateString(sqlStatement);
			ISQLCursor cursor = this.CreateCursorFromQueryWithBindArgs(_sqlStmt, null);
			_sqlStmt = null;
			return cursor;
		}

		public virtual ISQLCursor CreateCursorFromQueryWithBindArgs(string sqlStatement, otSQLArgs bindArgs)
		{
			core.talleVia.types.otString _sqlStmt = core.talleVia.types.otString.CreateString(sqlStatement);
			ISQLCursor cursor = this.CreateCursorFromQueryWithBindArgs(_sqlStmt, bindArgs);
			_sqlStmt = null;
			return cursor;
		}
		
		public virtual ISQLCursor CreateCursorFromQuery(core.talleVia.types.otString sqlStatement)
		{
			return this.CreateCursorFromQueryWithBindArgs(sqlStatement, null);
		}
		
		public abstract ISQLCursor CreateCursorFromQueryWithBindArgs(core.talleVia.types.otString sqlStatement, otSQLArgs bindArgs);
		
		public virtual otSQLResultsArray CreateResultsArrayFromQuery(string sqlStatement, otSQLArgs bindArgs)
		{
			core.talleVia.types.otString _sqlStmt = core.talleVia.types.otString.CreateString(sqlStatement);
			otSQLResultsArray result = this.CreateResultsArrayFromQuery(_sqlStmt, bindArgs);
			_sqlStmt = null;
			return result;
		}
		
		public virtual otSQLResultsArray CreateResultsArrayFromQuery(core.talleVia.types.otString sqlStatement, otSQLArgs bindArgs)
		{
			// Returns a lazily paged view: no query runs here, and otSQLResultsArray queries this
			// database only when Length or GetAt is called.
			return new otSQLResultsArray(this, sqlStatement, bindArgs);
		}
		
		public virtual core.talleVia.util.otArray<otSQLRow> CreateRowsArrayFromQueryNonVirtualized(string sqlStatement, otSQLArgs bindArgs)
		{
			core.talleVia.types.otString _sqlStmt = core.talleVia.types.otString.CreateString(sqlStatement);
			core.talleVia.util.otArray<otSQLRow> result = this.CreateRowsArrayFromQueryNonVirtualized(_sqlStmt, bindArgs);
			_sqlStmt = null;
			return result;
		}
		
		public abstract core.talleVia.util.otArray<otSQLRow> CreateRowsArrayFromQueryNonVirtualized(core.talleVia.types.otString sqlStatement, otSQLArgs bindArgs);

		public virtual long Insert(string tableName, otSQLContentValues values)
		{
			core.talleVia.types.otString _tableName = core.talleVia.types.otString.CreateString(tableName);
			long result = this.Insert(_tableName, values);
			_tableName = null;
			return result;
		}
		
		public abstract long Insert(core.talleVia.types.otString tableName, otSQLContentValues values);

		public virtual long Update(string tableName, otSQLContentValues values, core.talleVia.types.otString whereClause, otSQLArgs whereArgs)
		{
			core.talleVia.types.otString _tableName = core.talleVia.types.otString.CreateString(tableName);
			long result = this.Update(_tableName, values, whereClause, whereArgs);
			_tableName = null;
			return result;
		}
		
		public virtual long Update(core.talleVia.types.otString tableName, otSQLContentValues values, string whereClause, otSQLArgs whereArgs)
		{
			core.talleVia.types.otString _whereClause = core.talleVia.types.otString.CreateString(whereClause);
			long result = this.Update(tableName, values, _whereClause, whereArgs);
			_whereClause = null;
			return result;
		}
		
		public virtual long Update(string tableName, otSQLContentValues values, string whereClause, otSQLArgs whereArgs)
		{
			core.talleVia.types.otString _tableName = core.talleVia.types.otString.CreateString(tableName);
			core.talleVia.types.otString _whereClause = core.talleVia.types.otString.CreateString(whereClause);
			long result = this.Update(_tableName, values, _whereClause, whereArgs);
			_tableName = null;
			_whereClause = null;
			return result;
		}

		public abstract long Update(core.talleVia.types.otString tableName, otSQLContentValues values, core.talleVia.types.otString whereClause, otSQLArgs whereArgs);
		
		public virtual core.talleVia.util.otArray<core.talleVia.types.otString> ColumnNamesForTable(core.talleVia.types.otString tableName)
		{
			core.talleVia.types.otString query = core.talleVia.types.otString.CreateStringWithFormat("PRAGMA table_info(%1$@)", tableName.ToPlatformString());
			core.talleVia.util.otArray<otSQLRow> columnInfo = this.CreateRowsArrayFromQueryNonVirtualized(query, null);
			query = null;
			
			core.talleVia.util.otMutableArray<core.talleVia.types.otString> columnNames = new core.talleVia.util.otMutableArray<core.talleVia.types.otString>();
			if (columnInfo != null) {
				core.talleVia.types.otString nameStr = core.talleVia.types.otString.CreateString("name");
				for (int i = 0; i < columnInfo.Length(); i++) {
					otSQLRow row = columnInfo.GetAt(i);
					columnNames.Append(row.GetValueAsStringForColumnNamed(nameStr));
				}
				nameStr = null;
			}
			columnInfo = null;
			return columnNames;
		}
		
		/// <summary>
		/// Calls must be paired: each true raises the hold depth, each false lowers it, and only
		/// the false that brings it back to zero delivers the queued events. With a depth of 2, the
		/// first false only drops it to 1.
		/// </summary>
		public virtual void HoldDatabaseChangedEvents(bool hold)
		{
			if (hold) {
				this.mHoldDatabaseChangedEvents++;
			} else {
				this.mHoldDatabaseChangedEvents--;
				if (this.mHoldDatabaseChangedEvents == 0) {
					// A queued generic event is sent once, with a null table and rowid -1, in
					// place of any specific ones. Because the depth is already zero here,
					// FireDatabaseChangedEvent delivers straight to listeners instead of queueing
					// again.
					if (this.mGenericChangeEventQueued) {
						this.FireDatabaseChangedEvent(null, -1);
						this.mGenericChangeEventQueued = false;
					} else if (this.mQueuedDatabaseChangedEvents != null) {
						for(int i = 0; i < this.mQueuedDatabaseChangedEvents.Length(); i++) {
							otSQLDatabaseChangeEvent anEvent = this.mQueuedDatabaseChangedEvents.GetAt(i);
							this.FireDatabaseChangedEvent(anEvent.GetTableName(), anEvent.GetRowId());
						}
						// Cleared after delivery, so the next hold starts with an empty queue.
						this.mQueuedDatabaseChangedEvents = null;
					}
				}
			}
		}
		
		/// <summary>
		/// Guesses the table from the text after the first " FROM ": for "DELETE FROM notes WHERE
		/// id=1" the match sits at 6, the name starts at 12 and the next space is at 17, which
		/// gives notes. With no match past position 0, or no later space beyond the name start,
		/// tableName stays null and a generic change fires.
		/// </summary>
		public virtual void FireDatabaseChangedEventForExecuteStmt(core.talleVia.types.otString stmt)
		{
			core.talleVia.types.otString tableName = null;
			int range = core.talleVia.types.otStringExtensions.IndexOfSubstring(stmt, 0, " FROM ", false);
			if (range > 0) {
				// 6 is the length of " FROM ", which moves range to the first character of the
				// name.
				range += 6;
				int end = stmt.IndexOf(range, ' ');
				if (end > range) {
					tableName = stmt.CreateSubstring(range, end);
				}
			}
			this.FireDatabaseChangedEvent(tableName, -1);
			tableName = null;
		}
		
		public virtual void SetAllowDatabaseChangeEvents(bool allow)
		{
			this.mAllowDatabaseChangeEvents = allow;
		}
		
		/// <summary>
		/// Logs every change, even when events are disabled. Unless they are disabled, it then
		/// either queues the change during a hold or calls RowInTableChanged on each live listener.
		/// A rowid of -1 is what the generic and statement-based callers pass when no single row is
		/// known.
		/// </summary>
		public virtual void FireDatabaseChangedEvent(core.talleVia.types.otString tableName, long rowid)
		{
			if (tableName != null) {
				core.talleVia.logging.otLogger.Instance().LogDebug(core.talleVia.types.otStringExtensions.PrintF("** Database Change - Table: %1$@ Rowid: %2$lld", (new object [] {tableName.ToPlatformString(), rowid})), "SQL");
			} else {
				core.talleVia.logging.otLogger.Instance().LogDebug(core.talleVia.types.otStringExtensions.PrintF("** Database Change - Unknown table", (new object [] { })), "SQL");
			}
			if (!this.mAllowDatabaseChangeEvents) {
				return;
			}
			
			if (this.mHoldDatabaseChangedEvents > 0) {
				// A null or empty table name means any table may have changed, so one generic
				// event replaces all queued specific ones.
				if (tableName == null || tableName.Length() == 0) {
					this.mGenericChangeEventQueued = true;
					this.mQueuedDatabaseChangedEvents = null;
				} else if (! this.mGenericChangeEventQueued) {
					if (this.mQueuedDatabaseChangedEvents == null) {
						this.mQueuedDatabaseChangedEvents = new core.talleVia.util.otMutableArray<otSQLDatabaseChangeEvent>();
					}
					otSQLDatabaseChangeEvent anEvent = new otSQLDatabaseChangeEvent(tableName, rowid);
					// Queued with AddUniqueObject; otSQLDatabaseChangeEvent.IsEqual treats two
					// events with the same table hash and rowid as equal.
					this.mQueuedDatabaseChangedEvents.AddUniqueObject(anEvent);
					anEvent = null;
				}
			} else {
				if (mChangeListeners != null) {
					core.talleVia.util.otArray<core.talleVia.prideDexs.IObject> aliveObjects = mChangeListeners.GetAliveObjects();
					for (int i = 0; i < aliveObjects.Length(); i++) {
						ISQLDatabaseChangeListener listener = aliveObjects.GetAt(i) as ISQLDatabaseChangeListener;
						if (listener != null) {
							listener.RowInTableChanged(tableName, rowid);
						}
					}
				}
			}
		}

		/// <summary>
		/// Each registered status logger receives the code, the error flag and the message. The
		/// message then also goes to the global logger under the DB tag, as an error when isError
		/// is set and as a warning otherwise.
		/// </summary>
		public virtual void FireDatabaseErrorLoggingEvent(long eventCode, bool isError, core.talleVia.types.otString message)
		{
			if (null != this.mErrorLoggers) {
				string strMessage = message.ToPlatformString();
				for (int i = 0; i < this.mErrorLoggers.Length(); i++) {
					core.talleVia.logging.IStatusLogger logger = this.mErrorLoggers.GetAt(i);
					if (null != logger) {
						logger.LogSyncEvent(eventCode, isError, strMessage);						
					}
				}
			}
			
			if (isError) {
				core.talleVia.logging.otLogger.Instance().LogError(message, core.talleVia.types.otString.StringWithWChars("DB"));
			} else {
				core.talleVia.logging.otLogger.Instance().LogWarning(message, core.talleVia.types.otString.StringWithWChars("DB"));
			}
		}

		public virtual void AddChangeListener(ISQLDatabaseChangeListener listener)
		{
			if (this.mChangeListeners == null) {
				this.mChangeListeners = new core.talleVia.util.otWeakReferenceArray();
			}
			// Only listeners that are also otObject are stored; any other implementation is
			// ignored without an error.
			core.talleVia.prideDexs.otObject _listener = listener as core.talleVia.prideDexs.otObject;
			if (_listener != null) {
				this.mChangeListeners.Append(_listener);
			}
		}

		public virtual void RemoveChangeListener(ISQLDatabaseChangeListener listener)
		{
			core.talleVia.prideDexs.otObject _listener = listener as core.talleVia.prideDexs.otObject;
			// Removing when no listener list exists yet does nothing.
			if (_listener != null && this.mChangeListeners != null) {
				this.mChangeListeners.Remove(_listener);
			}
		}

		public virtual void AddStatusLogger(core.talleVia.logging.IStatusLogger logger)
		{
			// Null loggers are skipped, and the list is created on first use.
			if (null != logger) {
				if (null == this.mErrorLoggers) {
					this.mErrorLoggers = new core.talleVia.util.otMutableArray<core.talleVia.logging.IStatusLogger>();
				}
				this.mErrorLoggers.Append(logger);
			}
		}
		
		public virtual void RemoveStatusLogger(core.talleVia.logging.IStatusLogger logger)
		{
			if (null != logger && null != this.mErrorLoggers) {
				this.mErrorLoggers.Remove(logger);
			}
		}
		
		public virtual int GetLastSQLError()
		{
			throw new core.talleVia.exception.otImplementationMissingException();
		}
		
		public virtual int GetLastSQLExtendedError()
		{
			throw new core.talleVia.exception.otImplementationMissingException();
		}
		
		public abstract core.talleVia.types.otString GetLastSQLErrorString();

		public abstract bool BeginTransaction();

		public abstract bool EndTransaction();
		
		public abstract void RollbackTransaction();
		
		public abstract bool MigrateEncodingIfNecessary();
		
		public virtual void ShrinkMemory()
		{
			if (mDatabaseFile != null) {
				Execute("PRAGMA shrink_memory");
			}
		}

		public override void HandleNotification(core.talleVia.prideDexs.otObject sender, string notificationName, core.talleVia.prideDexs.otObject notificationData)
		{
			core.talleVia.storage.IStorageFile dbFile = this.mDatabaseFile;
			// A notification that carries a string is compared against the database file name;
			// ManagedDataUpdatedOnOtherThread for this file fires a generic change so listeners
			// reload.
			if (dbFile != null && notificationData != null && notificationData is core.talleVia.types.otString) {
				core.talleVia.types.otString _notificationData = core.talleVia.types.otString.CreateString(notificationData as core.talleVia.types.otString);
				if (notificationName == "ManagedDataUpdatedOnOtherThread" && _notificationData.Equals(dbFile.GetName(), true)) {
					// The file was updated on another thread, refresh any database cursors
					this.FireDatabaseChangedEvent(null, -1);
				}
				_notificationData = null;
			} else if (notificationName == "LowMemory") {
				ShrinkMemory();
			}
			dbFile = null;
		}
	}
}
