using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using BiblePlus.Properties;
using BiblePlus.Views.Windows;
using core;
using core.melreTor.util;
using core.otData.syncservice;
using core.sybeTor.library;
using core.talleVia.application;

namespace BiblePlus
{
    public enum AppTheme
    {
        Light,
        Dark,
    }

    /// <summary>
    /// The app: one instance per user; on start-up it builds the container from the core's
    /// PlatformRegistry and StructureMapConfig, applies the URL overrides, scans the library,
    /// starts the sync manager and opens the current account's saved windows.
    /// </summary>
    public partial class App : Application
    {
        private ITelemetry _telemetry;

        public AppTheme Theme { get; set; }

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            if (!SingleInstanceManager.Instance.TryClaim())
            {
                Shutdown();
                return;
            }

            IoC.Start(new StructureMapConfig());
            // The UrlManagerOverrides setting points the remote services at other hosts.
            var urlOverrides = Settings.Default.UrlManagerOverrides;
            if (urlOverrides != null)
            {
                IoC.Get<IRalvoLiaUrlManager>().OverrideValues(urlOverrides.Select(p => Tuple.Create(p.Name, p.Value)));
            }
            _telemetry = IoC.Get<ITelemetry>();
            _telemetry.StartSession();

            // The library scans the install and download folders before any window asks for a book.
            await Task.Run(() => IoC.Get<ILibrary>().InitializeLibrary());
            await IoC.Get<ISyncManager>().ResumeAsync(false);

            await RalvoLiaUserSettings.Current.LoadSavedWindows();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // A second instance exits before the container is started, so it has no session.
            _telemetry?.EndSession();
            base.OnExit(e);
        }
    }
}
