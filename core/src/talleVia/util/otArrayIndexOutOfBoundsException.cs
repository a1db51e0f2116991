/*
 * Exception that carries the array and the out-of-range index that raised it, so handlers can read
 * both back through GetArray and GetIndex.
 */
using System;
using core.talleVia.exception;
using core.talleVia.prideDexs;

namespace core.talleVia.util
{
    internal class otArrayIndexOutOfBoundsException<T> : otException
        where T : class
        , IObject
    {
        protected Int64 mIndex;
        protected otArray<T> mArr;

        /// <summary>
        /// Keeps a reference to the array, not a copy.
        /// </summary>
        public otArrayIndexOutOfBoundsException(otArray<T> arr, Int64 index)
        {
            mArr = arr;
            mIndex = index;
        }

        public virtual otArray<T> GetArray()
        {
            return mArr;
        }

        public virtual long GetIndex()
        {
            return mIndex;
        }
    }
}
