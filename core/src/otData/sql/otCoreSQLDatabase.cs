/*
 * Wraps a SQLite database file and lends each caller a pooled connection, keyed by the id from
 * otThread.GetCurrentProcessId(). A connection stays recorded as active for that id until the
 * operation ends, or until its transaction ends, and then returns to the pool. Open builds the
 * first connection, sets the journal mode, records this instance in a static per-path registry and
 * pools the connection; Close unregisters, waits until no connection is active and then closes the
 * pooled ones. The registry lets a schema change seen on one connection invalidate connections of
 * every instance open on the same path. Change events can be held, merged and later delivered to
 * weakly referenced listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using core.talleVia.types;
using core.talleVia.storage;
using core.talleVia.util;
using core.talleVia.thread;
using core.talleVia.exception;
using core.talleVia.application;
using core.otData.sql.util;
using core.talleVia.prideDexs;
using core.talleVia.logging;
using static core.deprecated.dortaRia.common.otEnum;

namespace core.otData.sql
{
 internal class otCoreSQLDatabase : core.otData.sql.otSQLDatabase, IDisposable
{

    // <summary>
    // * Database change listeners are weak object references
    // </summary>
    

    private static otThreadMutex mRegisteredDatabasesLock = new otThreadMutex();
    /// <summary>
    /// Maps a database file path to the list of instances currently open on it; read and written
    /// only under mRegisteredDatabasesLock.
    /// </summary>
    private static otDictionary mRegisteredDatabases = new otDictionary();
    /// <summary>
    /// Maps a file path to a dictionary of table name to column-name array; it is shared by all
    /// instances on that path and also guarded by mRegisteredDatabasesLock.
    /// </summary>
    private static otDictionary mColumnNamesCache = new otDictionary();
    /// <summary>
    /// Guards both mPooledConnections and mActiveConnections, so moving a connection between them
    /// happens under one lock.
    /// </summary>
    protected otThreadMutex mPooledConnectionsLock = null;


			/// <summary>
			/// Idle connections; they are taken from and put back at the end, so the most recently
			/// returned one is reused first.
			/// </summary>
			protected otMutableArray<ISQLConnection> mPooledConnections = null;
			/// <summary>
			/// Maps an id from otThread.GetCurrentProcessId() to the connection currently lent to
			/// it.
			/// </summary>
			protected otDictionary mActiveConnections = null;



	private bool _disposed = false;

	/// <summary>
	/// Disposal only closes the database; _disposed keeps a second Dispose from calling Close
	/// again.
	/// </summary>
	public void  Dispose ()
	{
		Dispose (disposing:true);
		GC.SuppressFinalize (this);
	}

	protected virtual void  Dispose (bool disposing) {
		if (!this._disposed) {
			this.Close ();
			this._disposed = true;
		}
	}


		void convHelper() {
		}

		/// <summary>
		/// init is virtual, so a subclass override runs from this constructor before the subclass's
		/// own constructor body.
		/// </summary>
		public otCoreSQLDatabase (TextEncodingType encoding) : base(encoding) {
			init (encoding: encoding);
		}

		/// <summary>
		/// Resets all state to a closed database with empty pool structures and subscribes to the
		/// two notifications that HandleNotification acts on.
		/// </summary>
		protected virtual void init (TextEncodingType encoding) {
						mOpenMode = -1;
						mDatabaseFile = null;
						mChangeListeners = null;
						mErrorLoggers = null;
						mHoldDatabaseChangedEvents = 0;
						mQueuedDatabaseChangedEvents = null;
						mGenericChangeEventQueued = false;
						mAllowDatabaseChangeEvents = true;
						mPooledConnections = new otMutableArray<ISQLConnection> ();
						mPooledConnectionsLock = new otThreadMutex ();

						mActiveConnections = new otDictionary ();
						mEncoding = encoding;

						otNotificationCenter.Instance ().RegisterObjectForNotification (this, "ManagedDataUpdatedOnOtherThread");
						otNotificationCenter.Instance ().RegisterObjectForNotification (this, "LowMemory");

		}



		/// <summary>
		/// Returns 0 on success and 1 on failure; read-only mode uses the DELETE journal and every
		/// other mode uses WAL.
		/// </summary>
		public override int Open (IStorageFile databaseFile, int openMode) {
			bool failed = false;

			mDatabaseFile = databaseFile;
			mOpenMode = openMode;

			// buildConnection reads mDatabaseFile and mOpenMode, so both must be assigned before
			// this call.
			ISQLConnection connDB = buildConnection ();
			if (connDB != null) {
				failed = false;
				if (openMode == (int)OpenModeEnum.otOpenModeReadOnly) {
					connDB.Execute ("PRAGMA journal_mode=DELETE");
				} else {
					connDB.Execute ("PRAGMA journal_mode=WAL");
				}
				// The instance is registered before its first connection is pooled, so an
				// invalidation from another instance on the same path can reach it from then on.
				registerDatabase ();
				poolConnection (connection: connDB);
			} else {
				failed = true;
				Close ();
			}

			return failed ? 1 : 0;
		}

		protected virtual void registerDatabase () {
			if (mDatabaseFile != null) {
				lock (mRegisteredDatabasesLock) {
					otMutableArray<otCoreSQLDatabase> list = (otMutableArray<otCoreSQLDatabase>)mRegisteredDatabases.GetValueForKey (mDatabaseFile.GetPath ());
					if (list == null) {
						list = new otMutableArray<otCoreSQLDatabase> ();
						mRegisteredDatabases.SetValueForKey (mDatabaseFile.GetPath (), list);
					}
					list.AddUniqueInstance (this);
				}
			}
		}
		/// <summary>
		/// Drops the path's entry once its list is empty, so the registry keeps no empty lists.
		/// </summary>
		protected virtual void unregisterDatabase () {
			if (mDatabaseFile != null) {
				lock (mRegisteredDatabasesLock) {
					otMutableArray<otCoreSQLDatabase> list = (otMutableArray<otCoreSQLDatabase>)mRegisteredDatabases.GetValueForKey (mDatabaseFile.GetPath ());
					if (list != null) {
						list.Remove(this);
						if (list.Length() == 0) {
							mRegisteredDatabases.RemoveValueForKey (mDatabaseFile.GetPath ());
						}
					}
				}
			}
		}

		/// <summary>
		/// Visits every instance open on this path, including this one, while holding the registry
		/// lock, and each visit also takes that instance's pool lock.
		/// </summary>
		protected virtual void invalidateAllConectionsToThisDatabase () {
			if (mDatabaseFile != null) {
				lock (mRegisteredDatabasesLock) {
					otMutableArray<otCoreSQLDatabase> list = (mRegisteredDatabases.GetValueForKey (mDatabaseFile.GetPath ())) as otMutableArray<otCoreSQLDatabase>;
					if (list != null) {
						for (int i = 0; i < list.Length (); i++) {
							otCoreSQLDatabase db = list.GetAt (i);
							if (db != null) {
								db.invalidateActiveConnectionsAndClearPooledConnections ();
							}
						}
					}
				}
			}
        }

		/// <summary>
		/// Active connections may be in use on other threads, so they are only marked with
		/// InvalidateConnectionForReuse; idle pooled ones are closed and removed at once.
		/// </summary>
		protected virtual void invalidateActiveConnectionsAndClearPooledConnections () {
			lock (mPooledConnectionsLock) {
				otArray<otObject> keys = mActiveConnections.GetKeys ();
				for (int i = 0; i < keys.Length(); i++) {
					ISQLConnection conn = (mActiveConnections.GetValueForKey (keys.GetAt (i))) as ISQLConnection;
					if (conn != null) {
						conn.InvalidateConnectionForReuse ();
					}
				}
				while (mPooledConnections.Length () > 0) {
					mPooledConnections.GetLast ().Close ();
					mPooledConnections.RemoveLast ();
				}
			}
		}



		/// <summary>
		/// Unregistering first removes this instance from other instances' invalidation; draining
		/// then blocks until every lent connection is returned, and mDatabaseFile is cleared last.
		/// </summary>
		public override void Close () {
			unregisterDatabase ();
			drainConnectionPool ();
			mDatabaseFile = null;
		}



		public override bool IsReadOnly () {
			return mOpenMode == (int)OpenModeEnum.otOpenModeReadOnly;
		}



		public virtual bool prepOpenedConnectionForDatabaseOpenMode (int openMode, ISQLConnection connection)
		{
			if (connection == null) {
				throw new otArgumentNullException ("connection");
			}

			bool failed = false;
			if (mDatabaseFile == null) {
				otString str = otString.CreateString("Database URL is NULL!");
				FireDatabaseErrorLoggingEvent (0x40000000L, true, str.ToOTString ());
				str = null;
			
				failed = true;
			} else {

				mOpenMode = openMode;

				string filepath = mDatabaseFile.GetPath ();
				if (mOpenMode == (int)OpenModeEnum.otOpenModeCreateOrOpen) {

					if (!connection.Execute ("PRAGMA cache_size=1024")) {
						otMutableString str = otMutableString.CreateMutableString ("Failed to set cache-size on database:\n");
						str.Append (filepath);
						str.Append ("\nsqlite3_errmsg: ");
						str.Append (connection.GetLastErrorMessage ());
						FireDatabaseErrorLoggingEvent (0x40000000L, true, str.ToOTString ());
						str = null;

						failed = true;

					}
					if (!connection.Execute ("PRAGMA synchronous=NORMAL")) {
						otMutableString str = otMutableString.CreateMutableString ("Failed to set PRAGMA synchronous=NORMAL on database:\n");
						str.Append (filepath);
						str.Append ("\nsqlite3_errmsg: ");
						str.Append (connection.GetLastErrorMessage ());
						FireDatabaseErrorLoggingEvent (0x40000000L, true, str.ToOTString ());
						str = null;

						failed = true;
					}

				}
				if (!connection.Execute ("PRAGMA page_size=4096")) {
					otMutableString str = otMutableString.CreateMutableString ("Failed to set cache-size on database:\n");
					str.Append (filepath);
					str.Append ("\nsqlite3_errmsg: ");
					str.Append (connection.GetLastErrorMessage ());
					FireDatabaseErrorLoggingEvent (0x40000000L, true, str.ToOTString ());
					str = null;

					failed = true;
				}
			}

			return !failed;
		}

		/// <summary>
		/// The string overloads of Execute and ExecuteWithBindArgs only wrap the text in an
		/// otString and forward to the overload that does the work.
		/// </summary>
		public override bool Execute (string sqlStatement) {
			otString str = otString.CreateString (sqlStatement);
			bool result = this.ExecuteWithBindArgs (str, null);
			str = null;
			return result;
		}
		
		
		
		public override bool ExecuteWithBindArgs (string sqlStatement, otSQLArgs bindArgs) {
			otString str = otString.CreateString (sqlStatement);
			bool result = this.ExecuteWithBindArgs (str, bindArgs);
			str = null;
			return result;
		}

	


		/// <summary>
		/// Returns false when no connection can be obtained. The connection goes back to the pool
		/// unless a transaction is open, so later calls from the same id inside the transaction get
		/// the same connection.
		/// </summary>
		public override bool ExecuteWithBindArgs (otString sqlStatement, otSQLArgs bindArgs) {
			bool result = false;
			ISQLConnection conn = getConnectionForThread ();
			if (conn != null) {
				result = conn.Execute (sqlStatement, bindArgs);
				if (!conn.IsInTransaction ()) {
					returnConnectionToPool (connection: conn);
				}
			}
			return result;
			
		}
		
		
		
		public override bool Execute (otString sqlStatement) {
			return ExecuteWithBindArgs(sqlStatement, null);
		}


		public override bool ExecuteSchemaChange (otString sqlStatement) {
			return ExecuteSchemaChange (sqlStatement: sqlStatement.ToPlatformString ());
		}
		
		
		/// <summary>
		/// The column-name cache for this path is cleared because the schema change may alter a
		/// table's columns, and that cache is shared with other instances on the same path.
		/// </summary>
		public override bool ExecuteSchemaChange(string sqlStatement) {
			bool result = false;
			ISQLConnection conn = getConnectionForThread ();
			if (conn != null) {
				result = conn.ExecuteSchemaChange(sqlStatement);
				lock (mRegisteredDatabasesLock) {
					mColumnNamesCache.RemoveValueForKey (mDatabaseFile.GetPath ());
				}
				if (!conn.IsInTransaction ()) {
					returnConnectionToPool (connection: conn);
				}
			}
			return result;
		}
		

		
		public override ISQLCursor CreateCursorFromQuery(string sqlStatement) {
			otString str = otString.CreateString(sqlStatement);
			ISQLCursor result = this.CreateCursorFromQueryWithBindArgs (str, null);
			str = null;
			return result;
		}


		public override ISQLCursor CreateCursorFromQueryWithBindArgs (string sqlStatement, otSQLArgs bindArgs) {
			otString str = otString.CreateString (sqlStatement);
			ISQLCursor result = this.CreateCursorFromQueryWithBindArgs (str, bindArgs);
			str = null;
			return result;
		}
		

		/// <summary>
		/// No connection is taken here; the cursor is given this instance, the statement and the
		/// arguments.
		/// </summary>
		public override ISQLCursor CreateCursorFromQueryWithBindArgs (otString sqlStatement, otSQLArgs bindArgs) {
			return new otCoreSQLCursor(this, sqlStatement, bindArgs);
		}




		public override ISQLCursor CreateCursorFromQuery(otString sqlStatement) {
			return CreateCursorFromQueryWithBindArgs(sqlStatement, null);
		}



		public override otSQLResultsArray CreateResultsArrayFromQuery(string sqlStatement, otSQLArgs bindArgs) {
			otString str = otString.CreateString(sqlStatement);
			otSQLResultsArray result = this.CreateResultsArrayFromQuery(str, bindArgs);
			str = null;
			return result;
		}
		

		
		/// <summary>
		/// Like cursors, the results array receives this instance and takes no connection here.
		/// </summary>
		public override otSQLResultsArray CreateResultsArrayFromQuery(otString sqlStatement, otSQLArgs bindArgs) {
			return new otSQLResultsArray(this, sqlStatement, bindArgs);
		}
		
		/// <summary>
		/// Runs the query at once on the caller's connection; returns null when no connection is
		/// available.
		/// </summary>
		public override otArray<otSQLRow> CreateRowsArrayFromQueryNonVirtualized (string sqlStatement, otSQLArgs bindArgs) {
			ISQLConnection conn = this.getConnectionForThread ();
			if (conn != null) {
				otArray<otSQLRow> result = conn.CreateRowsArrayFromQuery (sqlStatement, bindArgs);
				if (!conn.IsInTransaction ()) {
					this.returnConnectionToPool (connection: conn);
				}
				return result;
			}
			return null;
		}
		
		public override otArray<otSQLRow> CreateRowsArrayFromQueryNonVirtualized (otString sqlStatement, otSQLArgs bindArgs) {
			return CreateRowsArrayFromQueryNonVirtualized (sqlStatement: sqlStatement.ToPlatformString (), bindArgs: bindArgs);
		}
		
		
		
		public override long Insert(string tableName, otSQLContentValues values) {
			otString str = otString.CreateString(tableName);
			long result = this.Insert(str, values);
			str = null;
			return result;
		}

		

		/// <summary>
		/// Returns -1 when no connection is available, otherwise whatever the connection's Insert
		/// returned.
		/// </summary>
		public override long Insert(otString tableName, otSQLContentValues values) {
			long result = 0;
			ISQLConnection conn = this.getConnectionForThread ();
			if (conn != null) {
				result = conn.Insert (tableName, values);
				if (!conn.IsInTransaction ()) {
					returnConnectionToPool (connection: conn);
				}
			} else {
				result = -1;
			}
			return result;
			
		}



		/// <summary>
		/// When rows were affected, a change event with rowid -1 is fired for the table as a whole;
		/// returns -1 when no connection is available.
		/// </summary>
		public override long Update (otString tableName, otSQLContentValues values, otString whereClause, otSQLArgs whereArgs) {
			long result = 0;
			ISQLConnection conn = this.getConnectionForThread ();
			if (conn != null) {
				result = conn.Update (tableName, values, whereClause, whereArgs);
				if (result > 0) {
					FireDatabaseChangedEvent (tableName: tableName, rowid: -1);
				}
				if (!conn.IsInTransaction ()) {
					returnConnectionToPool (connection: conn);
				}
			} else {
				result = -1;
			}
			return result;
		}



		public override otArray<otString> ColumnNamesForTable (otString tableName) {
			otMutableArray<otString> result = null;
			lock (mRegisteredDatabasesLock) {
				otDictionary columnNamesCacheForThisDB = (mColumnNamesCache.GetValueForKey(mDatabaseFile.GetPath()) as otDictionary);
				if (columnNamesCacheForThisDB != null) {
					result = columnNamesCacheForThisDB.GetValueForKey(tableName) as otMutableArray<otString>;
				}
			}
			if (result == null) {
				result = new otMutableArray<otString> ();

				// The table name is formatted into the SQL text rather than bound as an argument.
				otString sql = otString.CreateStringWithFormat ("PRAGMA table_info(%1$@)", tableName.ToPlatformString ());
				otArray<otSQLRow> rows = CreateRowsArrayFromQueryNonVirtualized (sqlStatement: sql, bindArgs: null);
				sql = null;
				if (rows != null) {
					// Each table_info row holds the column name in its "name" column.
					otString key = otString.CreateString ("name");
					for (int i = 0; i < rows.Length(); i++) {
						otSQLRow row = rows.GetAt (i);
						result.Append (row.GetValueAsStringForColumnNamed (key));
					}
					key = null;
				}
				rows = null;

				lock (mRegisteredDatabasesLock) {
					otDictionary columnNamesCacheForThisDB = (mColumnNamesCache.GetValueForKey(mDatabaseFile.GetPath()) as otDictionary);
					otMutableArray<otString> cachedArray = columnNamesCacheForThisDB == null ? null : columnNamesCacheForThisDB.GetValueForKey (tableName) as otMutableArray<otString>;
					if (cachedArray == null) {
						if (columnNamesCacheForThisDB == null) {
							columnNamesCacheForThisDB = new otDictionary ();
							mColumnNamesCache.SetValueForKey (mDatabaseFile.GetPath (), columnNamesCacheForThisDB);
						}
						columnNamesCacheForThisDB.SetValueForKey (tableName, result);
					} else {
						result = null;
						result = cachedArray;
					}
				}

			}

			return result;
		}

		



		/// <summary>
		/// Calls nest through a counter. After hold(true) twice and hold(false) once the count is 1
		/// and nothing is delivered; the second hold(false) brings it to 0 and flushes. A queued
		/// generic event is delivered first, then the queued table events in order.
		/// </summary>
		public override void HoldDatabaseChangedEvents(bool hold) {
			if (hold) {
				mHoldDatabaseChangedEvents++;
			} else {
				mHoldDatabaseChangedEvents--;
				if (mHoldDatabaseChangedEvents == 0) {
					if (mGenericChangeEventQueued) {
						FireDatabaseChangedEvent (tableName: null, rowid: -1);
						mGenericChangeEventQueued = false;
					}
					if (mQueuedDatabaseChangedEvents != null) {
						for (int i = 0; i < mQueuedDatabaseChangedEvents.Length(); i++) {
							otSQLDatabaseChangeEvent change = mQueuedDatabaseChangedEvents.GetAt (i);
							FireDatabaseChangedEvent (tableName: change.GetTableName (), rowid: change.GetRowId ());
						}
						mQueuedDatabaseChangedEvents = null;
					}
				}
			}
		}

		/// <summary>
		/// Finds the table after " FROM ". For "DELETE FROM items WHERE x=1", " FROM " is found at
		/// 6, start becomes 12, and the next space is at 17, so 12 and 17 are passed to
		/// CreateSubstring. With no " FROM ", or no space after the name, tableName stays null and
		/// a generic event is fired.
		/// </summary>
		public override void FireDatabaseChangedEventForExecuteStmt(otString stmt) {
			otString tableName = null;

			// look for the table name following " FROM "
			int start = ((IString)stmt).IndexOfSubstring(0, " FROM ", false);
			if (start > 0) {
				start += 6; // length of " FROM "
				int end = stmt.IndexOf(start, ' ');
				if (end > start) {
					tableName = stmt.CreateSubstring (start, end);
				}
			}
			
			FireDatabaseChangedEvent (tableName: tableName, rowid: -1);
			tableName = null;
		}

		
		/// <summary>
		/// When this is false, FireDatabaseChangedEvent still logs each event but neither queues
		/// nor delivers it.
		/// </summary>
		public override void SetAllowDatabaseChangeEvents(bool allow) {
			mAllowDatabaseChangeEvents = allow;
		}

		/// <summary>
		/// A null or empty table name stands for a change of unknown scope; rowid -1 means no
		/// single row.
		/// </summary>
		public override void FireDatabaseChangedEvent(otString tableName, long rowid) {
			if (tableName != null) {
				otLogger.Instance().LogDebug (otStringExtensions.PrintF ("** Database Change - Table: %1$@ Rowid: %2$lld", tableName.ToPlatformString (), rowid), "SQL");
			} else {
				otLogger.Instance().LogDebug (otStringExtensions.PrintF ("** Database Change - Unknown table"), "SQL");
			}

			if (!mAllowDatabaseChangeEvents) {
				return;
			}

			// While held, a generic event replaces the queued table events, since it covers them,
			// and stops new table events from being queued. Table events pass through
			// AddUniqueObject, so adding an equal one again has no effect.
			if (mHoldDatabaseChangedEvents > 0) {
				if ((tableName == null) || (tableName.Length () == 0)) {
					mGenericChangeEventQueued = true;
					mQueuedDatabaseChangedEvents = null;
				} else if (!mGenericChangeEventQueued) {
					if (mQueuedDatabaseChangedEvents == null) {
						mQueuedDatabaseChangedEvents = new otMutableArray<otSQLDatabaseChangeEvent> ();
					}
					otSQLDatabaseChangeEvent change = new otSQLDatabaseChangeEvent (tableName, rowid);
					mQueuedDatabaseChangedEvents.AddUniqueObject (change);
					change = null;
				}
			} else {
				if (mChangeListeners != null) {
					// Only listeners whose weak references are still alive are notified.
					otArray<IObject> aliveObjects = mChangeListeners.GetAliveObjects ();

					for (int i = 0; i < aliveObjects.Length(); i++) {
						ISQLDatabaseChangeListener listener = (aliveObjects.GetAt(i)) as ISQLDatabaseChangeListener;
						if (listener != null) {
							listener.RowInTableChanged (tableName: tableName, rowid: rowid);
						}
					}
				}
			}
		}


		/// <summary>
		/// The message goes to every registered status logger and then to the shared logger as an
		/// error or a warning, depending on isError.
		/// </summary>
		public override void FireDatabaseErrorLoggingEvent (long eventCode, bool isError, otString message) {
			if (mErrorLoggers != null) {
				string msgStr = message.ToPlatformString ();
				for (int i = 0; i < mErrorLoggers.Length(); i++) {
					IStatusLogger statusLogger = mErrorLoggers.GetAt (i);
					if (statusLogger != null) {
						statusLogger.LogSyncEvent (eventCode: eventCode, isError: isError, message: msgStr);
					}

				}
			}
			if (isError) {
				otLogger.Instance().LogError ((string)message, "DB");
			} else {
				otLogger.Instance().LogWarning ((string)message, "DB");
			}
		}



		/// <summary>
		/// Listeners are kept as weak references, and a listener that is not an otObject is not
		/// stored, so it never gets events.
		/// </summary>
		public override void AddChangeListener (ISQLDatabaseChangeListener listener) {
			if (mChangeListeners == null) {
				mChangeListeners = new otWeakReferenceArray();
			}
			otObject obj = listener as otObject;
			if (obj != null) {
				mChangeListeners.Append (obj);
			}
		}



		public override void RemoveChangeListener (ISQLDatabaseChangeListener listener) {
			otObject obj = listener as otObject;
			if (obj != null && mChangeListeners != null) {
				mChangeListeners.Remove (obj);
			}
		}


		/// <summary>
		/// A null logger is ignored; the same logger added twice is appended twice.
		/// </summary>
		public override void AddStatusLogger (IStatusLogger logger) {
			if (logger != null) {
				if (mErrorLoggers == null) {
					mErrorLoggers = new otMutableArray<IStatusLogger> ();
				}
				mErrorLoggers.Append (logger);
			}
		}
		

		
		public override void RemoveStatusLogger(IStatusLogger logger) {
			if ((logger != null) && (mErrorLoggers != null)) {
				mErrorLoggers.Remove (logger);
			}
		}


		/// <summary>
		/// The connection is not returned to the pool here, so it stays lent to this id and later
		/// calls from it run inside the transaction.
		/// </summary>
		public override bool BeginTransaction () {
			ISQLConnection conn = this.getConnectionForThread ();
			if (conn == null) {
				return false;
			}
			return conn.BeginTransaction ();
		}
		

		
		/// <summary>
		/// The connection returns to the pool only once it reports that no transaction is open.
		/// </summary>
		public override bool EndTransaction () {
			bool result = false;

			ISQLConnection conn = this.getConnectionForThread ();
			if (conn != null) {
				result = conn.EndTransaction ();
				if (!conn.IsInTransaction ()) {
					returnConnectionToPool (connection: conn);
				}
			}
			return result;
			
		}
		

		
		public override void RollbackTransaction () {
			ISQLConnection conn = this.getConnectionForThread ();
			if (conn != null) {
				conn.RollbackTransaction ();
			}
		}
		

		
		public override int GetLastSQLError () {
			throw new otImplementationMissingException ();
		}

		
		
		
		public override int GetLastSQLExtendedError () {
			throw new otImplementationMissingException ();
		}
		

		/// <summary>
		/// Returns null when no connection is available.
		/// </summary>
		public override otString GetLastSQLErrorString () {
			otString result = null;
			ISQLConnection conn = this.getConnectionForThread ();
			if (conn != null) {
				result = otString.StringWithWChars (conn.GetLastErrorMessage ());
				if (!conn.IsInTransaction ()) {
					this.returnConnectionToPool (connection: conn);
				}
			}
			return result;
			
		}
		

		
		/// <summary>
		/// Migrates only when the connection reports an invalid encoding; returns false otherwise
		/// or when no connection is available.
		/// </summary>
		public override bool MigrateEncodingIfNecessary () {
			bool result = false;
			ISQLConnection conn = this.getConnectionForThread ();
			if ((conn != null) && !conn.IsDatabaseEncodingValid()) {
				result = conn.MigrateToProperEncoding ();
			}
			return result;
		}

		
		
		public override void ShrinkMemory () {
			otArray<ISQLConnection> connectionsToClose;
			lock (mPooledConnectionsLock) {
				connectionsToClose = mPooledConnections;
				mPooledConnections = new otMutableArray<ISQLConnection>();
				otArray<otObject> activeConnections = mActiveConnections.GetValues ();
				if (activeConnections != null) {
					int maxC = activeConnections.Length ();
					for (int c = 0; c < maxC; c++) {
						ISQLConnection conn = (activeConnections.GetAt (c)) as ISQLConnection;
						if (conn != null) {
							conn.Execute ("PRAGMA shrink_memory");
						}
					}
				}
			}
			int max = connectionsToClose.Length();
			for (int i = 0; i < max; i++) {
				connectionsToClose.GetAt (i).Close ();
			}
			connectionsToClose = null;
		}
		
		/// <summary>
		/// A ManagedDataUpdatedOnOtherThread notification whose otString data equals this file's
		/// name fires a generic change event. LowMemory is tested only in the else branch, reached
		/// when the database is closed or the data is not an otString.
		/// </summary>
		public override void HandleNotification(otObject sender, string notificationName, otObject notificationData) {
			IStorageFile mydb = mDatabaseFile;
			if (mydb != null && notificationData != null && (notificationData is otString)) {
				otString url = otString.CreateString(notificationData as otString);
				if (notificationName == "ManagedDataUpdatedOnOtherThread" && url.Equals(mydb.GetName (), true)) {
					FireDatabaseChangedEvent (tableName: null, rowid: -1);
				}
				url = null;
			} else if (notificationName == "LowMemory") {
				this.ShrinkMemory ();
			}
			mydb = null;
		}
		



		protected virtual void poolConnection(ISQLConnection connection) {
			lock (mPooledConnectionsLock) {	// no recursion happens, hopefully
				mPooledConnections.Append (connection);
			}
		}
		
		
		/// <summary>
		/// Reuses the connection already lent to this id; otherwise takes the last pooled one, or
		/// builds a new one when the pool is empty. The result is recorded as active, and a null
		/// result is logged as a warning.
		/// </summary>
		protected virtual ISQLConnection getConnectionForThread() {
			ISQLConnection connection;
			
			long threadId = otThread.GetCurrentProcessId();
			lock (mPooledConnectionsLock) { // no recursion happens, hopefully
				connection =(mActiveConnections.GetValueForKey (threadId)) as ISQLConnection; 
				if (connection == null) {
					int remaining = mPooledConnections.Length ();
					if (remaining > 0) {
						connection = mPooledConnections.GetAt (remaining - 1);
						mPooledConnections.RemoveLast ();
					} else {
						connection = buildConnection ();
					}
					mActiveConnections.SetValueForKey (threadId, connection as otObject);
				}
			}
			if (connection == null) {
				string name = mDatabaseFile != null ? mDatabaseFile.GetPath () : "(null)";
				otString errMsg = otString.StringWithFormat ("Returned null connection to '%1$@' for process %2$lli", name, threadId);
				otLogger.Instance ().LogWarning ((string)errMsg, "Database");
				
			}
			return connection;	
		}


		
		/// <summary>
		/// The active entry is removed before the reset check, which takes the registry lock and
		/// then each instance's pool lock, so this pool lock is not held during that check. Only a
		/// connection still valid for reuse goes back to the pool.
		/// </summary>
		protected virtual void returnConnectionToPool(ISQLConnection connection)
		{
			long threadId = otThread.GetCurrentProcessId();
			lock (mPooledConnectionsLock) {
				mActiveConnections.RemoveValueForKey (threadId);
			}

			if (connection.ConnectionRequiresPoolReset()) {
				// if the connection detected a schema change we need to close all other
				// connections so that they too may pick up the change
				// we can't forclose some other thread but we can wait and let it
				// close itself when it returns it's connection to the pool
				invalidateAllConectionsToThisDatabase();
			}

			if (connection.ValidForReuse()) {
				lock (mPooledConnectionsLock) {
					mPooledConnections.Append (connection);
				}
			}
			connection = null;
		}
		
		
		/// <summary>
		/// Polls every 100 ms until no connection is active, so Close waits for every lender to
		/// return its connection, including one inside an open transaction.
		/// </summary>
		protected virtual void drainConnectionPool() {
			bool restart = true;
			while (restart) {
				lock (mPooledConnectionsLock) {
					restart = mActiveConnections.GetNumberOfKeys () > 0;
				}
				if (restart) {
					otThread.Sleep (100);
				}
			}
			lock (mPooledConnectionsLock) {
				while (mPooledConnections.Length() > 0) {
					mPooledConnections.GetLast().Close ();
					mPooledConnections.RemoveLast();
				}
			}
			
		}
		
		protected virtual ISQLConnection buildConnection() {
			ISQLConnection newDb = new otSQLConnection(mDatabaseFile, mOpenMode, mEncoding);
			if (!newDb.Open() || !prepOpenedConnectionForDatabaseOpenMode(mOpenMode, newDb)) {
				newDb = null;
			}
			return newDb;		
		}
	}
}
