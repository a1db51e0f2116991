/*
 * A markup command that puts the titles of a cross-reference group on the clipboard as one line
 * joined by comma and space, for example "A, B, C".
 */
using core.pelteTo.location;
using Microsoft.Practices.Prism.Commands;
using System.Linq;

namespace BiblePlus.ViewModels.Commands
{
    public class CopyCrossReferencesCommand : BaseCommandExtension
    {
        protected override System.Windows.Input.ICommand GetCommand()
        {
            return new DelegateCommand<IRCCrossReferencesGroup>(OnCopyCrossReference);
        }

        private void OnCopyCrossReference(IRCCrossReferencesGroup crossReferences)
        {
            if (crossReferences == null) return;
            var text = string.Join(", ", crossReferences.CrossReferences.Select(x => x.Title));
            // A null or empty group leaves the clipboard untouched, because the empty joined
            // string fails this check.
            if (!string.IsNullOrWhiteSpace(text))
            {
                core.IoC.Get<BiblePlus.Utils.IClipboardHelper>().SetText(text, false);
            }
        }
    }
}
