using System;
using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.types;
using core.talleVia.prideDexs;

namespace core.talleVia.thread
{
    internal class otTaskRunner : otObject
    {
		#region ### lifecycle ###

        /// <summary>
        /// !!! DO NOT CALL THIS UNLESS isLongRunning is TRUE, otherwise use blocking runInBackground(ITask task) !!! 
        /// </summary>
        /// <param name="task"></param>
        /// <param name="ownsTask"></param>
        /// <param name="isLongRunning"></param>
        /// <param name="finishedHandler"></param>
        /// <returns></returns>
        public static otTaskRunner StartNew(ITask task, bool ownsTask, bool isLongRunning, ITaskFinishedHandler finishedHandler) 
        {        
            // Throws otException if the task is null.
            otTaskRunner runner = new otTaskRunner(task, ownsTask);
            if(finishedHandler != null) 
            {
                runner.SetTaskFinishedHandler(finishedHandler);
            }
            // The task starts before the runner is returned. The handler therefore has to be set
            // first, because setting it after the start throws.
            runner.startTask(isLongRunning);
            return runner;
        }


        /// <summary>
        /// No runner or handler is involved, and the token can never be cancelled, so nobody can
        /// stop or track the task.
        /// </summary>
        public static void StartNewAndForget(ITask task)
		{
            System.Threading.Tasks.Task.Run(()=>{
                task.doTask(new otCancelationToken());
            });
        }

        /// <summary>
        /// Runs on a pool thread, not the main thread. A delay of 0 or less runs the task right
        /// away.
        /// </summary>
        public static void PerformTaskOnMainThreadAfterDelay(ITask task, int delayInMilliseconds)
		{
            System.Threading.Tasks.Task.Run(()=>{
                if(delayInMilliseconds > 0){
                    System.Threading.Tasks.Task.Delay(delayInMilliseconds).Wait();
                }
                task.doTask(new otCancelationToken());
            });
        }

        public static void PerformTaskOnMainThread(ITask task)
		{
            System.Threading.Tasks.Task.Run(()=>{
                task.doTask(new otCancelationToken());
            });
        }

        protected otTaskRunner()
        {
            mOwnTask = false;
            mHandler = null;
            mCancelationToken = new otCancelationToken();
            mLock = new otThreadMutex();
            mState = TASK_STATE_NOT_RUN;
        }

        protected otTaskRunner(ITask task, bool ownsTask) : this()
        {
            if(task == null) 
            {
                throw new otException("Task must not be null");
            }

            mTask = task;
            mOwnTask = ownsTask;
        }

        protected otTaskRunner(ITask task) : this(task, true){}
		#endregion

		#region ### functions ###
        /// <summary>
        /// shouldStart allows only one start, so later calls do nothing. LongRunning asks the
        /// scheduler for a separate thread instead of a pool thread.
        /// </summary>
        protected virtual void startTask(bool isLongRunning) 
		{        
            if(shouldStart()) {
                if(isLongRunning) {
					System.Threading.Tasks.Task.Factory.StartNew(_runInBackgroundThread, 
						System.Threading.CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.LongRunning ,
						System.Threading.Tasks.TaskScheduler.Default);
                } else {
					System.Threading.Tasks.Task.Factory.StartNew(_runInBackgroundThread, 
						System.Threading.CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.None ,
						System.Threading.Tasks.TaskScheduler.Default);
                }
            }
        }


        /// <summary>
        /// Only allowed while the state is still NOT_RUN. Throws otException otherwise.
        /// </summary>
        public virtual void SetTaskFinishedHandler(ITaskFinishedHandler finishedHandler) 
		{        
            lock(mLock)
			{
                if(mState != TASK_STATE_NOT_RUN) {
                    throw new otException("Task finishedHandler may only be set before the task is run");
                }

                if(mHandler != finishedHandler) {
                    mHandler = null;
                    mHandler = finishedHandler;
                }
            }
        }
        

        /// <summary>
        /// Only a running task moves to RUNNING_CANCELLED. The token is signalled outside the lock
        /// so its callbacks cannot run while the lock is held.
        /// </summary>
        public virtual void RequestCancel() 
		{
            bool doCancel = false;

            lock(mLock){
                if(mState == TASK_STATE_RUNNING){
                    doCancel = true;
                    mState = TASK_STATE_RUNNING_CANCELLED;
                }
            }

            if(doCancel){
                mCancelationToken.RequestCancel();
            }
        }


