/*
 * Int array in a temporary memory mapping; indexes are scaled by 4 bytes, so index 3 is offset 12.
 */
using System.IO.MemoryMappedFiles;

namespace core.talleVia.file {
  internal class TempFileIntArray : TempFileArrayBase<int> {
    public override int GetAt(long index) {
      return DataAccessor.ReadInt32(index*4);
    }

    public override void SetAt(long index, int value) {
      DataAccessor.Write(index*4, value);
    }
  }
}
