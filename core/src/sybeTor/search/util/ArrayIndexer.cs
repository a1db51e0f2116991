using core.talleVia.@file;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.thread;
using core.talleVia.math;

namespace core.sybeTor.search.util
{
	/// <summary>
	/// Stores a monotone list of positions compactly: every 2^p-th value is kept as a full int, and
	/// the values between are kept as fixed-width offsets from the preceding full value.
	/// </summary>
	internal class ArrayIndexer : otObject
	{
		/// <summary>
		///The number of elements to index </summary>
		private int numElementsToIndex;

		private int powerOfTwoForFullIndices;
		private int powerOfTwoMinusOne;

		private IArray<int> fullIndices;
		private FixedBitWidthCompressor offsetsFromFullIndices;

		private otThreadMutex mLock;

        private void convHelper()
		{
		}

		/// <summary>
		///Creates the array indexer
		///  * @param numElementsToIndex
		///        : the total number of elements you wish to index
		///  * @param powerOfTwoForFullIndices
		///        : the power of two.  i.e. 8 gives you 256 for a perfect power
		///        * or 5 == every 32nd index is an exact value.
		/// @param bitWidthForOffsetsFromFullIndices : number of bits between full indices.
		/// </summary>
		public ArrayIndexer (int numElementsToIndex, int powerOfTwoForFullIndices, int bitWidthForOffsetsFromFullIndices) 
		{

			mLock = new otThreadMutex ();

			setNumElementsToIndex (numElementsToIndex);

			// sets the range of entries that will be full ranges:
			setPowerOfTwoForFullIndices (powerOfTwoForFullIndices);

			// by and'ing with this value we can find the last 'n' as set by powerOfTwoForFullIndices and compare to zero:
			powerOfTwoMinusOne = (1 << this.powerOfTwoForFullIndices) - 1;

			// One offset slot is reserved per element, rounded up to whole bytes; for example 100
			// elements at 7 bits need ceil(700 / 8) = 88 bytes.
			int offsetBytesArraySize = otMath.ceiling((numElementsToIndex * bitWidthForOffsetsFromFullIndices) / 8.0d);

			offsetsFromFullIndices = new FixedBitWidthCompressor(offsetBytesArraySize * 8, bitWidthForOffsetsFromFullIndices);

			/*
			 * only the number of exact values is added to the full offsets, so
			 * we don't keep such a large sized-array.
			*/

			int sizeOfFullIndices = numElementsToIndex >> this.powerOfTwoForFullIndices;

			// Rounds up so a final partial block still gets its full value; for example 100
			// elements with p = 5 give 3 + 1 = 4 full indices.
			if ((numElementsToIndex & powerOfTwoMinusOne) != 0)
			{
				sizeOfFullIndices++;
			}

			fullIndices = otObjectFactory.CreateArray<int>(sizeOfFullIndices);
		}

		/// <summary>
		///only call this when the saved structure is clean. For arrays where we have reset the values copying them from background values 
		/// over to backup and back, do not call this.  This will block until the data has finished reading from file if the
		/// structure is in memory, when the structure comes back clean, it can be mapped to file to save RAM.
		/// </summary>
		public virtual void MapDataToFile()
		{
			// do not make the call to clean the offset from full value structure since we are using it as the access point for the mapped version:
			var cleanVersion = this.offsetsFromFullIndices;
			// Replaces both in-memory structures with file-mapped versions; offsets written after
			// this call go to the mapped copy.
			offsetsFromFullIndices = FixedBitWidthCompressor.CreateMappedFixedBitCompressor(cleanVersion);
			cleanVersion = null;

			// also do not make the call to clean the full indices structure but rather use it as the access point for the mapped version:
			var cleanVersion1 = fullIndices;
			fullIndices = otObjectFactory.CreateMemoryMappedArray<int>(cleanVersion1);
			cleanVersion1 = null;
		}

		/// <summary>
		///Convenience method returns the number of elements to index </summary>
		public virtual int getNumElementsToIndex()
		{
			return numElementsToIndex;
		}

