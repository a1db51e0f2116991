/*
 * Adds a more/less toggle to a quick-jump list. Picking the localized More or Less entry sets
 * DoLimitBibles, and a real change reloads the items. Any other pick goes to the base class, which
 * opens documents.
 */
using System.Threading.Tasks;
using BiblePlus.ViewModels.Windows;
using core.melreTor;
using JetBrains.Annotations;

namespace BiblePlus.ViewModels.Navigation
{
    /// <summary>
    /// A quick-jump list that shows only its first entries until the "more" entry is picked, and
    /// all of them (with a "less" entry) until "less" is picked.
    /// </summary>
    public abstract class FilteredQuickJumpViewModelBase : QuickJumpNavigationViewModelBase
    {
        protected FilteredQuickJumpViewModelBase(MainViewModel mainViewModel, [NotNull] ILocalization localization)
            : base(mainViewModel)
        {
            if (localization == null) throw new System.ArgumentNullException(nameof(localization));
            MoreTitle = localization.Localize("More");
            LessTitle = localization.Localize("Less");
        }

        protected string MoreTitle { get; }

        protected string LessTitle { get; }

        private bool _doLimitBibles = true;
        public bool DoLimitBibles
        {
            get { return _doLimitBibles; }
            set
            {
                // SetProperty returns true only when the value actually changes, so setting the
                // same value again does not reload the list.
                if (SetProperty(ref _doLimitBibles, value))
                    Items.ReloadItems();
            }
        }

        protected override Task OnItemSelected(object obj)
        {
            // The titles are compared by value with Equals, so a string item equal to the
            // localized More text counts as the More entry.
            if (Equals(obj, MoreTitle))
            {
                DoLimitBibles = false;
                return Task.FromResult(0);
            }
            if (Equals(obj, LessTitle))
            {
                DoLimitBibles = true;
                return Task.FromResult(0);
            }
            return base.OnItemSelected(obj);
        }
    }
}
