using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

using core.talleVia.types;
using core.talleVia.prideDexs;
using core.talleVia.exception;

namespace core.talleVia.util
{
	[DebuggerDisplay("Count = {Length()}")]
	internal class otMutableArray<T> : otArray<T> where T : class, IObject
	{
		/// <summary>
		/// Initial capacity passed to the list; this does not track the current item count.
		/// </summary>
		protected int mSize;
		/// <summary>
		/// Only stored and returned by the getter and setter; the list's own growth is what takes
		/// effect.
		/// </summary>
		protected int mSizeIncrement;
		
		public otMutableArray() : base()
		{
			Initialize(5, 10);
		}
		
		public otMutableArray(int initialSize, int sizeIncrement) : base()
		{
			Initialize(initialSize, sizeIncrement);
		}
		
		public otMutableArray(T[] objects, int len) : base(objects, len)
		{
			// Matches the item count taken over from the source array, so GetSize equals Length
			// here.
			mSize = this.Length();
			mSizeIncrement = 10;
		}
		
		public static otMutableArray<U> CreateMutableArrayFromObject<U>(U obj) where U : otObject
		{
			otMutableArray<U> retArray = new otMutableArray<U>();
			
			if(obj != null)
			{
				retArray.mObjects.Add(obj);
			}
			
			return retArray;
		}
		
		protected virtual void Initialize(int initialSize, int sizeIncrement)
		{
			mSize = initialSize;
			mSizeIncrement = sizeIncrement;
			mObjects = new List<T>(mSize);
		}
		
		/// <summary>
		/// Empty because the underlying list already grows itself when items are added.
		/// </summary>
		protected virtual void ResizeObjects(int increaseBy)
		{
		}
		
		public virtual void Append(T _object)
		{
			if(_object != null)
			{
				mObjects.Add(_object);
			}
		}
		
		/// <summary>
		/// Duplicates are judged by reference, so an equal but distinct object is still added.
		/// </summary>
		public virtual void AddUniqueInstance(T _object)
		{
			if(_object == null)
			{
				return;
			}

			bool shouldAdd = true;
			
			// Linear scan, so adding n unique instances costs O(n squared) comparisons.
			for(int i = 0; i < Length(); i++)
			{
				if(this.GetAt(i) == _object)
				{
					shouldAdd = false;
					break;
				}
			}
			
			if(shouldAdd)
			{
				Append(_object);
			}
		}
		
		/// <summary>
		/// Duplicates are judged by IsEqual, so a distinct object that compares equal is skipped.
		/// </summary>
		public virtual void AddUniqueObject(T _object)
		{
			if(_object == null)
			{
				return;
			}

			bool shouldAdd = true;
			
			for(int i = 0; i < Length(); i++)
			{
				if(this.GetAt(i).IsEqual(_object))
				{
					shouldAdd = false;
					break;
				}
			}
			
			if(shouldAdd)
			{
				Append(_object);
			}
		}
		
		public virtual void AddUniqueObjectsFromArray(otArray<T> array)
		{
			if(array == null)
			{
				return;
			}
			
			int count = array.Length();
			for(int i = 0; i < count; i++)
			{
				// The cast back to T cannot fail because GetAt already returns T.
				IObject obj = array.GetAt(i);
				this.AddUniqueObject((T)obj);
			}
		}
		
		public virtual void AddUniqueInstancesFromArray(otArray<T> array)
		{
			if(array == null)
			{
				return;
			}
			
			int count = array.Length();
			for(int i = 0; i < count; i++)
			{
				T obj = array.GetAt(i);
				this.AddUniqueInstance(obj);
			}
		}

		public virtual void AppendArrayContentsStartingAtIndex(otArray<T> array, int startingIndex)
		{
			// A startingIndex equal to Length appends at the end; a negative one makes InsertRange
			// throw.
			if(startingIndex > Length())
			{
				throw new otArgumentException("startingIndex", "was greater than the length of the array");
			}
			
			if(array != null)
			{
				// Inserts every item of the source, nulls included, because the null check in
				// Append is bypassed.
				mObjects.InsertRange(startingIndex, array);
			}
		}
		
		public virtual void AppendArrayContents(otArray<T> array)
		{
			AppendArrayContentsStartingAtIndex(array, Length());
		}
		
