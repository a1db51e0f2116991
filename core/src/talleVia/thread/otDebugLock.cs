/*
 * Counts lock and unlock calls on top of otThreadMutex: Lock adds one and Unlock subtracts one,
 * each before handing off to the base monitor call.
 */
using core.talleVia.exception;
using core.talleVia.logging;

namespace core.talleVia.thread
{
    internal class otDebugLock : otThreadMutex
    {
        #region ### functions ###
        public otDebugLock()
        {
            lockCount = 0;
        }


        public override bool Lock()
        {
            lockCount++;
            return base.Lock();
        }


        public override bool Unlock()
        {
            lockCount--;
            return base.Unlock();
        }

        #endregion
        protected int lockCount;
    }
}
