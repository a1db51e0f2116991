/*
 * Presents the library as groups of books, with the favorites category first and then every other
 * category, and opens a selected book in a newly pushed book view. Items are built by pairing each
 * category with its visible documents. Library-change and scan-complete notifications trigger a
 * reload. LibraryBookListViewModel reuses the same lists, but it sends the selection to an
 * existing book view and then closes itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using BiblePlus.Extensions;
using BiblePlus.ViewModels.Navigation;
using BiblePlus.ViewModels.TextRendering;
using core;
using core.sybeTor.library;
using core.sybeTor.library.util;
using core.talleVia.application;
using core.melreTor;
using core.melreTor.webTextView;
using JetBrains.Annotations;

namespace BiblePlus.ViewModels.Library
{
    [DataContract(Name = "B98316C2-FA00-49FE-80E0-91F6B1CB0846")]
    public class LibraryListViewModel : GroupedCollectionViewModelBase<ILibraryCategory, LibraryItem>, INotificationListener
    {
        private readonly ILibrary _library;
        private readonly ITextViewManager _textViewManager;

        public LibraryListViewModel(
            [NotNull] ILibrary library,
            [NotNull] INotificationCenter notificationCenter,
            [NotNull] ILocalization localization,
            [NotNull] ITextViewManager textViewManager)
        {
            _library = library;
            _textViewManager = textViewManager;
            if (library == null) throw new ArgumentNullException(nameof(library));
            if (notificationCenter == null) throw new ArgumentNullException(nameof(notificationCenter));
            if (localization == null) throw new ArgumentNullException(nameof(localization));
            if (textViewManager == null) throw new ArgumentNullException(nameof(textViewManager));

            // Registers for both notification names; each one reaches HandleNotification, which
            // reloads the list.
            new[] { "LibraryChangedEvent", "LibraryScanComplete" }.ForEach(n =>
            {
                notificationCenter.Register(this, n);
            });
        }

        protected override async Task<IList<ILibraryCategory>> LoadGroups()
        {
            var fave = await _library.GetFavoritesCategoryAsync();
            // The favorites category is wrapped in a one-element array so that Concat places it
            // ahead of the other categories.
            var favoritesCategories = new[] {fave};
            var categories = await _library.GetAllCategoriesAsync(false);
            var groups = favoritesCategories.Concat(categories);

            return groups.ToList();
        }

        protected override Task<IList<LibraryItem>> LoadItems()
        {
            // Flattens every non-null category into one item per visible document, treating a null
            // document list as empty. A book found in favorites and in another category becomes
            // two items. Example: favorites {A} and category X {A, hidden B} give the items
            // (favorites, A) and (X, A).
            return Task.Run<IList<LibraryItem>>(() => LoadGroups().Result.Where(cat => cat != null).SelectMany(cat => (cat.GetDocuments(false) ?? new IDocument[0]), (cat, doc) => new { cat, doc }).Where(a => a.doc != null && a.doc.IsVisible(false)).Select(a => new LibraryItem(a.cat, a.doc)).ToList());
        }

        protected override async Task OnItemSelected(LibraryItem bookItem)
        {
            if (bookItem == null) return;

            await OpenDocument(bookItem.Book);
        }

        public async Task OpenDocument(IDocument document)
        {
            if (document == null) return;

            if (NavigationParent == null) { return; }

            // A fresh BookViewModel is pushed onto the navigation parent before Init runs, so the
            // book view is on the stack even when the steps below return early.
            var bookVm = IoC.Get<BookViewModel>();
            NavigationParent.PushViewModel(bookVm);
            await bookVm.Init(document, WindowType.INVALID); // don't push window for library

            var textView = bookVm.WebTextView;
            var textViewDoc = textView.GetDocument();
            if (textViewDoc == null) { return; } // A book without rights stays closed; its DRM screen shows.

            // The document counts as a Bible only when both the library document and the text
            // view's document have verse data; that flag is passed on when looking up the last
            // read location.
            var isBible = document.HasVerseData() && textViewDoc.HasVerseData();
            var lastLoc = await LastReadLocation.GetLastReadLocationForDocumentAsync(document, isBible, textView);
            await bookVm.ChangeLocationAsync(lastLoc, true);
        }

        // INotificationListener

        public async void HandleNotification(object sender, string notificationName, object data)
        {
            ReloadItems(250, false);
        }
    }

    public class LibraryBookListViewModel : LibraryListViewModel
    {
        private BookViewModel _bookViewModel;

        public LibraryBookListViewModel([NotNull] ILibrary library, [NotNull] INotificationCenter notificationCenter, [NotNull] ILocalization localization, ITextViewManager textViewManager)
            : base(library, notificationCenter, localization, textViewManager)
        {
        }

        /// <summary>
        /// Must be called before any selection, since OnItemSelected uses the stored book view.
        /// </summary>
        public void Init([NotNull] BookViewModel bookViewModel)
        {
            if (bookViewModel == null) throw new ArgumentNullException(nameof(bookViewModel));

            _bookViewModel = bookViewModel;
        }

        protected override async Task OnItemSelected([NotNull] LibraryItem bookItem)
        {
            if (bookItem == null) throw new ArgumentNullException(nameof(bookItem));
            var document = bookItem.Book ?? throw new ArgumentNullException("document");
            // Opening goes through the existing book view's command instead of pushing a new view,
            // and this list then asks to be closed.
            _bookViewModel.OpenDocumentCommand.Execute(document);
            RaiseRequestClose();
        }
    }
}
