/*
 * Wraps another write stream, buffers plaintext in 1024-byte blocks and writes each block
 * encrypted. OpenWriteOnly writes a RalvoLia binary header first. Write fills mFileWriteData and
 * hands blocks to WriteFileDataToFile, and Close flushes the last block after zero-padding it to
 * 1024 bytes. When padding was added, Close writes the header again with the padding count. Header
 * bytes pass through the same Write method but skip buffering and encryption while
 * mReadingWritingHeader is set.
 */
using System;
using core.talleVia.types;
using core.deprecated.dortaRia.common;
using core.talleVia.crypto;
using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.prideDexs;

namespace core.talleVia.file
{
    internal class otCryptoWriteStream : otObject, IWriteStream
    {
        #region FIELDS
        protected IWriteStream mStream;
        protected AbstractSymmetricCrypto mEncryptor;

        protected bool mReadRalvoLiaBinaryHeader;

        protected bool mHasRalvoLiaBinaryHeader;
        protected int mRalvoLiaBinaryHeaderVersion;
        protected int mRalvoLiaBinaryHeaderSize;
        protected int mRalvoLiaBinaryHeaderFileType;
        protected bool mRalvoLiaBinaryHeaderIsEncrypted;
        protected int mRalvoLiaBinaryHeaderEncryptionCBCChainSize;
        protected int mRalvoLiaBinaryHeaderFinalEncryptionChunkPadding;

        protected otByteArray mFileWriteData;
        /// <summary>
        /// True while mFileWriteData holds bytes not yet encrypted. Close flushes only then.
        /// </summary>
        protected bool mHasDataToWrite;
        /// <summary>
        /// Count of zero bytes added to the last block. It goes into the header written on Close.
        /// </summary>
        protected int mFileWriteFinalPaddingSize;

        /// <summary>
        /// While set, Write passes bytes straight to mStream, so the header is neither buffered nor
        /// encrypted.
        /// </summary>
        protected bool mReadingWritingHeader;

        #endregion

        #region CONSTRUCTORS
        public otCryptoWriteStream(IWriteStream encryptedFile, otByteArray key)
            : this(encryptedFile, key, 0)
        {

        }

        public otCryptoWriteStream(IWriteStream encryptedFile, otByteArray key, int fileType)
        {
            mStream = encryptedFile;
            mFileWriteFinalPaddingSize = 0;
            mFileWriteData = null;
            mHasDataToWrite = false;

            mReadingWritingHeader = false;

            mRalvoLiaBinaryHeaderFileType = fileType;
            mEncryptor = AbstractSymmetricCrypto.CreateInstance(key, false);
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
            // With no pending bytes, the stream closes without writing a padded block or a second
            // header.
            if (mHasDataToWrite)
            {
                WriteFileDataToFile();
                if (mFileWriteFinalPaddingSize > 0)
                {
                    WriteRalvoLiaEncryptedBinaryFileHeader();
                }
            }

            return mStream.Close();
        }

        public virtual bool IsOpen()
        {
            return mStream.IsOpen();
        }

        public virtual int Write(byte[] tableData, int lengthToWrite)
        {
            return Write(tableData, lengthToWrite, 0);
        }

        /// <summary>
        /// atOffset is the start index within data, not a file position. Bytes are copied into the
        /// 1024-byte buffer in pieces that fit. A full buffer is flushed only when more input
        /// remains, so an exactly full buffer waits for the next Write or Close. Returns the number
        /// of bytes taken, which is all of length.
        /// </summary>
        public virtual int Write(byte[] data, int length, int atOffset)
        {
            if (mReadingWritingHeader)
                return mStream.Write(data, length, atOffset);

            int dataIndex = atOffset;
            if (mFileWriteData == null)
                mFileWriteData = new otByteArray(1024, 1024); // Allocate as much as we are going to use right away to prevent extra allocations later on

            while (length > 0)
            {
                if ((length > 0) && (mFileWriteData.Length() < mFileWriteData.Size()))
                {
                    int toTransfer = length;
                    if (toTransfer > (mFileWriteData.Size() - mFileWriteData.Length()))
                        toTransfer = (mFileWriteData.Size() - mFileWriteData.Length());
                    mFileWriteData.AppendBytes(data, dataIndex, toTransfer);
                    dataIndex += toTransfer;
                    length -= toTransfer;
                    mHasDataToWrite = true;
                }
                if ((length > 0) && (mFileWriteData.Length() > 0))
                    WriteFileDataToFile();
            }


            return dataIndex - atOffset;
        }

