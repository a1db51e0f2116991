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
    /// with an inline dispatcher for the WPF host and the data folders under a fresh temporary folder.
    /// </summary>
    public class CoreFixture
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "core.Tests." + Guid.NewGuid().ToString("N"));

        static CoreFixture()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "local"));
            Environment.SetEnvironmentVariable("TMPDIR", Path.Combine(Root, "temp"));
            Directory.CreateDirectory(Path.Combine(Root, "local"));
            Directory.CreateDirectory(Path.Combine(Root, "temp"));
            IoC.Start(new TestHostRegistry());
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
