/*
 * Wraps a DirectoryInfo as a storage folder that creates, finds and lists files and subfolders
 * through StorageFile and StorageFolder wrappers, with Combine building each child path from this
 * folder's full path. Lookups return null when the target is absent, and the create methods choose
 * their behavior from a creation option. Delete and Rename log and swallow failures, returning
 * false. Rename follows the same close, move and reopen order as StorageFile.Move under the
 * file-system locks.
 */
using System;
using System.IO;
using System.Linq;
using core.deprecated.dortaRia.common;
using core.pelmeTia;
using core.talleVia.file.windows;
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.util;

namespace core.talleVia.storage
{
    internal class StorageFolder : otObject, IStorageFolder
    {
        private readonly DirectoryInfo _folderInfo;

        /// <summary>
        /// Later parts lose their leading and trailing slashes so Path.Combine never treats them
        /// as rooted and drops the earlier parts; the first keeps its root. Both slashes become
        /// the platform's separator. For example "C:\a\" and "/b/c" give "C:\a\b\c", and
        /// "/tmp/a" and "b/c" give "/tmp/a/b/c". A null part throws.
        /// </summary>
        public static string Combine(params string[] args)
        {
            return Path.Combine(
                        args.Select((p, i) => (i == 0 ? p.TrimEnd('\\', '/') : p.Trim('\\', '/'))
                                .Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar))
                            .ToArray());
        }


        public StorageFolder(DirectoryInfo folderInfo)
        {
            _folderInfo = folderInfo;
        }

        public bool Delete()
        {
            try
            {
                // Delete(true) removes everything beneath the folder. Any exception is logged and
                // yields false.
                WindowsFileTracker.Close(_folderInfo.FullName, _folderInfo.FullName);
                _folderInfo.Delete(true);
                return true;
            }
            catch (Exception e)
            {
                otLogger.Instance().LogError("Couldn't delete folder.");
                otLogger.Instance().LogException(e);
            }
            return false;
        }

        public bool Rename(string newName)
        {
            return Rename(newName, false);
        }

        public bool Rename(string newName, bool replaceExisting)
        {
            try
            {
                // The new name is placed beside this folder under its parent. A root folder has no
                // parent, so this throws and is reported as a failed rename.
                var destination = new DirectoryInfo(Combine(_folderInfo.Parent.FullName, newName));
                // The source lock is taken before the destination lock. Other code that locks both
                // paths needs the same order to avoid a deadlock.
                lock (FileSystemLocker.GetFileSystemLock(_folderInfo.FullName))
                    lock (FileSystemLocker.GetFileSystemLock(destination.FullName))
                    {
                        WindowsFileTracker.Close(_folderInfo.FullName, destination.FullName);
                        try
                        {
                            // Without replaceExisting, an existing destination makes MoveTo throw,
                            // which is logged. The finally still reopens the destination path.
                            if (replaceExisting && destination.Exists)
                                destination.Delete(true);
                            _folderInfo.MoveTo(destination.FullName);
                            return true;
                        }
                        finally
                        {
                            // Be sure to reopen the folder
                            // Otherwise future calls to lock it will fail
                            WindowsFileTracker.Reopen(destination.FullName);
                        }
                    }
            }
            catch (Exception e)
            {
                otLogger.Instance().LogError("Couldn't rename folder.");
                otLogger.Instance().LogException(e);
            }
            return false;
        }

        public string GetName()
        {
            return _folderInfo.Name;
        }

        public string GetPath()
        {
            return _folderInfo.FullName;
        }

        public IStorageFolder GetParent()
        {
            return new StorageFolder(_folderInfo.Parent);
        }

        public IStorageFile CreateFile(string name)
        {
            return CreateFile(name, otEnum.CreationOptions.CreationOptionFailIfExists);
        }

        /// <summary>
        /// FailIfExists returns null for an existing file, ReplaceExisting deletes the file and
        /// recreates it empty, and any other option keeps an existing file as is. A missing file is
        /// created empty along with any missing parent folders, so a name such as "a/b.txt" creates
        /// "a" too.
        /// </summary>
        public IStorageFile CreateFile(string name, otEnum.CreationOptions options)
        {
            var fileInfo = new FileInfo(Combine(_folderInfo.FullName, name));
            if (options == otEnum.CreationOptions.CreationOptionFailIfExists && fileInfo.Exists)
                return null;
            if (options == otEnum.CreationOptions.CreationOptionReplaceExisting && fileInfo.Exists)
            {
                fileInfo.Delete();
                // Delete leaves the cached Exists true, which would skip the creation below.
                fileInfo.Refresh();
            }
            if (!fileInfo.Exists)
            {
                var directory = fileInfo.Directory;
                if (!directory.Exists)
                    Directory.CreateDirectory(directory.FullName);
                // Create returns an open stream, which is disposed at once so the new file isn't
                // left held open.
                fileInfo.Create().Dispose();
            }
            // The info's cached state predates the creation, so it is read afresh.
            fileInfo.Refresh();
            return new StorageFile(fileInfo);
        }

