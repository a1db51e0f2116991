/*
 * Holds IObject items in a List<T> and offers indexed reads, searches, copies, string joining and
 * JSON conversion over it. Reads go through GetAt, which calls the bounds-checked _getAt, so an
 * out-of-range index throws otArrayIndexOutOfBoundsException. Searches come in two kinds: the
 * Instance methods compare references with ==, while the Object methods call IsEqual on each
 * stored item. The subclass otMutableArray works on the same mObjects list directly.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

using core.talleVia.json;
using core.talleVia.types;
using core.talleVia.prideDexs;

namespace core.talleVia.util
{
	[DebuggerDisplay("Count = {Length()}")]
	internal class otArray<T> : otObject, IEnumerable<T>, IJsonSerializable where T : class, IObject
	{
		protected List<T> mObjects;
		
		public virtual IEnumerator<T> GetEnumerator()
		{
			return ((IEnumerable<T>)this.mObjects).GetEnumerator();
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		
		public T this[int index]
		{
			
			get { return GetAt(index); }
		}
		
		public otArray() : base()
		{
			mObjects = new List<T>();
		}
		
		public otArray(IArray<T> objects) : this(objects.RawData(), objects.Length())
		{
		}
		
		public otArray(T[] objects, int len) : base()
		{
			// Every element of objects is copied; len does not limit how many.
			mObjects = new List<T>(objects);
		}
		
		public otArray<U> CopyToArray<U>() where U : class, IObject
		{
			U[] tmp = new U[this.Length()];
			
			for(int i = 0; i < Length(); i++)
			{
				// The as cast yields null for items that are not a U, so the copy keeps this
				// array's length with nulls in those slots.
				tmp[i] = this.GetAt(i) as U;
			}
			
			otArray<U> retArray = new otArray<U>(tmp, Length());
			tmp = null;
			return retArray;
		}
		
		public otMutableArray<U> CopyToMutableArray<U>() where U : class, IObject
		{
			otMutableArray<U> retArray = new otMutableArray<U>();
			
			for(int i = 0; i < this.Length(); i++)
			{
				// Append skips nulls, so items that are not a U are dropped and the result can be
				// shorter than this array.
				retArray.Append(this.GetAt(i) as U);
			}
			
			return retArray;
		}
		
		public static otArray<U> CreateArrayFromObject<U>(U obj) where U : otObject
		{
			otArray<U> retArray = new otArray<U>();
			
			if(obj != null)
			{
				retArray.mObjects.Add(obj);
			}
			
			return retArray;
		}
		
		public virtual int Length()
		{
			return mObjects.Count;
		}
		
		public virtual T GetAt(long index)
		{
			return _getAt(index);
		}
		
		protected virtual T _getAt(long index)
		{
			int i = (int)index;
			// The test uses the long index, so a value beyond int range still throws; the int cast
			// only feeds the exception.
			if(index < 0L || index >= Length())
			{
				throw new otArrayIndexOutOfBoundsException<T>(this, i);
			}
			
			return mObjects[i];
		}
		
		public virtual void SetAt(long index, T value)
		{
			// There is no bounds check here; an out-of-range index reaches the List indexer, which
			// throws its own exception.
			this.mObjects[(int)index] = value;
		}
		
		public virtual int GetIndexOfInstance(T _object)
		{
			int nCount = Length();
			for(int i = 0; i < nCount; i++)
			{
				// This compares references, so an equal but distinct object gives -1.
				if(GetAt(i) == _object)
				{
					return i;
				}	
			}
			
			return -1;
		}
		
		public virtual T GetFirst()
		{
			return GetAt(0);
		}
		
		public virtual T GetLast()
		{
			// On an empty array this asks for index -1 and throws.
			return GetAt(Length() - 1);
		}
		
		/// <summary>
		/// Takes an array and turns it into a string with each object from the array separated by the delimiter.
		/// </summary>
		/// <param name="delimiter"></param>
		/// <returns>A string containing all the objects from the array separated by the delimiter passed.</returns>
		public virtual otString Implode(char delimiter)
		{
			otMutableString retString = otMutableString.CreateMutableString(256);
			int count = Length();
			for(int i = 0; i < count; i++)
			{
				// The delimiter is added only once text has been built, so an item that yields an
				// empty string gets no delimiter after it. For example, items "", "a" and "b" with
				// ',' give "a,b".
				if(retString.Length() > 0)
				{
					retString.Append(delimiter);
				}
				retString.Append((string)this.GetAt(i).ToOTString(), -1);
			}
			
			return retString.ToOTString();
		}
		
		/// <summary>
		/// Takes an array and turns it into a string with each object from the array separated by the delimiter.
		/// </summary>
		/// <param name="delimiter"></param>
		/// <returns>A string containing all the objects from the array separated by the delimiter passed.</returns>
		public virtual otString Implode(String delimiter)
		{
			new otAutoReleasePool();
			
			otMutableString retString = otMutableString.CreateMutableString(256);
			int count = Length();
			for(int i = 0; i < count; i++)
			{
				if(retString.Length() > 0)
				{
					retString.Append(delimiter, -1);
				}
				retString.Append((string)this.GetAt(i).ToOTString(), -1);
			}
			
			return retString.ToOTString();
		}
		
		public override otString ToOTString()
		{
			// Three items a, b and c give "a, b, c".
			return Implode(", ");
		}
		
		public virtual bool ContainsInstance(T instance)
		{
			bool retVal = false;
			if(this.mObjects != null)
			{
				for(int i = 0; i < Length(); i++)
				{
					if(_getAt(i) == instance)
					{
						retVal = true;
						break;
					}
				}
			}
			
			return retVal;
		}
		
		public virtual int GetIndexOfObject(T obj)
		{
			int retVal = -1;
			if(this.mObjects != null)
			{
				for(int i = 0; i < Length(); i++)
				{
					// IsEqual is called on the stored item with obj as the argument.
					if(_getAt(i).IsEqual(obj))
					{
						retVal = i;
						break;
					}
				}
			}

			return retVal;
		}
		
		public virtual bool ContainsObject(T obj)
		{
			bool retVal = false;
			if(this.mObjects != null)
			{
				for(int i = 0; i < Length(); i++)
				{
					if(_getAt(i).IsEqual(obj))
					{
						retVal = true;
						break;
					}
				}
			}

			return retVal;

		}
		
		public virtual IJsonValue ToJsonValue()
		{
			IJsonArray retVal = otJsonUtility.CreateArray();
			int len = Length();
			for(int i = 0; i < len; i++)
			{
				// Items that are not IJsonSerializable are skipped, so the JSON array can hold
				// fewer values than Length().
				IJsonSerializable jObj = mObjects[i] as IJsonSerializable;
				if(jObj != null)
				{
					retVal.AddValue(jObj.ToJsonValue());
				}
			}
			
			return retVal;
		}
		
		public virtual T[] RawData()
		{
			// List.ToArray returns a new array, so writes to it do not reach mObjects.
			return this.mObjects.ToArray();
		}
		
		internal IArrayList<T> ToList()
		{
			return otObjectFactory.CreateList<T>(RawData(), Length());
		}
	}
}
