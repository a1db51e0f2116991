/*
 * Builds a parameterised command with no can-execute check, so it stays enabled. The handler
 * itself ignores a null item and a null, empty or whitespace title.
 */
using core.pelteTo.displayable;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.ViewModels.Commands
{
    /// <summary>
    /// Copies the title of a zaldazo item as plain text.
    /// </summary>
    public class CopyRCDisplayableTitleCommand : BaseCommandExtension
    {
        protected override System.Windows.Input.ICommand GetCommand()
        {
            return new DelegateCommand<IRCDisplayable>(OnCopyDisplayableTitle);
        }

        private void OnCopyDisplayableTitle(IRCDisplayable displayable)
        {
            if (displayable == null) return;
            var text = displayable.Title;
            // A whitespace-only title counts as empty, so the clipboard keeps what it held before.
            if (!string.IsNullOrWhiteSpace(text))
            {
                core.IoC.Get<BiblePlus.Utils.IClipboardHelper>().SetText(text, false);
            }
        }
    }
}
