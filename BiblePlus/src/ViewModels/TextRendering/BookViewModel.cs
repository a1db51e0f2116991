using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Input;
using BiblePlus.ViewModels.Commands;
using BiblePlus.ViewModels.Navigation;
using core.melreTor.contentSync;
using core.melreTor.contentSync.windows;
using core.sybeTor.annotations;
using core.sybeTor.library;
using core.sybeTor.library.util;
using core.melreTor.webTextView;
using JetBrains.Annotations;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.ViewModels.TextRendering
{
    /// <summary>
    /// A book shown in a web text view (EngineControl): the core's IWebTextView for one window,
    /// the document it shows, and navigation within it.
    /// </summary>
    [DataContract(Name = "9E4B2C71-6D3A-4F85-B0E2-5A7C1D9F3E84")]
    public class BookViewModel : NavigableViewModelBase, ISyncableViewModel
    {
        private readonly ITextViewManager _textViewManager;
        private readonly IContentSyncManager _contentSyncManager;

        public BookViewModel([NotNull] ITextViewManager textViewManager, [NotNull] IContentSyncManager contentSyncManager)
        {
            if (textViewManager == null) throw new ArgumentNullException(nameof(textViewManager));
            if (contentSyncManager == null) throw new ArgumentNullException(nameof(contentSyncManager));
            _textViewManager = textViewManager;
            _contentSyncManager = contentSyncManager;
            OpenDocumentCommand = new DelegateCommand<IDocument>(OnOpenDocument, document => document != null);
            ChangeSyncGroupCommand = new otDelegateCommand<SyncGroup>(OnChangeSyncGroup);
        }

        /// <summary>
        /// Opens a document in this view at its last-read location.
        /// </summary>
        public DelegateCommand<IDocument> OpenDocumentCommand { get; }

        private IWebTextView _webTextView;
        public IWebTextView WebTextView
        {
            get { return _webTextView; }
            private set
            {
                if (SetProperty(ref _webTextView, value))
                    OnPropertyChanged(nameof(Book));
            }
        }

        private WindowType _windowType;
        public WindowType WindowType
        {
            get { return _windowType; }
            private set { SetProperty(ref _windowType, value); }
        }

        public IDocument Book => WebTextView?.GetDocument();

        public override string Title => Book?.Title;

        /// <summary>
        /// Gets this view's web text view from the core (reusing the one kept for this pane, if
        /// any) and shows the document in it.
        /// </summary>
        public async Task Init(IDocument document, WindowType windowType)
        {
            WindowType = windowType;
            WebTextView = await _textViewManager.GetOrCreateWebTextViewAsync(windowType, NavigationParent?.GetReusableBookViewId(this));
            JoinSyncGroup();
            if (document != null)
            {
                WebTextView.SetDocument(document);
                OnPropertyChanged(nameof(Book));
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Moves the web text view into another content sync group; the pane passes its own group
        /// changes on through this command.
        /// </summary>
        public ICommand ChangeSyncGroupCommand { get; }

        private void OnChangeSyncGroup(SyncGroup syncGroup)
        {
            _contentSyncManager.MoveListenerIntoGroup(WebTextView, syncGroup);
        }

        /// <summary>
        /// Puts the web text view in its pane's content sync group (the main view, which has no
        /// pane, in the Main group), where the content sync manager lets it lead the group or
        /// follow its leader.
        /// </summary>
        internal void JoinSyncGroup()
        {
            if (NavigationParent != null)
                OnChangeSyncGroup(_contentSyncManager.GetCurrentSyncGroup(NavigationParent.CoreSyncListener));
            else if (WindowType == WindowType.WT_MAIN)
                OnChangeSyncGroup(SyncGroup.Main);
        }

        public Task ChangeLocationAsync(object location, bool changeFromUserAction = false)
        {
            return WebTextView.ChangeLocationAsync(location, changeFromUserAction);
        }

        private async void OnOpenDocument(IDocument document)
        {
            if (WebTextView == null)
            {
                await Init(document, WindowType);
            }
            else
            {
                WebTextView.SetDocument(document);
                OnPropertyChanged(nameof(Book));
                OnPropertyChanged(nameof(Title));
            }

            var isBible = document.IsBible() && document.HasVerseData();
            var location = await LastReadLocation.GetLastReadLocationForDocumentAsync(document, isBible, WebTextView);
            await ChangeLocationAsync(location, true);
        }

        /// <summary>
        /// A highlight selected in the text.
        /// </summary>
        public class SelectedHighlight
        {
            public SelectedHighlight([NotNull] IAnnotation highlight)
            {
                Highlight = highlight ?? throw new ArgumentNullException(nameof(highlight));
            }

            public IAnnotation Highlight { get; }
        }

        public override async Task<ViewModelState> CreateState()
        {
            var state = new BookViewModelState<BookViewModel>();
            await state.SaveState(this);
            return state;
        }

        /// <summary>
        /// Saves the window type and the core's window id; the core keeps the document and the
        /// location of that window, so loading gets the same web text view back.
        /// </summary>
        [DataContract(Name = "2F7D9A13-8C4E-4B6A-A1D5-3E9B7C2F6D08")]
        [KnownType(typeof(BookViewModelState<BookViewModel>))]
        public class BookViewModelState<T> : NavigatableViewModelState<T> where T : BookViewModel
        {
            [DataMember]
            private WindowType _windowType;

            [DataMember]
            private long _windowId;

            public override async Task LoadState(T vm)
            {
                await base.LoadState(vm);
                vm.WindowType = _windowType;
                vm.WebTextView = await vm._textViewManager.GetOrCreateWebTextViewAsync(_windowType, _windowId);
            }

            public override async Task SaveState(T vm)
            {
                await base.SaveState(vm);
                _windowType = vm.WindowType;
                _windowId = vm.WebTextView?.WindowId ?? 0;
            }
        }
    }
}
