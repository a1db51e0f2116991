/*
 * Collects dictionary words, each with its numeric ID, into one group and serializes them as
 * 16-bit data. AddWord records the jump-table index of the first word and keeps a running size.
 * BuildWordData then writes each word as a 16-bit length followed by its 16-bit characters.
 */
using core.talleVia.@file;
using core.talleVia.prideDexs;
using core.talleVia.util;

namespace core.sybeTor.library.drm.dictionary
{
	//	DRMDictionaryArray
	class DRMDictionaryArray : otObject
	{
		protected int mJumpTableIndex;
		protected otMutableArray<DRMDictionaryEntry> mWords;
		protected int mTotalWordLength;

		public DRMDictionaryArray()
		{
			mWords = new otMutableArray<DRMDictionaryEntry> ();
			mTotalWordLength = 0;
			mJumpTableIndex = 0;
		}

		//	AddWord
		public virtual void AddWord(int wordId, string word, int jumpTableIndex)
		{
			// Only the first word's jump-table index is kept. Later calls ignore the one they are
			// given.
			if (mWords.Length() == 0)
			{
				mJumpTableIndex = jumpTableIndex;
			}

			DRMDictionaryEntry entry = new DRMDictionaryEntry (wordId, word);
			mWords.Append (entry);
			entry = null;

			int length = word.Length;

			// The size counts 16-bit units. For example, "cat" and "dog" give 4 + 4 = 8, which is
			// 16 bytes when written out.
			mTotalWordLength += length + 1; /* word and one 16-bit length*/
		}

		//	TotalWordLength
		public virtual int TotalWordLength()
		{
			return mTotalWordLength;
		}

		//	FirstWordId
		public virtual int FirstWordId()
		{
			int retInt = 0;
			if (mWords.Length () > 0) 
			{
				// FirstWordId and LastWordId return 0 for an empty group, the same as a real word
				// ID of 0.
				retInt = mWords.GetAt (0).GetWordId ();
			}
			return retInt;
		}

		//	LastWordId
		public virtual int LastWordId()
		{
			int retInt = 0;
			if (mWords.Length () > 0) 
			{
				retInt = mWords.GetAt (mWords.Length () - 1).GetWordId ();
			}
			return retInt;
		}

		//	JumpTableIndex
		public virtual int JumpTableIndex()
		{
			return mJumpTableIndex;
		}

		//	BuildWordData
		public virtual void BuildWordData(otByteBuilder builder)
		{
			int count = mWords.Length ();
			for (int i = 0; i < count; ++i) {
				string word = mWords.GetAt (i).GetWord ();
				int length = word.Length;

				// A length is cast to ushort, so a word longer than 65535 characters would not fit
				// in one length slot.
				builder.PutNextInt16_Arm ((ushort)length);	// 16-bit length

				for (int j = 0; j < length; ++j) {
					builder.PutNextInt16_Arm (word [j]);		// 2-byte letters
				}
			}
		}
	}
}
