using System;
using System.Threading;
using core.talleVia.util;
using core.talleVia.prideDexs;

namespace core.talleVia.thread
{
	/// <summary>
	///		A service syncronizer is used to group together service tasks into a single synchronization
	///		group.  By default all service tasks are kicked off independently, and do not take into
	///		account the state of any other service tasks running around them.  This means that
	///		it is easy to have multiple services running at the same time pulling and pushing
	///		information.  For example, at startup when the app starts a service sync, it is
	///		taking in user input (WebService request), which also kicks off a service.  And the service
	///		for real time messages might be ongoing as well.  In general you might have DB
	///		requests coming in from all over the place, but you really want to centralize their use.
	///		In cases where you want services to finish, or at least not interrupt them except at
	///		very limited times, you can use a service syncronizer.
	///		
	///		An example of using a service syncronizer is at app startup.  The app starts the service
	///		syncronization tasks, which typically do database loading.  It does not want that user triggered
	///		things like real time messages or webservice requests to ever run ahead of those service sync'ing tasks.
	/// </summary>
	internal class otServiceSyncronizer : otObject
    {
		#region ### lifecycle and data ###
		/// <summary>
		/// Level 0 is the highest priority. Each level from 0 to priorityLevels - 1 gets its own
		/// list, keyed by a long.
		/// </summary>
		public otServiceSyncronizer(int priorityLevels)
		{
			// initialize priority groups so that each priority is a separate thing for services
			mSyncronizedServices = new otDictionary ();
			mWaitingServices = new otDictionary ();
			mWaitingServicesLock = new otThreadMutex ();

			for (int i = 0; i < priorityLevels; i++) {
				otMutableArray<otServiceTask> services = new otMutableArray<otServiceTask> ();
				// Keys are stored as long. Lookups must use long too, or they will not find the
				// list.
				mSyncronizedServices.SetValueForKey ((long)i, services);
				services = null;
			}
		}

		#endregion
	
		#region ### static lifecycle ###
		/// <summary>
		/// The shared synchronizer has three levels (0, 1 and 2). A service that has no
		/// synchronizer of its own uses this one.
		/// </summary>
		public static otServiceSyncronizer Instance()
		{
			return mInstance;
		}
		#endregion

		#region ### register/unregister methods ###
		/// <summary>
		/// Removes the service from every level, so a service is only ever registered at one
		/// priority.
		/// </summary>
		public virtual void UnregisterService(otServiceTask service)
		{
			otArray<otObject> syncronizedServiceVector = mSyncronizedServices.GetValues ();
			if (syncronizedServiceVector != null) {
				for (int i = 0, count = syncronizedServiceVector.Length (); i < count; i++) {
					otMutableArray<otServiceTask> services = syncronizedServiceVector.GetAt (i) 
						as otMutableArray<otServiceTask>;
					if (services != null) {
						services.Remove (service);
					}
				}
			}
		}

		/// <summary>
		/// A priority with no level is ignored, so the service then ends up registered nowhere.
		/// </summary>
		public virtual void RegisterServiceWithPriority(otServiceTask service, int priority)
		{
			UnregisterService(service);

			otMutableArray<otServiceTask> serviceArray = mSyncronizedServices.GetValueForKey ((long)priority)
				as otMutableArray<otServiceTask>;
			if(serviceArray != null) {
				serviceArray.Append (service);
			}
		}
		#endregion

		#region ### methods to cancel or pause running tasks ###
		/// <summary>
		/// Only asks each registered service to cancel and returns without waiting.
		/// </summary>
		public virtual void CancelAll()
		{
			otArray<otObject> syncronizedServiceVector = mSyncronizedServices.GetValues ();
			if (syncronizedServiceVector != null) {
				for (int i = 0, count = syncronizedServiceVector.Length (); i < count; i++) {
					otMutableArray<otServiceTask> services = syncronizedServiceVector.GetAt (i) 
						as otMutableArray<otServiceTask>;
					if (services != null) {
						for(int j = 0; j < services.Length(); j++){
							otServiceTask service = services.GetAt(j);
							if(service != null){
								service.RequestCancel();
							}
						}
					}
				}
			}
			syncronizedServiceVector = null;
		}

