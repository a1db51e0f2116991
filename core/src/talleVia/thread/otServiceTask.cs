using System;
using System.Threading;
using core.talleVia.prideDexs;

namespace core.talleVia.thread
{
	/// <summary>
	///		This is a service task.  Service tasks are driven in a loop.  Each iteration of the loop is
	///		to check for new data (either from the cloud server, local cache, or whatever) and then
	///		to process data that has either newly arrived, or is otherwise waiting.  These tasks run in
	///		a loop till they are told to shut down.  Typically these tasks will emit notifications at the end
	///		of each iteration of the loop, such that the rest of the app can sync with the current
	///		data state in the service.  Many of these tasks will also use disk caches for fast initial
	///		possibly-slightly-stale data loading, and then do an update in the background to get up to the latest.
	/// </summary>
    internal abstract class otServiceTask : otTaskRunner, ITask, IObject
    {
		#region ### lifecycle and data ###

		/// <summary>
		///		If you construct a service without an incoming service syncronizer, it will
		///		default to the singleton, which should be the way almost always do do it
		/// </summary>
		public otServiceTask() : this(null) {}


		/// <summary>
		///		Every service has a service synchronizer.  If the client code does
		///		not specify one, it gets a default one, which is a singleton.  However,
		///		some services do not want to participate in normal service synchronization groups.
		///		For example, an image loading service must be independent of the rest of the
		///		app's synchronization logic - it cannot block on those things, and also it
		///		is important that client code is able to cancel a service independently of 
		///		all the other services.  The default syncronizer is a singleton, so it
		///		is refreshed/connected/shutdown for all other services.
		/// </summary>
		public otServiceTask(otServiceSyncronizer syncronizer)
		{
            // Gives each task a number in creation order, which is also used as its hash.
            lock(TOTAL_TASKS_MUTEX){
                mTaskNumber = TOTAL_TASKS++;
            }

			mSyncronizer = syncronizer;
			mServicing = false;
			mPaused = false;
			mServiceLoopBeginCondition =  new otThreadCondition("ServiceLoopBeginCondition");
			mServiceLoopDoneCondition = new otThreadCondition ("ServiceLoopDoneCondition");

			// The runner runs itself, so doTask receives this runner's own cancellation token.
			mTask = this;
		}
		#endregion

		#region ### functions ###

		// functions that subclasses are expected to implement
	    protected abstract void _doServiceLoop();

	    public abstract override string TaskName();

		// these are the functions that are implemented on every service task
	    public virtual void doTask(otCancelationToken token)
	    {
	        // Rejects any token other than this runner's own token, so cancellation through the
	        // runner always reaches the loop.
	        if (token != mCancelationToken) {
				throw new core.talleVia.exception.otException("Expected the incoming token to the the same as the service task's cancelation token");
	        }
	        _doServiceLoop();
	    }

		/// <summary>
		///		Tell the service to start servicing.  If the service is synchronized
		///		with another one, it will wait for that one, so it can return (for example)
		///		before the service starts running.  This function returns right away, and the
		///		service runs in the background.  The thread task runner that this service task extends
		///		allows callers to check on the status of the serivce.
		/// </summary>
		public virtual void StartServiceLoop()
		{
			base.startTask (true);
		}


		/// <summary>
		/// Also clears the pause and wakes the begin condition, so a paused loop can see the
		/// cancel. The wake happens only after the cancel is requested.
		/// </summary>
		public override void RequestCancel()
		{
			base.RequestCancel ();

			lock (mServiceLoopBeginCondition) {
				mPaused = false;
				Monitor.PulseAll (mServiceLoopBeginCondition);
			}
		}

		/// <summary>
		/// Unpauses first so the loop can reach the cancel check. Otherwise the wait would never
		/// end.
		/// </summary>
		public override void RequestCancelAndWait(int timeoutInMillis)
		{
			lock (mServiceLoopBeginCondition) {
				mPaused = false;
				Monitor.PulseAll (mServiceLoopBeginCondition);
			}

			base.RequestCancelAndWait (timeoutInMillis);
		}

