using System;
using core.deprecated.dortaRia.common;
using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.types;

namespace core.talleVia.file
{
	
	/// <summary>Responsible for managing file I/O within ralvoLia. </summary>
	/// <remarks> 
	/// This class is an abstract for a platform specific implementation. 
	/// Do not attempt to create an instance of this class! It is not multi-thread safe! 
	/// </remarks> 

	internal abstract class otFile : otObject, IReadStream, IWriteStream, IDisposable
	{
		protected otObject mRetainedReferencingObject;  // for debugging
		protected bool mReadRalvoLiaBinaryHeader;
		protected bool mHasRalvoLiaBinaryHeader;  // whether the file is supposed to have a header from the - requires mReadRalvoLiaBinaryHeader to be true
		protected int mRalvoLiaBinaryHeaderVersion;  // only valid if mHasRalvoLiaBinaryHeader - 1 = the current version
		protected int mRalvoLiaBinaryHeaderSize;  // only valid if mHasRalvoLiaBinaryHeader - the size of the header - this is how far the real content starts beyond byte 0
		protected int mRalvoLiaBinaryHeaderFileType;  // only valid if mHasRalvoLiaBinaryHeader - see RALVOLIA_..._FILE constants
		protected bool mRalvoLiaBinaryHeaderIsEncrypted;  // only valid if mHasRalvoLiaBinaryHeader - whether this particular file is encrypted
		protected int mRalvoLiaBinaryHeaderEncryptionCBCChainSize;  // only valid if mRalvoLiaBinaryHeaderIsEncrypted
		protected int mRalvoLiaBinaryHeaderFinalEncryptionChunkPadding;  // only valid if mRalvoLiaBinaryHeaderIsEncrypted

		protected byte[] mFileData;
		protected int mFileDataIndex;
		protected int mFileDataLen;
		protected int mFileDataSize;
		protected int mMode;

		//deprecated - these are sort of copied from Java 
		internal const int RDONLY = 0;
		internal const int WRONLY = 1; //< this is not a simple bit flag! 
		internal const int RDWR = 2; //< this is not a simple bit flag! 
		internal const int APPEND = 8;
		internal const int CRDWR = 16;

		internal const int RDONLY_B = 3;
		internal const int WRONLY_B = 4; //< this is not a simple bit flag! 
		internal const int RDWR_B = 5; //< this is not a simple bit flag! 
		internal const int APPEND_B = 6;
		internal const int CRDWR_B = 7;

		#region RalvoLia Binary File Types
		internal const int RALVOLIA_UNKNOWN_FILE = 0;
		internal const int RALVOLIA_WORD_DICTIONARY_INDEX_FILE = 1;
		internal const int RALVOLIA_SEARCH_INDEX_FILE = 2;
		internal const int IMAGE_FILE = 3;
		#endregion RalvoLia Binary File Types

		/// <summary>
		/// Every header is written at this fixed size and zero-padded to it; the reader instead
		/// takes the size stored in the file, so changing this value affects new files only.
		/// </summary>
		public static int RalvoLiaBinaryHeaderSize()
		{
			return 256;
		}


		#region Factory Method
		/// <summary>
		/// Resolves the platform implementation from the container, so a concrete subclass must be
		/// registered there first or this call fails.
		/// </summary>
		public static otFile CreateInstance()
		{
			return IoC.Get<otFile> ();
		}


		public otFile()
		{
			mRetainedReferencingObject = null;

			mFileData = null;
			mFileDataIndex = 0;
			mFileDataLen = 0;
			mFileDataSize = 0;

			mReadRalvoLiaBinaryHeader = false;
			mHasRalvoLiaBinaryHeader = false;
			mRalvoLiaBinaryHeaderVersion = 0;
			mRalvoLiaBinaryHeaderSize = 0;
			mRalvoLiaBinaryHeaderFileType = 0;
			mRalvoLiaBinaryHeaderIsEncrypted = false;
			mRalvoLiaBinaryHeaderEncryptionCBCChainSize = 0;
			mRalvoLiaBinaryHeaderFinalEncryptionChunkPadding = 0;
		}

