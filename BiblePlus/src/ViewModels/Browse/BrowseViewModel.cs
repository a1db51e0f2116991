/*
 * Drives a browse panel that lets the user pick a navigation style for a document and jump to a
 * typed verse reference. Setting Document reloads two collections: navigation types taken from the
 * document's chooser roots, and browse view types derived from those. Reload then selects the
 * first of each and replaces the view stack with a fresh root navigation view model. The search
 * command parses SearchText as a verse location, then either moves the source book's web text view
 * there or shows a message, and closes the panel. The file also holds a dictionary chooser item
 * with fixed titles and no children, parent or location.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Input;
using core;
using core.sybeTor.library;
using core.sybeTor.location;
using core.sybeTor.navigation;
using core.pelmeTia;
using core.talleVia.application;
using core.talleVia.prideDexs.windows;
using core.melreTor;
using core.melreTor.contentSync;
using core.melreTor.webTextView;
using Microsoft.Practices.Prism.Commands;
using JetBrains.Annotations;
using BiblePlus.ViewModels.Navigation;
using BiblePlus.ViewModels.TextRendering;
using BiblePlus.Views.Windows;

namespace BiblePlus.ViewModels.Browse
{
    [DataContract(Name = "D0490223-83E6-430B-A6F7-ED28E521B5F7")]
    public class BrowseViewModel : NavigationControlViewModel
    {
        private readonly ITextViewManager _textViewManager;
        private readonly ILocalization _localization;

        public BrowseViewModel([NotNull] INotificationCenter notificationCenter,
            [NotNull] ITextViewManager textViewManager,
            [NotNull] ILocalization localization,
            [CanBeNull] IContentSyncManager contentSyncManager) : base(notificationCenter, contentSyncManager)
        {
            if (textViewManager == null) throw new ArgumentNullException("textViewManager");
            if (localization == null) throw new ArgumentNullException("localization");
            _textViewManager = textViewManager;
            _localization = localization;

            _searchCommand = new DelegateCommand(OnSearch);

            // The lambdas read the _document field each time a factory runs, not a value captured
            // here, so each ReloadItems call sees the current document.
            BrowseViewTypes = new otObservableCollection<BrowseViewType>(() => _buildBrowseTypes(_document));
            _navigationTypes = new otObservableCollection<NavigationType>(() => _buildNavigationTypes(_document));
        }

        private readonly otObservableCollection<NavigationType> _navigationTypes;
        private readonly DelegateCommand _searchCommand;
        
        private NavigationType _navigationType;
        private BrowseViewType _browseViewType;
        private string _searchText = "";
        private IDocument _document;
        private BookViewModel _sourceBookViewModel;

        public BookViewModel SourceBookViewModel
        {
            get { return _sourceBookViewModel; }
            set
            {
                SetProperty(ref _sourceBookViewModel, value);
            }
        }

        public IDocument Document
        {
            get { return _document; }
            set
            {
                // Reload runs only when the reference actually changes, because SetProperty
                // returns false for an equal value.
                if (SetProperty(ref _document, value))
                {
                    Reload();
                }
            }
        }

        /// <summary>
        /// A verse chooser enables Grid and List; without one, a TOC or dictionary chooser enables
        /// List alone. Returns null when the document yields no navigation types. For example,
        /// roots with only a TOC give [List], and roots with verse and TOC give [Grid, List].
        /// </summary>
        private static async Task<IEnumerable<BrowseViewType>> _buildBrowseTypes(IDocument document)
        {
            IEnumerable<NavigationType> navigationTypes = await _buildNavigationTypes(document);
            if (navigationTypes.IsNullOrEmpty())
            {
                return null;
            }

            var iSupported = new List<BrowseViewType>();
            if (navigationTypes.Contains(NavigationType.Verse))
            {
                iSupported.Add(BrowseViewType.Grid);
                iSupported.Add(BrowseViewType.List);
            }
            else if (navigationTypes.Contains(NavigationType.TOC) ||
                     navigationTypes.Contains(NavigationType.Dictionary))
            {
                iSupported.Add(BrowseViewType.List);
            }
            return iSupported;
        }

        /// <summary>
        /// Adds Verse, TOC and Dictionary in that fixed order, each at most once, according to the
        /// kinds of chooser roots present. Returns null for a null document or no roots, and an
        /// empty list if no root is of a known kind.
        /// </summary>
        private static async Task<IEnumerable<NavigationType>> _buildNavigationTypes(IDocument document)
        {
            if (document == null)
            {
                return null;
            }
            IList<IChooserRoot> roots = await document.GetDocumentChoosersAsync();
            if (roots.IsNullOrEmpty())
            {
                return null;
            }

            var iSupported = new List<NavigationType>();
            if (roots.OfType<IVerseChooserRoot>().Any())
            {
                iSupported.Add(NavigationType.Verse);
            }
            if (roots.OfType<ITOCChooserRoot>().Any())
            {
                iSupported.Add(NavigationType.TOC);
            }
            if (roots.OfType<IDictionaryChooserRoot>().Any())
            {
                iSupported.Add(NavigationType.Dictionary);
            }
            return iSupported;
        }

        private async void Reload()
        {
            // Both collections are refilled before anything below reads them; the browse types
            // fetch the document's choosers a second time through _buildNavigationTypes.
            await Task.WhenAll(_navigationTypes.ReloadItems(), BrowseViewTypes.ReloadItems());
            // The stack is emptied first, so the NavigationType setter below updates no old views,
            // and the new root receives the settled type directly.
            Views.Clear();
            // NavigationType is set before BrowseViewType because a changed BrowseViewType can
            // override it. For example, roots with only a TOC give NavigationType TOC, and List
            // then keeps TOC unless the document uses verses for its TOC, in which case it falls
            // to Verse.
            NavigationType = _navigationTypes.FirstOrDefault();
            BrowseViewType = BrowseViewTypes.FirstOrDefault();
            var newRootNavViewModel = IoC.Get<BookRootNavigationViewModel>();
            newRootNavViewModel.Document = _document;
            newRootNavViewModel.NavigationType = NavigationType;
            ReplaceWith(newRootNavViewModel);
        }

        public otObservableCollection<BrowseViewType> BrowseViewTypes { get; private set; }


        public virtual IList<NavigationType> NavigationTypes
        {
            get { return _navigationTypes; }
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (SetProperty(ref _searchText, value))
                {
                    _searchCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// After the base close, views are popped for as long as CanPopView allows, which unwinds
        /// any drill-down made while browsing.
        /// </summary>
        protected override void RaiseClose(object sender = null, EventArgs e = null)
        {
            base.RaiseClose(sender, e);
            while (CanPopView())
            {
                PopViewModel();
            }
        }

        /// <summary>
        /// Much of the code that uses this object was written with the assumption that
        /// there would be a single content object. The consequence of that assumption
        /// is that we need to return an object instead of having an object in the Views collection
        /// that represents the real content.
        /// </summary>
        public ViewModelBase Content
        {
            get { return this; }
        }

        public NavigationType NavigationType
        {
            get { return _navigationType; }
            set
            {
                SetProperty(ref _navigationType, value);
                // The new type is pushed to every root navigation view on the stack even when the
                // value is unchanged, because the result of SetProperty is ignored here.
                foreach (BookRootNavigationViewModel viewModel in Views.OfType<BookRootNavigationViewModel>()) viewModel.NavigationType = value;
            }
        }

        public BrowseViewType BrowseViewType
        {
            get { return _browseViewType; }
            set
            {
                if (SetProperty(ref _browseViewType, value))
                {
                    // Grid always means verse navigation. List, and any other value, choose TOC
                    // when it is offered and the document does not use verses for its TOC,
                    // otherwise Dictionary when offered, otherwise Verse.
                    switch (_browseViewType)
                    {
                        case BrowseViewType.Grid:
                            NavigationType = NavigationType.Verse;
                            break;
                        case BrowseViewType.List:
                        default:
                            IList<NavigationType> types = NavigationTypes;
                            if (types != null)
                            {
                                if (types.Contains(NavigationType.TOC) && !_document.UseVerseForTOC())
                                {
                                    NavigationType = NavigationType.TOC;
                                    break;
                                }
                                if (types.Contains(NavigationType.Dictionary))
                                {
                                    NavigationType = NavigationType.Dictionary;
                                    break;
                                }
                                NavigationType = NavigationType.Verse;
                            }
                            break;
                    }
                }
            }
        }

        public ICommand SearchCommand
        {
            get { return _searchCommand; }
        }

        /// <summary>
        /// Blank text does nothing and leaves the panel open. Otherwise the panel closes whether
        /// the move succeeded or the not-found message was shown; SearchText is cleared only on
        /// failure.
        /// </summary>
        private async void OnSearch()
        {
            string searchString = SearchText;
            if (String.IsNullOrWhiteSpace(searchString))
            {
                return;
            }

            IVerseLocation location = VerseLocation.Parse(searchString);
            IWebTextView webView = _sourceBookViewModel == null ? null : _sourceBookViewModel.WebTextView;
            if (webView != null && location != null)
            {
                await webView.ChangeLocationAsync(location, true);
            }
            else
            {
                // With no web view the book part is empty, so for the text xyz the message reads:
                // Could not find 'xyz' in .
                string title = string.Format("Could not find '{0}' in {1}", searchString, webView == null ? "" : webView.Book.Title);
                IoC.Get<IMessage>().Show(title, "");
                SearchText = "";
            }

            RaiseClose();
        }
    }

    /// <summary>
    /// A chooser entry whose two titles and group are localized through IoC on every read. It
    /// reports no children, parent or location, is not a leaf and never navigates.
    /// </summary>
    internal class DictionaryBrowserItem : IChooserItem
    {
        public string ToOTString()
        {
            return ToString();
        }

        public string Title
        {
            get { return IoC.Get<ILocalization>().Localize("Browse Dictionary"); }
        }

        public string ShortTitle
        {
            get { return Title; }
        }

        public Task<IList<IChooserItem>> GetChildrenDataAsync()
        {
            return Task.FromResult((IList<IChooserItem>) null);
        }

        public IList<IChooserItem> Children
        {
            get { return null; }
        }

        public string Group
        {
            get { return IoC.Get<ILocalization>().Localize("Dictionary"); }
        }

        public IChooserItem Parent
        {
            get { return null; }
        }

        public ChooserType ChooserType
        {
            get { return ChooserType.Citation; }
        }

        public bool IsLeaf
        {
            get { return false; }
        }

        public bool ShouldNavigate()
        {
            return false;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local before the null check, so an unsubscribe between the
        /// check and the call cannot leave it null.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public IDocumentLocation GetLocation()
        {
            return null;
        }
    }
}
