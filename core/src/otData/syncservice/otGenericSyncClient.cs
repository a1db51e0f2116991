namespace core.otData.syncservice
{
    using System;
    using core.talleVia.application;
    using core.talleVia.device;
    using core.talleVia.exception;
    using core.talleVia.logging;
    using core.talleVia.prideDexs;
    using core.talleVia.storage;
    using core.talleVia.thread;
    using core.talleVia.types;
    using core.talleVia.util;
    using core.otData.sql;
    using core.otData.managedData;

	/** 
	 @brief A class that implements the syncservice APIs.
	
	*/
	internal class otGenericSyncClient : otObject, IStatusLogger
	{
		internal static int gInstanceCount = 0;

		
		private otSyncTable mDirtyItems;
		private ISyncConflictResolutionDelegate mConflictDelegate;
		private otMutableArray<otSyncEvent> mSyncEventLogQueue;
        private otSyncDatabase mSQLDb;
        private otString mDatabaseName;
		private int mLastError;
		private bool mLoggingQueuedMessages;
		private long mTotalUpdates;
		private long mTotalUpdatesRemaining;
		private otDictionary mSyncChangesDictionary;
		private otString mManagedDataSetName;
        private otExtendedTaskToken mExtendedTaskToken;
		private int mThisInstanceCount;
		private long mCachedSequenceNumber;
		private bool mMoreToPush;
		private bool mLastSyncWasCancelled;
		private long mTotalDirtyAtStartOfSync;
		private double mPullPercentWeight;
		private double mPushPercentWeight;
		private otMutableArray<otObject> mListeners;
		private otThreadMutex mListenerLock;
		private long mLastDeletedId;
        private long mCurrentSyncId;
        private bool mSingleBatchMode;
        private ISyncRowItemCleanupDelegate mCleanupDelegate;
        internal static int mSupportedProtocolVersion = 4;
        internal static int SYNC_UPDATED_ORIG_ROW_TYPE = 100;
		internal static int SYNC_UPDATED_ROW_TYPE = 101;
		internal static int SYNC_DELETED_ROW_TYPE = 102;
		internal static int SYNC_INSERTED_ROW_TYPE = 103;
		internal static otString SYNC_SUCCESS_STATUS_STRING = otString.CreateString("success");
        internal static otString SYNC_FAILED_STATUS_STRING = otString.CreateString("failed");
        internal static otString SYNC_CANCELLED_STATUS_STRING = otString.CreateString("cancelled");
        internal static otString SYNC_LOCKED_STATUS_STRING = otString.CreateString("locked");

		/** 
		 @brief A constructor that should not be used directly by the customer.
		 @param none.
		 @return none.
		 
		 While a public constructor is required, customer should not use it.
		 */
		public otGenericSyncClient()
		 {
			mDirtyItems = null;
			mConflictDelegate = null;
			mLastError = 0;
			mSyncEventLogQueue = null;
			mLoggingQueuedMessages = false;
			mTotalUpdates = 0;
			mTotalUpdatesRemaining = 0;
			mMoreToPush = false;
			mTotalDirtyAtStartOfSync = 0;
			mSyncChangesDictionary = null;
			mManagedDataSetName = null;
			// Each instance takes a distinct number from the static counter. GetHash combines that
			// number with the database name.
			gInstanceCount++;
			mThisInstanceCount = gInstanceCount;
			mLastDeletedId = 0;
			mSingleBatchMode = false;
			mLastSyncWasCancelled = false;
			mPullPercentWeight = 0;
			mPushPercentWeight = 0;
            // A value of -1 means no sync log row is active.
            mCurrentSyncId = -1;
			mCachedSequenceNumber = otSQLStatements.INVALID_SEQ_NUM;
			mCleanupDelegate = null;

			mExtendedTaskToken = new otExtendedTaskToken();

			mSQLDb = new otSyncDatabase();
			mDatabaseName = null;
            
			mListeners = new otMutableArray<otObject>();
			mListenerLock = new otThreadMutex();
		}

		/** 
		 @brief A destructor (should be public, but only internally) that should not be used directly by the customer.
		 @param none.
		 @return none.
		 
		 While a public destructor is required, customers should not use it.
		 */
        ~otGenericSyncClient() {
            // The status logger registration is undone so the database does not keep a reference
            // to a finalized client.
            otSQLDatabase db = this.mSQLDb.GetDatabase();
            if (db != null) {
                db.RemoveStatusLogger(this);
            }
        }

		/** 
		 @brief Opens the database.
		 @param [in] databaseFile        File object to the database to be opened.
		 @param [in] openMode            How the database should be opened (OT_SQL_OPEN_MODE_READONLY or OT_SQL_OPEN_MODE_READWRITE).
		 @return true if successful, false otherwise.
		 
         If the file doesn't exist, it will be created. Required before other methods will succeed.
         */
		public virtual bool OpenDB(IStorageFile databaseFile, int openMode)
		{
			if (databaseFile == null)
				return false;
            
            // The logger is detached from any previously opened database before reopening, so the
            // old database does not keep calling this client.
            otSQLDatabase db = this.mSQLDb.GetDatabase();
            if (db != null) {
                db.RemoveStatusLogger(this);
            }

			mDatabaseName = null;
			mDatabaseName = createDatabaseNameFromDatabaseURL(databaseFile);
			mManagedDataSetName = otString.StringWithFormat("managed_%1$@", mDatabaseName.ToPlatformString());
			
			bool retVal = mSQLDb.OpenDB(databaseFile, openMode);
			if (retVal) {
				// The cached sequence number stays INVALID_SEQ_NUM until it has been read from the
				// newly opened database.
				refreshCachedSequenceNumberFromDatabase();
			}

            db = this.mSQLDb.GetDatabase();
            // This client is registered as a status logger only when the open succeeds.
            if (retVal && db != null) {
                db.AddStatusLogger(this);
            }
			
			return retVal;
		}

		/** 
		 @brief Closes the database.
		 @param none.
		 @return none.
		 */
		public virtual void CloseDB()
		{
			if (mSQLDb != null) {
				mSQLDb.CloseDB();
			}
		}

		/** 
		 @brief Gets the database being used for sync.
		 @param none.
		 @return A pointer to the database sync is using.
		 
         Note that this is not for modifying the sync database. Indeed, this method isn't for modifying the database as that could cause inconsistencies. This is so the customer can use some methods unavailable in the data APIs.
         */
		public virtual otSQLDatabase GetDatabase()
		{
			if (mSQLDb != null) {
				return mSQLDb.GetDatabase();
			}
			return null;
		}

		/** 
		 @brief Does the actual sync. This method performs both pushing and pulling to/from a server.
		 @param [in] server A pointer to an object that implements IGenericSyncServer.
		 @param [inout] cancelToken A token for cancellation checking.

		 We pass the server object in lieu of implementing the methods directly so that we can decouple the local and remote parts of the sync mechanism.
		 */
		public virtual bool SyncWithServer(IGenericSyncServer server, otCancelationToken cancelToken)
		{
			bool retVal = false;
			mLastSyncWasCancelled = false;
			otString registeredIndicatorsName = otString.StringWithFormat("Sync-%1$@", server.GetManagedDataSetName().ToPlatformString());

			otDevice.Instance().RegisterNetworkActivityForIndicator(registeredIndicatorsName);

			mExtendedTaskToken.StartExtensionRequest();

			bool newSyncStarting = false;
			
			// If we haven't already gone through at least one full sync cycle, then we don't know what the total updates are until we 
			// query the server, so only log this message if we are starting a new full sync.
			if (mTotalUpdatesRemaining == 0) {
				otNotificationCenter.Instance().PostNotificationDelayed(this, otString.CreateString("ManagedDataSyncClientStartedNewSync"));
				newSyncStarting = true;
                otSQLDatabase db = this.mSQLDb.GetDatabase();
                db.BeginTransaction();
                mCurrentSyncId = db.Insert(otSQLStatements.SYNC_LOG_TABLE_WCHAR, null);
                db.EndTransaction();
			}
		
			ClearErrorCode();
			server.ClearLastError();
			server.ClearLastCachedMasterSequenceNumber();

			if (!server.QueryServerForStatus(mCachedSequenceNumber, false)) {
				// Only the server codes 22, 10 and 27 are turned into client events here. Any
				// other failure is recorded only as a failed sync log result.
				if (server.GetLastError() == 22) {
					LogSyncEvent((long)otErrorCodes.OT_DB_ERROR_CLIENT_NO_CONNECTION_ERROR, true, "No Internet Connection.");
				} else if (server.GetLastError() == 10) {
					LogSyncEvent((long)otErrorCodes.OT_DB_ERROR_CLIENT_NO_TALK_ERROR, true, "Cannot Access Sync Server.");
				}
				else if (server.GetLastError() == 27) {
					LogSyncEvent((long)otErrorCodes.OT_DB_ERROR_CLIENT_AUTHENTICATION_ERROR, true, "Invalid user login credentials.");
				}
				
				markSyncLogWithResult(SYNC_FAILED_STATUS_STRING);
				mTotalUpdatesRemaining = 0;
				mTotalUpdates = 0;
			} else {
				// A server that needs a protocol newer than mSupportedProtocolVersion disables
				// sync altogether.
				if (server.GetMinProtocolVersion() <= mSupportedProtocolVersion) {
					if (otManagedDataPersistentStoreCoordinator.Instance().VerifyCustomerPersistentDataStore(server)) {
						long serverMasterSeqNum = server.GetMasterSequenceNumber();
				
						if (newSyncStarting) {
							mTotalUpdates = server.GetNumUpdatesAvailable();
							mTotalUpdatesRemaining = mTotalUpdates;
							int dirtyCount = (int)GetTotalDirtyCount();
							// The progress range is split between pull and push in proportion to
							// their work. For example, 30 updates and 10 dirty rows give a total
							// of 40, so the pull weight is 75 and the push weight is 25.
							double total = mTotalUpdates + dirtyCount;
							mPullPercentWeight = ((double)mTotalUpdates / total) * 100;
							mPushPercentWeight = ((double)dirtyCount / total) * 100;
						}
						bool holdOnToLockOnCancel = false;
						if (server.GetServerStatusMessage() == (long)otErrorCodes.OT_DB_ERROR_CLIENT_SERVER_UNKNOWN_ERROR) {
							LogSyncEvent((long)otErrorCodes.OT_DB_ERROR_CLIENT_SERVER_UNKNOWN_ERROR, true, "Unknown Sync Server Status");
						}else if (server.GetServerStatusMessage() == (long)otErrorCodes.OT_DB_ERROR_CLIENT_SERVER_MAINTENANCE_ERROR) {
							LogSyncEvent((long)otErrorCodes.OT_DB_ERROR_CLIENT_SERVER_MAINTENANCE_ERROR, true, "Sync Server Down for Maintenance");
						}else if (server.GetServerStatusMessage() == (long)otErrorCodes.OT_DB_ERROR_CLIENT_SERVER_LOCKED_ERROR) {
							LogSyncEvent((long)otErrorCodes.OT_DB_ERROR_CLIENT_SERVER_LOCKED_ERROR, true, "Sync In Progress On Another Device");
                            holdOnToLockOnCancel = true;
						}				

						// Here we are checking to see if we have an Updates bundle to process and if we DON'T - because of
						// the NOUPDATE code or something else - don't bother trying to pull down any. More precisely, if the client
						// and server are at the same sequence number, the server will barf on us if we try to get updates from it.
						if (!cancelToken.CancelRequested() && server.GetServerStatusMessage() == (long)otErrorCodes.OT_DB_ERROR_CLIENT_SERVER_OK_ERROR && serverMasterSeqNum != otSQLStatements.INVALID_SEQ_NUM) {
							// Let's get some updates first, if we can.
							if (requestUpdateFromServer(server, cancelToken)) {
								// If we have more updates, don't go into pushDirtyItems, or we'll get a sequence number error.
								if (serverMasterSeqNum > mCachedSequenceNumber) {
									retVal = true;
								} else {
									retVal = pushDirtyItemsToServer(server, cancelToken);
								}
							}
				
							if (cancelToken.CancelRequested()) {
								LogSyncEvent((long)otErrorCodes.OT_DB_ERROR_CLIENT_SYNC_SAFETY_INTERRUPT, true, "Sync Safely Interrupted.");
                                markSyncLogWithResult(SYNC_CANCELLED_STATUS_STRING);
								mLastError = (int)otErrorCodes.OT_DB_ERROR_CLIENT_SYNC_SAFETY_INTERRUPT;
								retVal = false; // cancelled, so ignore retVal
							} else if (retVal) {
								// At this point, if we were downloading multiple bundles with multiple syncs, we've got more to go, so we leave the total remaining alone.
								// But, if we've reached the end of all the downloads, we set mTotalUpdatesRemaining to 0 to signify that any next sync is a new sync.
								if (mTotalUpdatesRemaining == 0) {
                                    markSyncLogWithResult(SYNC_SUCCESS_STATUS_STRING);
									mSQLDb.ResetDeleteCache();
								}
							} else {
                                markSyncLogWithResult(SYNC_FAILED_STATUS_STRING);
								mTotalUpdatesRemaining = 0;
								mTotalUpdates = 0;
							}
						} else {
							// If things ARE up to date but we have to push.
							if (cancelToken.CancelRequested()) {
								LogSyncEvent((long)otErrorCodes.OT_DB_ERROR_CLIENT_SYNC_SAFETY_INTERRUPT, false, "Sync Safely Interrupted.");
								markSyncLogWithResult(SYNC_CANCELLED_STATUS_STRING);
								mLastError = (int)otErrorCodes.OT_DB_ERROR_CLIENT_SYNC_SAFETY_INTERRUPT;
							} else {
								// A server that reports a sync in progress on another device is
								// recorded as "locked" rather than "failed".
								markSyncLogWithResult(holdOnToLockOnCancel ? SYNC_LOCKED_STATUS_STRING : SYNC_FAILED_STATUS_STRING);
							}
							
							// In case we're really done.
							mTotalUpdatesRemaining = 0;
							mTotalUpdates = 0;
						}
					} else {
						LogSyncEvent((long)otErrorCodes.OT_DB_ERROR_CLIENT_OPERATION_FAILURE_ERROR, true, "Invalid Customer Store.");
                        markSyncLogWithResult(SYNC_FAILED_STATUS_STRING);
						mTotalUpdatesRemaining = 0;
						mTotalUpdates = 0;
						retVal = false;
					}
				} else {
					LogSyncEvent((long)otErrorCodes.OT_DB_ERROR_CLIENT_SERVER_APP_UPDATE_AVAILABLE_ERROR, true, "App Update Available. Sync Disabled");
                    markSyncLogWithResult(SYNC_FAILED_STATUS_STRING);
					mTotalUpdatesRemaining = 0;
					mTotalUpdates = 0;
					retVal = false;
				}
			}
				
			logQueuedMessages();
				
			// Try not to keep the server thread locked up too long, but don't interrupt a transaction.
			if (cancelToken.CancelRequested()) {
				mLastSyncWasCancelled = true;
				if (mDirtyItems != null) {
					mDirtyItems.Clear();
				}
			}

			otDevice.Instance().UnregisterNetworkActivityForIndicator(registeredIndicatorsName);

			mExtendedTaskToken.EndExtensionRequest();	

			// Listeners receive the change dictionary under the listener lock. The dictionary is
			// null when nothing was inserted, updated or deleted in this call.
			lock (mListenerLock) {
				for (int i = 0; i < mListeners.Length(); i++) {
                    IDirectSyncListener l = mListeners.GetAt(i) as core.otData.syncservice.IDirectSyncListener;
					if (l != null) {
						l.HandleSyncChangesDictionary(mSyncChangesDictionary);
					}
				}
			}

			otString dbName = otString.CreateString(mDatabaseName);
			otNotificationCenter.Instance().PostNotificationDelayed(null, otString.CreateString("ManagedDataUpdatedOnOtherThread"), dbName);
			otNotificationCenter.Instance().PostNotificationDelayed(null, otString.CreateString("SyncDidFinishOnOtherThread"), mSyncChangesDictionary);
			// The change dictionary is cleared after posting, so the next sync call collects only
			// its own changes.
			mSyncChangesDictionary = null;

			// The finish notification goes out when the cycle is complete, was cancelled, or is in
			// single batch mode. mCurrentSyncId is reset to -1 at the same time.
			if ((mTotalUpdatesRemaining == 0 || cancelToken.CancelRequested() || mSingleBatchMode)) {
				otNotificationCenter.Instance().PostNotificationDelayed(this, otString.CreateString("ManagedDataSyncClientFinishedSync"), dbName);
				mCurrentSyncId = -1;
			}

			return retVal;
		}

		/** 
		 @brief Sets the sync conflict resolution delegate.
		 @param [in] _delegate A pointer to an object that implements ISyncConflictResolutionDelegate, or 0 to disable use of the delegate.
		 @return none.
		 
         Note that this object is not owned by the sync client, and therefore must be disposed of by the customer.
         */
		public virtual void SetConflictResolutionDelegate(ISyncConflictResolutionDelegate _delegate)
		{
			mConflictDelegate = _delegate;
		}

		/** 
		 @brief Sets the sync row item cleanup delegate, if any.
		 @param [in] _delegate A pointer to an object that implements ISyncRowItemCleanupDelegate, or 0 to disable use of the delegate.
		 @return none.

         Note that this object is not owned by the sync client, and therefore must be disposed of by the customer.
         */
		public virtual void SetSyncRowItemCleanupDelegate(ISyncRowItemCleanupDelegate _cleanupDelegate)
		{
			mCleanupDelegate = _cleanupDelegate;
		}

		/** 
		 @brief Gets the last error code encountered.
		 @param none.
		 @return Last error code encountered, or 0 if no errors were encountered.
		 */
		public virtual int GetLastErrorCode()
		{
			return mLastError;
		}

		/** 
		 @brief Clear the last error code encountered.
		 @param none.
		 @return none.
		 */
		public virtual void ClearErrorCode()
		{
			mLastError = 0;
		}

		/** 
		 @brief Enables or disables single batch sync mode.
		 @param [in] singleBatchMode If true, only one batch of syncable changes will be pushed or pulled per sync, else enough batches 
		                             to complete the push/pull will be executed until everything is synced.
		 @return none.
		
         Sometimes for testing purposes customers may want to only allow one batch of syncable changes per sync to initially occur. All subsequent batches will then take place until all changes have been pushed/pulled.
         When in single batch sync mode, sync notifications will not be posted. Therefore in this mode, it is the customer's responsibility
         to post ManagedDataSyncClientStartedNewSync, and ManagedDataSyncClientFinishedSync, as appropriate.
         */
		public virtual void SetNextSyncBatchMode(bool singleBatchEnabled)
		{
			mSingleBatchMode = singleBatchEnabled;
		}

        /**
        @brief Queues a sync log event to log when sync has completed.

        @param [in] eventCode The unique identifier associated with the type of message being logged, or OT_STATUS_CODE_UNDEFINED if it doesn't apply.
        @param [in] isError Whether or not this event is associated with a failure.
        @param [in] message The UTF-16 message to log.
        @return true if the message was successfully queued for logging, false otherwise.
        
        This is where customers can log sync events. For example, the sample app shows how to insert a sync event indicating the number of 
        "Purchases" posted in the sync. The sample app then shows how this can be displayed by accessing the log for a particular sync event. 

        Ideally, the eventCode comes from the super set of OT_STATUS_CODES defined in otStatusCodes.h, as this is what allows us to associate 
        the eventCode with the event message. If the eventCode passed in doesn't fit this paradigm, OT_STATUS_CODE_UNDEFINED should be used. 
        In this way, you can log messages that simply do not go through the otStatusCodes.h route. Examples of how to do this can be seen in our 
        sample app code, where we use a "Purchase" enum and account for it in our 
        otGenericSyncSanityCheckDelegate::GetJsonStringFromExaminationResultsArray(), where we set the eventCode to the relevant OT_STATUS_CODE_UNDEFINED.
        */
		public virtual bool LogSyncEvent(long eventCode, bool isError, string message)
        {
			otString o = otString.CreateString(message);
			bool retVal = LogSyncEvent(eventCode, isError, o);
			o = null;
			return retVal;
        }

		/**
        @brief Queues a sync log event to log when sync has completed.

        @param [in] eventCode The unique identifier associated with the type of message being logged, or OT_STATUS_CODE_UNDEFINED if it doesn't apply.
        @param [in] isError Whether or not this event is associated with a failure.
        @param [in] message The UTF-16 message to log.
        @return true if the message was successfully queued for logging, false otherwise.
        
        This is where customers can log sync events. For example, the sample app shows how to insert a sync event indicating the number of 
        "Purchases" posted in the sync. The sample app then shows how this can be displayed by accessing the log for a particular sync event. 

        Ideally, the eventCode comes from the super set of OT_STATUS_CODES defined in otStatusCodes.h, as this is what allows us to associate 
        the eventCode with the event message. If the eventCode passed in doesn't fit this paradigm, OT_STATUS_CODE_UNDEFINED should be used. 
        In this way, you can log messages that simply do not go through the otStatusCodes.h route. Examples of how to do this can be seen in our 
        sample app code, where we use a "Purchase" enum and account for it in our 
        otGenericSyncSanityCheckDelegate::GetJsonStringFromExaminationResultsArray(), where we set the eventCode to the relevant OT_STATUS_CODE_UNDEFINED.
        */
		public virtual bool LogSyncEvent(long eventCode, bool isError, otString message) { 
			if (!mLoggingQueuedMessages && message != null) {
				if (mSyncEventLogQueue == null) {
					mSyncEventLogQueue = new otMutableArray<otSyncEvent>();
				} 

				otSyncEvent syncEvt = new otSyncEvent(eventCode, isError, message);
				mSyncEventLogQueue.Append(syncEvt);
				syncEvt = null;
			}
			return true;
		}

		/** 
		 @brief Indicates if we are in the process of downloading multiple bundles - because the last sync was synchronous and we haven't finished yet - or if the last sync was a complete sync cycle.
		 @param none.
		 @return true if the last sync only downloaded some of the available updates, or false if the last sync was a complete sync cycle.
		 */
		public virtual bool WasLastSyncPartial()
		{
			return (mTotalUpdatesRemaining > 0);
		}

		/** 
		 @brief Indicates if the last sync was successful.
		 @param none.
		 @return true if the last sync cycle was successful, false otherwise.
		 
         Will return false if sync was cancelled.
         */
		public virtual bool WasLastSyncSuccessful()
		{
			bool retVal = false;
            // Only the newest sync log row by timestamp is checked. Failed, cancelled and locked
            // results all give false.
            otString sql = otString.CreateStringWithFormat("SELECT %1$@ FROM %2$@ ORDER BY %3$@ DESC LIMIT 1", otSQLStatements.SYNC_LOG_SYNC_STATE_COL_WCHAR, otSQLStatements.SYNC_LOG_TABLE_WCHAR, otSQLStatements.SYNC_LOG_TIMESTAMP_COL_WCHAR);
            otSQLDatabase db = this.mSQLDb.GetDatabase();
            ISQLCursor cur = (db != null) ? db.CreateCursorFromQuery(sql) : null;
            if (cur != null && cur.First()) {
                otString syncState = cur.GetStringAtCol(0);
                if (syncState != null && syncState.Equals(SYNC_SUCCESS_STATUS_STRING, true)) {
                    retVal = true;
                }
            }
            cur = null;
            sql = null;
			return retVal;			
		}


        public virtual long GetLastAttemptedSyncTimestamp()
        {
            otString sql = otSQLStatements.SELECT_LAST_ATTEMPTED_SYNC_TIMESTAMP_STATEMENT();
            otSQLDatabase db = mSQLDb.GetDatabase();
            ISQLCursor cur = (db != null) ? db.CreateCursorFromQuery(sql) : null;
            if (cur != null && cur.First())
            {
                return cur.GetInt64AtCol(0);
            }
            return 0;
        }

        
        /** 
		 @brief Indicates if the last sync was cancelled.
		 @param none.
		 @return true if the last sync was cancelled, false otherwise.
		 */
        public virtual bool WasLastSyncCancelled()
		{
			return mLastSyncWasCancelled;
		}

		/** 
		 @brief Indicates if we are in  sync with the server.
		 @param none.
		 @return true if we are in sync, false if we are not, or if unknown, as in we aren't connected to the server as an example.
		 */
		public virtual bool InSyncWithServer()
		{
			bool retVal = false;
		
			// Make sure we have the latest sequence number first.
			if (refreshCachedSequenceNumberFromDatabase() && mCachedSequenceNumber != otSQLStatements.INVALID_SEQ_NUM) {
				// A separate server instance is created for this status query. The result is false
				// if the database has never synced or the query fails.
				otGenericSyncServer server = new otGenericSyncServer(mDatabaseName);

				if (server.QueryServerForStatus(otSQLStatements.INVALID_SEQ_NUM, true)) {
					retVal = (server.GetMasterSequenceNumber() == mCachedSequenceNumber);
				}
				
				server = null;
			}
			return retVal;
		}

		/** 
		 @brief Adds a listener that will directly receive information about the rows that were inserted, updated, and deleted during a sync.
		 @param [in] listener A pointer to an object that implements IDirectSyncListener. After a successful sync, 
                             HandleSyncChangesDictionary will be called.
		 @return none.
		 */
        public virtual void AddDirectSyncListener(IDirectSyncListener listener)
        {
            if (listener == null)
                return;

            otObject o = listener as otObject;
            if (o == null)
                return;

            lock (mListenerLock)
            {
                mListeners.AddUniqueInstance(o);
            }
        }

		/** 
		 @brief Removes a listener that will directly receive information about the rows that were inserted, updated, and deleted during a sync.
		 @param [in] listener A pointer to an object that implements IDirectSyncListener that will no longer receive sync changes.
		 @return none.
		 */
        public virtual void RemoveDirectSyncListener(IDirectSyncListener listener)
        {
            if (listener == null)
                return;

            otObject o = listener as otObject;
            if (o == null)
                return;

            lock (mListenerLock)
            {
                mListeners.Remove(o);
            }
        }

		/** 
		 @brief Gets the managed data set name.
		 @param none.
		 @return The managed data set name.

         Used for the sync's indicators and select notifications posted.
         */
		public virtual otString GetManagedDataSetName()
		{
			return mManagedDataSetName;
		}

		/** 
		 @brief Gets the current cached master sequence number of the local database. 
		 @param none.

         A value of otSQLStatements::INVALID_SEQ_NUM indicates the local database has
         never been synced with the server hosting the master database.
         @return The cached sequence number of the local database, or otSQLStatements::INVALID_SEQ_NUM if database has never been synced.
         */
		public virtual long GetCachedSequenceNumber()
		{
			return mCachedSequenceNumber;
		}

		/** 
		 @brief Get the count of locally dirty items if any.
		 @param none.
		 @return The count of locally dirty items not yet pushed to the master, -1 on error.
		 */
		public virtual long GetTotalDirtyCount()
		{
			long retVal = -1;
			// The count includes only rows whose dirty value is above zero. The result is -1 if
			// the query returns no row.
			otString sql = otString.StringWithFormat("        SELECT COUNT(id)         FROM %1$@         WHERE %2$@ > 0     ", "__1_dirty_items__", "dirty");

			otSQLDatabase db = mSQLDb.GetDatabase();
            db.BeginTransaction();
            ISQLCursor cur = db.CreateCursorFromQuery(sql.ToOTString());
            if (cur != null && cur.First()) {
                retVal = cur.GetInt64AtCol(0);
            }
			db.EndTransaction();
			cur = null;
			return retVal;
		}

		/** 
		 @brief Gets a hash value.
		 @param none.
		 @return The hash value, which is typically used for storing/retrieving this object by managers.

         We base the hash on the database name (derived from the file name of the database) and the number of instances of this class, which combination should be unique for each instance of this class.
         */
		public override long GetHash()
		{
			long hash = 0;
			otString cDatabaseName = mDatabaseName;
			
			if (cDatabaseName != null) {
				// The same database opened by two clients still hashes differently, because the
				// instance number is part of the hash.
				hash = cDatabaseName.GetHash(mThisInstanceCount);
			} else {
				otMutableString val = otMutableString.CreateMutableString();
				val.AppendInt64(mThisInstanceCount);
				hash = val.GetHash();
			}
			return hash;
		}


		private void addSyncRowToChangesDictionary(otSyncRow item, int updateType) {
			if (item == null) {
				throw new otArgumentNullException("item");
			}

			long iuid = item.GetItemUniqueId();
            string tableName = item.GetTableName().ToPlatformString();
			// Items with a negative IUID or no table name are not recorded. All events are grouped
			// under the managed data set name.
			if ((iuid >= 0) && (tableName != null)) {

				if (mSyncChangesDictionary == null) {
					mSyncChangesDictionary = new otDictionary();
				}
            
				otMutableArray<otObject> syncItemsArray = mSyncChangesDictionary.GetValueForKey(mManagedDataSetName) as otMutableArray<otObject>;
				if (syncItemsArray == null) {
					syncItemsArray = new otMutableArray<otObject>();
					mSyncChangesDictionary.SetValueForKey(mManagedDataSetName, syncItemsArray);
				}
          
                otString tn = otString.CreateString(tableName);
				otSyncRow itemCopyWithUidAndDeletedFlag = createItemWithIuidFromReferringTable(iuid, tn);
				
				if (itemCopyWithUidAndDeletedFlag != null) {
					otSyncChangeEvent syncChangeEvent = new otSyncChangeEvent(updateType, itemCopyWithUidAndDeletedFlag);
					syncItemsArray.Append(syncChangeEvent);
					syncChangeEvent = null;
				}
                tn = null;
				itemCopyWithUidAndDeletedFlag = null;
			}
		}

		/** 
		 @brief Requests an update bundle from the server.
		 @param [in] server A pointer to an object that implements IGenericSyncServer.
		 @param [inout] cancelToken A token for cancellation checking.
		 @return true if successful, false otherwise, check GetLastError() from server instance if false.
		 */
		private bool requestUpdateFromServer(IGenericSyncServer server, otCancelationToken cancelToken)
		{
			bool hadError = false;
			bool needToClearDirtyCount = false;
			int numItemsRead = 0;

			if (server.BeginUpdateRequest(mCachedSequenceNumber)) {
				otObject od = null;
                otSQLDatabase db = mSQLDb.GetDatabase();
              
				while (!cancelToken.CancelRequested() && !hadError && (od = server.UpdateGetNextItem()) != null) {
					otSyncRow item = od as otSyncRow;
                    if (item != null) {
						// Each pulled item is applied inside its own transaction.
						db.BeginTransaction();

						// When the app pulls down an updated version of the data set, pay attention to the table version numbers that come with the data set.
						if (validateTableVersion(server, item)) {
							bool countThisItem = true;
              
							// Items that lack a SUID or sequence number are skipped without being
							// counted. They do not affect progress.
							if (item.GetSyncUniqueId() == otSQLStatements.INVALID_SUID || item.GetSequenceNumber() == otSQLStatements.INVALID_SEQ_NUM) {
								db.EndTransaction();
								continue;
							}
                
							if (item.GetDeletedFlag() == otSQLStatements.SYNC_DELETED_MARKER) {
								// If the same SUID arrives as deleted twice in a row, it is
								// counted only once. This keeps numItemsRead and
								// mTotalUpdatesRemaining from running ahead of the server's total.
								if (mLastDeletedId == item.GetSyncUniqueId()) { //  id instead of suid because we encountered a hash bug.
									countThisItem = false;
								}
								mLastDeletedId = item.GetSyncUniqueId();
              
								// If it's a deleted item, we need to keep the item around until it can be deleted,
								// but we want to take it out of the syncable set. So, do a deleted request!
								otSyncRow itemCopyWithUid = createItemWithSuidFromReferringTable(item.GetSyncUniqueId(), item.GetTableName());
								if (itemCopyWithUid != null) {
									// An item that other rows still reference is not dropped. It
									// is un-deleted and its syncable entry refreshed instead, so
									// the dependent rows keep a valid parent.
									if (itemClearForDeletion(itemCopyWithUid)) {
										// The change event has to be recorded before the row is
										// dropped. addSyncRowToChangesDictionary re-reads the row
										// from its table and appends nothing once the row is gone.
										addSyncRowToChangesDictionary(itemCopyWithUid, SYNC_DELETED_ROW_TYPE);
										if (!dropItemWithSuidFromAllTables(itemCopyWithUid.GetSyncUniqueId())) {
											hadError = true;
										}
									} else {
										// Reactivate the deleted item, and we have to re-sync it's data.
										mSQLDb.SetItemsDeletionMarker(item.GetSyncUniqueId(), otSQLStatements.SYNC_UNDELETE_MARKER, true);
										setItemsSyncIdAndSeqNum(item);
									}
								}
							} else if (mSQLDb.ItemExistsLocally(item.GetItemUniqueId(), item.GetTableName())) {
								// We've already got this item. However, we might have gotten this item without the syncable data.
								// If so, and this item doesn't have the expected entry in the __iuid_to_suid__ table, make one so we don't ask for it again.
								bool localChangesWillTakePrecedence = false;
								
								// An existing row that has no syncable mapping gets one now, and
								// its dirty count is cleared during the update. Such a row was not
								// in the mapping table, so it cannot be dirty.
								if (!mSQLDb.ItemHasSyncableEntryLocally(item.GetSyncUniqueId(), item.GetItemUniqueId(), item.GetTableName())) {
									// Because we just got it from the server but weren't given the syncable unique_id, we need to make the mapping table entry for it because we KNOW we need it there.											 
									if (prepareItemsSyncableEntry(item)) {
										needToClearDirtyCount = true;
									} else {
										hadError = true;
									}
				
									// No need to check for conflicts because this item can't be dirty since it's not even in the mapping table.
								}
				
								if (mSQLDb.ItemIsDirty(item.GetItemUniqueId(), item.GetTableName())) {
									// First, if we're using the conflict delegate, request a copy of our local version of the item and have the delegate resolve the conflict by returning a pointer
									// to the item to update - either of them - if we want to keep our local version...
									otSyncRow itemToCheck = createItemWithIuidFromReferringTable(item.GetItemUniqueId(), item.GetTableName());
                                    if (itemToCheck != null && itemToCheck.Equals(item))
                                    {
                                        localChangesWillTakePrecedence = true;
                                    }
                                    else if (mConflictDelegate == null || mConflictDelegate.ShouldAcceptIncomingItemOverLocalItem(item, itemToCheck))
                                    {
                                        localChangesWillTakePrecedence = true;
                                    }
                                    else
                                    {
                                        // The local contents replace the incoming ones, but the
                                        // server's sequence number and SUID are put back
                                        // afterwards. The update then still advances the item's
                                        // syncable entry and the cached sequence number.
                                        long saveSeqNum = item.GetSequenceNumber(); // To keep the updater happy. If we just use the local version, we must ensure the sequence number is still accurate for the updater.
                                        long saveSuid = item.GetSyncUniqueId(); // To keep the updater happy. If we just use the local version, we must ensure the Suid is still accurate for the updater.
                                        item.Copy(itemToCheck);
                                        item.SetSequenceNumber(saveSeqNum);
                                        item.SetSyncUniqueId(saveSuid);
                                    }

                                    // Now, if the item about to be pulled is marked as deleted in the __iuid_to_suid__ table, reset it to not deleted because we 
                                    // want the good data now. If it isn't marked as deleted, trust the delegate or the last updated logic.
                                    if (mSQLDb.GetItemsDeletionMarker(item.GetItemUniqueId(), item.GetTableName()) != otSQLStatements.SYNC_NOT_DELETED_MARKER)
                                    {
                                        mSQLDb.SetItemsDeletionMarker(item.GetSyncUniqueId(), otSQLStatements.SYNC_NOT_DELETED_MARKER, false);
                                    }
                                    
                                    itemToCheck = null;
								}

								// Finally, update the local instance of the item with the item we've received from the server...
								if (!hadError && !updateLocalItem(item, needToClearDirtyCount, localChangesWillTakePrecedence)) {
									hadError = true;
								}
							} else {
                                // We don't have the item, but the server says we do. So there was probably something else there (due to one or more deleted items that were not purged
                                // from the customer's db...) try to remove it...
                                long existingIuid = mSQLDb.GetItemsIuidFromSuidAndReferringTable(item.GetSyncUniqueId(), item.GetTableName());
                                if (existingIuid != otSQLStatements.INVALID_IUID)
                                {
                                    dropItemWithSuidFromAllTables(item.GetSyncUniqueId());
                                    otMutableString errMsg = otMutableString.CreateMutableString(256);
                                    errMsg.Append("Removed Item with IUID ", -1);
                                    errMsg.AppendInt64(existingIuid);
                                    errMsg.Append(" to make room for item with SUID ", -1);
                                    errMsg.AppendInt64(item.GetSyncUniqueId());
                                    errMsg.Append(" and new IUID ", -1);
                                    errMsg.AppendInt64(item.GetItemUniqueId());
                                    LogSyncEvent((long)otErrorCodes.OT_DATA_DB_ERROR_ITEM_WITH_SAME_SUID_ALREADY_EXISTS, true, errMsg.ToOTString());
                                    errMsg = null;
                                }

                                // We don't have the item...
								if (!insertNewLocalItem(item)) {
									hadError = true;
								} else {
									// We do have it now...
									if (!prepareItemsSyncableEntry(item)) {
										hadError = true;
									}
								}
							}

							// The cached sequence number is stored after every applied item, with
							// the strict +1 check bypassed. If a pull is cancelled or fails part
							// way, the next BeginUpdateRequest resumes after the last item that
							// was written.
							if (!hadError && !updateCachedSequenceNumber(item.GetSequenceNumber(), true)) {
								hadError = true;
							}
							item.Clear();

							// Count it, so we know we actually processed one...
							if (countThisItem) {
								numItemsRead++;
								mTotalUpdatesRemaining--;
							}
						} else {
							// If we couldn't create the table for the new table version number, report the error and quit.
							LogSyncEvent((long)otErrorCodes.OT_DATA_DB_ERROR_SYNC_CANT_MIGRATE_TABLE, true, "Invalid Sync Table Version. Upgrade Failed.");
							hadError = true;
						}

						if (!hadError) {
							// getSyncPercentDone returns a fraction from 0 to 1, which is scaled
							// by the pull weight. For example, with 15 of 30 updates remaining and
							// a weight of 75, this reports 37.
							otInt32 percent = new otInt32((int)(getSyncPercentDone() * mPullPercentWeight));
							otSyncManager.Instance().HandleSyncPercentDone(percent, this); percent = null;
						}

						db.EndTransaction();
					} else {
						otSyncServerError serverError = od as otSyncServerError;
						if (serverError != null) {
                            LogSyncEvent((long)otErrorCodes.OT_DB_ERROR_CLIENT_SERVER_ERROR, true, serverError.GetDescription());
							hadError = true; // throw on a server error.
                            
						} else {
							// Oops, if it isn't either of the on above, we don't know what it is, so log it and exit...
							LogSyncEvent((long)otErrorCodes.OT_DB_ERROR_CLIENT_INVALID_ITEM_FROM_SERVER, true, "Invalid Server Item Encountered");
							hadError = true;
						}
					}
				}
				
				server.EndUpdateRequest();
			} else if (server.GetLastError() == 0) {
				// In the case of where there were global events, but no updates for the customer, update our cache sequence number to match the server...
				long serverMasterSeqNum = server.GetMasterSequenceNumber();
				if (serverMasterSeqNum != otSQLStatements.INVALID_SEQ_NUM) {
					updateCachedSequenceNumber(serverMasterSeqNum, true);
				}
			}
			
			if (numItemsRead > 0) {
				otMutableString msg = otMutableString.CreateMutableString("Successfully pulled ");
				msg.AppendInt32(numItemsRead);
				if (numItemsRead == 1) {
					msg.Append(" item ", -1);
				} else {
					msg.Append(" items ", -1);
				}
				msg.Append("from the server", -1);
				LogSyncEvent((long)otErrorCodes.OT_DB_EVENT_PULLED_ROWS, false, msg.ToOTString());
				msg = null;
			} else {
				otString s = otString.CreateString("Nothing new to pull from the server");
				LogSyncEvent((long)otErrorCodes.OT_DB_EVENT_PULLED_ROWS, false, s);
				s = null;
			}

			// A server error overrides the result even when items were applied, and it is copied
			// into mLastError.
			if (server.GetLastError() != 0) {
				logServerErrorMessage(server.GetLastError());
				mLastError = server.GetLastError();
                hadError = true;
			}
			
			// If there was an error, reflect that here for the Application...
			return !hadError;
		}

		/** 
		 @brief Pushes all locally dirty items to the server.
		 @param [in] server A pointer to an object that implements IGenericSyncServer.
		 @param [inout] cancelToken A token for cancellation checking.
		 @return true if successful, false otherwise, check GetLastError() from server instance if false.
		 */
		private bool pushDirtyItemsToServer(IGenericSyncServer server, otCancelationToken cancelToken)
		{
			bool hadError = false;
			int totalItemsPushed = 0;
			otSyncRow item = null;
			bool lastItemWasNotSent = false; 
			
			mTotalDirtyAtStartOfSync = GetTotalDirtyCount();
			mMoreToPush = (mTotalDirtyAtStartOfSync > 0);

			while (mMoreToPush) {
				// Grab the next set of dirty items.
				if (!hadError && !cancelToken.CancelRequested() && buildLocallyDirtyItems(cancelToken)) {
					int dirtyCount = mDirtyItems.GetTotalTuples();
					// Push progress starts where the pull share ends. For example, with a pull
					// weight of 75, 5 of 10 rows pushed and a push weight of 25, this reports 87.
					otInt32 percent = new otInt32((int)(mPullPercentWeight + ((double)totalItemsPushed / (double)mTotalDirtyAtStartOfSync) * mPushPercentWeight));
					otSyncManager.Instance().HandleSyncPercentDone(percent, this); percent = null;
				
					for (int i = 0; !hadError && !cancelToken.CancelRequested() && i < dirtyCount; i++) {
						item = mDirtyItems.GetTupleAt(i);

						// Determine whether we want to show the server we're done early or not, depending on
						// how many we've pushed vs how many there were to push.
						bool shouldShowServerWeAreDone = (totalItemsPushed == mTotalDirtyAtStartOfSync - 1);
					
						// Clear any suid/deleted_marker for a deleted item since the server is going to do it.
						if (item.GetDeletedFlag() == otSQLStatements.SYNC_DELETED_MARKER && !itemClearForDeletion(item)) {
							item.SetDeletedFlag(otSQLStatements.SYNC_NOT_DELETED_MARKER);
						}
						
						otObject response = server.SyncItem(item, shouldShowServerWeAreDone);
						otSyncRow responseItem = response as otSyncRow;
                        if (responseItem != null) {
							lastItemWasNotSent = shouldShowServerWeAreDone;
                            // When the app sends up an updated version of the data set, pay attention to the table version numbers that come with the data set.
							if (validateTableVersion(server, responseItem)) {
								if (server.GetLastError() == 0 && responseItem.GetSyncUniqueId() != otSQLStatements.INVALID_SUID) {
									// A successful push must come back with a higher sequence
									// number than the one sent. Anything else is treated as an
									// invalid response and stops the push.
									if (responseItem.GetSequenceNumber() > item.GetSequenceNumber()) {
										totalItemsPushed++;
										otSQLDatabase db = mSQLDb.GetDatabase();
										db.BeginTransaction();
										// Now we have to set it so all the sequence numbers match, and if the item was deleted on the server, delete it here...				
										if (setItemsSyncIdAndSeqNum(responseItem)) {
											if (responseItem.GetDeletedFlag() == otSQLStatements.SYNC_DELETED_MARKER) {
												dropItemWithSuidFromAllTables(responseItem.GetSyncUniqueId());
											} else {
												mSQLDb.ClearDirtyCount(responseItem.GetItemUniqueId(), responseItem.GetTableName());
												mSQLDb.SetItemsDeletionMarker(responseItem.GetSyncUniqueId(), (int)responseItem.GetDeletedFlag(), false);
												updateCachedSequenceNumber(responseItem.GetSequenceNumber(), false);
											}
										} else {
											hadError = true;
										}
										db.EndTransaction();
									} else {
										// We got back a smaller sequence number?!
										LogSyncEvent((long)otErrorCodes.OT_DATA_DB_ERROR_INVALID_SYNCABLE_FROM_SERVER, true, "Invalid Syncable Encountered");
										hadError = true;
										mMoreToPush = false;
									}
								} else if (server.GetLastError() != 0) {
									logServerErrorMessage(server.GetLastError());
									hadError = true;
									mMoreToPush = false;
								}
							} else {
								// If we couldn't create the table for the new table version number, report the error and quit.
								LogSyncEvent((long)otErrorCodes.OT_DATA_DB_ERROR_SYNC_CANT_MIGRATE_TABLE, true, "Invalid Sync Table Version. Upgrade Failed.");
								hadError = true;
							}
							
							if (!hadError) {
								otInt32 pushedPercent = new otInt32((int)(mPullPercentWeight + ((double)totalItemsPushed / (double)mTotalDirtyAtStartOfSync) * mPushPercentWeight));
								otSyncManager.Instance().HandleSyncPercentDone(pushedPercent, this); pushedPercent = null;
							}
						 } else if (response is otSyncServerError) {
							otSyncServerError se = (otSyncServerError)response;
							LogSyncEvent((long)otErrorCodes.OT_DB_ERROR_CLIENT_SERVER_ERROR, true, se.GetDescription());
							hadError = true;
							mMoreToPush = false;
						} else {
							// Oops, if it isn't an otRemoteSyncable, something wonky is going on with the server...
							LogSyncEvent((long)otErrorCodes.OT_DB_ERROR_CLIENT_INVALID_ITEM_FROM_SERVER, true, "Invalid Server Response");
							hadError = true;
							mMoreToPush = false;
						}
					}
				
					// In single batch mode, we always exit the method now, even if there's still more to push,
                    // leaving the device locked if lastItemWasNotSent is false. Therefore, we ensure that the
                    // lastItemWasNotSent variable is set to true always so that we can call the ReleaseDeviceLock()
                    // method after this chunk completes and trust that it will not produce any errors from the server.
					if (mSingleBatchMode) {
						mMoreToPush = false;
					}
				} else {
					mMoreToPush = false;
					// No batch could be built, or an error or cancellation stopped the loop. The
					// lock is released here, and the result is kept so the check below does not
					// release it twice.
					lastItemWasNotSent = server.ReleaseDeviceLock();
				}
			}
			
			if (!hadError) {
				if (totalItemsPushed > 0) {
					otMutableString msg = otMutableString.CreateMutableString("Successfully pushed ");
					msg.AppendInt32(totalItemsPushed);
					if (totalItemsPushed == 1) {
						msg.Append(" item ", -1);
					} else {
						msg.Append(" items ", -1);
					}
					msg.Append("to the server", -1);
					LogSyncEvent((long)otErrorCodes.OT_DB_EVENT_PUSHED_ROWS, false, msg.ToOTString());
					msg = null;
				} else {
					otString s = otString.CreateString("Nothing new to push to the server");
					LogSyncEvent((long)otErrorCodes.OT_DB_EVENT_PUSHED_ROWS, false, s);
					s = null;
				}
			
				// This isn't really valid unless hadError == NO...
				if (totalItemsPushed == mTotalDirtyAtStartOfSync) {
					// We must be completely done...
					otInt32 percent = new otInt32(100);
					otSyncManager.Instance().HandleSyncPercentDone(percent, this); percent = null;
				} else if (!mMoreToPush) {
					// WOAH, what happened?
					hadError = true;
					otMutableString errMsg = otMutableString.CreateMutableString();
					long total = mTotalDirtyAtStartOfSync - totalItemsPushed;
					errMsg.AppendInt64(total);
					if (total == 1) {
						errMsg.Append(" item remains ", -1);
					} else {
						errMsg.Append(" items remain ", -1);
					}
					errMsg.Append("to be pushed. Something went wrong.", -1);
					LogSyncEvent(4109L, true, errMsg.ToOTString());
				}
			}
			
			if (hadError) {
				mMoreToPush = false;
			}
			
			// The device lock is released here only when the loop is finished and the server was
			// not already told the push was done. Otherwise another device could stay locked out.
			if (!mMoreToPush && !lastItemWasNotSent) {
				// Don't leave the device locked on the server...
				server.ReleaseDeviceLock();
			}
			
			mTotalDirtyAtStartOfSync = 0;
		
			// If there was an error, reflect that here for the Application...
            return !hadError;
		}

		/** 
		 @brief Builds the locally dirty items.
		 @param [inout] cancelToken A token for cancellation checking.
		 @return true if successful, false otherwise, check GetLastError() from server instance if false.
		 */
		private bool buildLocallyDirtyItems(otCancelationToken cancelToken) {
			bool retVal = false;
			if (mDirtyItems == null) {
				mDirtyItems = new otSyncTable();
			} else {
				mDirtyItems.Clear();
			}
			
			otSQLDatabase db = mSQLDb.GetDatabase();
			db.BeginTransaction();
            ISQLCursor tableListCur = db.CreateCursorFromQuery(otSQLStatements.SELECT_TABLE_NAME_COL_FROM_PROCESS_TABLE_ORDERED_BY_ROWID_STATEMENT());
            if (tableListCur != null) {
				bool breakOut = false;
				bool hasNextItem = false;
				// Tables are scanned in the process table's rowid order. Within each table, only
				// the rows flagged dirty are read.
				while (!breakOut && !cancelToken.CancelRequested() && tableListCur.Next()) {
					otString tableName = tableListCur.GetStringAtCol(0);
					if (tableName != null) {
						otSQLArgs sqlArgs = new otSQLArgs();
						sqlArgs.AddString(tableName);
						ISQLCursor itemListCur = db.CreateCursorFromQueryWithBindArgs(otSQLStatements.SELECT_ITEM_FROM_DIRTY_TABLE_WHERE_DIRTY_INDICATION_AND_REFERRING_TABLE_STATEMENT(), sqlArgs);
						if (itemListCur != null && itemListCur.ColumnAtIndexExists(1) && itemListCur.ColumnAtIndexExists(3)) {
							while (!breakOut && itemListCur.Next()) {
								long iuid = itemListCur.GetInt64AtCol(1);
								otString referringTable = itemListCur.GetStringAtCol(3);
								otSyncRow item = createItemWithIuidFromReferringTable(iuid, referringTable);
								if (item != null) {
									long deletionMarker = mSQLDb.GetItemsDeletionMarker(iuid, referringTable);
									item.SetDeletedFlag(deletionMarker);
									if (mCleanupDelegate != null) {
                                        mCleanupDelegate.FixupSyncRowItem(item);
                                    }
                                    mDirtyItems.AppendTuple(item);
									retVal = true;
								} else {
									// The item has been deleted, even though it's dirty, so just remove it since it can't be pushed if it's
									// freshly marked for deletion...
									otMutableString sql = otMutableString.CreateMutableString(otSQLStatements.SQL_DEFAULT_QUERY_LENGTH);
									sql.Append("DELETE FROM ", -1);
									sql.Append(otSQLStatements.DIRTY_ITEMS_TABLE_WCHAR, -1);
									sql.Append(" WHERE ", -1);
									sql.Append(otSQLStatements.DIRTY_UNIQUE_ID_COL_WCHAR, -1);
									sql.Append(" == ?", -1);
                                    otSQLArgs sqlArgs2 = new otSQLArgs();
                                    sqlArgs2.AddInt64(itemListCur.GetInt64AtCol(0));
                                    if (db.ExecuteWithBindArgs(sql.ToOTString(), sqlArgs2))
                                    {
										// The expected push total is reduced so the completion
										// check in pushDirtyItemsToServer still matches after an
										// orphaned dirty entry is removed.
										mTotalDirtyAtStartOfSync--;
                                    }
                                    sql = null;
                                    sqlArgs2 = null;
								}
								
                                item = null;
                                
                                // Batches are capped at 5 rows. Once the cap is reached, the scan
                                // stops and the rest is left for the next call from
                                // pushDirtyItemsToServer.
                                if (mDirtyItems.GetTotalTuples() >= 5) {
									breakOut = true;
								}
							}
							
							// After a full batch, this looks ahead one row so the code knows
							// whether the current table still has dirty rows.
							if (breakOut) {
								hasNextItem = itemListCur.Next();
							}
						}
                        sqlArgs = null;
                        itemListCur = null;
					}
				}
				
				// mMoreToPush is cleared only when no table is left and the batch did not stop
				// with rows still pending. Otherwise the caller asks for another batch.
				if (!tableListCur.Next()) {
					if (!breakOut || !hasNextItem) {
						mMoreToPush = false;
					}
				}
			}
            
			db.EndTransaction();
			tableListCur = null;
			return retVal;
		}

		private void logServerErrorMessage(int error) {
			if (error == 27) {
				LogSyncEvent(error, true, "Invalid Authentication");
			} else if (error == (int)otErrorCodes.OT_DB_ERROR_CLIENT_SERVER_TALK_FAILURE) {
				LogSyncEvent(error, true, "Server response appears invalid.");
			} else if (error == 22) {
				LogSyncEvent(error, true, "No Network connection.");
			} else if (error == 23) {
				LogSyncEvent(error, true, "Sync Server Down.");
			} else if (error == 28) {
				LogSyncEvent(error, true, "Internal Error With Sync Server: 500.");
			} else {
				LogSyncEvent(error, true, "Sync Update failed.");
			}
		}


		private void logQueuedMessages() {
			// Now we log the queued messages...
			mLoggingQueuedMessages = true;
            otSQLDatabase db = mSQLDb.GetDatabase();
            if (db != null && mSyncEventLogQueue != null) {
				int syncLogEvents = mSyncEventLogQueue.Length();
				if (syncLogEvents > 0) {
					db.BeginTransaction();
					bool breakOut = false;
					// All queued events are written in one transaction. Writing stops at the first
					// null entry or the first failed insert. The queue is discarded afterwards
					// either way.
					for (int i = 0; !breakOut && i < syncLogEvents; i++) {
						otSyncEvent syncEvt = mSyncEventLogQueue.GetAt(i);
						if (syncEvt != null) {
							otSQLContentValues values = new otSQLContentValues();
							values.AppendInt64Value(otSQLStatements.SYNC_LOG_INFO_SYNC_LOG_ID_COL_WCHAR, mCurrentSyncId);
							values.AppendInt64Value(otSQLStatements.SYNC_LOG_INFO_EVENT_IS_ERROR_COL_WCHAR, syncEvt.IsError() ? 1 : 0);
							values.AppendInt64Value(otSQLStatements.SYNC_LOG_INFO_EVENT_CODE_ID_COL_WCHAR, syncEvt.GetEventCode());
							values.AppendStringValue(otSQLStatements.SYNC_LOG_INFO_EVENT_MESSAGE_COL_WCHAR, syncEvt.GetEventMessage());
							values.AppendInt64Value(otSQLStatements.SYNC_LOG_INFO_EVENT_TIMESTAMP_COL_WCHAR, syncEvt.GetEventTimeStamp());
							if (db.Insert(otSQLStatements.SYNC_LOG_INFO_TABLE_WCHAR, values) == otSQLStatements.INVALID_IUID) {
								breakOut = true;
							}
							values = null;
						} else {
							breakOut = true;
						}
					}
					db.EndTransaction();
				}
			}
			// The queue is dropped only after the flag is cleared at the end. Events logged while
			// the flush runs are lost rather than queued.
			mSyncEventLogQueue = null;
			mLoggingQueuedMessages = false;
		}

		private void markSyncLogWithResult(otString successString) {
			otSQLContentValues val = new otSQLContentValues();
			val.AppendStringValue(otSQLStatements.SYNC_LOG_SYNC_STATE_COL_WCHAR, successString);
			otMutableString whereClause = otMutableString.CreateMutableString(" WHERE ");
			whereClause.Append(otSQLStatements.SYNC_LOG_UNIQUE_ID_COL_WCHAR, -1);
			whereClause.Append(" == ?", -1);
			otSQLArgs sqlArgs = new otSQLArgs();
			sqlArgs.AddInt64(mCurrentSyncId);
			otSQLDatabase db = mSQLDb.GetDatabase();
			// The update targets the sync log row inserted when the current cycle started.
			db.BeginTransaction();
			db.Update(otSQLStatements.SYNC_LOG_TABLE_WCHAR, val, whereClause.ToOTString(), sqlArgs);
			db.EndTransaction();
			val = null;
			whereClause = null;
			sqlArgs = null;
		}

		/// <summary>
		/// The result is a fraction, not a percentage. It is 1 when nothing remains. For example,
		/// 10 remaining of 40 gives 0.75.
		/// </summary>
		private double getSyncPercentDone()
		{
			double retVal = 0;
			if (mTotalUpdatesRemaining == 0) {
				retVal = 1;
			} else {
				retVal = (1 - ((double)mTotalUpdatesRemaining / (double)mTotalUpdates));
			}
			return retVal;
			
		}

		/** 
		 @brief Updates the cached sequence number, which will eventually update the sequence number for the __0_syncable_items__ table of the local DB.
		 @param [in] cachedSequenceNumber The new sequence number to cache and then push to the server. Must == current sequence number + 1
		 @param [in] forceUpdate true if we are updating the sequence number as the result of a PULL call.
		 @return true on success, false otherwise.
		 */
		private bool updateCachedSequenceNumber(long cachedSequenceNumber, bool forceUpdate) {
            bool retVal = false;
			// A pull always overwrites the stored number. A push stores it only when it is exactly
			// one past the cache. For example, with a cache of 41, a response of 42 is stored,
			// while 44 is not stored and the call still returns true.
			if (forceUpdate || (cachedSequenceNumber == (mCachedSequenceNumber + 1))) {
                // Update the sequence number in the DB...
				otSQLContentValues cv = new otSQLContentValues();
				cv.AppendInt64Value(otSQLStatements.SYNC_SEQUENCE_NUMBER_COL_WCHAR, cachedSequenceNumber);
                otSQLArgs sqlArgs = new otSQLArgs();
                sqlArgs.AddInt64(otSQLStatements.SYNCABLE_ITEMS_FIRST_ROW_ID);
                otMutableString whereClause = otMutableString.CreateMutableString(" WHERE ");
				whereClause.Append(otSQLStatements.SYNC_UNIQUE_ID_COL_WCHAR, -1);
				whereClause.Append("=? ", -1);
                otSQLDatabase db = mSQLDb.GetDatabase();
                db.BeginTransaction();
				long err = db.Update(otSQLStatements.SYNCABLE_ITEMS_TABLE_WCHAR, cv, whereClause.ToOTString(), sqlArgs);
                db.EndTransaction();
                if (err == 1)
                {
                    // Update our internal cache...
                    mCachedSequenceNumber = cachedSequenceNumber;
                    retVal = true;
                }
                whereClause = null;
                sqlArgs = null;
                cv = null;
			} else {
				retVal = true;
			}
			return retVal;
		}

		/** 
		 @brief Updates a local item in the database.
		 @param [in] item The item to update.
		 @param [in] suidUpdate true if we are just doing an "SUID" update...
		 @param [in] shouldClearDirtyCount true if we are to clear the dirty count for this item, false otherwise (used only when PULLING items).
		 @return true on success, false otherwise.
		 */
		private bool updateLocalItem(otSyncRow item, bool suidUpdate, bool shouldClearDirtyCount) {
            bool retVal = false;
            if (mSQLDb.TableExists(item.GetTableName()))
            {
				// Two events are recorded around the write. One is taken before the update,
				// holding the row as it was, and one after, holding the row as stored. Listeners
				// can compare the pair.
				addSyncRowToChangesDictionary(item, SYNC_UPDATED_ORIG_ROW_TYPE);
            
				otSQLContentValues cv = new otSQLContentValues();
				fillContentValuesFromItem(cv, item, suidUpdate);
                otSQLArgs sqlArgs = new otSQLArgs();
                sqlArgs.AddInt64(item.GetItemUniqueId());
                otMutableString whereClause = otMutableString.CreateMutableString(" WHERE ");
				whereClause.Append(otSQLStatements.ITEM_UNIQUE_ID_COL_WCHAR, -1);
				whereClause.Append("=? ", -1);
                otSQLDatabase db = mSQLDb.GetDatabase();
                if (db.Update(item.GetTableName(), cv, whereClause.ToOTString(), sqlArgs) == 1)
                {
                    /* Now fix the sequence numbers. */
                    if (updateItemsSequenceNumber(item)) {
                        retVal = true;
                    }
					addSyncRowToChangesDictionary(item, SYNC_UPDATED_ROW_TYPE);
                }
                whereClause = null;
                sqlArgs = null;
                cv = null;
            }
            
			// Now flush the dirty count.
			if (shouldClearDirtyCount) {
				mSQLDb.ClearDirtyCount(item.GetItemUniqueId(), item.GetTableName());
			}
            
            return retVal;
		}

		/** 
		 @brief Refreshes the local cached sequence number.
		 @param none.
		 @return true if successful, false otherwise.
		 */
		private bool refreshCachedSequenceNumberFromDatabase() {
            bool retVal = false;
            otSQLDatabase db = mSQLDb.GetDatabase();
            db.BeginTransaction();
            ISQLCursor cur = db.CreateCursorFromQuery(otSQLStatements.SELECT_CACHED_SEQUENCE_NUMBER_STATEMENT());
            if (cur != null && cur.First() && cur.ColumnAtIndexExists(otSQLStatements.SYNC_SEQUENCE_NUMBER_COL_ID))
            {
                mCachedSequenceNumber = cur.GetInt64AtCol(otSQLStatements.SYNC_SEQUENCE_NUMBER_COL_ID);
                retVal = true;
            }
            db.EndTransaction();
            cur = null;
            return retVal;
		}

		/** 
		 @brief Updates an item's sequence number in the __0_syncable_items__ table and the cached global sequence number in the local DB.
		 @param [in] item The item to update.
		 @return true if successful, false otherwise.
		 */
		private bool updateItemsSequenceNumber(otSyncRow item)
		{
            bool retVal = false;
			otSQLContentValues cv = new otSQLContentValues();
			cv.AppendInt64Value(otSQLStatements.SYNC_SEQUENCE_NUMBER_COL_WCHAR, item.GetSequenceNumber());
            otSQLArgs sqlArgs = new otSQLArgs();
            sqlArgs.AddInt64(item.GetSyncUniqueId());
            otSQLDatabase db = mSQLDb.GetDatabase();
			// In the syncable items table the rowid is the SUID. Exactly one row must change for
			// the call to succeed.
			if (db.Update(otSQLStatements.SYNCABLE_ITEMS_TABLE_WCHAR, cv, " WHERE rowid = ?", sqlArgs) == 1)
			{
				retVal = true;
			}
			sqlArgs = null;
			cv = null;
            return retVal;
		}

		/** 
		 @brief Inserts an item into the local database.
		 @param [in] item The item to insert.
		 @return true on success, false otherwise.
		 */
		private bool insertNewLocalItem(otSyncRow item)
        {
			bool retVal = false;
			// Dependent references are repaired, and any duplicate mapping row is removed, before
			// the insert. Both steps must succeed or nothing is inserted.
			if (validateNewItemsReferences(item) && validateMappingTableReferences(item) && mSQLDb.TableExists(item.GetTableName())) {
				otSQLContentValues cv = new otSQLContentValues();
				// The IUID is written explicitly so the local row id matches the server's item id.
				cv.AppendInt64Value(otSQLStatements.ITEM_UNIQUE_ID_COL_WCHAR, item.GetItemUniqueId());
				fillContentValuesFromItem(cv, item, true);
                otSQLDatabase db = mSQLDb.GetDatabase();
                if (db.Insert(item.GetTableName(), cv) != -1) {
                    retVal = true;
					addSyncRowToChangesDictionary(item, SYNC_INSERTED_ROW_TYPE);
                }
                cv = null;
            }
            return retVal;
		}

		/** 
		 @brief Fills ContentValues objects with item data.
		 @param [inout] values The output ContentValues object to fill.
		 @param [in] item The item containing the data to populate the ContentValues object.
		 @param [in] includeSyncInfo true if we are going to populate the syncable __iuid_to_suid__ table, otherwise false.
		 @return none.
		 
		 This method loops over all the columns in the item and builds them accordingly in the ContentValues object.
		 */
		private void fillContentValuesFromItem(otSQLContentValues values, otSyncRow item, bool includeSyncInfo) {
			if (values == null) {
				throw new otArgumentNullException("values");
			}
        
			otSyncAttribute attr = null;
			otSQLDatabase db = mSQLDb.GetDatabase();
			otArray<otString> columnNames = null;
			if (db != null) {
				columnNames = db.ColumnNamesForTable(item.GetTableName());
			}
			
			// If we didn't get the column names, we won't process the item into the CV since it would throw an exception if we tried to insert something that didn't exist...
			if (columnNames != null) {
				int numberOfItemColumns = item.GetColumnCount();
				for (int i = 0; i < numberOfItemColumns; i++) {
					attr = item.GetColumnAt(i);
					// Null attributes are skipped. On an update, those columns keep their current
					// local values.
					if (attr != null && !attr.IsNull()) {
						otString name = attr.GetName();
						// The id column is never copied from the item. Inserts set it explicitly,
						// and updates use it only in the WHERE clause.
						if (name != null && !name.Equals(otSQLStatements.ITEM_UNIQUE_ID_COL_WCHAR, true) && columnNames.ContainsObject(name))
						{
							values.AppendStringValue(name, attr.GetValueAsString());
						}
                    } else {
						/* Skip NULL columns. */
					}
                }
			
				// The SUID column is written only when includeSyncInfo is set.
				if (includeSyncInfo) {
					values.AppendInt64Value(otSQLStatements.ITEM_SYNC_UNIQUE_ID_COL_WCHAR, item.GetSyncUniqueId());
				}
			}
		}

		/** 
		 @brief Obtains the syncable unique ID for a given local item id stored in a given table.
		 @param [inout] item A reference to the item to look for and update.
		 @return true on success, false otherwise.
		 */
		private bool getItemsSyncIdAndSeqNum(otSyncRow item) {
			if (item == null) {
				throw new otArgumentNullException("item");
			}
            bool retVal = false;
			// The syncable items table is joined to the item's table on the SUID. This returns the
			// SUID and sequence number for one IUID.
			otMutableString sql = otMutableString.CreateMutableString("SELECT * FROM ");
			sql.Append(otSQLStatements.SYNCABLE_ITEMS_TABLE_WCHAR, -1);
			sql.Append(",", -1);
			sql.Append((string)item.GetTableName(), -1);
			sql.Append(" WHERE ", -1);
			sql.Append(otSQLStatements.SYNCABLE_ITEMS_TABLE_WCHAR, -1);
			sql.Append(".", -1);
			sql.Append(otSQLStatements.SYNC_UNIQUE_ID_COL_WCHAR, -1);
			sql.Append("=", -1);
			sql.Append((string)item.GetTableName(), -1);
			sql.Append(".", -1);
			sql.Append(otSQLStatements.ITEM_SYNC_UNIQUE_ID_COL_WCHAR, -1);
			sql.Append(" AND ", -1);
			sql.Append((string)item.GetTableName(), -1);
			sql.Append(".", -1);
			sql.Append(otSQLStatements.ITEM_UNIQUE_ID_COL_WCHAR, -1);
			sql.Append("=?", -1);
			otSQLArgs sqlArgs = new otSQLArgs();
			sqlArgs.AddInt64(item.GetItemUniqueId());
            otSQLDatabase db = mSQLDb.GetDatabase();
            ISQLCursor cur = db.CreateCursorFromQueryWithBindArgs(sql.ToOTString(), sqlArgs);
            if (cur != null && cur.First() && cur.ColumnAtIndexExists(otSQLStatements.JOINED_SYNC_UNIQUE_ID_COL_ID) && cur.ColumnAtIndexExists(otSQLStatements.JOINED_SEQUENCE_NUMBER_COL_ID))
            {                                                                                          
				long suid = cur.GetInt64AtCol(otSQLStatements.JOINED_SYNC_UNIQUE_ID_COL_ID);
				long seqNum = cur.GetInt64AtCol(otSQLStatements.JOINED_SEQUENCE_NUMBER_COL_ID);
				item.SetSyncUniqueId(suid);
				item.SetSequenceNumber(seqNum);
                retVal = true;
			}
            sqlArgs = null;
			sql = null;
			cur = null;
			
            // On a lookup miss the item is given invalid SUID and sequence markers. Callers such
            // as setItemsSyncIdAndSeqNum rely on those markers.
            if (retVal == false)
            {
				item.SetSyncUniqueId(otSQLStatements.INVALID_SUID);
				item.SetSequenceNumber(otSQLStatements.INVALID_SEQ_NUM);
			}
			return retVal;
		}

		/** 
		 @brief Sets an item's sync ID and sequence number.
		 @param [inout] item A reference to the item to update.
		 @return true if successful, false otherwise.
		 @b Example:

		 @code
		 bool updatedSuccessfully = setItemsSyncIdAndSeqNum(item);
		 @endcode
		 */
		private bool setItemsSyncIdAndSeqNum(otSyncRow item) {
			bool retVal = false;
			// The item must carry both a valid SUID and a valid sequence number. An existing
			// mapping is updated; a missing one is created.
			if (item.GetSyncUniqueId() != otSQLStatements.INVALID_SUID && item.GetSequenceNumber() != otSQLStatements.INVALID_SEQ_NUM) {
				if (mSQLDb.ItemHasSyncableEntryLocally(item.GetSyncUniqueId(), item.GetItemUniqueId(), item.GetTableName())) {
					retVal = updateItemsSequenceNumber(item);
				} else {
					if (prepareItemsSyncableEntry(item)) {
						retVal = true;
					}
				}
			}
			return retVal;
		}

		/** 
		 @brief Adds and sets up an entry in the __iuid_to_suid__ table for the given item.
		 @param [inout] item A reference to the item to update.
		 @return true if successful, false otherwise.
		 @b Example:

		 @code
		 bool updatedSuccessfully = prepareItemsSyncableEntry(item);
		 @endcode
		 */
		private bool prepareItemsSyncableEntry(otSyncRow item) {
            bool retVal = false;
            // The item needs a table name, a valid IUID and a valid SUID. Otherwise nothing is
            // written and false is returned.
            if (item != null && item.GetTableName() != null && item.GetItemUniqueId() != otSQLStatements.INVALID_IUID && item.GetSyncUniqueId() != otSQLStatements.INVALID_SUID) {
				otSQLContentValues cv = new otSQLContentValues();
				cv.AppendInt64Value(otSQLStatements.SYNC_UNIQUE_ID_COL_WCHAR, item.GetSyncUniqueId());
				cv.AppendInt64Value(otSQLStatements.SYNC_SEQUENCE_NUMBER_COL_WCHAR, item.GetSequenceNumber());
				cv.AppendStringValue(otSQLStatements.SYNC_REFERRING_TABLE_COL_WCHAR, item.GetTableName());
				cv.AppendInt64Value(otSQLStatements.SYNC_DELETED_COL_WCHAR, item.GetDeletedFlag());
                
                otSQLDatabase db = mSQLDb.GetDatabase();
                // This is a two-step link. A syncable row is inserted first, then its SUID is
                // written back into the item's row, matched on id. Both steps must succeed.
                long iRet = db.Insert(otSQLStatements.SYNCABLE_ITEMS_TABLE_WCHAR, cv);
                cv = null;
                if (iRet != -1) {
					otSQLContentValues iCv = new otSQLContentValues();
					iCv.AppendInt64Value(otSQLStatements.ITEM_SYNC_UNIQUE_ID_COL_WCHAR, item.GetSyncUniqueId());
					otString wherePart = otString.CreateString(" WHERE id = ? ");
					otSQLArgs sqlArgs = new otSQLArgs();
					sqlArgs.AddInt64(item.GetItemUniqueId());
					if (db.Update(item.GetTableName(), iCv, wherePart, sqlArgs) == 1) {
                        retVal = true;
                    }
                    wherePart = null;
                    sqlArgs = null;
                    iCv = null;
                }
            }
            return retVal;
		}

		/** 
		 @brief Builds an otSyncRow, by populating all the fields of that otSyncRow's extended otRemoteSyncable object. 
		 @param [in] iuid The iuid of the item within the table indicated.
		 @param [in] tableName The name of the table in question.
		 @return Null if the tableName is not known, a reference to an otSyncRow object otherwise.
		 */
		private otSyncRow createItemWithIuidFromReferringTable(long iuid, otString tableName)
        {
			otSyncRow retVal = null;
            if (tableName != null) {
				otMutableString caseSql = otMutableString.CreateMutableString("SELECT * FROM ");
				caseSql.Append((string)tableName, -1);
				caseSql.Append(" WHERE rowid = ?", -1);
				otSQLArgs sqlArgs = new otSQLArgs();
				sqlArgs.AddInt64(iuid);
                otSQLDatabase db = mSQLDb.GetDatabase();
                ISQLCursor cur = db.CreateCursorFromQueryWithBindArgs(caseSql.ToOTString(), sqlArgs);
                if (cur != null) {
                    // The lookup is by rowid, so at most one row matches. The method returns null
                    // when that row does not exist.
                    while (cur.Next())
                    {
                        retVal = new otSyncRow();
						retVal.SetTableName(tableName);
						retVal.AddIntegerColumn(otSQLStatements.ITEM_UNIQUE_ID_COL_WCHAR, iuid);
                        
                        long totalColumms = cur.GetColumnCount();
                        // If the cursor has a single column, the row keeps only its table name and
                        // id, with no sync info.
                        if (totalColumms > 1)
                        {
							for (int col = 0; col < totalColumms; col++)
							{
								int typeForCell = cur.GetSQLTypeAtCol(col);
								otString columnName = cur.GetColumnName(col);
								// The id, SUID and syncable_item_id columns are left out of the
								// copied columns. The id is added explicitly above, and the sync
								// fields come from the join below.
								if (columnName != null && !columnName.Equals(otSQLStatements.ITEM_UNIQUE_ID_COL_WCHAR, true) && !columnName.Equals(otSQLStatements.ITEM_SYNC_UNIQUE_ID_COL_WCHAR, true) && !columnName.Equals("syncable_item_id", true))
								{
									setColumnForRowUsingCursorBasedOnSQLType(col, columnName, retVal, cur, typeForCell);
								}
							}
                            
							getItemsSyncIdAndSeqNum(retVal);
                        }
                    }
                }
                
                sqlArgs = null;
				caseSql = null;
				cur = null;
			}
            return retVal;
		}

		/** 
		 @brief Builds an otSyncRow, by populating all the fields of that otSyncRow's extended otRemoteSyncable object. 
		 @param [in] suid The syncable_iuid of the item within the table indicated.
		 @param [in] tableName The name of the table in question.
		 @return Null if the tableName is not known, a reference to an otSyncRow object otherwise.
		 
		 Exactly like createItemWithIuidFromReferringTable() except that we're specifically asking for the item with the given suid using a WHERE clause.
		 */
		private otSyncRow createItemWithSuidFromReferringTable(long suid, otString tableName) {
            otSyncRow retVal = null;
            if (tableName != null) {
				otMutableString caseSql = otMutableString.CreateMutableString("SELECT * FROM ");
				caseSql.Append((string)tableName, -1);
				caseSql.Append(" WHERE ", -1);
				caseSql.Append(otSQLStatements.ITEM_SYNC_UNIQUE_ID_COL_WCHAR, -1);
				caseSql.Append(" = ?", -1);
				
				otSQLArgs sqlArgs = new otSQLArgs();
				sqlArgs.AddInt64(suid);
                otSQLDatabase db = mSQLDb.GetDatabase();
                ISQLCursor cur = db.CreateCursorFromQueryWithBindArgs(caseSql.ToOTString(), sqlArgs);
                if (cur != null && cur.First())
                {
					retVal = new otSyncRow();
					retVal.SetTableName(tableName);
                    
					long totalColumms = cur.GetColumnCount();
					if (totalColumms > 1)
					{
						for (int col = 0; col < totalColumms; col++)
						{
							int typeForCell = cur.GetSQLTypeAtCol(col);
							otString columnName = cur.GetColumnName(col); 
							// Unlike the IUID variant, only the SUID column is excluded here, so
							// the row's id column comes straight from the cursor.
							if (columnName != null && !columnName.Equals(otSQLStatements.ITEM_SYNC_UNIQUE_ID_COL_WCHAR, true))
							{
								setColumnForRowUsingCursorBasedOnSQLType(col, columnName, retVal, cur, typeForCell);
							}
						}
                        
						getItemsSyncIdAndSeqNum(retVal);
					}
                }
                sqlArgs = null;
				caseSql = null;
				cur = null;
			}
		    return retVal;
		}
        
		private void setColumnForRowUsingCursorBasedOnSQLType(int colIndex, otString colName, ISQLRow row, ISQLCursor cursor, int sqlType) {
			// Column types the switch does not list, and non-positive types, are left out of the
			// row.
			if (sqlType > 0) {
				switch (sqlType) {
						case(int)otSQLArgType.OT_SQL_ARG_TYPE_INT64:
							long result = cursor.GetInt64AtCol(colIndex);
							row.AddIntegerColumn(colName, result);
							break;
						case(int)otSQLArgType.OT_SQL_ARG_TYPE_DOUBLE: {
							double result2 = cursor.GetDoubleAtCol(colIndex);
							row.AddDoubleColumn(colName, result2);
							break;
						}
						case(int)otSQLArgType.OT_SQL_ARG_TYPE_STRING: {
							otString result3 = cursor.GetStringAtCol(colIndex);
							row.AddStringColumn(colName, result3);
							break;
						}
						case(int)otSQLArgType.OT_SQL_ARG_TYPE_NULL: {
							row.AddNullColumn(colName);
							break;
						}
						default:
							break;
				}
			}
		}

		/** 
		 @brief Determines if an item is good to delete from any tables.
		 @param [in] item The item to examine.
		 @return true if the item can be deleted from any tables, false if it can't be deleted.
		 
		    It works by first determining if the item is the root item of a dependency tree. If it is, it then makes sure
         that no items reference it and thus depend on it in the iuid_to_suid tables in which it appears.
         If that passes - i.e. nothing depends on it, then we know it can be deleted.
         */
		private bool itemClearForDeletion(otSyncRow item) {
            // If the dependency metadata is missing, the item counts as clear for deletion.
            bool retVal = true;         
			otSQLArgs sqlArgs = new otSQLArgs();
			sqlArgs.AddString(item.GetTableName());
			
            otSQLDatabase db = mSQLDb.GetDatabase();
            ISQLCursor cur = db.CreateCursorFromQueryWithBindArgs(otSQLStatements.SELECT_ROWID_AND_DEPENDENT_TABLE_FROM_TABLE_NAMED_STATEMENT(), sqlArgs);
        
            // The table's entry in the process table supplies its dependent table, and the
            // dependency map supplies the referring column. Any row in the dependent table that
            // points at this item's IUID blocks deletion.
            if (cur != null && cur.First()) {
				long parentId = cur.GetInt64AtCol(0);
				otString refTable = cur.GetStringAtCol(1);
				
                otSQLArgs sqlArgs2 = new otSQLArgs();
                sqlArgs2.AddInt64(parentId);
                sqlArgs2.AddString(item.GetTableName());
                ISQLCursor cur2 = db.CreateCursorFromQueryWithBindArgs(otSQLStatements.SELECT_REFERRING_COL_FROM_DEPENDENCY_MAP_WHERE_PARENT_ID_AND_CHILD_TABLE_NAME_STATEMENT(), sqlArgs2);
                if (cur2 != null && cur2.First()) {
					otString refCol = cur2.GetStringAtCol(0);
					otMutableString refSql = otMutableString.CreateMutableString();
					refSql.Append("SELECT COUNT(",-1);
					refSql.Append('*');
					refSql.Append(") FROM ",-1);
					refSql.Append((string)refTable,-1);
					refSql.Append(" WHERE ",-1);
					refSql.Append((string)refCol,-1);
					refSql.Append(" = ? ",-1);
					otSQLArgs sqlArgs3 = new otSQLArgs();
					long existingIuid = mSQLDb.GetItemsIuidFromSuidAndReferringTable(item.GetSyncUniqueId(), item.GetTableName());
					sqlArgs3.AddInt64(existingIuid);
					ISQLCursor cur3 = db.CreateCursorFromQueryWithBindArgs(refSql.ToOTString(), sqlArgs3);
					if (cur3 != null && cur3.First() && cur3.GetInt64AtCol(0) > 0) {
                        retVal = false;
                    }
                    refSql = null;
                    sqlArgs3 = null;
                    cur3 = null;
                }
                sqlArgs2 = null;
                cur2 = null;
            }
            
            sqlArgs = null;
            cur = null;
			return retVal;
		}

		/** 
		 @brief Validates all a new item's possible references to other tables.
		 @param [in] item The item to examine.
		 @return true if the item has no references left to update, false otherwise.
		 */
		private bool validateNewItemsReferences(otSyncRow item)
		{
            bool retVal = true;
			otSQLArgs sqlArgs = new otSQLArgs();
			sqlArgs.AddString(item.GetTableName());
            
            otSQLDatabase db = mSQLDb.GetDatabase();
            ISQLCursor cur = db.CreateCursorFromQueryWithBindArgs(otSQLStatements.SELECT_ROWID_FROM_PROCESS_TABLE_WHERE_TABLE_NAME_STATEMENT(),  sqlArgs);
            if (cur != null && cur.First()) {
                long parentId = cur.GetInt64AtCol(0);
                otSQLArgs sqlArgs2 = new otSQLArgs();
                sqlArgs2.AddInt64(parentId);
                ISQLCursor cur2 = db.CreateCursorFromQueryWithBindArgs(otSQLStatements.SELECT_CHILD_TABLE_NAME_AND_REFERRING_COL_FROM_DEPENDENCY_MAP_WHERE_PARENT_ID_STATEMENT(), sqlArgs2);
                if (cur2 != null) {
                    while (cur2.Next()) {
                        otString childTableName = cur2.GetStringAtCol(0);
                        otString referringCol = cur2.GetStringAtCol(1);
                        if (childTableName != null && referringCol != null) {
							otSyncAttribute attrRefId = item.GetColumnNamed(referringCol);
							if (attrRefId != null) {
                                otSQLArgs sqlArgs3 = new otSQLArgs();
                                long innerIuidOuterTable = attrRefId.GetValueAsInteger();
                                sqlArgs3.AddInt64(innerIuidOuterTable);
								otMutableString innerCaseSql = otMutableString.CreateMutableString();
								innerCaseSql.Append("SELECT ",-1);
								innerCaseSql.Append(otSQLStatements.ITEM_SYNC_UNIQUE_ID_COL_WCHAR,-1);
								innerCaseSql.Append(" FROM ",-1);
								innerCaseSql.Append((string)childTableName,-1);
								innerCaseSql.Append(" WHERE rowid = ?",-1);
                                ISQLCursor cur3 = db.CreateCursorFromQueryWithBindArgs(innerCaseSql.ToOTString(), sqlArgs3);
								if (cur3 != null && cur3.First())
								{
									otSQLArgs sqlArgs4 = new otSQLArgs();
									long innerUidOuterDeleteCheck = cur3.GetInt64AtCol(0);
									sqlArgs4.AddInt64(innerUidOuterDeleteCheck);
									otMutableString innerCaseSql2 = otMutableString.CreateMutableString("SELECT ");
									innerCaseSql2.Append(otSQLStatements.SYNC_DELETED_COL_WCHAR,-1);
									innerCaseSql2.Append(" FROM ",-1);
									innerCaseSql2.Append(otSQLStatements.SYNCABLE_ITEMS_TABLE_WCHAR,-1);
									innerCaseSql2.Append("  WHERE rowid = ?",-1);
									ISQLCursor cur4 = db.CreateCursorFromQueryWithBindArgs(innerCaseSql2.ToOTString(), sqlArgs4);
                                    // A referenced row that is marked deleted is reset to not
                                    // deleted, and its dirty count is cleared. A new item can then
                                    // point at it. A failed update or clear makes the whole check
                                    // fail.
                                    if (cur4 != null && cur4.First() && cur4.GetInt64AtCol(0) == otSQLStatements.SYNC_DELETED_MARKER)
									{
										// We don't care about the deletion status of the item since we're adding a new item...
										otSQLContentValues cv = new otSQLContentValues();
										cv.AppendInt64Value(otSQLStatements.SYNC_DELETED_COL_WCHAR, otSQLStatements.SYNC_NOT_DELETED_MARKER);
                                        
										otSQLArgs sqlArgs5 = new otSQLArgs();
										sqlArgs5.AddInt64(innerUidOuterDeleteCheck);
										if (db.Update(otSQLStatements.SYNCABLE_ITEMS_TABLE_WCHAR, cv, " WHERE rowid = ? ", sqlArgs5) != 1 || !mSQLDb.ClearDirtyCount(innerIuidOuterTable, childTableName)) {
                                            retVal = false;
                                        }
                                        cv = null;
                                        sqlArgs5 = null;
                                    }
                                    cur4 = null;
                                    innerCaseSql2 = null;
									sqlArgs4 = null;
								}
                                cur3 = null;
                                sqlArgs3 = null;
							}
                        }
                    }
                }
                sqlArgs2 = null;
                cur2 = null;
            }
            sqlArgs = null;
            cur = null;
            return retVal;
		}

		/* 
		 * When we get a new item from the server that is a mapping table item, check the local database to see if
		 * a mapping exists that already has the item - IUID aside - and that had been created locally. If one exists, 
		 * we remove it as it was created locally and then the server told us about some other instance of it (different
		 * IUID) and that has priority, even though they referenced the same objects.
		 */
		private bool validateMappingTableReferences(otSyncRow item)
		{
			bool retVal = true;
			otSQLArgs sqlArgs = new otSQLArgs();
			sqlArgs.AddString(item.GetTableName());
            otSQLDatabase db = mSQLDb.GetDatabase();
            ISQLCursor cur = db.CreateCursorFromQueryWithBindArgs(otSQLStatements.SELECT_FROM_MAPPING_TABLES_TABLE_WHERE_TABLE_NAME_STATEMENT(), sqlArgs);
            
            if (cur != null && cur.First()) {
				otMutableString caseSql = otMutableString.CreateMutableString("SELECT rowid FROM ");
				caseSql.Append((string)item.GetTableName(), -1);
				caseSql.Append(" WHERE ", -1);
				otSQLArgs valueArgs = new otSQLArgs();

                /* The main column name/value pairs used for searching are the column names/values in the new item other than the id number (iuid) */
				int keyValuePairsFilled = 0;
				for (int i = 0, totalNumberOfColumns = item.GetColumnCount(); i < totalNumberOfColumns; i++)
                {
					otSyncAttribute attr = item.GetColumnAt(i);
					if (attr != null && attr.GetName() != null && attr.GetValueAsString() != null && !attr.GetName().Equals(otSQLStatements.ITEM_UNIQUE_ID_COL_WCHAR, true))
                    {
						if (keyValuePairsFilled > 0) {
							caseSql.Append(" AND ", -1);
						}
						caseSql.Append((string)attr.GetName(), -1);
						caseSql.Append(" = ?", -1);
						valueArgs.AddString(attr.GetValueAsString());
						keyValuePairsFilled++;
					}
				}
                
                /* If for some reason we have more than two columns, ignore it because this isn't a mapping table.  */
				if (keyValuePairsFilled == 2) {
                    ISQLCursor cur2 = db.CreateCursorFromQueryWithBindArgs(caseSql.ToOTString(), valueArgs);
                    if (cur2 != null && cur2.First() && cur2.ColumnAtIndexExists(0))
					{
						long innerIuidOuterTable = cur2.GetInt64AtCol(0);						
						otMutableString innerCaseSql = otMutableString.CreateMutableString("DELETE FROM ");
						innerCaseSql.Append((string)item.GetTableName(), -1);
						innerCaseSql.Append(" WHERE rowid = ?", -1);
                        otSQLArgs sqlArgs2 = new otSQLArgs();
                        sqlArgs2.AddInt64(innerIuidOuterTable);
						if (!db.ExecuteWithBindArgs(innerCaseSql.ToOTString(), sqlArgs2))
                        {
                            retVal = false;
                        }
                        sqlArgs2 = null;
                        innerCaseSql = null;
                        
						if (retVal) {
							innerCaseSql = otMutableString.CreateMutableString("DELETE FROM ");
							innerCaseSql.Append(otSQLStatements.DIRTY_ITEMS_TABLE_WCHAR, -1);
							innerCaseSql.Append(" WHERE ", -1);
							innerCaseSql.Append(otSQLStatements.DIRTY_ITEM_ID_COL_WCHAR, -1);
							innerCaseSql.Append(" == ? AND ", -1);
							innerCaseSql.Append(otSQLStatements.DIRTY_ITEM_REFERRING_TABLE_COL_WCHAR, -1);
							innerCaseSql.Append(" == ? ", -1);
                            sqlArgs2 = new otSQLArgs();
                            sqlArgs2.AddInt64(innerIuidOuterTable);
                            sqlArgs2.AddString(item.GetTableName());
							db.ExecuteWithBindArgs(innerCaseSql.ToOTString(), sqlArgs2);
                            sqlArgs2 = null;
                            innerCaseSql = null;
						}
                    }
                    cur2 = null;
                }
                valueArgs = null;
                caseSql = null;
            }
            sqlArgs = null;
            cur = null;
            return retVal;
		}


		/** 
		 @brief Ensure we have the most up to date table version numbers before doing something we regret later...
		 @param [in] server The server we are requesting data from.
		 @param [in] item The sync item to use as a basis to check table names.
		 @return True if the tables exist for the item and are valid, false otherwise.
		 */
		private bool validateTableVersion(IGenericSyncServer server, otSyncRow item)
		{
			bool retVal = false;
			if (item != null && item.GetTableName() != null) {
				int cachedTableVersionNumber = mSQLDb.GetCurrentTableVersionNumber(item.GetTableName());
				// The item is valid only if the local version equals the item's version and the
				// table exists. A local version newer than the item's is rejected and logged.
				if (cachedTableVersionNumber == item.GetTableVersion() && mSQLDb.TableExists(item.GetTableName())) {
					retVal = true;
				} else if (cachedTableVersionNumber < item.GetTableVersion() || !mSQLDb.TableExists(item.GetTableName())) {
					otArray<otObject> statements = server.GetTableSchemaAndOrMigrations(item.GetTableName(), cachedTableVersionNumber);
					if (statements != null && statements.Length() > 0) {
						for (int j = statements.Length(), i = 0; i < j; i++) {
							otTableSchemaOrMigration tm = statements.GetAt(i) as otTableSchemaOrMigration;
							if (tm != null) {
								otString statement = tm.GetTableSchemaOrMigrationStatement();
								if (statement != null) {
									// Schema text is split on ';'. A semicolon inside a literal
									// would therefore break a statement in two.
									otArray<otString> allStatements = statement.ToOTMutableString().Explode(';');
									if (allStatements != null) {
										bool hadError = false;
										for (int k = allStatements.Length(), l = 0; l < k; l++) {
											otString statementInner = allStatements.GetAt(l);
											otSQLDatabase db = mSQLDb.GetDatabase();
											if ((statementInner == null) || !db.ExecuteSchemaChange(statementInner)) {
												hadError = true;
											}
										}
										
										// Update the number of the expected table version once we're done with the statements.
										if (!hadError) {
											// The version is recorded after each migration block
											// that fully succeeds. The item passes only once the
											// final recorded version equals its own.
											mSQLDb.RecordCurrentTableVersionNumber(item.GetTableName(), tm.GetTableVersion());
											
											if (mSQLDb.TableExists(item.GetTableName()) && item.GetTableVersion() == mSQLDb.GetCurrentTableVersionNumber(item.GetTableName())) {
												retVal = true;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			
			if (!retVal) {
                otMutableString msg = otMutableString.CreateMutableString("Invalid Sync Table Encountered: ");
				msg.Append((string)item.GetTableName(), -1);
				msg.Append(" ", -1);
				msg.AppendInt64(item.GetTableVersion());
				LogSyncEvent((int)otErrorCodes.OT_DB_ERROR_SYNC_TABLE_MIGRATION_FAILED, true, msg.ToOTString());
			}

			return retVal;
		}

		private bool dropItemWithSuidFromSyncableTable(long suid)
		{
            otSQLArgs sqlArgs = new otSQLArgs();
            sqlArgs.AddInt64(suid);
            otSQLDatabase db = mSQLDb.GetDatabase();
            bool retVal = db.ExecuteWithBindArgs(otSQLStatements.DELETE_FROM_SYNCABLE_TABLE_WHERE_SUID_STATEMENT(), sqlArgs);
            sqlArgs = null;
            return retVal;
		}

		private bool dropItemWithSuidFromAllTables(long suid) {
			bool retVal = false;
			otMutableString tableName = otMutableString.CreateMutableString();
			otInt64 existingIuid = new otInt64();

			// Both the referring table and the IUID are looked up from the SUID. If the SUID is
			// unknown, nothing is deleted and false is returned.
			if (mSQLDb.GetReferringTableAndIuidForSuid(suid, tableName, existingIuid)) {
				retVal = dropItemWithSuidFromSyncableTable(suid) && mSQLDb.DropItemWithIuidFromReferringTable(existingIuid.GetValue(), tableName.ToOTString());
			}
            
            existingIuid = null;
            tableName = null;
			return retVal;
		}

		private static otString createDatabaseNameFromDatabaseURL(IStorageFile databaseFile)
		{
			if (databaseFile == null) {
				throw new otArgumentNullException("databaseFile");
			}

			otString buf = otString.StringWithWChars(databaseFile.GetName());
			// The ".sqlite" suffix is 7 characters. For example, "orders.sqlite" gives "orders",
			// which OpenDB turns into "managed_orders".
			if (buf.EndsWith(".sqlite", false)) {
				buf = buf.Substring(0, buf.Length() - 7);
			}

			return otString.CreateString(buf);
		}
	}
}
