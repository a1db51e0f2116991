/*
 * Coordinates one shared persistent data store per customer id and moves every registered managed
 * data context to a new store when that id changes. A change arrives either from the password
 * manager's login callback or from a sync server reporting a different customer id. Both paths
 * hold mLock for the whole change: they ask each alive context to prepare, warn database handle
 * listeners, switch the id, then tell contexts where the store now is. Contexts are held weakly
 * and database handle listeners strongly. The first id assigned after 0 renames the existing
 * folder instead of opening another.
 */
using core.otData.syncservice;
using core.talleVia.application;
using core.talleVia.exception;
using core.talleVia.prideDexs;
using core.talleVia.settings;
using core.talleVia.storage;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using core.melreTor.readerSettings;

namespace core.otData.managedData
{
	internal class otManagedDataPersistentStoreCoordinator : otObject, IPasswordManagerLoginChangeListener
	{
		/// <summary>
		/// Contexts are held weakly, so ones that are no longer alive are skipped when a change is
		/// broadcast and need no unregistering.
		/// </summary>
		protected otWeakReferenceArray mRegisteredContexts;
		protected long mCurrentCustomerId;
		/// <summary>
		/// Created lazily on the first add; stays null until then, which the fire methods check
		/// for.
		/// </summary>
		protected otMutableArray<otObject> mDatabaseHandleChangedListeners;
		protected otThreadMutex mLock;
		/// <summary>
		/// Set only by Instance() after construction, so the constructor's check rejects any later
		/// direct construction.
		/// </summary>
		private static otManagedDataPersistentStoreCoordinator mInstance;

		protected otManagedDataPersistentStoreCoordinator()
		{
			if (mInstance != null)
				throw new otException();
			mRegisteredContexts = null;
			mCurrentCustomerId = 0;
			mDatabaseHandleChangedListeners = null;
			mLock = new otThreadMutex();
			otPasswordManager lPasswordManager = otPasswordManager.Instance();
			if (lPasswordManager != null)
			{
				lPasswordManager.AddLoginChangeListener(this);
				mCurrentCustomerId = lPasswordManager.GetRalvoLiaCustomerId(false);
			}
		}

		public static otManagedDataPersistentStoreCoordinator Instance()
		{
			if (mInstance == null)
			{
				mInstance = new otManagedDataPersistentStoreCoordinator();
				mInstance.initializeInstance();
			}
			return mInstance;
		}

		/// <summary>
		/// Runs right after construction in Instance(); replaces the null context array so
		/// registration works from then on.
		/// </summary>
		protected virtual void initializeInstance()
		{
			mRegisteredContexts = new otWeakReferenceArray();
			mCurrentCustomerId = 0;
			mDatabaseHandleChangedListeners = null;
			otPasswordManager lPasswordManager = otPasswordManager.Instance();
			if (lPasswordManager != null)
			{
				lPasswordManager.AddLoginChangeListener(this);
				mCurrentCustomerId = lPasswordManager.GetRalvoLiaCustomerId(false);
			}
		}

		public virtual void RegisterManagedDataContext(IPersistentStoreListener context)
		{
			lock (mLock)
			{
				if (context != null)
					mRegisteredContexts.AddUniqueInstance(context);
			}
		}

		public virtual void UnregisterManagedDataContext(IPersistentStoreListener context)
		{
			lock (mLock)
			{
				if (context != null)
					mRegisteredContexts.Remove(context);
			}
		}

		public virtual long GetCurrentCustomerId()
		{
			long lRetVal = 0;
			lock (mLock)
			{
				lRetVal = mCurrentCustomerId;
			}
			return lRetVal;
		}

		/// <summary>
		/// The whole change runs under mLock, so context and listener callbacks run while the lock
		/// is held; a toId equal to the current id is ignored.
		/// </summary>
		public virtual void RalvoLiaLoginHasChanged(long fromId, long toId)
		{
			lock (mLock)
			{
				if (mCurrentCustomerId != toId)
				{
					if (_prepareForCustomerIdChange())
						_handleCustomerIdHasChangedTo(toId);
				}
			}
		}

		public virtual void AddDatabaseHandleChangeListener(ISyncClientDatabaseHandleChangeEventListener listener)
		{
			lock (mLock)
			{
				if (mDatabaseHandleChangedListeners == null)
					mDatabaseHandleChangedListeners = new otMutableArray<otObject>();
				// Listeners that are not otObject instances are silently not stored.
				otObject lObject = listener as otObject;
				if (lObject != null)
					mDatabaseHandleChangedListeners.AddUniqueInstance(lObject);
			}
		}

		public virtual void RemoveDatabaseHandleChangeListener(ISyncClientDatabaseHandleChangeEventListener listener)
		{
			lock (mLock)
			{
				if (mDatabaseHandleChangedListeners != null)
				{
					otObject lObject = listener as otObject;
					if (lObject != null)
						mDatabaseHandleChangedListeners.Remove(lObject);
				}
			}
		}

		/// <summary>
		/// Returns true when the server's customer id already matches or the store was moved to it,
		/// and false for a null id or a failed change.
		/// </summary>
		public virtual bool VerifyCustomerPersistentDataStore(IGenericSyncServer server)
		{
			bool lRetVal = false;
			otString lCustomerId = server.GetCustomerId();
			lock (mLock)
			{
				if (lCustomerId != null)
				{
					long lTempCustomerId = lCustomerId.ToINT64();
					// Short-circuit order matters: a matching id skips both calls, and a failed
					// prepare skips the move. With current id 7 and server id 42, prepare runs,
					// then the move to 42.
					if (!(lTempCustomerId == mCurrentCustomerId || (_prepareForCustomerIdChange() && _handleCustomerIdHasChangedTo(lTempCustomerId))))
						lRetVal = true;
				}
				else
					lRetVal = true; // we should never get a null customer id
			}
			return !lRetVal;
		}

