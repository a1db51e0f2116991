using core.talleVia.prideDexs;
using System.Collections;
using System.Collections.Generic;

namespace core.talleVia.types
{
	/// <summary>
	/// Fixed-length array with long indexes.
	/// </summary>
	internal interface IArray<T> : IObject, IEnumerable<T>
	{
		int Length ();

		T GetAt (long index);

		void SetAt (long index, T value);

		IArrayList<T> ToList ();

        /// <returns>
        /// The raw data.
        /// </returns>
        /// <remarks>
        /// You can use this data in conjunction with SubArray, but bear in mind that you should never
        /// write to this array.
        /// 
        /// Yeah, this is an ugly, ugly method for lots of reasons, not least of which we can't declare
        /// this as returning T[], since T may be a struct too...
        /// </remarks>
        T[] RawData ();
    }
}
