using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using core.sybeTor.library;
using core.sybeTor.location;
using core.talleVia.application;
using JetBrains.Annotations;
using BiblePlus.Extensions;
using BiblePlus.ViewModels.Commands;
using BiblePlus.ViewModels.Library;
using BiblePlus.ViewModels.TextRendering;
using BiblePlus.ViewModels.Windows;
using core.talleVia.types;
using core.melreTor.contentSync;
using core.melreTor.contentSync.windows;
using Microsoft.Practices.Prism.Commands;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using core;

namespace BiblePlus.ViewModels.Navigation
{
    /// <summary>
    ///     Provides navigation to view models using a "push" "one in front" of the other model.
    /// </summary>
    [DataContract(Name = "E630429D-C769-4E01-9612-59037D75C2B3")]
    public class NavigationControlViewModel : ViewModelBase, IRequestCloseViewModel, IContentSyncListener, ISyncableViewModel
    {
        private readonly DelegateCommand _popViewCommand;
        private readonly INotificationCenter _notificationCenter;
        private readonly IContentSyncManager _syncManager;
        private bool _isInPopup;
        private readonly otDelegateCommand<SyncGroup> _changeSyncGroupCommand;

        /// <summary>
        ///     Occurs when a child view model has requested to close.  The parent will pop it off it's stack.
        /// </summary>
        public event EventHandler RequestClose;

        /// <summary>
        ///     Raises the RequestClose event.
        /// </summary>
        /// <param name="sender">The sender object.  This will be <see langword="null" /> for non-instance behaviors.</param>
        /// <param name="e">An <see cref="EventArgs" /> instance to provide to the event.</param>
        protected virtual void RaiseClose(object sender = null, EventArgs e = null)
        {
            RequestClose.Raise(sender ?? this, e ?? EventArgs.Empty);
        }

        private bool _navigationHeaderVisible = true;

        /// <summary>
        ///     Returns a view model observable collection (so you may capture when it changes)
        /// </summary>
        /// <value>The view models.</value>
        public ObservableCollection<INavigableViewModel> Views { get; } = new ObservableCollection<INavigableViewModel>();

        private readonly List<long> _bookViewIds = new List<long>();
        /// <summary>
        ///     Creates a new instance of the <see cref="NavigationControlViewModel" /> class.
        /// </summary>
        public NavigationControlViewModel([NotNull] INotificationCenter notificationCenter, [NotNull] IContentSyncManager syncManager)
        {
            if (notificationCenter == null) throw new ArgumentNullException(nameof(notificationCenter));
            if (syncManager == null) throw new ArgumentNullException(nameof(syncManager));
            _notificationCenter = notificationCenter;
            _syncManager = syncManager;
            _popViewCommand = new DelegateCommand(PopViewModel, CanPopView);

            Views.CollectionChanged += ViewsCollectionChanged;

            CoreSyncListener = _syncManager.WrapListener(this);
            // Each new control starts in Group1 until a saved state or ChangeSyncGroupCommand
            // moves it.
            _syncManager.MoveListenerIntoGroup(CoreSyncListener, SyncGroup.Group1);

            _changeSyncGroupCommand = new otDelegateCommand<SyncGroup>(OnChangeSyncGroup);
        }

        private void ViewsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(()=>TopView);
            _popViewCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        ///     Represents whether the navigation header (the bit that shows the stack and the back button) is visible or not.
        /// </summary>
        public bool NavigationHeaderVisible
        {
            get { return _navigationHeaderVisible; }
            set { SetProperty(ref _navigationHeaderVisible, value); }
        }

        /// <summary>
        ///     Will return the top view (i.e., the last non-popped view model)
        /// </summary>
        public NavigableViewModelBase TopView => Views.OfType<NavigableViewModelBase>().LastOrDefault();

        private void _wireChild(INavigableViewModel v)
        {
            v.NavigationParent = this;
            v.RequestClose += RaiseClose;
        }

        private void _unwireChild(INavigableViewModel v)
        {
            v.RequestClose -= RaiseClose;
            v.NavigationParent = null;
        }

        /// <summary>
        ///     Pushes the view model onto the "stack" (i.e., one in front of it); with respect to navigation.
        /// </summary>
        /// <param name="v">The v.</param>
        public virtual void PushViewModel(INavigableViewModel v)
        {
            _wireChild(v);
            Views.Add(v);

            _notificationCenter.PostAsync(@"NavigationControllerContentUpdateData", this);
        }

        /// <summary>
        ///     Pops the top view model off of the stack (respects navigation)
        /// </summary>
        public virtual void PopViewModel()
        {
            // PopViewModel never empties the stack: the bottom view stays, so the back button
            // cannot leave the control with no view. CanPopView keeps the same rule for the
            // command.
            if (Views.Count > 1)
                PopView();
        }

        /// <summary>
        /// Unlike PopViewModel, this pops even the last view. ReplaceWith relies on that to clear
        /// the stack. On an empty stack it does nothing.
        /// </summary>
        protected void PopView()
        {
            var lastView = Views.LastOrDefault();
            if (lastView == null)
                return;

            // The view is removed before it is unwired, so ViewsCollectionChanged refreshes
            // TopView and the pop command while the child still points at this parent.
            Views.Remove(lastView);
            _unwireChild(lastView);

            // Let the last one know they're back at the top.
            (Views.LastOrDefault() as IReloadableViewModel)?.ReloadAsync();

            _notificationCenter.PostAsync(@"NavigationControllerContentUpdateData", this);
        }

        public virtual bool CanPopView()
            => Views.Count > 1;

