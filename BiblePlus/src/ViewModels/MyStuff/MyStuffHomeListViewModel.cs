/*
 * Drives the My Stuff home list: six fixed section entries, the twenty most recently modified
 * annotations, and commands that open a filtered or dedicated list screen for a section. Recent
 * annotations come from a lazily built fetch controller and are cached as an array. Registered
 * notifications and deletions drop that cache, reload the controller and raise a change for
 * RecentItems, so the next read rebuilds the list. All navigation is a PushViewModel on
 * NavigationParent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Input;
using core;
using core.sybeTor.annotations;
using StructureMap;
using BiblePlus.Extensions;
using BiblePlus.ViewModels.Commands;
using BiblePlus.Views.Windows;
using Microsoft.Practices.Prism.Commands;
using core.pelmeTia;
using core.talleVia.application;
using core.talleVia.prideDexs.windows;
using core.melreTor;
using core.melreTor.webTextView;
using JetBrains.Annotations;
using BiblePlus.ViewModels.MyStuff.DailyReading;
using BiblePlus.ViewModels.Navigation;
using core.sybeTor.library;
using core.sybeTor.search;
using core.otData.managedData;
using core.talleVia.prideDexs;

namespace BiblePlus.ViewModels.MyStuff
{
	[DataContract (Name = "B62A3CCC-B39D-499F-9904-5A2777E1C73A")]
	public class MyStuffHomeListViewModel : ItemsViewModelBase<object>, INotificationListener
	{
		#region INotificationListener

		public void HandleNotification (object sender, string notificationName, object notificationData)
		{
			// Every registered notification is handled the same way, and the name and data are
			// ignored. Clearing the cache before raising the change makes the next read of
			// RecentItems take a new snapshot.
			_recentItems = null;
			RecentFetchController.ReloadData();
			OnPropertyChanged (() => RecentItems);
		}

		#endregion

		private readonly ITextViewManager _textViewManager;
		private readonly ILocalization _localization;
		private IAnnotationFetchController _recentFetchController;
		private ObservableCollection<RootItemViewModel> _items;
		
		#region Constructors and Destructors

		public MyStuffHomeListViewModel (
			[NotNull] ITextViewManager textViewManager,
			[NotNull] INotificationCenter notificationCenter,
			[NotNull] ILocalization localization)
		{
			if (textViewManager == null) {
				throw new ArgumentNullException ("textViewManager");
			}
			if (notificationCenter == null) {
				throw new ArgumentNullException ("notificationCenter");
			}
			if (localization == null) {
				throw new ArgumentNullException ("localization");
			}

			_textViewManager = textViewManager;
			_localization = localization;

			// Registers this instance for six notifications, each of which refreshes the recent
			// list.
			new[]
			{
				"AnnotationDataChanged", "SyncManagerFinishedSync", "BookRibbonWasCreated", "BookRibbonWasDeleted",
				"RemovedManagedDataObjectFromTable", "CreateNewManagedDataObjectInTable"
			}
					.ForEach (n => notificationCenter.Register (this, n));

			_deleteListItemCommand = new DelegateCommand<IObject> (OnDeleteListItem, CanDeleteListItem);
		}

		#endregion
        
		#region Call-In

		private IAnnotationFetchController RecentFetchController
		{
			get
			{
				// Built on first use: the query returns the rowids of at most 20 annotations,
				// newest modified_date first, and the controller loads once immediately.
				if (_recentFetchController == null)
				{
					_recentFetchController = IoC.Get<IAnnotationFetchController>();
					var statement = string.Format("SELECT rowid FROM {0} ORDER BY {1} DESC LIMIT 20", "annotations", "modified_date");
					_recentFetchController.SetSelectStatement(statement);
					_recentFetchController.ReloadData();
				}
				return _recentFetchController;
			}
		}

		#region RecentItems
		private IList<IAnnotation> _recentItems;
		public IList<IAnnotation> RecentItems
		{
			// The snapshot is taken once and reused until something sets the field back to null.
			get { return _recentItems ?? (_recentItems = RecentFetchController.ToArray()); }
		}
		#endregion
		#endregion

		public ObservableCollection<RootItemViewModel> Items
		{
			get
			{
				if (_items == null)
				{
					// Built once; the order of this array is the order of the sections in Items.
					var sections = new[]
					{
						new RootItemViewModel(MyStuffSections.Notes, _localization), new RootItemViewModel(MyStuffSections.Bookmarks, _localization),
						new RootItemViewModel(MyStuffSections.Highlights, _localization), new RootItemViewModel(MyStuffSections.BookRibbons, _localization),
						new RootItemViewModel(MyStuffSections.Tags, _localization), new RootItemViewModel(MyStuffSections.ReadingPlans, _localization)
					};
					_items = new ObservableCollection<RootItemViewModel>(sections);
				}
				return _items;
			}
		}

		/// <summary>
		/// Each read of an Open command returns a new DelegateCommand, and every one of them goes
		/// through ChangeView.
		/// </summary>
		public ICommand OpenNotesCommand
		{
			get { return new DelegateCommand(() => ChangeView(MyStuffSections.Notes)); }
		}
		public ICommand OpenBookmarksCommand
		{
			get { return new DelegateCommand(() => ChangeView(MyStuffSections.Bookmarks)); }
		}
		public ICommand OpenHighlightsCommand
		{
			get { return new DelegateCommand(() => ChangeView(MyStuffSections.Highlights)); }
		}
		public ICommand OpenRibbonsCommand
		{
			get { return new DelegateCommand(() => ChangeView(MyStuffSections.BookRibbons)); }
		}
		public ICommand OpenTagsCommand
		{
			get { return new DelegateCommand(() => ChangeView(MyStuffSections.Tags)); }
		}
		public ICommand OpenReadingPlansCommand
		{
			get { return new DelegateCommand(() => ChangeView(MyStuffSections.ReadingPlans)); }
		}
		public ICommand ViewAllCommand
		{
			get { return new DelegateCommand(() => ChangeView(MyStuffSections.All)); }
		}

		#region EditListItemCommand
		private EditAnnotationCommand _editAnnotationCommand;
		public ICommand EditListItemCommand
		{
			// Created on first read with whatever NavigationParent holds at that moment, then
			// reused.
			get { return _editAnnotationCommand ?? (_editAnnotationCommand = new EditAnnotationCommand(NavigationParent)); }
		}
		#endregion

		#region DeleteListItemCommand
		private readonly DelegateCommand<IObject> _deleteListItemCommand;
		public ICommand DeleteListItemCommand
		{
			get { return _deleteListItemCommand; }
		}

		private void OnDeleteListItem (IObject recentItem)
		{
			// The recent list is refreshed the same way as for a notification, but only when
			// DeleteManagedData returns true.
			if (CommonTasks.DeleteManagedData (recentItem as IAnnotation))
			{
				_recentItems = null;
				RecentFetchController.ReloadData();
				OnPropertyChanged(() => RecentItems);
			}
		}

		private bool CanDeleteListItem (IObject recentItem)
		{
			// Only annotations can be deleted from the recent list; the command is disabled for
			// anything else.
			return recentItem is IAnnotation;
		}
		#endregion

		#region Private Methods
		protected override async Task OnItemSelected (object item)
		{
			// Three kinds of item are handled: the All section value, a section row, or an
			// annotation, which opens its own view model when one can be created. Any other
			// MyStuffSections value falls through and does nothing.
			if (item is MyStuffSections && (MyStuffSections)item == MyStuffSections.All)
			{
				ChangeView(MyStuffSections.All);
			}
			else if (item is RootItemViewModel)
			{
				ChangeView(((RootItemViewModel)item).Section);
			}
			else // try and cast it to IAnnotation
			{
				if (item is IAnnotation annotation)
				{
					var vm = await CategorizedAnnotationViewModel.CreateViewModelForAnnotation(annotation);
					if (vm != null && NavigationParent != null)
					{
						NavigationParent.PushViewModel(vm);
					}
				}
			}
		}

        private void ChangeView(MyStuffSections section)
        {
			NavigableViewModelBase vm = null;
            // filterVm holds the list screens that take a filter, and vm holds the others; exactly
            // one of them is set for each section that has a case.
            var filterVm = (CategorizedAnnotationViewModel)null;

            switch (section)
            {
                case MyStuffSections.Bookmarks:
                {
                    filterVm = IoC.Get<CategorizedAnnotationViewModel>();
                    filterVm.InitFilter((long)TagMaskBits.User_Bookmark, null, null);
                    break;
                }
                case MyStuffSections.BookRibbons:
                {
                    // BookRibbonListViewModel is stored as a CategorizedAnnotationViewModel and
                    // gets no InitFilter call here.
                    filterVm = IoC.Get<BookRibbonListViewModel>();
                    break;
                }
                case MyStuffSections.Highlights:
                {
					vm = IoC.Get<HighlightersViewModel>();
                    break;
                }
                case MyStuffSections.Notes:
                {
                    filterVm = IoC.Get<CategorizedAnnotationViewModel>();
                    filterVm.InitFilter((long)TagMaskBits.User_Annotation, null, null);
                    break;
                }
                case MyStuffSections.Tags:
                {
					vm = IoC.Get<TagsListViewModel>();
                    break;
                }
                case MyStuffSections.ReadingPlans:
                {
                    vm = IoC.Get<PlanListViewModel>();
                    break;
                }
                case MyStuffSections.All:
                {
                    filterVm = IoC.Get<CategorizedAnnotationViewModel>();
                    // All combines the Notes and Bookmarks masks with User_Highlight, so the list
                    // takes annotations carrying any of those bits.
                    filterVm.InitFilter((long)
							(TagMaskBits.User_Annotation | TagMaskBits.User_Bookmark | TagMaskBits.User_Highlight), null, null);
                    break;
                }
            }

			// Takes whichever of the two was set; a section with no case leaves both null, and
			// nothing is pushed.
			vm = vm ?? filterVm;

            if (vm != null)
            {
                NavigationParent.PushViewModel(vm);
            }
        }

		#endregion
	}
}
