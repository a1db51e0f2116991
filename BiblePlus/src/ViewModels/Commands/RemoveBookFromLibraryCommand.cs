/*
 * Removes a document from the library, identified by its product id, after the user confirms. The
 * same CanDelete test gates both the can-execute check and the handler. A document that stops
 * being deletable between the two checks is therefore still not removed.
 */
using core;
using core.sybeTor.library;
using Microsoft.Practices.Prism.Commands;
using System.Collections.Generic;

namespace BiblePlus.ViewModels.Commands
{
    public class RemoveBookFromLibraryCommand : BaseCommandExtension
    {
        protected override System.Windows.Input.ICommand GetCommand()
        {
            return new DelegateCommand<IDocument>(OnExecute, CanExecute);
        }

        private void OnExecute(IDocument document)
        {
            if (document == null) return;
            if (!document.CanDelete()) return;

            var result = IoC.Get<Views.Windows.ICommonMessages>().ShowConfirmDelete("resource");
            if (result)
            {
                var library = IoC.Get<core.sybeTor.library.ILibrary>();
                // The removal task is not awaited, so the handler returns before removal finishes.
                library.RemoveDocumentsFromProductOrDocIdsAsync(new List<long> { document.GetProductId() }, true);
            }
        }

        private bool CanExecute(IDocument document)
        {
            if (document == null) return false;
            return document.CanDelete();
        }
    }
}
