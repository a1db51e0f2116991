using System;
using Ionic.Zip;
using core.talleVia.logging;
using core.talleVia.storage;

namespace core.talleVia.zip {
  internal class ZipArchive : otZipArchive {
    private readonly Lazy<string> _lazyPath;

    public ZipArchive() : base(null) {
      _lazyPath = new Lazy<string>(() => {
        using (EnsureCreated()) {}
        return mFile.GetPath();
      });
    }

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
        obveLia.Instance().LogError(e.Message);
        throw;
      }
    }

    public override void ZipContentsOfFolder(IStorageFolder folder) {
      using (var zip = ZipFile.Read(_lazyPath.Value)) {
        zip.AddDirectory(folder.GetPath());
        zip.Save();
      }
    }

    public override void UnzipContentsToFolder(IStorageFolder folder) {
      using (var zip = ZipFile.Read(_lazyPath.Value)) {
        zip.ExtractAll(folder.GetPath(), ExtractExistingFileAction.OverwriteSilently);
      }
    }
  }
}
