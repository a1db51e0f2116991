using core.talleVia.util;
using core.talleVia.prideDexs;

namespace core.talleVia.thread
{
	/// <summary>
	///		This class synchronizes the kicking off of parallel tasks.  You add tasks
	///		to this controller and it kicks them off.  Note that it kicks them off within
	///		an agressiveness limit (see SetMaxConcurrent), so that if you
	///		kick off a few hundred tasks at the same time, they will start out some small
	///		number simultaneously, and then start to kick off more as the previous tasks
	///		finish, one after the other.  The goal of this is to on the one hand maximize
	///		the benefit of parallelism, while on the other hand avoiding starting too many
	///		threads at the same time.  This agressiveness level effectively can be though of
	///		as the width of the pipe that is used to send tasks through the system.  You send
	///		a few hundred tasks through the pipe, but the pipe is throttled down to only
	///		allow a few to start at the same time (though as soon as one ends, another is
	///		ready to take its place.
	/// </summary>
	internal class otParallelTaskController : otObject, ITaskFinishedHandler
    {
		#region ### lifecycle and class data ###
		/// <summary>
		/// mMaxConcurrent starts at -1, which means there is no limit, so every task added starts
		/// at once until SetMaxConcurrent is called.
		/// </summary>
		public otParallelTaskController()
		{
		    mTasks = new otDictionary();
		    mTasksLock = new otThreadMutex();
		    mMaxConcurrent = -1;
		    mRunningTasks = new otMutableArray<ITask>();
		    mWaitingTasks = new otMutableArray<ITask>();
		    mExternalHandler = null;
		}
		#endregion

		#region ### static helper functions ###
		/// <summary>
		/// Blocks the caller, checking every DEFAULT_WAIT_FREQ ms, until every task has finished.
		/// The controller is private to this call, so a cancel from outside cannot empty it.
		/// </summary>
		public static void WaitAll(otArray<ITask> tasks)
		{
			if (tasks == null || tasks.Length() == 0) {
				return;
			}

			otParallelTaskController controller = new otParallelTaskController();
			controller.AddTasks (tasks);

			bool done = false;
			while (!done) {
				// can't do a delay while holding a lock
				lock (controller.mTasksLock) {
					// mTasks holds only started tasks. A task that has been queued but not started
					// does not count here, so the loop relies on _tryStartTask moving everything
					// out of the waiting list.
					if (controller.mTasks.GetNumberOfKeys () == 0) {
						done = true;
					}
				}

				if (!done) {
					otThread.Sleep (DEFAULT_WAIT_FREQ);
				}
			}
			controller = null;
		}
		#endregion

	    #region ### add and remove tasks from parallel task controller ###

		/// <summary>
		/// The task is queued first and then started at once if the concurrency limit allows it.
		/// </summary>
		public virtual void AddTask(ITask task)
		{
			lock (mTasksLock) {
				mWaitingTasks.Append (task);

				_tryStartTask ();
			}
		}

		public virtual void AddTasks(otArray<ITask> tasks)
		{
			lock (mTasksLock) {
				for (int i = 0, count = tasks.Length(); i < count; i++) {
					mWaitingTasks.Append (tasks.GetAt (i));
				}

				_tryStartTask ();
			}
		}

        /// <summary>
        /// The external handler runs before the lock is taken, so it is called on the task's thread
        /// while the next waiting task has not started yet.
        /// </summary>
        public virtual void HandleTaskFinished(ITask task, int result) 
		{
            if (mExternalHandler != null) {
                mExternalHandler.HandleTaskFinished(task, result);
            }

            lock (mTasksLock) {
	            // Removing the finished task frees a slot, so _tryStartTask can start the next
	            // waiting task.
	            mTasks.RemoveValueForKey(task as otObject);

				mRunningTasks.Remove (task);
				_tryStartTask ();
            }
      	}

		/// <summary>
		/// Running tasks are only asked to cancel, not waited for. The lists are cleared at once,
		/// so no queued task starts after this call.
		/// </summary>
		public virtual void CancelAll()
		{
			lock (mTasksLock) {
				// tasks running
				for(int i = 0, count = mRunningTasks.Length(); i < count; i++) {
					ITask task = mRunningTasks.GetAt(i);
					otTaskRunner runner = mTasks.GetValueForKey(task as otObject) as otTaskRunner;

					if (runner != null) {
						runner.RequestCancel();
					}
				}
				// The runners stay in mTasks until each one reports it has finished. A runner that
				// was cancelled normally never reports a finish, so it is not removed from there.
				mRunningTasks.Clear();


				// tasks not yet started
				for(int i = 0, count = mWaitingTasks.Length(); i < count; i++) {
					ITask task = mWaitingTasks.GetAt(i);
					mTasks.RemoveValueForKey(task as otObject);
				}
				mWaitingTasks.Clear();
			}
		}
	    #endregion

		#region ### set/get functions ###
		/// <summary>
		/// A negative value means no limit. Raising the limit starts waiting tasks right away.
		/// Lowering it does not stop tasks that are already running.
		/// </summary>
		public virtual void SetMaxConcurrent(int max)
		{
			lock (mTasksLock) {
				mMaxConcurrent = max;
				_tryStartTask ();
			}
		}
        

		public virtual int GetMaxConcurrent()
		{
			return mMaxConcurrent;
		}


        public virtual void SetExternalHandler(ITaskFinishedHandler handler)
        {
            mExternalHandler = handler;
        }
		#endregion

		#region ### private helper functions ###
		/// <summary>
		/// Callers already hold mTasksLock. The monitor is re-entrant, so taking it again here
		/// cannot deadlock.
		/// </summary>
		private void _tryStartTask()
		{
			lock (mTasksLock) {
				// Tasks start in FIFO order. For example, with a limit of 2, three running tasks
				// and four waiting, nothing starts until the running count drops below 2.
				while ((mMaxConcurrent < 0 || mRunningTasks.Length () < mMaxConcurrent) &&
					mWaitingTasks.Length () > 0) {
					// start the next task
					ITask taskToStart = mWaitingTasks.GetAt (0);

					// The runner is not long-running. This controller is its finish handler, so
					// each completion can start the next task.
					otTaskRunner runner = otTaskRunner.StartNew (taskToStart, true, false, this);
					otObject taskObj = taskToStart as otObject;

					mTasks.SetValueForKey (taskObj, runner);
					mRunningTasks.Append (taskToStart);
					mWaitingTasks.RemoveAt (0);
				}
            }
        }
		#endregion	

		#region ### member vars ###

		/// <summary>
		/// Polling interval in milliseconds for WaitAll.
		/// </summary>
		private const int DEFAULT_WAIT_FREQ = 50;

	    otThreadMutex mTasksLock;
        otDictionary mTasks;
        int mMaxConcurrent;
        otMutableArray<ITask> mRunningTasks;
        otMutableArray<ITask> mWaitingTasks;
        ITaskFinishedHandler mExternalHandler;
		#endregion
    }
}
