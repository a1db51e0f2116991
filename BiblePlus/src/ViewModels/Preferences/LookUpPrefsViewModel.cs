/*
 * Exposes the lookup sections of the user section configuration as the Sections collection that
 * the preferences base class defines. The collection is filled on first read, asking for each
 * index from 0 up to the configured count, and the same items are returned on later reads.
 */
using System.Runtime.Serialization;
using core.melreTor;
using core.pelteTo.sections;
using JetBrains.Annotations;
using BiblePlus.Utils;

namespace BiblePlus.ViewModels.Preferences
{
    [DataContract(Name = "C8BB0904-49BC-4DDD-AA9E-BCE631071567")]
    public sealed class LookUpPrefsViewModel : RCPrefsViewModel
    {
        private readonly IRCUserSectionConfiguration _sectionConfiguration;

        public LookUpPrefsViewModel(IRCUserSectionConfiguration sectionConfiguration, [NotNull] ILocalization localization)
        {
            if (sectionConfiguration == null) throw new System.ArgumentNullException("sectionConfiguration");
            if (localization == null) throw new System.ArgumentNullException("localization");

            _sectionConfiguration = sectionConfiguration;
        }
        public override System.Collections.ObjectModel.ObservableCollection<IRCContentSection> Sections
        {
            get
            {
                // Filling only while _sections is empty keeps later reads from adding duplicates;
                // if the configuration reports 0 sections, each read asks again and still returns
                // an empty collection.
                if (_sections.Count == 0)
                {
                    var sectionCount = _sectionConfiguration.GetNumberOfLookupSections();
                    for (var i = 0; i < sectionCount; i++)
                    {
                        IRCContentSection section = _sectionConfiguration.GetLookupSectionAtIndex(i);
                        _sections.Add(section);
                    }
                }
                return _sections;
            }
        }
    }
}
