/*
 * Builds the preferences screen's list of setting groups and remembers which group mode is
 * selected, saving and restoring that mode through a serializable state object. The constructor
 * rejects null sub-view-models and defers building the group list until PreferencesGroups is first
 * read. CreateState snapshots the view model through the nested state class, whose LoadState later
 * writes the mode back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace BiblePlus.ViewModels.Preferences {
    [DataContract(Name = "D521F0D8-3BBA-488D-B436-E5ACD9E7B50B")]
    public class PreferencesViewModel: ViewModelBase {
        readonly Lazy<IList<PreferencesTool>> _groups;
        PreferencesMode _selectedMode;

        public PreferencesViewModel([NotNull] GeneralPrefsViewModel general, [NotNull]ColorFontPrefsViewModel colors, [NotNull]SearchPrefsViewModel search, [NotNull]ResourceGuidePrefsViewModel resourceGuide, [NotNull]LookUpPrefsViewModel lookup, [NotNull]DisplayAndCopyViewModel displayAndCopy) {
            if(general == null)throw new ArgumentNullException(nameof(general));
            if(colors == null)throw new ArgumentNullException(nameof(colors));
            if(search == null)throw new ArgumentNullException(nameof(search));
            if(resourceGuide == null)throw new ArgumentNullException(nameof(resourceGuide));
            if(lookup == null)throw new ArgumentNullException(nameof(lookup));
            if(displayAndCopy == null)throw new ArgumentNullException(nameof(displayAndCopy));
            // The array is created only once, on the first read of PreferencesGroups, and that
            // same instance is returned afterward; the order here is the order in which the groups
            // are exposed. The general group is tagged PreferencesMode.None rather than a mode of
            // its own.
            _groups = new Lazy<IList<PreferencesTool>>(()=> {
                return new PreferencesTool[] {
                    new PreferencesTool {Tool = general, Mode = PreferencesMode.None },
                    new PreferencesTool {Tool = colors, Mode = PreferencesMode.ColorAndFonts },
                    new PreferencesTool {Tool = resourceGuide, Mode = PreferencesMode.ResourceGuide },
                    new PreferencesTool {Tool = lookup, Mode = PreferencesMode.Lookup },
                    new PreferencesTool {Tool = displayAndCopy, Mode = PreferencesMode.DisplayAndCopy},
                };
            });
        }

        public IList<PreferencesTool> PreferencesGroups => _groups.Value;
        public PreferencesMode SelectedMode {
            get { return _selectedMode; }
            // SetProperty stores the value and raises change notification, whereas LoadState
            // writes the backing field directly, so restoring state raises no notification for
            // this property.
            set { SetProperty(ref _selectedMode, value); }
        }

        #region Overrides of ViewModelBase

        public override async Task<ViewModelState> CreateState() {
            var state = new PreferencesViewModelState<PreferencesViewModel>();
            // The state object is filled from this view model before it is returned.
            await state.SaveState(this);
            return state;
        }

        #endregion

        #region Nested type: PreferencesViewModelState

        [DataContract(Name = "D0FEF1C1-14FF-49C2-9B2D-6589F79F3DAF")]
        [KnownType(typeof(PreferencesMode))]
        [KnownType(typeof(PreferencesViewModelState<PreferencesViewModel>))]
        public class PreferencesViewModelState<T>: ViewModelState<T> where T: PreferencesViewModel {
            [DataMember]
            PreferencesMode _mode;

            #region Overrides of ViewModelState<T>
            public override async Task LoadState(T vm) {
                await base.LoadState(vm);
                // Base state is restored first, then the saved mode is copied straight into the
                // field.
                vm._selectedMode = _mode;
            }

            public override async Task SaveState(T vm) {
                await base.SaveState(vm);
                // The mode is captured after the base state so both parts come from the same view
                // model instance.
                _mode = vm._selectedMode;
            }

            #endregion
        }
        #endregion
    }
}
