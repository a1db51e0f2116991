/*
 * Builds a tree of category view models that mirrors the annotation manager's category hierarchy,
 * starting the first time RootCategory is read. The build runs asynchronously and depth-first from
 * the root category, and the task it returns lets callers wait until the whole tree is in.
 * Creating a category either asks an existing parent in the tree to add a subcategory, or appends
 * an editable "New Category" entry at the top level. A "Windows_CategoryParentUpdated"
 * notification drops the tree so the next read of RootCategory builds a fresh one.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BiblePlus.Extensions;
using BiblePlus.ViewModels.Navigation;
using core;
using core.sybeTor.annotations;
using core.otData.managedData;
using core.talleVia.application;
using JetBrains.Annotations;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.ViewModels.MyStuff
{
	public abstract class CategoryDetailsViewModelBase : NavigableViewModelBase, INotificationListener
	{
		/// <summary>
		/// Null means no tree exists yet; HandleNotification sets it back to null.
		/// </summary>
		private ManagedCategoryViewModel _rootCategory;
		/// <summary>
		/// Tracks the build started alongside the current _rootCategory.
		/// </summary>
		private Task _categoryTreeBuilt;
		private readonly IAnnotationManager _annotationManager;

		public ManagedCategoryViewModel RootCategory
		{
			get
			{
				if (_rootCategory == null)
				{
					_rootCategory = IoC.Get<ManagedCategoryViewModel>();
					// The build returns at its first await, so callers get an empty root that fills
					// in later; _categoryTreeBuilt ends when the whole tree is in.
					_categoryTreeBuilt = BuildCategoryTreeFromRoot();
				}
				return _rootCategory;
			}
		}

		protected CategoryDetailsViewModelBase([NotNull] INotificationCenter notificationCenter,
			[NotNull] IAnnotationManager annotationManager)
		{
			if (notificationCenter == null)
			{
				throw new ArgumentNullException(nameof(notificationCenter));
			}

			if (annotationManager == null)
			{
				throw new ArgumentNullException(nameof(annotationManager));
			}

			_annotationManager = annotationManager;

			_createCategoryCommand = new DelegateCommand(OnCreateCategory);

			notificationCenter.Register(this, "Windows_CategoryParentUpdated");
		}

		private async Task BuildCategoryTreeFromRoot()
		{
			// The root is captured before the first await, so this build keeps filling the same
			// root even if _rootCategory is reset meanwhile.
			var root = _rootCategory;
			var rootCat = await _annotationManager.GetRootCategoryAsync();

			root.Category = rootCat;
			// With no root category the tree stays empty and the build task still completes.
			if (rootCat == null)
			{
				return;
			}

			var subcategories = await rootCat.GetSubcategoriesAsync();
			if (subcategories != null)
			{
				// Root category has subcategories
				foreach (var cat in subcategories)
				{
					var vm = IoC.Get<ManagedCategoryViewModel>();
					vm.Category = cat;
					vm.Parent = root;
					// Children are attached once their own subcategories have arrived, so the
					// tree is whole when the build ends.
					await GetChildCategories(vm);
					root.Children.Add(vm);
				}
			}
		}

		/// <summary>
		/// Recursive: each child's subtree is filled before the next sibling is read, and a null
		/// subcategory list ends that branch.
		/// </summary>
		private async Task GetChildCategories(ManagedCategoryViewModel parentCategory)
		{
			var subcategories = await parentCategory.Category.GetSubcategoriesAsync();
			if (subcategories == null)
			{
				return;
			}

			foreach (var cat in subcategories)
			{
				var vm = IoC.Get<ManagedCategoryViewModel>();
				vm.Category = cat;
				vm.Parent = parentCategory;
				await GetChildCategories(vm);
				parentCategory.Children.Add(vm);
			}
		}

		/// <summary>
		/// The search starts at the root's children, so the root itself never matches; it returns
		/// null when no loaded category has the id, including while the build is still running.
		/// </summary>
		protected ManagedCategoryViewModel FindCategory(long categoryId)
		{
			return RootCategory.Children.RecursiveSearch(vm =>
				vm.Category != null && vm.Category.GetObjectId() == categoryId,
				x => x.Children
			).FirstOrDefault();
		}

		private readonly DelegateCommand _createCategoryCommand;
		public ICommand CreateCategoryCommand => _createCategoryCommand;

		private void OnCreateCategory()
		{
			// Takes the first selected entry in search order.
			var searched = RootCategory.Children.RecursiveSearch(vm =>
				vm.IsSelected, 
				x => x.Children
			).FirstOrDefault();

			// A selected category with object id 42 gives CreateCategory(42); no selection, or a
			// selection with no Category, gives 0 and a top-level category.
			CreateCategory(searched?.Category?.GetObjectId() ?? 0);
		}

		protected async void CreateCategory(long parentCategoryId)
		{
			ManagedCategoryViewModel parent = null;

			// Ids of zero or below skip the search.
			if (parentCategoryId > 0)
			{
				// Reading RootCategory starts the tree's build when there is none; the parent is
				// searched once the tree is in.
				var root = RootCategory;
				await _categoryTreeBuilt;
				parent = FindCategory(parentCategoryId);
				if (parent != null)
				{
					parent.CreateNewSubcategory();
					return;
				}
			}

			// Reached for ids of zero or below, or when no category in the tree has the given id.
			parent = IoC.Get<ManagedCategoryViewModel>();

			// Create a new top-level category
			parent.CategoryName = "New Category";
			parent.Parent = RootCategory;
			parent.IsEditing = true;
			RootCategory.Children.Add(parent);
		}

		public void HandleNotification(object sender, string notificationName, object notificationData)
		{
			// Raising the change makes bound views read RootCategory again, which starts a new
			// build.
			_rootCategory = null;
			OnPropertyChanged(() => RootCategory);
		}
	}
}
