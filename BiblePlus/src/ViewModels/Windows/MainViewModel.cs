/*
 * Backs the main window: its title, an optional store page, and commands for search, history
 * navigation and login. Search text containing CMD: toggles settings or opens diagnostic tools.
 * Other text goes to a shown store page, or is tried as a verse reference in the current book, or
 * otherwise goes to the search results tool. Notifications about DRM, reopening documents, store
 * pages and added notes show DRM windows, reopen files or load store pages on the dispatcher.
 * Saved state adds the store content's own state to the base study content state.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BiblePlus.Extensions;
using BiblePlus.Properties;
using BiblePlus.ViewModels.DRM;
using BiblePlus.ViewModels.Search;
using BiblePlus.ViewModels.Store;
using BiblePlus.ViewModels.StudyTools;
using BiblePlus.ViewModels.TextRendering;
using BiblePlus.Views.Store;
using BiblePlus.Views.Windows;
using BiblePlus.Views.Windows.Diagnostics;
using core;
using core.sybeTor.bibleInfo;
using core.sybeTor.history;
using core.sybeTor.library;
using core.sybeTor.library.drm;
using core.sybeTor.library.util;
using core.sybeTor.location;
using core.talleVia.application;
using core.talleVia;
using core.talleVia.prideDexs.windows;
using core.talleVia.storage.windows;
using core.melreTor;
using core.melreTor.buildIdDiviner;
using core.melreTor.readerSettings;
using core.melreTor.util;
using core.melreTor.webTextView;
using JetBrains.Annotations;
using Microsoft.Practices.Prism.Commands;
using BiblePlus.Utils;

namespace BiblePlus.ViewModels.Windows
{
    [DataContract(Name = "C7DEDBE0-1B00-4322-A648-D72DB0F26A10")]
    public class MainViewModel : StudyContentViewModel, INotificationListener
    {
        private readonly IReaderSettings _readerSettings;
        private readonly IDRMManager _drmManager;
        private readonly INotificationCenter _notificationCenter;

        /// <summary>
        /// Chains to the two-argument constructor, which checks and stores the library and text
        /// view manager before this body runs.
        /// </summary>
        public MainViewModel([NotNull] ITextViewManager textViewManager, [NotNull] IReaderSettings readerSettings,
            [NotNull] IDRMManager drmManager, [NotNull] INotificationCenter notificationCenter,
            [NotNull] ILibrary libraryManager) : this(libraryManager, textViewManager)
        {
            if (readerSettings == null) throw new ArgumentNullException("readerSettings");
            if (drmManager == null) throw new ArgumentNullException("drmManager");
            if (notificationCenter == null) throw new ArgumentNullException("notificationCenter");
            if (libraryManager == null) throw new ArgumentNullException("libraryManager");
            _readerSettings = readerSettings;
            _drmManager = drmManager;
            _notificationCenter = notificationCenter;

            NavigateHistoryCommand = new DelegateCommand<IHistoryEvent>(OnNavigateHistory);
            OpenLoginCommand = new DelegateCommand(OnOpenLogin);
            
            // Registers this instance for each listed name; HandleNotification branches on these
            // same strings, so the two lists must stay matched.
            new[]
            {
                "DRMBlockedAccess",
                "DRMPromptOnAccess",
                "DRMBlockedDownload",
                "ReopenDocument",
                "LoadStorePage",
                "Windows_NoteAdded",
                "LibraryScanComplete"
            }.ForEach(n => notificationCenter.Register(this, n));

            SearchCommand = new DelegateCommand<object>(OnSearch);
        }


        private string _title;

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public object TextEngineViewModel { get; private set; }

        private ViewModelBase _storeContent;

        public object StoreContent
        {
            // With no store page the getter returns DependencyProperty.UnsetValue instead of null,
            // so a WPF binding treats the value as unset. The setter keeps only ViewModelBase
            // values, and any other object, UnsetValue included, is stored as null.
            get { return (object) _storeContent ?? DependencyProperty.UnsetValue; }
            set { SetProperty(ref _storeContent, value as ViewModelBase); }
        }

        private readonly ILibrary _libraryManager;
        private readonly ITextViewManager _textViewManager;

        public DelegateCommand<object> SearchCommand { get; private set; }

        [SuppressMessage("ReSharper", "FunctionComplexityOverflow")]
        private async void OnSearch(object o)
        {
            // The parameter must be non-null because ToString is called on it.
            string searchString = o.ToString();
            try
            {
                // The pattern is case-insensitive and unanchored, so CMD: may appear anywhere;
                // commands are then tried in order, and every CMD: input returns without
                // searching, even when no command matches.
                Match mtch = Regex.Match(searchString, @"CMD:\s*(.*)", RegexOptions.IgnoreCase);
                if (mtch.Success)
                {
                    string cmd = mtch.Groups[1].ToString();
                    if (Regex.IsMatch(cmd, @"IsoStore", RegexOptions.IgnoreCase))
                    {
                        Process.Start(IoC.Get<IApplicationData>().GetLocalFolder().FullName);
                    }
                    else if (Regex.IsMatch(cmd, @"otQAMode", RegexOptions.IgnoreCase))
                    {
                        Settings.Default.isQAMode = !Settings.Default.isQAMode;
                        Settings.Default.Save();
                    }
                    else if (Regex.IsMatch(cmd, @"ToggleBackgroundSync", RegexOptions.IgnoreCase))
                    {
                        bool enableBackgroundSync = _readerSettings.GetBoolForId(CoreConst.OT_DATA_otDisplaySettings_AutomaticSync, false);
                        _readerSettings.PutBoolForId(CoreConst.OT_DATA_otDisplaySettings_AutomaticSync, !enableBackgroundSync);                        
                    }
                    else if (Regex.IsMatch(cmd, @"ToggleLibraySync", RegexOptions.IgnoreCase))
                    {
                        bool enableContentSync = _readerSettings.GetBoolForId(CoreConst.OT_DATA_otDisplaySettings_LibrarySync, false);
                        _readerSettings.PutBoolForId(CoreConst.OT_DATA_otDisplaySettings_LibrarySync, !enableContentSync);
                        // The message describes the new state: if sync was on, it is now off, so
                        // the text says disable.
                        otMessageBox.Show(string.Format("Bible+ needs to restart to {0} library sync.", (enableContentSync ? "disable" : "enable")), "", MessageBoxButton.OK);
                    }
                    else if (Regex.IsMatch(cmd, @"\bTest\b", RegexOptions.IgnoreCase)) // store diagnostics
                    {
                        var diagnosticsWindow = new NetworkDiagnosticsWindow();
                        diagnosticsWindow.Show();
                    }
                    else if (Regex.IsMatch(cmd, @"TestClipboard", RegexOptions.IgnoreCase))
                    {
                        ClipboardHelper.TestClipboard();
                    }
                    else if ((mtch = Regex.Match(cmd, @"LogLevel\s*=\s*([0-9]+)", RegexOptions.IgnoreCase)).Success)
                    {
                        int logLevel;
                        if (Int32.TryParse(mtch.Groups[1].Value.TrimStart('0'), out logLevel))
                        {
                            core.Properties.Settings.Default.LoggingLevel = logLevel;
                            core.Properties.Settings.Default.Save();
                        }
                    }

                    return;
                }

                // A shown store page that supports search takes the text instead of the book; if
                // its command is null, the text is dropped.
                var storeSearch = StoreContent as ISearchTarget;
                if (storeSearch != null)
                {
                    if (storeSearch.SearchCommand != null)
                    {
                        storeSearch.SearchCommand.Execute(searchString);
                    }
                    return;
                }

                BookViewModel engineVm = BookViewModel;

                if (engineVm == null)
                {
                    return;
                }

                // The text counts as a verse only if it names a book number above zero and the
                // book's main EPUB resource lists at least one chapter for that book; a null
                // chapter list counts as empty. A reference to a book the current Bible lacks
                // falls through to full-text search.
                IDocumentLocation location = await Location.BuildFromDocumentAndVerseReferenceAsync(engineVm.Book, searchString);
                IVerseLocation loc = location == null ? null : location.GetVerseLocation();
                bool gotoVerse = false;
                if (loc != null && loc.GetBook() > 0)
                {
                    IEPubBibleInfo details = await engineVm.Book.GetMainEPubResource().GetVerseDataAsync();
                    if (details != null && (details.GetChapterNumbersForBook(loc.GetBook()) ?? new long[0]).Any())
                    {
                        gotoVerse = true;
                    }
                }

                if (gotoVerse)
                {
                    await engineVm.ChangeLocationAsync(loc, true);
                }
                else
                {
                    SearchResultsViewModel.SearchCommand.Execute(searchString);
                    ActiveTool = SearchResultsViewModel;
                    RalvoLiaUserSettings.Current.ToolsVisible = true;
                }
            }
            finally
            {
                // The finally block also runs after the CMD: and store returns, so the search
                // string is always cleared on the store page if one is shown, or else on the
                // search results tool.
                ISearchTarget searchTarget = (StoreContent as ISearchTarget) ?? SearchResultsViewModel;
                if (searchTarget != null)
                {
                    searchTarget.SearchString = null;
                }
            }
        }

        public DelegateCommand<IHistoryEvent> NavigateHistoryCommand { get; private set; }

        /// <summary>
        /// The event must be non-null; nothing happens when no book view model exists.
        /// </summary>
        private async void OnNavigateHistory(IHistoryEvent @event)
        {
            var engineVm = BookViewModel;
            if (engineVm == null)
            {
                return;
            }
            IDocumentLocation loc = @event.GetLocation();
            await engineVm.ChangeLocationAsync(loc, true);
        }

        /// <summary>
        /// Only Windows_NoteAdded acts without data; it shows the tools panel whether or not data
        /// came with it.
        /// </summary>
        public async void HandleNotification(object sender, string notificationName, object notificationData)
        {
            if (notificationData != null)
            {
                if (String.Equals(notificationName, "DRMBlockedAccess") ||
                    String.Equals(notificationName, "DRMPromptOnAccess"))
                {
                    // The product id comes from an open attempt's target document or from a
                    // document passed directly; zero, which any other data type also yields, ends
                    // handling.
                    long productId = 0;
                    IFileOpenAttempt attempt;
                    IDocument doc;
                    // ReSharper disable once CanBeReplacedWithTryCastAndCheckForNull
                    if ((attempt = notificationData as IFileOpenAttempt) != null)
                    {
                        productId = attempt.GetTargetDocument().GetProductId();
                    }
                        // ReSharper disable once CanBeReplacedWithTryCastAndCheckForNull
                    else if ((doc = notificationData as IDocument) != null)
                    {
                        productId = doc.GetProductId();
                    }
                    if (productId == 0)
                    {
                        return; // nothing to do
                    }

                    DRMInteractionViewModel wm = null;
                    // A prompt shows a prompt-before-use window when the best matching policy has
                    // no document timer, and a trial-period window when it has one. With no policy
                    // nothing is shown. A blocked-access notification shows a window only if the
                    // DRM manager says to block; otherwise an open attempt is posted back as
                    // ReopenDocument.
                    if (String.Equals(notificationName, "DRMPromptOnAccess"))
                    {
                        var policy = _drmManager.GetBestMatchDRMPolicyForDocument(productId);
                        if (policy != null)
                        {
                            if (policy.GetDocumentTimer() == null)
                            {
                                wm = new DRMInteractionViewModel(core.sybeTor.library.drm.DRM.InteractionPromptBeforeUse, productId);
                            }
                            else
                            {
                                wm = new DRMInteractionViewModel(core.sybeTor.library.drm.DRM.InteractionTrialPeriod, productId);
                            }
                        }
                    }
                    else if (_drmManager.ShouldBlockAccessToDocumentWithProductId(productId))
                    {
                        if (attempt != null)
                        {
                            wm = new DRMInteractionViewModel(attempt, productId);
                        }
                        else
                        {
                            wm = new DRMInteractionViewModel(core.sybeTor.library.drm.DRM.InteractionBlockedAccess, productId);
                        }
                    }
                    else
                    {
                        if (attempt != null)
                        {
                            _notificationCenter.PostAsync("ReopenDocument", sender, notificationData);
                        }
                    }

                    // Notifications come on a worker thread; the window is shown on the UI thread.
                    if (wm != null)
                    {
                        IoC.Get<IDispatcher>().InvokeAsync(() => ChildWindow.ShowWindow(wm, allowMultipleWindows: false));
                    }
                    return;
                }

                // A download refused for want of rights shows the DRM screen for that book.
                var blockedDownload = notificationData as IDocumentDefinition;
                if (String.Equals(notificationName, "DRMBlockedDownload") && blockedDownload != null)
                {
                    var downloadVm = new DRMInteractionViewModel(core.sybeTor.library.drm.DRM.InteractionBlockedDownload, blockedDownload.ProductId);
                    IoC.Get<IDispatcher>().InvokeAsync(() => ChildWindow.ShowWindow(downloadVm, allowMultipleWindows: false));
                    return;
                }

                // A file open that the DRM screen (or the check above) let through opens again here.
                var reopenAttempt = notificationData as IFileOpenAttempt;
                if (String.Equals(notificationName, "ReopenDocument") && reopenAttempt != null)
                {
                    // LoadDocument runs with the default switchToBook of true, so any store page
                    // is cleared before the document opens.
                    IoC.Get<IDispatcher>().InvokeAsync(() => LoadDocument(reopenAttempt.GetTargetDocument()));
                    return;
                }

                // The DRM screen's product page link shows the store page in this window.
                if (String.Equals(notificationName, "LoadStorePage"))
                {
                    IoC.Get<IDispatcher>().InvokeAsync(() =>
                    {
                        // A fresh store view model from IoC is given the data's text as its URI
                        // and becomes the store content.
                        var store = IoC.Get<WebStoreViewModel>();
                        store.UriSource = notificationData.ToString();
                        StoreContent = store;
                    });
                    return;
                }
            }

            if (String.Equals(notificationName, "Windows_NoteAdded"))
            {
                RalvoLiaUserSettings.Current.ToolsVisible = true;
            }
        }

        public ICommand OpenLoginCommand { get; protected set; }

        private void OnOpenLogin()
        {
            IoC.Get<LoginWindow>().ShowDialog();
        }
        
        public override async Task<ViewModelState> CreateState()
        {
            var state = new MainViewModelState<MainViewModel>();
            await state.SaveState(this);
            return state;
        }

        /// <summary>
        /// Persists the store page with the base state. On load, the rebuilt store view model is
        /// assigned to the field directly, so the StoreContent setter and its change notification
        /// are bypassed; a rebuilt object that is not a ViewModelBase becomes null.
        /// </summary>
        [DataContract(Name = "E8EC4886-46BC-4F08-884C-B4FE462D005C")]
        [KnownType(typeof (MainViewModelState<>))]
        public new class MainViewModelState<T> : StudyContentViewModelState<T> where T : MainViewModel

        {
            [DataMember]
            private ViewModelState _storeContentState;

            public override async Task LoadState(T vm)
            {
                await base.LoadState(vm);
                if (_storeContentState != null)
                {
                    vm._storeContent = (await _storeContentState.BuildObject()) as ViewModelBase;
                }
            }

            public override async Task SaveState(T vm)
            {
                await base.SaveState(vm);
                ViewModelBase content = vm._storeContent;
                if (content != null)
                {
                    _storeContentState = await content.CreateState();
                }
            }
        }

        /// <summary>
        /// This constructor is accessed  reflectively from IoC (see StructureMapConfig.cs). It is needed by the XAML designer, but not used otherwise
        /// </summary>
        public MainViewModel([NotNull] ILibrary library, [NotNull] ITextViewManager textViewManager)
        {
            // This constructor leaves the reader settings, DRM manager, notification center and
            // all three commands unset; only the longer constructor fills them.
            if (library == null) throw new ArgumentNullException("library");
            if (textViewManager == null) throw new ArgumentNullException("textViewManager");
            _libraryManager = library;
            _textViewManager = textViewManager;
        }

        protected override void InitBookViewModel(BookViewModel vm)
        {
            base.InitBookViewModel(vm);
            // The main book is the main view (WT_MAIN, window id 1), which history, daily reading
            // and the browse choosers address. The default document is initialized into the view
            // model first, and only then loaded. switchToBook is false so existing store content
            // stays visible. t.Result rethrows if the lookup faulted.
            _libraryManager.GetDefaultDocumentAsync(WindowType.WT_MAIN).ContinueWith(t =>
            {
                IDocument book = t.Result;
                vm.Init(book, WindowType.WT_MAIN)
                    .ContinueWith(t2 =>
                    {
                        // This continuation runs whether Init succeeded or faulted, and
                        // LoadDocument throws if the default document is null.
                        LoadDocument(book, false);
                    });
            });
        }

        /// <summary>
        /// Opening goes through the book view model's OpenDocumentCommand and does nothing when
        /// CanExecute rejects the document. BookViewModel must be set, because its command is read
        /// without a check.
        /// </summary>
        public void LoadDocument([NotNull] IDocument document, bool switchToBook = true)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            if (switchToBook)
            {
                StoreContent = null;
            }
            var command = BookViewModel.OpenDocumentCommand;
            if (command.CanExecute(document))
            {
                command.Execute(document);
            }
        }
    }
}
