/*
 * Finds content files and reports each through the base class's file-found event, with CheckFile
 * deciding by a fixed list of case-insensitive name suffixes. FindFilesInKnownPaths copies the
 * bundled manifest and optionally scans a QA folder. It then extracts each bundled .otPub archive
 * from the install folder into downloads when the archive's timestamp is newer than the local
 * marker, and finally reports the downloads content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using core.deprecated.dortaRia.common;
using core.talleVia.logging;
using core.talleVia.storage;

namespace core.talleVia.datasource
{
    internal class DatasourceIterator : otIDataSourceIterator
    {
        private readonly ILogger _logger;

        public DatasourceIterator(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public override void FindFilesInPath(IStorageFolder folder, bool includeSubPaths)
        {
            // Items are handled concurrently on thread-pool threads, so the found event can fire
            // from several threads at once.
            Parallel.ForEach(folder.GetItems(), CheckFile);
        }

        /// <summary>
        /// The "_otPub" suffix matches extracted bundle folders such as "Study_otPub". Names
        /// outside the list are skipped without notice.
        /// </summary>
        private void CheckFile(IStorageItem item)
        {
            if (item == null)
                return;
            string name = item.GetName();
            if (name.EndsWith(".otPub", StringComparison.OrdinalIgnoreCase)
                || name.EndsWith("_otPub", StringComparison.OrdinalIgnoreCase)
                || name.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase)
                || name.EndsWith(".avi", StringComparison.OrdinalIgnoreCase)
                || name.EndsWith(".mov", StringComparison.OrdinalIgnoreCase)
                || name.EndsWith(".mpv", StringComparison.OrdinalIgnoreCase)
                || name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)
                || name.EndsWith(".sqlite", StringComparison.OrdinalIgnoreCase)
                || name.EndsWith(".3gp", StringComparison.OrdinalIgnoreCase)
                || name.EndsWith(".plan", StringComparison.OrdinalIgnoreCase))
                FireFileFoundEvent(item, true);
        }

        public override void FindFilesInKnownPaths()
        {
            // Runs on every call and overwrites any earlier copy of the manifest in the bundled
            // folder.
            IStorageFolder installFolder = otApplicationData.Instance().GetInstallFolder();
            IStorageFile storageFile = installFolder.GetFile("Resources/manifest.xml");
            IStorageFolder storageFolder = otApplicationData.LibrariesFolder().CreateFolder("bundled", otEnum.CreationOptions.CreationOptionOpenIfExists);
            storageFile.Copy(storageFolder, "manifest.xml", true);

            // QA Mode
            if (Properties.Settings.Default.isQAMode)
            {
                // Only the top level of this Documents subfolder is scanned, and only when the
                // subfolder exists.
                var downloadsDirectoryInfo =
                    new DirectoryInfo(Path.Combine(
                        new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)).FullName, "BR4"));

                if (downloadsDirectoryInfo.Exists)
                    FindFilesInPath(new StorageFolder(downloadsDirectoryInfo), false);
            }

            // Determine if we need to install shipped resources.
            var driveResources =
                installFolder.GetFolder("resources/Books").GetFiles()
                             .Where(sf => Path.GetExtension(sf.GetName()).Equals(".otPub", StringComparison.OrdinalIgnoreCase));
            var downloadsFolder = otApplicationData.DownloadsFolder();
            var downloadsFile = downloadsFolder.AsDirectoryInfo();
            
            // For "Study.otPub" this reads "Study.otPub.mod" beside it, and targets the folder
            // "Study_otPub" and the marker "Study.otpub.mod" in downloads. It extracts unless both
            // of those exist and the marker is not lower: local 1700 against bundle 1800 replaces,
            // while 1800 against 1800 keeps.
            foreach (var driveResource in driveResources)
            {
                var replace = true;
                var resourceFile = driveResource.AsFileInfo();
                var driveModFile = new FileInfo(resourceFile.FullName + ".mod");
                var driveTimestamp = File.ReadAllText(driveModFile.FullName);
                var name = Path.GetFileNameWithoutExtension(resourceFile.Name);
                var folderName = string.Format("{0}_otPub", name);
                var destination = new DirectoryInfo(Path.Combine(downloadsFile.FullName, folderName));
                var localModFile = new FileInfo(Path.Combine(downloadsFile.FullName, name + ".otpub.mod"));
                if (destination.Exists && localModFile.Exists)
                {
                    var localModValue = File.ReadAllText(localModFile.FullName);
                    // Zero bytes are stripped because the marker is written with a zero after each
                    // character. Text that doesn't parse as a long throws out of this method.
                    replace = long.Parse(new String(localModValue.Where(c => c != '\0').ToArray()))
                              < long.Parse(driveTimestamp);
                }

                if (replace)
                {
                    // Delete existing content
                    if (destination.Exists)
                        destination.Delete(true);
                    // Deleting first means files that are not in the new archive don't survive the
                    // extraction.
                    destination.Create();

                    // Write content
                    using (var zipFile = Ionic.Zip.ZipFile.Read(resourceFile.FullName))
                        zipFile.ExtractAll(destination.FullName);

                    // Create local mod file
                    {
                        // Each character becomes its byte followed by a zero, so "1800" is stored
                        // as hex 31 00 38 00 30 00 30 00, which the read above reverses.
                        IEnumerable<byte> modBytesWithNullPadding = driveTimestamp.SelectMany(c => new[] { (byte)c, (byte)0 }); // This is a massively BAD hack, but we're trying to be compatible
                        File.WriteAllBytes(localModFile.FullName, modBytesWithNullPadding.ToArray());
                    }

                    // Copy the cover
                    try
                    {
                        // The cover is copied without overwrite, so an existing "<name>.jpg" in
                        // downloads throws and only a warning is logged.
                        var coverSource = new FileInfo(Path.Combine(resourceFile.DirectoryName, name + ".jpg"));
                        if (coverSource.Exists)
                            coverSource.CopyTo(Path.Combine(downloadsFile.FullName, coverSource.Name));
                    }
                    catch
                    {
                        _logger.LogWarning(string.Format("Failed to copy cover image {0}.jpg", name));
                    }
                }
            }

            // Find previously extracted files
            var ignoreFolders = new List<string>();
            // Each .otPub file in downloads is reported and its "_otPub" folder name is recorded.
            // The final pass then reports only the other "_otpub" folders plus every non-.otPub
            // file, each still filtered by CheckFile.
            foreach (IStorageFile storageFile1 in downloadsFolder.GetFiles().Where(sf => Path.GetExtension(sf.GetName()).Equals(".otPub", StringComparison.OrdinalIgnoreCase)))
            {
                CheckFile(storageFile1);
                ignoreFolders.Add(string.Format("{0}_otPub", Path.GetFileNameWithoutExtension(storageFile1.GetName())));
            }

            // Find directly unzipped files
            foreach (var item in
                downloadsFolder.GetFolders()
                               .Where(
                                   folder =>
                                   folder.GetName().EndsWith("_otpub", StringComparison.OrdinalIgnoreCase) &&
                                   !ignoreFolders.Any(s => s.Equals(folder.GetName(), StringComparison.OrdinalIgnoreCase))).Concat<IStorageItem>(downloadsFolder.GetFiles().Where(sf => !Path.GetExtension(sf.GetName()).Equals(".otPub", StringComparison.OrdinalIgnoreCase))))
                CheckFile(item);
        }
    }
}
