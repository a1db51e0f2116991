/*
 * Fixed-length generic array that wraps a plain .NET array behind IArray. It can copy the given
 * values or wrap the caller's array directly. Converting to a list copies the first Length()
 * elements into a new CoreList.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace core.talleVia.types
{
    internal class CoreArray<T> : prideDexs.otObject, IArray<T>
    {
        private readonly T[] _values;
        /// <summary>
        /// Fixed when constructed. With shouldCopy false it equals the full length of the wrapped
        /// array.
        /// </summary>
        private readonly int _length;

        public CoreArray(int length)
        {
            _length = length;
            _values = new T[length];
        }

        public CoreArray(T[] values, int length, bool shouldCopy)
        {
            _length = length;
            // When copying, only the first length elements are taken, and the new array holds
            // exactly that many.
            if (shouldCopy)
            {
                _values = new T[length];
                Array.Copy(values, _values, length);
            }
            else
            {
                // Without copying, the caller's array becomes the backing store, so later writes
                // through either reference are seen by both. A null array becomes an empty one,
                // and the length argument is replaced by the array's full length.
                _values = values ?? new T[0];
                _length = _values.Length;
            }
        }

        public int Length()
        {
            return _length;
        }

        public T GetAt(long index)
        {
            // No bounds check beyond the .NET array's own, which throws IndexOutOfRangeException
            // for an index outside the backing array.
            return _values[index];
        }

        public void SetAt(long index, T value)
        {
            _values[index] = value;
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates the whole backing array, which has _length elements on both constructor
            // paths.
            return _values.AsEnumerable().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        public IArrayList<T> ToList()
        {
            // Copies the first _length values into a new list, so changes to the list do not reach
            // this array.
            return new CoreList<T>(_values, _length);
        }

        public T[] RawData()
        {
            // Returns the backing array itself, not a copy.
            return _values;
        }
    }
}
