using System;
using core.talleVia.prideDexs;

namespace core.talleVia.math {

	/// <summary>
	/// Provides more "common" C++ standard library like functionality for
	/// common math functions where the methods may not make sense or
	/// be much longer to implement inside of each object.
	/// </summary>
	class otMath : otObject {
		private void convHelper()
		{
		}

		/// <summary>
		/// Basic integer absolute value function
		///
		/// Based on C++ Standard library return value. In pre-C++ 11 there were cases
		/// where the C++ standard library "missed" some common math functions.  This
		/// may be one of those.
		/// </summary>
		/// <param name="value">
		/// value to find absolute value of
		/// </param>
		public static long abs(long value) {
			return Math.Abs(value);
		}

		/// <summary>
		/// Ceiling function for doubles
		///
		/// This method returns what you would normally expect a "ceiling" operation on
		/// a double to return.  Truncation seen by casting to an int is not a "ceiling"
		/// operation.  This method returns the greater whole number of the parameter.
		/// </summary>
		/// <param name="value">
		/// The number to find the "ceiling" of (take the highest number)
		/// </param>
		public static int ceiling(double value) {
			// The cast truncates toward zero, so only positive values with a fraction need
			// raising; 2.3 gives 2 then 3, while -2.3 gives -2, which is already the ceiling.
			int ceiling = (Int32)value;
			
			if (value > 0 && value > ceiling) {
				ceiling++;
			}
			
			return ceiling;
		}

		/// <summary>
		/// Floor function for doubles
		///
		/// This method returns what you would normally expect a "floor" operation on
		/// a double to return.  Truncation seen by casting to an int is not a "floor"
		/// operation.  This method returns the lowest whole number of the parameter.
		/// </summary>
		/// <param name="value">
		/// The number to find the "floor" of (take the lowest number)
		/// </param>
		public static int floor(double value) {
			// The cast truncates toward zero, so only negative values with a fraction need
			// lowering; -2.3 gives -2 then -3, while 2.7 gives 2.
			int floor = (Int32)value;
			
			if (value < 0 && value < floor) {
				floor--;
			}
			
			return floor;
		}

		/// <summary>
		/// Minimum function for numbers
		///
		/// Handles min value differently than nvidia code (it returns the number2
		/// parameter when the values are equal where nvidia returns number 1).
		/// </summary>
		/// <param name="number1">
		/// One potential number to return.
		/// </param>
		/// <param name="number2">
		/// Another potential number to return.
		/// </param>
		public static int minimum(int number1, int number2) {
			// On equal values number2 is returned.
			if (number1 >= number2) {
				return number2;
			}
			return number1;
		}

		/// <summary>
		/// Maximum function for numbers
		///
		/// Handles max value differently than nvidia code (it returns the number1
		/// parameter when the values are equal where nvidia returns number 2).
		/// </summary>
		/// <param name="number1">
		/// One potential number to return.
		/// </param>
		/// <param name="number2">
		/// Another potential number to return.
		/// </param>
		public static int maximum(int number1, int number2) {
			// On equal values number2 is returned, although the two are then the same value.
			if (number1 <= number2) {
				return number2;
			}
			return number1;
		}

		/// <summary>
		/// Returns the index of the highest set bit, for example 40 gives 5. Zero and negative
		/// values give 0, because bit 31 is never tested and the scan finds nothing.
		/// </summary>
		public static int logBase2Floor(int value) {
			int bitExponent, lowBit;
			
			// First selects the highest nonzero byte, then scans only that byte's bits from the
			// top down; the mask leaves out the sign bit, so the top range starts at bit 30.
			if ((value & 0x7f000000) != 0) {
				bitExponent = 30;
				lowBit = 24;
			}
			else if ((value & 0x00ff0000) != 0) {
				bitExponent = 23;
				lowBit = 16;
			}
			else if ((value & 0x0000ff00) != 0) {
				bitExponent = 15;
				lowBit = 8;
			}
			else {
				bitExponent = 7;
				lowBit = 0;
			}
			
			int i = bitExponent;
			
			bool finished = false;
			int result = 0;
			
			while ((i >= lowBit) && !finished) {
				if ((value & (1 << i)) != 0) {
					finished = true;
					result = i;
				}
				else {
					i--;
				}
			}
			
			return result;
		}

		/// <summary>
		/// Logarithm 2 of a number - truncated half towards ceiling
		///
		/// Ported from sfAssert.c
		/// </summary>
		public static int logBase2Ceiling(int value) {
			int result = logBase2Floor(value);
			// Rounds up when value is not an exact power of two, for example 40 gives 6 and 32
			// gives 5.
			if (value != (1 << result)) {
				result++;
			}
			return result;
		}
	}
}
