/*
 * Sets up editing of an existing annotation category: the details screen takes the category's name
 * as its title and flags the matching entry, found by object id, as being edited.
 */
using System;
using System.Runtime.Serialization;
using core.sybeTor.annotations;
using core.otData.managedData;
using core.talleVia.application;

namespace BiblePlus.ViewModels.MyStuff
{
	[DataContract (Name = "D4937060-5879-4CDF-A525-7FD71E06B103")]
	public sealed class EditCategoryViewModel : CategoryDetailsViewModelBase
	{
		#region Constructors and Destructors

		public EditCategoryViewModel (INotificationCenter notificationCenter, IAnnotationCategory category, IAnnotationManager annotationManager)
				: base (notificationCenter, annotationManager)
		{
			if (category == null) {
				throw new ArgumentNullException ("category");
			}

			// Finding no match is not an error; the title is still set.
			var existing = FindCategory (category.GetObjectId());
			if (existing != null) {
				existing.IsEditing = true;
			}

			Title = category.Name;
		}

		#endregion
	}
}
