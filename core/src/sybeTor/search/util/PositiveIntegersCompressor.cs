/*
 * Packs 32-bit integers into a bit array held in an IArray<byte>, reading and writing bits most
 * significant first within each byte. The bytes come from a fresh allocation, a caller's array, a
 * mapped view of a file region or a memory-mapped copy of another compressor's array. Bit indices
 * are absolute; checkRange limits them to a window starting at bytesForBitsByteOffset*8 and
 * spanning maxNumBits bits, and single-value reads and writes happen at currentBitsetIndex.
 */
using core.talleVia.@file;
using core.talleVia.types;
using core.deprecated.dortaRia.common;
using core.talleVia.prideDexs;
using core.talleVia.math;
namespace core.sybeTor.search.util
{
	/**
	 * Allows the caller to append bits to a byte array
	 */
	internal class PositiveIntegersCompressor : otObject
	{private void convHelper()
		{
		}protected IArray<byte> mByteArray;
		protected int bytesForBitsByteOffset;
		protected int maxNumBits;
		/// <summary>
		/// Absolute bit index used by the single-value read and write methods; they do not move it
		/// themselves.
		/// </summary>
		protected int currentBitsetIndex;
		
		/// <summary>
		/// Masks with only bit i set, 1&lt;&lt;i for i in 0..31; entry 31 is int.MinValue, so
		/// numBits may not exceed 32.
		/// </summary>
		protected int[] individualBits;
		public PositiveIntegersCompressor()
		{
			// With zero bits and no array, every range check fails until one of the initialization
			// methods supplies storage.
			maxNumBits = 0;
			bytesForBitsByteOffset = 0;
			currentBitsetIndex = 0;
			mByteArray = null;
			individualBits = new int[32];
			
			for (int i = 0; i < 32; i++)
			{
				individualBits[i] = 1 << i;
			}
		}
		
		public PositiveIntegersCompressor(int maxNumBits):this()
		{
			setMaxNumBits(maxNumBits);
		
		}
		
		public static PositiveIntegersCompressor CreatePositiveIntegersCompressor(otFile ds, int bytesForBitsLength)
		{
			PositiveIntegersCompressor compressor = new PositiveIntegersCompressor();
            compressor.InitializeFromFile(ds, bytesForBitsLength);
            return compressor;
		}
		
		public virtual void InitializeFromFile(otFile ds, int bytesForBitsLength)
		{
			mByteArray = null;
			// The current file position, read before closing, marks where the mapped bit region
			// starts, so the window begins at byte 0 of the view.
			int startingOffset = ds.Tell();
            ds.Close();
            mByteArray = otObjectFactory.CreateMappedFileView(ds.GetFileReference(), startingOffset, bytesForBitsLength);
            ds.Open();
            // Reopening and seeking past the region leaves the file positioned just after the bit
            // data; for example, start 100 and length 16 leave it at 116.
            ds.Seek(startingOffset + bytesForBitsLength, core.deprecated.dortaRia.common.otEnum.SeekDir.Seek_Set);
			bytesForBitsByteOffset = 0;
            maxNumBits = bytesForBitsLength * 8;
			setCurrentBitsetIndexToBeginning();
		}
		
		public virtual void setMaxNumBits(int maxNumBits)
		{
			// Can't set to negative bits
			if (maxNumBits < 0)
			{
				// A negative count is ignored, leaving the previous array and size in place.
				return;
			}
			
			this.maxNumBits = maxNumBits;
			// Calculate the number of bytes that we need, in increments of 8 bits.
			int numBytesNeeded = otMath.ceiling(this.maxNumBits / 8.0d);
			mByteArray = null;
			// A new array replaces the old one, so earlier bits are lost; the offset and current
			// index are left as they were.
			mByteArray = otObjectFactory.CreateArray<byte>(numBytesNeeded);
            
        }
		
		public virtual int getMaxNumBits()
		{
			return maxNumBits;
		}
		
		public virtual void setBytesForBits(IArray<byte> bytesForBits, int bytesForBitsLength)
		{
			setBytesForBits(bytesForBits, 0, bytesForBitsLength);
		}
		
		public virtual void setBytesForBits(IArray<byte> bytesForBits, int bytesForBitsOffset, int bytesForBitsLength)
		{
			mByteArray = null;
			mByteArray = bytesForBits;
			this.bytesForBitsByteOffset = bytesForBitsOffset;
			// The window covers all bytesForBitsLength bytes after the offset: offset 4 and length
			// 2 allow bits 32 through 47.
			this.maxNumBits = bytesForBitsLength * 8;
			setCurrentBitsetIndexToBeginning();
		}
		
