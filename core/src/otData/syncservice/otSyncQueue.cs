using System;

using core.talleVia.util;
using core.talleVia.thread;
using core.otData.managedData;
using core.talleVia.device;
using core.talleVia.application;

namespace core.otData.syncservice
{
	//----------------------------------------------------------------------------
	// otSyncQueue class
	//----------------------------------------------------------------------------
	/// <summary>
	/// <para>
	/// otSyncQueue is a class that is used internally by the otSyncManager class.  You will never need to interact with this class 
	/// directly.  Its only purpose is to provide an atomic queue that the otSyncManager class uses to queue otManagedDataSet 
	/// objects that need to be synchronized.
	/// </para>
	/// 
	/// <para>
	/// otSyncQueue extends otServiceTask so that it doesn't tie up the main thread with the frequent checks for network 
	/// availability, and other synchronization events.  The primary goal of this class is to keep track of which otManagedDataSet 
	/// objects need to be synchronized, and do all the work of making sure they are synchronized when the time is right.
	/// </para>
	/// </summary>
	internal class otSyncQueue : otServiceTask
	{
		/// <summary>
		/// Times in milliseconds.
		/// </summary>
		private static int SYNC_QUEUE_SLEEP_INTERVAL = 160;
		private static int SYNC_QUEUE_PUSH_INTERVAL = 5120;
		
		protected bool mFlushRequested;
		protected otMutableArray<otManagedDataManager> mQueued;
		protected otMutableArray<otManagedDataManager> mQueuedWhilePaused;
		protected otMutableArray<otManagedDataManager> mSyncing;
		
		private void convHelper()
		{
		}
		
		public otSyncQueue()
			:
			base()
		{
			mQueued = new otMutableArray<otManagedDataManager>();
			mSyncing = new otMutableArray<otManagedDataManager>();
			mFlushRequested = false;
			mQueuedWhilePaused = null;
			setServiceSyncronizerPriority(0);
		}

		public virtual bool IsEmpty()
		{
			bool empty = true;
			lock (mLock)
			{
				empty = (mQueued.Length() == 0);
			}
			return empty;
		}

		/// <summary>
		/// The loop only runs while items are queued, or to notice a cancel request.
		/// </summary>
		protected override bool canContinue()
		{
			return base.canContinue() && (mQueued.Length() > 0 || mCancelationToken.CancelRequested());
		}

		//! Loops when there is something in the queue, attempts to sync the managed data objects
		protected override void _doServiceLoop()
		{
			bool tevMainSyncServiceTaskLooped = false;
			
			while (!mCancelationToken.CancelRequested())
			{
				// Consider sleeping the thread if not looping through right away
				if (tevMainSyncServiceTaskLooped)
				{
					try
					{
						lock (mServiceLoopBeginCondition)
						{
							System.Threading.Monitor.Wait(mServiceLoopBeginCondition, 1000);
						}
					}
					catch
					{
					}
				}
				
				try
				{
					lock (mServiceLoopBeginCondition)
					{
						while (!canContinue())
						{
							System.Threading.Monitor.Wait(mServiceLoopBeginCondition);
						}
					}
				}
				catch
				{
				}
				
				beginServicing();
				if (!mCancelationToken.CancelRequested())
				{
					if (otDevice.Instance().CurrentNetworkAvailability() == otNetworkAvailability.AVAILABLE)
					{
						// Nothing new starts while the manager reports a sync in progress.
						if (!otSyncManager.Instance().SyncInProgress())
						{
							int syncingCount = 0;
							lock (mLock)
							{
								// Loop from the end to get the most recently added managed data system first (normally the user data)
								for (int j = mQueued.Length() - 1; j >= 0; j--)
								{
									otManagedDataManager mds = mQueued.GetAt(j);
									if (mds != null)
									{
										// Without a flush only one data set starts per pass; a
										// flush starts every queued set not already syncing and
										// puts it in batch mode.
										if ((mFlushRequested && !mds.SyncInProgress()) ||
											mds.ShouldSyncNow())
										{
											if (mds.GetSyncServiceTask() != null)
											{
												mds.GetSyncServiceTask().SetNextSyncBatchMode(mFlushRequested);
											}
											mds.SyncInBackgroundThread(true);
											mSyncing.Append(mds);
											// Removing while looping backwards is fine: only lower
											// indexes remain to visit.
											mQueued.Remove(mds);
											if (!mFlushRequested)
											{
												break;
											}
										}
									}
								}
								syncingCount = mSyncing.Length();
							}
							otManagedDataManager mdsInProgress = null;
							lock (mLock)
							{
								if (mSyncing.Length() > 0)
								{
									mdsInProgress = mSyncing.GetFirst();
								}
							}
							while (mdsInProgress != null)
							{
								// Called outside mLock so AddToQueue, Pause and Flush are not
								// blocked for the length of a sync.
								mdsInProgress.BlockWhileSyncInProgress(0);
								otManagedDataManager finished = mdsInProgress;
								lock (mLock)
								{
									// A set that finishes while paused is put on the paused list
									// so it runs again after Resume.
									if (mQueuedWhilePaused != null)
									{
										mQueuedWhilePaused.Append(mdsInProgress);
									}
									mSyncing.Remove(mdsInProgress);
									if (mSyncing.Length() > 0)
									{
										mdsInProgress = null;
										mdsInProgress = mSyncing.GetFirst();
									}
									else
									{
										mdsInProgress = null;
									}
								}
								// Posted outside mLock: the sync manager handles it under its own lock, which it
								// holds while it calls AddToQueue.
								otNotificationCenter.Instance().PostNotification(this, "SyncQueueFinishedSyncForManagedDataSet", finished);
							}
							mdsInProgress = null;
							lock (mLock)
							{
								// A flush ends only when the queue is fully drained; otherwise the
								// next pass keeps batch mode on.
								if (mFlushRequested && mQueued.Length() == 0)
								{
									mFlushRequested = false;
								}
							}
							// If anything was started, the next pass runs at once without the
							// one-second wait.
							tevMainSyncServiceTaskLooped = (syncingCount == 0);
						}
					}
					else
					{
						tevMainSyncServiceTaskLooped = true;
					}
				}
				endServicing();
				lock (mServiceLoopDoneCondition)
				{
					System.Threading.Monitor.PulseAll(mServiceLoopDoneCondition);
				}
			}
		}
		
