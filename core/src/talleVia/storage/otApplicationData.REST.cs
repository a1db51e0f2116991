/*
 * Supplies the application's install, local and temporary folders as storage folders built on
 * first use, and maps raw paths to file or folder wrappers. The install folder is the executing
 * assembly's directory, and the local and temporary folders come from AppStorage.
 * StorageExtensions turns storage items back into new FileInfo and DirectoryInfo objects built
 * from their paths.
 */
using System;
using System.IO;
using System.Reflection;
using core.deprecated.dortaRia.common;
using core.talleVia.graphics;
using core.talleVia.image;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;

namespace core.talleVia.storage
{
    internal class ApplicationData : otObject, IApplicationData, windows.IApplicationData
    {
        private readonly Lazy<IStorageFolder> _installFolder = new Lazy<IStorageFolder>(
            () => new StorageFolder(
                new DirectoryInfo(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath))));

        private readonly Lazy<IStorageFolder> _localFolder =
            new Lazy<IStorageFolder>(() => new StorageFolder(AppStorage.LocalFolder));

        private readonly Lazy<IStorageFolder> _tempFolder =
            new Lazy<IStorageFolder>(() => new StorageFolder(AppStorage.TempFolder));


        public IStorageFolder GetInstallFolder() => _installFolder.Value;

        public IStorageFolder GetLocalFolder() => _localFolder.Value;
        public IStorageFolder GetTemporaryFolder() => _tempFolder.Value;

        DirectoryInfo windows.IApplicationData.GetLocalFolder() => GetLocalFolder().AsDirectoryInfo();


        public void SetBackupFlagForItemAtPath(IStorageItem storageItem, bool allowBackup)
        {
        }

        public IStorageItem GetItemFromPath(string path)
        {
            try
            {
                // A path whose attributes include Directory becomes a folder wrapper, and anything
                // else becomes a file wrapper. Only FileNotFoundException maps to null; other
                // exceptions propagate to the caller.
                if ((File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory)
                    return new StorageFolder(new DirectoryInfo(path));
                return new StorageFile(new FileInfo(path));
            }
            catch (FileNotFoundException)
            {
                return null;
            }
        }

        public IStorageFolder CreateFolderAtPath(string folderPath, otEnum.CreationOptions options)
        {
            // Returns null when GetItemFromPath gives null or the parent is a file. Otherwise the
            // creation option applies as in StorageFolder.CreateFolder.
            var parent = GetItemFromPath(Path.GetDirectoryName(folderPath));
            return (parent as IStorageFolder)?.CreateFolder(Path.GetFileName(folderPath), options);
        }
    }

    internal static class StorageExtensions
    {
        public static FileInfo AsFileInfo(this IStorageFile file) => file == null ? null : new FileInfo(file.GetPath());
        public static DirectoryInfo AsDirectoryInfo(this IStorageFolder folder) => folder == null ? null : new DirectoryInfo(folder.GetPath());
    }
}
