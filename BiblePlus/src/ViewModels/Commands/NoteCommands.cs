/*
 * Commands that turn the current selection in a web text view into annotations: notes, bookmarks
 * and highlights. TextSelectionCommand listens for selection notifications and re-raises
 * CanExecuteChanged, so bound buttons enable and disable as the selection changes.
 * SelectionCommandBase stores the wrapped command returned from GetCommand and supplies the shared
 * non-empty-selection test. Each handler reads the selection's location range and asks
 * IAnnotationManager for a verse-based or document-based annotation. It then clears the page
 * selection through JavaScript and files the new annotation under the root category. Highlights
 * get their view and brush through an AddHighlightParameter built by a multi-value converter.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using core;
using core.sybeTor.annotations;
using core.sybeTor.library;
using core.sybeTor.location;
using core.sybeTor.util;
using core.otData.managedData;
using core.talleVia.application;
using core.melreTor.webTextView;
using core.melreTor.webTextView.util;
using BiblePlus.Utils;
using BiblePlus.ViewModels.MyStuff;
using BiblePlus.Views.ValueConverters;
using BiblePlus.Views.Windows;
using JetBrains.Annotations;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.ViewModels.Commands
{
    public class TextSelectionCommand : DelegateCommand<IWebTextView>, INotificationListener
    {
        public TextSelectionCommand(Action<IWebTextView> executeMethod) : this(executeMethod, null)
        {}

        public TextSelectionCommand(Action<IWebTextView> executeMethod, Func<IWebTextView, bool> canExecuteMethod)
            : base(executeMethod, canExecuteMethod)
        {
            // Registration happens in the constructor, so every instance starts receiving
            // selection notifications as soon as it is created.
            IoC.Get<INotificationCenter>().Register(this, "WEB_TEXT_VIEW_SELECTION_INFO");
        }

        public void HandleNotification(object sender, string notificationName, object data)
        {
            // The notification data is ignored. The re-query is queued on the dispatcher rather
            // than raised inline, so bound controls re-evaluate CanExecute there.
            IoC.Get<IDispatcher>().InvokeAsync(RaiseCanExecuteChanged);
        }
    }

    public abstract class SelectionCommandBase : BaseCommandExtension
    {
        private readonly ICommand _command;

        protected SelectionCommandBase([NotNull] ICommand command)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            
            _command = command;
        }

        protected override ICommand GetCommand()
        {
            return _command;
        }

        /// <summary>
        /// Only null or empty text counts as no selection. Whitespace-only text still enables the
        /// commands.
        /// </summary>
        protected static bool HasSelection(IWebTextView targetTextView)
        {
            return targetTextView != null && string.IsNullOrEmpty(targetTextView.GetSelectedText()) == false;
        }
    }

    public class AddNoteCommand : SelectionCommandBase
    {
        public AddNoteCommand()
            : base(new TextSelectionCommand(OnAddNote, HasSelection))
        {}

        /// <summary>
        /// As an async void handler, exceptions after the first await are not returned to the
        /// command caller, and the steps below finish after Execute returns.
        /// </summary>
        private async static void OnAddNote([NotNull] IWebTextView targetTextView)
        {
            if (targetTextView == null) throw new ArgumentNullException(nameof(targetTextView));
            
            var manager = IoC.Get<IAnnotationManager>();

            var selectionInfo = targetTextView.GetSelectionInfo();
            var location = selectionInfo.GetLocationRange();
            IDocumentLocation start = location.GetStartLocation();
            IDocumentLocation end = location.GetEndLocation();          

            // A verse selection creates a note keyed by book, chapter and verse locations. Any
            // other selection creates a note anchored to the two document locations in the current
            // document, with empty text.
            IAnnotation note = selectionInfo.IsVerseSelection() ? 
                await manager.AddBCVNoteAsync(start.GetVerseLocation(), end.GetVerseLocation()) :
                await manager.AddNoteAsync(start, end, string.Empty, targetTextView.GetDocument());
            
            // The click is fired on the new note before the selection is cleared, and both happen
            // before the note is added to the root category.
            targetTextView.RunJavascriptOnPage(JavascriptManager.FireClickFromNote(note));
            targetTextView.RunJavascriptOnPage(JavascriptManager.ClearSelection());

            var category = await manager.GetRootCategoryAsync();
            await category.AddManagedAnnotationAsync(note);
        }

        private static bool HasSelection(IWebTextView targetTextView)
        {
            return targetTextView != null && SelectionCommandBase.HasSelection(targetTextView);
        }
    }

    public class AddBookmarkCommand : SelectionCommandBase
    {
        public AddBookmarkCommand() : base(new TextSelectionCommand(OnAddBookmark, HasSelection)) {}

        /// <summary>
        /// Steps run in order: create the bookmark, save it, add it to the root category if one
        /// exists, clear the selection, then open the details window bound to the saved bookmark.
        /// </summary>
        private async static void OnAddBookmark([NotNull] IWebTextView targetTextView)
        {
            if (targetTextView == null) throw new ArgumentNullException(nameof(targetTextView));
            
            var manager = IoC.Get<IAnnotationManager>();
            ILocationRange location = targetTextView.GetSelectionInfo().GetLocationRange();
            IDocumentLocation start = location.GetStartLocation();
            IDocumentLocation end = location.GetEndLocation();
            string title = location.GetTitleFromRange();

            var category = await manager.GetRootCategoryAsync();
            
            var bookmark = await manager.AddBookmarkAsync(start, end, title, targetTextView.GetDocument());

            // A null bookmark ends the handler early, leaving the page selection in place and
            // opening no window.
            if (bookmark == null)
            {
                return;
            }

            // save so that we have the guid and stuff
            // needed to be able to pass to the new view model so it can update dynamically when information is added
            await bookmark.SaveAsync();

            if (category != null)
            {
                await category.AddManagedAnnotationAsync(bookmark);
            }

            targetTextView.RunJavascriptOnPage(JavascriptManager.ClearSelection());

            var vm = IoC.Get<BookmarkDetailsViewModel>();
            vm.Annotation = bookmark;

            await ChildWindow.ShowWindow(vm);
        }
    }

	public class AddHighlightCommand : SelectionCommandBase
    {
		public AddHighlightCommand()
            : base(new DelegateCommand<AddHighlightParameter>(OnHighlight, CanHighlight))
        {}

        /// <summary>
        /// parameter and its WebTextView are dereferenced without checks. CanHighlight is what
        /// keeps null or selection-less parameters from reaching here through the command.
        /// </summary>
        public async static void OnHighlight(AddHighlightParameter parameter)
        {
            var targetTextView = parameter.WebTextView;
            var highlight = parameter.Brush;

            var manager = IoC.Get<IAnnotationManager>();

            var selectionInfo = targetTextView.GetSelectionInfo();
            var location = selectionInfo.GetLocationRange();
            IDocumentLocation start = location.GetStartLocation();
            IDocumentLocation end = location.GetEndLocation();
            IDocument document = targetTextView.GetDocument();
            bool isVerseSelection = selectionInfo.IsVerseSelection();
            string title = location.GetTitleFromRange();

            // Both branches receive the title and brush. The verse branch uses verse locations,
            // and the other uses the raw document locations.
            IAnnotation note = isVerseSelection ? 
                await manager.AddBCVHighlightAsync(start.GetVerseLocation(), end.GetVerseLocation(), title, highlight, document) :
                await manager.AddHighlightAsync(start, end, title, highlight, targetTextView.GetDocument());
            
            targetTextView.RunJavascriptOnPage(JavascriptManager.ClearSelection());

            var category = await manager.GetRootCategoryAsync();
            await category.AddManagedAnnotationAsync(note);
        }

        /// <summary>
        /// A null parameter comes from the converter when either bound value is missing or of the
        /// wrong type, which disables the command.
        /// </summary>
        private static bool CanHighlight(AddHighlightParameter parameter)
        {
            if (parameter == null)
            {
                return false;
            }

            return (SelectionCommandBase.HasSelection(parameter.WebTextView));
        }
    }

    public class AddHighlightCommandConverter : MarkupMultiValueConverter<AddHighlightCommandConverter>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Values are positional: index 0 must be the highlighter and index 1 the text view.
            // Fewer than two values throws.
            var highlighter = values[0] as IAnnotationHighlighter;
            var targetTextView = values[1] as IWebTextView;

            if ((highlighter == null) || (targetTextView == null))
            {
                return null;
            }

            return new AddHighlightParameter(highlighter, targetTextView);
        }
    }
}
