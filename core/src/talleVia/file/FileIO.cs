/*
 * Wraps a storage file as an otFile backed by a .NET Stream. Open(int) takes the path from the
 * file reference, picks read or read-write access from a numeric mode, and opens the file with
 * shared read/write under a per-path lock. On first open it registers with WindowsFileTracker,
 * storing the mode so the tracker callbacks from the static constructor can close and later reopen
 * it the same way. Read, Write, Tell and Flush use the stream and return 0 or do nothing without
 * one, while Seek needs an open stream. Set the file reference before calling Open() or Open(int).
 */
using System;
using System.Collections.Generic;
using System.IO;
using static core.deprecated.dortaRia.common.otEnum;
using core.pelmeTia;
using core.talleVia.file.windows;
using core.talleVia.storage;
using core.talleVia.util;
using JetBrains.Annotations;

namespace core.talleVia.file {
  internal class FileIO : otFile {
    static FileIO() {
      // The first callback closes the file; the second reopens it with the "OpenMode" value saved
      // when the file was registered, so a reopened file gets its old access back.
      WindowsFileTracker.RegisterType<FileIO>(f => f.GetObject<FileIO>()?.Close(),
                                              f =>
                                                  f.GetObject<FileIO>()
                                                      ?.Open((int)f.State["OpenMode"]));
    }

    protected Stream _stream;

    /// <summary>
    /// The finalizer closes the file, so the stream and tracker entry are released even when Close
    /// is never called.
    /// </summary>
    ~FileIO() {
      Close();
    }

    protected IStorageFile _fileReference;
    protected Guid _fileId;

    public override void SetFileReference(IStorageFile file) {
      _fileReference = file;
    }

    public override IStorageFile GetFileReference() {
      return _fileReference;
    }

    public override int Open() {
      // Mode 0 opens read-only; see Open(int).
      return Open(0);
    }

    public override int Open(IStorageFile file, int mode) {
      SetFileReference(file);
      return Open(mode);
    }

    /// <summary>
    /// Returns 0 on success and 29 on any exception, such as a missing file or an unset reference.
    /// Modes 0 and 3 give Read access; 1 or any other value gives ReadWrite.
    /// </summary>
    public override int Open(int mode) {
      try {
        var filePath = _fileReference.GetPath();
        var access = FileAccess.ReadWrite;
        if (mode == 0 || mode == 3) {
          access = FileAccess.Read;
        }
        // Any stream that is already open is closed first, so reopening replaces it.
        if (IsOpen()) {
          Close();
        }
        var fileInfo = _fileReference.AsFileInfo();
        lock (FileSystemLocker.GetFileSystemLock(filePath)) {
          _stream = fileInfo.Open(FileMode.Open, access, FileShare.ReadWrite);
          // Registration happens only while _fileId is empty. The id is kept, so later opens of
          // this object do not register again.
          if (_fileId == Guid.Empty) {
            _fileId = WindowsFileTracker.FileOpened(this,
                                                    filePath,
                                                    new Dictionary<string, object> {
                                                        ["OpenMode"] = mode
                                                    });
          }
          return 0;
        }
      }
      catch (Exception) {
        return 29;
      }
    }

    public override bool OpenReadonly() {
      return Open(0) == 0 ? true : false;
    }

    public override bool OpenWriteOnly() {
      return Open(1) == 0 ? true : false;
    }

    public override bool IsOpen() {
      return _stream != null;
    }

    public override bool Close() {
      WindowsFileTracker.FileClosed(_fileId);
      if (_stream != null) {
        _stream.Close();
        _stream.Dispose();
        _stream = null;
      }
      return true;
    }

    public override int Read(byte[] tableData, int lengthToRead) {
      return _stream != null ? _stream.Read(tableData, 0, lengthToRead) : 0;
    }

    /// <summary>
    /// The count is clamped so the read stays inside data. For example, with data.Length 10,
    /// startIndex 6 and lengthToRead 8, 6 + 8 = 14 is not below 10, so 4 bytes are read.
    /// </summary>
    public override int Read(byte[] data, int startIndex, int lengthToRead) {
      return _stream != null
          ? _stream.Read(data,
                         startIndex,
                         startIndex + lengthToRead < data.Length
                             ? lengthToRead
                             : data.Length - startIndex)
          : 0;
    }

    public override int Write(byte[] tableData, int lengthToWrite) {
      if (_stream != null) {
        _stream.Write(tableData, 0, lengthToWrite);
        return lengthToWrite;
      }
      return 0;
    }

    /// <summary>
    /// Moves the stream to atOffset, then writes length bytes taken from the start of data.
    /// Afterwards the position sits just past the written bytes.
    /// </summary>
    public override int Write(byte[] data, int length, int atOffset) {
      if (_stream != null) {
        _stream.Position = atOffset;
        _stream.Write(data, 0, length);
        return length;
      }
      return 0;
    }

    public override int otWriteModify(int offset, byte[] tableData, int lengthToWrite) {
      throw new Exception();
    }

    public override int Tell() {
      return _stream != null ? (int) _stream.Position : 0;
    }

    public override void Seek(int bytes, SeekDir dir) {
      switch (dir) {
        case SeekDir.Seek_Set:
          _stream.Position = bytes;
          break;
        case SeekDir.Seek_Cur:
          _stream.Position += bytes;
          break;
        case SeekDir.Seek_End:
          // Seek_End counts backwards from the end. With length 100 and bytes 10, the position
          // becomes 90.
          _stream.Position = _stream.Length - bytes;
          break;
      }
    }

    public override int otFileLength() {
      return Length();
    }

    /// <summary>
    /// Without an open stream, returns the on-disk size of the referenced file, or 0 if there is no
    /// reference.
    /// </summary>
    public override int Length() {
      if (_stream != null) {
        return (int) _stream.Length;
      }
      if (_fileReference != null) {
        return (int) _fileReference.AsFileInfo().Length;
      }
      return 0;
    }

    public override void otFlush() {
      Flush();
    }

    public override void Flush() {
      _stream?.Flush();
    }
  }
}
