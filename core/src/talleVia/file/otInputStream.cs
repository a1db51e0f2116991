/*
 * Provides a base input stream whose only byte source is the virtual read(byte[], int, int), which
 * returns 0 here, so the stream reports no data until a subclass supplies bytes. readChars turns
 * those bytes into chars by encoding, NextByte keeps a 512-byte buffer so NextChar can decode
 * UTF-8 one character at a time, and ToOTString drains the stream through a stateful UTF-8
 * decoder. Bytes already in NextByte's buffer are not seen by a later direct read call. Seek, skip
 * and the open and close members do nothing, and Tell and Length throw.
 */
using System;
using core.deprecated.dortaRia.common;
using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.text;
using core.talleVia.types;

namespace core.talleVia.file
{
	/// <summary> A wrapper for various types of input streams.
	/// 
	/// 
	/// </summary>
	internal class otInputStream:otObject,IReadStream,IDisposable
	{
		/// <summary>
		/// Encoding codes checked by readChars; any other value passed to setEncoding makes
		/// readChars return 0.
		/// </summary>
		private const int ENCODING_UTF_8 = 1;
		private const int ENCODING_UCS_2 = 2;
		private const int ENCODING_RAW = 4;

		protected object mhHandle;
		protected otMutableString mLastErrorMessage;
		protected int mEncoding;
		protected int mFileDataIndex;
		protected int mFileDataLen;
		protected int mFileDataSize;
		/* The assumption is that a single InputStream instance will always be accessed
		by the same thread and on only one thread at a time! */
		protected byte[] mFileData;

		void convHelper ()
		{
		}
		
		public otInputStream()
		{
			mFileData = null;
			mFileDataLen = 0;
			mFileDataIndex = 0;
			mFileDataSize = 0;
			mhHandle = null;
			mLastErrorMessage = null;
			// Raw is the default, so each byte becomes one char with no decoding.
			mEncoding = ENCODING_RAW;
		}
		public virtual void  Dispose()
		{
			Close();
		}
		
		public virtual void  setEncoding(int encoding)
		{
			mEncoding = encoding;
		}
		
		public virtual int getEncoding()
		{
			return mEncoding;
		}
		
		public virtual int readChars(char[] pData, int dataOffset, int length)
		{
			return readChars(pData, dataOffset, length, mEncoding);
		}
		
		public virtual int readChars(char[] pData, int dataOffset, int length, int encoding)
		{
			if (encoding == ENCODING_RAW)
			{
				var dataBytes = new byte[length];
				var numRead = read(dataBytes, 0, length);
				for (var i = 0; i < length; i++)
				{
					// All length slots are filled, not just numRead; slots past numRead get the
					// zeros the new array starts with.
					pData[dataOffset + i] = (char) dataBytes[i];
				}
				dataBytes = null;
				return numRead;
			}
			if (encoding == ENCODING_UTF_8)
			{
				var dataBytes = new byte[length];
				var numRead = read(dataBytes, 0, length);
				// GetChars returns the number of chars it produced, which is the count returned
				// here.
				numRead = otEncoding.Utf8().GetChars(dataBytes, 0, 
					numRead, pData, dataOffset);
				dataBytes = null;
				return numRead;
			}
			if (encoding == ENCODING_UCS_2)
			{
				// Each UCS-2 char takes two bytes, so length chars need length * 2 bytes; counting
				// numRead / 2 drops an odd trailing byte, for example 7 bytes read give 3 chars.
				var dataBytes = new byte[length * 2];
				var numRead = read(dataBytes, 0, length * 2);
				var byteParser = new otByteParser();
				byteParser.Initialize(dataBytes);
				for (var count = 0; count < numRead / 2; ++count)
				{
					pData[dataOffset + count] = (char) byteParser.NextInt16_FromArm();
				}
				byteParser = null;
				dataBytes = null;
				return (numRead / 2);
			}
			return 0;
		}
		/// <summary> Reads the next UTF-8 encoded character.
		/// </summary>
		protected virtual char NextChar()
		{
			// At end of data NextByte gives 0, so NextChar returns '\0'.
			var CurrentByte = NextByte();
			char outChar = '\0';
			if ((CurrentByte & 0x80) == 0)
			{
				outChar = (char) CurrentByte;
			}
			else if ((CurrentByte & 0xE0) == 0xC0)
			{
				var nextByte = NextByte();
				outChar = (char) (((CurrentByte & 0x1F) << 6) | (nextByte & 0x3F));
			}
			else
			{
				// Any lead byte that matched neither test above, such as a continuation byte or a
				// four-byte lead, is read as a three-byte sequence.
				var Byte2 = NextByte();
				var Byte3 = NextByte();
				outChar = (char) (((CurrentByte & 0x0F) << 12) | ((Byte2 & 0x3F) << 6) | (Byte3 & 0x3F));
			}
			return outChar;
		}
		
