/*
 * Represents one top-level section of the My Stuff area as the section value plus a localized
 * title. The title is computed once in the constructor and never changes.
 */
using core.melreTor;
using System;
using JetBrains.Annotations;
using System.Runtime.Serialization;

namespace BiblePlus.ViewModels.MyStuff
{
	[DataContract(Name = "FA383FB5-415B-4B63-B973-3F82C1591328")]
	public class RootItemViewModel : ViewModelBase
	{
		readonly ILocalization _localization;

		public RootItemViewModel(MyStuffSections section,[NotNull]ILocalization localization)
		{
			// The null check and the assignment of _localization must come before
			// GetTitleFromType, which calls _localization.
			if (localization == null) throw new ArgumentNullException("localization");
			Section = section;
			_localization = localization;
			Title = GetTitleFromType(section);
		}

		public string Title { get; }

		public MyStuffSections Section { get; }

		private string GetTitleFromType(MyStuffSections sectionType)
		{
			switch (sectionType)
			{
				case MyStuffSections.Notes:
					return _localization.Localize("Notes");
				case MyStuffSections.Bookmarks:
					return _localization.Localize("Saved Passages");
				case MyStuffSections.Highlights:
					return _localization.Localize("Highlights");
				case MyStuffSections.BookRibbons:
					return _localization.Localize("Book Ribbons");
				case MyStuffSections.Tags:
					return _localization.Localize("Tags");
				case MyStuffSections.ReadingPlans:
					return _localization.Localize("Reading Plans");
				// A section value with no case above gets a null Title.
				default:
					return null;
			}
		}
	}
}