		/// <summary>
		///		Tell the service to pause, but do not wait for it to do so
		/// </summary>
		public virtual void RequestPause()
		{
			// Only sets the flag. The loop sees it the next time it checks canContinue.
			mPaused = true;
		}


		/// <summary>
		///		Cause the service to pause.  Note that this blocks until the
		///		current service loop (if there is one) is done.
		/// </summary>
		public virtual void RequestPauseAndWait()
		{
			// Waits on the done condition until the current loop ends, then sets the pause while
			// still holding the lock.
			if (!mPaused) {
				try{
					lock(mServiceLoopDoneCondition){
						while(IsServicing()){
							Monitor.Wait(mServiceLoopDoneCondition);
						}
						mPaused = true;
					}
				} catch (Exception){
				}
			}
		}


		/// <summary>
		/// The flag is cleared before the pulse, so woken waiters see the service as not paused.
		/// </summary>
		public virtual void Resume()
		{
			mPaused = false;
			lock (mServiceLoopBeginCondition) {
				Monitor.PulseAll (mServiceLoopBeginCondition);
			}
		}

		public virtual bool IsServicing()
		{
			return mServicing;
		}
		#endregion

		#region ### protected helper functions ###
		protected virtual void beginServicing()
		{
			mServicing = true;
		}


		protected virtual void endServicing()
		{
			mServicing = false;
		}


		/// <summary>
		///		This is a method that subclasses can check to see if they should keep servicing
		///		right now, or whether they might need to wait for a while.  This uses the synchronizer
		///		to check for priorities.  Typically some service threads can only get CPU
		///		if higher priority threads are not using the CPU.  Typically this is used to allow high priority
		///		syncronization tasks to check on DB consistency during app startup.
		/// </summary>
		protected virtual bool canContinue()
		{
			// A paused service is refused before the synchronizer is asked.
			if(mPaused){
				return false;
			}

			if(mSyncronizer != null){
				return mSyncronizer.CanServiceContinue (this);
			}
			return otServiceSyncronizer.Instance ().CanServiceContinue (this);
		}


		protected virtual void setServiceSyncronizerPriority(int priority){
			if (mSyncronizer != null) {
				mSyncronizer.RegisterServiceWithPriority (this, priority);
			} else {
				otServiceSyncronizer.Instance ().RegisterServiceWithPriority (this, priority);
			}
		}
		#endregion

		#region ### getters ###
		public virtual otThreadCondition GetServiceLoopBeginCondition()
		{
			return mServiceLoopBeginCondition;
		}


		public virtual otThreadCondition GetServiceLoopDoneCondition()
		{
			return mServiceLoopDoneCondition;
		}

        /// <summary>
        /// The hash is the creation number, so two different tasks never share one.
        /// </summary>
        public override long GetHash()
        {
            return mTaskNumber;
        }
		#endregion

		#region ### member vars ###

        private static long TOTAL_TASKS = 0;
        private static otThreadMutex TOTAL_TASKS_MUTEX = new otThreadMutex();

		/// <summary>
		///		This is the syncronizer object for this service.  By having the pointer in the base class,
		///		the base class can do full service syncronizaton even if the code within the subclasses is
		///		not aware of the service syncronizer.
		/// </summary>
	    protected otServiceSyncronizer mSyncronizer;

		/// <summary>
		///		Should be true if the service is doing its service loop, false if it is
		///		not doing its service loop
		/// </summary>
		protected bool mServicing;


		/// <summary>
		///		This the condition that various places in the code broadcast on whenever a resume of
		///		the service is called for
		/// </summary>
	    protected otThreadCondition mServiceLoopBeginCondition;

		/// <summary>
		///		This is the condition that the service broadcast whenever it finishes
		///		a service loop.  If any other thread needs to wait for the service loop
		///		to finish, it can wait on this condition
		/// </summary>
	    protected otThreadCondition mServiceLoopDoneCondition;
        protected long mTaskNumber;
		protected bool mPaused;
		#endregion
    }
}
