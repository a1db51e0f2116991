using System.Threading;

namespace BiblePlus.Views.Windows
{
    /// <summary>
    /// Keeps the app to one running instance per user session, and takes down the start-up splash
    /// once the main window has loaded.
    /// </summary>
    public class SingleInstanceManager
    {
        public static SingleInstanceManager Instance { get; } = new SingleInstanceManager();

        private Mutex _mutex;

        /// <summary>
        /// True when this is the only instance; a second instance gets false and should exit. The
        /// mutex is held for the life of the process.
        /// </summary>
        public bool TryClaim()
        {
            _mutex = new Mutex(true, @"Local\BiblePlus-SingleInstance", out bool createdNew);
            return createdNew;
        }

        /// <summary>
        /// This build ships no splash image, so no splash screen is shown and there is nothing to
        /// take down.
        /// </summary>
        public void HideSplash()
        {
        }
    }
}
