/*
 * Maps a byte range of a storage file into memory and exposes it one byte at a time. Init records
 * the file, offset and length, then opens a view over that range with read or read-write access,
 * under the same per-path lock FileIO uses. On first open it registers with WindowsFileTracker so
 * the tracker can close and reopen it. After Close, GetAt returns 0 and SetAt does nothing. Every
 * member other than Length and the byte accessors throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;
using core.talleVia.file.windows;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.types;

namespace core.talleVia.file {
  internal class FileViewArray : IRandomAccessFile {
    Guid _fileId;
    private IStorageFile _file;
    private int _offset;
    private int _length;
    private MemoryMappedViewAccessor _dataAccessor;
    private MemoryMappedFileAccess _accessMode;

    static FileViewArray() {
      WindowsFileTracker.RegisterType<FileViewArray>(f => f.GetObject<FileViewArray>()?.Close(),
                                                     f => f.GetObject<FileViewArray>()
                                                         ?.Open((int)f.State["OpenMode"]));
    }

    ~FileViewArray() {
      Close();
    }

    /// <summary>
    /// With the default access 2 the view is read-write; 0 or 3 make it read-only. length is the
    /// view size in bytes, starting at startPosition.
    /// </summary>
    public void Init(IStorageFile storageFile, int startPosition, int length, int access = 2) {
      _file = storageFile;
      _offset = startPosition;
      _length = length;
      Open(access);
    }

    public int Length() {
      return _length;
    }

    private void Open(int access) {
      var fileInfo = _file.AsFileInfo();
      _accessMode = MemoryMappedFileAccess.ReadWrite;
      if (access == 0 || access == 3) {
        _accessMode = MemoryMappedFileAccess.Read;
      }
      var filePath = fileInfo.FullName;
      lock (FileSystemLocker.GetFileSystemLock(filePath)) {
        // The mapping object is disposed once the view is created; only the accessor is kept in a
        // field.
        using (var memoryMappedFile = MemoryMappedFile.CreateFromFile(filePath, FileMode.Open, null, 0, _accessMode)) {
          _dataAccessor = memoryMappedFile.CreateViewAccessor(_offset, _length, _accessMode);
        }
        if (_fileId == Guid.Empty) {
          _fileId = WindowsFileTracker.FileOpened(this,
                                                  filePath,
                                                  new Dictionary<string, object> {
                                                      ["OpenMode"] = access
                                                  });
        }
      }
    }

    void Close() {
      WindowsFileTracker.FileClosed(_fileId);
      // Interlocked.Exchange takes the accessor and clears the field in one step. Concurrent
      // calls, for example from the tracker and the finalizer, therefore flush and dispose it only
      // once.
      var dataAccessor = Interlocked.Exchange(ref _dataAccessor, null);
      if (dataAccessor != null) {
        dataAccessor.Flush();
        dataAccessor.Dispose();
      }
    }

    public byte GetAt(long index) {
      // The field is read once, so the null check and the read use the same reference even if
      // Close runs meanwhile.
      var dataAccessor = _dataAccessor;
      return dataAccessor == null ? (byte) 0 : dataAccessor.ReadByte(index);
    }

    public void SetAt(long index, byte value) {
      _dataAccessor?.Write(index, value);
    }

    public byte[] RawData() {
      throw new NotSupportedException();
    }

    public IArrayList<byte> ToList() {
      throw new NotSupportedException();
    }

    IEnumerator IEnumerable.GetEnumerator() {
      throw new NotSupportedException();
    }

    public IEnumerator<byte> GetEnumerator() {
      throw new NotSupportedException();
    }

    public long CompareToObject(IObject obj) {
      throw new NotSupportedException();
    }

    public otString ToOTString() {
      throw new NotSupportedException();
    }

    public bool IsEqual(IObject obj) {
      throw new NotSupportedException();
    }
  }
}
