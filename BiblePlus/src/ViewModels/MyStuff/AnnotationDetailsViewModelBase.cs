using System;
using BiblePlus.ViewModels.Navigation;
using core.sybeTor.annotations;
using core.sybeTor.library;
using core.talleVia.application;
using core.melreTor;
using core.pelteTo;
using JetBrains.Annotations;

namespace BiblePlus.ViewModels.MyStuff
{
	/// <summary>
	/// Base of the pages that show and edit one annotation (note, highlight, bookmark). The page
	/// refreshes when the annotation's data or the settings change.
	/// </summary>
	public abstract class AnnotationDetailsViewModelBase : NavigableViewModelBase, INotificationListener
	{
		protected readonly INotificationCenter _notificationCenter;

		protected AnnotationDetailsViewModelBase([NotNull] INotificationCenter notificationCenter, [NotNull] IAnnotationManager manager,
			ILocalization localization, IRCRelatedContent relatedContent, ILibrary library, IPopupHelper popupHelper)
		{
			if (notificationCenter == null) throw new ArgumentNullException(nameof(notificationCenter));
			if (manager == null) throw new ArgumentNullException(nameof(manager));
			_notificationCenter = notificationCenter;
			notificationCenter.Register(this, "AnnotationDataChanged");
		}

		private IAnnotation _annotation;
		public IAnnotation Annotation
		{
			get { return _annotation; }
			set { SetProperty(ref _annotation, value); }
		}

		public virtual void HandleNotification(object sender, string notificationName, object data)
		{
			// Another page's edit (or a settings change) re-reads the shown annotation.
			if (sender != this)
				OnPropertyChanged(nameof(Annotation));
		}
	}

	/// <summary>
	/// Shows one bookmark.
	/// </summary>
	public class BookmarkDetailsViewModel : AnnotationDetailsViewModelBase
	{
		public BookmarkDetailsViewModel([NotNull] INotificationCenter notificationCenter, [NotNull] IAnnotationManager manager,
			ILocalization localization, IRCRelatedContent relatedContent, ILibrary library, IPopupHelper popupHelper)
			: base(notificationCenter, manager, localization, relatedContent, library, popupHelper)
		{
		}
	}
}