		public virtual int GetOpenMode()
		{
			return mMode;
		}
		#endregion Factory Method



		#region java.lang.Object Implementation
		public virtual void Dispose()
		{
			Close();
		}

		public virtual void SetRetainedReferencingObject(otObject obj)
		{
			if (mRetainedReferencingObject != obj)
			{
				mRetainedReferencingObject = null;
				mRetainedReferencingObject = obj;
			}

		}

		public virtual otObject GetRetainedReferencingObject()
		{
			return mRetainedReferencingObject;
		}
		#endregion java.lang.Object Implementation


		#region Abstract Method Section
		/// <summary> Opens the file connection with mode as described by the constants above. </summary>
		public abstract int Open (int mode);
		public abstract int Open (IStorageFile file, int mode);
		public abstract int Open ();
		public abstract void SetFileReference (IStorageFile file);
		public abstract IStorageFile GetFileReference ();
		/// <summary>
		///  The program will attempt to read max lengthToRead bytes.
		///  Returns the bytes read.
		///  </summary> 
		public abstract int Read (byte[] tableData, int lengthToRead);
		/// <summary> Reads a specific portion, IF THE PLATFORM IMPLEMENTATION SUPPORTS THIS METHOD. 
		/// </summary> 

		public abstract int Read (byte[] data, int startIndex, int lengthToRead);
		/// <summary> The program will attempt to write max lengthToWrite bytes. 
		/// Returns the bytes actually write.
		/// </summary> 
		public abstract int Write (byte[] tableData, int lengthToWrite);
		/// <summary> The program will attempt to write max lengthToWrite bytes starting at a specific offset.
		///  Returns the bytes actually write.
		/// </summary> 

		public abstract int Write (byte[] data, int length, int atOffset);
		/// <summary> Writes without destroying the rest of the file. Note that FileLength does not change 
		/// with the write! But FileLength will reflect the last byte if the write goes out of bounds. 
		/// </summary> 

		public abstract int otWriteModify (int offset, byte[] tableData, int lengthToWrite);
		/// <summary> Returns the byte offset where the cr is currently pointed to. Tell and Seek each work to contain their bytes within ralvoLiaBinaryHeader offsets. </summary> 
		/// <seealso cref="Seek"/> 
		public abstract int Tell ();

		/// <summary> Seeks some bytes from one of the modes specified by the constants above - the cr pos will preserve 
		/// the ralvoLiaBinaryHeader offsets. 
		/// </summary>
		public abstract void Seek (int bytes, otEnum.SeekDir direction);
		/// <summary> Returns the length of the file contents beyond the ralvoLiaBinaryHeader. </summary> 
		/// <seealso cref="Length"/>. 
		public abstract int otFileLength ();
		/// <summary> Returns the length of everything in the file. </summary> 
		/// <seealso cref="otFileLength"/> 
		public abstract int Length ();

		/// <summary> Flushes output writes of buffered user data as well as buffered system data locally held pages. </summary> 
		public abstract void Flush ();

		/// <summary> Flushes output writes of buffered user data but keeps any buffered system data in the OT cache. </summary> 

		public abstract void otFlush ();
		/// <summary> Opens readonly. Pretty much equivalent to Open(RDONLY). </summary> 

		public abstract bool OpenReadonly();
		/// <summary> Closes </summary> 

		public abstract bool Close();
		/// <summary> Whether file is open or not. </summary> 

		public abstract bool IsOpen();
		/// <summary> Opens WriteOnly. Opens with WRONLY. </summary> 

		public abstract bool OpenWriteOnly();
		#endregion Abstract Method Section

		#region Utility

		/// <summary>
		/// Empty on purpose, with no callers in this class.
		/// </summary>
		void convHelper ()
		{
		}
		#endregion Utility


