/*
 * Wraps another read stream and presents a file that may begin with a RalvoLia binary header and
 * may be encrypted block by block. The header is parsed lazily, the first time its size, the
 * length or a Set seek needs it. Its fields decide how ReadDataFromFile refills mFileReadData:
 * plain reads when the file is not encrypted, otherwise whole chain-sized blocks that are
 * decrypted and, for the last block, trimmed by the recorded padding. Read, Tell and Seek all work
 * on that decoded buffer plus mFileReadDataIndex. The constructor opens a closed stream and seeks
 * past the header.
 */
using core.talleVia.types;
using core.deprecated.dortaRia.common;
using core.talleVia.crypto;
using core.talleVia.exception;
using core.talleVia.prideDexs;

namespace core.talleVia.file
{
    //#################################################################
    //# CLASS otCryptoReadStream
    //#################################################################
    internal class otCryptoReadStream : otObject, IReadStream
    {
        #region FIELDS
        protected IReadStream mStream;
        protected AbstractSymmetricCrypto mEncryptor;

        /// <summary>
        /// Set once ReadRalvoLiaBinaryHeader has run. Until then ReadDataFromFile takes the raw
        /// path, which is how the header itself gets read.
        /// </summary>
        protected bool mReadRalvoLiaBinaryHeader;

        protected bool mHasRalvoLiaBinaryHeader;
        protected int mRalvoLiaBinaryHeaderVersion;
        protected int mRalvoLiaBinaryHeaderSize;
        protected int mRalvoLiaBinaryHeaderFileType;
        protected bool mRalvoLiaBinaryHeaderIsEncrypted;
        /// <summary>
        /// Size in bytes of each encrypted block. Seek aligns to it and ReadDataFromFile reads
        /// exactly one such block at a time. It is 0 when no version 1 header was found.
        /// </summary>
        protected int mRalvoLiaBinaryHeaderEncryptionCBCChainSize;
        /// <summary>
        /// Count of zero bytes appended to the last encrypted block. Length and the final
        /// ReadDataFromFile subtract it.
        /// </summary>
        protected int mRalvoLiaBinaryHeaderFinalEncryptionChunkPadding;

        protected otByteArray mFileReadRawBytes;
        /// <summary>
        /// Decoded bytes not yet fully handed out by Read. mFileReadDataIndex is the next one to
        /// hand out, so Tell subtracts only the unread remainder.
        /// </summary>
        protected otByteArray mFileReadData;
        protected int mFileReadDataIndex;

        protected bool mReadingWritingHeader;
        #endregion

        #region CONSTRUCTORS
        public otCryptoReadStream(IReadStream encryptedFile, otByteArray key)
            : this(encryptedFile, key, 0)
        {

        }

        public otCryptoReadStream(IReadStream encryptedFile, otByteArray key, int fileType)
        {
            mStream = encryptedFile;
            mFileReadRawBytes = null;
            mFileReadData = null;
            mFileReadDataIndex = 0;

            mReadingWritingHeader = false;

            // Holds only until ReadRalvoLiaBinaryHeader runs, which resets it to 0 and sets it
            // again only from a version 1 header.
            mRalvoLiaBinaryHeaderFileType = fileType;
            mEncryptor = AbstractSymmetricCrypto.CreateInstance(key, false);


            // Opening a closed stream and seeking to the header size parses the header through
            // GetRalvoLiaBinaryHeaderSizeForThisFile and leaves the position on the first data
            // byte. With no header that size is 0.
            if (!encryptedFile.IsOpen())
            {
                OpenReadonly();
                Seek(GetRalvoLiaBinaryHeaderSizeForThisFile(), otEnum.SeekDir.Seek_Set);
            }
        }
        #endregion

        #region Util
        private void convHelper()
        {
        }
        #endregion

        #region METHODS


        public virtual bool Close()
        {
            bool ret = mStream.Close();

            mFileReadDataIndex = 0;
            return ret;
        }

        public virtual bool IsOpen()
        {
            return mStream.IsOpen();
        }

        /** Reads a block of data from the start of the given buffer. */
        public virtual int Read(byte[] tableData, int lengthToRead)
        {
            return Read(tableData, 0, lengthToRead);
        }

