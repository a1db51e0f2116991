/*
 * Keeps a ScrollViewer's vertical position per view model. Every scroll change writes
 * VerticalOffset into the current ViewModelBase data context, and switching to another
 * ViewModelBase restores the offset that one last saved. Data contexts of other types are neither
 * read nor written.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BiblePlus.ViewModels;

namespace BiblePlus.Views.Controls
{
    class PersistingScrollViewer : ScrollViewer
    {

        public PersistingScrollViewer()
        {
            DataContextChanged += PersistingScrollViewer_DataContextChanged;
        }

        ~PersistingScrollViewer()
        {
            DataContextChanged -= PersistingScrollViewer_DataContextChanged;
        }

        void PersistingScrollViewer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewer = sender as ScrollViewer;
            if (viewer == null)
                return;

            var viewModel = e.NewValue as ViewModelBase;
            if (viewModel == null)
                return;

            // Don't apply the offset if it's already close to the current one
            if (Math.Abs(viewModel.SavedVerticalOffset - viewer.VerticalOffset) > 0.0001)
            {
                // Scrolling here raises OnScrollChanged, which writes the same offset back to the
                // new view model.
                viewer.ScrollToVerticalOffset(viewModel.SavedVerticalOffset);
            }
        }

        protected override void OnScrollChanged(ScrollChangedEventArgs e)
        {
            base.OnScrollChanged(e);

            var viewModel = DataContext as ViewModelBase;
            if (viewModel == null)
                return;

            viewModel.SavedVerticalOffset = VerticalOffset;
        }
    }
}
