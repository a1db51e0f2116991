using System.Diagnostics;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;

namespace core
{
    namespace talleVia
    {
        namespace prideDexs
        {


            /// <summary>
            /// otAutoReleasePool object
            /// </summary>
            /// <remarks>
            /// This class provides autorelease pool support. Autoreleased objects are
            /// placed in an autorelease pool. Autorelease pool pools are relased
            /// they will decrement their members reference counts (which might
            /// release them).
            /// Note that this object is based on the similar class in Apple's Cocoa
            /// Foundation framework. I used the Apple docs as general design guidance
            /// but I did not duplicate how things work over at Apple. Some interface
            /// methods may be duplicates of methods over on the Apple side but they
            /// may not actually do the same things as they do over there.
            /// Autorelease pools are variables that may reclaim memory consumed by
            /// an autorelease(d) object when the pool is released. Autorelease pool ojects
            /// can contain other lower level autorelease pool objects also and when the
            /// parent is released any child are also released.
            /// There is always at least one autorelease pool - the exit pool (which is
            /// released when the application exits).
            /// Autorelease pools maintain a queue of objects autoreleased to the pool.
            /// If you create an autorelease pool you can call "drain" to see (unless object
            /// NEVER_EVER_EVER EVER_EVER is defined) the current list of objects. Whenever
            /// an autorelease(d) object is added it is added to the autorelease thread's
            /// autorelease pool stack.
            /// </remarks>
            internal class otAutoReleasePool : otObject
            {
                /// <summary>
                /// Static, so a single exit pool is shared by every pool instance.
                /// </summary>
                protected static otAutoReleasePool             releaseOnExitPool;

                /// <summary>
                /// Given a PID (process id) returns the autorelease pool for it (if known)
                /// </summary>
                protected static otDictionary				poolsByPid;

                /// <summary>
                /// Objects autoreleased into the pool
                /// </summary>
                protected otWeakReferenceArray mObjects;

                private void convHelper()
                {
                }

                /// <summary>
                /// Both constructors leave the pool empty and register nothing. The flag passed to
                /// the second one is never read.
                /// </summary>
                public otAutoReleasePool()
                {
                }

                /// <param name="makeReleaseOnExitPool">
                /// Always pass YES here!!</param>
                public otAutoReleasePool(bool makeReleaseOnExitPool)
                {
                }

                /// <summary>
                /// Drain from pool
                /// </summary>
                [Conditional("NEVER_EVER_EVER")]
                protected virtual void _drain()
                {
                }

            }
        }
    }
}
