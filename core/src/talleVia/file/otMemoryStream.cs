using System;
using core.deprecated.dortaRia.common;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.text;

namespace core.talleVia.file
{
	/// <summary>  
	/// A read-only stream over a byte array held in memory.
	/// </summary>
	internal class otMemoryStream:otObject,IReadStream
	{
		private int mPointer;
		private int mStreamLength;
		private byte[] mStream;

		void convHelper ()
		{
		}

		/// <summary>  
		/// Creates a stream over the UTF-8 encoded bytes of the passed string.
		/// </summary>
		/// <param name="stream"> the text to stream. 
		/// </param>
		public otMemoryStream(IString stream)
		{
			mPointer = 0;
			if (stream != null)
			{
				// Converts the string to chars and sizes the buffer by the exact UTF-8 byte count
				// before encoding.
				var chars = otEncoding.GetChars(stream.ToPlatformString());
				mStreamLength = otEncoding.Utf8().GetByteCount(chars);
				mStream = new byte[mStreamLength];
				otEncoding.Utf8().GetBytes(chars.RawData(), 0, chars.Length(), mStream, 0);
			}
			else
			{
				mStream = null;
				mStreamLength = 0;
			}
		}
		
		/// <summary> Creates a stream over the passed data.
		/// 
		/// </summary>
		/// <param name="bytes">data to stream.
		/// </param>
		/// <param name="noCopy">Whether memory should be referenced instead of copied.  If true, the data will not be copied
		/// and the stream will use the data in place.
		/// </param>
		public otMemoryStream(otByteArray bytes, bool noCopy):this(bytes.GetBytes(), bytes.Length(), noCopy)
		{
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="bytes">bytes.</param>
		/// <param name="length">Length.</param>
		/// <param name="noCopy">If set to <c>true</c> no copy.</param>
		public otMemoryStream(Byte[] bytes, Int32 length, Boolean noCopy)
		{
			mPointer = 0;
			// length may be smaller than the array, and only that many bytes are exposed.
			mStreamLength = length; 

			if (noCopy)
			{
				// The caller's array is shared, so later changes to it show through this stream.
				mStream = bytes; 
			}
			else
			{
				mStream = new byte[length];
				Array.Copy(bytes, 0, mStream, 0, length);
			}
		}
		
		
		public virtual bool OpenReadonly()
		{
			return true;
		}
		
		public virtual bool Close()
		{
			return true;
		}
		
		public virtual bool IsOpen()
		{
			return true;
		}
		
		//Read is limited to the amount of length of storage you have. An otMemoryStream is a
		//readonly stream.
		public virtual System.Int32 Read(byte[] data, System.Int32 lengthToRead)
		{
			return Read(data, 0, lengthToRead);
		}
		
		public virtual System.Int32 Read(byte[] data, System.Int32 startIndex, System.Int32 lengthToRead)
		{
			var numReadBytes = 0;
			// At or past the end, or when Seek moved before 0, nothing is copied and 0 is
			// returned. In the negative case, a positive count still lets Array.Copy throw.
			if (mPointer < mStreamLength)
			{
				var bytes2BeRead = mStreamLength - mPointer;
				if (bytes2BeRead > lengthToRead)
					bytes2BeRead = lengthToRead;

				Array.Copy(mStream, this.mPointer, data, startIndex, 
					bytes2BeRead);

				numReadBytes += bytes2BeRead;
			}
			mPointer += numReadBytes;
			return numReadBytes;
		}
		
		/// <summary>
		/// No bounds are enforced. Seek_End moves back by bytes from the length, and an unknown
		/// direction is ignored.
		/// </summary>
		public virtual void Seek(int bytes, otEnum.SeekDir seekDirection)
		{
			if (seekDirection == otEnum.SeekDir.Seek_Set)
			{
				mPointer = bytes;
			}
			else if (seekDirection == otEnum.SeekDir.Seek_Cur)
			{
				mPointer += bytes;
			}
			else if (seekDirection == otEnum.SeekDir.Seek_End)
			{
				mPointer = mStreamLength - bytes;
			}
		}
		
		/// <summary> Returns the pointer position.</summary>
		public virtual int Tell()
		{
			return mPointer;
		}
		
		/// <summary> Returns the length of the stream.</summary>
		public virtual int Length()
		{
			return mStreamLength;
		}
	}
}
