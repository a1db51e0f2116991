using core.talleVia.types;

namespace core
{
    namespace talleVia
    {
        namespace prideDexs
        {
            /// <summary>
            /// Add support for objects that can be placed in a shared pool, reusable.
            /// </summary>
            /// <remarks>
            /// Note: we do not create threadsafe pools or queues. It is the client using
            /// the shared pool that must provide thread-safe access! We are not an object
            /// that is a GC pool of pooled objects.
            /// </remarks>
            internal class otPoolableObject : otObject
            {
                /// <summary>
                /// True while the object sits in a shared pool. The pool owner sets it through
                /// SetInPool, and this class does no locking, so callers must serialise access
                /// themselves.
                /// </summary>
                protected bool mInPool;

                private void convHelper()
                {
                }

                public otPoolableObject()
                {
                    mInPool = false;
                }

                virtual public bool InPool()
                {
                    return mInPool;
                }

                virtual public void SetInPool(bool inPool)
                {
                    mInPool = inPool;
                }

                /// <summary>
                /// Hook for subclasses to reset their state before reuse. The base version does
                /// nothing.
                /// </summary>
                public virtual void PrepareForReuse()
                {
                }
            }
        }
    }
}
