/*
 * Boxes a double as an otObject and adds JSON number output, string formatting and a hash cached
 * in the inherited mHashedValue. Every mutator resets that cache to 0, so the next unseeded
 * GetHash recomputes it.
 */
using core.talleVia.prideDexs;
using core.talleVia.json;

using System.Diagnostics;

namespace core.talleVia.types
{
	[DebuggerDisplay("{mValue}")]
	class otDouble : otObject, IDouble
	{
		protected double mValue = 0.0;

		public static implicit operator double? (otDouble value)
		{
			// A null otDouble converts to 0.0, not to a null double?.
			return value != null ? value.GetValue() : 0.0;
		}
		public static implicit operator otDouble(double? value)
		{
			return value != null ? new otDouble(value.Value) : null;
		}
		private void convHelper()
		{
		}
		public static long ComputeHashFromValue(double value)
		{
			return ComputeHashFromValue(value, 0);
		}
		public static long ComputeHashFromValue(double value, long initval)
		{
			int hashVal = value.GetHashCode();
			// Mixes the seed in by multiplying it by 397 and XORing; a seed of 0 leaves the
			// double's own hash code unchanged.
			return hashVal ^ (initval * 397);
		}

		public otDouble()
		{ // init fvalue to 0
			mValue = 0.0;
		}
		public otDouble(double value)
		{
			mValue = value;
		}
		public otDouble(otMutableString doubleStr)
		{
			mValue = doubleStr.ToDouble();
		}
		public virtual double GetValue()
		{
			return mValue;
		}
		public virtual void SetValue(double value)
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
		public override otString ToOTString()
		{
			otMutableString retStr = otMutableString.CreateMutableString();
			retStr.AppendDouble(mValue);
			return retStr.ToOTString();
		}
		public override long GetHash()
		{
			return GetHash(0);
		}
		/// <summary>
		/// Only the unseeded hash is cached. A hash of 0 is never treated as cached, so it is
		/// recomputed each call; SetValue, Increment and Decrement clear the cache.
		/// </summary>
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

		public virtual IJsonValue ToJsonValue()
		{
			// Emitted as a JSON number, unlike otInt32 and otInt64, which emit their value as a
			// JSON string.
			return otJsonUtility.CreateNumber(this.mValue);
		}
	}
}
