using core.talleVia.logging;
using core.talleVia.util;
using core.talleVia.types;
using core.talleVia.prideDexs;

namespace core.talleVia.thread
{
	/// <summary>
	///		The purpose of this class is to queue up a series of tasks to occur serially.  It will put the tasks
	///		into a queue, and they will run one after the other, in the same order they were put in the queue.
	///		
	///		An example of this being used is at startup.  It is important that the service syncronization tasks
	///		run to completion, in order.  In that case, this will hold the WS request service and then the AVC
	///		service and then the CalendarLogic calculation
	/// </summary>
	internal class otSerialTaskController : otObject, ITaskFinishedHandler
    {

	    #region ### lifecycle and data ###
		/// <summary>
		/// Runs at most one task at a time. mTaskRunner is null exactly when no queued task is in
		/// progress.
		/// </summary>
		public otSerialTaskController()
		{
		    mQueue = new otMutableArray<otObject>();
		    mQueueLock = new otThreadMutex();
		    mTaskRunner = null;
		}
		#endregion
	
		#region ### functions ###

		/// <summary>
		/// Adding a task does not start it. Call StartQueuedTasks to begin.
		/// </summary>
		public virtual void EnqueueTask(ITask task)
		{
			lock (mQueueLock) {
				mQueue.Append(task as otObject);
			}
		}


		public virtual void EnqueueTasks(otArray<otObject> tasks)
		{
			lock (mQueueLock) {
				mQueue.AppendArrayContents(tasks);
			}
		}


		/// <summary>
		/// Does nothing if a task is already running or the queue is empty. An entry that is not an
		/// ITask is removed from the queue without starting anything, and the next one is not tried
		/// until this is called again.
		/// </summary>
		public virtual void StartQueuedTasks()
		{
			lock (mQueueLock) {
				if ((mQueue.Length() > 0) && (mTaskRunner == null)) {
	                ITask newTask = mQueue.GetFirst() as ITask;
					if(newTask != null){
		                mTaskRunner = otTaskRunner.StartNew(newTask, true, false, this);
					}
					mQueue.RemoveFirst();
				}
			}
		}
		    
            

		public virtual otArray<otObject> GetQueuedTasks()
		{
			otArray<otObject> toReturn = null;

			lock (mQueueLock) {
				toReturn = mQueue.CopyToArray<otObject>();
			}

			return toReturn;
		}

	    /// <summary>
	    /// The runner is cleared before the next task starts. Without this, StartQueuedTasks would
	    /// see a runner still in progress and stop the chain.
	    /// </summary>
	    public virtual void HandleTaskFinished(ITask task, int result) {
			lock (mQueueLock) {
				mTaskRunner = null;
			}

			StartQueuedTasks();
    	}


		/// <summary>
		/// Reads mTaskRunner outside the lock so the wait does not block the finish handler. The
		/// queue is cleared only after the wait, so tasks queued in the meantime are also dropped.
		/// </summary>
		public virtual void CancelAllAndWait(int timeout)
		{
			if(mTaskRunner != null){
				mTaskRunner.RequestCancelAndWait(timeout);
			}
			lock (mQueueLock) {
				mQueue.Clear();
			}
		}


		/// <summary>
		/// Cancelling a task does not trigger its finish handler, so mTaskRunner is cleared here. Later
		/// StartQueuedTasks calls can then start new tasks.
		/// </summary>
		public virtual void CancelAll()
		{
			lock (mQueueLock) {
				if (mTaskRunner != null) {
					mTaskRunner.RequestCancel();
					mTaskRunner = null;
				}
				mQueue.Clear();
			}
		}
		#endregion

    #region ### member vars ###

	    otTaskRunner mTaskRunner;
		otThreadMutex mQueueLock;
		otMutableArray<otObject> mQueue;
	#endregion

	}
}
