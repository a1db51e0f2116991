using System.Collections.Generic;
using core.talleVia.prideDexs;

namespace core.talleVia.util
{
    /// <summary>
    /// A dictionary that holds at most a set number of entries: reading or writing a key makes it
    /// the most recently used, and the least recently used entry is dropped once the size is
    /// exceeded.
    /// </summary>
    internal class otDictionaryCache : otDictionary
    {
        private int mCacheSize;
        private readonly LinkedList<otObject> mUseOrder = new LinkedList<otObject>();
        /// <summary>
        /// Matches keys with the same rules as the base dictionary, so the bookkeeping agrees with
        /// what the base holds.
        /// </summary>
        private readonly Dictionary<otObject, LinkedListNode<otObject>> mUseNodes = new Dictionary<otObject, LinkedListNode<otObject>>(new KeyComparer());

        public otDictionaryCache() : this(256)
        {
        }

        /// <summary>
        /// A non-positive size still gives the base a capacity of 256. mCacheSize keeps the raw
        /// value, and trim treats it as unbounded.
        /// </summary>
        public otDictionaryCache(int cacheSize) : base(cacheSize > 0 ? cacheSize : 256)
        {
            mCacheSize = cacheSize;
        }

        /// <summary>
        /// Shrinking evicts the least recently used entries at once.
        /// </summary>
        public virtual void SetCacheSize(int cacheSize)
        {
            mCacheSize = cacheSize;
            trim();
        }

        public override otObject GetValueForKey(otObject key)
        {
            var value = base.GetValueForKey(key);
            // A miss does not record the key.
            if (value != null)
            {
                touch(key);
            }
            return value;
        }

        public override void SetValueForKey(otObject key, otObject value)
        {
            base.SetValueForKey(key, value);
            // Only non-null pairs are tracked, so only they count toward the size or can be
            // evicted.
            if (key != null && value != null)
            {
                touch(key);
                trim();
            }
        }

        public override bool RemoveValueForKey(otObject key)
        {
            LinkedListNode<otObject> node;
            if (key != null && mUseNodes.TryGetValue(key, out node))
            {
                // trim depends on this removing the last node, or its loop would never end.
                mUseNodes.Remove(key);
                mUseOrder.Remove(node);
            }
            return base.RemoveValueForKey(key);
        }

        public override void Clear()
        {
            mUseNodes.Clear();
            mUseOrder.Clear();
            base.Clear();
        }

        private void touch(otObject key)
        {
            LinkedListNode<otObject> node;
            if (mUseNodes.TryGetValue(key, out node))
            {
                mUseOrder.Remove(node);
                mUseOrder.AddFirst(node);
            }
            else
            {
                mUseNodes[key] = mUseOrder.AddFirst(key);
            }
        }

        private void trim()
        {
            while (mCacheSize > 0 && mUseOrder.Count > mCacheSize)
            {
                RemoveValueForKey(mUseOrder.Last.Value);
            }
        }

        /// <summary>
        /// Matches keys the way the dictionary does: by GetHash, then IsEqual.
        /// </summary>
        private class KeyComparer : IEqualityComparer<otObject>
        {
            public bool Equals(otObject x, otObject y)
            {
                // Comparing GetHash first skips IsEqual for keys whose hashes differ.
                return ReferenceEquals(x, y) || (x != null && y != null && x.GetHash() == y.GetHash() && x.IsEqual(y));
            }

            public int GetHashCode(otObject obj)
            {
                return obj.GetHash().GetHashCode();
            }
        }
    }
}
