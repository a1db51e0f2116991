using System.Collections.Generic;
using core.talleVia.types;

namespace core.sybeTor.search.util
{
	internal class IntArrayComparator : core.talleVia.prideDexs.otObject, System.Collections.Generic.IComparer<int[]>, System.Collections.Generic.IComparer<IArray<int>>, core.talleVia.types.IComparer<core.talleVia.types.IArray<int>>, core.talleVia.prideDexs.IObject
	{
        /// <summary>
        /// Delegates to compare with the full array lengths; a null x or y throws here before
        /// compare's null checks can run.
        /// </summary>
        public int Compare(int[] x, int[] y)
        {
            return compare(x, x.Length, y, y.Length);
        }

        private void convHelper()
		{
		}
	public IntArrayComparator () 
	{
	}
        /// <summary>
        /// Compares only the first Length() items of RawData, so unused capacity in the raw buffer
        /// is ignored.
        /// </summary>
        public virtual int Compare(IArray<int> left,IArray<int> right)
        {
            return compare(left.RawData(), left.Length(), right.RawData(), right.Length());
        }

		/// <summary>
		///This is the standard comparator function for int arrays, which compare each other in the most
		///likley order (first one is first).  
		///  * @param intArray1
		///            : 1st array
		///  * @param intArray2
		///            : 2nd array
		///  * @return if intArray1[0] is less than intArray2[0] returns -1, else
		///         * 1, basically, could return zero.
		/// </summary>
		public virtual int compare(int[] intArray1, int intArray1Length, int[] intArray2,int intArray2Length)
		{
			// Null sorts after every non-null array.
			if (intArray1 == null && intArray2 == null)
			{
				return 0;
			}
			else if (intArray1 == null)
			{
				return 1;
			}
			else if (intArray2 == null)
			{
				return - 1;
			}

			int counter = 0;

			while (true)
			{
				if (intArray1Length == counter && intArray2Length == counter)
				{
					return 0;
				}
				else if (intArray1Length == counter)
				{
					return - 1;
				}
				else if (intArray2Length == counter)
				{
					return 1;
				}
				else
				{
					int value1 = intArray1[counter];
					int value2 = intArray2[counter];

					if (value1 == value2)
					{
						/*
						 * do nothing except increment the reader
						 */
						counter++;
					}
					else if (value1 < value2)
					{
						return - 1;
					}
					else
					{
						return 1;
					}
				}
			}
		}
	}

}