		#region Helper Functions
		public virtual int otWriteStringAsUTF8(otString str)
		{
			return (str == null) ? 0 : otWriteStringAsUTF8(
				str.ToPlatformString());
		}

		public virtual int otWriteStringAsUTF8(System.String str)
		{
			var data = new otByteArray(str);

			var written = Write(data.GetBytes(), data.Length());
			data = null;
			return written;
		}

		/// <summary> Seeks past the file header and reads the file contents in 512 byte chunks,
		///  appending each byte to str as a character.
		/// </summary>
		public virtual void otReadStringAsRawBytes(otMutableString str)
		{
			// An empty body returns before the file is opened, so str is left unchanged.
			if (otFileLength() == 0)
			{
				return;
			}

			// A file that is already open stays open afterwards; only a file opened here is closed
			// again.
			var openedByMyself = IsOpen(); 
			if (! openedByMyself)
			{
				Open(otFile.RDONLY); 
			}

			// Reads the header first if it has not been read yet, so the position starts at the
			// content; a file with no header starts at byte 0.
			SeekToEndOfRalvoLiaBinaryHeader (); 

			var totalBytesWritten = 0;
			var lengthRead = 0;

			var data = new byte[512];

			while ((lengthRead = Read(data,512)) > 0)
			{
				totalBytesWritten = 0;
				while (totalBytesWritten < lengthRead)
				{
					// Each byte becomes one char with the same value (0..255) and no decoding, so
					// multi-byte UTF-8 turns into several chars.
					str.Append((char) data[totalBytesWritten]); 
					++totalBytesWritten; 

				}
			}
			data = null;
			if (!openedByMyself)
			{
				Close(); 
			}
		}


		public virtual void otReadStringAsHex(otMutableString str)
		{
			if (otFileLength() == 0)
			{
				return;
			}

			var openedByMyself = IsOpen(); 
			if (! openedByMyself)
			{
				Open(RDONLY); 
			}

			SeekToEndOfRalvoLiaBinaryHeader (); 

			var totalBytesWritten = 0;
			var lengthRead = 0;

			var data = new byte[512];

			while ((lengthRead = Read(data,512)) > 0)
			{
				totalBytesWritten = 0;
				while (totalBytesWritten < lengthRead)
				{
					// Appends each byte in hex through AppendIntInHex with false as its second
					// argument; the format is decided by that method.
					str.AppendIntInHex(
						data[totalBytesWritten], false); 
					++totalBytesWritten; 

				}
			}
			data = null;
			if (!openedByMyself)
			{
				Close(); 
			}
		}


