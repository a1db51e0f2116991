/*
 * View models for searching Bible resources, driven by a query string and a selected filter.
 * Setting SearchString reloads autocomplete suggestions and results, and reloading ends in
 * LoadGroups. LoadGroups calls SetupSearch, which registers for progress notifications, resolves
 * the filter and sanitizes the term, then hands the term to the engine. One static SearchFilters
 * collection is built by the first instance constructed and shared by every instance. Two
 * subclasses narrow the search to a single document or to an open book's web text view, and a
 * nested state class saves and restores the query and filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using BiblePlus.Extensions;
using BiblePlus.ViewModels.Navigation;
using BiblePlus.ViewModels.ResourceGuide;
using BiblePlus.ViewModels.TextRendering;
using JetBrains.Annotations;
using core;
using core.pelmeTia;
using core.talleVia.application;
using core.sybeTor.bibleInfo;
using core.sybeTor.ePub.index;
using core.sybeTor.history;
using core.sybeTor.library;
using core.sybeTor.location;
using core.sybeTor.search;
using core.otData.managedData;
using core.melreTor;
using core.melreTor.webTextView;
using core.pelteTo;
using core.pelteTo.displayable;
using core.pelteTo.location;
using Microsoft.Practices.Prism.Commands;
using Microsoft.HockeyApp;
using StructureMap;
using BiblePlus.ViewModels.Windows;

namespace BiblePlus.ViewModels.Search
{
	[DataContract(Name = "B464C18E-692D-4014-B94E-214AB340052E")]
	public class SearchBaseViewModelBase : ResourceListViewModel, INotificationListener
	{
		// Make this a singleton for the reasons mentioned below
		public static readonly FilterItem ENTIRE_BIBLE_FILTER = new FilterItem(IoC.Get<ILocalization>().Localize("Entire Bible"));

		// Needs to be static because we want to ensure that all instances of this class
		// have the exact same instance of this collection
		public static readonly otObservableCollection<FilterItem> SearchFilters;
		/// <summary>
		/// Filled through the loader passed in the constructor, which calls LoadSuggestions, so
		/// each subclass's override decides what the suggestions are scoped to.
		/// </summary>
		public otObservableCollection<object> AutoCompleteSuggestions { get; }

		private readonly INotificationCenter _notificationCenter;
		/// <summary>
		/// The same engine supplies search results, suggestions, progress values and term
		/// sanitizing.
		/// </summary>
		private readonly ISearchAllEngine _searchAllEngine;
		private readonly MainViewModel _mainViewModel;

		public SearchBaseViewModelBase(
			[NotNull] IRCRelatedContent relatedContent,
			[NotNull] INotificationCenter notificationCenter,
			ILibrary library,
			IPopupHelper popupHelper,
			[NotNull] ILocalization localization,
			[NotNull] ISearchContextManager searchContextManager,
			[NotNull] ISearchAllEngine searchAllEngine,
			[NotNull] MainViewModel mainViewModel,
			IHistoryManager historyManager) : base(relatedContent, library, notificationCenter, popupHelper, historyManager)
		{
			if (notificationCenter == null)
				throw new ArgumentNullException(nameof(notificationCenter));
			if (localization == null)
				throw new ArgumentNullException(nameof(localization));
			if (searchContextManager == null)
				throw new ArgumentNullException(nameof(searchContextManager));
			if (searchAllEngine == null)
				throw new ArgumentNullException(nameof(searchAllEngine));
			if (mainViewModel == null)
				throw new ArgumentNullException(nameof(mainViewModel));

			this._notificationCenter = notificationCenter;
			this._searchAllEngine = searchAllEngine;
			this._mainViewModel = mainViewModel;

			// The command reloads with 0 as the first argument, while the SearchString setter
			// passes 400.
			this.SearchCommand = new DelegateCommand(() => this.ReloadItems(0, false));

			// Assigned to the field rather than the property so that the setter's reload does not
			// run during construction.
			this._selectedFilter = ENTIRE_BIBLE_FILTER;
			SetFilterCommand = new DelegateCommand<FilterItem>(this.OnSetFilter);

			this.AutoCompleteSuggestions = new otObservableCollection<object>(async () => (await this.LoadSuggestions()), true);

			// Only SearchRangesChanged is registered for the object's lifetime;
			// SearchProgressUpdate is registered in SetupSearch for each search and removed by the
			// base LoadGroups once SearchAll returns.
			this._notificationCenter.Register(this, "SearchRangesChanged");

			// The jump table picks a handler by the type of the activated item: a book link, a
			// link to the hits in one document, or a single hit.
			this._jumpTable.AddHandler<IRCBookLink, bool>(this.HandleBookLink);
			this._jumpTable.AddHandler<IRCSearchHitsInDocumentLink, bool>(this.HandleSearchHitsLink);
			this._jumpTable.AddHandler<IRCSearchHit, bool>(this.HandleSearchHit);

			// Locking on the shared ENTIRE_BIBLE_FILTER instance means only the first constructor
			// to get here builds SearchFilters; later instances see it is non-null and skip.
			// SetReadonlyField is needed because the field is static readonly.
			lock (ENTIRE_BIBLE_FILTER)
			{
				if (SearchFilters == null)
				{
					this.SetReadonlyField(() => SearchFilters, new otObservableCollection<FilterItem>(() =>
					{
						// When no fetch controller is returned, the loader yields null. Otherwise
						// it keeps only filters whose user priority is greater than -1, ordered by
						// that column, so priorities 3, 0 and -1 keep 3 and 0. ENTIRE_BIBLE_FILTER
						// is not part of this list.
						var fetchController = searchContextManager.CreateFetchController<IManagedSearchFilter>(ManagedSearchFilter.TableName());
						if (fetchController == null)
							return null;
						var query = string.Format("{0} > ?", ManagedSearchFilter.USER_PRIORITY_COL);
						fetchController.SetPredicate(query, -1);
						fetchController.SetSortDescriptors(ManagedSearchFilter.USER_PRIORITY_COL);
						return fetchController.NotNull().Select(x => new FilterItem(x));
					},true));
				}
			}
		}

		/// <summary>
		/// A blank string yields null without calling the engine; otherwise suggestions are scoped
		/// to the book open in the main view model.
		/// </summary>
		protected virtual async Task<IList<object>> LoadSuggestions()
		{
			if (!String.IsNullOrWhiteSpace(_searchString))
				return (await _searchAllEngine.GetAutoCompleteSuggestionsAsync(_searchString, _mainViewModel.BookViewModel.Book, int.MaxValue)).ToList<object>();
			return null;
		}

		private FilterItem _selectedFilter;
		public FilterItem SelectedFilter
		{
			get
			{
				return _selectedFilter;
			}
			set
			{
				// SetProperty returns true only when the value changes, so selecting the current
				// filter again does not rerun the search.
				if (this.SetProperty(ref _selectedFilter, value))
					this.ReloadItems(0, false);
			}
		}

		private void OnSetFilter(FilterItem filter)
		{
			// A null command parameter falls back to ENTIRE_BIBLE_FILTER, so this command never
			// leaves SelectedFilter null.
			this.SelectedFilter = filter ?? ENTIRE_BIBLE_FILTER;
		}

		public DelegateCommand<FilterItem> SetFilterCommand { get; }

		public virtual void HandleNotification(object sender, string notificationName, object notificationData)
		{
			if (notificationName == "SearchProgressUpdate")
			{
				// The engine's progress is scaled by 100, so 0.25 becomes 25.
				this.PercentComplete = this._searchAllEngine.SearchProgress() * 100.0f;
			}
			else if (notificationName == "SearchRangesChanged")
			{
				// The collection is static, so reloading it here updates the filter list for every
				// instance at once.
				SearchFilters.ReloadItems();
			}
		}

		protected string _searchString;
		public string SearchString
		{
			get
			{
				return _searchString;
			}
			set
			{
				// Clearing NoSearchResults before the reload hides the previous search's
				// empty-result state while the new search runs.
				if (this.SetProperty(ref _searchString, value))
				{
					this.AutoCompleteSuggestions.ReloadItems(400);
					this.NoSearchResults = false;
					this.ReloadItems(400, false);
				}
			}
		}

		private bool _searchInProgress;
		public bool SearchInProgress
		{
			get
			{
				return _searchInProgress;
			}
			set
			{
				this.SetProperty(ref _searchInProgress, value);
			}
		}

		private double _percentComplete;
		public double PercentComplete
		{
			get
			{
				return _percentComplete;
			}
			set
			{
				this.SetProperty(ref _percentComplete, value);
			}
		}

		public DelegateCommand SearchCommand { get; }

		/// <summary>
		/// Runs on the thread pool and calls the blocking SearchAll. Progress notifications
		/// arriving between SetupSearch's Register and the Unregister below update PercentComplete.
		/// A null or empty result sets NoSearchResults, which the SearchString setter clears again.
		/// </summary>
		protected override Task<IList<IRCDisplayableGroup>> LoadGroups()
		{
			return Task.Run(() =>
			{
				string term;
				IManagedSearchFilter filter;
				if (!this.SetupSearch(out term, out filter))
					return null;

				this.SearchInProgress = true;
				var results = _searchAllEngine.SearchAll(term, filter);
				IoC.Get<INotificationCenter>().Unregister(this, "SearchProgressUpdate");
				this.SearchInProgress = false;

				if (results.IsNullOrEmpty())
				{
					this.NoSearchResults = true;
				}

				return results;
			});
		}

		/// <summary>
		/// Both outputs start as null so callers have defined values when it returns false. On a
		/// true result it has already registered this object for SearchProgressUpdate.
		/// </summary>
		protected bool SetupSearch(out string term, out IManagedSearchFilter filter)
		{
			term = null;
			filter = null;


			var str = this.SearchString;
			if (str.IsNullOrWhiteSpace())
				return false;
			_notificationCenter.Register(this, "SearchProgressUpdate");
			FilterItem selectedFilter;
			// ENTIRE_BIBLE_FILTER is built from a title alone, so choosing it leaves filter null.
			if (this.SelectedFilter.IsOfType(out selectedFilter))
				filter = selectedFilter.SearchFilter;
			term = _searchAllEngine.SanitizeStringForSearch(str);
			return true;
		}

		private bool _noSearchResults;
		public bool NoSearchResults
		{
			get
			{
				return _noSearchResults;
			}
			set
			{
				this.SetProperty(ref _noSearchResults, value);
			}
		}


		private Task<NavigableViewModelBase> HandleBookLink(IRCBookLink bookLink, bool doPopup)
		{
			var document = bookLink.Document;
			return Task.FromResult((NavigableViewModelBase)null);
		}

		/// <summary>
		/// Writes the fields directly instead of the properties, so the new view model gets the
		/// query and filter without its setters starting a reload.
		/// </summary>
		private Task<NavigableViewModelBase> HandleSearchHitsLink(IRCSearchHitsInDocumentLink searchHitsLink, bool doPopup)
		{
			var searchLinkViewModel = IoC.Get<SearchLinkViewModelBase>();
			searchLinkViewModel.SearchHitsLink = searchHitsLink;
			searchLinkViewModel._selectedFilter = this.SelectedFilter;
			searchLinkViewModel._searchString = this.SearchString;
			return Task.FromResult((NavigableViewModelBase)searchLinkViewModel);
		}

		/// <summary>
		/// Without a navigation parent no view is produced. Otherwise the BookViewModel is returned
		/// at once, while Init and the following move to the hit location are still running in the
		/// continuation. The window type follows whether the parent is in a popup.
		/// </summary>
		protected virtual Task<NavigableViewModelBase> HandleSearchHit(IRCSearchHit searchHit, bool doPopup)
		{
			var parent = this.NavigationParent;
			if(parent != null)
			{
			    var document = searchHit.GetDocument();
			    var bookVm = IoC.Get<BookViewModel>();
			    bookVm.Init(document, parent.IsInPopup ? WindowType.WINDOW_TYPE_POP_UP : WindowType.WINDOW_TYPE_MAIN_WINDOW)
                    .ContinueWith(t =>
                    {
                        return bookVm.ChangeLocationAsync(searchHit.GetHitLocation(), true);
                    });
                return Task.FromResult((NavigableViewModelBase)bookVm);
            }
			return Task.FromResult((NavigableViewModelBase)null);
		}

		/// <summary>
		/// Persists the query text and the object id of the selected managed filter, where 0 stands
		/// for no managed filter.
		/// </summary>
		[DataContract(Name = "E82E6384-43BA-4F93-BC69-FB022B127C2A")]
		[KnownType(typeof(SearchBaseViewModelState<SearchBaseViewModelBase>))]
		public class SearchBaseViewModelState<T> : NavigatableViewModelState<T> where T : SearchBaseViewModelBase
		{
			[DataMember]
			private string _searchString;

			[DataMember]
			private long _searchfilter;

			public override async Task LoadState(T vm)
			{
				await base.LoadState(vm);

				// Fields are set directly so that restoring does not start a search. A saved id
				// that matches no loaded filter, for example 7 after that filter is gone, makes
				// FirstOrDefault leave the selected filter null.
				vm._searchString = this._searchString;
				if (this._searchfilter != 0)
					vm._selectedFilter = SearchFilters.Where(f => f.SearchFilter != null).FirstOrDefault(f => f.SearchFilter.GetObjectId() == this._searchfilter);
			}

			public override async Task SaveState(T vm)
			{
				await base.SaveState(vm);

				this._searchString = vm._searchString;
				var filter = vm._selectedFilter;
				// Only a managed filter stores its id. Entire Bible leaves _searchfilter at its
				// default 0, which LoadState skips.
				if (filter != null && filter != ENTIRE_BIBLE_FILTER)
					this._searchfilter = filter.SearchFilter.GetObjectId();
			}
		}

		/// <summary>
		/// Either a title-only item, as ENTIRE_BIBLE_FILTER is, or a wrapper around a managed
		/// filter whose title is filled in asynchronously.
		/// </summary>
		public class FilterItem : ViewModelBase
		{
			public IManagedSearchFilter SearchFilter { get; }

			public FilterItem(string title)
			{
				_title = title;
			}

			public FilterItem(IManagedSearchFilter filter)
			{
				this.SearchFilter = filter;
				// Until GetTitleAsync completes, _title is null and ToString returns null.
				filter.GetTitleAsync().ContinueWith(t => _title = t.Result);
			}

			public override string ToString()
			{
				return _title;
			}

			private string _title;

			public override int GetHashCode()
			{
				if (this.SearchFilter == null)
					return _title.GetHashCode();
				return this.SearchFilter.GetHashCode();
			}

			/// <summary>
			/// Items that wrap a managed filter compare by that filter. Any two title-only items
			/// are equal whatever their titles, and a title-only item never equals a wrapping one.
			/// </summary>
			public override bool Equals(object obj)
			{
				if (obj == null)
					return false;
				if (this == obj)
					return true;
				var filter = obj as FilterItem;
				if (filter == null)
					return false;
				if (filter.SearchFilter == null && this.SearchFilter == null)
					return true;
				if (filter.SearchFilter == null && this.SearchFilter != null)
					return false;
				if (filter.SearchFilter != null && this.SearchFilter == null)
					return false;
				return this.SearchFilter.Equals(filter.SearchFilter);
			}
		}

		/// <summary>
		/// Subclasses use this too, so their state is saved as the base state type.
		/// </summary>
		public override async Task<ViewModelState> CreateState()
		{
			var state = new SearchBaseViewModelState<SearchBaseViewModelBase>();
			await state.SaveState(this);
			return state;
		}
	}

	/// <summary>
	/// Scopes suggestions and search to the document passed to Init. Before Init, LoadGroups
	/// returns null.
	/// </summary>
	[DataContract(Name = "D828730E-4E6E-452A-8FF7-6E5FBC4FD639")]
	public class SearchInDocumentViewModelBase : SearchBaseViewModelBase
	{
		/// <summary>
		/// The base class keeps its engine field private, so this class holds its own reference to
		/// the same engine.
		/// </summary>
		private readonly ISearchAllEngine _searchAllEngine;

		public SearchInDocumentViewModelBase(
			[NotNull] IRCRelatedContent relatedContent,
			INotificationCenter notificationCenter,
			ILibrary library,
			IPopupHelper popupHelper,
			ILocalization localization,
			ISearchContextManager searchContextManager,
			[NotNull] ISearchAllEngine searchAllEngine,
			MainViewModel mainViewModel,
			IHistoryManager historyManager)
			: base(relatedContent, notificationCenter, library, popupHelper, localization, searchContextManager, searchAllEngine, mainViewModel, historyManager)
		{
			if (searchAllEngine == null)
				throw new ArgumentNullException(nameof(searchAllEngine));
			this._searchAllEngine = searchAllEngine;
		}

		protected override async Task<IList<object>> LoadSuggestions()
		{
			if (!String.IsNullOrWhiteSpace(_searchString))
				return (await _searchAllEngine.GetAutoCompleteSuggestionsAsync(_searchString, this._document, int.MaxValue)).ToList<object>();
			return null;
		}

		private IDocument _document;

		public void Init([NotNull] IDocument document)
		{
			if (document == null)
				throw new ArgumentNullException(nameof(document));
			this._document = document;
		}

		/// <summary>
		/// Unlike the base version, this awaits the engine's async document search instead of
		/// wrapping it in Task.Run.
		/// </summary>
		protected override async Task<IList<IRCDisplayableGroup>> LoadGroups()
		{
			string term;
			IManagedSearchFilter filter;
			if (!this.SetupSearch(out term, out filter))
				return null;
			if (this._document == null)
				return null;
			return await _searchAllEngine.SearchResultsForDocumentAsync(term, this._document, filter);
		}
	}

	/// <summary>
	/// Searches inside the text of a BookViewModel given to Init. Activating a hit moves that book
	/// and closes the search instead of opening a new view.
	/// </summary>
	[DataContract(Name = "CC3EBDDF-DCC2-4E87-9853-2C70660EF898")]
	public class SearchInBookViewModelBase : SearchBaseViewModelBase
	{
		private readonly ISearchAllEngine _searchAllEngine;

		public SearchInBookViewModelBase(
			[NotNull] IRCRelatedContent relatedContent,
			INotificationCenter notificationCenter,
			ILibrary library,
			IPopupHelper popupHelper,
			ILocalization localization,
			ISearchContextManager searchContextManager,
			[NotNull] ISearchAllEngine searchAllEngine,
			MainViewModel mainViewModel,
			IHistoryManager historyManager)
			: base(relatedContent, notificationCenter, library, popupHelper, localization, searchContextManager, searchAllEngine, mainViewModel, historyManager)
		{
			if (searchAllEngine == null)
				throw new ArgumentNullException(nameof(searchAllEngine));
			this._searchAllEngine = searchAllEngine;

			_nextResultCommand = new DelegateCommand(this.OnNextResult);
			_previousResultCommand = new DelegateCommand(this.OnPreviousResult);
		}

		/// <summary>
		/// Reads _targetBookViewModel, so Init must run before suggestions load.
		/// </summary>
		protected override async Task<IList<object>> LoadSuggestions()
		{
			if (!String.IsNullOrWhiteSpace(_searchString))
				return (await _searchAllEngine.GetAutoCompleteSuggestionsAsync(_searchString, _targetBookViewModel.Book, int.MaxValue)).ToList<object>();
			return null;
		}

		/// <summary>
		/// Moves the existing book to the hit, requests close, and returns no new view model.
		/// </summary>
		protected override async Task<NavigableViewModelBase> HandleSearchHit(IRCSearchHit searchHit, bool doPopup)
		{
			await _targetBookViewModel.ChangeLocationAsync(searchHit.GetHitLocation(), true);
			this.RaiseRequestClose();

			return null;
		}

		private BookViewModel _targetBookViewModel;
		private bool _shouldHighlightResults;

		/// <summary>
		/// Highlighting of hits in the web text view stays off unless true is passed.
		/// </summary>
		public void Init([JetBrains.Annotations.NotNull] BookViewModel bookViewModel, bool shouldHighlightResults = false)
		{
			if (bookViewModel == null)
				throw new ArgumentNullException(nameof(bookViewModel));

			_targetBookViewModel = bookViewModel;
			_shouldHighlightResults = shouldHighlightResults;
		}

		private readonly DelegateCommand _nextResultCommand;
		public ICommand NextResultCommand { get { return this._nextResultCommand; } }
		/// <summary>
		/// Both navigation commands do nothing while the target book has no web text view.
		/// </summary>
		private void OnNextResult()
		{
			this._targetBookViewModel.WebTextView?.MoveToNextSearchHit();
		}

		private readonly DelegateCommand _previousResultCommand;
		public ICommand PreviousResultCommand { get { return this._previousResultCommand; } }
		private void OnPreviousResult()
		{
			this._targetBookViewModel.WebTextView?.MoveToPreviousSearchHit();
		}

		/// <summary>
		/// Returns null when the book has no web text view or the query is blank.
		/// </summary>
		protected override Task<IList<IRCDisplayableGroup>> LoadGroups()
		{
			return Task.Run(() =>
			{
				var webTextView = _targetBookViewModel.WebTextView;
				if (webTextView == null) return null;


				var hasSearchHitsToHighlight = false;
				try
				{
					string term;
					IManagedSearchFilter filter;
					if (!this.SetupSearch(out term, out filter))
						return null;

					// A wildcard is appended unless the term already has *, a quote or a
					// parenthesis, so lov becomes lov* while "love" is left as it is.
					if (!Regex.IsMatch(term, "[*\"(]"))
					{
						term += "*";
					}

					// If the term parses as a verse reference in this book, and the book's verse
					// data lists chapters for that book number, the view jumps there first. The
					// Result calls block this pool thread.
					var location = ((IDocumentLocation)Location.BuildFromDocumentAndVerseReferenceAsync(webTextView.Book, term).Result)?.GetVerseLocation();
					var changedLocation = false;
					if (location != null && location.GetBook() > 0)
					{
						var verseData = webTextView.Book.GetMainEPubResource().GetVerseDataAsync().Result;
						if (verseData?.GetChapterNumbersForBook(location.GetBook())?.Any() ?? false)
						{
							webTextView.ChangeLocationAsync(location, true);
							changedLocation = true;
						}
					}

					var results = _searchAllEngine.SearchResultsForStringInWebTextView(term, webTextView, filter);

					// The hits are flattened out of every group, and the second argument is true
					// only when no jump to a reference happened above.
					if (_shouldHighlightResults)
					{
						var hits = results.SelectMany(g => g.Children).OfType<IRCSearchHit>().Select(hit => hit.SearchHit).ToList();
						hasSearchHitsToHighlight = hits.Any();
						webTextView.SetSearchHitsToHighlight(hits, !changedLocation);
					}
					return results;
				}
				finally
				{
					// Runs on every exit, including a blank query or an exception. When
					// highlighting is on but nothing was highlighted, it clears the view's earlier
					// highlights.
					if (_shouldHighlightResults && !hasSearchHitsToHighlight && webTextView != null)
					{
						webTextView.SetSearchHitsToHighlight(null, false);
					}
				}
			});
		}
	}
}
