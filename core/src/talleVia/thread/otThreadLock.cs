/*
 * A lock with a blocking acquire, a release, and a timed acquire that returns a bool.
 */
namespace core.talleVia.thread
{
	internal interface otThreadLock
	{
		void threadlock ();

		void unlock ();

		bool lockWithTimeout (int timeout);
	}
}