		/// <summary>
		/// Waits for each service in turn with timeout -1. With the runner's formula, that is 0
		/// wait units, so each wait keeps polling with no sleep between checks until the service
		/// stops.
		/// </summary>
		public virtual void CancelAllAndWait()
		{
			otArray<otObject> syncronizedServiceVector = mSyncronizedServices.GetValues ();
			if (syncronizedServiceVector != null) {
				for (int i = 0, count = syncronizedServiceVector.Length (); i < count; i++) {
					otMutableArray<otServiceTask> services = syncronizedServiceVector.GetAt (i) 
						as otMutableArray<otServiceTask>;
					if (services != null) {
						for(int j = 0; j < services.Length(); j++){
							otServiceTask service = services.GetAt(j);
							if(service != null){
								service.RequestCancelAndWait(-1);
							}
						}
					}
				}
			}
		}
		#endregion

		#region ### methods to run tasks
		/// <summary>
		/// The search starts at level 1, so a service registered only at level 0 is never found and
		/// always gets true. A service registered at no level also gets true.
		/// </summary>
		public virtual bool CanServiceContinue(otServiceTask service)
		{
			bool canContinue = true;

			long priorityLevel = 1;
			otMutableArray<otServiceTask> services = mSyncronizedServices.GetValueForKey(priorityLevel) as otMutableArray<otServiceTask>;
			while (services != null) {
				if(services.ContainsObject(service)) {
					// services in lower priorities are allowed to run if no higher priority services are servicing
					priorityLevel--;
					otMutableArray<otServiceTask> higherServices = mSyncronizedServices.GetValueForKey (priorityLevel) as otMutableArray<otServiceTask>;
					while (higherServices != null) {
						otServiceTask blockedByService = serviceArrayHasServiceInProgress (higherServices);
						if (blockedByService == null) {
							// not a service in an higher priority
							// keep going to higher levels looking to see if it should be blocked
							priorityLevel--;

							higherServices = mSyncronizedServices.GetValueForKey(priorityLevel) as otMutableArray<otServiceTask>;
						} else {
							// found a service that it is blocked by, make sure it gets registered for 
							// a restart as soon as the service it is waiting on finishes
							bool alreadyBlockedByTheService = false;
							canContinue = false;
							higherServices = null;

							lock(mWaitingServicesLock){
								// mWaitingServices keeps at most one background waiter per blocked
								// service, so repeated checks do not start extra tasks.
								alreadyBlockedByTheService = mWaitingServices.GetValueForKey(service) != null;
								if(!alreadyBlockedByTheService){
									mWaitingServices.SetValueForKey(service, service);	
								}
							}

							if(!alreadyBlockedByTheService){
								otServiceTask _service = service;
								otServiceTask _blockedBy = blockedByService;

								// unblock the service that was blocked by, when it is done
								System.Threading.Tasks.Task.Run (() =>{
									try{
										lock(_blockedBy.GetServiceLoopDoneCondition()){
											// if the blockedBy service is still running...
											while(_blockedBy.IsServicing()){
												// ... wait for the done condition
												Monitor.Wait(_blockedBy.GetServiceLoopDoneCondition());
											}
										}
									} catch (Exception){
									}

									lock(mWaitingServicesLock){
										// The entry is removed before the check, so if the service
										// is still blocked a new waiter can be registered.
										mWaitingServices.RemoveValueForKey(_service);
									}

									// if the blocked_by service is done AND no other higher priorities
									// are trying to run...
									if(CanServiceContinue(_service)){
										// ... start this service back up
										lock(_service.GetServiceLoopBeginCondition()){
											Monitor.PulseAll(_service.GetServiceLoopBeginCondition());
										}
									}
								});
							}
						}
					}

					services = null;
				} else {
					// otherwise, go to the next lowest priority level
					priorityLevel++;

					services = mSyncronizedServices.GetValueForKey (priorityLevel) as otMutableArray<otServiceTask>;
				}
			}

			return canContinue;
		}
		#endregion

		#region ### private helper functions ###
		/// <summary>
		/// Returns the first service in the list that is still in its service loop, or null if none
		/// are.
		/// </summary>
		protected virtual otServiceTask serviceArrayHasServiceInProgress(otArray<otServiceTask> services)
		{
			otServiceTask toReturn = null;

			for(int i = 0, count = services.Length();toReturn == null && i < count; i++){
				otServiceTask service = services.GetAt(i);

				if(service != null && service.IsServicing()){
					toReturn = service;
				}
			}

			return toReturn;
		}
		#endregion

		#region ### member vars ###
		// services are indexed by priority so that they can disallow lower priority services to 
		// run during higher priority services

	    protected otDictionary mSyncronizedServices;

	    protected otThreadMutex mWaitingServicesLock;

	    protected otDictionary mWaitingServices;

		private static otServiceSyncronizer mInstance = new otServiceSyncronizer(3);
		#endregion
    }
}
