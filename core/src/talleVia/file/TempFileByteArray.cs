/*
 * Byte array in a temporary memory mapping; the index is the byte offset itself.
 */
using System.IO.MemoryMappedFiles;

namespace core.talleVia.file {
  internal class TempFileByteArray : TempFileArrayBase<byte> {
    public override byte GetAt(long index) {
      return DataAccessor.ReadByte(index);
    }

    public override void SetAt(long index, byte value) {
      DataAccessor.Write(index, value);
    }
  }
}
