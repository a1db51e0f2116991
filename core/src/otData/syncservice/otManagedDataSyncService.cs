/*
 * Runs a background service task that performs a database sync pass each time StartSync arms it,
 * then goes back to waiting. The service loop prepares the sync client and server once, then
 * blocks on the begin condition until sync is allowed or cancellation is requested. It syncs
 * repeatedly until the result is no longer partial, then clears mSyncAllowed and pulses the done
 * condition. Callers use that flag and condition to tell whether a pass is running and to block
 * until it ends. A per-pass cancel token, guarded by mLock, lets StopSync abort only a pass that
 * is in progress.
 */
using System;
using core.talleVia.storage;
using core.talleVia.thread;
using  core.otData.managedData;
using core.talleVia.settings;
using System.Threading;

namespace core.otData.syncservice
{
	internal class otManagedDataSyncService : otServiceTask
	{
		private otGenericSyncClient mSyncClient;
		private otGenericSyncServer mSyncServer;
		private core.talleVia.types.otString mDatabaseName;
		private ISyncConflictResolutionDelegate mConflictDelegate;
		private IDirectSyncListener mDirectSyncListener;
		private otCancelationToken mSyncCancelToken;
		private bool mSingleBatchMode;
		/// <summary>
		/// Set true by StartSync and cleared at the end of each pass, so it reads true from the
		/// request until that pass finishes.
		/// </summary>
		private bool mSyncAllowed;

		private void convHelper()
		{
		}

		public otManagedDataSyncService(core.talleVia.types.otString databaseName)
		{
			mDatabaseName = core.talleVia.types.otString.CreateString(databaseName);
			mSyncClient = null;
			mSyncServer = null;
			mConflictDelegate = null;
			mSyncCancelToken = null;
			mDirectSyncListener = null;
			mSyncAllowed = false;
			setServiceSyncronizerPriority(0);
		}

		private void initSyncClient()
		{
			// A missing id or the id "0" counts as no customer yet.
			core.talleVia.types.otString custID = core.talleVia.types.otString.StringWithInteger(otPasswordManager.Instance().GetRalvoLiaCustomerId(false));
			if (custID == null || custID.Equals("0", true))
			{
				// if no valid cust id yet, then create the additional datastore for this cust
				otGenericSyncServer tmpSyncServer = new core.otData.syncservice.otGenericSyncServer(mDatabaseName);
				// A temporary server is used only to verify the customer's data store; the id is
				// then read again.
				otManagedDataPersistentStoreCoordinator.Instance().VerifyCustomerPersistentDataStore(tmpSyncServer);
				tmpSyncServer = null;
				custID = core.talleVia.types.otString.StringWithInteger(otPasswordManager.Instance().GetRalvoLiaCustomerId(false));
			}
			// If there is still no valid id or database name, mSyncClient stays null and each pass
			// only calls begin/endServicing.
			if (mDatabaseName != null && (custID != null && !custID.Equals("0", true)))
			{
				mSyncClient = new otGenericSyncClient();
				string platDatabaseName = mDatabaseName.ToPlatformString();
				// For a database named "notes" the path is "notes/notes.sqlite" inside the current
				// customer's data store.
				core.talleVia.types.otString dbFilepath = core.talleVia.types.otString.StringWithFormat("%1$@/%2$@.sqlite", platDatabaseName, platDatabaseName);
				IStorageFile dbFile = otManagedDataPersistentStoreCoordinator.Instance().GetDatastoreForCurrentCustomer().CreateFile(dbFilepath.ToPlatformString(), deprecated.dortaRia.common.otEnum.CreationOptions.CreationOptionOpenIfExists);
				mSyncClient.OpenDB(dbFile, 0);
				mSyncServer = new otGenericSyncServer(mDatabaseName);
				dbFile = null;
			}
		}

		protected override bool canContinue()
		{
			// Cancellation also satisfies this, so a cancelled service never waits for StartSync.
			return (base.canContinue() && mSyncAllowed) || mCancelationToken.CancelRequested();
		}

