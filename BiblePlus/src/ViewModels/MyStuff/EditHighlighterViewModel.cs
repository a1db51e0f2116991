/*
 * Holds one annotation highlighter for editing and saves it across navigation as nothing but its
 * object id. CreateState makes a state object and stores the current highlighter's id in it.
 * LoadState restores the base state first, then fetches the highlighter with that id from the
 * annotation manager and puts it back on the view model.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using core.sybeTor.annotations;
using core.otData.managedData;
using JetBrains.Annotations;
using BiblePlus.ViewModels.Navigation;

namespace BiblePlus.ViewModels.MyStuff
{
	[DataContract(Name = "E7174885-1FFE-4001-ADCE-E99982CC2D52")]
	public class EditHighlighterViewModel : NavigableViewModelBase
	{
		private IAnnotationHighlighter _highlighter;
		private readonly IAnnotationManager _manager;

		public EditHighlighterViewModel([NotNull] IAnnotationManager manager)
		{
			if (manager == null)
			{
				throw new ArgumentNullException(nameof(manager));
			}
			_manager = manager;
		}

		public IAnnotationHighlighter Highlighter
		{
			get { return _highlighter; }
			set { SetProperty(ref _highlighter, value); }
		}

		public override async Task<ViewModelState> CreateState()
		{
			var state = new EditHighlighterViewModelState<EditHighlighterViewModel>();
			await state.SaveState(this);
			return state;
		}

		[DataContract(Name = "BC8F2EED-355D-430A-9B39-AA571C22E085")]
		[KnownType(typeof(EditHighlighterViewModelState<EditHighlighterViewModel>))]
		public class EditHighlighterViewModelState<T> : ViewModelState<T> where T : EditHighlighterViewModel
		{
			/// <summary>
			/// Stays 0 when no highlighter was present at save time, and LoadState then asks the
			/// manager for id 0.
			/// </summary>
			[DataMember] private long _existingId = 0;

			public override async Task LoadState(T vm)
			{
				await base.LoadState(vm);
				// Writes the field directly, so SetProperty does not run for the restored
				// highlighter.
				vm._highlighter = await vm._manager.GetHighlighterWithIdAsync(_existingId);
			}

			public override async Task SaveState(T vm)
			{
				await base.SaveState(vm);
				// With no highlighter, _existingId keeps its earlier value.
				var cat = vm._highlighter;
				if (cat != null)
				{
					_existingId = cat.ObjectId;
				}
			}
		}

	}
}