		/// <summary>
		/// Returns whether there were queued items when the flush began, not whether they finished.
		/// A flush already in progress or a stopped task returns false straight away.
		/// </summary>
		public virtual bool Flush(bool andPauseWhenDone, int timeoutInMilliseconds)
		{
			bool itemsFlushed = false;
			if (IsRunning() && !mFlushRequested)
			{
				// First set the desired conditions
				lock (mLock)
				{
					mFlushRequested = true;
					if (andPauseWhenDone)
					{
						// Pause sees mFlushRequested already set, so current work is not moved or
						// stopped; only later additions are held back.
						Pause(false);
					}
					
					// Now we can check the conditions we want to see so we know if to wait
					itemsFlushed = mQueued.Length() > 0;
					
					// Have all syncing tasks enter batch mode
					int totalBeingSynced = mSyncing.Length();
					for (int i = 0; i < totalBeingSynced; i++)
					{
						otManagedDataManager manager = mSyncing.GetAt(i);
						if (manager != null && manager.GetSyncServiceTask() != null)
						{
							manager.GetSyncServiceTask().SetNextSyncBatchMode(true);
						}
					}
				}
				
				// Wait till we are finished
				try
				{
					lock (mServiceLoopDoneCondition)
					{
						// Make sure that the _doServiceLoop didn't finish (i.e. no network, or other reasons) 
						// If it did, then we need to return that we cannot reliably guarantee a subsequent 
						// worst case scenario execution of this function (flush) will return new data because
						// there is no guarentee the _doServiceLoop ever completes again
						bool timedOut = false;
						while (mQueued.Length() != 0 && !mCancelationToken.CancelRequested() &&
							   !timedOut)
						{
							// Each wake from a finished pass restarts the timeout, so the total
							// wait can be longer than timeoutInMilliseconds.
							timedOut = !System.Threading.Monitor.Wait(mServiceLoopDoneCondition, timeoutInMilliseconds);
						}
					}
				}
				catch
				{
				}
				if (mQueued.Length() == 0)
				{
					mFlushRequested = false;
				}
			}
			return itemsFlushed;
		}


		public virtual void AddToQueue(otManagedDataManager dataSet)
		{
			lock (mLock)
			{
				// A data set already syncing or queued is not added again.
				if (dataSet != null && !mSyncing.ContainsInstance(dataSet) && !mQueued.ContainsInstance(dataSet))
				{
					// While paused, new sets wait aside and the loop is not woken.
					if (mQueuedWhilePaused != null)
					{
						mQueuedWhilePaused.AddUniqueInstance(dataSet);
					}
					else
					{
						mQueued.AddUniqueInstance(dataSet);
						lock (mServiceLoopBeginCondition)
						{
							System.Threading.Monitor.PulseAll(mServiceLoopBeginCondition);
						}
					}
				}
			}
		}
		
		public override String TaskName()
		{
			return "com.ralvolia.biblestudy.syncManager.syncQueue";
		}
		