		public virtual void Prepend(T _object)
		{
			if(_object != null)
			{
				InsertAt(_object, 0);
			}
		}
		
		public virtual void InsertAt(T _object, long index)
		{
			// The cast wraps values beyond the int range, which then usually fail the bounds check
			// and are ignored.
			int i = (int)index;
			// An index equal to Length appends; anything out of range is silently ignored rather
			// than thrown.
			if(_object != null && i <= Length() && i >= 0)
			{
				mObjects.Insert(i, _object);
			}
		}

		public virtual void Insert(long index, T _object)
		{
			InsertAt(_object, index);
		}
		
		public virtual void ReplaceAt(T _object, long index)
		{
			int i = (int)index;
			// Unlike InsertAt, an index equal to Length is rejected, because an existing slot must
			// be overwritten.
			if(_object != null && i >= 0 && i < Length())
			{
				mObjects[i] = _object;
			}
		}
		
		public virtual void Remove(T _object)
		{
			// Removes every occurrence of this exact reference, not only the first.
			mObjects.RemoveAll(delegate (T o) {
				return o == _object;
			});
		}
		
		public virtual void RemoveEquals(T _object)
		{
			mObjects.RemoveAll(delegate (T o) {
				// Calls IsEqual on each stored item, so items are compared against the argument,
				// which may be null.
				return o.IsEqual(_object);
			});
		}
		
		public virtual void RemoveAt(long index)
		{
			int i = (int)index;
			if(i > -1 && i < Length())
			{
				mObjects.RemoveAt(i);
			}
		}
		
		public virtual void TruncateAtIndex(int index)
		{
			// Keeps items 0 to index-1; for example, index 2 on 5 items removes the last 3.
			if(index >= 0 && index < this.Length())
			{
				this.mObjects.RemoveRange(index, this.Length() - index);
			}
		}
		
		public virtual void RemoveFirst()
		{
			RemoveAt(0);
		}

		
		public virtual void RemoveLast()
		{
			// On an empty array this passes -1, which RemoveAt ignores.
			RemoveAt(this.Length() - 1);
		}
		
		public virtual T GetAtUnsafe(long index)
		{
			return _getAt(index);
		}
		
		/// <summary>
		/// Requires the list to be sorted with the same comparer; index receives the match
		/// position, or the insertion point when nothing matches.
		/// </summary>
		public virtual T PositionOf(T _object, otInt32 index)
		{
			if(this.Length() == 0)
			{
				index.SetValue(0);
				return default(T);
			}
			
			int _index = this.mObjects.BinarySearch(_object, otObject.GetComparer<T>());
			
			if(_index < 0)
			{
				// BinarySearch returns the complement of the insertion point; for example, -3
				// becomes 2.
				index.SetValue(~_index);
				return default(T);
			}
			
			index.SetValue(_index);
			
			return this.mObjects[_index];
		}
		
		public virtual void Clear()
		{
			mObjects.Clear();
		}
		
		public virtual void SetSizeIncrement(int sizeIncrement)
		{
			mSizeIncrement = sizeIncrement;
		}
		
		public virtual int GetSizeIncrement()
		{
			return mSizeIncrement;
		}
		
		public virtual int GetSize()
		{
			return mSize;
		}
		
		/// <summary>
		/// Insertion sort: close to O(n) when few items are out of place, O(n squared) in the worst
		/// case; equal items keep their order.
		/// </summary>
		public virtual void SortMostlySortedArray()
		{
			int n = this.Length();
			for (int i = 1; i < n; i++)
			{
				for(int j = i; j > 0 && mObjects[j - 1].CompareToObject(mObjects[j]) > 0L; j--)
				{
					T temp = mObjects[j - 1];
					mObjects[j - 1] = mObjects[j];
					mObjects[j] = temp;
				}
			}
		}
		
		public virtual IArray<T> ToArray()
		{
			return otObjectFactory.CreateArray(RawData(), Length(), true);
		}
		
		public virtual void Sort()
		{
			this.mObjects.Sort(otObject.GetComparer<T>());
		}
		
