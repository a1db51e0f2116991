/*
 * Coordinates background syncing of registered managed data sets through a singleton that owns a
 * sync queue service and a server status service. Data sets register themselves, and the manager
 * queues them for sync in four cases: on a user request, on a settings change that newly allows
 * background sync, on a direct per-set request, and on server status messages that report updates.
 * Progress and completion arrive as notifications and update shared counters and a percent value,
 * mostly under mLock, and the manager posts its own started, percent and finished notifications.
 * Task wrappers run the synchronous queries on the thread pool, while Pause, Resume,
 * InitSyncManager and FinalizeSyncManager drive the two service loops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using core.talleVia.device;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.application;
using core.talleVia.thread;
using core.talleVia.prideDexs;
using core.pelmeTia;
using core.otData.managedData;
using core.talleVia.settings;
using core.melreTor;
using core.melreTor.readerSettings;
using core.sybeTor.library;


namespace core.otData.syncservice
{
    /// <summary>
    /// Implements ISyncManager for callers that use Tasks, and also exposes synchronous virtual
    /// methods that the notification handlers and the Task wrappers share.
    /// </summary>
    internal class otSyncManager : otObject, ISyncManager
    {
        /// <summary>
        /// Lazily created by Instance(); several methods call Instance() rather than this, so
        /// behaviour depends on this field holding the live manager.
        /// </summary>
        internal static otSyncManager mInstance;

        public Task<string> GetLastErrorStringAsync(bool excludeLibrary = false)
        {
            return Task.Run(() =>
            {
                // The set list is taken as a snapshot under mLock by GetRegisteredSets, and the
                // error lookup then runs on that snapshot without holding the lock.
                return (string)GetLastErrorFromSyncSets(GetRegisteredSets(excludeLibrary));
            });
        }

        public Task PauseAsync(bool allowFlush, int millisecondTimeoutForFlush)
        {
            return Task.Run(() =>
            {
                Pause(allowFlush, millisecondTimeoutForFlush);
            });
        }

        public Task ResumeAsync(bool dropQueued)
        {
            return Task.Run(() =>
            {
                // Holding mLock across the check and the call means a concurrent Pause cannot slip
                // in between; Resume locks mLock again, which works because the lock statement is
                // reentrant on the same thread.
                lock (mLock)
                {
                    if (mPaused)
                    {
                        Resume(dropQueued);
                    }
                    else
                    {
                        // When the manager is not paused, resuming instead starts both service
                        // loops, so this call also serves as the first start.
                        InitSyncManager();
                    }
                }
            });
        }

        System.Collections.Generic.IList<IManagedDataManager> ISyncManager.GetRegisteredSyncableDataSets()
        {
            return GetRegisteredSyncableDataSets().SafeToList<otManagedDataManager, IManagedDataManager>();
        }

        public Task<long> GetLastSyncTimestampAsync(bool excludeLibrary = false)
        {
            return Task.Run(() =>
            {
                lock (mLock)
                {
                    // Unlike the other wrappers, this keeps mLock held while it reads the
                    // timestamp, and it always includes status pings and passes ignoreLock as true
                    // to each set's status query.
                    return GetLastSyncTimestampFromSyncSets(GetRegisteredSets(excludeLibrary), true, true);
                }
            });
        }

        public Task<int> GetLastErrorCodeAsync(bool excludeLibrary = false)
        {
            return Task.Run(() =>
            {
                return GetLastErrorCodeFromSyncSets(GetRegisteredSets(excludeLibrary));
            });
        }

        public Task<bool> WasLastSyncSuccessfulAsync(bool excludeLibrary = false)
        {
            return Task.Run(() =>
            {
                // Reports false while any sync client is counted as running, even if every
                // finished set succeeded.
                return (mTotalSyncing == 0) && IsSyncSetSuccessful(GetRegisteredSets(excludeLibrary));
            });
        }

        /// <summary>
        /// Returns a snapshot array, so callers can walk it after the lock is released; with
        /// excludeLibrary true, any set that is an otLibrary is dropped, and with false every alive
        /// set is kept.
        /// </summary>
        private otArray<IObject> GetRegisteredSets(bool excludeLibrary)
        {
            lock (mLock)
            {
                return mRegisteredSyncableDataSets.GetAliveObjects().Where((IObject s) =>
                        {
                            return !excludeLibrary || !(s is otLibrary);
                        }).ToOTArray<IObject>();
            }
        }

        public Task<double> GetSyncPercentDoneAsync()
        {
            return Task.Run(() =>
            {
                return GetSyncPercentDone();
            });
        }

        public Task<string> GetLastSyncMessageAsync(bool excludeLibrary = false)
        {
            // Builds a localized message from the timestamp: -1 gives the failed text, 0 gives the
            // never text, and any other value is shown as a local time. For example, with no sets
            // registered, the timestamp starts at -1; if the stored ping timestamp is 0 and the
            // queue is empty, 0 wins and the never text is shown.
            return GetLastSyncTimestampAsync(excludeLibrary).ContinueWith((Task<long> t) =>
                {
                    long lastSyncTimestamp = t.Result;

                    ILocalization loc = IoC.Get<ILocalization>();

                    if (lastSyncTimestamp == -1)
                    {
                        return loc.Localize("my_stuff_failed");
                    }
                    else if (lastSyncTimestamp == 0)
                    {
                        return loc.Localize("my_stuff_never");
                    }
                    else
                    {
                        // The timestamp is treated as UTC and converted to the device's local zone
                        // before the date is compared with today.
                        DateTime localSyncTime = lastSyncTimestamp.GetDateTimeForUTCTimestamp().ToLocalTime();

                        if (localSyncTime.Date == DateTime.Today)
                        {
                            // A sync earlier today shows the localized prefix followed by the
                            // short time only, while any other day uses the general date and time
                            // format.
                            return String.Format("{0} {1:t}", loc.Localize("my_stuff_today_at"), localSyncTime);
                        }
                        else
                        {
                            return String.Format("{0:g}", localSyncTime);
                        }
                    }
                }
            );
        }
        /// <summary>
        /// Counters start at zero and the previous-allowed flag starts false, so the first
        /// QueueDataForSyncIfNeeded call that finds sync allowed will queue every set.
        /// </summary>
        public otSyncManager()
        {
            mTotalSyncing = 0;
            mMaxSyncing = 0;
            mSyncSetInProgress = false;
            mPrevSyncAllowed = false;
            mPercents = new otDictionary();
            mStatusService = new otSyncServerStatusService();
            mSyncQueueService = new otSyncQueue();
            mRegisteredSyncableDataSets = new otWeakReferenceArray();
            mManualSyncInProgress = false;
            mLock = new otThreadMutex();
            // The last successful ping time is read back from reader settings, so it survives
            // restarts; SetLastPingSuccessTimestamp writes it back to the same setting.
            mLastPingSuccessTimestamp = otReaderSettings.Instance().GetInt64ForId((int)otReaderSettings.ReadOnlyInt64.LAST_USER_QUERY_SUCCESSFUL_TIMESTAMP);
            // These four registrations are what route events into HandleNotification; dropping one
            // would silently stop the matching branch there.
            otNotificationCenter.Instance().RegisterObjectForNotification(this, "SyncQueueFinishedSyncForManagedDataSet");
            otNotificationCenter.Instance().RegisterObjectForNotification(this, "ManagedDataSyncClientStartedNewSync");
            otNotificationCenter.Instance().RegisterObjectForNotification(this, "SyncServerStatusUpdate");
            otNotificationCenter.Instance().RegisterObjectForNotification(this, "SettingsChangeEvent");
        }

        ~otSyncManager()
        {
            // Each service is asked to cancel and is given 1000 to wait, so finalization is
            // bounded rather than blocking indefinitely.
            mStatusService.RequestCancelAndWait(1000);
            mSyncQueueService.RequestCancelAndWait(1000);
        }

        public virtual void InitSyncManager()
        {
            lock (mLock)
            {
                // Both loops start under mLock so that a concurrent Pause or Resume sees them
                // either both started or both not started.
                mStatusService.StartServiceLoop();
                mSyncQueueService.StartServiceLoop();
            }
        }

        public virtual void FinalizeSyncManager()
        {
            lock (mLock)
            {
                // Only requests cancellation and does not call the waiting variant used by the
                // finalizer, so the loops may still be running when this returns.
                mStatusService.RequestCancel();
                mSyncQueueService.RequestCancel();
            }
        }

        /// <summary>
        /// Starts a full pass: progress counters are reset before queueing, while sets already
        /// syncing stay counted until they finish, and each set is forced so it syncs even if it
        /// thinks it is up to date. The oneTime argument is not used here.
        /// </summary>
        public virtual void SyncAllManagedDataInBackgroundThread(bool oneTime, bool userInitiated)
        {
            lock (mLock)
            {
                mPercents.Clear();
                mMaxSyncing = 0;
                // Pause and PauseAndWait read this flag to decide whether to cancel in-flight
                // syncs, so a user-started pass is cancelled on pause.
                mManualSyncInProgress = userInitiated;
                var dataSets = this.mRegisteredSyncableDataSets.GetAliveObjects();
                int numItems = dataSets.Length();
                for (int i = 0; i < numItems; ++i)
                {
                    otManagedDataManager dSet = dataSets.GetAt(i) as otManagedDataManager;
                    if (dSet != null)
                    {
                        dSet.ForceNextSync();
                        mSyncQueueService.AddToQueue(dSet);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one alive registered set reports a sync in progress; with no
        /// sets, it returns false.
        /// </summary>
        public virtual bool SyncInProgress()
        {
            bool inProgress = false;
            lock (mLock)
            {
                var syncSets = mRegisteredSyncableDataSets.GetAliveObjects();
                int numSyncSets = syncSets.Length();
                for (int i = 0; i < numSyncSets; ++i)
                {
                    otManagedDataManager dSet = syncSets.GetAt(i) as otManagedDataManager;
                    if (dSet != null && dSet.SyncInProgress())
                    {
                        inProgress = true;
                        break;
                    }
                }
            }
            return inProgress;
        }

        public virtual bool IsBackgroundSyncAllowed()
        {
            bool autoSyncEnabled = otReaderSettings.Instance().GetBoolForId((int)otReaderSettings.ReadWriteBool.AUTO_SYNC_ENABLED, true);
            bool wifiOnlyEnabled = otReaderSettings.Instance().GetBoolForId((int)otReaderSettings.ReadWriteBool.ONLY_SYNC_OVER_WIFI, true);
            bool usingMobileNetwork = otDevice.Instance().WillDownloadOverCellularNetwork();
            bool loggedIn = (otPasswordManager.Instance()).IsLoggedIn();

            // Background sync needs auto-sync on and a logged-in user, and it is blocked only when
            // the device would use a cellular network while the wifi-only setting is on. Both
            // settings default to true when unset.
            return (autoSyncEnabled && loggedIn) && !(usingMobileNetwork && wifiOnlyEnabled);
        }

        public virtual void QueueDataForSyncIfNeeded()
        {
            bool syncEnabled = IsBackgroundSyncAllowed();
            // This branch is edge-triggered: sets are queued only when sync goes from disallowed
            // to allowed. For example, on a cellular network with wifi-only on, allowed is false;
            // turning wifi-only off makes it true while the previous value is false, so each set
            // is asked to queue itself.
            if (syncEnabled && !mPrevSyncAllowed)
            {
                lock (mLock)
                {
                    var syncSets = mRegisteredSyncableDataSets.GetAliveObjects();
                    int numSyncSets = syncSets.Length();
                    for (int i = 0; i < numSyncSets; ++i)
                    {
                        otManagedDataManager dSet = syncSets.GetAt(i) as otManagedDataManager;
                        if (dSet != null)
                        {
                            // Each set decides for itself whether it needs a sync, unlike the
                            // forced path in SyncAllManagedDataInBackgroundThread.
                            dSet.QueueForSyncIfNeeded();
                        }
                    }
                }
            }
            // The current value is stored on every call, including calls that queue nothing, so
            // the next call compares against it.
            mPrevSyncAllowed = syncEnabled;
        }

        public virtual double GetSyncPercentDone()
        {
            // The value is 0 when a new sync set starts, climbs toward at most 100 as progress
            // arrives, and is set to -1 by HandleSyncFinished once the whole set is done.
            return mPercentDone;
        }

        public virtual otString GetLastErrorString()
        {
            otString errorString = null;
            lock (mLock)
            {
                otArray<IObject> syncSets = mRegisteredSyncableDataSets.GetAliveObjects();
                errorString = GetLastErrorFromSyncSets(syncSets);
            }
            return errorString;
        }

        /// <summary>
        /// Returns the error text of the first set, in array order, whose last status is not
        /// success and that has a context; a failing set without a context is skipped, and null
        /// means no such set was found.
        /// </summary>
        private static otString GetLastErrorFromSyncSets(otArray<IObject> syncSets)
        {
            int numSyncSets = syncSets.Length();
            for (int i = 0; i < numSyncSets; ++i)
            {
                otManagedDataManager dSet = syncSets.GetAt(i) as otManagedDataManager;
                if (dSet != null &&
                    dSet.GetLastSyncStatusCode() != otManagedDataManager.SYNC_SUCCESS_STATUS_CODE)
                {
                    otManagedDataContext context = dSet.GetManagedDataContext();
                    if (context != null)
                    {
                        return context.GetLastErrorString();
                    }
                }
            }
            return null;
        }

        public virtual long GetLastSyncTimestamp(bool includeStatusPings, bool ignoreLock)
        {
            // Defaults to -1, the same value the helper uses to mean failure, and it is
            // overwritten under mLock.
            long timeStamp = -1;
            lock (mLock)
            {
                otArray<IObject> syncSets = mRegisteredSyncableDataSets.GetAliveObjects();
                timeStamp = GetLastSyncTimestampFromSyncSets(syncSets, includeStatusPings, ignoreLock);
            }
            return timeStamp;
        }

        /// <summary>
        /// Takes the newest context timestamp across all sets, starting from -1, but stops at once
        /// with -1 if any set's last status is the failed code.
        /// </summary>
        private long GetLastSyncTimestampFromSyncSets(otArray<IObject> syncSets, bool includeStatusPings, bool ignoreLock)
        {
            long timeStamp = -1;
            int numSyncSets = syncSets.Length();
            for (int i = 0; i < numSyncSets; ++i)
            {
                otManagedDataManager dSet = syncSets.GetAt(i) as otManagedDataManager;
                if (dSet != null)
                {
                    if (dSet.GetLastSyncStatusCode(ignoreLock) == otManagedDataManager.SYNC_FAILED_STATUS_CODE)
                    {
                        // A single failed set overrides the newer timestamps already gathered from
                        // other sets.
                        timeStamp = -1;
                        return timeStamp;
                    }
                    otManagedDataContext context = dSet.GetManagedDataContext();
                    if (context != null)
                    {
                        long lastSyncTimestamp = context.GetLastSyncTimestamp();
                        if (lastSyncTimestamp > timeStamp)
                        {
                            timeStamp = lastSyncTimestamp;
                        }
                    }
                }
            }
            // A successful ping counts as a sync time only when it is newer than every data set
            // timestamp and nothing is waiting in the sync queue. For example, data at 100, a ping
            // at 150 and an empty queue give 150; the same values with a non-empty queue give 100.
            if (includeStatusPings)
            {
                long lastStatusTimestamp = GetLastPingSuccessTimestamp();
                if (lastStatusTimestamp > timeStamp && mSyncQueueService.IsEmpty())
                {
                    timeStamp = lastStatusTimestamp;
                }
            }
            return timeStamp;
        }

        public virtual long GetLastPingSuccessTimestamp()
        {
            long timeStamp = 0;
            lock (mLock)
            {
                timeStamp = mLastPingSuccessTimestamp;
            }
            return timeStamp;
        }

        public virtual void SetLastPingSuccessTimestamp(long stamp)
        {
            lock (mLock)
            {
                mLastPingSuccessTimestamp = stamp;
                // Updates the field and the persisted setting together under mLock, so a reader
                // never sees one without the other.
                otReaderSettings.Instance().PutInt64ForId((int)otReaderSettings.ReadOnlyInt64.LAST_USER_QUERY_SUCCESSFUL_TIMESTAMP, mLastPingSuccessTimestamp, false);
            }
        }

        public virtual int GetLastErrorCode()
        {
            int errorCode = -1;

            lock (mLock)
            {
                otArray<IObject> syncSets = mRegisteredSyncableDataSets.GetAliveObjects();
                errorCode = GetLastErrorCodeFromSyncSets(syncSets);
            }
            return errorCode;
        }

        /// <summary>
        /// Mirrors the error-string lookup but returns the first matching context's error code, or
        /// -1 when no non-successful set has a context.
        /// </summary>
        private static int GetLastErrorCodeFromSyncSets(otArray<IObject> syncSets)
        {
            int numSyncSets = syncSets.Length();
            for (int i = 0; i < numSyncSets; ++i)
            {
                otManagedDataManager dSet = syncSets.GetAt(i) as otManagedDataManager;
                if (dSet != null &&
                    dSet.GetLastSyncStatusCode(false) != otManagedDataManager.SYNC_SUCCESS_STATUS_CODE)
                {
                    otManagedDataContext context = dSet.GetManagedDataContext();
                    if (context != null)
                    {
                        return context.GetLastErrorCode();
                    }
                }
            }
            return -1;
        }

        public virtual void RegisterSyncableDataSet(otManagedDataManager dataSet)
        {
            if (dataSet != null)
            {
                lock (mLock)
                {
                    // AddUniqueInstance keeps a set from being registered twice, and the status
                    // service is told the set's name and cached sequence number so server status
                    // queries cover it.
                    mRegisteredSyncableDataSets.AddUniqueInstance(dataSet);
                    mStatusService.RegisterDataSetForQuery(dataSet.GetManagedDataSetName(), dataSet.GetCachedSequenceNumber());
                }
            }
        }

        public virtual void UnregisterSyncableDataSet(otManagedDataManager dataSet)
        {
            if (dataSet != null)
            {
                lock (mLock)
                {
                    mRegisteredSyncableDataSets.Remove(dataSet);
                    // The status service is unregistered by name only, so two registered sets
                    // sharing one name would both drop out of status queries.
                    if (mStatusService != null)
                    {
                        mStatusService.UnregisterDataSetForQuery(dataSet.GetManagedDataSetName());
                    }
                }
            }
        }

        public virtual bool WasLastSyncSuccessful()
        {
            // A sync still counted as running makes the result false; otherwise it is the combined
            // client result from IsSyncSetSuccessful.
            bool success = true;

            lock (mLock)
            {
                if (mTotalSyncing == 0)
                {
                    success = IsSyncSetSuccessful(mRegisteredSyncableDataSets.GetAliveObjects());
                }
                else
                {
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Returns false when any set's sync client reports an unsuccessful last sync; sets without
        /// a client are ignored, and an empty array gives true.
        /// </summary>
        private static bool IsSyncSetSuccessful(otArray<IObject> syncSets)
        {
            int numSyncSets = syncSets.Length();
            for (int i = 0; i < numSyncSets; ++i)
            {
                otManagedDataManager dSet = syncSets.GetAt(i) as otManagedDataManager;
                if (dSet != null)
                {
                    otGenericSyncClient syncClient = dSet.GetSyncClient();
                    if (syncClient != null && !syncClient.WasLastSyncSuccessful())
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public virtual void CancelSyncsRequested(bool allowOneMoreBatch)
        {
            mSyncQueueService.CancelSyncsInProgress(allowOneMoreBatch);
        }

        public static otSyncManager Instance()
        {
            if (mInstance == null)
            {
                mInstance = new otSyncManager();
            }
            return mInstance;
        }

        /// <summary>
        /// Runs once per finished client. It refreshes the status-service registration with the new
        /// sequence number and counts down the clients started in the current set.
        /// </summary>
        public virtual void HandleSyncFinished(otGenericSyncClient syncClient)
        {
            if (syncClient != null)
            {
                bool finalSuccess = false;
                lock (mLock)
                {
                    var syncSets = mRegisteredSyncableDataSets.GetAliveObjects();
                    int numSyncSets = syncSets.Length();
                    for (int i = 0; i < numSyncSets; ++i)
                    {
                        otManagedDataManager dSet = syncSets.GetAt(i) as otManagedDataManager;
                        if (dSet != null &&
                            dSet.GetManagedDataSetName().Equals(syncClient.GetManagedDataSetName(), true))
                        {
                            // Every alive set whose name matches the client's name is
                            // re-registered with the client's current cached sequence number, so
                            // later status queries start from the state that was just synced.
                            mStatusService.RegisterDataSetForQuery(syncClient.GetManagedDataSetName(), syncClient.GetCachedSequenceNumber());
                        }
                    }

                    // The decrement happens only while a set is in progress, and short-circuit
                    // evaluation skips it otherwise, so a late finish cannot push the count below
                    // what the started notifications added.
                    if (mSyncSetInProgress && --mTotalSyncing == 0)
                    {
                        // The set is complete only when the counter reaches zero and the queue
                        // also reports nothing still syncing; then the percent is reset to -1 and
                        // the manual flag is cleared.
                        if (mSyncQueueService.GetTotalManagedDataSyncing(true) == 0)
                        {
                            mPercentDone = -1;
                            finalSuccess = true;
                            mManualSyncInProgress = false;
                            mSyncSetInProgress = false;
                        }
                    }
                }
                if (finalSuccess)
                {
                    // Posted after mLock is released, so observers that call back into the manager
                    // do not run while the lock is held.
                    otNotificationCenter.Instance().PostNotification(this, "SyncManagerFinishedSync");
                }
            }
        }

        /// <summary>
        /// Stores each sender's latest percent and averages them over every sender seen so far plus
        /// the sets still queued. For example, senders at 50 and 100 with one queued set give a
        /// total of 3, so the result is 50/3 plus 100/3, which is 50.
        /// </summary>
        public virtual void HandleSyncPercentDone(otInt32 percent, otObject sender)
        {
            if (percent != null && sender != null)
            {
                otInt32 doneInt;
                mPercentDone = 0;

                lock (mLock)
                {
                    mPercents.SetValueForKey(sender, percent);
                    otArray<otObject> percentArray = mPercents.GetValues();
                    // Counting queued sets in the divisor keeps the average from reaching 100
                    // while work is still waiting to start.
                    double totalSyncers = percentArray.Length() + mSyncQueueService.GetTotalManagedDataQueuedForSync(true);
                    int numItems = percentArray.Length();
                    for (int i = 0; i < numItems; ++i)
                    {
                        otInt32 p = percentArray.GetAt(i) as otInt32;
                        if (p != null)
                        {
                            mPercentDone += (p.GetValue() / totalSyncers);
                        }
                    }
                    // The result is capped at 100 in case the reported percents add up to more.
                    if (mPercentDone > 100)
                    {
                        mPercentDone = 100;
                    }
                }
                // The percent is truncated to an int for the notification, so 66.7 is sent as 66.
                doneInt = new otInt32((int)mPercentDone);

                otNotificationCenter.Instance().PostNotification(this, "SyncManagerPercentDone", doneInt);
            }
        }

        public virtual void HandleSyncServerStatusUpdate(otSyncServerStatusMessage message)
        {
            if (message != null &&
                message.GetServerStatus() ==
                otSyncServerStatusMessage.ManagedDataStatus.MANAGED_DATA_UPDATE_AVAILABLE)
            {
                bool foundSyncableDataSetNeedingUpdate = false;

                lock (mLock)
                {
                    var syncSets = mRegisteredSyncableDataSets.GetAliveObjects();
                    int numSyncSets = syncSets.Length();
                    for (int i = 0; i < numSyncSets; ++i)
                    {
                        otManagedDataManager dSet = syncSets.GetAt(i) as otManagedDataManager;
                        if (dSet != null)
                        {
                            // Every alive set takes the wait value from the message as its
                            // background sync priority, even sets with no updates.
                            dSet.OverrideDefaultBackgroundSyncPriority(message.GetClientPushUpdateWait());
                            if (message.DoesManagedDataSetHaveUpdates(dSet.GetManagedDataSetName()) &&
                                !dSet.SyncInProgress())
                            {
                                otGenericSyncClient syncClient = dSet.GetSyncClient();
                                // A set with updates is forced and queued when it has no client,
                                // when its last sync succeeded, or when its last attempt is at
                                // least 60 * 5, that is 300, GetUTCTime units old. A recently
                                // failed set therefore waits before it is retried.
                                if (syncClient == null || syncClient.WasLastSyncSuccessful() ||
                                    syncClient.GetLastAttemptedSyncTimestamp() <= (otDevice.Instance().GetUTCTime() - 60 * 5))
                                {
                                    dSet.ForceNextSync();
                                    mSyncQueueService.AddToQueue(dSet);
                                    foundSyncableDataSetNeedingUpdate = true;
                                }
                            }
                        }
                    }
                }

                // When no set needed an update, the ping counts as a successful check, and
                // GetLastSyncTimestamp can then report it as the last sync time.
                if (!foundSyncableDataSetNeedingUpdate)
                {
                    SetLastPingSuccessTimestamp(otDevice.Instance().GetUTCTime());
                }
            }

        }

        public virtual bool IsDataManagerRegisteredAsSyncable(otManagedDataManager dataManager)
        {
            bool isRegistered = false;
            lock (mLock)
            {
                isRegistered = mRegisteredSyncableDataSets.ContainsInstance(dataManager);
            }
            return isRegistered;
        }

        public virtual void QueueManagedDataForSync(otManagedDataManager dataManager)
        {
            // Unlike SyncAllManagedDataInBackgroundThread, this path queues nothing unless
            // background sync is allowed by the current settings, network and login state.
            if (dataManager != null && Instance().IsBackgroundSyncAllowed())
            {
                lock (mLock)
                {
                    mSyncQueueService.AddToQueue(dataManager);
                }
            }
        }

        /// <summary>
        /// Returns a new array, filled under mLock with the alive sets, that the caller can keep
        /// and walk without the lock.
        /// </summary>
        public virtual otArray<otManagedDataManager> GetRegisteredSyncableDataSets()
        {
            otMutableArray <otManagedDataManager> dataSets = new otMutableArray<otManagedDataManager>();
            lock (mLock)
            {
                otArray<IObject> managedDataObjects = mRegisteredSyncableDataSets.GetAliveObjects();
                int numDataObjects = managedDataObjects.Length();
                for (int i = 0; i < numDataObjects; ++i)
                {
                    otManagedDataManager manager = managedDataObjects.GetAt(i) as otManagedDataManager;
                    if (manager != null)
                    {
                        dataSets.Append(manager);
                    }
                }
            }
            return dataSets;
        }

        public virtual void SetConflictDelegateForManagedDataSet(ISyncConflictResolutionDelegate conflictDelegate, otString managedDataSet)
        {
            if (managedDataSet != null)
            {
                lock (mLock)
                {
                    var dataSets = mRegisteredSyncableDataSets.GetAliveObjects();
                    int numManagedDataObjects = dataSets.Length();
                    for (int i = 0; i < numManagedDataObjects; ++i)
                    {
                        otManagedDataManager manager = dataSets.GetAt(i) as otManagedDataManager;
                        // Only the first alive set whose name matches receives the delegate, and
                        // the method returns at that point; a name that matches no set changes
                        // nothing.
                        if (managedDataSet.Equals(manager.GetManagedDataSetName(), true))
                        {
                            manager.SetConflictDelegate(conflictDelegate);
                            return;
                        }
                    }
                }
            }
        }

        override public void HandleNotification(otObject sender, string notificationName, otObject notificationData)
        {
            // Finish notifications carry the data set as their payload, and its sync client is
            // what HandleSyncFinished matches by name.
            if (sender != this && notificationName == "SyncQueueFinishedSyncForManagedDataSet")
            {
                otManagedDataManager dSet = notificationData as otManagedDataManager;
                if (dSet != null)
                {
                    otGenericSyncClient syncClient = dSet.GetSyncClient();
                    HandleSyncFinished(syncClient);
                }
            }
            else if (sender != null && sender != this && notificationName == "ManagedDataSyncClientStartedNewSync")
            {
                if (sender is otGenericSyncClient)
                {
                    bool startedAnEntireSyncSet = false;
                    lock (mLock)
                    {
                        // The first client to start while no set is in progress opens a new sync
                        // set and resets progress; each later client only adds to the running
                        // count.
                        if (!mSyncSetInProgress)
                        {
                            mSyncSetInProgress = true;
                            mMaxSyncing = mSyncQueueService.GetTotalManagedDataSyncing(true);
                            mPercentDone = 0;
                            mPercents.Clear();
                            startedAnEntireSyncSet = true;
                        }
                        // Each increment here is paired with the decrement in HandleSyncFinished,
                        // and WasLastSyncSuccessful reports false until they balance.
                        ++mTotalSyncing;
                    }
                    if (startedAnEntireSyncSet)
                    {
                        // Posted once per set, after mLock is released, and through the delayed
                        // variant of the notification call.
                        otNotificationCenter.Instance().PostNotificationDelayed(this, "SyncManagerStartedNewSync");
                    }
                }
            }
            else if (notificationName == "SyncServerStatusUpdate")
            {
                otSyncServerStatusMessage message = notificationData as otSyncServerStatusMessage;
                HandleSyncServerStatusUpdate(message);
            }
            else if (notificationName == "SettingsChangeEvent" && notificationData != null)
            {
                otInt64 dataInt = notificationData as otInt64;
                if (dataInt != null)
                {
                    int changedId = (int)dataInt.GetValue();
                    // Only changes to the auto-sync or wifi-only settings can change whether
                    // background sync is allowed, so only those re-run the queueing check.
                    if (changedId == (int)otReaderSettings.ReadWriteBool.AUTO_SYNC_ENABLED ||
                        changedId == (int)otReaderSettings.ReadWriteBool.ONLY_SYNC_OVER_WIFI)
                    {
                        Instance().QueueDataForSyncIfNeeded();
                    }
                }
            }
        }

        /// <summary>
        /// The mPaused check makes repeated calls harmless. A manual sync is cancelled without
        /// allowing one more batch. The queue is flushed only when the caller allows it and the
        /// network is available; otherwise the queue gets Pause(false), where PauseAndWait passes
        /// true.
        /// </summary>
        public virtual void Pause(bool allowFlush, int millisecondTimeoutForFlush)
        {
            lock (mLock)
            {
                if (!mPaused)
                {
                    if (mManualSyncInProgress)
                    {
                        CancelSyncsRequested(false);
                    }

                    if (allowFlush &&
                        otDevice.Instance().CurrentNetworkAvailability() ==
                        otNetworkAvailability.AVAILABLE)
                    {
                        mSyncQueueService.Flush(true, millisecondTimeoutForFlush);
                    }
                    else
                    {
                        mSyncQueueService.Pause(false);
                    }

                    // Status updates are paused in both branches, so no server status message can
                    // queue new work while the manager is paused.
                    mStatusService.PauseStatusUpdates();
                    mPaused = true;
                }
            }
        }

        public virtual void PauseAndWait()
        {
            lock (mLock)
            {
                if (!mPaused)
                {
                    if (mManualSyncInProgress)
                    {
                        CancelSyncsRequested(false);
                    }

                    // Unlike Pause, this never flushes the queue and always passes true to the
                    // queue's Pause.
                    mSyncQueueService.Pause(true);
                    mStatusService.PauseStatusUpdates();
                    mPaused = true;
                }
            }
        }

        public virtual void Resume(bool dropQueued)
        {
            lock (mLock)
            {
                if (mPaused)
                {
                    // dropQueued is passed straight to the queue service, which decides what
                    // happens to work queued before the pause.
                    mSyncQueueService.Resume(dropQueued);
                    mStatusService.ResumeStatusUpdates();
                    mPaused = false;
                }
            }
        }

        /// <summary>
        /// Count of clients that started in the current sync set and have not finished yet; it is
        /// changed only under mLock.
        /// </summary>
        private int mTotalSyncing;
        /// <summary>
        /// True from the first client start until the whole set finishes; while it is true, further
        /// starts do not reset progress.
        /// </summary>
        private bool mSyncSetInProgress;
        /// <summary>
        /// Maps each reporting sender to its latest percent; it is cleared when a new set starts
        /// and at the start of a full sync pass.
        /// </summary>
        private otDictionary mPercents;
        private int mMaxSyncing;
        /// <summary>
        /// Registered managed data sets, read only through GetAliveObjects.
        /// </summary>
        private otWeakReferenceArray mRegisteredSyncableDataSets;
        private otSyncServerStatusService mStatusService;
        private otSyncQueue mSyncQueueService;
        private bool mManualSyncInProgress;
        /// <summary>
        /// Last successful status ping time, mirrored in reader settings and read under mLock.
        /// </summary>
        private long mLastPingSuccessTimestamp;
        /// <summary>
        /// The single lock for the shared state in this class; nested use from the same thread is
        /// allowed because the lock statement is reentrant.
        /// </summary>
        private otThreadMutex mLock;
        private double mPercentDone;
        /// <summary>
        /// Prevents Pause and PauseAndWait from acting twice, and tells ResumeAsync whether to
        /// resume or to start the loops.
        /// </summary>
        private bool mPaused;
        /// <summary>
        /// The allowed value seen by the last QueueDataForSyncIfNeeded call, used to detect the
        /// change from disallowed to allowed.
        /// </summary>
        private bool mPrevSyncAllowed;
    }

}
