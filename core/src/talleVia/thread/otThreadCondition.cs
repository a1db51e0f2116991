/*
 * Defines a condition type that does no locking or signalling: its Lock, Unlock, Wait,
 * WaitWithTimeout, Signal and SignalAll methods each throw otException as soon as they are called.
 */
using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.types;
using core.talleVia.prideDexs;

namespace core.talleVia.thread
{
	/// <summary>
	/// Every method throws otException. Callers use the object only as a target for Monitor.
	/// </summary>
	internal class otThreadCondition : otObject
    {

		#region ### lifecycle and static data members###

		/// <summary>
		/// The name is not stored.
		/// </summary>
		public otThreadCondition(string name)
		{
			mLock = new otThreadMutex ();
		}

		#endregion
	
	 
	    #region ### functions ###
	    public virtual bool Lock()
		{
			throw new otException ("Empty implementation for otThreadCondition::Lock()");
		}


		public virtual bool Unlock()
		{
			throw new otException ("Empty implementation for otThreadCondition::Unlock()");
		}

		/// <summary>
		/// Throws before blocking, so a caller never waits here and has to handle otException to go
		/// on.
		/// </summary>
		public virtual void Wait()
		{
			throw new otException ("Empty implementation for otThreadCondition::Wait()");
		}


		/// <summary>
		/// The timeout is never read and no bool is ever returned, because the call throws before
		/// any wait starts.
		/// </summary>
		public virtual bool WaitWithTimeout(long timeout)
		{
			throw new otException ("Empty implementation for otThreadCondition::WaitWithTimeout()");
		}


		public virtual void Signal()
		{
			throw new otException ("Empty implementation for otThreadCondition::Signal()");
		}


		public virtual void SignalAll()
		{
			throw new otException ("Empty implementation for otThreadCondition::Broadcast()");
		}
        #endregion

		#region ### member vars ###
		protected otThreadMutex mLock;
		#endregion
    }
}
