using System.Threading;
using System.Windows;

namespace BiblePlus.Views.Windows
{
    /// <summary>
    /// Keeps the app to one running instance per user and owns the start-up splash screen.
    /// </summary>
    public class SingleInstanceManager
    {
        public static SingleInstanceManager Instance { get; } = new SingleInstanceManager();

        private Mutex _mutex;
        private SplashScreen _splash;

        /// <summary>
        /// Shows the splash image (a SplashScreen resource of the app) until HideSplash.
        /// </summary>

        /// <summary>
        /// True when this is the only instance; a second instance gets false and should exit.
        /// </summary>
        public bool TryClaim()
        {
            _mutex = new Mutex(true, @"Local\BiblePlus-SingleInstance", out bool createdNew);
            return createdNew;
        }

        public void ShowSplash(SplashScreen splash)
        {
            _splash = splash;
            _splash.Show(false);
        }

        public void HideSplash()
        {
            _splash?.Close(System.TimeSpan.Zero);
            _splash = null;
        }
    }
}