		/// <summary> Seeks past the file header, reads the file contents in 512 byte chunks
		/// and appends them to str Base64 encoded.
		/// </summary>
		public virtual void otReadStringAsBase64(otMutableString str)
		{
			if (otFileLength() == 0)
			{
				return;
			}

			var openedByMyself = IsOpen(); 
			if (! openedByMyself)
			{
				Open(RDONLY); 
			}

			SeekToEndOfRalvoLiaBinaryHeader (); 

			var totalBytesWritten = 0;
			var lengthRead = 0;

			var data = new byte[512];

			// The standard Base64 alphabet in which index 0 is 'A' and index 63 is '/'.
			char[] idxchars = {
				'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 
				'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 
				'W', 'X', 'Y', 'Z', 'a', 'b', 'c', 'd', 'e', 'f', 'g', 
				'h', 'i', 'j', 'k', 'l', 'm', 'n', 'o', 'p', 'q', 'r', 
				's', 't', 'u', 'v', 'w', 'x', 'y', 'z', '0', '1', '2', 
				'3', '4', '5', '6', '7', '8', '9', '+', '/'
			};
			byte dataInt = 0;
			Char c = '\0';
			var length = 0;
			var outLength = 0;
			// Holds up to three input bytes; length counts how many are held and carries over
			// across 512-byte reads, so a group may span two chunks.
			var buffer = new char[3];
			var idx = new char[4];

			while ((lengthRead = Read(data,512)) > 0)
			{
				totalBytesWritten = 0;

				while (lengthRead-- != 0)
				{

					dataInt = data[totalBytesWritten++]; 
					buffer[length++] = (char) dataInt; 
					if (3 == length)
					{
						// Three bytes split into four 6-bit indexes. For example "Man" (77, 97,
						// 110) gives 19, 22, 5, 46, which is "TWFu".
						idx[0] = (char) ((buffer[0] & 0xFC) >>
							2); 
						idx[1] = (char) (((buffer[0] & 0x03) << 4) +
							((buffer[1] & 0xF0) >> 4)); 
						idx[2] = (char) (((buffer[1] & 0x0F) << 2) +
							((buffer[2] & 0xC0) >> 6)); 
						idx[3] = (char) (buffer[2] & 0x3F); 

						length = 0; 

						for (var count = 0; count < 4; ++count)
						{
							c = idxchars[idx[count]]; 
							str.Append(c);
						}//< for loop counting with count


						length = 0; //< reinitialize length!!!
					}//< if 3 == length
				}//< while elements read 
			}//< while reading


			// One or two bytes are left over. They are padded with zeros, outLength + 1 characters
			// are emitted and '=' fills the rest to four. For example, a single 'M' gives "TQ==".
			if (length > 0)
			{
				outLength = length; 
				for (var index1 = outLength;index1 < 3;++index1)
				{
					buffer[index1] = '\0'; 
				}
				idx[0] = (Char) ((buffer[0] & 0xFC) >>
					2); 
				idx[1] = (Char) (((buffer[0] & 0x03) << 4) +
					((buffer[1] & 0xF0) >> 4)); 
				idx[2] = (Char) (((buffer[1] & 0x0F) << 2) +
					((buffer[2] & 0xC0) >> 6)); 

				for (var index2 = 0; index2 < (outLength + 1)  ; ++index2)
				{
					c = idxchars[idx[index2]]; 
					str.Append(c); 
				}
				while (outLength++ < 3)
				{
					str.Append('=');
				}
			}


			buffer = null;
			idx = null;

			data = null;
			if (! openedByMyself)
			{
				Close(); 
			}

			return;
		}

		public virtual otByteArray FileContents()
		{
			// The flag is true when the file was closed on entry, so it means "opened here", which
			// is the reverse of the sense used in the helpers above.
			var openedByMyself = !IsOpen();
			if (openedByMyself)
			{
				Open(RDONLY);
			}

			otByteArray bytes = null;
			// otFileLength excludes the header, so the read starts just past the header.
			SeekToEndOfRalvoLiaBinaryHeader ();
			var length = otFileLength();
			if (length > 0)
			{
				bytes = new otByteArray(length);
				var bytesRead = Read(bytes.GetBytes(), length);
				// Trims the array to what was actually read when Read returns fewer bytes than
				// requested.
				bytes.SetLength(bytesRead);
			}

			if (openedByMyself)
			{
				Close();
			}

			return bytes;
		}

		public virtual otMutableString FileContentsAsUTF8()
		{
			// The +1 leaves capacity for a terminator beyond the content length.
			var str = otMutableString.CreateMutableString(otFileLength() + 1);

			var openedByMyself = false; 
			if (! IsOpen())
			{
				openedByMyself = true; 
				Open(RDONLY); 
			}

			SeekToEndOfRalvoLiaBinaryHeader (); 

			// Decoding stops at the first char equal to 0. That covers both end of data and a real
			// NUL byte in the content.
			for (var curChar = NextCharAsUTF8();
				curChar != 0; 
				curChar = NextCharAsUTF8())
			{
				str.Append(curChar);
			} //< for each character 

			if (openedByMyself)
			{
				Close(); 
			}

			return str;
		}

