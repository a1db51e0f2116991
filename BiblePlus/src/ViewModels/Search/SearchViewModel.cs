/*
 * Drives the search pane. Typing into SearchString reloads autocomplete suggestions for the main
 * view's current book, and SearchCommand pushes a new search view model for the text and then
 * clears the box. PushViewModel avoids duplicate plain searches: a new search whose string matches
 * an existing one reruns the old view model and moves it to the end instead. The stack is capped
 * at 20 views by dropping the oldest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using core;
using core.sybeTor.search;
using core.pelmeTia;
using core.talleVia.application;
using core.melreTor;
using BiblePlus.ViewModels.Navigation;
using core.melreTor.contentSync;
using JetBrains.Annotations;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.ViewModels.Search
{
    [DataContract(Name="F5A298CE-CAA0-421F-97FD-5704007AA0B6")]
    public class SearchViewModel : NavigationControlViewModel, ISearchTarget
    {
        private readonly ISearchAllEngine _searchAllEngine;
        private readonly ILocalization _localization;

        private string _searchString;
        private readonly Windows.MainViewModel _mainViewModel;

        public SearchViewModel([NotNull] INotificationCenter notificationCenter, [NotNull]ISearchAllEngine searchAllEngine, [NotNull]ILocalization localization,
            [NotNull] Windows.MainViewModel mainViewModel            
            , IContentSyncManager contentSyncManager)
            : base(notificationCenter, contentSyncManager)
        {
            if (searchAllEngine == null) throw new ArgumentNullException("searchAllEngine");
            if (localization == null) throw new ArgumentNullException("localization");
            if (mainViewModel == null) throw new ArgumentNullException("mainViewModel");

            _searchAllEngine = searchAllEngine;
            _localization = localization;
            _mainViewModel = mainViewModel;

            SearchCommand = new DelegateCommand<object>(OnSearch);

            // The suggestion collection calls LoadSuggestions each time it reloads.
            AutoCompleteSuggestions = new otObservableCollection<object>(() => LoadSuggestions(), true);
        }

        /// <summary>
        /// Uses the current SearchString and the book of the main view. A blank string gives null,
        /// so no suggestions show.
        /// </summary>
        private async Task<IList<object>> LoadSuggestions()
        {
            if (!_searchString.IsNullOrWhiteSpace())
            {
                return (await _searchAllEngine.GetAutoCompleteSuggestionsAsync(_searchString, _mainViewModel.BookViewModel.Book, int.MaxValue))
                    .ToList<object>();
            }

            return null;
        }

        public override void PushViewModel(INavigableViewModel v)
        {
            // Link-result view models are left out of deduplication on both sides. They are always
            // pushed and never matched.
            if (v is SearchBaseViewModelBase && !(v is SearchLinkViewModelBase))
            {
                SearchBaseViewModelBase searchVm = (SearchBaseViewModelBase) v;

                // Only earlier searches with a non-blank string are compared, ignoring case. For
                // example, a new search "love" matches an existing "Love".
                var match = Views.OfType<SearchBaseViewModelBase>().Where(svm => !(svm is SearchLinkViewModelBase) && svm.SearchString.NotNullOrWhiteSpace()).FirstOrDefault(svm => svm.SearchString.Equals(searchVm.SearchString, StringComparison.OrdinalIgnoreCase));

                if (match != null)
                {
                    // The existing view model runs its search again, and the new v is dropped
                    // without being pushed.
                    match.SearchCommand.Execute();
                    int currentIndex = Views.IndexOf(match);
                    int toIndex = Views.Count - 1;
                    // Moves the match from its position to the last index instead of adding a
                    // duplicate.
                    Views.Move(currentIndex, toIndex);
                    return;
                }
            }

            base.PushViewModel(v);

            // Only one view is removed per push, so 21 views after a push become 20 by dropping
            // index 0.
            if (Views.Count > 20)
            {
                Views.RemoveAt(0);
            }
        }

        public string SearchDescription
        {
            get { return _localization.Localize("enter_bible_verse_or_topic");}
        }
               
        public string SearchString
        {
            get { return _searchString; }
            set
            {
                if (SetProperty(ref _searchString, value))
                {
                    // A 200 timeout argument is passed on each change that SetProperty accepts.
                    AutoCompleteSuggestions.ReloadItems(200);
                }
            }
        }

        public otObservableCollection<object> AutoCompleteSuggestions { get; }

        public DelegateCommand<object> SearchCommand { get; }

        /// <summary>
        /// o must be non-null because its ToString becomes the search string. A fresh view model is
        /// resolved from IoC for each search.
        /// </summary>
        private void OnSearch(object o)
        {
            var newVm = IoC.Get<SearchBaseViewModelBase>();
            newVm.SearchString = o.ToString();
            PushViewModel(newVm);
            // Clearing the box also triggers a suggestion reload, which returns null for the empty
            // string.
            SearchString = null;
        }
    }
}
