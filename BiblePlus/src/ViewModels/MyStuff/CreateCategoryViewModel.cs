using System.Runtime.Serialization;
using core.sybeTor.annotations;
using core.talleVia.application;

namespace BiblePlus.ViewModels.MyStuff
{
	[DataContract(Name = "F77BEE9B-1E4E-463B-B4DF-3A7FF7B18894")]
	public class CreateCategoryViewModel : CategoryDetailsViewModelBase
	{
		public CreateCategoryViewModel(INotificationCenter notificationCenter, long parentCategoryId, IAnnotationManager annotationManager) 
			: base(notificationCenter, annotationManager)
		{
			// The creating step starts in the constructor, so the new category is added as soon as
			// this view model exists, or its parent told to create one once the tree has loaded.
			CreateCategory(parentCategoryId);
		}
	}
}