		protected virtual byte NextByte()
		{
			if (mFileData == null)
			{
				mFileDataSize = 512;
				mFileData = new byte[mFileDataSize];
				// A length of -1 forces the first call through the refill branch.
				mFileDataLen = - 1;
			}
			// Refills once the index reaches the last byte held: with 512 bytes, calls return
			// indices 0 to 511, then the next call reads a new chunk and returns its index 0.
			if (mFileDataIndex + 1 >= mFileDataLen || mFileDataLen <= 0)
			{
				mFileDataLen = read(mFileData, 0, mFileDataSize);
				if (mFileDataLen <= 0)
				{
					// End of data and a real zero byte both come back as 0.
					return 0;
				}
				mFileDataIndex = 0;
			}
			else
			{
				++mFileDataIndex;
			}
			return mFileData[mFileDataIndex];
		}
		
		
		public virtual int read(byte[] pData, int dataOffset, int length)
		{
			// With no source here, every reader on this class sees end of data unless a subclass
			// overrides this.
			return 0;
		}

		
		public virtual int read(byte[] pData, int length)
		{
			return read(pData, 0, length);
		}
		
		public virtual otMutableString GetProperty(System.String propertyName)
		{
			return null;
		}
		
		public virtual void  skip(int length)
		{
		}
		
		public virtual otMutableString GetLastErrorMessage()
		{
			return mLastErrorMessage;
		}
		
		public override otString ToOTString()
		{
			var retStr = otMutableString.CreateMutableString();
			var decoder = System.Text.Encoding.UTF8.GetDecoder();
			var theBytes = new byte[512];
			// One extra slot leaves room for the '\0' written after a full chunk of decoded chars.
			char[] theData = new char[System.Text.Encoding.UTF8.GetMaxCharCount(512)+1];
			var noMoreData = false;
			while (!noMoreData)
			{
				var numBytesRead = this.read(theBytes, 0, 512);
				noMoreData = numBytesRead <= 0;
				// Passing true on the final empty call makes the decoder emit any bytes held back
				// from a multi-byte sequence split across two 512-byte chunks.
				var numCharsRead = decoder.GetChars(theBytes, 0, noMoreData ? 0 : numBytesRead, theData, 0, noMoreData);
				if (numCharsRead > 0)
				{
					theData[numCharsRead] = '\0';
					retStr.Append(theData, -1);
				}
			}
			theData =null ;
			// An empty stream gives null rather than an empty string.
			otString theRetStr = retStr.Length() > 0?retStr.ToOTString():null;
			retStr = null;
			return theRetStr;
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

		/// <summary>
		/// These IReadStream members forward to the lowercase read overloads, so overriding read
		/// changes both.
		/// </summary>
		public virtual Int32 Read(Byte[] data, Int32 lengthToRead)
		{
			return read(data, lengthToRead);
		}

		
		public virtual Int32 Read(Byte[] data, Int32 startIndex, Int32 lengthToRead)
		{
			return read(data, startIndex, lengthToRead);
		}
		
		public virtual void  Seek(System.Int32 bytes, otEnum.SeekDir seekDirection)
		{
		}
		
		/// <summary> Returns the byte pos.</summary>
		public virtual int Tell()
		{
			throw new otException("Operation not supported.");
		}
		/// <summary>Returns the length of this stream in bytes.</summary>
		public virtual int Length()
		{
			throw new otException("Operation not supported.");
		}
	}
}