		/// <summary>
		///Convenience method sets the number of elements to index </summary>
		public virtual void setNumElementsToIndex(int numElementsToIndex)
		{
			this.numElementsToIndex = numElementsToIndex;
		}

		public virtual int getPowerOfTwoForFullIndices()
		{
			return this.powerOfTwoForFullIndices;
		}

		public virtual void setPowerOfTwoForFullIndices(int powerOfTwoForFullIndices)
		{
			this.powerOfTwoForFullIndices = powerOfTwoForFullIndices;
		}

		/// <summary>
		///Adds a new array index from an array, thus indexing a multi-array.  Must have called: setNumElementsToIndex and 
		///  * setPowerOfTwoForFullIndices prior to this.
		///  * 
		///  * @param indexOfIndex
		///            : index of the original array structure that can be full index
		///  * or offset one off.
		/// @param index : location in the array.
		/// </summary>
		public virtual void addArrayIndex(int indexOfIndex, int index)
		{

			lock (mLock)
			{
				// Entries must be added in ascending indexOfIndex order: offsets are written
				// sequentially, and the block's full value must already be set.
				int fullIndex = indexOfIndex >> powerOfTwoForFullIndices; //indexOfIndex / fullIndicesRange;
    
				if ((indexOfIndex & powerOfTwoMinusOne) == 0)
				{
					fullIndices.SetAt(fullIndex, index);
				}
				else
				{
					// The offset is relative to the block's full value, so index must not be less
					// than it and the difference must fit the offset bit width.
					offsetsFromFullIndices.writeNextBits((index - fullIndices.GetAt(fullIndex)), false);
				}
			}
		}

		/// <summary>
		///get the index (length, starting index) for an entry, gets it from the chunk it know where its parent is at.
		///  *  
		///  * @param index
		///            : index in your array who's value you need to know
		///  * @return the value for the index. 
		/// </summary>
		public virtual int getIndexValue(int index)
		{
            int newIndex;

			lock (mLock)
			{
				int fullIndex = index >> powerOfTwoForFullIndices; // index /
																   // fullIndicesRange;
				int smallIndex = index & powerOfTwoMinusOne; // index %
															 // fullIndicesRange;

				newIndex = fullIndices.GetAt(fullIndex);

				if (smallIndex != 0)
				{ // 0 = full index
					// Each block holds 2^p - 1 offsets, so with p = 5 entry 37 is block 1, slot 5,
					// and its offset is item 31 + 5 - 1 = 35.
					newIndex += offsetsFromFullIndices.readValue((fullIndex * powerOfTwoMinusOne) + smallIndex - 1);
				}
			}

			return newIndex;
		}

		/// <summary>
		///Returns the length of a given entry
		///  * 
		///  * @param index
		///  * @return the length
		/// </summary>
		public virtual int getLengthInArray(int index)
		{
            int returnValue;

			lock (mLock)
			{
				int fullIndex = index >> powerOfTwoForFullIndices; //index / fullIndicesRange;
				int smallIndex = index & powerOfTwoMinusOne; //index % fullIndicesRange;

				if (smallIndex == 0)
				{
					returnValue = offsetsFromFullIndices.readValue(fullIndex * powerOfTwoMinusOne);
				}
				else if (smallIndex != powerOfTwoMinusOne)
				{
					returnValue = offsetsFromFullIndices.readValue(fullIndex * powerOfTwoMinusOne + smallIndex) - offsetsFromFullIndices.readValue(fullIndex * powerOfTwoMinusOne + smallIndex - 1);
				}
				else
				{ //last one:
					// The last entry of a block is measured up to the next block's full value, so
					// that value must exist.
					returnValue = fullIndices.GetAt(fullIndex + 1) - fullIndices.GetAt(fullIndex) - offsetsFromFullIndices.readValue((fullIndex + 1) * powerOfTwoMinusOne - 1);
				}
			}

			return returnValue;
		}
	}
}
