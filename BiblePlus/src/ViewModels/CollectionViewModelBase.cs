/*
 * A base for view models that expose a collection created on first use and filled by the
 * subclass's LoadItems. Reading Items first creates the collection and starts the initial load,
 * and ItemsLoaded becomes true when that load completes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace BiblePlus.ViewModels
{
  public abstract class CollectionViewModelBase<T> : ItemsViewModelBase<T>
    where T : class
  {
    bool _itemsLoaded;
    protected readonly Lazy<otObservableCollection<T>> _items;
    public bool ItemsLoaded
    {
      get => _itemsLoaded;
      set => SetProperty(ref _itemsLoaded, value);
    }

    [NotNull]
    public virtual otObservableCollection<T> Items
    {
      get
      {
        if (_items.IsValueCreated)
          return _items.Value;
        lock (_items)
        {
          // _initItems is started but not awaited here, so Items can return before its contents
          // have loaded. Watch ItemsLoaded to know when they are ready.
          if (!_items.IsValueCreated)
            _initItems();
          return _items.Value;
        }
      }
    }
    protected virtual async Task _initItems()
    {
      await _items.Value.ReloadItems(0);
      ItemsLoaded = true;
    }
    protected abstract Task<IList<T>> LoadItems();
    protected CollectionViewModelBase() => _items = new Lazy<otObservableCollection<T>>(() => new otObservableCollection<T>(LoadItems, false));
    public virtual async Task ReloadItems(int withTimeout = 0, bool force = false)
    {
      // Unless force is set, nothing reloads until Items has been read at least once.
      if (!force && !_items.IsValueCreated)
        return;
      await _items.Value.ReloadItems(withTimeout);
    }
  }
}