		/// <summary>
		/// Stops and removes at most one data set for the client, checking the queue first, then
		/// active syncs, then the paused list.
		/// </summary>
		public virtual bool StopSyncForSyncClient(otGenericSyncClient client)
		{
			bool found = false;
			otManagedDataSyncService task = null;
			lock (mLock)
			{
				// First fast remove all corresponding items in the queued
				for (int i = mQueued.Length() - 1; !found && i >= 0; i--)
				{
					otManagedDataManager manager = mQueued.GetAt(i);
					if (manager != null && manager.GetSyncClient() != null && manager.GetSyncClient() == client)
					{
						task = manager.GetSyncServiceTask();
						if (task != null)
						{
							task.StopSync();
							mQueued.RemoveAt(i);
							found = true;
						}
					}
				}
				int tot = mSyncing.Length();
				for (int i = 0; !found && i < tot; i++)
				{
					otManagedDataManager manager = mSyncing.GetAt(i);
					if (manager != null && manager.GetSyncClient() != null && manager.GetSyncClient() == client)
					{
						task = manager.GetSyncServiceTask();
						if (task != null)
						{
							task.StopSync();
							mSyncing.RemoveAt(i);
							found = true;
						}
					}
				}
				
				// Third remove items from the paused queue
				if (mQueuedWhilePaused != null)
				{
					for (int i = mQueuedWhilePaused.Length() - 1; !found && i >= 0; i--)
					{
						otManagedDataManager manager = mQueuedWhilePaused.GetAt(i);
						if (manager != null && manager.GetSyncClient() != null && manager.GetSyncClient() == client)
						{
							task = manager.GetSyncServiceTask();
							if (task != null)
							{
								task.StopSync();
								mQueuedWhilePaused.RemoveAt(i);
								found = true;
							}
						}
					}
				}
			}
			return found;
		}
		
		/// <summary>
		/// Calling again while paused does nothing. While flushing, only new additions are held;
		/// queued and active syncs go on.
		/// </summary>
		public virtual void Pause(bool blockTillPaused)
		{
			lock (mLock)
			{
				if (mQueuedWhilePaused == null)
				{
					mQueuedWhilePaused = new otMutableArray<otManagedDataManager>();
					if (!mFlushRequested)
					{
						mQueuedWhilePaused.AppendArrayContents(mQueued);
						mQueued.Clear();
						int tot = mSyncing.Length();
						for (int i = tot - 1; i >= 0; i--)
						{
							otManagedDataManager manager = mSyncing.GetAt(i);
							if (manager != null)
							{
								manager.StopCurrentSyncInProgress(false);
							}
						}
						if (blockTillPaused)
						{
							// Blocking here holds mLock, so AddToQueue and the service loop's
							// bookkeeping wait until these syncs stop.
							for (int i = tot - 1; i >= 0; i--)
							{
								otManagedDataManager manager = mSyncing.GetAt(i);
								if (manager != null)
								{
									manager.BlockWhileSyncInProgress(0);
								}
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// With dropEnqueued, both the paused items and the current queue are dropped.
		/// </summary>
		public virtual void Resume(bool dropEnqueued)
		{
			bool itemsAdded = false;
			lock (mLock)
			{
				if (mQueuedWhilePaused != null)
				{
					if (dropEnqueued)
					{
						// do nothing with the mQueuedWhilePaused, simply clear it, also
						// clear out the current queue.
						mQueued.Clear();
					}
					else
					{
						// Move all the new items in mQueuedWhilePaused to the main mQueued list
						// and clear out mQueuedWhilePaused
						int tot = mQueuedWhilePaused.Length();
						for (int i = 0; i < tot; i++)
						{
							otManagedDataManager manager = mQueuedWhilePaused.GetAt(i);
							if (manager != null)
							{
								mQueued.Append(manager);
								itemsAdded = true;
							}
						}
					}
				}
				mQueuedWhilePaused = null;
			}
			if (itemsAdded)
			{
				lock (mServiceLoopBeginCondition)
				{
					System.Threading.Monitor.PulseAll(mServiceLoopBeginCondition);
				}
			}
		}
		
		public virtual int GetTotalManagedDataSyncing(bool countQueued)
		{
			// Read outside mLock, so it can be out of date with respect to the queued count.
			int total = mSyncing.Length();
			lock (mLock)
			{
				if (countQueued)
				{
					int queuedTot = mQueued.Length();
					for (int i = 0; i < queuedTot; i++)
					{
						otManagedDataManager mds = mQueued.GetAt(i);
						if (mds != null && mds.ShouldSyncNow())
						{
							total++;
						}
					}
				}
			}
			return total;
		}

		public virtual int GetTotalManagedDataQueuedForSync(bool onlyCountShouldSync)
		{
			int total = 0;
			lock (mLock)
			{
				total = mQueued.Length();
				if (onlyCountShouldSync)
				{
					int queuedTot = mQueued.Length();
					for (int i = 0; i < queuedTot; i++)
					{
						otManagedDataManager mds = mQueued.GetAt(i);
						if (mds == null || !mds.ShouldSyncNow())
						{
							total--;
						}
					}
				}
			}
			return total;
		}

		/// <summary>
		/// Stops active syncs and empties every list; pause state stays as it is.
		/// </summary>
		public virtual void CancelSyncsInProgress(bool allowOneMoreBatch)
		{
			lock (mLock)
			{
				int tot = mSyncing.Length();
				for (int i = 0; i < tot; i++)
				{
					otManagedDataManager manager = mSyncing.GetAt(i);
					if (manager != null)
					{
						manager.StopCurrentSyncInProgress(allowOneMoreBatch);
					}
				}
				mSyncing.Clear();
				mQueued.Clear();
				if (mQueuedWhilePaused != null)
				{
					mQueuedWhilePaused.Clear();
				}
			}
		}
	}
}