        /// <summary>
        /// Copies buffered decoded bytes first, then refills through ReadDataFromFile until
        /// lengthToRead is met or a refill returns zero or less. The result is the count copied,
        /// which is short of the request at end of file.
        /// </summary>
        public virtual int Read(byte[] data, int startIndex, int lengthToRead)
        {
            int dataIndex = startIndex;
            bool notEnoughDataInFile = false;
            while ((lengthToRead > 0) && (!notEnoughDataInFile))
            {
                if (mFileReadData != null)
                {
                    byte[] decodedData = mFileReadData.GetBytes();
                    int decodedLength = mFileReadData.Length();
                    while ((lengthToRead > 0) && (mFileReadDataIndex < decodedLength))
                    {
                        data[dataIndex] = decodedData[mFileReadDataIndex];
                        lengthToRead--;
                        mFileReadDataIndex++;
                        dataIndex++;
                    }
                }

                if ((lengthToRead > 0) && (ReadDataFromFile(lengthToRead) <= 0))
                    notEnoughDataInFile = true;
            }

            return dataIndex - startIndex;
        }

        protected virtual int ReadDataFromFile(int lengthRequested)
        {
            int readFromFile = 0;

            mFileReadData = null;
            mFileReadDataIndex = 0;

            // Before the header is parsed, or for unencrypted files, the requested count is read
            // straight through with no decoding.
            if (!mReadRalvoLiaBinaryHeader || !mRalvoLiaBinaryHeaderIsEncrypted)
            {
                mFileReadData = new otByteArray(lengthRequested);
                mFileReadData.SetLength(readFromFile = mStream.Read(mFileReadData.GetBytes(), 0, mFileReadData.Size()));
            }
            else
            {
                int headerSize = GetRalvoLiaBinaryHeaderSizeForThisFile();
                // Bytes inside the header region are not decrypted, so the rest of the header is
                // read raw before block decryption starts.
                if (mStream.Tell() < (headerSize))
                {
                    mFileReadData = new otByteArray(headerSize - mStream.Tell());
                    mFileReadData.SetLength(readFromFile = mStream.Read(mFileReadData.GetBytes(), 0, mFileReadData.Size()));

                }
                else
                {
                    if (mFileReadRawBytes == null)
                        mFileReadRawBytes = new otByteArray(mRalvoLiaBinaryHeaderEncryptionCBCChainSize, mRalvoLiaBinaryHeaderEncryptionCBCChainSize);

                    mFileReadRawBytes.SetLength(readFromFile = mStream.Read(mFileReadRawBytes.GetBytes(), 0, mFileReadRawBytes.Size()));

                    if (readFromFile > 0)
                        mFileReadData = mEncryptor.decryptData(mFileReadRawBytes);

                    // On the last block the padding is removed from both the count and the decoded
                    // data. For example, a chain size of 1024 with padding 724 leaves 300 bytes
                    // from the final 1024-byte read.
                    if (mRalvoLiaBinaryHeaderIsEncrypted && (mStream.Tell() >= (mStream.Length() - mRalvoLiaBinaryHeaderFinalEncryptionChunkPadding)))
                    {
                        readFromFile -= mRalvoLiaBinaryHeaderFinalEncryptionChunkPadding;
                        if (readFromFile < -1)
                            readFromFile = -1;

                        if (mFileReadData != null)
                            mFileReadData.SetLength(readFromFile);
                    }
                }
            }

            return readFromFile;
        }


