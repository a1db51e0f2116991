/*
 * Wraps a data source as a one-record text or binary stream. OpenStream maps the stream mode to an
 * open type for the data source, the read methods fetch record 1 through a lock and unlock pair,
 * and the write methods fill the doc header before writing record 1. The stream must first be
 * opened with the matching mode, because each read or write returns early otherwise. CloseStream
 * closes the source and drops the reference.
 */
using core.talleVia.types;
using core.talleVia.device;
using core.talleVia.exception;
using core.talleVia.prideDexs;


namespace core.talleVia.datasource
{
    internal class otTextStream : otObject
    {
        private const int NOTYPE = 0;
        private const int WRITE_TEXT_ACCESS_WITH_CLOSE = 4;
        private const int READ_ACCESS_WITH_CLOSE = 5;

        protected otIDataSource mDataSource;
        protected int mMode;

        private void convHelper()
        {

        }

        public otTextStream()
        {
            mDataSource = null;
            mMode = NOTYPE;
        }

        /// <summary>
        /// Accepts only mode 5 (read) or 4 (write), opening the source with type 1 or 2 to match.
        /// Any other mode returns 204 without opening, though the source and mode have already been
        /// stored.
        /// </summary>
        public virtual int OpenStream(otIDataSource ds, int mode)
        {
            mDataSource = ds;
            mMode = mode;

            int dataType = NOTYPE;
            if (mode == READ_ACCESS_WITH_CLOSE)
            {
                dataType = 1;
            }
            else if (mode == WRITE_TEXT_ACCESS_WITH_CLOSE)
            {
                dataType = 2;
            }
            else
            {
                return 204;
            }
            return mDataSource.Open(dataType);
        }

        /// <summary>
        /// Clearing the source after Close means a second CloseStream call skips Close.
        /// </summary>
        public virtual void CloseStream()
        {
            if (mDataSource != null)
            {
                mDataSource.Close();
                mDataSource = null;
            }
            mMode = NOTYPE;
        }


        public virtual int minimum(int v1, int v2)
        {
            return v1 < v2 ? v1 : v2;
        }

        public virtual bool Read(string buffer, int maxSize)
        {
            if (mMode != READ_ACCESS_WITH_CLOSE)
            {
                return false;
            }

            int recordIndex = 1;

            int recordLength = mDataSource.GetRecordSize(recordIndex);
            object theRecord = (object)mDataSource.LockRecordPtr(recordIndex);
            minimum(maxSize, recordLength / 2);
            mDataSource.UnlockRecordPtr(theRecord);
            return true;
        }


        /// <summary>
        /// Clears and refills the doc header first, because WriteRecord writes that header into the
        /// file. Passes length * 2 as the byte count for record 1.
        /// </summary>
        public virtual void Write(string buffer, int length)
        {
            if (mMode != WRITE_TEXT_ACCESS_WITH_CLOSE)
            {
                return;
            }

            otMutableString TheTitle;
            TheTitle = otMutableString.CreateMutableString();
            TheTitle.Strcpy("testing otTextStream");

            int dwType = 0x80000;

            mDataSource.GetDocHeader12().Clear();
            int localTime = otDevice.Instance().GetLocalTime();

            mDataSource.SetDocumentHeader12(0L, dwType, TheTitle,
                                   TheTitle, TheTitle, TheTitle,
                                   TheTitle, TheTitle, TheTitle,
                                   0L, 0,
                                   localTime, 0x0003);

            object testRead = buffer;
            mDataSource.WriteRecord(1, testRead, length * 2);

            TheTitle = null;
        }

        /// <summary>
        /// Copies min(maxSize, record size) bytes from record 1 into buffer; a 100-byte record with
        /// maxSize 40 copies 40 bytes. The lock is released right after the copy, and buffer must
        /// be long enough for the copied bytes.
        /// </summary>
        public virtual bool ReadBinary(byte[] buffer, int maxSize)
        {
            if (mMode != READ_ACCESS_WITH_CLOSE)
            {
                return false;
            }

            int recordIndex = 1;

            int recordLength = mDataSource.GetRecordSize(recordIndex);
            object theRecord = (object)mDataSource.LockRecordPtr(recordIndex);
            int finalLength = minimum(maxSize, recordLength);
            otString.memcpy(buffer, (byte[])theRecord, finalLength);
            mDataSource.UnlockRecordPtr(theRecord);
            return true;
        }


        /// <summary>
        /// Fills the doc header with the caller's title in three fields and UserCategory as the
        /// type, then writes the bytes as record 1 through WriteRecord, which builds the whole
        /// two-record file.
        /// </summary>
        public virtual void WriteBinary(byte[] buffer, int length, otMutableString title, int UserCategory)
        {
            if (mMode != WRITE_TEXT_ACCESS_WITH_CLOSE)
            {
                return;
            }

            mDataSource.mDocHeader12.Clear();

            int localTime = otDevice.Instance().GetLocalTime();
            mDataSource.SetDocumentHeader12(0L, UserCategory, title,
                                   title, null, null,
                                   null, null, title,
                                   0L, 0,
                                   localTime, 0x0003);

            object testRead = buffer;
            mDataSource.WriteRecord(1, testRead, length);
        }
    };
}
