using core.talleVia.@file;
using core.talleVia.types;

namespace core.sybeTor.search.util
{
	internal class FixedBitWidthCompressor : PositiveIntegersCompressor
	{

		/// <summary>
		///The number of bits for each item. can be 1-31 </summary>
		private int numBitsWidth;

		public FixedBitWidthCompressor()
		{
			this.setNumBitsWidth(32);
		}

		public FixedBitWidthCompressor(int numBitsWidth)
		{
			this.setNumBitsWidth(numBitsWidth);
		}

		public FixedBitWidthCompressor(int maxNumBits, int numBitsWidth) : base(maxNumBits)
		{
			this.setNumBitsWidth(numBitsWidth);
		}
        private void convHelper()
		{
		}
        
		/// <returns> a new FixedBitWidthCompressor from a streamed file </returns>
		public static FixedBitWidthCompressor CreateFixedBitWidthCompressor(otFile ds, int bytesForBitsLength, int numBitsWidth)
		{
			var fixedCompressor = new FixedBitWidthCompressor(numBitsWidth);
			fixedCompressor.InitializeFromFile(ds, bytesForBitsLength);
			return fixedCompressor;
		}

		public virtual int getNumBitsWidth()
		{
			return numBitsWidth;
		}

		public virtual bool setNumBitsWidth(int numBitsWidth)
		{
			// Widths above 31 are clamped to 31 and false is returned, which also applies to the
			// default constructor's 32.
			if (numBitsWidth > 31)
			{
				this.numBitsWidth = 31;

				return false;
			}

			this.numBitsWidth = numBitsWidth;

			return true;
		}

		public override int readNextBits()
		{
			int retval = getBinaryValue(currentBitsetIndex, numBitsWidth);
			currentBitsetIndex += numBitsWidth;
			return retval;
		}

		public override bool writeNextBits(int value, bool isCleanBitset = false)
		{
			for (int counter = 0; counter < numBitsWidth; counter++)
			{
				bool result = (value & individualBits[numBitsWidth - counter - 1]) != 0 ? true : false;

				setBit(currentBitsetIndex + counter, result);
			}
			currentBitsetIndex += numBitsWidth;

			// Always returns false, even though the value was written.
			return false;
		}

		/// <summary>
		///reads the value at the given index.
		/// </summary>
		public virtual int readValue(int index)
		{
			// Random access: the position of item i is i * width bits. This moves the shared
			// cursor, so sequential reads after it continue from item i + 1.
			currentBitsetIndex = index * numBitsWidth;

			return readNextBits();
		}

		/// <summary>
		///Checks startIndex, returns true if the range is valid.   
		/// </summary>
		public virtual bool isIndexValid(int index)
		{
			if (index < 0 || (index + 1) * numBitsWidth > maxNumBits)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		///Binary search through the (indices only) array.  this is the full version, but you can suply startIndex and/or endIndex to make it
		///  * faster.
		///  * 
		///  * @param key
		///            : the key to search for.  
		///  * @return the index of the key, or -(insertion point + 1) if not found
		/// </summary>
		public virtual int binarySearch(int startIndexInclusive, int endIndexExclusive, int key)
		{
			int low = startIndexInclusive;
			int high = endIndexExclusive - 1;

			while (low <= high)
			{
				// Midpoint by shift; low + high can overflow only for indices above 2^30.
				int mid = (low + high) >> 1;

				int midVal = readValue(mid);

				if (midVal < key)
				{
					low = mid + 1;
				}
				else if (midVal > key)
				{
					high = mid - 1;
				}
				else
				{
					return mid; // key found
				}
			}

			// Follows the Array.BinarySearch convention: a missing key returns -(insertion point +
			// 1), so the result is always negative.
			return -(low + 1);  // key not found.
		}

		/// <summary>
		///When called on a clean compressor, this loads all the values of the array into memory and maps a new instance
		///  * of it to the file. The call to create a cleaned compressor should have only been made when additional writing to the structure is
		///  * not expected.  Do not call unless the compressor is already clean, the binary header must already have been read.
		///  * 
		///@return the mapped compressor
		/// </summary>
		public static FixedBitWidthCompressor CreateMappedFixedBitCompressor(FixedBitWidthCompressor compresser)
		{
			var backingArray = compresser.mByteArray;
			var memMapArray = otObjectFactory.CreateMemoryMappedArray<byte>(backingArray);
			// Only the bit width is copied; the mapped instance reads from the mapped bytes.
			var mappedSet = new FixedBitWidthCompressor(){numBitsWidth = compresser.numBitsWidth};
			mappedSet.setBytesForBits(memMapArray, backingArray.Length());
			return mappedSet;
		}
	}
}
