using core.talleVia.types;

namespace core.sybeTor.search.util
{
	/// <summary>
	/// This special case class uses the highest bible book means, which is at the last position in the array,
	/// and relys on the prior sorting, that they will be in the proper proximity after.
	/// </summary>
	internal class LastEntryIntArrayComparator : IntArrayComparator
	{
        private void convHelper()
		{
		}
	/// <summary>
	/// This is a special case int array comparator, which assumes the last int
	/// has the highest bible book
	/// </summary>
	public LastEntryIntArrayComparator () 
	{
	}

		/// <summary>
		/// Orders arrays only by their last element; empty or null arrays throw.
		/// </summary>
		public override int compare(int[] intArray1, int intArray1Length, int[] intArray2, int intArray2Length)
		{
			if (intArray1[intArray1Length-1] < intArray2[intArray2Length-1])
			{
				return -1;
			}
			else if (intArray1[intArray1Length - 1] > intArray2[intArray2Length - 1])
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}
	}

}
