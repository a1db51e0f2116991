/*
 * Turns item selection into a command. The command's object argument is cast to T, so any other
 * type becomes null, and is then passed to CanSelectItem and OnItemSelected for subclasses to
 * handle. By default selection is allowed only when there is no navigation parent or this view
 * model is its top view.
 */
using BiblePlus.ViewModels.Navigation;
using Microsoft.Practices.Prism.Commands;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BiblePlus.ViewModels
{
    public abstract class ItemsViewModelBase<T> : NavigableViewModelBase, IItemsViewModel<T>
        where T : class
    {
        private readonly DelegateCommand<object> _itemSelectedCommand;

        protected ItemsViewModelBase()
        {
            _itemSelectedCommand = new DelegateCommand<object>(InternalItemSelected, InternalCanSelectItem);
        }

        public ICommand ItemSelectedCommand
        {
            get { return _itemSelectedCommand; }
        }

        /// <summary>
        /// async void because a command action cannot return a task, so exceptions from
        /// OnItemSelected do not reach the command caller.
        /// </summary>
        private async void InternalItemSelected(object item)
        {
            await OnItemSelected(item as T);
        }

        private bool InternalCanSelectItem(object item)
        {
            return CanSelectItem(item as T);
        }

        protected virtual bool CanSelectItem(T selectedItem)
        {
            if (NavigationParent != null && this != NavigationParent.TopView)
                return false;
            return true;
        }

        protected abstract Task OnItemSelected(T selectedItem);
    }
}
