/*
 * Keeps key/value pairs in a dictionary and drops each one a fixed number of milliseconds after it
 * was last added, set or read. Each entry is wrapped in a TimedObject, which starts a Task.Delay
 * tied to its own CancellationTokenSource. If the delay finishes without being cancelled, its
 * continuation calls the cache's Remove. Reading through TryGetValue or the indexer restarts that
 * countdown, while Remove, Clear and overwriting a key cancel it. Dictionary edits and lookups go
 * through one lock object, which the timer callbacks also take via Remove.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace core.talleVia.types
{
    class TimedDictionaryCache<TKey, TValue>
    {
        /// <summary>
        /// Pairs a cached value with the cancellation source of its current expiry timer, and keeps
        /// the key so the timer can remove its own entry from the parent cache.
        /// </summary>
        class TimedObject : IDisposable
        {
            private readonly TimedDictionaryCache<TKey, TValue> _parentCache;
            private readonly TKey _key;
            /// <summary>
            /// Holds the source for the pending delay, or null after Dispose or after that delay's
            /// continuation has run. It is swapped with Interlocked because Reset, Dispose and the
            /// continuation can reach it from different threads.
            /// </summary>
            private CancellationTokenSource _cancellationTokenSource;

            public TimedObject(TimedDictionaryCache<TKey, TValue> parentCache, int timeout, TKey key, TValue value)
            {
                _parentCache = parentCache;
                _key = key;
                Value = value;
                Reset(timeout);
            }

            public TValue Value { get; private set; }

            /// <summary>
            /// Starts a new countdown of timeout milliseconds and cancels the previous one.
            /// Example: with a 5000 ms timeout, a read at 3 s replaces the first delay, so removal
            /// moves to about 8 s.
            /// </summary>
            public void Reset(int timeout)
            {
                var cts = new CancellationTokenSource();
                Interlocked.Exchange(ref _cancellationTokenSource, cts)?.Cancel();
                Task.Delay(timeout, cts.Token)
                    .ContinueWith(t => {
                        try {
                            // A cancelled delay means a later Reset or a Dispose superseded this
                            // timer, so the entry is left in place.
                            if (!t.IsCanceled)
                                _parentCache.Remove(_key);
                        } finally
                        {
                            // Clears the field only if it still holds this source, so a newer
                            // source installed by a later Reset is kept.
                            Interlocked.CompareExchange(ref _cancellationTokenSource, null, cts);
                            cts.Dispose();
                        }
                    }, cts.Token);
            }

            /// <summary>
            /// Cancels the pending delay. The swapped-out source may already have been disposed by
            /// its finished continuation, hence the caught ObjectDisposedException.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    Interlocked.Exchange(ref _cancellationTokenSource, null)?.Cancel();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        private readonly int _itemTimeout;
        private readonly object _lock = new object();
        private readonly Dictionary<TKey, TimedObject> _items = new Dictionary<TKey, TimedObject>();

        public TimedDictionaryCache(int itemTimeout)
        {
            _itemTimeout = itemTimeout;
        }

        public void Clear()
        {
            lock (_lock)
            {
                foreach (TimedObject t in _items.Values)
                    t.Dispose();
                _items.Clear();
            }
        }

        public int Count => _items.Count;
        public bool IsReadOnly => false;

        public void Add(TKey key, TValue value)
        {
            lock (_lock)
            {
                // Throws on an existing key, as Dictionary.Add does.
                _items.Add(key, new TimedObject(this, _itemTimeout, key, value));
            }
        }

        public bool ContainsKey(TKey key)
        {
            lock (_lock)
            {
                return _items.ContainsKey(key);
            }
        }

        public bool Remove(TKey key)
        {
            lock (_lock)
            {
                TimedObject timedObject;
                // Cancels the entry's timer before removing it; returns false when the key was
                // absent.
                if (_items.TryGetValue(key, out timedObject))
                    timedObject.Dispose();
                return _items.Remove(key);
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_lock)
            {
                value = default(TValue);
                TimedObject timedObject;
                if (!_items.TryGetValue(key, out timedObject))
                    return false;
                // A successful lookup counts as use and restarts the entry's full timeout.
                timedObject.Reset(_itemTimeout);
                value = timedObject.Value;
                return true;
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                lock (_lock)
                {
                    TValue value;
                    // Taking the lock again inside TryGetValue works because C# lock is re-entrant
                    // for the same thread. The read also restarts the timer.
                    if (TryGetValue(key, out value))
                        return value;
                    throw new KeyNotFoundException(key.ToString());
                }
            }
            set
            {
                lock (_lock)
                {
                    TimedObject timedObject;
                    // Disposes the old wrapper first, so its pending delay is cancelled before the
                    // new value takes the key.
                    if (_items.TryGetValue(key, out timedObject))
                        timedObject.Dispose();
                    _items[key] = new TimedObject(this, _itemTimeout, key, value);
                }
            }
        }
    }
}
