using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using core.talleVia.prideDexs;
using core.talleVia.util;
using JetBrains.Annotations;

namespace core.pelmeTia
{
	[DebuggerStepThrough]
	public static class EventExtensionMethods
	{
        // REF: http://stackoverflow.com/a/6083737
		public static void Raise(this EventHandler eventHandler, object sender, EventArgs eventArgs)
		{
			if (eventHandler != null)
				eventHandler(sender, eventArgs);
		}
		
		public static void Raise<T>(this EventHandler<T> eventHandler, object sender, T eventArgs)
		{
			if (eventHandler != null)
				eventHandler(sender, eventArgs);
		}
	}

	[DebuggerStepThrough]
	public static class CollectionExtensionMethods
	{
        #region IEnumerable<T> helpers

        /// <summary>
        /// Returns the zero-based position of the first match, or -1 when nothing matches.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate)
        {
            if (enumerable == null) throw new ArgumentNullException("enumerable");
            if (predicate == null) throw new ArgumentNullException("predicate");

            int index = 0;
            foreach (T item in enumerable)
            {
                if (predicate(item))
                {
                    return index;
                }

                index++;
            }

            return -1;
        }

        #endregion

        #region IList<T> helpers
        
        // Based on http://stackoverflow.com/a/3604226
		public static void RemoveWhere<T>(this IList<T> list, Predicate<T> predicate)
		{
			// Goes backward so that RemoveAt does not skip the element that slides into the freed
			// slot.
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (predicate(list[i]))
				{
					list.RemoveAt(i);
				}
			}
		}

        #endregion

        /// <summary>
	    /// Returns true if the enumerable is null or has no items, otherwise false
	    /// </summary>
	    /// <param name="enumerable"></param>
	    /// <returns></returns>
		public static bool IsNullOrEmpty(this IEnumerable enumerable)
    	{
    		if (enumerable == null) return true;
            
			// Reads at most one element, so an unbounded sequence is fine; the enumerator is not
			// disposed.
			var enumerator = enumerable.GetEnumerator();
			return !enumerator.MoveNext();
        }

        /// <summary>
        /// Returns true if the enumerable is not null and has at least one item
        /// </summary>
        /// <param name="enumerable"></param>
        /// <returns></returns>
        public static bool NotNullOrEmpty(this IEnumerable enumerable)
        {
            return !enumerable.IsNullOrEmpty();
        }

        /// <summary>
        /// Convert an IEnumerable to an otCollection
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="enumerable"></param>
        /// <returns></returns>
        internal static otArray<T> ToOTArray<T>(this IEnumerable<T> enumerable)
            where T : class, IObject
        {
            var array = enumerable.ToArray();
            return new otArray<T>(array, array.Length);
        }

        /// <summary>
        /// Convert otArray to an IList of its items
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="array"></param>
        /// <returns></returns>
        internal static IList<TInterface> SafeToList<T, TInterface>(this otArray<T> array, bool nonNull = false)
        where T : class, TInterface, IObject
        {
            if (array == null)
            {
                return nonNull ? new TInterface[0] : null;
            }
            return array.Cast<TInterface>().ToList();
        }

        internal static IList<TInterface> SafeToList<T, TInterface>(this otArray<T> array, Func<T, TInterface> converter, bool nonNull = false)
        where T : class, IObject
        {
            if (converter == null) throw new ArgumentNullException("converter");
            
            if (array == null)
            {
                return nonNull ? new TInterface[0] : null;
            }

            return array.Select(converter).ToList();
        }

        /// <summary>
        /// add all the elements of items to a collection type.  Just a convience
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="coll"></param>
        /// <param name="items"></param>
        public static void AddRange<T>(this ICollection<T> coll, IEnumerable<T> items) //AddRange funcitonality if it hasn't been implemented in the class
        {
            // Throws if items is null; each item goes through Add one at a time.
            foreach (var item in items)
            {
                coll.Add(item);
            }
        }

        /// <summary>
        /// Move an item from one index to another in a list
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="curIdx"></param>
        /// <param name="newIdx"></param>
        public static void Move<T>(this IList<T> list, int curIdx, int newIdx)
        {
            // newIdx is applied after the removal, so moving index 1 to 3 in five items puts the
            // item at final position 3.
            T obj = list[curIdx];
            list.RemoveAt(curIdx);
            list.Insert(newIdx, obj);
        }

        internal static bool TryGetLong<TKey>([JetBrains.Annotations.NotNull] this IDictionary<TKey, string> dictionary, TKey key, out long value)
        {
            if (dictionary == null) throw new ArgumentNullException("dictionary");
            
            value = 0;
            string str;
            // value stays 0 when the key is missing or the text does not parse.
            return dictionary.TryGetValue(key, out str) && Int64.TryParse(str, out value);
        }
	}
}
