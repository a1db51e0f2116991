/*
 * Shows the given AboutViewModel through its XAML bindings by making it the DataContext; a null
 * view model throws before any UI is built.
 */
using System;
using BiblePlus.ViewModels.About;
using JetBrains.Annotations;

namespace BiblePlus.Views.Windows
{
    /// <summary>
    /// Shows the build information of AboutViewModel.
    /// </summary>
    public partial class AboutWindow : HeaderedWindow
    {
        public AboutWindow([NotNull] AboutViewModel viewModel)
        {
            if (viewModel == null) throw new ArgumentNullException(nameof(viewModel));
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
