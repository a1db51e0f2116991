/*
 * A markup command that loads a document through the main view model's LoadDocument, passing true
 * as the second argument. Its can-execute check reports false for a null document.
 */
using core.sybeTor.library;
using core.sybeTor.location;
using core.melreTor.webTextView;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.ViewModels.Commands
{
    public class OpenBookInMainWindowCommand : BaseCommandExtension
    {
        protected override System.Windows.Input.ICommand GetCommand()
        {
            return new DelegateCommand<IDocument>(OnOpenBook, CanOpenBook);
        }

        private void OnOpenBook(IDocument document)
        {
            var windowsManager = core.IoC.Get<ViewModels.Windows.MainViewModel>();
            windowsManager.LoadDocument(document, true);
        }

        private bool CanOpenBook(IDocument document)
        {
            return document != null;
        }
    }
}