		public virtual byte[] getBytesForBits()
		{
			return mByteArray.RawData();
		}
		
		public virtual int getBytesForBitsByteOffset()
		{
			return bytesForBitsByteOffset;
		}

		public virtual void writeNextBits(int[] values, int valuesLength, bool isCleanBitset = false)
		{
			writeNextBits(values, 0, valuesLength, isCleanBitset);
		}
		
		public virtual void writeNextBits(int[] values, int beginIndexInValuesInclusive, int endIndexInValuesExclusive, bool isCleanBitset)
		{
			for (int i = beginIndexInValuesInclusive; i < endIndexInValuesExclusive; i++)
			{
				writeNextBits(values[i], isCleanBitset);
			}
		}
		
		public virtual void writeNextBits(byte[] values, int valuesLength, bool isCleanBitset)
		{
			writeNextBits(values, 0, valuesLength, isCleanBitset);
		}
		
		public virtual void writeNextBits(byte[] values, int beginIndexInValuesInclusive, int endIndexInValuesExclusive, bool isCleanBitset)
		{
			for (int i = beginIndexInValuesInclusive; i < endIndexInValuesExclusive; i++)
			{
				writeNextBits(values[i], isCleanBitset);
			}
		}
		
		public virtual bool writeNextBits(int value, bool isCleanBitset = false)
		{
			// Writes a full 32-bit value at currentBitsetIndex; false means those 32 bits do not
			// fit inside the window, and then nothing is written.
			if (!writeBinaryValue(value, currentBitsetIndex, 32))
			{
				return false;
			}
		
			return true;
		}
		
		public virtual int getCurrentBitsetIndex()
		{
			return currentBitsetIndex;
		}
		
		public virtual void setCurrentBitsetIndex(int currentBitsetIndex)
		{
			this.currentBitsetIndex = currentBitsetIndex;
		}
		
		public virtual void setCurrentBitsetIndexToBeginning()
		{
			this.currentBitsetIndex = this.bytesForBitsByteOffset * 8;
		}
		
		public virtual void setCurrentBitsetIndexRelativeToOffset (int currentBitsetIndex)
		{
			setCurrentBitsetIndex(currentBitsetIndex + (this.bytesForBitsByteOffset * 8));
		}
		
		public virtual void readNextBits (byte[] valuesOut, int numValuesToRead)
		{
			readNextBits(valuesOut, 0, numValuesToRead);
		}
		
		public virtual void readNextBits(byte[] valuesOut, int beginIndexInValuesOutInclusive, int endIndexInValuesOutExclusive)
		{
			for (int i = beginIndexInValuesOutInclusive; i < endIndexInValuesOutExclusive; i++)
			{
				valuesOut[i] = (byte) readNextBits();
			}
		}
		
		public virtual void readNextBits (int[] valuesOut, int numValuesToRead)
		{
			readNextBits(valuesOut, 0, numValuesToRead);
		}
		
		public virtual void readNextBits(int[] valuesOut, int beginIndexInValuesOutInclusive, int endIndexInValuesOutExclusive)
		{
			for (int i = beginIndexInValuesOutInclusive; i < endIndexInValuesOutExclusive; i++)
			{
				valuesOut[i] = readNextBits();
			}
		}
		
		public virtual int readNextBits()
		{
			return getBinaryValue(currentBitsetIndex, 32);
		}
		
		protected virtual bool getBit(int bitIndex)
		{
			int byteOffset = bitIndex >> 3;
			// Bit 0 of each byte is its most significant bit, hence mask 7 - bitOffset; for
			// example, bit index 10 tests byte 1 with mask 0x20.
			int bitOffset = bitIndex - (byteOffset << 3);
			
			return (mByteArray.GetAt(byteOffset) & individualBits[7 - bitOffset]) != 0;
		}
		
		protected virtual bool setBit(int bitIndex, bool value)
		{
			if (!checkRange(bitIndex))
			{
				return false;
			}
			
			int byteOffset = bitIndex >> 3;
			int bitOffset = bitIndex - (byteOffset << 3);
			int currByte = mByteArray.GetAt(byteOffset);
			
			if (value)
			{
				currByte |= (byte) individualBits[7 - bitOffset];
			}
			else if ((currByte & individualBits[7 - bitOffset]) != 0)
			{
				currByte ^= (byte) individualBits[7 - bitOffset];
			}
			
			mByteArray.SetAt(byteOffset, (byte)currByte);
			
			return true;
		}
		
