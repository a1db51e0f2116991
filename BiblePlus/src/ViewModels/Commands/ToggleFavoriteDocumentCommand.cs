/*
 * A markup command that flips a document's Favorite flag. Its can-execute check reports false for
 * a null document.
 */
using core.sybeTor.library;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.ViewModels.Commands
{
    public class ToggleFavoriteDocumentCommand : BaseCommandExtension
    {
        protected override System.Windows.Input.ICommand GetCommand()
        {
            return new DelegateCommand<IDocument>(OnToggleFavorite, CanToggleFavorite);
        }

        private void OnToggleFavorite(IDocument document)
        {
            // For example, a favorite document becomes a non-favorite, and running the command
            // again restores it.
            document.Favorite = !document.Favorite;
        }

        private bool CanToggleFavorite(IDocument document)
        {
            return document != null;
        }
    }
}
