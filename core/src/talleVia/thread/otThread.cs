/*
 * Static thread helpers: the current managed thread id, a main-thread check that always reports
 * true, and a Sleep that ignores any exception raised while sleeping.
 */
using core.talleVia.exception;
using core.talleVia.prideDexs;
using core.talleVia.types;

namespace core.talleVia.thread
{
    internal abstract class otThread : otObject
    {
        public static bool IsMainThread()
        {
            return true;
        }


        static long GetCurrentThreadId()
        {
            return System.Environment.CurrentManagedThreadId;
        }




        protected otThread()
        {
        }


        /// <summary>
        /// Returns the managed thread id of the calling thread, not an operating-system process id.
        /// </summary>
        public static long GetCurrentProcessId()
        {
            return GetCurrentThreadId();
        }

        public static void SetPriority(double priority)
        {
        
        }

        public static void Sleep(int milliseconds)
        {
            try
            {
                System.Threading.Thread.Sleep(milliseconds);
            }
            catch 
            {
            }
        }

    }
}