        /// <summary>
        /// Wait units are 100 ms each. For example, 250 ms gives 250 / 100 + 1 = 3 units. After the
        /// units run out it stops waiting, whether or not the task has stopped; a timeout of 0
        /// waits until the task stops.
        /// </summary>
        public virtual void RequestCancelAndWait(int timeoutInMS) 
		{
	        int unitTimeout = timeoutInMS / BIG_UNIT_WAIT_IN_MS + 1;

	        RequestCancel();
	        bool done = false;
	        while (!done) {
				lock (mLock) {
					done = mState != TASK_STATE_RUNNING && mState != TASK_STATE_RUNNING_CANCELLED;
				}
	            if (!done) {
	                if (unitTimeout-- > 0 || timeoutInMS == 0) {
						otThread.Sleep (BIG_UNIT_WAIT_IN_MS);
	                } else {
						done = true;
	                }
	            }
	        }          
        }


        /// <summary>
        /// Atomically moves NOT_RUN to RUNNING, so only one caller ever wins.
        /// </summary>
        bool shouldStart() 
		{
            bool toReturn = false;
            lock (mLock) {
                if(mState == TASK_STATE_NOT_RUN) {
                    toReturn = true;
                    mState = TASK_STATE_RUNNING;
                }
            } 
            return toReturn;  
        }

		/// <summary>
		///		Subclasses can override this function to provide a task specific name for this
		///		particular task.  The initial thread name is based on the name of the task (as returned
		///		by this name function), but the task can be renamed after it starts running, if it
		///		wants to provide better more specific guidance.
		/// </summary>
		public virtual string TaskName()
		{
			return mTask.TaskName();
		}


		// you can get and set the current thread name using these functions
		public static string SetCurrentThreadName(string threadName)
		{
			// Always returns an empty string and does not rename the thread.
			return "";
		}


		void applyTaskNameAsThreadName()
		{
			mOrigThreadName = SetCurrentThreadName (mTask.TaskName ());
		}


		void resetThreadName()
		{
			if (mOrigThreadName != null) {
				SetCurrentThreadName (mOrigThreadName);
			}
			mOrigThreadName = null;
		}

        /// <summary>
        /// If the task was cancelled, the handler is not called. Any exception thrown by the task
        /// moves the state to NOT_RUNNING_ERROR.
        /// </summary>
        public virtual void _runInBackgroundThread() 
		{        
            applyTaskNameAsThreadName();

			bool emitComplete = false;

            try { 
                mTask.doTask(mCancelationToken);

                lock(mLock) {
                    if(mCancelationToken.CancelRequested()){
                        mState = TASK_STATE_NOT_RUNNING_CANCELLED;
                    } else {
                        mState = TASK_STATE_NOT_RUNNING_SUCCESS;
                        emitComplete = true;
                    }
                }
            
            } catch(Exception e) {
                lock(mLock) {
                    mState = TASK_STATE_NOT_RUNNING_ERROR;
                    emitComplete = true;
                }

				otString msg = otString.CreateStringWithFormat("Exception caught by otTaskRunner %1$@", TaskName());
                otLogger.Instance().LogException(msg, e as otException ?? new otException(e.Message));
				msg = null;
            }
                
            if(emitComplete) {
				ITaskFinishedHandler handler = null;
                lock(mLock) {
					handler = mHandler;
	            }
				// The handler runs outside mLock: a controller that cancels this runner holds its
				// own lock while it asks for this one.
				if(handler != null) {
					handler.HandleTaskFinished(mTask, mState);
				}
				handler = null;

            }

            resetThreadName();
        }

		public virtual bool IsRunning()
		{
		    bool toReturn = false;
		    lock (mLock) {
		        toReturn = mState == TASK_STATE_RUNNING || mState == TASK_STATE_RUNNING_CANCELLED;
		    }
		    return toReturn;
		}

        #endregion

		#region ### member vars ###

	    protected string mOrigThreadName;
        protected ITask mTask;
        protected ITaskFinishedHandler mHandler;
        protected otCancelationToken mCancelationToken;
        protected otThreadMutex mLock;
        protected int mState;
		protected bool mOwnTask;


		const int BIG_UNIT_WAIT_IN_MS = 100;

		/// <summary>
		/// RUNNING and RUNNING_CANCELLED mean the task is still executing. States 3 to 5 are final.
		/// </summary>
		internal static int TASK_STATE_NOT_RUN = 0;
		static int TASK_STATE_RUNNING = 1;
		internal static int TASK_STATE_RUNNING_CANCELLED = 2;
		internal static int TASK_STATE_NOT_RUNNING_CANCELLED = 3;
		internal static int TASK_STATE_NOT_RUNNING_ERROR = 4;
		internal static int TASK_STATE_NOT_RUNNING_SUCCESS = 5;
  		#endregion
    }
}
