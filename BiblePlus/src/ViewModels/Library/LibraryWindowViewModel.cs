/*
 * Drives a library window that lists documents from a selected category or from a title and author
 * search, and opens or downloads the chosen one. The top categories (all books, recently opened,
 * favorites) are built at construction, while the per-collection categories load lazily on first
 * access. Each CategoryItem carries an accessor that returns its documents. Changing the category
 * clears the search and reloads, and changing the search text also reloads. A non-blank search
 * with hits takes precedence over the category, and the nested state class saves the selected
 * category's title and restores the selection by looking that title up again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using BiblePlus.Extensions;
using BiblePlus.ViewModels.Navigation;
using BiblePlus.ViewModels.Windows;
using core.sybeTor.library;
using core.sybeTor.library.store;
using core.sybeTor.search;
using core.pelmeTia;
using core.talleVia.application;
using core.pelteTo.displayable;
using JetBrains.Annotations;

namespace BiblePlus.ViewModels.Library
{
    [DataContract(Name = "BD61D166-7A02-455B-9170-A48FB5A58728")]
    public class LibraryWindowViewModel : CollectionViewModelBase<IDocument>, INotificationListener
    {
        private readonly ILibrary _library;
        private readonly ISearchAllEngine _searchAllEngine;
        private readonly MainViewModel _mainWindowViewModel;
        /// <summary>
        /// Created only when BookCategories or the state restore first reads it, so the
        /// per-collection query does not run until it is needed.
        /// </summary>
        private readonly Lazy<otObservableCollection<CategoryItem>> _bookCategories;
        private readonly otObservableCollection<CategoryItem> _topCategories;
        private CategoryItem _selectedCategory;
        private string _searchText;
        private readonly IProductDownloadManager _downloadManager;

        public LibraryWindowViewModel([NotNull] INotificationCenter notificationCenter, [NotNull] ILibrary library,
            [NotNull] ISearchAllEngine searchAllEngine, [NotNull] MainViewModel mainWindowViewModel, [NotNull] IProductDownloadManager downloadManager)
        {
            if (notificationCenter == null) throw new ArgumentNullException(nameof(notificationCenter));
            if (library == null) throw new ArgumentNullException(nameof(library));
            if (searchAllEngine == null) throw new ArgumentNullException(nameof(searchAllEngine));
            if (mainWindowViewModel == null) throw new ArgumentNullException(nameof(mainWindowViewModel));
            if (downloadManager == null) throw new ArgumentNullException(nameof(downloadManager));

            _library = library;
            _searchAllEngine = searchAllEngine;
            _mainWindowViewModel = mainWindowViewModel;
            _downloadManager = downloadManager;

            notificationCenter.Register(this, "LibraryChangedEvent");

            // The same All Books instance is selected here and placed first in the top categories,
            // so the selection matches an item in that list.
            var allBooksCategory = new CategoryItem("All Books", () => _library.GetAllDocumentsAsync());
            SelectedCategory = allBooksCategory;
            _bookCategories = new Lazy<otObservableCollection<CategoryItem>>(() => new otObservableCollection<CategoryItem>(_loadBookCategories, true));

            _topCategories = new otObservableCollection<CategoryItem>(() => new[]
            {
                allBooksCategory,
                new CategoryItem("Recently Opened", () =>  _library.GetRecentDocumentsAsync()),
                new CategoryItem("Favorites", () => _loadFavorites())
            },
            true);
        }

        private async Task<IList<IDocument>> _loadFavorites()
        {
            var cat = await _library.GetFavoritesCategoryAsync();
            return await Task.Run(() => cat.GetDocuments(true));
        }

        // INotificationListener

        public void HandleNotification(object sender, string notificationName, object notificationData)
        {
            // The category list is reloaded only if it has already been created; otherwise its
            // first access loads current data anyway.
            if (_bookCategories.IsValueCreated)
            {
                // Categories match by title, so the one the list box has selected stays in the list
                // (a new item in its place would be unselected, and the list would write null back).
                _bookCategories.Value.ReloadItemsWithMerge((a, b) => a.Title == b.Title, 300);
            }
            ReloadItems(500, false);
        }

        // Categories

        public IEnumerable<CategoryItem> BookCategories => _bookCategories.Value;

        private async Task<IEnumerable<CategoryItem>> _loadBookCategories()
        {
            var collections = await _library.GetAllCategoriesAsync(false);
            // Each collection becomes a category whose accessor fetches the collection's documents
            // on a worker thread when the category is queried.
            return collections.Select(x => new CategoryItem(x.GetCollectionTitle(), () => Task.Run(() => x.GetDocuments(false))));
        }

        public IEnumerable<CategoryItem> TopCategories => _topCategories;

        public CategoryItem SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                if (SetProperty(ref _selectedCategory, value))
                {
                    // Selecting a category clears the search, so the list shows that category
                    // rather than old search hits.
                    SearchText = null;
                    ReloadItems(0, false);
                }
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (SetProperty(ref _searchText, value))
                {
                    ReloadItems(300, false);
                }
            }
        }

        protected override Task<IList<IDocument>> LoadItems()
        {
            return Task.Run<IList<IDocument>>(() =>
            {
                // The search text is read once, so the whole load uses one value even if the
                // property changes meanwhile.
                var searchText = _searchText;
                if (searchText.NotNullOrWhiteSpace())
                {
                    var hits = new List<IDocument>();

                    var result1 = _searchAllEngine.SearchForBookTitleHitsInLibrary(searchText);
                    if (result1 != null) hits.AddRange(result1.OfType<IRCBookLink>().Select(x => x.Document).NotNull());

                    var result2 = _searchAllEngine.SearchForAuthorHitsInLibrary(searchText);
                    if (result2 != null) hits.AddRange(result2.OfType<IRCBookLink>().Select(x => x.Document).NotNull());

                    if (hits.Any())
                    {
                        // Title and author hits are merged, sorted by title with ordinal
                        // comparison and deduplicated by object id, so a book matching both
                        // searches appears once. Example: a search for "Lu" that finds "Luke" both
                        // by title and by author yields a single "Luke" entry.
                        hits.Sort((x, y) => string.Compare(x.Title, y.Title, StringComparison.Ordinal));
                        return hits.Distinct(x => x.GetObjectId()).ToList();
                    }
                }


                // With a blank search or no hits, the list falls back to the selected category's
                // documents, or to null if no category is selected or the accessor yields null.
                return SelectedCategory?.Accessor().Result?.ToList();
            });
        }

        protected override async Task OnItemSelected(IDocument document)
        {
            if (document == null) return;

            // Local documents open in the main window; others are queued for download by their
            // product id.
            if (document.IsLocal)
            {
                _mainWindowViewModel.LoadDocument(document, true);
            }
            else
            {
                _downloadManager.StartDownloadOfDocumentFromProductIds(new[] { document.GetProductId() }, true, true);
            }
        }

        #region State

        [DataContract(Name = "F0BDC5FD-C4B2-40F3-9684-69F66258F4C5")]
        [KnownType(typeof(LibraryWindowViewModelState<LibraryWindowViewModel>))]
        public class LibraryWindowViewModelState<T> : NavigableViewModelBase.NavigatableViewModelState<T> where T: LibraryWindowViewModel
        {
            [DataMember] private string _selectedCategoryTitle;

            public override async Task LoadState(T vm)
            {
                await base.LoadState(vm);

                if (!_selectedCategoryTitle.IsNullOrWhiteSpace())
                {
                    // Both category lists are reloaded first so the saved title can be matched
                    // against current items; this also creates the lazy book categories.
                    await Task.WhenAll(vm._topCategories.ReloadItems(0), vm._bookCategories.Value.ReloadItems(0));
                    // Top categories are searched before book categories, so a collection with the
                    // same title as a top category loses to it. If no title matches, the current
                    // selection stays.
                    var cat = vm._topCategories.Concat(vm._bookCategories.Value).FirstOrDefault(x => x.Title == _selectedCategoryTitle);
                    if (cat != null)
                    {
                        // Assigning through the property clears the search text and reloads the
                        // list.
                        vm.SelectedCategory = cat;
                    }
                }
            }

            public override async Task SaveState(T vm)
            {
                await base.SaveState(vm);

                var selectedCategory = vm._selectedCategory;
                if (selectedCategory != null)
                {
                    // Only the title is saved, so a restore works by matching names.
                    _selectedCategoryTitle = selectedCategory.Title;
                }
            }
        }

        public override async Task<ViewModelBase.ViewModelState> CreateState()
        {
            // The state is filled from the current view model at once, so it records the selection
            // as of this call.
            var state = new LibraryWindowViewModelState<LibraryWindowViewModel>();
            await state.SaveState(this);
            return state;
        }

        #endregion
    }
}
