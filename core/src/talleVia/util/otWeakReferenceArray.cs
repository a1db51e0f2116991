/*
 * Keeps a list of objects through weak references, so listing them does not keep them alive. Each
 * method that touches the list takes lock on mLock. GetAliveObjects also drops entries whose
 * targets are gone, and AddUniqueInstance and ContainsInstance call it from inside their own lock,
 * which works because C# locks are re-entrant. Length and GetAt see the raw list, so they count
 * dead entries and GetAt can return null.
 */
using core.talleVia;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.thread;

namespace core.talleVia.util
{
    internal class otWeakReferenceArray : otObject
    {

        protected otThreadMutex mLock;
        /// <summary>
        /// Entries can point at collected objects until GetAliveObjects runs, or until Remove is
        /// called with null.
        /// </summary>
        protected otMutableArray<otWeakReference<IObject>> mObjects;

        public otWeakReferenceArray()
        {

            mLock = new otThreadMutex();
            mObjects = new otMutableArray<otWeakReference<IObject>>();
        }

        public virtual otArray<IObject> GetAliveObjects()
        {

            otMutableArray<IObject> aliveObjects = new otMutableArray<IObject>();
            lock (mLock)
            {
                // Length is re-read on each pass because removal shrinks the list, and stepping i
                // back re-examines the entry that moved into the removed slot. Example: a dead
                // entry at index 1 of 3 is removed, i returns to 1, and the loop reads the former
                // entry 2.
                for (int i = 0; i < mObjects.Length(); i++)
                {
                    IObject value = mObjects.GetAt(i).Get();
                    if (value != null)
                    {
                        aliveObjects.Append(value);
                    }
                    else
                    {
                        mObjects.RemoveAt(i);
                        i--;
                    }
                }
            }
            // The returned array holds strong references, so its objects stay alive for as long as
            // the caller keeps it.
            return aliveObjects;
        }

        public virtual void Append(IObject _object)
        {
            lock (mLock)
            {
                otWeakReference<IObject> weakReference = new otWeakReference<IObject>(_object);
                mObjects.Append(weakReference);
                weakReference = null;
            }
        }

        public virtual void Prepend(IObject _object)
        {
            InsertAt(_object, 0);
        }

        public virtual void InsertAt(IObject _object, int index)
        {
            lock (mLock)
            {
                otWeakReference<IObject> weakReference = new otWeakReference<IObject>(_object);
                mObjects.InsertAt(weakReference, index);
                weakReference = null;
            }
        }

        public virtual void AddUniqueInstance(IObject _object)
        {
            if (_object == null)
            {
                return;
            }

            // Holding the lock across both the scan and the Append keeps another thread from
            // adding the same object in between; the match is by reference.
            lock (mLock)
            {
                otArray<IObject> array = GetAliveObjects();
                bool noInstanceFound = true;
                int length = array.Length();
                for (int i = 0; i < length; i++)
                {
                    if (array.GetAt(i) == _object)
                    {
                        noInstanceFound = false;
                        break;
                    }
                }
                if (noInstanceFound)
                {
                    Append(_object);
                }
            }
        }

        /// <summary>
        /// Removes every matching entry, not just the first. Called with null, it removes the
        /// entries whose targets are gone.
        /// </summary>
        public virtual void Remove(IObject _object)
        {
            lock (mLock)
            {
                int i;
                for (i = 0; i < mObjects.Length(); i++)
                {
                    if (mObjects.GetAt(i).Get() == _object)
                    {
                        mObjects.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        public virtual void RemoveAt(int index)
        {
            lock (mLock)
            {
                mObjects.RemoveAt(index);
            }
        }

        public virtual bool ContainsInstance(IObject instance)
        {
            bool instanceFound = false;
            lock (mLock)
            {
                otArray<IObject> array = GetAliveObjects();
                int length = array.Length();
                for (int i = 0; !instanceFound && i < length; i++)
                {
                    if (array.GetAt(i) == instance)
                    {
                        instanceFound = true;
                    }
                }
            }
            return instanceFound;
        }

        public virtual void Clear()
        {
            lock (mLock)
            {
                mObjects.Clear();
            }
        }

        public virtual int Length()
        {
            int length = 0;
            lock (mLock)
            {
                length = mObjects.Length();
            }
            return length;
        }

        /// <summary>
        /// The index counts dead entries, and an entry whose target has been collected comes back
        /// as null.
        /// </summary>
        public virtual IObject GetAt(int index)
        {
            IObject _object = null;
            lock (mLock)
            {
                _object = mObjects.GetAt(index).Get();
            }
            return _object;
        }
    }
}
