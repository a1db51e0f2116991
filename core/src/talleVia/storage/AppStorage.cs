/*
 * Resolves the per-user local application-data and temporary folders to an app-specific subfolder,
 * computed at most once per process and created on first access. DoNotVerify returns the system
 * path even if it doesn't exist yet. Create then makes the whole chain of folders and does nothing
 * when it already exists.
 */
using System;
using System.IO;
using System.Threading;

namespace core.talleVia.storage
{
    public static class AppStorage
    {
        private static readonly Lazy<DirectoryInfo> _localFolder = new Lazy<DirectoryInfo>(() => GetAppSpecificFolder(new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify))), LazyThreadSafetyMode.ExecutionAndPublication);

        private static readonly Lazy<DirectoryInfo> _tempFolder = new Lazy<DirectoryInfo>(() => GetAppSpecificFolder(new DirectoryInfo(Path.GetTempPath())), LazyThreadSafetyMode.ExecutionAndPublication);

        public static DirectoryInfo LocalFolder => _localFolder.Value;
        public static DirectoryInfo TempFolder => _tempFolder.Value;

        private static DirectoryInfo GetAppSpecificFolder(DirectoryInfo fromSystemFolder)
        {
            var folder = new DirectoryInfo(Path.Combine(fromSystemFolder.FullName, "RalvoLia Bible Software", "BibleStudy6"));
            folder.Create();
            return folder;
        }
    }
}
