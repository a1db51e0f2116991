/*
 * Base for resource guide lists. Items are the flattened children of the loaded groups, and
 * selecting one dispatches it through a jump table keyed on the item's runtime type. Each handler
 * returns the next view model or null. A non-null result is shown in a popup or pushed onto the
 * navigation parent, depending on whether the selection came through the popup command. Some
 * handlers act directly instead, such as opening a book view or expanding a group in place, and
 * return null so nothing further is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using core;
using core.sybeTor.history;
using core.sybeTor.library;
using core.sybeTor.location;
using core.talleVia.application;
using core.melreTor.webTextView;
using core.pelteTo;
using core.pelteTo.displayable;
using core.pelteTo.entity;
using core.pelteTo.location;
using JetBrains.Annotations;
using BiblePlus.Extensions;
using BiblePlus.Utils;
using BiblePlus.ViewModels;
using BiblePlus.ViewModels.Navigation;
using BiblePlus.ViewModels.TextRendering;
using BiblePlus.Views;
using BiblePlus.Views.Windows;

namespace BiblePlus.ViewModels.ResourceGuide
{
	public abstract partial class ResourceListViewModelBase : GroupedCollectionViewModelBase<IRCDisplayableGroup, IRCDisplayable>
	{
		protected readonly IRCRelatedContent _relatedContent;
		private readonly ILibrary _library;
		private readonly IPopupHelper _popupHelper;
		private readonly IHistoryManager _historyManager;
		/// <summary>
		/// Filled in the constructor; each handler receives the item and the doPopup flag and
		/// yields the view model to show, or null.
		/// </summary>
		protected readonly JumpTable<IRCDisplayable, bool, Task<NavigableViewModelBase>> _jumpTable;
		private readonly DelegateCommand<IRCDisplayable> _popupItemSelectedCommand;

		#region Constructor

		protected ResourceListViewModelBase([NotNull] IRCRelatedContent relatedContent, [NotNull] ILibrary library, [NotNull] INotificationCenter notificationCenter, [NotNull] IPopupHelper popupHelper, [NotNull] IHistoryManager historyManager)
		{
			if (relatedContent == null) throw new ArgumentNullException("relatedContent");
			if (library == null) throw new ArgumentNullException("library");
			if (notificationCenter == null) throw new ArgumentNullException("notificationCenter");
			if (popupHelper == null) throw new ArgumentNullException("popupHelper");
			if (historyManager == null) throw new ArgumentNullException("historyManager");

			_relatedContent = relatedContent;
			_library = library;
			_popupHelper = popupHelper;
			_historyManager = historyManager;

			_popupItemSelectedCommand = new DelegateCommand<IRCDisplayable>(OnPopupItemSelected);

			// Registrations bind to the virtual Handle methods, so a derived class that overrides
			// one changes that case without touching the table.
			_jumpTable = new JumpTable<IRCDisplayable, bool, Task<NavigableViewModelBase>>();
			_jumpTable.AddHandler<IRCContentLocation, bool>(HandleContentLocation);
			_jumpTable.AddHandler<IRCEntity, bool>(HandleEntity);
			_jumpTable.AddHandler<IRCImageLocation, bool>(HandleImageLocation);
			_jumpTable.AddHandler<IRCVideoLocation, bool>(HandleVideoLocation);
			_jumpTable.AddHandler<IRCCrossReferencesGroup, bool>(HandleCrossReferencesGroup);
			_jumpTable.AddHandler<IRCCrossReferencesLink, bool>(HandleCrossReferencesLink);
			_jumpTable.AddHandler<IRCAnnotationLink, bool>(HandleAnnotationLink);
			_jumpTable.AddHandler<IRCAddNoteLink, bool>(HandleAddNoteLink);
			_jumpTable.AddHandler<IRCLookupLink, bool>(HandleLookupLink);
			_jumpTable.AddHandler<IRCStoreLink, bool>(HandleStoreLink);
			_jumpTable.AddHandler<IRCMoreLink, bool>(HandleMoreLink);
			_jumpTable.AddHandler<IRCHelpLink, bool>(HandleHelpLink);
		}
		#endregion

		#region override
		protected override Task<IList<IRCDisplayable>> LoadItems()
		{
			// Runs on a worker thread and concatenates each group's GroupedChildren in Groups
			// order; for example, groups with 2 and 3 children give a 5-item list.
			return Task.Run<IList<IRCDisplayable>>(() => Groups.SelectMany(g => g.GroupedChildren).ToList());
		}
		#endregion
		
		#region ICommand Properties
		public ICommand PopupItemSelectedCommand
		{
			get { return _popupItemSelectedCommand; }
		}
		#endregion

		#region Event Handlers
		private void OnPopupItemSelected(IRCDisplayable selected)
		{
			// Popup selections pass true, so a resulting view model opens in a popup instead of
			// being pushed.
			_handleItemSelected(selected, true);
		}
		protected override async Task OnItemSelected(IRCDisplayable selected)
		{
			_handleItemSelected(selected);
		}

		/// <summary>
		/// Callers do not wait on this method; it returns at its first await, so OnItemSelected
		/// completes before any navigation happens.
		/// </summary>
		private async void _handleItemSelected(IRCDisplayable selected, bool doPopup = false)
		{
			if (selected == null)
				return;

			var vm = await _jumpTable.Execute(selected, doPopup);

			if (vm == null)
				return;

			if (doPopup)
			{
				_popupHelper.Show(vm);
			}
			else
			{
				// With no navigation parent, the resulting view model is not shown.
				NavigationParent?.PushViewModel(vm);
			}
		}
		protected virtual async Task<NavigableViewModelBase>HandleContentLocation(IRCContentLocation location, bool doPopup)
		{
			IDocument document = null;
			IDocumentLocation loc = null;
			// Each recognised location kind yields a document and a start location; any other kind
			// leaves both null, and the method returns null at the document check.
			if (location is IRCBookLocation) //book
			{
				IRCBookLocation bookLocation = (IRCBookLocation)location;
				loc = bookLocation.GetStartLocation();
				document = bookLocation.Document;
			}
			else if (location is IRCBibleLocation) //bible
			{
				IRCBibleLocation bibleLocation = (IRCBibleLocation)location;
				loc = bibleLocation.GetLocation().GetStartLocation();
				document = await _library.GetDocumentFromProductIdAsync(loc.ProductID);
				// A missing or non-Bible document falls back to the library's default Bible, and
				// the location's product id is rewritten so that it points into that Bible.
				if (document == null || !document.IsBible())
				{
					document = await _library.GetDefaultBibleAsync();
					loc.ProductID = document.ProductId;
				}
			}
			else if (location is IRCVideoLocation)
			{
				IRCVideoLocation videoLocation = (IRCVideoLocation)location;
				loc = videoLocation.GetSourceLocation();
				// Video and image sources are resolved only among local documents, unlike the
				// Bible case.
				document = await _library.GetLocalDocumentFromProductIdAsync(loc.ProductID);
			}
			else if (location is IRCImageLocation)
			{
				IRCImageLocation imageLocation = (IRCImageLocation)location;
				loc = imageLocation.GetSourceLocation();
				document = await _library.GetLocalDocumentFromProductIdAsync(loc.ProductID);
			}
			else if (location is IRCSearchHit)
			{
				IRCSearchHit searchHit = (IRCSearchHit)location;
				document = searchHit.GetDocument();
				loc = searchHit.GetHitLocation();
			}

			if (document == null)
				return null;

			// The book view is shown before Init runs, then initialized and has its window history
			// cleared; null is returned because the view has already been shown here.
			var bookVm = IoC.Get<BookViewModel>();

			if (doPopup)
			{
				_popupHelper.Show(bookVm);
			}
			else
			{
				NavigationParent?.PushViewModel(bookVm);
			}

			// Popup applies both to popup selections and to lists already hosted in a popup; for
			// example, an ordinary tap inside a popup-hosted list still gets WindowType.Popup.
			WindowType windowType = (doPopup || (NavigationParent != null && NavigationParent.IsInPopup)) ? WindowType.Popup : WindowType.Main;

			await bookVm.Init(document, windowType);
			await _historyManager.ClearAllAsync(bookVm.WebTextView.WindowId);

			if (loc != null)
			{
				// Not awaited, so the method returns while the location change may still be in
				// progress.
				bookVm.ChangeLocationAsync(loc, true);
			}
			return null;
		}
		protected virtual Task<NavigableViewModelBase> HandleEntity(IRCEntity entity, bool doPopup)
		{
			RgLinkListViewModelBase next = (IoC.Get<RgLinkListViewModelBase>());
			next.ParentLink = entity;
			return Task.FromResult((NavigableViewModelBase)next);
		}
		protected virtual Task<NavigableViewModelBase> HandleImageLocation(IRCImageLocation imageLocation, bool doPopup)
		{
			// Collects every image sibling in the selected image's parent group, so the image view
			// gets the whole set with the tapped one preselected.
			IEnumerable<IRCImageLocation> imageLocations =
				imageLocation.ParentGroup.Children.OfType<IRCImageLocation>().Select(child => child);

			var imageViewModel = IoC.Get<ResourceGuideImageViewModel>();
			imageViewModel.Images = imageLocations.ToList();
			imageViewModel.SelectedImageLocation = imageLocation;

			return Task.FromResult((NavigableViewModelBase)imageViewModel);
		}
		protected virtual Task<NavigableViewModelBase> HandleVideoLocation(IRCVideoLocation videoLocation, bool doPopup)
		{
			IoC.Get<IMessage>().Show("Videos are not implemented.", "");
			return Task.FromResult((NavigableViewModelBase)null);
		}
		protected virtual async Task<NavigableViewModelBase> HandleCrossReferencesGroup(IRCCrossReferencesGroup group, bool doPopup)
		{
			// Only see-also groups lead anywhere; their entity goes back through the jump table,
			// so it is handled like a directly selected entity.
			if (!group.IsSeeAlso())
				return null;

			IRCEntity seeAlsoEntity = group.GetSeeAlsoEntity();

			if (seeAlsoEntity == null)
				return null;

			return await _jumpTable.Execute(seeAlsoEntity, doPopup);
		}

		protected virtual Task<NavigableViewModelBase> HandleCrossReferencesLink(IRCCrossReferencesLink crossReferencesLink, bool doPopup)
		{
			RgLinkListViewModelBase next = IoC.Get<RgLinkListViewModelBase>();
			next.ParentLink = (crossReferencesLink);
			return Task.FromResult((NavigableViewModelBase)next);
		}

		protected virtual Task<NavigableViewModelBase> HandleLookupLink(IRCLookupLink lookupLink, bool doPopup)
		{
			RgLinkListViewModelBase next = IoC.Get<RgLinkListViewModelBase>();
			next.ParentLink = (lookupLink);
			return Task.FromResult((NavigableViewModelBase)next);
		}

		protected virtual Task<NavigableViewModelBase> HandleMoreLink(IRCMoreLink moreLink, bool doPopup)
		{
			IRCDisplayableGroup parentGroup = moreLink.GetParentGroup();
			// If the group reports 3 visible items, limit is 2, and the children from the third
			// onward replace the more link at its position in Items.
			int limit = parentGroup.GetVisibleNumberInGroup() - 1;
			parentGroup.SetShowMore(false);
			int index = Items.IndexOf(moreLink);
			Items.RemoveAt(index);
			Items.InsertRange(index, parentGroup.GroupedChildren.Skip(limit));
			return Task.FromResult((NavigableViewModelBase)null);
		}

		protected virtual Task<NavigableViewModelBase> HandleHelpLink(IRCHelpLink selected, bool doPopup)
		{
			IoC.Get<IMessage>().Show("Help is not implemented.", "");
			return Task.FromResult((NavigableViewModelBase)null);
		}
		#endregion
	}
}
