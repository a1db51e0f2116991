/*
 * Models one node of an editable annotation-category tree. A node wraps an IAnnotationCategory, or
 * none while it is a placeholder being named, and links to its Parent and Children.
 * GetAllCategories builds the tree from the root category. Selection, expansion and edit state
 * spread between nodes through the property setters, and committing an edit creates, renames or
 * drops the node under its parent.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Input;
using core;
using core.sybeTor.annotations;
using core.pelmeTia;
using core.talleVia.application;
using JetBrains.Annotations;
using Microsoft.Practices.Prism.Commands;
using BiblePlus.Views.Windows;
using StructureMap;

namespace BiblePlus.ViewModels.MyStuff
{
	[DataContract (Name = "F59CCFBC-AF43-4BB3-B98F-25BF58897513")]
	public class ManagedCategoryViewModel : ViewModelBase
	{
		public const string DEFAULT_NEW_CATEGORY_NAME = "New Category";

		readonly IAnnotationManager _manager;
		readonly INotificationCenter _notificationCenter;
		private IAnnotationCategory _category;
		private ManagedCategoryViewModel _parent;
		private ObservableCollection<ManagedCategoryViewModel> _children;
		private bool _isSelected;
		private bool _isExpanded;
		private bool _isEditing;
		private string _categoryName;
		private readonly DelegateCommand _editCommand;
		private readonly DelegateCommand _doneEditingCommand;
		private readonly DelegateCommand _deleteCancelCommand;
		private readonly DelegateCommand _createNewCommand;

		public static ManagedCategoryViewModel GetAllCategories()
		{
			// Blocks on the async root lookup, started on the pool so its await does not resume on
			// the blocked UI thread; null when there is no root category.
			var root = Task.Run(() => IoC.Get<IAnnotationManager>().GetRootCategoryAsync()).Result;
			if (root == null) { return null; }

			// PopulateChildCategories is async void, so the root can be returned before its
			// subtree is complete; child nodes appear in Children as each subcategory lookup
			// finishes.
			var rootVm = IoC.Get<ManagedCategoryViewModel>();
			rootVm.Category = root;
			PopulateChildCategories(rootVm);
			return rootVm;
		}

		private static async void PopulateChildCategories(ManagedCategoryViewModel parentCategory)
		{
			var subCategories = await parentCategory.Category.GetSubcategoriesAsync();
			if (subCategories.IsNullOrEmpty()) { return; }

			foreach (var childCategory in subCategories)
			{
                var childVm = IoC.Get<ManagedCategoryViewModel>();
				childVm.Category = childCategory;
				childVm.Parent = parentCategory;

				PopulateChildCategories(childVm);
				parentCategory.Children.Add(childVm);
			}
		}

		public ManagedCategoryViewModel(
			[NotNull] IAnnotationManager manager,
			[NotNull] INotificationCenter notificationCenter)
		{
			if (manager == null) { throw new ArgumentNullException ("manager"); }
			if (notificationCenter == null) { throw new ArgumentNullException ("notificationCenter"); }

			_manager = manager;
			_notificationCenter = notificationCenter;
			IsExpanded = true;
			_editCommand = new DelegateCommand(OnEdit);
			_doneEditingCommand = new DelegateCommand(OnDoneEditing);
			_deleteCancelCommand = new DelegateCommand(OnDeleteCancel);
			_createNewCommand = new DelegateCommand (OnCreateNew);
		}

		public IAnnotationCategory Category
		{
			get { return _category; }
			set
			{
				// CategoryName follows Category only when the reference changes to a non-null
				// value, so clearing Category keeps the displayed name.
				if (SetProperty (ref _category, value) && (value != null)) {
					CategoryName = value.Name;
				}
			}
		}

		public ManagedCategoryViewModel Parent
		{
			get { return _parent; }
			set { SetProperty (ref _parent, value); }
		}

		public ObservableCollection<ManagedCategoryViewModel> Children
		{
			get { return _children ?? (_children = new ObservableCollection<ManagedCategoryViewModel>()); }
		}

		public int Level
		{
			get
			{
				// Counts ancestors: the root is 0 and a grandchild of the root is 2.
				int depth = 0;
				var parent = Parent;
				while (parent != null) {
					parent = parent.Parent;
					depth++;
				}
				return depth;
			}
		}

		public bool IsSelected
		{
			get { return _isSelected; }
			set {
				// Selecting a node expands its parent, and the IsExpanded setter then expands
				// every ancestor; deselecting a node that is still in edit mode commits the edit.
				if (SetProperty (ref _isSelected, value)) {
					if (_isSelected && Parent != null) { Parent.IsExpanded = true; }
					if (!_isSelected && IsEditing) { OnDoneEditing (); }
				}
			}
		}

		public bool IsExpanded
		{
			get { return _isExpanded; }
			set {
				SetProperty (ref _isExpanded, value);
				if (_isExpanded && Parent != null) { Parent.IsExpanded = true; }
			}
		}

		public bool IsEditing
		{
            get { return _isEditing; }
			set { 
				// Entering edit mode also selects the node, so a later deselection commits the
				// edit.
				if (SetProperty (ref _isEditing, value) && value) { IsSelected = true; }
			}
		}

		public string CategoryName
		{
			get { return _categoryName; }
			set { SetProperty (ref _categoryName, value); }
		}

		#region Commands

		#region EditCommand
		public ICommand EditCommand
		{
			get { return _editCommand; }
		}

		private void OnEdit ()
		{
			IsEditing = true;
		}
		#endregion

		#region DoneEditingCommand
		public ICommand DoneEditingCommand
		{
			get { return _doneEditingCommand; }
		}

		private async void OnDoneEditing ()
		{
			var name = CategoryName;

			var parentVm = Parent;
			// A node without a parent category, such as the root, is not committed.
			if (parentVm == null || parentVm.Category == null) { return; }
			var parentId = await _manager.GetCategoryForIdAsync (parentVm.Category.GetObjectId());

			// A sibling with the same name stops the commit, with a message unless that sibling is
			// this node's own category. The node stays in edit mode while selected, so the name
			// can be changed.
			var existingNamedCategory = parentId.GetSubCategoryNamed(name);
			if (existingNamedCategory != null) {
				if (Category == null || Category.GetObjectId() != existingNamedCategory.GetObjectId()) {
					IoC.Get<IMessage>().Show (String.Format("The category {0} already exists", name), "Category already exists");
				}

				if (!IsSelected) { IsEditing = false; }
				return;
			} else {
				IsEditing = false;
			}

			// A placeholder given a non-blank name other than the default, compared ignoring case,
			// becomes a new category under the parent; a node still named New Category is not
			// created.
			if (Category == null && !string.IsNullOrWhiteSpace(name) && 
					!name.Equals(DEFAULT_NEW_CATEGORY_NAME, StringComparison.OrdinalIgnoreCase)) {
				var newCategory = await _manager.CreateCategoryWithNameAndParentIdAsync(name, parentVm.Category.GetObjectId());
				if (newCategory != null) {
					Category = newCategory;
				}
			} else {
				// An existing category is renamed only to a non-blank name that differs from the
				// old one ignoring case; any other case removes the node from its parent's
				// Children.
				if (Category != null &&	!string.IsNullOrWhiteSpace(name) &&
						!name.Equals(Category.Name ?? string.Empty, StringComparison.OrdinalIgnoreCase)) {
					Category.Name = name;
				} else {
					// this is a new subcategory that was canceled
					if (Parent != null) { Parent.Children.Remove(this); }
				}
			}

			_notificationCenter.PostAsync("Windows_CategoriesUpdated", this);
		}

		#endregion

		#region DeleteCommand
		public ICommand DeleteCancelCommand
		{
			get { return _deleteCancelCommand; }
		}

		private void OnDeleteCancel ()
		{
			var category = Category;

			// In edit mode this cancels the edit and also removes a placeholder. Outside edit mode
			// it deletes, removing a node that has a category only when DeleteManagedData returns
			// true.
			if (IsEditing) {
				IsEditing = false;

				if (category == null) {
					// this is a new subcategory that was canceled
					Parent.Children.Remove (this);

					return;
				}
			} else if ((category == null) || CommonTasks.DeleteManagedData (category)) {
				Parent.Children.Remove (this);
				_notificationCenter.PostAsync ("Windows_CategoriesUpdated", this);
			}
		}

		#endregion

		#region CreateNewCommand
		public ICommand CreateNewCommand
		{
			get { return _createNewCommand; }
		}

		private void OnCreateNew ()
		{
			CreateNewSubcategory ();
		}

		#endregion

		#endregion

		public void CreateNewSubcategory ()
		{
			// Parent and membership in Children are set before IsEditing, so the selection that
			// editing triggers can expand this node.
			IsExpanded = true;
            var newVm = IoC.Get<ManagedCategoryViewModel>();
			newVm.Parent = this;
			newVm.CategoryName = DEFAULT_NEW_CATEGORY_NAME;
			Children.Add (newVm);
			newVm.IsEditing = true;
		}
	}
}
