/*
 * Opens a document in a new child window. A fresh book view model is shown first, then initialised
 * with the document as a New window, then moved to the last read location. The location lookup is
 * told whether the document is a Bible that has verse data.
 */
using BiblePlus.ViewModels.TextRendering;
using BiblePlus.Views.Windows;
using core.sybeTor.library;
using core.sybeTor.library.util;
using core.sybeTor.location;
using core.melreTor.webTextView;
using Microsoft.Practices.Prism.Commands;
using System;

namespace BiblePlus.ViewModels.Commands
{
    public class OpenBookInNewWindowCommand : BaseCommandExtension
    {
        protected override System.Windows.Input.ICommand GetCommand()
        {
            return new DelegateCommand<IDocument>(OnOpenBook, CanOpenBook);
        }

        private async void OnOpenBook(IDocument document)
        {
            if (document == null) return;

            var bookVm = core.IoC.Get<BookViewModel>();
            // The returned task is not awaited, so Init starts as soon as ShowWindow returns.
            ChildWindow.ShowWindow(bookVm, null, false);
            await bookVm.Init(document, WindowType.New);

            var isBible = document.IsBible() && document.HasVerseData();
            var location = await LastReadLocation.GetLastReadLocationForDocumentAsync(document, isBible);
            await bookVm.ChangeLocationAsync(location);
        }

        private bool CanOpenBook(IDocument document)
        {
            return document != null;
        }
    }
}
