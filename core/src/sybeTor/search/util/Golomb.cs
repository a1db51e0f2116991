using core.talleVia.@file;
using core.talleVia.math;

namespace core.sybeTor.search.util
{
	/// <summary>
	/// Golomb code with divisor b: the quotient is written in unary, and the remainder in truncated
	/// binary of floor or ceil(log2 b) bits. Only values of 1 or more are encoded.
	/// </summary>
	internal class Golomb : PositiveIntegersCompressor
	{
        private int b; // b or M is the designated input to Golomb encoding
                               // which is obtained via the heuristic b = n/f

        private int maxNumBitsForR; // ceiling(log<sub>2</sub>b)
        private int minNumBitsForR; // floor(log<sub>2</sub>b)
        private int numRsUsingMinNumBits; // 2<sup>ceil(log<sub>2</sub>b)</sup> - b

        private void convHelper()
		{
		}

		public Golomb()
		{
			setB(100); // default
		}

		public Golomb(int maxNumBits) : base(maxNumBits)
		{
			setB(100); // default
		}
		public static Golomb CreateGolomb (otFile ds, int bytesForBitsLength)
		{
			var newGolomb = new Golomb ();
			newGolomb.InitializeFromFile (ds, bytesForBitsLength);
			return newGolomb;
		}
		public virtual int getB()
		{
			return b;
		}

        /// <summary>
        /// Sets B and the derived bit counts used for the remainder.
        /// </summary>
		public virtual void setB(int b)
		{
			this.b = b;

			maxNumBitsForR = otMath.logBase2Ceiling(b);
			minNumBitsForR = otMath.logBase2Floor(b);
			// With the default b = 100: ceil = 7, floor = 6, and 128 - 100 = 28 remainders use 6
			// bits while the rest use 7.
			numRsUsingMinNumBits = (1 << maxNumBitsForR) - this.b;
		}

		public override bool writeNextBits(int value, bool isCleanBitset = false)
		{
			if (value <= 0)
			{
				return false;
			}

            // Values are shifted down by one before dividing, so value 1 maps to quotient 0 and
            // remainder 0. With b = 100, value 250 gives q = 2, r = 49.
            int quotient = otMath.floor((value - 1.0d)/(double) b);
			int remainder = value - quotient * b - 1;

            // write unary part:
			int counter;
			for (counter = 0 ; counter < quotient ; counter++)
			{
				this.setBit(currentBitsetIndex + counter, true);
			}

			if (!isCleanBitset)
			{
				this.setBit(currentBitsetIndex + quotient, false);
			}

            // write the binary part
			int numRbits;
            int tempRemainder;
            if (remainder >= numRsUsingMinNumBits)
			{
				numRbits = maxNumBitsForR;
				// Remainders in the long code are offset by the short-code count; for example r =
				// 49 becomes 77, which is written in 7 bits.
				tempRemainder = remainder + numRsUsingMinNumBits;
			}
			else
			{
				numRbits = minNumBitsForR;
				tempRemainder = remainder;
			}
			for (counter = 0 ; counter < numRbits ; counter++)
			{
				if ((tempRemainder & individualBits[numRbits - counter - 1]) != 0)
				{
					this.setBit(currentBitsetIndex + quotient + counter + 1, true);
				}
				else
				{
					if (!isCleanBitset)
					{
						this.setBit(currentBitsetIndex + quotient + counter + 1, false);
					}
				}
			}

			currentBitsetIndex += quotient + 1 + numRbits;
			return true;
		}

		public override int readNextBits()
		{
            int q = getNextClearBit(currentBitsetIndex);
            int quotient = q - currentBitsetIndex;

            int r = 0;

			int counter;
			for (counter = 0 ; counter < minNumBitsForR ; counter++)
			{
				if (this.getBit(q + counter + 1))
				{
					r |= individualBits[minNumBitsForR - counter - 1];
				}
			}

			currentBitsetIndex = q + minNumBitsForR + 1;
			// When b is a power of two, every remainder has the same fixed width and no extra bit
			// is read.
			if (minNumBitsForR != maxNumBitsForR)
			{
				// its predecessor in the code is minNumBitsForR bits long (which
				// is to say r < rs) then we will read an additional bit
				if (r >= numRsUsingMinNumBits)
				{
					r <<= 1;
					currentBitsetIndex++;
					if (this.getBit(q + minNumBitsForR + 1))
					{
						r |= 1;
					}
                    r -= numRsUsingMinNumBits;
				}
			}

			// Adds back the 1 that was subtracted during encoding.
			return quotient * b + r + 1;
		}
	}
}