		public virtual void SortWith(IObjectComparator<T> comparator)
		{
			if(comparator == null)
			{
				throw new core.talleVia.exception.otArgumentNullException("comparator");
			}
			
			// OrderBy is a stable sort, unlike List.Sort in Sort(), so equal items keep their
			// relative order.
			this.mObjects = this.mObjects.OrderBy(x => x, new otObject.otObjectComparator<T>(comparator)).ToList();
		}
		
		/// <summary>
		/// Sorts a range of the array in place, using insertion sort for small ranges and
		/// a three-way partitioning quicksort otherwise.
		/// </summary>
		/// <param name="x">The array to work with.</param>
		/// <param name="off">An integer offset</param>
		/// <param name="len">An integer length</param>
		/// <param name="comparator">An IObjectComparator interface object</param>
		protected virtual void modifiedMergeSort(T[] x, int off, int len, IObjectComparator<T> comparator)
		{
			// Insertion sort on smallest arrays
			int						i, j;
			
			// Below 7 items, insertion sort beats partitioning overhead.
			if (len < 7) {
				for (i = off; i < len + off; i++)
				{
					for (j = i; j > off && compare(x[j-1], x[j], comparator) > 0L; j--)
					{
						swap(x, j, j - 1);
					}
				}
				return;
			}
			
			// Choose a partition element, v
			int 					m = off + (len >> 1);       // Small arrays, middle element
			if (len > 7) {
				int l = off;
				int n = off + len - 1;
				// For example, len 48 gives d 6, so samples are taken at offsets 0, 6, 12 and so
				// on around each third.
				if (len > 40) {        // Big arrays, pseudomedian of 9
					int d = len / 8;
					l = med3(x, l, l + d, l + 2 * d, comparator);
					m = med3(x, m - d, m, m + d, comparator);
					n = med3(x, n - 2 * d, n - d, n, comparator);
				}
				m = med3(x, l, m, n, comparator); // Mid-size, med of 3
			}
			T 						v = x[m];
			
			// Establish Invariant: v* (<v)* (>v)* v*
			int						eqLow = off;
			int						scanLow = eqLow;
			int						scanHigh = off + len - 1;
			int 					eqHigh = scanHigh;
			
			int						k;
			int						s;
			int						deparam;
			
			for(;;) 
			{
				while (scanLow <= scanHigh && compare(v, x[scanLow], comparator) >= 0L)
				{
					if (compare(v, x[scanLow], comparator) == 0L)
					{
						swap(x, eqLow++, scanLow);
					}
					
					scanLow++;
				}
				
				while (scanHigh >= scanLow && compare(v, x[scanHigh], comparator) <= 0L)
				{
					if (compare(v, x[scanHigh], comparator) == 0L)
					{
						swap(x, scanHigh, eqHigh--);
					}
					
					scanHigh--;
				}
				
				if (scanLow > scanHigh)
				{
					break;
				}
				
				swap(x, scanLow++, scanHigh--);
			}
			
			// Swap partition elements back to middle
			deparam = off + len;
			
			// Swaps only the smaller of the equal block and the less-than block, which is enough
			// to move one past the other.
			s = eqLow - off;
			k = scanLow - eqLow;
			if (s < k)
			{
				k = s;
			}

			vecswap(x, off, scanLow - k, k);

			s = eqHigh - scanHigh;
			k = deparam - eqHigh - 1;
			if (s < k)
			{
				k = s;
			}

			vecswap(x, scanLow, deparam - k, k);

			// Recursively sort non-partition-elements

			s = scanLow - eqLow;
			if(s > 1)
			{
				modifiedMergeSort(x, off, s, comparator);
			}

			s = eqHigh - scanHigh;
			if(s > 1)
			{
				modifiedMergeSort(x, deparam - s, s, comparator);
			}
		}
		
		/// <summary>
		/// Compares two objects using an IObjectComparator if passed one. If a null comparator is passed, then
		/// IObject.CompareToObject is called on the object <paramref name="first"/>.
		/// </summary>
		/// <param name="first">The first object to compare, and the object with the comparison method called if null is passed to <paramref name="comparator"/>.</param>
		/// <param name="second">The second object to compare.</param>
		/// <param name="comparator">The comparator object to use for comparing the two objects. May be null.</param>
		protected virtual long compare(T first, T second, IObjectComparator<T> comparator)
		{
			if(comparator == null)
			{
				return first.CompareToObject(second);
			}
			
			return comparator.Compare(first, second);
		}
		
