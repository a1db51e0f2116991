/*
 * Keeps a private list of resource-guide image locations and one selected location. The next and
 * previous commands step the selection through the list, wrapping at either end. The
 * view-in-document command opens the book that holds the selected image's source location on the
 * navigation parent. The snapshot state saves the list and the selected position, so on restore
 * the selection is taken back out of the restored list by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BiblePlus.ViewModels.Navigation;
using BiblePlus.ViewModels.TextRendering;
using core.sybeTor.history;
using core.sybeTor.library;
using core.pelteTo.location;
using JetBrains.Annotations;
using Microsoft.Practices.Prism.Commands;
using System.Runtime.Serialization;
using System.Windows.Input;
using core;
using core.melreTor.webTextView;

namespace BiblePlus.ViewModels.ResourceGuide
{
	[DataContract(Name = "D0700300-66AE-490A-8135-F4EE06ED16EF")]
	public class ResourceGuideImageViewModel : NavigableViewModelBase
	{
		private readonly ILibrary _library;
		private readonly IHistoryManager _historyManager;

		public ResourceGuideImageViewModel([NotNull] ILibrary library, [NotNull] IHistoryManager historyManager)
		{
			if (library == null) throw new ArgumentNullException("library");
			if (historyManager == null) throw new ArgumentNullException("historyManager");
			_library = library;
			_historyManager = historyManager;

			// Each command pairs its handler with a can-execute check that reads the current
			// selection or list.
			ViewInDocumentCommand = new DelegateCommand(OnViewInDocument, CanViewInDocument);
			NextImageCommand = new DelegateCommand(OnNextImage, CanNextImage);
			PreviousImageCommand = new DelegateCommand(OnPreviousImage, CanPreviousImage);
		}

		private List<IRCImageLocation> _images;

		public IList<IRCImageLocation> Images
		{
			get { return _images; }
			// The incoming sequence is copied into a new list, so later changes to the caller's
			// collection do not reach it; a null value throws from the List constructor.
			set { _images = new List<IRCImageLocation>(value); }
		}

		private IRCImageLocation _selectedImageLocation;

		public IRCImageLocation SelectedImageLocation
		{
			get { return _selectedImageLocation; }
			set { SetProperty(ref _selectedImageLocation, value); }
		}
		
		public ICommand ViewInDocumentCommand { get; }

		/// <summary>
		/// The steps run in a fixed order: get the document for the location's product ID, push a
		/// new book view, initialize it, clear that window's history, then move to the source
		/// location.
		/// </summary>
		private async void OnViewInDocument()
		{
			if (NavigationParent == null) return;

			var loc = SelectedImageLocation.GetSourceLocation();
			if (loc == null) return;


			IDocument srcDoc = await _library.GetDocumentFromProductIdAsync(loc.ProductID);
			BookViewModel bookVm = IoC.Get<BookViewModel>();
			NavigationParent.PushViewModel(bookVm);

			// Each continuation starts only after the previous task finishes, so the location
			// change always follows the history clear. A popup parent gets a popup window type and
			// any other parent gets the primary type.
			bookVm.Init(srcDoc, NavigationParent.IsInPopup ? WindowType.PopupEntityContent : WindowType.Primary)
				.ContinueWith(t => _historyManager.ClearAllAsync(bookVm.WebTextView.WindowId)).Unwrap()
				.ContinueWith(t => bookVm.ChangeLocationAsync(loc, true));
		}

		/// <summary>
		/// The null-conditional makes a missing selection give false instead of throwing.
		/// </summary>
		private bool CanViewInDocument() => NavigationParent != null && _selectedImageLocation?.GetSourceLocation() != null;

		public ICommand NextImageCommand { get; }

		private void OnNextImage()
		{
			UpdateSelectedImageLocation(1);
		}

		private bool CanNextImage()
		{
			return Images.Count > 0;
		}

		public ICommand PreviousImageCommand { get; }

		private void OnPreviousImage()
		{
			UpdateSelectedImageLocation(-1);
		}

		private bool CanPreviousImage()
		{
			return Images.Count > 0;
		}

		/// <summary>
		/// With 3 images and the selection at index 2, +1 gives 3, which wraps to 0. At index 0, -1
		/// gives -1, which wraps to 2. A selection not in the list has IndexOf -1, so next picks
		/// index 0 and previous picks -2, which wraps to the last image.
		/// </summary>
		private void UpdateSelectedImageLocation(int indexIncrement)
		{
			int newSelectedIndex = Images.IndexOf(SelectedImageLocation) + indexIncrement;
			if (newSelectedIndex < 0)
			{
				newSelectedIndex = Images.Count - 1;
			}
			else if (newSelectedIndex >= Images.Count)
			{
				newSelectedIndex = 0;
			}
			SelectedImageLocation = Images[newSelectedIndex];
		}

		#region Snapshot

		private const int INCREMENT = 1;
		private const int DECREMENT = -1;

		public override async Task<ViewModelState> CreateState()
		{
			var state = new ResourceGuideImageViewModelState<ResourceGuideImageViewModel>();
			await state.SaveState(this);
			return state;
		}

		[DataContract(Name = "C9850B8C-3E4B-45B2-B6CA-45B7A775D3B2")]
		[KnownType(typeof(ResourceGuideImageViewModelState<ResourceGuideImageViewModel>))]
		[KnownType(typeof(IRCImageLocation[]))]
		public class ResourceGuideImageViewModelState<T> : NavigatableViewModelState<T> where T : ResourceGuideImageViewModel
		{
			/// <summary>
			/// This is -1 when the selection was not found in the list at save time.
			/// </summary>
			[DataMember] private int _selectedIndex;
			[DataMember] private IRCImageLocation[] _images;

			public override async Task LoadState(T vm)
			{
				await base.LoadState(vm);

				vm._images = _images.ToList();
				// A negative index restores the list but leaves the current selection as it was.
				if (_selectedIndex >= 0)
				{
					vm._selectedImageLocation = _images[_selectedIndex];
				}
			}

			public override async Task SaveState(T vm)
			{
				await base.SaveState(vm);

				_images = vm._images.ToArray();
				_selectedIndex = vm._images.IndexOf(vm._selectedImageLocation);
			}
		}

		#endregion

	}
}
