/*
 * Shows the hits of one search-hits link as a flat list. The engine's synchronous GetSearchHits
 * runs on a background thread, and the children of every group are merged. The nested state class
 * turns the link into a data string through RelatedContent when saving and back into a displayable
 * when loading.
 */
using core;
using core.sybeTor.library;
using core.sybeTor.search;
using core.pelmeTia;
using core.talleVia.application;
using core.melreTor;
using core.pelteTo;
using core.pelteTo.displayable;
using BiblePlus.ViewModels.Windows;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace BiblePlus.ViewModels.Search
{
    [DataContract(Name = "D444E77C-4F86-49F7-8F7E-606A10E1F6D8")]
    public class SearchLinkViewModelBase : SearchBaseViewModelBase
    {
        /// <summary>
        /// Kept here because LoadItems calls the engine directly.
        /// </summary>
        private readonly ISearchAllEngine _searchAllEngine;

        public SearchLinkViewModelBase([NotNull] IRCRelatedContent relatedContent, [NotNull] INotificationCenter notificationCenter, ILibrary library, [NotNull] ISearchAllEngine searchAllEngine, 
            IPopupHelper popupHelper, ILocalization localization, ISearchContextManager searchContextManager, 
            MainViewModel mainViewModel, core.sybeTor.history.IHistoryManager historyManager)
            : base(relatedContent, notificationCenter, library, popupHelper, localization, searchContextManager, searchAllEngine, mainViewModel, historyManager)
        {
            if (searchAllEngine == null) throw new System.ArgumentNullException("searchAllEngine");
            _searchAllEngine = searchAllEngine;
        }

        /// <summary>
        /// A plain auto property, so assigning a link does not reload. Items appear on the next
        /// ReloadItems.
        /// </summary>
        public IRCSearchHitsInDocumentLink SearchHitsLink
        {
            get;
            set;
        }

        /// <summary>
        /// Task.Run keeps the synchronous hit lookup off the caller's thread. A null link gives a
        /// null list. Example: two groups with 3 and 2 children give a list of 5, and the group
        /// objects themselves are left out.
        /// </summary>
        protected override Task<IList<IRCDisplayable>> LoadItems()               
        {
            return Task.Run<IList<IRCDisplayable>>(() =>
            {
                var searchLink = SearchHitsLink;
                if (searchLink == null) return null;

                return _searchAllEngine.GetSearchHits(searchLink)
                    .SelectMany(g => g.GroupedChildren).ToList();
            });
        }

        [DataContract(Name = "C1A2C619-A01F-45E0-9D98-BDF9AA73114E")]
        [KnownType(typeof(SearchLinkViewModelState<SearchLinkViewModelBase>))]
        public new class SearchLinkViewModelState<T> : SearchBaseViewModelBase.SearchBaseViewModelState<T> where T : SearchLinkViewModelBase
        {
            [DataMember]
            private string _searchHitsLink;

            public override async Task LoadState(T vm)
            {
                await base.LoadState(vm);

                // A blank string leaves SearchHitsLink unchanged. A string that decodes to another
                // kind of displayable sets it to null through the "as" cast.
                if (!_searchHitsLink.IsNullOrWhiteSpace())
                {
                    var displayable = RelatedContent.GetDisplayableFromDataString(_searchHitsLink);

                    vm.SearchHitsLink = displayable as IRCSearchHitsInDocumentLink;
                }
            }

            public override async Task SaveState(T vm)
            {
                await base.SaveState(vm);

                var displayable = vm.SearchHitsLink;

                // With no link the stored string is left as it was, which is null for a state made
                // by CreateState.
                if (displayable != null)
                {
                    _searchHitsLink = RelatedContent.GetDataStringForDisplayable(displayable);
                }
            }
        }

        public override async Task<ViewModelState> CreateState()
        {
            var state = new SearchLinkViewModelState<SearchLinkViewModelBase>();

            await state.SaveState(this);

            return state;
        }
    }
}
