/*
 * Lists highlighters and navigates from them. A create command pushes a new
 * CreateHighlighterViewModel, an edit command pushes an EditHighlighterViewModel preloaded with
 * the chosen highlighter, and selecting an item pushes an annotation list filtered to user
 * highlights. All navigation goes through NavigationParent.
 */
using System.Runtime.Serialization;
using System.Windows.Input;
using core;
using core.sybeTor.annotations;
using core.otData.managedData;
using JetBrains.Annotations;
using Microsoft.Practices.Prism.Commands;
using StructureMap;
using BiblePlus.ViewModels.Navigation;
using System.Threading.Tasks;
using core.sybeTor.library;
using core.sybeTor.search;
using core.pelmeTia;

namespace BiblePlus.ViewModels.MyStuff
{
	[DataContract (Name = "B9A7209F-CEDB-4CCC-8DDB-4E2AB7627CD7")]
	public class HighlightersViewModel : ItemsViewModelBase<object>
	{
		#region Constants and Read-Only Fields
		readonly DelegateCommand<IAnnotationHighlighter> _editHighlighterCommand;
		readonly DelegateCommand _createHighlighterCommand;
		#endregion

		public HighlightersViewModel()
		{
			_editHighlighterCommand = new DelegateCommand<IAnnotationHighlighter>(OnEditHighlighter, CanEditHighlighter);
			_createHighlighterCommand = new DelegateCommand(OnCreateHighlighter);
		}

		#region Public Properties

		public ICommand CreateHighlighterCommand
		{
			get { return _createHighlighterCommand; }
		}

		#endregion

		#region Private Methods

		private void OnCreateHighlighter()
		{
			// With no navigation parent there is nowhere to push the new screen, so the command
			// does nothing.
			if (NavigationParent == null) return;

			var createHighlighterViewModel = IoC.Get<CreateHighlighterViewModel>();
			NavigationParent.PushViewModel(createHighlighterViewModel);
		}

		#endregion

		#region Public Properties

		public ICommand EditHighlighterCommand
		{
			get { return _editHighlighterCommand; }
		}

		#endregion

		#region Private Methods

		private void OnEditHighlighter(IAnnotationHighlighter highlighter)
		{
			var editHighlighterViewModel = IoC.Get<EditHighlighterViewModel>();
			// The highlighter is assigned before the edit screen is pushed.
			editHighlighterViewModel.Highlighter = highlighter;
			NavigationParent.PushViewModel(editHighlighterViewModel);
		}

		/// <summary>
		/// Enables editing only for a non-null highlighter.
		/// </summary>
		private bool CanEditHighlighter(IAnnotationHighlighter highlighter)
		{
			if (highlighter != null)
				return true;

			return false;
		}

		protected override async Task OnItemSelected(object selected)
		{
			if (selected == null)
			{ return; }

			// Setup category list view
			var vm = IoC.Get<CategorizedAnnotationViewModel>();
			vm.Title = "Highlights";
			var highlighter = selected as IAnnotationHighlighter;
			// The third filter argument is the selected highlighter's object id. When the item is
			// not an IAnnotationHighlighter that argument is null, and the list is filtered by the
			// User_Highlight mask alone.
			vm.InitFilter((long) TagMaskBits.User_Highlight, null, highlighter == null ? null : (long?)highlighter.GetObjectId());
			// Show category list
			NavigationParent.PushViewModel(vm);
		}

		#endregion
	}
}
