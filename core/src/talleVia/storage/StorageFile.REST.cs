/*
 * Wraps a FileInfo as a storage file whose operations report success as a bool, logging and
 * swallowing failures rather than throwing. Delete and Move hold a per-path lock from
 * FileSystemLocker and ask WindowsFileTracker to close the involved paths before touching the
 * disk. Move also reopens the destination afterward. Rename is a Move within the same parent, and
 * the shorter Copy and Move overloads keep the current name and refuse to overwrite.
 */
using System;
using System.IO;
using System.Security;
using System.Security.Permissions;
using core.talleVia.file.windows;
using core.talleVia.logging;
using core.talleVia.prideDexs;

namespace core.talleVia.storage
{
    internal class StorageFile : otObject, IStorageFile
    {
        private readonly FileInfo _fileInfo;

        public StorageFile(FileInfo fileInfo)
        {
            _fileInfo = fileInfo;
        }

        public bool Delete()
        {
            try
            {
                // Locking on the file's own path serializes this delete with other operations that
                // take the same path's lock.
                lock (FileSystemLocker.GetFileSystemLock(_fileInfo.FullName))
                {
                    WindowsFileTracker.Close(_fileInfo.FullName);
                    _fileInfo.Delete();
                }
                return true;
            }
            catch (Exception e)
            {
                otLogger.Instance().LogError("Couldn't delete file.");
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
            return Move(GetParent(), newName, replaceExisting);
        }

        public string GetName()
        {
            return _fileInfo.Name;
        }

        public string GetPath()
        {
            return _fileInfo.FullName;
        }

        public IStorageFolder GetParent()
        {
            return new StorageFolder(_fileInfo.Directory);
        }

        public bool Copy(IStorageFolder toFolder)
        {
            return Copy(toFolder, _fileInfo.Name);
        }

        public bool Copy(IStorageFolder toFolder, string newName)
        {
            return Copy(toFolder, newName, false);
        }

        public bool Copy(IStorageFolder toFolder, string newName, bool replaceExisting)
        {
            try
            {
                // Copy takes no lock. Without replaceExisting, an existing destination makes
                // CopyTo throw, which is logged and returns false.
                _fileInfo.CopyTo(StorageFolder.Combine(toFolder.GetPath(), newName), replaceExisting);
                return true;
            }
            catch (Exception e)
            {
                otLogger.Instance().LogError("Couldn't copy file.");
                otLogger.Instance().LogException(e);
            }
            return false;
        }

        public bool Move(IStorageFolder toFolder)
        {
            return Move(toFolder, _fileInfo.Name);
        }

        public bool Move(IStorageFolder toFolder, string newName)
        {
            return Move(toFolder, newName, false);
        }

        public bool Move(IStorageFolder toFolder, string newName, bool replaceExisting)
        {
            var destinationPath = StorageFolder.Combine(toFolder.GetPath(), newName);
            var destinationFile = new FileInfo(destinationPath);

            // Access to the source file, its folder, the target folder and, if present, the
            // existing destination is demanded before any change. A SecurityException is logged
            // and returns false without touching the disk.
            var permissions = new FileIOPermission(FileIOPermissionAccess.AllAccess, new[] { _fileInfo.DirectoryName, _fileInfo.FullName, toFolder.GetPath() });
            if (destinationFile.Exists)
                permissions.AddPathList(FileIOPermissionAccess.AllAccess, destinationFile.FullName);

            try
            {
                permissions.Demand();

                try
                {
                    // Only the target folder's path is locked, so this serializes with other
                    // operations on that folder rather than on the source.
                    lock (FileSystemLocker.GetFileSystemLock(toFolder.GetPath()))
                    {
                        WindowsFileTracker.Close(_fileInfo.FullName, destinationFile.FullName);
                        try
                        {
                            // With replaceExisting false, an existing destination makes MoveTo
                            // throw, and the handler below catches it.
                            if (replaceExisting && destinationFile.Exists)
                                destinationFile.Delete();
                            // The finally reopens the destination path after both success and
                            // failure, and it runs before true is returned.
                            _fileInfo.MoveTo(destinationFile.FullName);
                            return true;
                        }
                        finally
                        {
                            // Be sure to reopen the file
                            // Otherwise future calls to lock it will fail
                            WindowsFileTracker.Reopen(destinationFile.FullName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    otLogger.Instance().LogException(ex);
                    otLogger.Instance().LogError(string.Format("Couldn't move file: {0} to {1}", _fileInfo.FullName,
                        destinationFile.FullName));
                }
            }
            catch (SecurityException ex)
            {
                otLogger.Instance().LogException(ex);
            }
            return false;
        }
    }
}
