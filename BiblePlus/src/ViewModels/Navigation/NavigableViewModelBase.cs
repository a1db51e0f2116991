using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Input;
using BiblePlus.ViewModels.Library;
using BiblePlus.Extensions;

namespace BiblePlus.ViewModels.Navigation
{
    /// <summary>
    /// A view model that a NavigationControlViewModel can push onto its stack.
    /// </summary>
    public interface INavigableViewModel : IRequestCloseViewModel
    {
        NavigationControlViewModel NavigationParent { get; set; }
    }

    /// <summary>
    /// A navigable view model that lists items of type T and handles their selection.
    /// </summary>
    public interface IItemsViewModel<T>
    {
        ICommand ItemSelectedCommand { get; }
    }

    /// <summary>
    /// A view that follows its navigation control into another content sync group.
    /// </summary>
    public interface ISyncableViewModel
    {
        ICommand ChangeSyncGroupCommand { get; }
    }

    /// <summary>
    /// A view that reloads when it comes back to the top of its navigation stack.
    /// </summary>
    public interface IReloadableViewModel
    {
        Task ReloadAsync();
    }

    /// <summary>
    /// Base of the view models shown inside a NavigationControlViewModel.
    /// </summary>
    [DataContract]
    public abstract class NavigableViewModelBase : ViewModelBase, INavigableViewModel
    {
        public event EventHandler RequestClose;

        private NavigationControlViewModel _navigationParent;
        public NavigationControlViewModel NavigationParent
        {
            get { return _navigationParent; }
            set { SetProperty(ref _navigationParent, value); }
        }

        private string _title;
        public virtual string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        /// <summary>
        /// Asks whatever shows this view (window, popup or navigation stack) to close it.
        /// </summary>
        protected void RaiseRequestClose()
        {
            RequestClose.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Goes back one view when the navigation stack has one to go back to, and otherwise asks
        /// to be closed.
        /// </summary>
        protected void PopOrRequestClose()
        {
            if (NavigationParent != null && NavigationParent.CanPopView())
                NavigationParent.PopViewModel();
            else
                RaiseRequestClose();
        }

        public override async Task<ViewModelState> CreateState()
        {
            var state = new NavigatableViewModelState<NavigableViewModelBase>();
            await state.SaveState(this);
            return state;
        }

        [DataContract(Name = "5B0D5E51-7C37-4C5E-9D0A-2B6A8C1E4F60")]
        [KnownType(typeof(NavigatableViewModelState<NavigableViewModelBase>))]
        public class NavigatableViewModelState<T> : ViewModelState<T> where T : NavigableViewModelBase
        {
        }
    }
}
