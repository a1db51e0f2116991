/*
 * Resolves files within an unpacked EPUB folder. When a requested file is missing from disk, it
 * extracts that file on demand from OEBPS/zz_Text.zip into the same folder, so later lookups find
 * it directly. The archive's entry names are cached on the first open so that misses can be
 * rejected without reading the zip again.
 */
using System.IO;
using Ionic.Zip;
using System.Linq;
using core.sybeTor.ePub.util;
using core.talleVia.storage;
using static core.deprecated.dortaRia.common.otEnum;
using core.talleVia.types;
using core.talleVia.@file.windows;

namespace core.sybeTor.ePub
{
    /// <summary>
    /// Avoid name collision.
    /// </summary>
    internal class WindowsEPubResource : otDirectoryEPubResource
    {
        /// <summary>
        /// No root folder is given here. mRootStorageItem must hold an IStorageFolder before any
        /// lookup.
        /// </summary>
        public WindowsEPubResource() : base((IStorageFolder)null)
        {}

        public override IStorageFile GetFileAtPathForItem(otString path, otEPubManifestItem item) => GetFileAtPath(path);

        public override IStorageFile GetFileAtPath(otString path)
        {
            var root = (IStorageFolder) mRootStorageItem;

            // For example, "\OEBPS\Text\a.xhtml" becomes "OEBPS/Text/a.xhtml".
            path = (otString)((string) path).Trim('\\', '/').Replace('\\', '/');
            var existing = root.GetFile(path);
            if (existing != null) return existing;

            // A per-root lock serializes extraction, so two callers never write the same file at
            // once.
            lock (FileSystemLocker.GetFileSystemLock(root.GetPath()))
            {
                var zzText = root.GetFile("OEBPS/zz_Text.zip");
                if (zzText == null) return null; // no zz_Text.zip container

                // The cached entry names are compared case-insensitively against the path as
                // stored in the zip.
                if (_zzTextEntryPaths != null && !_zzTextEntryPaths.Any((e) => e.Equals(path, System.StringComparison.OrdinalIgnoreCase)))
                    return null;

                using (var zip = ZipFile.Read(zzText.GetPath()))
                {
                    if (_zzTextEntryPaths == null) _zzTextEntryPaths = zip.Entries.Select((e) => e.FileName).ToArray();

                    var entry = zip.Entries.FirstOrDefault((e) => e.FileName.Replace('\\', '/')
                        .Equals(path, System.StringComparison.OrdinalIgnoreCase));
                    if (entry == null) return null;

                    // This opens the file if it already exists, and the extracted entry is then
                    // written into it.
                    var file = root.CreateFile(path, CreationOptions.CreationOptionOpenIfExists);
                    using (var stream = file.AsFileInfo().Open(FileMode.Open, FileAccess.ReadWrite)) entry.Extract(stream);

                    return file;
                }
            }
        }

        private string[] _zzTextEntryPaths;
    }
}
