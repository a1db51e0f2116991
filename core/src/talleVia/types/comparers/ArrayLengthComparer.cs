/*
 * Orders arrays by element count alone, so sorting with this comparer ranks arrays by length and
 * ignores their contents.
 */
using core.talleVia.prideDexs;

using System.Collections.Generic;

namespace core.talleVia.types.comparers
{
	class ArrayLengthComparer<T> : otObject, IComparer<IArray<T>>
	{
		private void convHelper()
		{
		}
		public ArrayLengthComparer()
		{
		}

		/// <summary>
		/// Arrays of equal length return 0 and count as equal.
		/// </summary>
		public virtual int Compare(IArray<T> a, IArray<T> b)
		{
			// Shorter arrays sort first; null arrays throw.
			return a.Length() - b.Length();
		}
	}
}
