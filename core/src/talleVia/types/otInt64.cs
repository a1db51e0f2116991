/*
 * Boxes a long as an otObject with nullable conversions, a cached hash, a boolean view where
 * non-zero means true, and strict comparison that throws when the other side is not an otInt64.
 * Static helpers pack two ints into one long and read them back, and build unique ids from time
 * plus a random value. The static Int64 class forwards the id generator to public callers.
 */
using core.talleVia.prideDexs;
using core.talleVia.util;
using core.talleVia.json;

using System;
using System.Diagnostics;

namespace core.talleVia.types
{
	[DebuggerDisplay("{mValue}")]
	class otInt64 : otObject, IInt64, IJsonSerializable
	{
		protected long mValue;

		public static readonly Random RandomGenerator = new Random();

		public static implicit operator long? (otInt64 value)
		{
			// Unlike otInt32 and otDouble, a null otInt64 converts to null.
			return value != null ? (long?)value.GetValue() : null;
		}
		public static implicit operator otInt64(long? value)
		{
			return value != null ? new otInt64(value.Value) : null;
		}

		long IInt64.GetValue()
		{
			return this.GetValue();
		}

		private void convHelper()
		{
		}

		public static long PackTwoInt32s(int highInt, int lowInt)
		{
			// The high int fills bits 32 to 63 and the low int is ORed into the bottom; e.g. (3,
			// 5) gives 3 * 2^32 + 5 = 12884901893.
			long retLong = ((long)highInt) << 32;
			retLong = retLong | (lowInt);
			return retLong;
		}
		public static int HighInt32FromPackedInt(long packedInt64)
		{
			// Keeps bits 32 to 62 and shifts them down, so the result is never negative;
			// 12884901893 gives 3.
			return (int)((0x000000007FFFFFFF) & ((0x7FFFFFFF00000000) & packedInt64) >> 32);
		}
		public static int LowInt32FromPackedInt(long packedInt64)
		{
			// Keeps only the low 31 bits; 12884901893 gives 5.
			return (int)(0x000000007FFFFFFF & packedInt64);
		}
		public static otInt64 Int64WithValue(long value)
		{
			return new otInt64(value);
		}
		public static long ComputeHashFromValue(long value)
		{
			return ComputeHashFromValue(value, 0);
		}
		public static long ComputeHashFromValue(long value, long initval)
		{
			int hashVal = value.GetHashCode();
			return hashVal ^ (initval * 397);
		}
		public static long MaxValue()
		{
			return long.MaxValue;
		}

		public otInt64()
		{ // init fvalue to 0
			mValue = 0;
			mHashedValue = 0;
		}
		public otInt64(long value)
		{
			mValue = value;
			mHashedValue = 0;
		}
		public otInt64(long value, bool useValueForHash)
		{
			mValue = value;
			mHashedValue = 0;
		}
		public otInt64(otMutableString int64Str)
		{
			mValue = otStringExtensions.ToINT64(int64Str);
			mHashedValue = 0;
		}
		public virtual long GetValue()
		{
			return mValue;
		}
		public virtual void SetValue(long value)
		{
			mValue = value;
			mHashedValue = 0;
		}
		public override otString ToOTString()
		{
			return otString.StringWithInteger(mValue);
		}
		public virtual void Increment()
		{
			mValue++;
			mHashedValue = 0;
		}
		public virtual void Decrement()
		{
			mValue--;
			mHashedValue = 0;
		}
		public override long GetHash()
		{
			return GetHash(0);
		}
		public override long GetHash(long initval)
		{
			long hashValue = 0;
			if ((initval == 0) && (mHashedValue != 0))
			{
				hashValue = mHashedValue;
			}
			else
			{
				hashValue = ComputeHashFromValue(mValue, initval);
				if ((initval == 0) && (mHashedValue == 0))
				{
					mHashedValue = hashValue;
				}
			}
			return hashValue;
		}
		public override bool IsEqual(otObject obj)
		{
			otInt64 other = obj as otInt64;
			if (other == null)
			{
				return false;
			}
			return other.GetValue() == GetValue();
		}
		public virtual void SetValueAsBool(bool value)
		{
			SetValue((value == true) ? 1 : 0);
		}
		public virtual bool GetValueAsBool()
		{
			return GetValue() != 0;
		}

		public static long GenerateUniqueId()
		{
			// The upper 32 bits hold whole seconds since the Unix epoch and the lower 32 bits a
			// non-negative value from the shared Random, so ids made in the same second differ
			// only in that random part.
			long timestamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
			int rand = RandomGenerator.Next();
			return ((0x00000000FFFFFFFF & timestamp) << 32 | (0x00000000FFFFFFFF & rand));
		}

		public override bool CanCompare(otSortable toObject, string attributeNameRef)
		{
			// Comparable only with another otInt64, and only when no attribute name is given.
			return (toObject is otInt64) && (attributeNameRef == null);
		}
		public override long CompareToObject(otSortable other)
		{
			return CompareToObject(other, null);
		}
		public override long CompareToObject(otSortable other, string attributeNameRef)
		{
			long nRetVal = 0;
			if (other == null)
			{
				throw new otIncomparableException(GetType().Name, null, null, attributeNameRef);
			}
			// see if we are talking about the same attribute.
			if (!CanCompare(other, attributeNameRef) || (!other.CanCompare(this, attributeNameRef)))
			{ // we will throw an exception and get outta here.
				otObject otherObject = other as otObject;
				throw new otIncomparableException(GetType().Name, otherObject.GetType().Name, null, attributeNameRef);
			}
			// Both sides have passed CanCompare, so this cast yields an otInt64; the result is the
			// signed difference of the two values.
			otInt64 int64 = other as otInt64;
			nRetVal = mValue - int64.mValue;
			return nRetVal;
		}

		public virtual IJsonValue ToJsonValue()
		{
			// Serialised as a JSON string holding the decimal text, not as a number.
			return otJsonUtility.CreateString(this.ToOTString().ToPlatformString());
		}
	}

	public static class Int64
	{
		public static long GenerateUniqueId()
		{
			return otInt64.GenerateUniqueId();
		}
	}
}
