/*
 * otZipArchive over a zip file on disk, using the Ionic.Zip library, with the path taken from the
 * base class's mFile. On first use, _lazyPath makes sure a readable archive exists at that path,
 * creating an empty one if needed. Each operation then reopens the archive by path and disposes
 * it, so no ZipFile is held between calls. Extracted entries are returned as read-only in-memory
 * files.
 */
using System;
using System.IO;
using Ionic.Zip;
using core.talleVia.file;
using core.talleVia.logging;
using core.talleVia.storage;
using core.talleVia.types;

namespace core.talleVia.zip {
  internal class ZipArchive : otZipArchive {
    private readonly Lazy<string> _lazyPath;

    public ZipArchive() : base(null) {
      // Runs EnsureCreated once, disposes the ZipFile it returns, and caches the path. mFile must
      // be set before the first operation.
      _lazyPath = new Lazy<string>(() => {
        using (EnsureCreated()) {}
        return mFile.GetPath();
      });
    }

    /// <summary>
    /// Returns an open ZipFile that the caller must dispose. A missing file gets a new empty
    /// archive. A file that fails to read and is not a zip is overwritten with an empty archive. A
    /// zip that fails to read, and any other error, is rethrown; other errors are logged first.
    /// </summary>
    private ZipFile EnsureCreated() {
      var path = mFile.GetPath();
      try {
        return ZipFile.Read(path);
      }
      catch (System.IO.FileNotFoundException) {
        var zipFile = new ZipFile();
        zipFile.Save(path);
        return zipFile;
      }
      catch (ZipException) {
        if (!ZipFile.IsZipFile(path)) {
          // Zip file exists but is invalid create a new zip
          var zipFile = new ZipFile();
          zipFile.Save(path);
          return zipFile;
        }
        throw;
      }
      catch (Exception e) {
        otLogger.Instance().LogError(e.Message);
        throw;
      }
    }

    public override void ZipContentsOfFolder(IStorageFolder folder) {
      using (var zip = ZipFile.Read(_lazyPath.Value)) {
        zip.AddDirectory(folder.GetPath());
        // Save writes the archive back to the path it was read from.
        zip.Save();
      }
    }

    /// <summary>
    /// The entry at filePath ("OEBPS/ch1.xhtml"), read into memory; null when the archive has
    /// no such entry.
    /// </summary>
    public override otFile GetFileIOForFileAtPathInArchive(otMutableString filePath) {
      using (var zip = ZipFile.Read(_lazyPath.Value)) {
        var entry = zip[filePath.ToPlatformString()];
        if (entry == null) {
          return null;
        }
        using (var data = new MemoryStream()) {
          entry.Extract(data);
          // The entry's bytes are copied out, so the result stays usable after the archive is
          // disposed.
          return new EntryFileIO(data.ToArray());
        }
      }
    }

    /// <summary>
    /// A read-only file over one extracted entry.
    /// </summary>
    private class EntryFileIO : FileIO {
      private readonly byte[] _data;

      public EntryFileIO(byte[] data) {
        _data = data;
      }

      /// <summary>
      /// Ignores mode and file reference and serves the bytes through a non-writable MemoryStream,
      /// so writes throw. This open never registers with the tracker.
      /// </summary>
      public override int Open(int mode) {
        if (IsOpen()) {
          Close();
        }
        _stream = new MemoryStream(_data, false);
        return 0;
      }
    }

    public override void UnzipContentsToFolder(IStorageFolder folder) {
      using (var zip = ZipFile.Read(_lazyPath.Value)) {
        // Files that already exist in the target folder are overwritten without any prompt.
        zip.ExtractAll(folder.GetPath(), ExtractExistingFileAction.OverwriteSilently);
      }
    }
  }
}
