/*
 * Acts as a popup form of the library window. Selecting a book closes the popup when the selection
 * is null or a local book, and then passes to the window's own handling, which opens local books
 * and starts downloads for the others.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using BiblePlus.ViewModels.Windows;
using core.sybeTor.library;
using core.sybeTor.library.store;
using core.sybeTor.search;
using core.talleVia.application;
using JetBrains.Annotations;

namespace BiblePlus.ViewModels.Library
{
    [DataContract(Name = "F6FE62CA-4491-44E4-B3F5-F97E078838C3")]
    public class LibraryPopupViewModel : LibraryWindowViewModel
    {
        public LibraryPopupViewModel([NotNull] INotificationCenter notificationCenter, [NotNull] ILibrary library, [NotNull] ISearchAllEngine searchAllEngine, [NotNull] MainViewModel mainWindowViewModel, IProductDownloadManager downloadManager)
            : base(notificationCenter, library, searchAllEngine, mainWindowViewModel, downloadManager)
        {
        }

        protected override async Task OnItemSelected(IDocument document)
        {
            // Non-local books leave the popup open while the base class starts their download.
            if (document == null || document.IsLocal)
            {
                RaiseRequestClose();
            }

            await base.OnItemSelected(document);
        }
    }
}
