using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using BiblePlus.ViewModels.Navigation;
using core;
using core.otData.managedData;
using core.sybeTor.annotations;
using core.talleVia.application;
using JetBrains.Annotations;

namespace BiblePlus.ViewModels.MyStuff
{
	/// <summary>
	/// Annotation kinds as bits, the values of IAnnotation.AnnotationTypeId; a filter may combine them.
	/// </summary>
	[Flags]
	public enum TagMaskBits : long
	{
		User_Annotation = 1L,
		User_Highlight = 16L,
		User_Bookmark = 256L,
		User_BookRibbon = 4096L,
	}

	/// <summary>
	/// The annotations of some kinds (and of one highlighter, if given) in one category, after the
	/// category's subcategories. Picking a subcategory opens it with the same filter; picking an
	/// annotation opens its details page.
	/// </summary>
	[DataContract(Name = "4C7E2A19-B5D8-4F63-9E01-7A3B6C8D2F45")]
	public class CategorizedAnnotationViewModel : CollectionViewModelBase<object>, INotificationListener
	{
		private readonly IAnnotationManager _manager;

		private long _typeMask = (long)(TagMaskBits.User_Annotation | TagMaskBits.User_Bookmark | TagMaskBits.User_Highlight);
		private long? _categoryId;
		private long? _highlighterId;

		public CategorizedAnnotationViewModel([NotNull] IAnnotationManager manager, [NotNull] INotificationCenter notificationCenter)
		{
			if (manager == null) throw new ArgumentNullException(nameof(manager));
			if (notificationCenter == null) throw new ArgumentNullException(nameof(notificationCenter));
			_manager = manager;
			new[] { "AnnotationDataChanged", "Windows_NoteAdded", "Windows_CategoryParentUpdated" }
				.ToList().ForEach(n => notificationCenter.Register(this, n));
		}

		/// <summary>
		/// Sets what the list shows: the kinds (TagMaskBits), the category (the root when null) and
		/// the highlighter (any when null).
		/// </summary>
		public void InitFilter(long typeMask, long? categoryId, long? highlighterId)
		{
			_typeMask = typeMask;
			_categoryId = categoryId;
			_highlighterId = highlighterId;
			ReloadItems();
		}

		protected override async Task<IList<object>> LoadItems()
		{
			var items = new List<object>();

			// One highlighter's highlights are listed as they are, without categories.
			if (_highlighterId.HasValue)
			{
				var highlighter = await _manager.GetHighlighterWithIdAsync(_highlighterId.Value);
				var highlights = highlighter?.GetAssociatedHighlights();
				if (highlights != null)
					items.AddRange(highlights.Where(a => (a.AnnotationTypeId & _typeMask) != 0));
				return items;
			}

			var category = _categoryId.HasValue
				? await _manager.GetCategoryForIdAsync(_categoryId.Value)
				: await _manager.GetRootCategoryAsync();
			if (category == null)
				return items;

			var subcategories = await category.GetSubcategoriesAsync();
			if (subcategories != null)
			{
				foreach (var subcategory in subcategories)
				{
					// Only subcategories holding something this filter shows are listed.
					if (await _manager.CountContainedAnnotationsAsync(subcategory.GetObjectId(), _typeMask, null) > 0)
						items.Add(subcategory);
				}
			}

			var annotations = await category.GetAnnotationsAsync(_typeMask, null);
			if (annotations != null)
				items.AddRange(annotations);
			return items;
		}

		protected override async Task OnItemSelected(object selectedItem)
		{
			NavigableViewModelBase next = null;
			if (selectedItem is IAnnotationCategory category)
			{
				var vm = IoC.Get<CategorizedAnnotationViewModel>();
				vm.Title = category.Name;
				vm.InitFilter(_typeMask, category.GetObjectId(), _highlighterId);
				next = vm;
			}
			else if (selectedItem is IAnnotation annotation)
			{
				next = await CreateViewModelForAnnotation(annotation);
			}
			if (next != null)
				NavigationParent?.PushViewModel(next);
		}

		public void HandleNotification(object sender, string notificationName, object data)
		{
			ReloadItems();
		}

		/// <summary>
		/// The details page for the annotation's kind (note, highlight or bookmark), or null for
		/// other kinds.
		/// </summary>
		public static Task<NavigableViewModelBase> CreateViewModelForAnnotation([NotNull] IAnnotation annotation)
		{
			AnnotationDetailsViewModelBase vm;
			switch (annotation.AnnotationTypeId)
			{
				case (long)TagMaskBits.User_Annotation:
					vm = IoC.Get<NoteDetailsViewModel>();
					break;
				case (long)TagMaskBits.User_Highlight:
					vm = IoC.Get<HighlightDetailsViewModel>();
					break;
				case (long)TagMaskBits.User_Bookmark:
					vm = IoC.Get<BookmarkDetailsViewModel>();
					break;
				default:
					return Task.FromResult<NavigableViewModelBase>(null);
			}
			vm.Annotation = annotation;
			return Task.FromResult<NavigableViewModelBase>(vm);
		}
	}

	/// <summary>
	/// The book ribbons (the place marks kept per book).
	/// </summary>
	[DataContract(Name = "E1F06B3A-92C4-4D75-8A2E-5B9D0C7E3F16")]
	public class BookRibbonListViewModel : CategorizedAnnotationViewModel
	{
		public BookRibbonListViewModel([NotNull] IAnnotationManager manager, [NotNull] INotificationCenter notificationCenter)
			: base(manager, notificationCenter)
		{
			InitFilter((long)TagMaskBits.User_BookRibbon, null, null);
		}
	}
}
