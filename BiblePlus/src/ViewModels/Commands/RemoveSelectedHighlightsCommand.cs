/*
 * Deletes a collection of selected highlights after a yes/no confirmation. CanExecute enables the
 * command only for a non-null, non-empty collection. Execute asks the IMessage service to confirm,
 * then starts an annotation-manager removal for each highlight.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BiblePlus.Extensions;
using BiblePlus.ViewModels.MyStuff;
using BiblePlus.ViewModels.TextRendering;
using BiblePlus.Views.ValueConverters;
using BiblePlus.Views.Windows;
using core;
using core.sybeTor.annotations;
using core.sybeTor.library;
using core.sybeTor.location;
using core.sybeTor.util;
using core.otData.managedData;
using core.talleVia.application;
using core.melreTor.webTextView;
using core.melreTor.webTextView.util;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.ViewModels.Commands
{
    public class RemoveSelectedHighlightsCommand : BaseCommandExtension
    {
        protected override ICommand GetCommand()
        {
            return new DelegateCommand<IEnumerable<BookViewModel.SelectedHighlight>>(OnExecute, CanExecute);
        }

        void OnExecute(IEnumerable<BookViewModel.SelectedHighlight> highlights)
        {
            // A false answer from Show cancels the whole deletion before anything is removed.
            if (IoC.Get<IMessage>().Show("Are you sure you want to delete these highlights? This cannot be undone.", "Confirm Delete", MessageBoxButton.YesNo) == false)
            {
                return;
            }

            var manager = IoC.Get<IAnnotationManager>();
            
            // Each RemoveAnnotationAsync is started without being awaited, so the method returns
            // before the removals finish and failures go unobserved here. The collection is also
            // enumerated again here after Any in CanExecute.
            highlights
                .Select((hl) => hl.Highlight)
                .ForEach((hl) => manager.RemoveAnnotationAsync(hl));
        }

        bool CanExecute(IEnumerable<BookViewModel.SelectedHighlight> highlights)
        {
            return highlights != null && highlights.Any();
        }
    }
}
