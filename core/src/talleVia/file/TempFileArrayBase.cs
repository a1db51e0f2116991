/*
 * Base for fixed-length struct arrays stored in an unnamed-on-disk shared memory region rather
 * than on the managed heap. Init creates a uniquely named mapping of length × element size bytes
 * and copies the initial values into it. Subclasses implement GetAt and SetAt with their own
 * index-to-offset scaling. Every other member throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using core.talleVia.prideDexs;
using core.talleVia.types;

namespace core.talleVia.file {
  internal abstract class TempFileArrayBase<T> : IMemoryMappedArray<T> where T : struct {
    private int _length;

    protected MemoryMappedViewAccessor DataAccessor;

    public abstract T GetAt(long index);

    public abstract void SetAt(long index, T value);

    /// <summary>
    /// The finalizer flushes and disposes the view.
    /// </summary>
    ~TempFileArrayBase() {
      DataAccessor?.Flush();
      DataAccessor?.Dispose();
    }

    public int Length() {
      return _length;
    }

    /// <summary>
    /// Starts with capacity elements, all set to default(T).
    /// </summary>
    public void Init(int capacity) {
      Init(new T[capacity], 0, capacity);
    }

    public virtual void Init(T[] data, int index, int length) {
      _length = length;
      // Uses the unmanaged size of T. For int this is 4, so 100 elements need 400 bytes.
      var elementSize = Marshal.SizeOf<T>();
      using (var memoryMappedFile = MemoryMappedFile.CreateNew(Guid.NewGuid().ToString(),
                                                               length * elementSize,
                                                               MemoryMappedFileAccess.ReadWrite)
      ) {
        DataAccessor = memoryMappedFile.CreateViewAccessor();
      }
      // Copies data[index] through data[index + length - 1] to the start of the view.
      DataAccessor.WriteArray(0, data, index, length);
    }

    public T[] RawData() {
      throw new NotSupportedException();
    }

    public IArrayList<T> ToList() {
      throw new NotSupportedException();
    }

    IEnumerator IEnumerable.GetEnumerator() {
      throw new NotSupportedException();
    }

    public IEnumerator<T> GetEnumerator() {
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
