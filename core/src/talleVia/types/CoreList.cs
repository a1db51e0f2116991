/*
 * Growable generic list that wraps System.Collections.Generic.List behind IArrayList. Long indexes
 * are cast to int before each List call. ToArray and CreateArray copy the current contents into a
 * new CoreArray.
 */
using System.Collections.Generic;
using System.Linq;

namespace core.talleVia.types
{
    internal class CoreList<T> : prideDexs.otObject, IArrayList<T>
    {
        private readonly List<T> _values;

        public CoreList() : this(new List<T>())
        {
        }

        /// <summary>
        /// Takes at most length items from the sequence. If the sequence is shorter, the list just
        /// holds all of its items.
        /// </summary>
        public CoreList(IEnumerable<T> values, int length) : this(new List<T>(values.Take(length)))
        {
        }

        private CoreList(List<T> values)
        {
            // The private constructor takes ownership of the given list without copying it, and
            // the public constructors pass it a new list.
            _values = values;
        }

        public int Length()
        {
            return _values.Count;
        }

        public T GetAt(long index)
        {
            // The long index is cast to int, and an out-of-range index throws from List.
            return _values[(int)index];
        }

        public void SetAt(long index,  T value)
        {
            _values[(int)index] = value;
        }

        public void Append(T value)
        {
            _values.Add(value);
        }

        public void Insert(long atIndex, T value)
        {
            // Insert at an index equal to Length() appends, and a larger index throws from List.
            _values.Insert((int)atIndex, value);
        }

        public void RemoveAt(long index)
        {
            _values.RemoveAt((int)index);
        }

        public IArray<T> CreateArray()
        {
            return ToArray();
        }

        public IArray<T> ToArray()
        {
            // List.ToArray makes a fresh array, so wrapping it without another copy still leaves
            // the result separate from this list.
            return new CoreArray<T>(_values.ToArray(), Length(), false);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
