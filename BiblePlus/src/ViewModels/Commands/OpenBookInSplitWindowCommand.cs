/*
 * A markup command that hands a document to the main view model's LoadStudyBook. It reports
 * disabled for a null document, and the handler also returns early on null.
 */
using core.sybeTor.library;
using core.sybeTor.location;
using core.melreTor.webTextView;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.ViewModels.Commands
{
    public class OpenBookInSplitWindowCommand : BaseCommandExtension
    {
        protected override System.Windows.Input.ICommand GetCommand()
        {
            return new DelegateCommand<IDocument>(OnOpenBook, CanOpenBook);
        }

        private void OnOpenBook(IDocument document)
        {
            if (document == null) return;
            var windowsManager = core.IoC.Get<ViewModels.Windows.MainViewModel>();
            windowsManager.LoadStudyBook(document);
        }

        private bool CanOpenBook(IDocument document)
        {
            return document != null;
        }
    }
}
