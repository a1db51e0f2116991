/*
 * Shows the details of a note annotation and adds an icon-change command to the shared annotation
 * details base. The command sets the annotation's icon string, saves it, and then posts
 * AnnotationDataChanged; tag detail lists, for example, reload when they receive it. The view
 * model also registers for SettingsChangeEvent.
 */
using JetBrains.Annotations;
using core.sybeTor.annotations;
using core.talleVia.application;
using core.melreTor;
using core.melreTor.readerSettings;
using core.pelteTo;
using System.Runtime.Serialization;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using core.sybeTor.library;
namespace BiblePlus.ViewModels.MyStuff
{
	using core.otData.managedData;
	using System;

	[DataContract(Name = "BF7A0EFD-F765-41EE-84DE-6040CF86F75C")]
	public class NoteDetailsViewModel : AnnotationDetailsViewModelBase
	{
		public NoteDetailsViewModel(
			[NotNull]INotificationCenter notificationCenter,
			[NotNull]IAnnotationManager manager,
			[NotNull]IReaderSettings readerSettings,
			ILocalization localization,
			IRCRelatedContent relatedContent,
			ILibrary library,
			IPopupHelper popupHelper
		) : base(notificationCenter, manager, localization, relatedContent, library,popupHelper)
		{
			ChangeNoteIconCommand = new DelegateCommand<string>(OnChangeNoteIcon);
			notificationCenter.Register(this, "SettingsChangeEvent");
		}

		public ICommand ChangeNoteIconCommand { get; }

		private async void OnChangeNoteIcon(string s)
		{
			// A null icon string leaves the annotation unchanged and posts nothing.
			if (s == null) return;
			Annotation.IconString = s;
			// The save is awaited before the notification is posted, so listeners that reload
			// afterwards read the new icon.
			await Annotation.SaveAsync().ConfigureAwait(true);
			_notificationCenter.PostAsync("AnnotationDataChanged", this);
		}
	}
}
