/*
 * Wraps one library document for a download prompt. Init looks up the document by product id, and
 * the download command queues that product with the download manager and then asks the view to
 * close. Init must finish before the command runs, because the command reads Document.
 */
using System;
using System.Threading.Tasks;
using BiblePlus.Extensions;
using Microsoft.Practices.Prism.Commands;
using core.sybeTor.library;
using core.sybeTor.library.store;
using JetBrains.Annotations;

namespace BiblePlus.ViewModels.Library
{
    internal class BookDownloadViewModel : IRequestCloseViewModel
    {
        private readonly IProductDownloadManager _manager;
        private readonly ILibrary _library;

        public BookDownloadViewModel([NotNull] ILibrary library, [NotNull] IProductDownloadManager manager)
        {
            if (library == null) throw new ArgumentNullException(nameof(library));
            if (manager == null) throw new ArgumentNullException(nameof(manager));

            _library = library;
            _manager = manager;

            DownloadCommand = new DelegateCommand(OnDownload);
        }

        public async Task Init(long productId)
        {
            Document = await _library.GetDocumentFromProductIdAsync(productId);
            if (Document == null)
            {
                // Init fails here rather than leaving Document null, so the caller learns at once
                // that the id has no matching document.
                throw new ArgumentException("No document found for product id.");
            }
        }

        // ICommand Download{get}
        public System.Windows.Input.ICommand DownloadCommand { get; }

        public IDocument Document { get; private set; }

        public event EventHandler RequestClose;

        // Private Methods

        private void OnDownload()
        {
            // Hands the single product id to the manager, then raises RequestClose so the prompt
            // closes once the download has been requested.
            _manager.StartDownloadOfDocumentFromProductIds(new[] { Document.GetProductId() }, true, true);
            RequestClose.Raise(this, EventArgs.Empty);
        }
    }
}
