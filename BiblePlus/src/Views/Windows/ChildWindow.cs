using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using BiblePlus.ViewModels.Library;
using BiblePlus.Views.Controls;

namespace BiblePlus.Views.Windows
{
    /// <summary>
    /// A window that shows one view model (a book, a tool, the library...) as its content.
    /// </summary>
    public class ChildWindow : HeaderedWindow
    {
        private readonly ContentControl _content;

        /// <summary>
        /// The header carries the caption buttons; the view model fills the rest. A view model
        /// that asks to close closes the window.
        /// </summary>
        public ChildWindow(object dataContext)
        {
            DataContext = dataContext;
            _content = new ContentControl { Content = dataContext };
            WatchRequestClose(dataContext);
            Closed += (sender, e) => WatchRequestClose(null);
            var captionButtons = new StandardCaptionButtons { HorizontalAlignment = HorizontalAlignment.Right };
            DockPanel.SetDock(captionButtons, Dock.Top);
            Content = new DockPanel { Children = { captionButtons, _content } };
            Width = 800;
            Height = 600;
        }

        private IRequestCloseViewModel _requestClose;

        /// <summary>
        /// Listens to the shown view model's RequestClose only, dropping the previous one's.
        /// </summary>
        private void WatchRequestClose(object viewModel)
        {
            if (_requestClose != null)
                _requestClose.RequestClose -= OnRequestClose;
            _requestClose = viewModel as IRequestCloseViewModel;
            if (_requestClose != null)
                _requestClose.RequestClose += OnRequestClose;
        }

        private void OnRequestClose(object sender, System.EventArgs e)
        {
            Dispatcher.InvokeAsync(Close);
        }

        /// <summary>
        /// Shows the view model in a new child window owned by <paramref name="owner"/> (the main
        /// window when null). Without allowMultipleWindows, a window already showing a view model
        /// of the same type is reused and brought forward instead.
        /// </summary>
        public static Task ShowWindow(object viewModel, Window owner = null, bool allowMultipleWindows = true)
        {
            if (!allowMultipleWindows)
            {
                var existing = Application.Current.Windows.OfType<ChildWindow>()
                    .FirstOrDefault(w => w.DataContext != null && w.DataContext.GetType() == viewModel.GetType());
                if (existing != null)
                {
                    existing.DataContext = viewModel;
                    existing._content.Content = viewModel;
                    existing.WatchRequestClose(viewModel);
                    if (existing.WindowState == WindowState.Minimized)
                        existing.WindowState = WindowState.Normal;
                    existing.Activate();
                    return Task.FromResult(0);
                }
            }

            var window = new ChildWindow(viewModel)
            {
                Owner = owner ?? Application.Current.MainWindow,
            };
            window.Show();
            return Task.FromResult(0);
        }
    }
}
