/*
 * Elias-gamma coder for positive integers. A value whose leading one is at bit n is written as n
 * set bits, one clear bit, then the n bits below the leading one, most significant first. Reading
 * finds the first clear bit to learn n and rebuilds the value.
 */
using core.talleVia.@file;

namespace core.sybeTor.search.util
{
	internal class GammaCode : PositiveIntegersCompressor
	{
        private void convHelper()
		{
		}
		public GammaCode()
		{
		}

		public override bool writeNextBits(int value, bool isCleanBitset = false)
		{
			bool returnBool = true;

            int numRightmostBitsToKeep;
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


			if (!foundOne)
			{
				// Zero has no leading one, so it cannot be encoded and false is returned.
				returnBool = false;
			}
			else
			{
				// Example: 5 (101) has n = 2 and remainder 1, written as 11, 0, 01, five bits in
				// all.
				this.setBits(currentBitsetIndex, currentBitsetIndex + numBits, true);
				if (!isCleanBitset)
				{
					this.setBit(currentBitsetIndex + numBits, false);
				}

				currentBitsetIndex += numBits + 1;

				currentBit = 0;
				for (; currentBit < numBits; currentBit++)
				{
					if ((actualValue & individualBits[numBits - currentBit - 1]) != 0)
					{
						this.setBit(currentBitsetIndex + currentBit, true);
					}
					else
					{
						if (!isCleanBitset)
						{
							this.setBit(currentBitsetIndex + currentBit, false);
						}
					}
				}

				currentBitsetIndex += numBits;
			}

			return returnBool;
		}

		public override int readNextBits()
		{
			int starterIndex = currentBitsetIndex;
			int finalIndex = this.getNextClearBit(starterIndex);
			int numBits = finalIndex - starterIndex;
			// The clear bit at finalIndex ends the unary part. The n bits after it are the
			// remainder, and the leading bit is put back with the OR.
			int numberTemp = this.getBinaryValue(finalIndex + 1, numBits) | individualBits[numBits];

			currentBitsetIndex = finalIndex + 1 + numBits;

			return numberTemp;
		}
	}
}
