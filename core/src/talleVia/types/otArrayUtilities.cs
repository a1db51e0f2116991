/*
 * Binary search and in-place sorting over IArray<T>, both driven by an IComparer the caller
 * supplies. BinarySearch expects a range already sorted by the same comparer. Sort works directly
 * on the array's RawData buffer using a three-way quicksort, which switches to insertion sort
 * below seven elements and picks its pivot by a median of three or nine.
 */
using core.talleVia.math;
using core.talleVia.prideDexs;

using System.Collections.Generic;

namespace core.talleVia.types
{
	class otArrayUtilities : otObject
	{
		private void convHelper()
		{
		}
		#region BinarySearch
		public static int BinarySearch<T>(IArray<T> arrayToSearch, T key, IComparer<T> comparator)
		{
			return BinarySearch<T>(arrayToSearch, 0, arrayToSearch.Length(), key, comparator);
		}

		// Like BinarySearchArray, but uses toIndex as the upper bound
		public static int BinarySearch<T>(IArray<T> arrayToSearch, int startIndexInclusive, int endIndexExclusive, T key, IComparer<T> comparator)
		{
			int low = startIndexInclusive;
			int high = endIndexExclusive - 1;

			while (low <= high)
			{
				// The unsigned shift keeps the midpoint correct even when low + high overflows
				// int.
				int mid = (int)((uint)(low + high) >> 1);
				T midVal = arrayToSearch.GetAt(mid);
				int cmp = comparator.Compare(midVal, key);

				if (cmp < 0)
				{
					low = mid + 1;
				}
				else if (cmp > 0)
				{
					high = mid - 1;
				}
				else
				{
					return mid; // key found
				}
			}

			// On a miss this returns -(insertion point + 1), which is always negative; e.g.
			// searching 5 in [1, 3, 7] ends with low = 2 and returns -3.
			return -(low + 1);  // key not found.
		}
		#endregion

		#region Sorting
		public static void Sort<T>(IArray<T> arr, IComparer<T> comparator)
		{
			Sort(arr, 0, arr.Length(), comparator);
		}

		public static void Sort<T>(IArray<T> arr, int fromIndex, int toIndex, IComparer<T> comparator)
		{
			// Sorts the backing array in place; the range length passed on is toIndex - fromIndex.
			SortImpl(arr.RawData(), fromIndex, toIndex - fromIndex, comparator);
		}

		public static void SortImpl<T>(T[] x, int off, int len, IComparer<T> comparator)
		{
			// Insertion sort on smallest arrays
			if (len < 7)
			{
				for (int i = off; i < len + off; i++)
				{
					for (int j = i; j > off && comparator.Compare(x[j - 1], x[j]) > 0; j--)
					{
						swap<T>(x, j, j - 1);
					}
				}
				return;
			}

			// Choose a partition element, v
			int m = off + (int)((uint)len >> 1);       // Small arrays, middle element
			// Ranges longer than 40 take a pseudomedian of nine with spacing len / 8 (6 for 48
			// elements); lengths 8 to 40 use a median of three, and length 7 keeps the middle
			// element.
			if (len > 7)
			{
				int l = off;
				int n = off + len - 1;
				if (len > 40)
				{        // Big arrays, pseudomedian of 9
					int s = len / 8;
					l = med3(x, l, l + s, l + 2 * s, comparator);
					m = med3(x, m - s, m, m + s, comparator);
					n = med3(x, n - 2 * s, n - s, n, comparator);
				}
				m = med3(x, l, m, n, comparator); // Mid-size, med of 3
			}
			T v = x[m];

			// Establish Invariant: v* (<v)* (>v)* v*
			int a = off, b = a, c = off + len - 1, d = c;
			// Elements equal to v are parked at both ends, before a and after d, while smaller
			// ones gather in [a, b) and larger ones in (c, d].
			while (true)
			{
				int comparison;
				while (b <= c && (comparison = comparator.Compare(x[b], v)) <= 0)
				{
					if (comparison == 0)
					{
						swap<T>(x, a++, b);
					}
					b++;
				}
				while (c >= b && (comparison = comparator.Compare(x[c], v)) >= 0)
				{
					if (comparison == 0)
					{
						swap(x, c, d--);
					}
					c--;
				}
				if (b > c)
				{
					break;
				}
				swap(x, b++, c--);
			}

			// Swap partition elements back to middle
			int n2 = off + len;
			// Exchanging only min(block, run) elements is enough to move the left pivot copies to
			// just before b. The second exchange moves the right copies next to them, so the
			// smaller run starts at off, the larger run ends at n2, and every equal element is
			// already in its final place.
			int s2 = otMath.minimum(a - off, b - a);
			vecswap(x, off, b - s2, s2);
			s2 = otMath.minimum(d - c, n2 - d - 1);
			vecswap(x, b, n2 - s2, s2);

			// Recursively sort non-partition-elements
			if ((s2 = b - a) > 1)
			{
				SortImpl<T>(x, off, s2, comparator);
			}
			if ((s2 = d - c) > 1)
			{
				SortImpl<T>(x, n2 - s2, s2, comparator);
			}
		}

		/// <summary>
		/// Returns the index of the median of the three values; e.g. values 5, 1, 3 at a, b, c fail
		/// the first test, and ac &gt; 0 with bc &lt; 0 selects c.
		/// </summary>
		public  static int med3<T>(T[] x, int a, int b, int c, IComparer<T> comparator)
		{
			int ab = comparator.Compare(x[a], x[b]);
			int bc = comparator.Compare(x[b], x[c]);

			int returnIndex;
			if ((ab <= 0 && bc <= 0) || (ab >= 0 && bc >= 0))
			{
				returnIndex = b;
			}
			else
			{
				int ac = comparator.Compare(x[a], x[c]);
				if ((ac <= 0 && bc >= 0) || (ac >= 0 && bc <= 0))
				{
					returnIndex = c;
				}
				else
				{
					returnIndex = a;
				}
			}

			return returnIndex;
		}

		public  static void swap<T>(T[] x, int a, int b)
		{
			T t = x[a];
			x[a] = x[b];
			x[b] = t;
		}

		/// <summary>
		/// Swaps n consecutive pairs, x[a + i] with x[b + i].
		/// </summary>
		public static void vecswap<T>(T[] x, int a, int b, int n)
		{
			for (int i = 0; i < n; i++, a++, b++)
			{
				swap<T>(x, a, b);
			}
		}
		#endregion
	}
}
