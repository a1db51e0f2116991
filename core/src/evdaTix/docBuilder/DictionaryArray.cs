/*
 * Holds a range of word ids, a jump-table index and a short-array word store with its size and
 * length; the constructor zeroes the ids and counts and leaves the store null.
 */
using core.talleVia.types;

namespace core.evdaTix.docBuilder
{
	internal class DictionaryArray:core.talleVia.prideDexs.otObject
	{
		public int mFirstWordId;
		public int mLastWordId;
		public int mJumpTableIndex;
        public short[] mWordStorage;
		public int mWordStorageSize;
		public int mWordStorageLength;
		
		void convHelper()
		{
		}
		
		public DictionaryArray()
		{
			mFirstWordId = 0;
			mLastWordId = 0;
			mWordStorage = null;
			mWordStorageSize = 0;
			mWordStorageLength = 0;
		}
	}
}
