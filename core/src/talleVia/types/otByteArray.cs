/*
 * A growable byte buffer that tracks its used length (mLength) separately from its allocated
 * capacity (mSize). Appends grow the capacity in steps of mGrowBy through Resize, but only when
 * the instance owns its buffer; an unowned, wrapped buffer never grows, and appends past its
 * capacity are dropped. It also converts between bytes and hex text or UTF-8 strings, and offers
 * Base64 encoding.
 */
using core.talleVia.prideDexs;
using System;
using System.Text;

namespace core.talleVia.types
{
	class otByteArray : otObject, IByteArray
	{
		protected byte[] mBytes;
		protected int mLength;
		protected int mSize;
		protected int mGrowBy;
		/// <summary>
		/// This is false when the caller handed the buffer in; Resize then refuses to reallocate.
		/// </summary>
		protected bool mOwnsBuffer;

		private void convHelper()
		{
		}
		// static methods
		public static otByteArray CreateFromHexString(otMutableString str)
		{
			// Each pair of characters becomes one byte, and an odd trailing character is ignored,
			// so a five-character string yields two bytes.
			int byteCount = str.Length() / 2;
			otByteArray ret = new otByteArray(byteCount);
			otMutableString hexDataStr = otMutableString.CreateMutableString();
			for (int i = 0; i < byteCount; ++i)
			{
				char c0 = str.CharAt(i * 2);
				char c1 = str.CharAt((i * 2) + 1);
				hexDataStr.Clear();
				hexDataStr.Append(c0);
				hexDataStr.Append(c1);

				byte newByte = (byte)hexDataStr.ToInt32_FromHex();
				ret.AppendByte(newByte);
			}
			hexDataStr = null;
			return ret;
		}

		public otByteArray()
		{ // default construction will set mOwnsBuffer;
			mBytes = null;
			mLength = 0;
			mOwnsBuffer = true;
			mSize = 0;
			mGrowBy = 256;
		}
		public otByteArray(int initialSize)
		{
			mSize = initialSize;
			mBytes = new byte[mSize];
			mOwnsBuffer = true;
			mLength = 0;
			mGrowBy = 256;
		}
		public otByteArray(int initialSize, int growBy)
		{
			mSize = initialSize;
			mBytes = new byte[mSize];
			mOwnsBuffer = true;
			mLength = 0;
			mGrowBy = growBy;
		}
		/// <summary>
		/// Wraps rawBytes without copying and treats all size bytes as used.
		/// </summary>
		public otByteArray(byte[] rawBytes, int size, bool ownsBuffer)
		{
			mBytes = rawBytes;
			mOwnsBuffer = ownsBuffer;
			mSize = size;
			mLength = size;
			mGrowBy = 256;
		}
		/// <summary>
		/// Copies the first size bytes into a new buffer that this instance owns.
		/// </summary>
		public otByteArray(byte[] rawBytes, int size)
		{
			mSize = size;
			mBytes = new byte[size];
			Array.Copy(rawBytes, 0, mBytes, 0, size);
			mOwnsBuffer = true;
			mLength = mSize;
			mGrowBy = 256;
		}
		public otByteArray(otString dataAsString) : this((dataAsString != null) ? dataAsString.ToPlatformString() : null) { }
		public otByteArray(otMutableString dataAsString) : this((dataAsString != null) ? dataAsString.ToPlatformString() : null) { }

		public otByteArray(String dataAsString)
		{
			// With a null string no field is set, which leaves mBytes null, mOwnsBuffer false and
			// mGrowBy 0.
			if (dataAsString != null)
			{
				mGrowBy = 256;
				mOwnsBuffer = true;
				mBytes = Encoding.UTF8.GetBytes(dataAsString);
				mSize = mLength = mBytes.Length;
			}
		}

		public virtual otByteArray Compress()
		{ // ios only.
			return null;
		}
		public virtual otByteArray Decompress()
		{ // ios only.
			return null;
		}

		public virtual void Reset()
		{ // don't call this on an array object which doesn't own it's memory buffer!
			mLength = 0;
		}
		public virtual byte[] GetBytes()
		{
			return mBytes;
		}