		protected virtual void setBits(int startBitIndexInclusive, int endBitIndexExclusive, bool value)
		{
			for (int i = startBitIndexInclusive; i < endBitIndexExclusive; i++)
			{
				setBit(i, value);
			}
		}
		
		protected virtual int getNextBitWithValue(int startBitIndex, bool value)
		{
			if (startBitIndex < 0)
			{
				return -1;
			}
			
			int i;
			bool found;
			for (found = false, i = startBitIndex; (checkRange(i)) && (!found); ++i)
			{
				if (getBit(i) == value) 
				{					
					return i;
				}
			}
			return -1;
		}
		
		protected virtual int getNextClearBit(int startBitIndex)
		{
			return getNextBitWithValue(startBitIndex, false);
		}
		
		protected virtual int getNextSetBit(int startBitIndex)
		{
			return getNextBitWithValue(startBitIndex, true);	
		}
		
		protected virtual bool checkRange(int startBitIndex)
		{
			// Example: offset 2 and maxNumBits 16 accept bit indices 16 through 31.
			long min = bytesForBitsByteOffset << 3;
            long max = maxNumBits + (bytesForBitsByteOffset << 3);
			return ((startBitIndex >= min) && (startBitIndex < max));
		}
		
		protected virtual int getBinaryValue(int startBitIndex, int numBits)
		{
			// Both the first and last bit must lie in the window, and a zero-length read yields 0
			// rather than -1.
			if (!checkRange(startBitIndex) || !checkRange(startBitIndex + numBits - 1))
			{
				if (numBits != 0)
				{
					return -1;
				}
				
				return 0;
			}
			
			int value = 0;
			int remainingBits = numBits;
			int byteOffset = startBitIndex >> 3;
			int bitOffset = startBitIndex & 0x7;
			while (remainingBits > 0)
			{
				int bitsInCurrentByte = 8 - bitOffset;
				if (remainingBits < bitsInCurrentByte)
				{
					bitsInCurrentByte = remainingBits;
				}
				// Trace for start 5 and 6 bits: the first pass takes the low 3 bits of byte 0
				// (shifter 0) and moves them left by the 3 bits still to read, and the second pass
				// takes the top 3 bits of byte 1 (shifter 5).
				int shifter = 8 - bitOffset - bitsInCurrentByte;
				remainingBits -= bitsInCurrentByte;
				// Shifting left by bitOffset and masking with 0xFF drops the bits before the
				// start, and the right shift by bitOffset + shifter drops the bits after the end.
				int byteVal = (mByteArray.GetAt(byteOffset) << bitOffset & 0xFF) >> bitOffset + shifter;
				// shift left by remaining bits
				value |= (byteVal << remainingBits);
				bitOffset = 0;
				byteOffset++;
			}
			

			return value;
		}
		
		protected virtual bool writeBinaryValue(int value, int startBitIndex, int numBits)
		{
			if (!checkRange(startBitIndex) || !checkRange(startBitIndex + numBits - 1))
			{
				return false;
			}
			
			for (int i = 0; i < numBits; i++)
			{
				// Bit i of the output takes value bit numBits-1-i, so the most significant bit is
				// written first; value 5 over 32 bits gives 29 clear bits followed by 1, 0, 1.
				bool valueToSet = ((value & individualBits[numBits - 1 - i]) != 0);
				setBit(startBitIndex + i, valueToSet);
			}
			
			return true;
		}
		
		/**
		 *  This method creates a PositiveIntegersCompressor that is set to use the specified compresser's byte array as memory mapped file.
		 *  Please don't delete the returned compressed until you want to demap the memory mapped file.
		 */
		public static PositiveIntegersCompressor CreateMappedCompressor(PositiveIntegersCompressor compresser)
		{
			// Only the source's array is carried over; the new compressor has offset 0 and a
			// window of the full array length times 8, whatever the source's offset and
			// maxNumBits.
			IArray<byte> byteArr = compresser.mByteArray;
			IArray<byte> mappedByteArr = otObjectFactory.CreateMemoryMappedArray<byte>(byteArr);
			PositiveIntegersCompressor newCompresser = new PositiveIntegersCompressor();
			newCompresser.setBytesForBits(mappedByteArr, byteArr.Length());
			return newCompresser;
		}
	}
}
