/*
 * Exposes the highlighter of the annotation shown on a details screen. It reads the highlighter
 * synchronously, writes it in the background, and then posts change notifications through the
 * dispatcher.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using BiblePlus.Utils;
using core;
using core.sybeTor.annotations;
using core.sybeTor.library;
using core.talleVia.application;
using core.melreTor;
using core.pelteTo;
using JetBrains.Annotations;
using StructureMap;

namespace BiblePlus.ViewModels.MyStuff
{
	[DataContract (Name = "B12DB145-BA27-4B55-97A4-AA5941634CB5")]
	public class HighlightDetailsViewModel : AnnotationDetailsViewModelBase
	{
		public HighlightDetailsViewModel (
				[NotNull] INotificationCenter notificationCenter, [NotNull] IAnnotationManager manager,
				ILocalization localization, IRCRelatedContent relatedContent, ILibrary library, IPopupHelper popupHelper) : base (
						notificationCenter,
						manager, localization, relatedContent, library, popupHelper)
		{
			if (notificationCenter == null) {
				throw new ArgumentNullException ("notificationCenter");
			}
		}

		public IAnnotationHighlighter Highlighter
		{
			get
			{

				// Waits on the async lookup and returns its result directly.
				return  Annotation.GetHighlighterAsync().Result;
			}

			set
			{
				// The setter returns as soon as the job is queued. The highlighter is set, then
				// the annotation is saved, and only after both awaits complete are the two
				// notifications posted, in this order.
				var job = Task.Run(async () => 
				{
					await Annotation.SetHighlighterAsync (value);
					await Annotation.SaveAsync ();
                    IoC.Get<IDispatcher>().InvokeAsync(() =>
                    {
						// needed to invalidate the OTML of any text selections referring to this annotation
                        _notificationCenter.PostAsync("AnnotationDataChanged", this);
                        _notificationCenter.PostAsync("RefreshRenderedAnnotation", this, Annotation);
                    });
				});

			}
		}
	}
}
