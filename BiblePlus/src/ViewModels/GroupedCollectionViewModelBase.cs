/*
 * Adds a lazily created, self-loading groups collection on top of the items collection of
 * CollectionViewModelBase, with subclasses supplying the groups through LoadGroups. Groups are
 * always loaded before items: _initItems awaits the group load and then the base initialisation,
 * and ReloadItems chains the item reload after the group reload. Reading Groups for the first time
 * creates the collection and starts its load without waiting. A small generic EventArgs that
 * carries one value is defined alongside.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BiblePlus.ViewModels
{
    public abstract class GroupedCollectionViewModelBase<TGroup, TItems> : CollectionViewModelBase<TItems>
        where TGroup : class
        where TItems : class
    {
        private readonly Lazy<otObservableCollection<TGroup>> _groups;
        public otObservableCollection<TGroup> Groups
        {
            get
            {
                // Fast path once the collection exists, so later reads never take the lock.
                if (_groups.IsValueCreated)
                    return _groups.Value;
                // Checked again under the lock so that only the first caller starts the initial
                // load.
                lock (_groups)
                {
                    if (_groups.IsValueCreated)
                        return _groups.Value;
                    var result = _groups.Value;
                    // The load is started but not awaited, so the first caller may get a
                    // collection that is still empty.
                    result.ReloadItems().ConfigureAwait(false);
                    return result;
                }
            }
        }

        protected GroupedCollectionViewModelBase()
        {
            // immediateLoad is false so creating the collection does not load it; loading starts
            // from the Groups getter, _initItems or ReloadItems.
            _groups = new Lazy<otObservableCollection<TGroup>>(() => new otObservableCollection<TGroup>(() => LoadGroups(), false));
        }

        protected abstract Task<IList<TGroup>> LoadGroups();

        protected override async Task _initItems()
        {
            // Reading Value here creates the collection if needed, and the group load finishes
            // before the items are initialised.
            await _groups.Value.ReloadItems();
            await base._initItems();
        }

        /// <summary>
        /// Reloads the groups collection and then the items of this collection.
        /// </summary>
        /// <param name="withTimeout">If greater than zero, the loading is delayed by that amount of milliseconds that can be cancelled.</param>
        public Task ReloadItems(int withTimeout = 0, bool force = false)
        {
            // If the groups were never created, neither groups nor items are reloaded and a
            // completed task is returned.
            if (!_groups.IsValueCreated)
                return Task.FromResult(0);
            // withTimeout becomes the delay of the group reload, and the item reload is not run if
            // the group task ends canceled.
            return _groups.Value.ReloadItems(withTimeout).ContinueWith(
                t => base.ReloadItems(), TaskContinuationOptions.AttachedToParent |
                                         TaskContinuationOptions.NotOnCanceled);
        }
    }

    // ReSharper disable once InheritdocConsiderUsage
    /// <inheritdoc/>
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public T Value { get; }
    }
}