        protected virtual void WriteFileDataToFile()
        {
            // Pads a partial block with zeros to 1024 bytes. For example, 300 buffered bytes get
            // 724 zeros and mFileWriteFinalPaddingSize becomes 724. Full blocks leave the padding
            // count unchanged.
            if ((mFileWriteData.Length() % 1024) != 0)
            {
                mFileWriteFinalPaddingSize = 0;
                while (((mFileWriteData.Length() % 1024) != 0) && (mFileWriteData.Length() < mFileWriteData.Size()))
                {
                    mFileWriteData.AppendByte(0);
                    mFileWriteFinalPaddingSize++;
                }
            }
            // A null result throws instead of writing the block.
            otByteArray encrypted = mEncryptor.encryptData(mFileWriteData);
            if (encrypted == null)
                throw new otException("Error encrypting file!");
            mStream.Write(encrypted.GetBytes(), encrypted.Length());

            // Empties the buffer for reuse by the next Write.
            mFileWriteData.Reset();
            mHasDataToWrite = false;
        }

        public virtual void Flush()
        {
        }

        public virtual void WriteRalvoLiaEncryptedBinaryFileHeader()
        {
            mReadingWritingHeader = true;
            // Chain size 1024 matches the block size used by Write and WriteFileDataToFile.
            WriteRalvoLiaBinaryFileHeader(mRalvoLiaBinaryHeaderFileType, true, 1024, mFileWriteFinalPaddingSize);
            mReadingWritingHeader = false;
        }

        protected virtual void WriteRalvoLiaBinaryFileHeader(int fileType)
        {
            WriteRalvoLiaBinaryFileHeader(fileType, false, 0, 0);
        }

        /// <summary>
        /// Layout: eight magic bytes, version 1, then the 16-bit header length, the file type, a
        /// one-byte encrypted flag, the chain size and the padding. The rest is zero-filled to
        /// otFile.RalvoLiaBinaryHeaderSize().
        /// </summary>
        protected virtual void WriteRalvoLiaBinaryFileHeader(int fileType, bool isEncrypted, int encryptionCBCChainSize, int finalEncryptionChunkPadding)
        {
            int headerLength = otFile.RalvoLiaBinaryHeaderSize();
            byte[] writeData = new byte[headerLength];
            otByteBuilder bb = new otByteBuilder();
            bb.Initialize(writeData);

            //Write header contents
            bb.PutNextByte(0xae);
            bb.PutNextByte(0x1e);
            bb.PutNextByte(0x47);
            bb.PutNextByte(0xdb);
            bb.PutNextByte(0xfe);
            bb.PutNextByte(0x93);
            bb.PutNextByte(0xaf);
            bb.PutNextByte(0x13);

            bb.PutNextByte(1);
            bb.PutNextInt16_Arm(headerLength);
            bb.PutNextInt16_Arm(fileType);
            bb.PutNextByteAsBool(isEncrypted);
            bb.PutNextInt16_Arm(encryptionCBCChainSize);
            bb.PutNextInt16_Arm(finalEncryptionChunkPadding);

            while (bb.Index() < headerLength)
                bb.PutNextByte(0);

            // Goes through Write, so callers set mReadingWritingHeader to keep the header
            // unencrypted. A short write is only logged.
            int written = Write(writeData, headerLength);

            if (written != headerLength)
                core.talleVia.logging.otLogger.Instance().LogWarning(otStringExtensions.PrintF("Tried to write file header length %i and actually wrote %i", new object[] { headerLength, written }));

            writeData = null;
            bb = null;
        }

        public virtual int Tell()
        {
            // Adds the bytes still buffered, so the position counts plaintext not yet written.
            if (mFileWriteData != null)
                return mStream.Tell() + mFileWriteData.Length();

            return mStream.Tell();
        }

        public virtual bool OpenWriteOnly()
        {
            bool ret = mStream.OpenWriteOnly();
            // The header goes out right after opening, with the padding count from
            // mFileWriteFinalPaddingSize, which is 0 on a new stream.
            if (ret)
                WriteRalvoLiaEncryptedBinaryFileHeader();
            return ret;
        }
        #endregion
    }

    internal class otFileException : otException
    {
        public otFileException()
            : base()
        {
        }

        public otFileException(string errorMessage)
            : base(errorMessage)
        {
        }

        public otFileException(otMutableString errorMessage)
            : base(errorMessage)
        {
        }
    }
}
