/*
 * Shows the annotations that carry one user tag and lets the user open or edit them and look up
 * the tag's title. Tag must be set before items load, because LoadItems passes _tag to the
 * manager. Every AnnotationDataChanged notification reloads the list, and selecting an annotation
 * pushes a matching detail view model onto the navigation parent. Saved state keeps only the tag's
 * object id, and loading state fetches the tag back from the manager.
 */
#region Usings

using JetBrains.Annotations;
using BiblePlus.ViewModels.Commands;
using BiblePlus.ViewModels.Lookup;
using BiblePlus.ViewModels.Navigation;
using core;
using core.sybeTor.annotations;
using core.talleVia.application;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Input;
using core.sybeTor.annotations.windows;
using Microsoft.Practices.Prism.Commands;
#endregion

namespace BiblePlus.ViewModels.MyStuff
{
	using core.otData.managedData;

	using System;
	using System.Security.Policy;

	/// <summary>
	///     View model for the annotations tagged with a user tag
	/// </summary>
	[DataContract(Name = "F885A66C-91DE-4C6E-9DDC-86F7D8FF5F6E")]
	public class TagDetailsViewModel : CollectionViewModelBase<IAnnotation>, INotificationListener
	{
		IAnnotationUserTag _tag;

		readonly IAnnotationManager _manager;

		EditAnnotationCommand _editAnnotationCommand;


		/// <summary>
		/// Deleting from this list is always disabled: the can-execute predicate returns false and
		/// the action does nothing.
		/// </summary>
		public ICommand DeleteListItemCommand { get; } = new DelegateCommand(() => { }, () => false);
		public TagDetailsViewModel(
			IAnnotationManager manager,
			[NotNull]INotificationCenter notificationCenter
		)
		{
			if (manager == null) throw new ArgumentNullException("manager");
			if (notificationCenter == null) throw new ArgumentNullException("notificationCenter");
			_manager = manager;
			notificationCenter.Register(this, "AnnotationDataChanged");
			LookupCommand = new DelegateCommand<IAnnotationUserTag>(OnLookupTag);

		}

		public IAnnotationUserTag Tag
		{
			get => _tag;
			set => SetProperty(ref _tag, value);
		}

		public ICommand LookupCommand { get; }

		/// <summary>
		///     Gets command for editing the selected annotation
		/// </summary>
		public ICommand EditListItemCommand => _editAnnotationCommand ?? (_editAnnotationCommand = new EditAnnotationCommand(NavigationParent));

		public void HandleNotification(object sender, string notificationName, object notificationData)
		{
			if (string.Equals(notificationName, "AnnotationDataChanged"))
			{
				// The reload is not awaited, so the handler returns before the new items arrive;
				// it reloads whatever annotation changed.
				ReloadItems(100, false);
			}
		}

		protected override async Task<IList<IAnnotation>> LoadItems()
		{
			return await _manager.GetAnnotationsTaggedWithTagAsync(_tag).ConfigureAwait(true);
		}
		protected override async Task OnItemSelected(IAnnotation annotation)
		{
			if (annotation == null) return;
			// CreateViewModelForAnnotation can return null, and then nothing is pushed.
			NavigableViewModelBase nav = await CategorizedAnnotationViewModel.CreateViewModelForAnnotation(annotation);
			if (nav != null) NavigationParent?.PushViewModel(nav);
		}

		/// <summary>
		/// The command parameter is ignored; the lookup term always comes from the current tag's
		/// title.
		/// </summary>
		private void OnLookupTag(IAnnotationUserTag obj)
		{
			NavigationControlViewModel nav = NavigationParent;
			if (nav == null) return;
			LookupViewModel lookup = IoC.Get<LookupViewModel>();
			lookup.LookupTerm = _tag.Title;
			nav.PushViewModel(lookup);
		}

		/// <summary>
		///     Creates the view model state for this view model
		/// </summary>
		/// <returns>An instance of <see cref="ViewModelState" /> that represents this view model's state</returns>
		public override async Task<ViewModelState> CreateState()
		{
			TagDetailsViewModelState<TagDetailsViewModel> state = new TagDetailsViewModelState<TagDetailsViewModel>();
			await state.SaveState(this);
			return state;
		}

		[DataContract(Name = "D6C2C2FC-7803-48B4-B2E4-986002EAE487")]
		[KnownType(typeof(TagDetailsViewModelState<TagDetailsViewModel>))]
		public class TagDetailsViewModelState<T> : NavigatableViewModelState<T> where T : TagDetailsViewModel
		{
			[DataMember]
			private long _tagId;

			public override async Task LoadState(T vm)
			{
				await base.LoadState(vm).ConfigureAwait(true);
				// The field is assigned directly, so SetProperty's change notification for Tag is
				// not raised during restore.
				vm._tag = await vm._manager.GetTagFromIdAsync(_tagId);
			}

			//Saving State
			public override async Task SaveState(T vm)
			{
				await base.SaveState(vm);
				// This reads _tag.ObjectId, so a tag must be set before state is created.
				_tagId = vm._tag.ObjectId;
			}
		}
	}
}
