using System;
using System.IO;
using core.talleVia.application;
using StructureMap;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace core.Tests
{
    /// <summary>
    /// Starts the core as the program does (IoC.Start with PlatformRegistry and a host registry),
    /// with an inline dispatcher for the WPF host, the data folders under a fresh temporary folder
    /// and the remote services' stand-in on a loopback port.
    /// </summary>
    public class CoreFixture : IDisposable
    {
        /// <summary>
        /// The folder of the test assembly, where the test data is copied (the tests run in the
        /// test host's own domain, whose base directory is the host's).
        /// </summary>
        public static readonly string TestFolder = Path.GetDirectoryName(typeof(CoreFixture).Assembly.Location);

        public static readonly string Root = Path.Combine(Path.GetTempPath(), "core.Tests." + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The stand-in for the remote services on a loopback port; the URL manager points at it.
        /// </summary>
        public static readonly stubs.RemoteServices.RemoteServices Services;

        static CoreFixture()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "local"));
            Environment.SetEnvironmentVariable("TMPDIR", Path.Combine(Root, "temp"));
            Directory.CreateDirectory(Path.Combine(Root, "local"));
            Directory.CreateDirectory(Path.Combine(Root, "temp"));
            Services = stubs.RemoteServices.RemoteServices.Start("127.0.0.1:0", Path.Combine(Root, "services"));
            IoC.Start(new TestHostRegistry());
            IoC.Get<core.melreTor.util.IRalvoLiaUrlManager>().OverrideValues(Services.UrlOverrides());
        }

        /// <summary>
        /// Stops the sync manager's service loops (if a test started them) and the stand-in's
        /// listener, so the test host can unload the tests' domain.
        /// </summary>
        public void Dispose()
        {
            core.otData.syncservice.otSyncManager.Instance().FinalizeSyncManager();
            Services.Stop();
        }

        private class TestHostRegistry : Registry
        {
            public TestHostRegistry()
            {
                ForSingletonOf<ICoreDispatcher>().Use<stubs.InlineDispatcher>();
            }
        }
    }

    [CollectionDefinition("core")]
    public class CoreCollection : ICollectionFixture<CoreFixture>
    {
    }
}