        /** Returns true if RalvoLia Binary Header was present, false if not */
        public virtual bool ReadRalvoLiaBinaryHeader()
        {
            mReadingWritingHeader = true;
            bool wasOpen = false;
            if (!IsOpen())
            {
                wasOpen = true;
                OpenReadonly();
            }

            byte[] magic = new byte[8];

            // This goes through this stream's own Read, which still takes the raw path because
            // mReadRalvoLiaBinaryHeader is false.
            int read = Read(magic, 8);

            // All header fields are cleared first, so a missing or short header leaves size 0, no
            // encryption and file type 0.
            mHasRalvoLiaBinaryHeader = false;
            mRalvoLiaBinaryHeaderVersion = 0;
            mRalvoLiaBinaryHeaderSize = 0;
            mRalvoLiaBinaryHeaderFileType = 0;
            mRalvoLiaBinaryHeaderIsEncrypted = false;
            mRalvoLiaBinaryHeaderEncryptionCBCChainSize = 0;
            mRalvoLiaBinaryHeaderFinalEncryptionChunkPadding = 0;

            if (read == 8
                && magic[0] == 0xae
                && magic[1] == 0x1e
                && magic[2] == 0x47
                && magic[3] == 0xdb
                && magic[4] == 0xfe
                && magic[5] == 0x93
                && magic[6] == 0xaf
                && magic[7] == 0x13)
            {
                mHasRalvoLiaBinaryHeader = true;
            }
            magic = null;

            if (mHasRalvoLiaBinaryHeader)
            {
                // After the magic comes a version byte, then a 16-bit header size. The 16-bit
                // values come from BitConverter in the machine's byte order.
                magic = new byte[3];
                if (Read(magic, 3) == 3)
                {
                    otByteParser bp = new otByteParser();
                    bp.Initialize(magic);
                    mRalvoLiaBinaryHeaderVersion = bp.NextByteAsInt();
                    mRalvoLiaBinaryHeaderSize = bp.NextInt16_FromArm();

                    // Version 1 adds seven bytes: a 16-bit file type, a one-byte encrypted flag, a
                    // 16-bit chain size and a 16-bit final padding, the same fields
                    // otCryptoWriteStream writes.
                    if (mRalvoLiaBinaryHeaderVersion == 1)
                    {
                        magic = new byte[7];

                        Read(magic, 7);
                        bp.Initialize(magic);

                        mRalvoLiaBinaryHeaderFileType = bp.NextInt16_FromArm();

                        mRalvoLiaBinaryHeaderIsEncrypted = bp.NextByteAsBool();
                        mRalvoLiaBinaryHeaderEncryptionCBCChainSize = bp.NextInt16_FromArm();

                        mRalvoLiaBinaryHeaderFinalEncryptionChunkPadding = bp.NextInt16_FromArm();

                        magic = null;
                    }
                    bp = null;
                }
                else
                {
                    mHasRalvoLiaBinaryHeader = false;
                }
                magic = null;
            }

            // Marked as read whatever the outcome, so the header is never parsed twice and
            // ReadDataFromFile switches to the block path for encrypted files.
            mReadRalvoLiaBinaryHeader = true;

            // Closes only a stream this method had to open itself.
            if (wasOpen)
                Close();

            mReadingWritingHeader = true;
            return mHasRalvoLiaBinaryHeader;
        }

        public virtual int Tell()
        {
            // Underlying raw position, minus the decoded bytes buffered, plus those already
            // consumed. See the Seek example for the numbers.
            return mStream.Tell() - (mFileReadData != null ? mFileReadData.Length() : 0) + mFileReadDataIndex;
        }
                        

        public virtual int Length()
        {
            int real = mStream.Length();
            if (!mReadRalvoLiaBinaryHeader)
                ReadRalvoLiaBinaryHeader();

            // Subtracting the zero padding makes the length match what Read can return.
            if (mRalvoLiaBinaryHeaderIsEncrypted)
                real -= mRalvoLiaBinaryHeaderFinalEncryptionChunkPadding;

            return real;
        }
                        

        public virtual void Seek(int bytes, otEnum.SeekDir dir)
        {
            if (dir == otEnum.SeekDir.Seek_Set)
            {
                int headerSize = GetRalvoLiaBinaryHeaderSizeForThisFile();
                // Positions inside the header, or files without a block size, seek directly and
                // drop the buffer.
                if ((bytes < headerSize) || (mRalvoLiaBinaryHeaderEncryptionCBCChainSize <= 0))
                {
                    mStream.Seek(bytes, otEnum.SeekDir.Seek_Set);
                    mFileReadDataIndex = 0;
                    mFileReadData = null;
                }
                else
                {
                    // Rounds down to the start of the containing block and decrypts that block
                    // whole. For example, header 18, chain 1024 and target 2000 give block start
                    // 1042 and index 958, and Tell then reports 2066 - 1024 + 958 = 2000.
                    int seekDestOffset = ((((bytes - headerSize) / mRalvoLiaBinaryHeaderEncryptionCBCChainSize) * mRalvoLiaBinaryHeaderEncryptionCBCChainSize) + headerSize);
                    mStream.Seek(seekDestOffset, otEnum.SeekDir.Seek_Set);
                    ReadDataFromFile(mRalvoLiaBinaryHeaderEncryptionCBCChainSize);
                    mFileReadDataIndex = (bytes - headerSize) % mRalvoLiaBinaryHeaderEncryptionCBCChainSize;
                }
            }
            else
                throw new otException("Unsupported SeekDir for otCryptoReadStream");
        }


        public virtual bool OpenReadonly()
        {
            return mStream.OpenReadonly();
        }
                

        /// <summary>
        /// Parses the header on first use. Returns 0 when no header was found.
        /// </summary>
        protected virtual int GetRalvoLiaBinaryHeaderSizeForThisFile()
        {
            if (!mReadRalvoLiaBinaryHeader)
                ReadRalvoLiaBinaryHeader();

            return mRalvoLiaBinaryHeaderSize;
        }


        protected virtual void SeekToEndOfRalvoLiaBinaryHeader()
        {
            Seek(GetRalvoLiaBinaryHeaderSizeForThisFile(), otEnum.SeekDir.Seek_Set);
        }
        #endregion
    }
}