        /// <summary>
        ///     Removes all view models from the list, and then pushes one on.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public void ReplaceWith(INavigableViewModel viewModel)
        {
            // Get rid of everything.
            while (Views.Count > 0)
                PopView();
            PushViewModel(viewModel);
        }

        /// <summary>
        ///     Passes on the necessary notifications to the child view models.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="notificationName"></param>
        /// <param name="notificationData"></param>
        public virtual void HandleNotification(object sender, string notificationName, object notificationData)
        {
            switch (notificationName)
            {
                // The control's own update notification is ignored here. Re-posting it would start
                // an endless post-and-handle loop.
                case @"NavigationControllerContentUpdateData":
                    break;
                default:
                    _notificationCenter.PostAsync(@"NavigationControllerContentUpdateData", this);
                    break;
            }
        }

        public ICommand PopViewCommand => _popViewCommand;

        public virtual bool IsInPopup
        {
            get { return _isInPopup; }
            set { SetProperty(ref _isInPopup, value); }
        }

        [DataContract(Name = "A58C07A5-DD3B-4FB9-B437-0CFDEFD7A6B7")]
        [KnownType(typeof(NavigationViewModelState<NavigationControlViewModel>))]
        [KnownType(typeof(ViewModelState[]))]
        public class NavigationViewModelState<T> : ViewModelState<T> where T : NavigationControlViewModel
        {
            [DataMember]
            private ViewModelState[] Views;
            [DataMember] private SyncGroup? _group;
            [DataMember] private long[] _bookViewIds;

            public NavigationViewModelState()
            {
            }

            public override async Task LoadState(T vm)
            {
                await base.LoadState(vm);
                // Older saved states may have no group. They fall back to Group1, the same group
                // the constructor uses.
                vm._syncManager.MoveListenerIntoGroup(vm.CoreSyncListener, _group ?? SyncGroup.Group1);
                // Ids are appended to whatever the list already holds, so loading a state twice
                // into one instance duplicates them.
                vm._bookViewIds.AddRange(_bookViewIds ?? new long[0]);

                if (Views == null || !Views.Any())
                    return;
                // TakeWhile stops at the first view that fails to rebuild and drops every view
                // above it. The stack is cut at the break rather than left with a gap, so the
                // views that follow it are never restored above a missing one.
                var views = (await Task.WhenAll(Views.Select(s=> s.BuildObject()))).TakeWhile(v=>v != null).OfType<NavigableViewModelBase>().ToArray();
                if (views.Length == 0)
                    throw new ArgumentException(@"The navigation stack didn't have any contents.");
                foreach (var viewModel in views)
                {
                    // Restored children are wired directly instead of through PushViewModel, so no
                    // content-update notification is posted for each view.
                    vm._wireChild(viewModel);
                }
                vm.Views.ReplaceItems(views.OfType<INavigableViewModel>());
                // Restored book views are built before they are wired, so they join the group now.
                views.OfType<BookViewModel>().ForEach(book => book.JoinSyncGroup());
            }

            public override async Task SaveState(T vm)
            {
                await base.SaveState(vm);
                _group = vm._syncManager.GetCurrentSyncGroup(vm.CoreSyncListener);
                _bookViewIds = vm._bookViewIds.ToArray();
                // Every view must derive from ViewModelBase, or Cast throws here. The saved array
                // keeps the stack order, bottom first.
                Views = await Task.WhenAll(vm.Views.Cast<ViewModelBase>().Select(t => t.CreateState()));
            }
        }

        public override async Task<ViewModelState> CreateState()
        {
            var state = new NavigationViewModelState<NavigationControlViewModel>();
            await state.SaveState(this);
            return state;
        }

        public IContentSyncListener CoreSyncListener { get; }

        public ICommand ChangeSyncGroupCommand => _changeSyncGroupCommand;

        private void OnChangeSyncGroup(SyncGroup syncGroup)
        {
            _syncManager.MoveListenerIntoGroup(CoreSyncListener, syncGroup);
            OnPropertyChanged(()=>CoreSyncListener);
            // Views are told top-first. The array copy lets a child's command change Views without
            // breaking the loop.
            foreach (var cmd in Views.ToArray().Reverse().OfType<ISyncableViewModel>().Select(view => view.ChangeSyncGroupCommand).Where(cmd=>cmd != null))
                cmd.Execute(syncGroup);
        }

        /// <summary>
        ///     Lets the child view models know that the location has changed, starting with the top view.
        /// </summary>
        /// <param name="start">The new position.</param>
        /// <param name="end"></param>
        /// <returns></returns>
        public Task LocationChangedAsync(IVerseLocation start, IVerseLocation end)
        {
            return Task.WhenAll(
                Views.ToArray().Reverse().OfType<IContentSyncListener>().Select(sl => sl.LocationChangedAsync(start, end))
                );
        }

        /// <summary>
        /// The id is chosen by the book view's position among the BookViewModels in the stack. If
        /// three book views come before it, it takes the fourth stored id. When no id is stored for
        /// that position, a new one is generated and appended. Ids then stay stable across save and
        /// load as long as the order of book views does not change.
        /// </summary>
        internal long GetReusableBookViewId(BookViewModel forViewModel)
        {
            lock (_bookViewIds)
            {
                // If forViewModel is not in the stack, every book view is counted, so it gets the
                // next free slot.
                var same = Views.OfType<BookViewModel>().TakeWhile(bvm => bvm != forViewModel);
                var id = _bookViewIds.Skip(same.Count()).FirstOrDefault();
                // 0 is the FirstOrDefault result when no id is stored, so 0 is never a usable id.
                if (id == 0)
                    _bookViewIds.Add(id = core.talleVia.types.Int64.GenerateUniqueId());
                return id;
            }
        }
    }
}
