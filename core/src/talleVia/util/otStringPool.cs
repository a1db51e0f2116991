/*
 * Exposes one lazily created shared instance whose CreateString returns a new otMutableString.
 */
using core.talleVia;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.types;

namespace core.talleVia.util
{
    internal class otStringPool : otObject
    {

        private static otStringPool mInstance = null;
        private static otThreadMutex mLock = new otThreadMutex();

        protected otMutableString[] mPool;

        public static otStringPool Instance()
        {
            if (mInstance == null)
            {
                mInstance = new otStringPool();
            }
            return mInstance;
        }

        /// <summary>
        /// No string is reused here; each call yields a separate one.
        /// </summary>
        public virtual otMutableString CreateString()
        {
            return otMutableString.CreateMutableString();
        }
    }
}
