/*
 * Boxes an int as an otObject, with implicit conversions to and from int?, ordering against other
 * otInt32 values, and a hash cached in the inherited mHashedValue. Constructors and mutators set
 * that cache to 0 so that GetHash recomputes it on its next use.
 */
using core.talleVia.prideDexs;
using core.talleVia.json;

using System.Diagnostics;

namespace core.talleVia.types
{
	[DebuggerDisplay("{mValue}")]
	class otInt32 : otObject, IInt32
	{
		int mValue = 0;

		public static implicit operator int?(otInt32 value)
		{
			// A null otInt32 converts to 0 rather than to null.
			return value != null ? value.GetValue() : 0;
		}
		public static implicit operator otInt32(int? value)
		{
			return value != null ? new otInt32(value.Value) : null;
		}

		private void convHelper()
		{
		}
		public static otInt32 otInt32WithInt32(int initval)
		{
			return new otInt32(initval);
		}

		public static long ComputeHashFromValue(int value)
		{
			return ComputeHashFromValue(value, 0);
		}
		public static long ComputeHashFromValue(int value, long initval)
		{
			int hashVal = value.GetHashCode();
			return hashVal ^ (initval * 397);
		}

		public otInt32()
		{ // init fvalue to 0
			mValue = 0;
			mHashedValue = 0;
		}
		public otInt32(int int32)
		{
			mValue = int32;
			mHashedValue = 0;
		}

		public otInt32(otMutableString int32Str)
		{
			mValue = int32Str.ToInt32();
			mHashedValue = 0;
		}
		public virtual int GetValue()
		{
			return mValue;
		}
		public virtual void SetValue(int value)
		{
			mValue = value;
			mHashedValue = 0;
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
		/// <summary>
		/// Returns the difference of the two values; any sortable that is not an otInt32 compares
		/// as equal (0).
		/// </summary>
		public override long CompareToObject(util.otSortable obj)
		{
			long retVal = 0;
			otInt32 other = obj as otInt32;
			if (other != null)
			{
				retVal = mValue - other.mValue;
			}
			return retVal;
		}
		public override otString ToOTString()
		{
			otMutableString retStr = otMutableString.CreateMutableString();
			retStr.AppendInt32(mValue);
			return retStr.ToOTString();
		}
		public override long GetHash()
		{
			return GetHash(0);
		}
		public override long GetHash(long initval)
		{
			long hashValue = 0;
			// Only unseeded hashes are read from or stored in the cache. A seeded call always
			// recomputes; e.g. seed 2 gives the value's hash code XOR 794.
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
		public virtual IJsonValue ToJsonValue()
		{
			// Serialised as a JSON string holding the decimal text, not as a number.
			return otJsonUtility.CreateString(this.ToOTString().ToPlatformString());
		}
	}
}
