/*
 * Lists every content section, hidden ones included, for the Resource Guide preferences page. The
 * sections are read from the user's section configuration the first time Sections is read.
 */
using System.Runtime.Serialization;
using core.pelteTo.sections;

namespace BiblePlus.ViewModels.Preferences
{
    /// <summary>
    /// The Resource Guide page: every content section (hidden ones too) and its books.
    /// </summary>
    [DataContract(Name = "0E5C7A92-3B48-4F1D-8A6E-D9C2B5F70413")]
    public sealed class ResourceGuidePrefsViewModel : RCPrefsViewModel
    {
        private readonly IRCUserSectionConfiguration _sectionConfiguration;

        public ResourceGuidePrefsViewModel(IRCUserSectionConfiguration sectionConfiguration)
        {
            if (sectionConfiguration == null) throw new System.ArgumentNullException("sectionConfiguration");

            _sectionConfiguration = sectionConfiguration;
        }

        public override System.Collections.ObjectModel.ObservableCollection<IRCContentSection> Sections
        {
            get
            {
                // The collection is filled only while it is empty, so later reads return the same
                // instances. If the configuration has no sections, each read asks it again.
                if (_sections.Count == 0)
                {
                    // Passing true counts hidden sections too, and the same flag is used to fetch
                    // each section by index from 0 to count minus 1.
                    var sectionCount = _sectionConfiguration.GetNumberOfSections(true);
                    for (var i = 0; i < sectionCount; i++)
                        _sections.Add(_sectionConfiguration.GetContentSectionAtIndex(i, true));
                }
                return _sections;
            }
        }
    }

    /// <summary>
    /// The search preferences. PreferencesViewModel requires one but lists no search page.
    /// </summary>
    [DataContract(Name = "7D2F4B86-A05E-4C93-B1E7-2C8F6A3D9B50")]
    public sealed class SearchPrefsViewModel : Navigation.NavigableViewModelBase
    {
    }
}
