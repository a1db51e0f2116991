using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;
using core.talleVia.application;

namespace BiblePlus.Views.Windows
{
    /// <summary>
    /// Base of the app's windows: a window whose header (caption area) is drawn by the app,
    /// extended over the client area by CaptionHeightAdjustment, and which can take notifications.
    /// </summary>
    public class HeaderedWindow : Window, INotificationListener
    {
        /// <summary>
        /// Set once the main window starts closing, so other windows know the app is going down.
        /// </summary>
        public static bool AppClosing { get; protected set; }

        public HeaderedWindow()
        {
            WindowChrome.SetWindowChrome(this, new WindowChrome
            {
                CaptionHeight = CaptionHeightAdjustment(),
                ResizeBorderThickness = SystemParameters.WindowResizeBorderThickness,
                GlassFrameThickness = new Thickness(0),
                UseAeroCaptionButtons = false,
            });

            // The caption buttons (StandardCaptionButtons) send the system commands to the window.
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, (s, e) => SystemCommands.MinimizeWindow(this)));
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, (s, e) => SystemCommands.MaximizeWindow(this), (s, e) => e.CanExecute = WindowState != WindowState.Maximized));
            CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, (s, e) => SystemCommands.RestoreWindow(this), (s, e) => e.CanExecute = WindowState == WindowState.Maximized));
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, (s, e) => SystemCommands.CloseWindow(this)));
        }

        /// <summary>
        /// Height of the caption area that drags the window, in device-independent pixels.
        /// </summary>
        protected virtual double CaptionHeightAdjustment()
        {
            return SystemParameters.CaptionHeight;
        }

        public virtual void HandleNotification(object sender, string notificationName, object notificationData)
        {
        }
    }
}
