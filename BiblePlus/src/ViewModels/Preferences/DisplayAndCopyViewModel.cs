/*
 * Exposes the copy and note-editor settings as bindable properties that read straight from
 * Settings.Default, so nothing is cached here. Each setter hands its assignment to Save. Save
 * writes the setting, persists the whole settings store and then raises PropertyChanged under the
 * calling property's name.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using BiblePlus.Properties;

namespace BiblePlus.ViewModels.Preferences
{
    /// <summary>
    /// The Display and Copy page: what copied text carries (verse reference, book title) and where,
    /// and the note editor's spell check. Each change is saved to the app settings at once.
    /// </summary>
    [DataContract(Name = "A3B9E061-7C24-4D58-9F1A-6E0D2C8B4F37")]
    public sealed class DisplayAndCopyViewModel : Navigation.NavigableViewModelBase
    {
        public bool IncludeVerseReferenceInCopy
        {
            get { return Settings.Default.IncludeVerseReferenceInCopy; }
            set { Save(() => Settings.Default.IncludeVerseReferenceInCopy = value); }
        }

        /// <summary>
        /// Stored independently: setting it while IncludeVerseReferenceInCopy is false still saves
        /// it.
        /// </summary>
        public bool VerseReferenceInCopyAtBeginning
        {
            get { return Settings.Default.VerseReferenceInCopyAtBeginning; }
            set { Save(() => Settings.Default.VerseReferenceInCopyAtBeginning = value); }
        }

        public bool VerseReferenceInCopyOnItsOwnLine
        {
            get { return Settings.Default.VerseReferenceInCopyOnItsOwnLine; }
            set { Save(() => Settings.Default.VerseReferenceInCopyOnItsOwnLine = value); }
        }

        public bool IncludeTitleInCopy
        {
            get { return Settings.Default.IncludeTitleInCopy; }
            set { Save(() => Settings.Default.IncludeTitleInCopy = value); }
        }

        public bool TitleInCopyAtBeginning
        {
            get { return Settings.Default.TitleInCopyAtBeginning; }
            set { Save(() => Settings.Default.TitleInCopyAtBeginning = value); }
        }

        public bool TitleInCopyOnItsOwnLine
        {
            get { return Settings.Default.TitleInCopyOnItsOwnLine; }
            set { Save(() => Settings.Default.TitleInCopyOnItsOwnLine = value); }
        }

        public bool EnableSpellCheckInNotes
        {
            get { return Settings.Default.EnableSpellCheckInNotes; }
            set { Save(() => Settings.Default.EnableSpellCheckInNotes = value); }
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the setter's property. For example, setting
        /// TitleInCopyOnItsOwnLine raises PropertyChanged for "TitleInCopyOnItsOwnLine". The value
        /// is assigned first so that the save includes it.
        /// </summary>
        private void Save(System.Action set, [CallerMemberName] string propertyName = null)
        {
            set();
            // Runs on every set, even when the value is unchanged, and the change notice is raised
            // too.
            Settings.Default.Save();
            OnPropertyChanged(propertyName);
        }
    }
}