        public string GetPathForFile(string name)
        {
            return Combine(_folderInfo.FullName, name);
        }

        public IStorageFolder CreateFolder(string name)
        {
            return CreateFolder(name, otEnum.CreationOptions.CreationOptionFailIfExists);
        }

        /// <summary>
        /// Follows CreateFile's option rules. ReplaceExisting deletes the old folder recursively,
        /// so its contents are lost, and CreateDirectory also makes any missing intermediate
        /// folders.
        /// </summary>
        public IStorageFolder CreateFolder(string name, otEnum.CreationOptions options)
        {
            var folderInfo = new DirectoryInfo(Combine(_folderInfo.FullName, name));
            if (options == otEnum.CreationOptions.CreationOptionFailIfExists && folderInfo.Exists)
                return null;
            if (options == otEnum.CreationOptions.CreationOptionReplaceExisting && folderInfo.Exists)
            {
                folderInfo.Delete(true);
                // Delete leaves the cached Exists true, which would skip the creation below.
                folderInfo.Refresh();
            }
            if (!folderInfo.Exists)
                Directory.CreateDirectory(folderInfo.FullName);
            // The info's cached state predates the creation, so it is read afresh.
            folderInfo.Refresh();
            return new StorageFolder(folderInfo);
        }

        public IStorageFile GetFile(string name)
        {
            // Separators are first made forward slashes, and Combine then converts them to the
            // platform's separator. For example "/Resources/manifest.xml" resolves to
            // "Resources\manifest.xml" under this folder on Windows.
            var fileInfo = new FileInfo(Combine(_folderInfo.FullName, name.Trim('\\', '/').Replace('\\', '/')));
            // A missing file returns null instead of a wrapper, so callers must check before use.
            if (!fileInfo.Exists)
                return null;
            return new StorageFile(fileInfo);
        }

        public otArray<IStorageFile> GetFiles()
        {
            // Only files directly in this folder are listed, wrapped in the order the file system
            // enumerates them.
            var files =
                _folderInfo.EnumerateFiles().Select(f => new StorageFile(f)).ToOTArray<IStorageFile>();
            return files;
        }

        public IStorageFolder GetFolder(string name)
        {
            var folderInfo = new DirectoryInfo(Combine(_folderInfo.FullName, name));
            if (!folderInfo.Exists)
                return null;
            return new StorageFolder(folderInfo);
        }

        public otArray<IStorageFolder> GetFolders()
        {
            // Lists only direct subfolders. Nested content needs a call on each returned folder.
            var folders = _folderInfo.EnumerateDirectories()
                .Select(d => new StorageFolder(d)).ToOTArray<IStorageFolder>();
            return folders;
        }

        public IStorageItem GetItem(string name)
        {
            // Resolution goes through the application data, which picks a file or folder wrapper
            // from the path's attributes, or returns null for a missing file.
            return otApplicationData.Instance().GetItemFromPath(Combine(_folderInfo.FullName, name));
        }

        public otArray<IStorageItem> GetItems()
        {
            // Entries that are neither files nor folders are dropped, because
            // ConvertFileSystemInfo returns null for them.
            var items = _folderInfo.EnumerateFileSystemInfos()
                .Select(ConvertFileSystemInfo).Where(item => item != null)
                .ToOTArray<IStorageItem>();
            return items;
        }

        /// <summary>
        /// Matches FileInfo first, then DirectoryInfo. Any other FileSystemInfo subclass maps to
        /// null.
        /// </summary>
        private static IStorageItem ConvertFileSystemInfo(FileSystemInfo info)
        {
            var fileInfo = info as FileInfo;
            if (fileInfo != null)
                return new StorageFile(fileInfo);
            var directoryInfo = info as DirectoryInfo;
            return directoryInfo != null ? new StorageFolder(directoryInfo) : null;
        }
    }
}