		/// <summary>
		/// Decodes one UTF-8 sequence through NextByte. Continuation bytes are masked without being
		/// checked, and any result above 0xFFFF is cut down to 16 bits by the char cast. A byte
		/// that fits no pattern gives '\0'.
		/// </summary>
		public virtual Char NextCharAsUTF8()
		{
			var CurrentByte = NextByte();
			Char outChar = '\0';
			if ((CurrentByte & 0x80) == 0)
			{
				outChar = (Char)CurrentByte;
			}
			else if ((CurrentByte & 0xE0) == 0xC0)
			{
				var nextByte = NextByte();
				outChar = (Char) ((CurrentByte & 0x1F) << 6 |
					nextByte & 0x3F);
			}
			else if ((CurrentByte & 0xF0) == 0xE0)
			{
				var Byte2 = NextByte();
				var Byte3 = NextByte();
				outChar = (Char) ((CurrentByte & 0x0F) << 12 |
					(Byte2 & 0x3F) << 6 |
					Byte3 & 0x3F);
			}
			else if ((CurrentByte & 0xF8) == 0xF0)
			{
				var Byte2 = NextByte();
				var Byte3 = NextByte();
				var Byte4 = NextByte();
				// Four-byte sequences overflow char, so characters outside the BMP come out
				// truncated rather than as surrogate pairs.
				outChar = (char) ((CurrentByte & 0x07) << 18 |
					(Byte2 & 0x3F) << 12 |
					(Byte3 & 0x3F) << 6 |
					Byte4 & 0x3F);
			}
			else if ((CurrentByte & 0xFC) == 0xF8)
			{
				var Byte2 = NextByte();
				var Byte3 = NextByte();
				var Byte4 = NextByte();
				var byte5 = NextByte();
				outChar = (char) ((CurrentByte & 0x03) << 24 |
					(Byte2 & 0x3F) << 18 |
					(Byte3 & 0x3F) << 12 |
					(Byte4 & 0x3F) << 6 |
					byte5 & 0x3F);
			}
			else if ((CurrentByte & 0xFE) == 0xFC)
			{
				var Byte2 = NextByte();
				var Byte3 = NextByte();
				var Byte4 = NextByte();
				var byte5 = NextByte();
				var byte6 = NextByte();
				outChar = (char) ((CurrentByte & 0x01) << 30 |
					(Byte2 & 0x3F) << 24 |
					(Byte3 & 0x3F) << 18 |
					(Byte4 & 0x3F) << 12 |
					(byte5 & 0x3F) << 6 |
					byte6 & 0x3F);
			}
			
			return outChar;
		}

