/*
 * An ObservableCollection that refills itself from a reload delegate and can be bound from the UI
 * while being changed on other threads. All four constructors turn their delegate into an async
 * function that returns an IEnumerable. ReloadItemsWithMerge cancels any pending reload, waits an
 * optional delay, fetches the new items and merges them into the current contents under a lock.
 * Per-item change events are suppressed during the merge, and a single Reset is raised on the
 * dispatcher afterwards. ValueChangedEventArgs, which carries an old and a new value, is defined
 * alongside.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using BiblePlus.Utils;
using static core.IoC;

namespace BiblePlus.ViewModels
{
    public class otObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Shared with WPF through EnableCollectionSynchronization and held for the whole merge, so
        /// bindings never read a half-merged list.
        /// </summary>
        private readonly object _lock = new object();
        private readonly Func<Task<IEnumerable<T>>> _reloadDelegate;
        /// <summary>
        /// Belongs to the most recent reload call. A newer call cancels it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Set to 1 while a merge runs. OnCollectionChanged drops every event while it is set.
        /// </summary>
        private int _suppressCollectionChanged;

        /// <summary>
        /// Synchronous delegates are wrapped in Task.Run so that loading stays off the caller's
        /// thread.
        /// </summary>
        public otObservableCollection([NotNull] Func<IList<T>> reloadDelegate, bool immediateLoad = true)
            : this(() => Task.Run(reloadDelegate), immediateLoad)
        {
        }

        /// <summary>
        /// A null list passes through as null, and the merge then clears the collection.
        /// </summary>
        public otObservableCollection([NotNull] Func<Task<IList<T>>> reloadDelegate, bool immediateLoad = true)
            : this(async () => (await reloadDelegate())?.AsEnumerable(), immediateLoad)
        {
        }

        public otObservableCollection([NotNull] Func<IEnumerable<T>> reloadDelegate, bool immediateLoad = true)
            : this(() => Task.Run(reloadDelegate), immediateLoad)
        {
        }

        public otObservableCollection([NotNull] Func<Task<IEnumerable<T>>> reloadDelegate, bool immediateLoad = true)
        {
            // UI thread enabled access
            Get<IDispatcher>().InvokeAsync(() => {
                // Queued on the dispatcher, so it takes effect some time after construction.
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(this, _lock);
            });

            _reloadDelegate = reloadDelegate ?? throw new ArgumentNullException(nameof(reloadDelegate));
            if (immediateLoad)
                ReloadItems().ConfigureAwait(false);
        }

        public Task ReloadItems(int withTimout = 0)
        {
            return ReloadItemsWithMerge((a, b) => {
                // Default equality: the same reference, or an equal hash code followed by Equals.
                return ReferenceEquals(a, b) || (a.GetHashCode() == b.GetHashCode() && a.Equals(b));
            }, withTimout);
        }

        public async Task ReloadItemsWithMerge([NotNull] Func<T, T, bool> equalityComparer, int timeout = 0)
        {
            using (var cts = new CancellationTokenSource())
            {
                // Swaps in this call's source and cancels the previous one. Example: two calls 100
                // ms apart with a 300 ms timeout, where the first is canceled inside Task.Delay
                // and only the second loads. Once a delegate has started, cancellation is no
                // longer checked.
                Interlocked.Exchange(ref _cancellationTokenSource, cts)?.Cancel();
                try
                {
                    // A timeout of 0 completes at once unless the token is already canceled.
                    await Task.Delay(timeout, cts.Token);
                    if (cts.IsCancellationRequested)
                        return;
                    var @new = await _reloadDelegate();
                    ReloadImpl(@new, equalityComparer);
                }
                catch (OperationCanceledException)
                {
                    // Ignore
                }
                finally
                {
                    // Clears the field only if it still holds this call's source, so a newer
                    // call's source is kept.
                    Interlocked.CompareExchange(ref _cancellationTokenSource, null, cts);
                }
            }
        }

        private void ReloadImpl(IEnumerable<T> @new, [NotNull] Func<T, T, bool> equalityComparer)
        {
            if (equalityComparer == null)
                throw new ArgumentNullException(nameof(equalityComparer));
            var items = @new?.ToArray();
            Interlocked.Exchange(ref _suppressCollectionChanged, 1);
            lock (_lock)
            {
                // We know there is no movement because planned usage of this collection does not need it.
                if (items == null || items.Length == 0)
                    Clear();
                else if (Count == 0)
                {
                    foreach (var item in items)
                        Add(item);
                }
                else
                {
                    // Items that differ are inserted and never replaced, and surplus items are
                    // removed from the end. Example: current [A,B,C], new [A,X,B]. At i=1 X is
                    // inserted, giving [A,X,B,C]; at i=3 C is removed and i steps back, ending at
                    // [A,X,B].
                    for (var i = 0; i < items.Length || i < Count; i++)
                        if (i >= items.Length)
                            RemoveAt(i--); // items > new
                        else if (i >= Count)
                            Add(items[i]); // Add it
                        else if (!equalityComparer(items[i], this[i]))
                            Insert(i, items[i]);
                }
            }
            // Cleared before Reset is queued, so that the Reset itself is not suppressed.
            Interlocked.Exchange(ref _suppressCollectionChanged, 0);
            // A single Reset on the UI thread tells bindings to reread the whole list.
            Get<IDispatcher>().InvokeAsync(() => {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            });
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // CompareExchange with 0 and 0 serves as an atomic read. Any event raised while a
            // merge is running, from any thread, is dropped.
            if (Interlocked.CompareExchange(ref _suppressCollectionChanged, 0, 0) == 0)
                base.OnCollectionChanged(e);
        }
    }

    // ReSharper disable once InheritdocConsiderUsage
    /// <inheritdoc/>
    public class ValueChangedEventArgs<T> : EventArgs
    {
        public ValueChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; }

        public T NewValue { get; }
    }
}