		/// <summary>
		/// Every alive context is asked, even after one refuses. Any refusal suppresses the
		/// will-change event and returns false.
		/// </summary>
		protected virtual bool _prepareForCustomerIdChange()
		{
			bool lRetVal = false;
			otArray<IObject> lContexts = mRegisteredContexts.GetAliveObjects();
			for (int lIndex = 0, lMax = lContexts.Length(); (lIndex < lMax); ++lIndex)
			{
				IPersistentStoreListener lContext = lContexts.GetAt(lIndex) as IPersistentStoreListener;
				if (!lContext.PrepareForPersistentStoreRelocation())
					lRetVal = true;
			}
			if (!lRetVal)
				_firePersistentStoreWillChangeLocations();
			return !lRetVal;
		}

		/// <summary>
		/// Returns false if any context rejects the relocation; the loop stops at the first
		/// rejection, so later contexts are not told.
		/// </summary>
		protected virtual bool _handleCustomerIdHasChangedTo(long newCustomerId)
		{
			bool lRetVal = false; bool lPostRestartNotification = false;
			IStorageFolder lNewPersistentStore = null;
			if (mCurrentCustomerId == 0)
			{ // The customer id hasn't initially been set yet so we need to assign the data directory to the new customerid 
				// Must be fetched before the id is reassigned, so it opens the id-0 folder (or the
				// local folder when reader settings are absent), which is then renamed to the new
				// id's name.
				IStorageFolder lOriginalPersistentStore = this.GetDatastoreForCurrentCustomer();
				mCurrentCustomerId = newCustomerId;
				otString lNewPath = otString.StringWithFormat("customer_%1$lli", mCurrentCustomerId);
				// In this branch lNewPersistentStore stays null, so contexts receive null for the
				// relocated store.
				lOriginalPersistentStore.Rename(lNewPath.ToPlatformString(), false);
			}
			else
			{ // We are already associated with a persistent data store, we need to rename the customer id and change locations in all of the contexts
				mCurrentCustomerId = newCustomerId;
				lNewPersistentStore = GetDatastoreForCurrentCustomer();
				// Opens or creates the new customer's folder; a restart is requested afterwards
				// even if a context rejects the move.
				lPostRestartNotification = true;
			}
			// Now we go through all of the registered contexts and tell them to use the new loction
			otArray<IObject> lContexts = mRegisteredContexts.GetAliveObjects();
			for (int lIndex = 0, lMax = lContexts.Length() ; ((!lRetVal) && (lIndex < lMax)); ++lIndex)
			{
				IPersistentStoreListener lContext = lContexts.GetAt(lIndex) as IPersistentStoreListener;
				if (lContext != null)
				{
					if (!lContext.PersistentStoreWasRelocated(lNewPersistentStore))
						lRetVal = true;
				}
			}
			// Success is announced only when every alive context accepted the new location.
			if (!lRetVal)
			{
				this._firePersistentStoreChangedLocations();
				otNotificationCenter.Instance().PostNotification(this, "ManagedDataStoreChangedSuccessfully");
			}
			if (lPostRestartNotification)
			{
				otNotificationCenter.Instance().PostNotification(this, "RestartRequested");
			}
			return !lRetVal;
		}

		/// <summary>
		/// Calls each stored listener after a successful move; does nothing if no listener was ever
		/// added.
		/// </summary>
		protected virtual void _firePersistentStoreChangedLocations()
		{
			if (mDatabaseHandleChangedListeners != null)
			{
				for (int lIndex = 0, lMax = mDatabaseHandleChangedListeners.Length(); (lIndex < lMax); ++lIndex)
				{
					ISyncClientDatabaseHandleChangeEventListener lListener = mDatabaseHandleChangedListeners.GetAt(lIndex) as ISyncClientDatabaseHandleChangeEventListener;
					if (lListener != null)
						lListener.SyncClientDatabaseHandleChanged();
				}
			}
		}

		/// <summary>
		/// Calls each stored listener before the move, only after every context agreed to prepare.
		/// </summary>
		protected virtual void _firePersistentStoreWillChangeLocations()
		{
			if (mDatabaseHandleChangedListeners != null)
			{
				for (int lIndex = 0, lMax = mDatabaseHandleChangedListeners.Length(); (lIndex < lMax); ++lIndex)
				{
					ISyncClientDatabaseHandleChangeEventListener lListener = mDatabaseHandleChangedListeners.GetAt(lIndex) as ISyncClientDatabaseHandleChangeEventListener;
					if (lListener != null)
						lListener.SyncClientDatabaseHandleWillChange();
				}
			}
		}

		/// <summary>
		/// Reads mCurrentCustomerId as it is at call time, so callers that need a specific customer
		/// must set the id first.
		/// </summary>
		public virtual IStorageFolder GetDatastoreForCurrentCustomer()
		{
			// Without reader settings, every customer id maps to the application's local folder.
			if (otReaderSettings.Instance() == null)
				return otApplicationData.Instance().GetLocalFolder();
			IStorageFolder lManagedDataFolder = otApplicationData.ManagedDataFolder();
			long lCustomerId = this.mCurrentCustomerId;
			otString lNewCustomerPath = otString.StringWithFormat("customer_%1$lli", lCustomerId);
			// Opens the folder if it exists, otherwise creates it under the managed data folder,
			// named from the customer_ pattern and the id.
			return lManagedDataFolder.CreateFolder(lNewCustomerPath.ToPlatformString(), core.deprecated.dortaRia.common.otEnum.CreationOptions.CreationOptionOpenIfExists); 
		}

	};
}
