/*
 * Copies the selection of a web text view to the clipboard, with the verse reference and title
 * added as the user settings say. The parameterless constructor wraps the copy and the
 * HasSelection check in a TextSelectionCommand handed to SelectionCommandBase. RunCommand lets
 * other code run the same copy directly and learn whether a selection existed. The copy asks the
 * view for its selected text under freshly configured options, then passes it to the clipboard
 * helper, marked as rich text when the reader setting allows it.
 */
using System;
using BiblePlus.Properties;
using core;
using core.melreTor.webTextView;
using core.melreTor.readerSettings;
using core.sybeTor.ePub.contentParsing.util;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.ViewModels.Commands
{
    public class CopySelectedTextCommand : SelectionCommandBase
    {
        /// <summary>
        /// Returns false without copying when there is no selection. True only means a copy was
        /// attempted, since OnCopyText can still find empty text and stop.
        /// </summary>
        public static bool RunCommand(IWebTextView webTextView)
        {
            if (!SelectionCommandBase.HasSelection(webTextView))
            {
                return false;
            }
            OnCopyText(webTextView);
            return true;
        }

        public CopySelectedTextCommand()
            : base(new TextSelectionCommand(OnCopyText, SelectionCommandBase.HasSelection))
        {
        }

        private static void OnCopyText(core.melreTor.webTextView.IWebTextView webTextView)
        {
            // A null view yields null text, which the check below treats as nothing to copy.
            var newSelection = webTextView?.GetSelectedText(CreateCopyOptions());
            if (string.IsNullOrEmpty(newSelection))
            {
                return;
            }
            var clipHelper = IoC.Get<BiblePlus.Utils.IClipboardHelper>();
            var settings = IoC.Get<IReaderSettings>();
            // Passes true as the default for this reader setting.
            var enableRichText = settings.GetBoolForId(Setting.copy_rich_text_to_clipboard, true);
            clipHelper.SetRichText(newSelection, enableRichText);
        }

        /// <summary>
        /// The core's copy options with the verse reference and title placed as the Display and
        /// Copy settings say.
        /// </summary>
        private static ICopyOptions CreateCopyOptions()
        {
            // The options object comes from the container and is reconfigured on every copy, so
            // all six values below are set each time.
            var options = IoC.Get<ICopyOptions>();
            var settings = Settings.Default;
            // Prepend and append exclude each other. For example, with IncludeVerseReferenceInCopy
            // on and VerseReferenceInCopyAtBeginning false, only append is set; with the include
            // flag off, neither is.
            options.SetPrependVerseReference(settings.IncludeVerseReferenceInCopy && settings.VerseReferenceInCopyAtBeginning);
            options.SetAppendVerseReference(settings.IncludeVerseReferenceInCopy && !settings.VerseReferenceInCopyAtBeginning);
            options.SetVerseReferenceSeparator(settings.VerseReferenceInCopyOnItsOwnLine ? Environment.NewLine : " ");
            // The title follows the same rule as the verse reference, driven by its own three
            // settings.
            options.SetPrependTitle(settings.IncludeTitleInCopy && settings.TitleInCopyAtBeginning);
            options.SetAppendTitle(settings.IncludeTitleInCopy && !settings.TitleInCopyAtBeginning);
            options.SetTitleSeparator(settings.TitleInCopyOnItsOwnLine ? Environment.NewLine : " ");
            return options;
        }
    }
}
