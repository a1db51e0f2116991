/*
 * Lock and Unlock use Monitor.Enter and Monitor.Exit on the instance itself, so they share a
 * monitor with C# lock statements on the same object; both always return true.
 */
using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.prideDexs;


namespace core.talleVia.thread
{
    internal class otThreadMutex : otObject
    {
		#region ### lifecycle ###
		public otThreadMutex()
		{
	    }
		#endregion
	
		#region ### functions ###
		public virtual bool Lock()
		{
            System.Threading.Monitor.Enter(this);
			return true;
		}


		public virtual bool Unlock()
		{
            System.Threading.Monitor.Exit(this);
            return true;
		}
		#endregion
    }
}
