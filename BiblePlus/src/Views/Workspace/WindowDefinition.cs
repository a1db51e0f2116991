using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;
using BiblePlus.ViewModels;
using BiblePlus.Views.Windows;

namespace BiblePlus.Views.Workspace
{
    /// <summary>
    /// One saved window of the workspace: where it was and the state of the view model it showed.
    /// </summary>
    [DataContract(Name = "3C9A8F6E-2B57-4E0B-9D63-7E1F0A4B5C21")]
    public class WindowDefinition
    {
        [DataMember]
        public bool IsMainWindow { get; set; }

        [DataMember]
        public ViewModelBase.ViewModelState StateObject { get; set; }

        [DataMember]
        private double _left;
        [DataMember]
        private double _top;
        [DataMember]
        private double _width;
        [DataMember]
        private double _height;
        [DataMember]
        private WindowState _windowState;

        /// <summary>
        /// Saves the main window and each child window whose content is a view model, the windows
        /// that LoadSavedWindows opens again; other windows (dialogs, message boxes, diagnostics)
        /// are skipped.
        /// </summary>
        public static async Task<IEnumerable<WindowDefinition>> Create(Window[] windows)
        {
            var definitions = new List<WindowDefinition>();
            foreach (var window in windows)
            {
                if (!(window is MainWindow || window is ChildWindow) || !(window.DataContext is ViewModelBase vm))
                    continue;
                var bounds = window.WindowState == WindowState.Normal
                    ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight)
                    : window.RestoreBounds;
                definitions.Add(new WindowDefinition
                {
                    IsMainWindow = window is MainWindow,
                    StateObject = await vm.CreateState(),
                    _left = bounds.Left,
                    _top = bounds.Top,
                    _width = bounds.Width,
                    _height = bounds.Height,
                    _windowState = window.WindowState == WindowState.Minimized ? WindowState.Normal : window.WindowState,
                });
            }
            return definitions;
        }

        /// <summary>
        /// Puts the window back where it was, once it has a handle. A saved place that no longer
        /// lies on the virtual screen is ignored.
        /// </summary>
        public void OnOnitialized(Window window)
        {
            if (_width > 0 && _height > 0)
            {
                var screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
                    SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
                if (screen.IntersectsWith(new Rect(_left, _top, _width, _height)))
                {
                    window.Left = _left;
                    window.Top = _top;
                    window.Width = _width;
                    window.Height = _height;
                }
            }
            window.WindowState = _windowState;
        }
    }
}
