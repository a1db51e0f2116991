/*
 * Extension methods for collections and sequences: bulk add, insert and replace on lists,
 * depth-first flattening and searching of trees, pairing of sequences of unequal length, index
 * lookups, key-based minimum and distinct, splitting on separators, and parsing dictionary strings
 * to long. Flatten, UnevenZip, RecursiveSearch and Distinct check their arguments and then hand
 * off to a private iterator, so null arguments throw at the call rather than at first enumeration.
 * The two TryGetLong overloads differ: the string-keyed one rejects null or blank keys and parses
 * through the private TryConvert delegate, while the generic one passes the key straight to the
 * dictionary.
 */
namespace BiblePlus.Extensions
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;

	using JetBrains.Annotations;

	[DebuggerStepThrough]
	public static class CollectionExtensionMethods
	{
		public static void AddRange<T>([NotNull] this ICollection<T> list, [NotNull] IEnumerable<T> toAdd)
		{
			if (list == null)
			{
				throw new ArgumentNullException(nameof(list));
			}

			if (toAdd == null)
			{
				throw new ArgumentNullException(nameof(toAdd));
			}

			foreach (var item in toAdd)
			{
				list.Add(item);
			}
		}

		/// <summary>
		/// Inserts each item at consecutive positions starting at index, so their order is kept:
		/// inserting [a, b] at 1 into [x, y] gives [x, a, y] and then [x, a, b, y]. An index equal
		/// to Count appends.
		/// </summary>
		public static void InsertRange<T>([NotNull] this IList<T> list, int index, [NotNull] IEnumerable<T> toInsert)
		{
			if (list == null)
			{
				throw new ArgumentNullException(nameof(list));
			}

			if (toInsert == null)
			{
				throw new ArgumentNullException(nameof(toInsert));
			}

			if (index < 0 || index > list.Count)
			{
				throw new ArgumentOutOfRangeException(nameof(index));
			}

			foreach (var item in toInsert)
			{
				list.Insert(index, item);
				++index;
			}
		}

		[NotNull]
		public static IEnumerable<T> NotNull<T>([NotNull] this IEnumerable<T> enumerable)
			where T : class
		{
			// Lazily drops null references; the class constraint limits it to reference types.
			return enumerable.Where(x => x != null);
		}

		[NotNull]
		public static IEnumerable<T> Flatten<T>([NotNull] this IEnumerable<T> enumerable, [NotNull] Func<T, IEnumerable<T>> getChildrenFunc)
		{
			if (enumerable == null)
			{
				throw new ArgumentNullException(nameof(enumerable));
			}

			if (getChildrenFunc == null)
			{
				throw new ArgumentNullException(nameof(getChildrenFunc));
			}

			return enumerable.FlattenImpl(getChildrenFunc);
		}

		[NotNull]
		private static IEnumerable<T> FlattenImpl<T>([CanBeNull] this IEnumerable<T> enumerable, [NotNull] Func<T, IEnumerable<T>> getChildrenFunc)
		{
			if (enumerable == null)
			{
				yield break;
			}

			foreach (var item in enumerable)
			{
				yield return item;

				foreach (var i in getChildrenFunc(item).FlattenImpl(getChildrenFunc))
				{
					yield return i;
				}
			}
		}

		[NotNull]
		public static IEnumerable<Tuple<T1, T2>> UnevenZip<T1, T2>([NotNull] this IEnumerable<T1> first, [NotNull] IEnumerable<T2> second)
		{
			if (first == null)
			{
				throw new ArgumentNullException(nameof(first));
			}

			if (second == null)
			{
				throw new ArgumentNullException(nameof(second));
			}

			return UnevenZipImpl(first, second);
		}

		/// <summary>
		/// Pairs items by position until both sequences run out, filling the shorter side with
		/// default values: [1, 2, 3] with ["a"] yields (1, "a"), (2, null), (3, null).
		/// </summary>
		private static IEnumerable<Tuple<T1, T2>> UnevenZipImpl<T1, T2>([NotNull] IEnumerable<T1> first, [NotNull] IEnumerable<T2> second)
		{
			// ReSharper disable AccessToDisposedClosure
			using (var firstEnumerator = first.GetEnumerator())
			using (var secondEnumerator = second.GetEnumerator())
			{
				// ReSharper restore AccessToDisposedClosure
				var firstHasMore = firstEnumerator.MoveNext();
				var secondHasMore = secondEnumerator.MoveNext();

				while (firstHasMore || secondHasMore)
				{
					var firstItem = !firstHasMore ? default(T1) : firstEnumerator.Current;
					var secondItem = !secondHasMore ? default(T2) : secondEnumerator.Current;
					yield return Tuple.Create(firstItem, secondItem);

					firstHasMore = firstEnumerator.MoveNext();
					secondHasMore = secondEnumerator.MoveNext();
				}
			}
		}

		public static void ForEach<T>([NotNull] this IEnumerable<T> enumerable, [NotNull] Action<T> action)
		{
			if (enumerable == null)
			{
				throw new ArgumentNullException(nameof(enumerable));
			}

			if (action == null)
			{
				throw new ArgumentNullException(nameof(action));
			}

			foreach (var item in enumerable)
			{
				action(item);
			}
		}

		/// <summary>
		/// Only a strictly smaller key replaces the current minimum, so the first of several equal
		/// minimums wins. Aggregate without a seed throws on an empty sequence, and keySelector
		/// runs twice per comparison.
		/// </summary>
		public static T MinItem<T, TKey>([NotNull] this IEnumerable<T> enumerable, [NotNull] Func<T, TKey> keySelector)
			where TKey : IComparable<TKey>
		{
			return enumerable.Aggregate((currentMin, item) => keySelector(item).CompareTo(keySelector(currentMin)) < 0 ? item : currentMin);
		}

		/// <summary>
		/// Reads at most two items, so it stays cheap on long or lazy sequences.
		/// </summary>
		public static bool HasMultiple<T>([NotNull] this IEnumerable<T> enumerable)
		{
			if (enumerable == null)
			{
				throw new ArgumentNullException(nameof(enumerable));
			}

			using (var enumerator = enumerable.GetEnumerator())
			{
				return enumerator.MoveNext() && enumerator.MoveNext();
			}
		}

		/// <summary>
		/// Clears first, so a null newItems leaves the collection empty.
		/// </summary>
		public static void ReplaceItems<T>([NotNull] this ICollection<T> collection, [CanBeNull] IEnumerable<T> newItems)
		{
			collection.Clear();

			if (newItems != null)
			{
				foreach (var item in newItems)
				{
					collection.Add(item);
				}
			}
		}

		/// <summary>
		/// Makes list equal to athority using inserts, appends and removals at the tail, leaving
		/// items that already match in place. With list [a, b, c] and athority [a, c]: a matches, c
		/// is inserted at 1 giving [a, c, b, c], and the loop below trims from index 2 to leave [a,
		/// c].
		/// </summary>
		public static void ReplaceItemsWithMerge<T>([NotNull] this IList<T> list, [NotNull] IEnumerable<T> athority)
		{
			// Attempt to minimize the changes made the list being changed, so that we don't blast data-bindings
			var index = 0;
			foreach (var item in athority)
			{
				if (index < list.Count)
				{
					// there's already an item at index so insert the new one there if it's different from what's in the athority list
					if (!EqualityComparer<T>.Default.Equals(list[index], item))
					{
						list.Insert(index, item);
					}
				}
				else
				{
					// list is shorter than athority list so add what's given
					list.Add(item);
				}

				++index;
			}

			// Removes everything from index onward, including items that inserts pushed past the
			// end of athority.
			while (index != list.Count)
			{
				list.RemoveAt(index);
			}
		}

		/// <summary>
		/// Returns the zero-based position of the first match, or -1 when none matches; enumeration
		/// stops at the first match.
		/// </summary>
		public static int IndexOf<T>([NotNull] this IEnumerable<T> enumerable, [NotNull] Func<T, bool> predicate)
		{
			if (enumerable == null)
			{
				throw new ArgumentNullException(nameof(enumerable));
			}

			if (predicate == null)
			{
				throw new ArgumentNullException(nameof(predicate));
			}

			var index = 0;
			foreach (var item in enumerable)
			{
				if (predicate(item))
				{
					return index;
				}

				++index;
			}

			return -1;
		}

		[NotNull]
		public static IEnumerable<T> RecursiveSearch<T>([NotNull] this IEnumerable<T> enumerable, [NotNull] Func<T, bool> predicate, [NotNull] Func<T, IEnumerable<T>> childAccessor)
		{
			if (enumerable == null)
			{
				throw new ArgumentNullException(nameof(enumerable));
			}

			if (predicate == null)
			{
				throw new ArgumentNullException(nameof(predicate));
			}

			if (childAccessor == null)
			{
				throw new ArgumentNullException(nameof(childAccessor));
			}

			return RecursiveSearchImpl(enumerable, predicate, childAccessor);
		}

		[NotNull]
		private static IEnumerable<T> RecursiveSearchImpl<T>([NotNull] IEnumerable<T> enumerable, [NotNull] Func<T, bool> predicate, [NotNull] Func<T, IEnumerable<T>> childAccessor)
		{
			foreach (var item in enumerable)
			{
				if (predicate(item))
				{
					yield return item;
				}

				var children = childAccessor(item);
				if (children == null)
				{
					continue;
				}

				foreach (var foundItem in RecursiveSearchImpl(children, predicate, childAccessor))
				{
					yield return foundItem;
				}
			}
		}

		/// <summary>
		/// A whitespace-only key throws ArgumentException. A missing key or text that does not
		/// parse returns false with value 0.
		/// </summary>
		public static bool TryGetLong(
		                              [NotNull] [UsedImplicitly] this IDictionary<string, string> dictionary,
		                              [NotNull] string key,
		                              out long value)
		{
			if (dictionary == null)
			{
				throw new ArgumentNullException(nameof(dictionary));
			}

			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}

			if (string.IsNullOrWhiteSpace(key))
			{
				throw new ArgumentException("Key must be specified", nameof(key));
			}

			return dictionary.TryGetValueImpl(key, long.TryParse, out value);
		}

		/// <summary>
		/// value is reset first so it is defined when the key is missing and the converter never
		/// runs.
		/// </summary>
		private static bool TryGetValueImpl<T>(this IDictionary<string, string> dictionary, string key, TryConvert<T> converter, out T value)
		{
			value = default(T);
			return dictionary.TryGetValue(key, out var rawValue) && converter(rawValue, out value);
		}

		[NotNull]
		public static IEnumerable<T> Distinct<T, TValue>(
		                                                 [NotNull] [UsedImplicitly] this IEnumerable<T> enumerable,
		                                                 [NotNull] Func<T, TValue> compareValueAccessor
		                                                )
		{
			if (enumerable == null)
			{
				throw new ArgumentNullException(nameof(enumerable));
			}

			if (compareValueAccessor == null)
			{
				throw new ArgumentNullException(nameof(compareValueAccessor));
			}

			return enumerable.DistinctImpl(compareValueAccessor);
		}

		/// <summary>
		/// Keeps the first item for each compare value, in original order, because HashSet.Add
		/// returns false for a value already seen. The set is a local of the iterator, so each
		/// enumeration starts with an empty one.
		/// </summary>
		[NotNull]
		private static IEnumerable<T> DistinctImpl<T, TValue>(
		                                                      [NotNull] [UsedImplicitly] this IEnumerable<T> enumerable,
		                                                      [NotNull] Func<T, TValue> compareValueAccessor
		                                                     )
		{
			var seenValues = new HashSet<TValue>();
			foreach (var distinctItem in enumerable.Select(item => new { item, compareValue = compareValueAccessor(item) })
			                                       .Where(a => seenValues.Add(a.compareValue))
			                                       .Select(a => a.item))
			{
				yield return distinctItem;
			}
		}

		[NotNull]
		public static IEnumerable<IEnumerable<T>> Split<T>([NotNull] this IEnumerable<T> enumerable, [NotNull] Func<T, bool> predicate, bool includeEmptyItems = false)
		{
			if (enumerable == null)
			{
				throw new ArgumentNullException(nameof(enumerable));
			}

			if (predicate == null)
			{
				throw new ArgumentNullException(nameof(predicate));
			}

			var rv = new List<T>();
			foreach (var item in enumerable)
			{
				if (predicate(item))
				{
					if ((rv.Count > 0) || (includeEmptyItems))
					{
						// Hands out a copy so that clearing rv for the next group leaves earlier
						// results intact.
						yield return rv.ToArray();
						rv.Clear();
					}
				}
				else
				{
					rv.Add(item);
				}
			}

			if ((rv.Count > 0) || (includeEmptyItems))
			{
				yield return rv.ToArray();
			}
		}

		/// <summary>
		/// Unlike the string-keyed overload, the key is not checked here. value is 0 when the key
		/// is missing or the text does not parse.
		/// </summary>
		public static bool TryGetLong<TKey>([NotNull] this IDictionary<TKey, string> dictionary, TKey key, out long value)
		{
			if (dictionary == null)
			{
				throw new ArgumentNullException(nameof(dictionary));
			}

			value = 0;
			return dictionary.TryGetValue(key, out var rawValue) && long.TryParse(rawValue, out value);
		}

		[PublicAPI]
		public static int IndexOfNearest([NotNull] this IList<int> list, int item)
		{
			if (list == null)
			{
				throw new ArgumentNullException(nameof(list));
			}

			var minimumDifferenceItemIndex = 0;
			var minimumDifference = int.MaxValue;

			for (var i = 0; i < list.Count; i++)
			{
				var difference = Math.Abs(list[i] - item);

				if (difference == 0)
				{
					return i;
				}

				if (difference >= minimumDifference)
				{
					continue;
				}

				minimumDifference = difference;
				minimumDifferenceItemIndex = i;
			}

			return minimumDifferenceItemIndex;
		}

		/// <summary>
		/// Has the shape of long.TryParse(string, out long), so such methods can be passed to
		/// TryGetValueImpl as converters.
		/// </summary>
		private delegate bool TryConvert<T>([CanBeNull] string @string, out T value);
	}
}