		protected override void _doServiceLoop()
		{
			initSyncClient();

			// This event loop assumes only one event listener, but could easily be expanded to handle multiple event listeners.
			while (!mCancelationToken.CancelRequested())
			{
				try
				{
					lock (mServiceLoopBeginCondition)
					{
						while (!canContinue())
							System.Threading.Monitor.Wait(mServiceLoopBeginCondition);
					}
				}
				catch (Exception e)
				{
				}

				beginServicing();

				if (mSyncClient != null && !mCancelationToken.CancelRequested())
				{
					lock (mLock)
					{
						// A fresh token for each pass, so a cancel from an earlier pass cannot
						// stop this one.
						mSyncCancelToken = new otCancelationToken();
					}
					// The delegate and listener are attached only for the length of the pass, so
					// changes made between passes take effect on the next one.
					mSyncClient.SetConflictResolutionDelegate(mConflictDelegate);
					mSyncClient.AddDirectSyncListener(mDirectSyncListener);
					bool syncResult = false;
					do
					{
						mSyncClient.ClearErrorCode();
						// clear the single batch mode to ensure full sync for this single pass
						mSingleBatchMode = false;
						mSyncClient.SetNextSyncBatchMode(mSingleBatchMode);
						syncResult = mSyncClient.SyncWithServer(mSyncServer, mSyncCancelToken);
						// loop ensures single batch won't break the resulting behavior we're trying to achieve
					} while (syncResult && !mCancelationToken.CancelRequested() && mSyncClient.WasLastSyncPartial() && !mSingleBatchMode);
					mSyncClient.SetConflictResolutionDelegate(null);
					mSyncClient.RemoveDirectSyncListener(mDirectSyncListener);
					lock (mLock)
					{
						// Between passes the token is null, so StopSync does nothing.
						mSyncCancelToken = null;
					}
				}

				endServicing();

				// broadcast event listener release to continue execution, then return to waiting for next event listener callback
				lock (mServiceLoopDoneCondition)
				{
					// Clearing the flag under the done condition before pulsing wakes
					// BlockWhileSyncInProgress callers.
					mSyncAllowed = false;
					Monitor.PulseAll(mServiceLoopDoneCondition);
				}
			}
		}

		public virtual bool SyncInProgress()
		{
			return mSyncAllowed;
		}

		public virtual void SetNextSyncBatchMode(bool singleBatchEnabled)
		{
			lock (mLock)
			{
				mSingleBatchMode = singleBatchEnabled;
				if (mSyncClient != null)
				{
					mSyncClient.SetNextSyncBatchMode(mSingleBatchMode);
				}
			}
		}

		public virtual void BlockWhileSyncInProgress(int timeoutInMillis)
		{
			if (timeoutInMillis > 0)
			{
				try
				{
					lock (mServiceLoopDoneCondition)
					{
						bool timedOut = false;
						// Each Wait restarts the full timeout, so the method returns once a single
						// wait of timeoutInMillis passes with no pulse.
						while (mSyncAllowed && !timedOut)
						{
							timedOut = !Monitor.Wait(mServiceLoopDoneCondition, timeoutInMillis);
						}
					}
				}
				catch (Exception e)
				{
				}
			}
			else
			{
				// Zero or a negative timeout waits with no limit.
				try
				{
					lock (mServiceLoopDoneCondition)
					{
						while (mSyncAllowed)
							Monitor.Wait(mServiceLoopDoneCondition);
					}
				}
				catch (Exception e)
				{
				}
			}
		}

		public virtual bool WasLastSyncSuccessful()
		{
			bool result = false;
			if (mSyncClient != null)
			{
				result = mSyncClient.WasLastSyncSuccessful();
			}
			return result;
		}

		public virtual void StartSync(bool forceRestart)
		{
			// StopSyncAndWait(0) waits with no limit for the current pass to end before sync is
			// armed again.
			if (forceRestart)
				StopSyncAndWait(0);

			lock (mServiceLoopBeginCondition)
			{
				mSyncAllowed = true;
				System.Threading.Monitor.PulseAll(mServiceLoopBeginCondition);
			}
		}

		public virtual void StopSync()
		{
			lock (mLock)
			{
				if (mSyncCancelToken != null)
				{
					mSyncCancelToken.RequestCancel();
				}
			}
		}

		public virtual void StopSyncAndWait(int timeoutInMillis)
		{
			lock (mLock)
			{
				if (mSyncCancelToken != null)
				{
					mSyncCancelToken.RequestCancel();
				}
			}
			BlockWhileSyncInProgress(timeoutInMillis);
		}

		public override void RequestCancel()
		{
			base.RequestCancel();
			StopSync();
		}

		public override void RequestCancelAndWait(int timeoutInMillis)
		{
			base.RequestCancel();
			// The base cancel stops the loop after this pass; StopSyncAndWait then aborts the pass
			// and waits.
			StopSyncAndWait(timeoutInMillis);
		}

		public virtual otGenericSyncClient GetSyncClient()
		{
			return mSyncClient;
		}

		public virtual void SetConflictDelegate(ISyncConflictResolutionDelegate conflictDelegate)
		{
			mConflictDelegate = conflictDelegate;
		}

		public virtual void SetDirectSyncListener(IDirectSyncListener listener)
		{
			// Only the old listener is removed here; the new one is added to the client at the
			// start of the next pass.
			if (mDirectSyncListener != null && mSyncClient != null)
			{
				mSyncClient.RemoveDirectSyncListener(mDirectSyncListener);
			}
			mDirectSyncListener = listener;
		}

		public override string TaskName()
		{
			core.talleVia.types.otMutableString str = core.talleVia.types.otMutableString.CreateMutableString("com.ralvolia.biblestudy.backgroundSync");
			if (mDatabaseName != null && mDatabaseName.Length() > 0)
				str.AppendFormat(".%1$@", mDatabaseName.ToPlatformString());
			return str.ToPlatformString();
		}
	}
}
