/*
 * Elias-delta style coder for positive integers: each value is stored as the gamma code of its bit
 * length plus one, then the bits below its leading one, most significant first. A GammaCode object
 * works on this object's byte buffer. Before each read or write it is pointed at the buffer and
 * the current bit position, and afterwards the position is copied back, so both codes advance one
 * shared cursor.
 */
using core.talleVia.@file;
using core.talleVia.math;

namespace core.sybeTor.search.util
{
	internal class DeltaCode : PositiveIntegersCompressor
	{
		private GammaCode gammaCode;

        private void convHelper()
		{
		}
		public DeltaCode()
		{
			gammaCode = new GammaCode();
		}

		public DeltaCode(int maxNumBits) : base(maxNumBits)
		{

			gammaCode = new GammaCode();
		}

		public static DeltaCode CreateDeltaCode (otFile ds, int bytesForBitsLength)
		{
			var newCode = new DeltaCode ();
			newCode.InitializeFromFile (ds, bytesForBitsLength);
			return newCode;
		}
		public override int readNextBits()
		{
			// The gamma coder reads the same bytes as this object, starting at this object's
			// cursor.
			gammaCode.setBytesForBits(mByteArray, bytesForBitsByteOffset, otMath.ceiling(maxNumBits / 8.0d));
			gammaCode.setCurrentBitsetIndex(this.currentBitsetIndex);

			int nTmp = gammaCode.readNextBits();

			// Gamma yields bit length plus one: for example 3 means two bits follow, and adding
			// the leading bit back gives a value from 4 to 7.
			int numBits = nTmp - 1;

			this.currentBitsetIndex = gammaCode.getCurrentBitsetIndex();

			int numberTemp = this.getBinaryValue(currentBitsetIndex, numBits) | individualBits[numBits];

			currentBitsetIndex += numBits;

			return numberTemp;
		}

		public override bool writeNextBits(int value, bool isCleanBitset = false)
		{
			bool returnBool = true;
            int numRightmostBitsToKeep;
			// For small values the search for the leading one starts at bit 5 or 9, skipping high
			// bits that must be clear.
			if (value < 64)
			{
				numRightmostBitsToKeep = 5;
			}
			else if (value < 1024)
			{
				numRightmostBitsToKeep = 9;
			}
			else
			{
				numRightmostBitsToKeep = 31;
			}

            int numBits = -1;
            bool foundOne = false;
            int currentBit = numRightmostBitsToKeep;
			int actualValue = -1;

			for (; !foundOne && currentBit >= 0; currentBit--)
			{
				if ((value & individualBits[currentBit]) != 0)
				{
					foundOne = true;
					numBits = currentBit;
					actualValue = value - individualBits[currentBit];
				}
			}

			// Zero has no leading one, so nothing is written and false is returned.
			if (!foundOne)
			{
				returnBool = false;
			}
			else
			{
				gammaCode.setBytesForBits (mByteArray, bytesForBitsByteOffset, otMath.ceiling (maxNumBits / 8.0d));
				gammaCode.setCurrentBitsetIndex (this.currentBitsetIndex);
				// Length is stored plus one because value 1 has no bits below its leading one.
				// Example: 5 (101) writes gamma of 3 (101), then 01, giving 10101.
				gammaCode.writeNextBits(numBits + 1, isCleanBitset);
				this.currentBitsetIndex = gammaCode.getCurrentBitsetIndex();

				currentBit = 0;
				for (; currentBit < numBits; currentBit++)
				{
					if ((actualValue & individualBits[numBits - currentBit - 1]) != 0)
					{
						this.setBit(this.currentBitsetIndex + currentBit, true);
					}
					else
					{
						// With a clean bitset, zero bits are left untouched because the buffer is
						// expected to be clear already.
						if (!isCleanBitset)
						{
							this.setBit(this.currentBitsetIndex + currentBit, false);
						}
					}
				}

				currentBitsetIndex += numBits;
			}

			return returnBool;
		}
	}
}
