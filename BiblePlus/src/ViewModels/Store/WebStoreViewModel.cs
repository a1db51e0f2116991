/*
 * Drives a web store page through a single URI string that falls back to the store home page while
 * unset. Pages named by enum value map to URLs through the URL manager. As a search target it
 * turns search text into a store search URL, or the home page when the text is blank. The snapshot
 * state saves only the explicitly set URI.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BiblePlus.ViewModels.Navigation;
using BiblePlus.ViewModels.Search;
using core;
using core.melreTor.util;
using JetBrains.Annotations;
using Microsoft.Practices.Prism.Commands;
using System.Runtime.Serialization;
using System.Windows.Input;
using BiblePlus.ViewModels.History;
using core.pelmeTia;

namespace BiblePlus.ViewModels.Store
{
	[DataContract(Name = "FF60C7EB-0B21-42ED-AB90-46F4B202E10D")]
	public class WebStoreViewModel : NavigableViewModelBase, ISearchTarget, IHistoryContext
	{
		[NotNull]
		private readonly IRalvoLiaUrlManager _manager;

		public WebStoreViewModel([NotNull] IRalvoLiaUrlManager manager)
		{
			if (manager == null) throw new ArgumentNullException("manager");
			_manager = manager;
			SearchCommand = new DelegateCommand<object>(OnSearch);
		}

		private string _uriSource;
		public string UriSource
		{
			// Only the backing field is saved in the snapshot, so an unset URI stays null after a
			// restore and keeps falling back to the home page.
			get { return _uriSource ?? _manager.GetStoreHomePageUrl(); }
			set { SetProperty(ref _uriSource, value); }
		}

		public void SetUri(otWebPage page)
		{
			UriSource = GetUri(page, _manager);
		}

		/// <summary>
		/// The method is static so other code can build store URLs without an instance. It resolves
		/// the manager from the container when none is passed, and any page value not listed gives
		/// an empty string.
		/// </summary>
		public static string GetUri(otWebPage page, IRalvoLiaUrlManager manager = null)
		{
			manager = manager ?? IoC.Get<IRalvoLiaUrlManager>();
			switch (page)
			{
				case otWebPage.BookStore:
					return manager.GetStoreHomePageUrl();

				case otWebPage.FreeBooks:
					return manager.GetStoreFreePageUrl();

				case otWebPage.PurchasedBooks:
					return manager.GetStoreAccountPageUrl();

				case otWebPage.ResourceGuideContent:
					return manager.GetStoreResourceGuideContentPageUrl();

				default:
					return string.Empty;
			}

		}

		/// <summary>
		/// This always reports true; the view model itself keeps no back stack.
		/// </summary>
		public bool CanNavigateBack => true;

		private ICommand _navigateBackCommand;
		public ICommand NavigateBackCommand
		{
			get { return _navigateBackCommand; }
			set { SetProperty(ref _navigateBackCommand, value); }
		}

		private ICommand _navigateForwardCommand;
		public ICommand NavigateForwardCommand
		{
			get { return _navigateForwardCommand; }
			set { SetProperty(ref _navigateForwardCommand, value); }
		}

		/// <summary>
		/// For "grace", the URI becomes the store search page URL followed by the URL-escaped text.
		/// Empty or whitespace-only text sends the page to the store home instead.
		/// </summary>
		public void OnSearch(object o)
		{
			var searchString = o.ToString();
			var newUri = (searchString.IsNullOrWhiteSpace()
				? GetUri(otWebPage.BookStore)
					: string.Format("{0}{1}", _manager.GetStoreSearchPageUrl(), searchString.EscapeEntitiesForUrl())
				);

			UriSource = newUri;
		}

		public IEnumerable<string> GetAutoCompleteSuggestions(string searchString)
		{
			// No suggestions are offered, so this always returns null.
			return null;
		}

		public override async Task<ViewModelState> CreateState()
		{
			var state = new WebStoreViewModelState<WebStoreViewModel>();
			await state.SaveState(this);
			return state;
		}


		[DataContract(Name = "AC96518E-AC49-4D5B-BE6A-88381927890C")]
		[KnownType(typeof(WebStoreViewModelState<WebStoreViewModel>))]
		public class WebStoreViewModelState<T> : NavigatableViewModelState<T> where T : WebStoreViewModel
		{
			[DataMember]
			private string _uriSource;

			public override async Task LoadState(T vm)
			{
				await base.LoadState(vm);

				vm._uriSource = _uriSource;
			}

			public override async Task SaveState(T vm)
			{
				await base.SaveState(vm);

				// The backing field is saved rather than UriSource, so the home-page fallback is
				// not stored as if it were a chosen URI.
				_uriSource = vm._uriSource;
			}
		}

		#region ISearchTarget

		public string SearchDescription => "Search Book Store";
		public string SearchString { get; set; }
		public DelegateCommand<object> SearchCommand { get; }
		public  otObservableCollection<object> AutoCompleteSuggestions { get; private set; }

		#endregion
	}
}
