using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using core.pelmeTia;

namespace BiblePlus.Utils.Updater
{
    internal class UpdateChecker
    {
        private readonly IDispatcher _dispatcher;
        private readonly UpdateFeed _feed = new UpdateFeed();

        public UpdateChecker(IDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// forceNotify offers a version even if the user chose to skip it. Returns true once the
        /// window is queued on the dispatcher, before it is shown.
        /// </summary>
        public async Task<bool> CheckForUpdate(bool forceNotify)
        {
            var version = await _feed.LoadUpdates();

            if (version == null || version.Installer == null)
                return false;

            // If we are running the latest version already, no need to update anything.
            if (version.Version.Equals(Assembly.GetExecutingAssembly().GetName().Version))
                return false;

            // Let's check if this update is the next version we want to ignore.
            string ignoreFor = Properties.Settings.Default.IgnoreUpdateVersion;
            // An empty setting compares against null, which never equals a version, so nothing is
            // suppressed.
            if (!forceNotify && version.Version.Equals((ignoreFor.IsNullOrWhiteSpace()) ? null : new System.Version(ignoreFor)))
                return false;

            _dispatcher.InvokeAsync(
                () =>
                    new UpdateAvailableWindow(version) { Owner = Application.Current.MainWindow }.Show());

            return true;
        }
    }
}