		public virtual byte GetByteAtIndex(int index)
		{
			// This checks against the capacity mSize, so unused capacity bytes can be read;
			// indexes at or past mSize return 0.
			if (index < mSize)
			{
				return mBytes[index];
			}
			return 0;
		}
		public virtual void SetByteAtIndex(byte value, int index)
		{
			if (index < mSize)
			{
				mBytes[index] = value;
			}
		}
		public virtual void AppendByte(byte value)
		{
			bool success = true;
			if ((mLength + 1) > mSize)
			{ // resize it.
				success = Resize(mSize + mGrowBy);
			}
			// If Resize refused because the buffer is not owned, the byte is not appended.
			if (success)
			{
				mBytes[mLength] = value;
				++mLength;
			}
		}
		public virtual void AppendBytes(byte[] data, int offset, int length)
		{
			bool success = true;
			if ((mLength + length) > mSize)
			{ // resize it
				// Growth is rounded to whole mGrowBy steps; e.g. 300 bytes with mGrowBy 256 adds
				// (300 / 256 + 1) * 256 = 512.
				int growSize = ((length / mGrowBy) + 1) * mGrowBy;
				success = Resize(mSize + growSize);
			}
			if (success)
			{
				for (int i = offset; i < (offset + length); i++)
				{
					mBytes[mLength] = data[i];
					++mLength;
				}
			}
		}
		public virtual int Length()
		{
			return mLength;
		}
		public virtual void SetLength(int len)
		{
			mLength = len;
		}
		public virtual int Size()
		{
			return mSize;
		}
		public virtual bool Resize(int newLength)
		{
			bool returnVal = false;
			// This only grows. A size that is not larger, or an unowned buffer, returns false and
			// changes nothing. Only the used bytes are copied.
			if ((newLength > mSize) && mOwnsBuffer)
			{  // grow the size.
				byte[] newBytes = new byte[newLength];
				if (mBytes != null)
				{
					Array.Copy(mBytes, 0, newBytes, 0, mLength);
				}
				mBytes = null;
				mBytes = newBytes;

				mSize = newLength;
				returnVal = true;
			}
			return returnVal;
		}
		public virtual void SetNumBytesUsed(int newLength)
		{
			// Clamps to capacity, unlike SetLength, which stores any value.
			if (newLength > mSize)
			{
				mLength = mSize;
			}
			else
			{
				mLength = newLength;
			}
		}

		public virtual void SetBytes(byte[] rawBytes, int size, bool ownsBuffer)
		{
			if (mOwnsBuffer)
			{
				mBytes = null;
			}
			mOwnsBuffer = ownsBuffer;
			mBytes = rawBytes;
			mSize = size;
			// The adopted buffer starts with a used length of 0 even though it has size bytes of
			// capacity.
			mLength = 0;
		}
		#region Conversion Methods
		public virtual otString ToOTStringNoCopy()
		{
			return ToOTString();
		}
		public override otString ToOTString()
		{
			// Decodes only the used bytes as UTF-8; a null buffer gives an empty string.
			return (otString)((mBytes != null) ? Encoding.UTF8.GetString(mBytes, 0, mLength) : String.Empty);
		}
		public virtual otMutableString ToHexString()
		{
			otMutableString retVal = otMutableString.CreateMutableString();
			for (int i = 0; i < this.mLength; ++i)
			{
				int nextByte = (0xFF & this.mBytes[i]);
				retVal.AppendIntInHex(nextByte, false);
			}
			return retVal;
		}
		#endregion
		public virtual bool Equals(otByteArray other)
		{
			bool retBool = true;
			if (mLength == other.Length())
			{
				for (int i = 0; (i < mLength); ++i)
				{
					if (mBytes[i] != other.GetByteAtIndex(i))
					{
						retBool = false;
						break;
					}
				}
			}
			else
			{
				retBool = false;
			}
			return retBool;
		}
		public virtual void Clear(bool scrubMemory)
		{
			mLength = 0;
			if (scrubMemory)
			{ // zero it out.
				// Zeroes the whole capacity, not only the used bytes.
				for (int i = 0; i < mSize; ++i)
				{
					mBytes[i] = 0;
				}
			}
		}

		public static String CreateBase64EncodedString(byte[] bytes, int offset, int length)
		{
			return Convert.ToBase64String(bytes, offset, length);
		}
	}
}
