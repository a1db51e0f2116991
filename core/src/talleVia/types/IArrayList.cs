/*
 * A growable list with indexed get and set, append, insert and remove. It converts to a fixed
 * IArray through either ToArray or CreateArray.
 */
using core.talleVia.prideDexs;
using System.Collections;
using System.Collections.Generic;

namespace core.talleVia.types
{
	internal interface IArrayList<T> : IObject, IEnumerable<T>
	{
		int Length ();

		T GetAt (long index);

		void SetAt (long index, T value);

		void Append (T value);

		void Insert (long atIndex, T value);

		void RemoveAt (long index);

		IArray<T> ToArray ();

		IArray<T> CreateArray ();
    }
}