		public virtual Byte NextByte()
		{
			var firstTime = false;

			// A 41024-byte buffer is created lazily on first use, and it is never reset by Seek.
			// Bytes already buffered therefore continue to be returned after a repositioning.
			if (mFileData == null)
			{
				mFileDataSize = 41024;
				mFileData = new byte[mFileDataSize];
				mFileDataIndex = 0;
				mFileDataLen = 0;
				firstTime = true;
			}

			// On the first call, or when the buffer is used up, a new block is read and the index
			// restarts at 0. Otherwise the index moves forward by one.
			if (mFileDataIndex + 1 >= mFileDataLen || firstTime)
			{
				mFileDataLen = Read(mFileData,mFileDataSize);
				if (mFileDataLen <= 0)
				{
					// End of data or a read error returns 0. Callers cannot tell this from a real
					// zero byte.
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


		public virtual int Read(otByteArray data)
		{
			// Reads up to the array's capacity (Size) and then sets its logical Length to the
			// number of bytes actually read.
			var lengthRead = Read(
				data.GetBytes(), 0, 
				data.Size()); 
			data.SetLength(lengthRead);
			return lengthRead;
		}

		public virtual int Write(otByteArray data)
		{
			return Write(
				data.GetBytes(), 
				data.Length());
		}





		/// <summary> Creates file header of length defined by ralvoLiaBinaryHeaderSize for fileType. </summary>
		/// <param name="fileType">one of the constants RALVOLIA_WORD_DICTIONARY_INDEX_FILE or RALVOLIA_SEARCH_INDEX_FILE.</param>
		public virtual void WriteRalvoLiaBinaryFileHeader(int fileType)
		{
			WriteRalvoLiaBinaryFileHeader(fileType, false, 0, 0);
		}
			
		public virtual void WriteRalvoLiaBinaryFileHeader(int fileType, bool isEncrypted, int encryptionCBCChainSize, int finalEncryptionChunkPadding)
		{
			var ralvoLiaBinaryHeaderSize = RalvoLiaBinaryHeaderSize();
			var data = new byte[ralvoLiaBinaryHeaderSize];
			var buildr = new otByteBuilder();

			buildr.Initialize(data);
			// An 8-byte signature. ReadRalvoLiaBinaryHeader must compare against these exact values
			// in the same order.
			buildr.PutNextByte((byte)174);
			buildr.PutNextByte(30);
			buildr.PutNextByte(71);
			buildr.PutNextByte((byte)219);
			buildr.PutNextByte((byte)254);
			buildr.PutNextByte((byte)147);
			buildr.PutNextByte((byte)175);
			buildr.PutNextByte(19);
			/* version */
			buildr.PutNextByte(1); 
			// The size is stored as a 16-bit value, so a header of 65536 bytes or more cannot be
			// recorded.
			buildr.PutNextInt16_Arm(ralvoLiaBinaryHeaderSize); 
			/* file type */
			buildr.PutNextInt16_Arm(fileType);

			/* specific to this version number - optional for header versions beyond 1 */
			buildr.PutNextByteAsBool(isEncrypted); 
			buildr.PutNextInt16_Arm(encryptionCBCChainSize); 
			buildr.PutNextInt16_Arm(finalEncryptionChunkPadding); 

			// Zero-fills up to the full header size, so the content always begins at byte 256.
			while (buildr.Index() < ralvoLiaBinaryHeaderSize)
			{
				buildr.PutNextByte(0);
			}

			// The header always overwrites the start of the file, whatever the current position.
			Seek(0, otEnum.SeekDir.Seek_Set);

			var bytesWritten = Write(data,ralvoLiaBinaryHeaderSize);
			if (bytesWritten != ralvoLiaBinaryHeaderSize)
			{
				// A short write is only logged. The caller is left with a truncated header and no
				// error.
				otLogger.Instance ().LogWarning (otStringExtensions.PrintF ("Tried to write file header length %i and actually wrote %i",ralvoLiaBinaryHeaderSize,bytesWritten));
			}
			data = null;
			buildr = null;
			mReadRalvoLiaBinaryHeader = false;
		}


		public virtual Boolean HasRalvoLiaBinaryHeader()
		{
			if (!mReadRalvoLiaBinaryHeader)
			{
				ReadRalvoLiaBinaryHeader();
			}
			return mHasRalvoLiaBinaryHeader;
		}

		/// <summary> Reads the ralvoLiaBinaryHeader and returns whether the file has one. </summary>
		public virtual Boolean ReadRalvoLiaBinaryHeader()
		{
			var openedByMyself = false; 
			if (! IsOpen())
			{
				openedByMyself= true; 
				Open(RDONLY); 
			}

			// The checks compare the bytes as unsigned values (0..255), which matches the
			// signature written above.
			var ralvoLiaBinaryHeaderPrefix = new byte[8];
			Seek(0, otEnum.SeekDir.Seek_Set);
			var numBytesRead = Read(ralvoLiaBinaryHeaderPrefix,8);

			// All fields are reset before parsing, so a failed or repeated read never leaves stale
			// values behind.
			mHasRalvoLiaBinaryHeader = false;
			mRalvoLiaBinaryHeaderVersion = 0;
			mRalvoLiaBinaryHeaderSize = 0;
			mRalvoLiaBinaryHeaderFileType = 0;
			mRalvoLiaBinaryHeaderIsEncrypted = false;
			mRalvoLiaBinaryHeaderEncryptionCBCChainSize = 0;
			mRalvoLiaBinaryHeaderFinalEncryptionChunkPadding = 0;

			// A file shorter than 8 bytes, or with a different prefix, is treated as having no
			// header. Its header size stays 0.
			if (numBytesRead == 8 &&
				ralvoLiaBinaryHeaderPrefix[0] == 174 &&
				ralvoLiaBinaryHeaderPrefix[1] == 30 &&
				ralvoLiaBinaryHeaderPrefix[2] == 71 &&
				ralvoLiaBinaryHeaderPrefix[3] == 219 &&
				ralvoLiaBinaryHeaderPrefix[4] == 254 &&
				ralvoLiaBinaryHeaderPrefix[5] == 147 &&
				ralvoLiaBinaryHeaderPrefix[6] == 175 &&
				ralvoLiaBinaryHeaderPrefix[7] == 19)
			{
				mHasRalvoLiaBinaryHeader = true;
			}
			ralvoLiaBinaryHeaderPrefix = null;
			ralvoLiaBinaryHeaderPrefix = null;

			if (mHasRalvoLiaBinaryHeader)
			{
				var ralvoLiaBinaryHeaderCommon = new byte[3];
				numBytesRead = Read(ralvoLiaBinaryHeaderCommon,3);

				if (numBytesRead == 3)
				{
					var parsr = new otByteParser();
					parsr.Initialize(ralvoLiaBinaryHeaderCommon);
					mRalvoLiaBinaryHeaderVersion = parsr.NextByteAsInt();
					mRalvoLiaBinaryHeaderSize = parsr.NextInt16_FromArm();

					// Only version 1 fields are parsed. For any other version the file type and
					// encryption fields stay 0.
					if (mRalvoLiaBinaryHeaderVersion == 1)
					{
						var ralvoLiaBinaryHeaderSpecificToV1 = new byte[7];
						// The count of bytes read is not checked here, so a truncated header
						// parses the zeros left in the fresh array.
						Read(ralvoLiaBinaryHeaderSpecificToV1,7);
						parsr.Initialize(ralvoLiaBinaryHeaderSpecificToV1);
						mRalvoLiaBinaryHeaderFileType = parsr.NextInt16_FromArm(); 
						mRalvoLiaBinaryHeaderIsEncrypted = parsr.NextByteAsBool(); 
						mRalvoLiaBinaryHeaderEncryptionCBCChainSize = parsr.NextInt16_FromArm(); 
						mRalvoLiaBinaryHeaderFinalEncryptionChunkPadding = parsr.NextInt16_FromArm();
						ralvoLiaBinaryHeaderSpecificToV1 = null;
					}

					parsr = null;
				}
				else
				{
					mHasRalvoLiaBinaryHeader = false;
				}

				ralvoLiaBinaryHeaderCommon = null;
			}
			// Marked as read even when no header was found, so later queries use the cached result
			// and the file is not read again.
			mReadRalvoLiaBinaryHeader = true;

			// When the file was already open, the position is left after the bytes parsed here,
			// not at 0.
			if (openedByMyself)
			{
				Close(); 
			}

			return mHasRalvoLiaBinaryHeader;
		}

		public virtual int GetRalvoLiaBinaryHeaderSizeForThisFile()
		{
			if (!mReadRalvoLiaBinaryHeader)
			{
				ReadRalvoLiaBinaryHeader();
			}
			return mRalvoLiaBinaryHeaderSize;
		}

		public virtual void SeekToEndOfRalvoLiaBinaryHeader()
		{
			// Seeks to the size stored in the file rather than to RalvoLiaBinaryHeaderSize(), so
			// older or odd header sizes are respected.
			Seek(GetRalvoLiaBinaryHeaderSizeForThisFile(),otEnum.SeekDir.Seek_Set);
		}


		public virtual Boolean IsEncrypted()
		{
			if (!mReadRalvoLiaBinaryHeader)
			{
				ReadRalvoLiaBinaryHeader();
			}
			return mRalvoLiaBinaryHeaderIsEncrypted;
		}
		#endregion Helper Functions
	}
}