		/// <summary>
		/// Swaps the objects at indices <paramref name="a"/> and <paramref name="b"/> of 
		/// the array <paramref name="x"/>.
		/// </summary>
		/// <param name="x">The array to swap two object in.</param>
		/// <param name="a">The first index to switch with <paramref name="b"/>.</param>
		/// <param name="b">The second index to switch with <paramref name="a"/>.</param>
		protected virtual void swap(T[] x, int a, int b)
		{
			T						t = x[a];
			x[a] = x[b];
			x[b] = t;
		}
		
		/*
		 * Swaps x[a .. (a+n-1)] with x[b .. (b+n-1)].
		 */
		protected virtual void vecswap(T[] x, int a, int b, int n)
		{
			int i;
			
			for (i = 0; i < n; i++, a++, b++)
				swap(x, a, b);
		}
		
		protected virtual int med3(T[] x, int a, int b, int c, IObjectComparator<T> comparator)
		{
			int						nRes = 0;

			T						t1 = x[a];
			T						t2 = x[b];
			T						t3 = x[c];

			
			if(comparator != null)
			{
				if (comparator.Compare(t1, t2) >= 0)
				{
					if (comparator.Compare(t2, t3) <= 0)
					{
						if (comparator.Compare(t1, t3) <= 0)
						{
							return a;
						}
						else
						{
							return c;
						}
					} 
					else 
					{
						return b;
					}
				} 
				else 
				{
					if (comparator.Compare(t2, t3) >= 0) 
					{
						if (comparator.Compare(t1, t3) >= 0) 
						{
							return a;
						}
						else
						{
							return c;
						}
					} 
					else 
					{
						return b;
					}
				}
			}
			else
			{
				nRes = t1.CompareToObject(t2) < 0L ?
					   (t2.CompareToObject(t3) < 0L ? b : (t1.CompareToObject(t3) < 0L ? c : a ) ) :
					   (t2.CompareToObject(t3) > 0L ? b : (t1.CompareToObject(t3) > 0L ? c : a ) );
			}

			return nRes;
		}
		
		protected virtual T binary_search(T[] arr, T _object, otInt32 index, int start, int end, IObjectComparator<T> comparator)
		{
			// Lets do a binary search on this datasource
			int 					iFrom = start, iTo = end;
			long 					cTemp = 0;
			T						key = _object;

			while(iFrom <= iTo)  
			{   
				// The midpoint is written into the caller's index on each step, so it holds the
				// last probe when no match is found.
				index.SetValue((iFrom + iTo) >> 1);
				
				T tmp = arr[index.GetValue()];
				
				cTemp = compare(key, tmp, comparator);
				if (cTemp == 0L)
				{ // Found a match
					return (arr[index.GetValue()]);
				}
				
				if (cTemp < 0L)
				{
					// Look in lower half
					iTo = index.GetValue() - 1;
				}
				else
				{   
					// Look to upper half
					iFrom = index.GetValue() + 1;
				}
			}

			// No match, return closest lower index (so that a new inserted object will fit to the ascending
			// order of the plArray elements). Special case: If new object is smaller than all values in the array,
			// still return index == 0!
			if(cTemp > 0L)
			{
				index.Increment();
			}
			
			return null;
		}
		
		protected virtual void quick_sort(T[] a, int low, int high, IObjectComparator<T> comparator)
		{
			int lo = low;
			int hi = high;
			T tmp = a[low];
			
			while(lo < hi)
			{
				for(;lo < high; lo++)
				{
					if(compare(a[lo], tmp, comparator) > 0L)
					{
						break;
					}
				}
				
				// Relies on tmp, taken from a[low], to stop hi from running below low.
				for(;compare(a[hi], tmp, comparator) > 0L; hi--)
				{
				}
				
				//Mit Sicherheit hat lo diesen Satz mindestens einmal durchlaufen
				if (lo < hi)
				{
					swap(a, hi, lo);
				}
			}
			
			// Moves the pivot into its final slot hi before recursing on each side.
			if(low < hi)
			{
				a[low] = a[hi];
				a[hi] = tmp;
				quick_sort(a, low, hi - 1, comparator);
			}
			
			if(high > hi)
			{
				quick_sort(a, hi + 1, high, comparator);
			}
		}
	}
}
