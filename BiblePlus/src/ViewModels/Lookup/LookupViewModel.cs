/*
 * Lists related-content lookup results for LookupTerm as grouped resources. A nested data contract
 * state class saves and restores the term together with the base navigation state. Setting
 * LookupTerm raises change notification but does not load groups by itself.
 */
using System.Runtime.Serialization;
using System.Threading.Tasks;
using BiblePlus.ViewModels.ResourceGuide;
using core.sybeTor.history;
using core.sybeTor.library;
using core.talleVia.application;
using core.pelteTo;
using core.pelteTo.displayable;
using JetBrains.Annotations;

namespace BiblePlus.ViewModels.Lookup
{
    [DataContract(Name = "D5BE2ADB-B631-4CCC-9F4D-31C9EAE9B463")]
    public class LookupViewModel : ResourceListViewModel
    {
        private string _lookupTerm;

        public LookupViewModel([NotNull] IRCRelatedContent relatedContent, INotificationCenter notificationCenter, 
            ILibrary library, IPopupHelper popupHelper, IHistoryManager historyManager)
            : base(relatedContent, library, notificationCenter, popupHelper, historyManager)
        {
        }
 
        protected override async Task<System.Collections.Generic.IList<IRCDisplayableGroup>> LoadGroups()
        {
            // Reads the field once, so a change during the await cannot alter which term is
            // checked and looked up.
            var lookupTerm = _lookupTerm;

            // A blank term gives null groups without calling the zaldazo lookup.
            return string.IsNullOrWhiteSpace(lookupTerm) ? null : await _relatedContent.DoLookupAsync(lookupTerm);
        }

        public override string Title
        {
            get { return "Lookup Results"; }
        }

        public string LookupTerm
        {
            get { return _lookupTerm; }
            set { SetProperty(ref _lookupTerm, value); }
        }

        /// <summary>
        /// Adds only the term to the base state. KnownType names this closed generic so that the
        /// data contract serializer can handle it.
        /// </summary>
        [DataContract(Name="DB1D1CB0-131A-4674-A54C-ECAAC24210F0")]
        [KnownType(typeof(LookupViewModelState<LookupViewModel>))]
        public new class LookupViewModelState<T> : NavigatableViewModelState<T> where T : LookupViewModel
        {
            [DataMember]
            private string _lookupTerm;

            public override async Task LoadState(T vm)
            {
                await base.LoadState(vm);

                // Writes the field directly rather than through LookupTerm, so restoring raises no
                // property change.
                vm._lookupTerm = _lookupTerm;
            }

            public override async Task SaveState(T vm)
            {
                await base.SaveState(vm);

                _lookupTerm = vm._lookupTerm;
            }
        }

        /// <summary>
        /// Creates a fresh state, fills it from this view model's current values, and returns it
        /// for serialization.
        /// </summary>
        public override async Task<ViewModelState> CreateState()
        {
            var state = new LookupViewModelState<LookupViewModel>();

            await state.SaveState(this);

            return state;
        }
    }
}
