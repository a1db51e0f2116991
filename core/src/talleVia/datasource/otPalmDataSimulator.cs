/*
 * Stands in for a Palm database data source. It keeps the header (PalmPilotDb), a table of record
 * offsets and a small pool of reusable read buffers, while its own byte-level Read, Write, Seek,
 * Tell and otFileLength methods return zero or do nothing. Reading starts with ReadPalmHeader,
 * which sets mNumRecords and then calls ParseRecordTable. GetRecordSize works out sizes from
 * neighbouring offsets. LockRecordPtr and LockPortionOfRecordPtr hand out pooled buffers, which
 * UnlockRecordPtr releases and a LowMemory notification may free. Writing runs
 * InitializeForWriting, SetRecordLength, SetPalmRecordOffsetTable, WritePalmAndDocHeaders and then
 * the record bytes, which is the order WriteRecord follows for record 1.
 */
using System;
using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.types;
using core.sybeTor.bookDatabase;
using core.talleVia.@file;
using core.talleVia.util;
using core.talleVia.application;
using core.talleVia.prideDexs;
using core.talleVia.device;
using core.talleVia.datasource;

namespace core.talleVia.datasource
{
    internal class otPalmDataSimulator : otIDataSource
    {

        /// <summary>
        /// Absolute byte offset of each record's data, indexed by record number. mRecordTableLength
        /// is the allocated length, which can exceed mNumRecords because the parse methods only
        /// reallocate when the table must grow.
        /// </summary>
        protected int[] mRecordOffsetTable;
        protected int mRecordTableLength;
        /// <summary>
        /// Per-record lengths used only when writing: InitializeForWriting and SetRecordLength fill
        /// them, then SetPalmRecordOffsetTable sums them into offsets.
        /// </summary>
        protected int[] mHeaderRecordsLen;

        /// <summary>
        /// SetPalmPilotHeader replaces this reference rather than copying, so GetPalmPilotHeader
        /// hands callers the same object this class reads and writes.
        /// </summary>
        public PalmPilotDb mPalmHeader;

        /// <summary>
        /// Pool of cached record buffers with matching lock flags. Both arrays always have length
        /// mNumberReadRecords, and slot i of one belongs to slot i of the other.
        /// </summary>
        public byte[][] mReadRecords;
        public bool[] mLockedRecords;
        public int mNumberReadRecords;
        /// <summary>
        /// Both constants are 5: the pool starts with five slots and grows by five whenever every
        /// slot is locked.
        /// </summary>
        internal const int INITIAL_NUM_READ_RECORDS = 5;
        internal const int NUM_READ_RECORDS_INC_AMOUNT = 5;

        private void convHelper()
        {

        }

        /// <summary>
        /// Registers for LowMemory first so that HandleNotification can drop unlocked buffers.
        /// Every pool slot starts empty and unlocked.
        /// </summary>
        public otPalmDataSimulator()
        {
            otNotificationCenter.Instance().RegisterObjectForNotification(this, "LowMemory");

            mPalmHeader = null;
            mRecordTableLength = 0;
            mNumRecords = 0;
            mPalmHeader = new PalmPilotDb();
            mHeaderRecordsLen = null;
            mRecordOffsetTable = null;
            mReadRecords = new byte[INITIAL_NUM_READ_RECORDS][];
            mLockedRecords = new bool[INITIAL_NUM_READ_RECORDS];
            mNumberReadRecords = INITIAL_NUM_READ_RECORDS;
            for (int i = 0; i < mNumberReadRecords; i++)
            {
                mReadRecords[i] = null;
                mLockedRecords[i] = false;
            }

            mPalmHeader.Clear();
        }

        /// <summary>
        /// Unlocks every pool slot but keeps its buffer for reuse, then resets the header, record
        /// count and both tables so a new ReadPalmHeader or write sequence starts from nothing.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            //  Clear opened records
            for (int i = 0; i < mNumberReadRecords; i++)
            {
                mLockedRecords[i] = false;
            }

            //  Clear the header
            mPalmHeader.Clear();
            mRecordTableLength = 0;
            mNumRecords = 0;

            if (mRecordOffsetTable != null)
            {
                mRecordOffsetTable = null;
            }
            mRecordOffsetTable = null;

            if (mHeaderRecordsLen != null)
            {
                mHeaderRecordsLen = null;
            }

            mHeaderRecordsLen = null;
        }

        /// <summary>
        /// On LowMemory, drops the buffer of each unlocked slot. Locked slots keep theirs because a
        /// caller still holds that array. A dropped slot gets a new 60000-byte buffer the next time
        /// a lock picks it.
        /// </summary>
        public override void HandleNotification(otObject sender, string notificationName, otObject notificationData)
        {
            //  ----------------------------------------------------LowMemory
            if (notificationName == "LowMemory")
            {

                //  Free opened records if not locked
                for (int i = 0; i < mNumberReadRecords; i++)
                {
                    if (!mLockedRecords[i] && mReadRecords[i] != null)
                    {
                        mReadRecords[i] = null;
                        mReadRecords[i] = null;
                    }
                }
            }
        }

        public override int Open(int mode)
        {
            base.Open(mode);
            return 0;
        }

        public override bool Close()
        {
            base.Close();
            return false;
        }

        public override bool IsOpen()
        {
            return false;
        }

        public override int GetNumberOfRecords()
        {
            return mNumRecords;
        }

        public override int GetCreatorId()
        {
            return mPalmHeader.GetCreatorId();
        }

        public override long Get_DeprecatedDocId()
        {
            return mPalmHeader.Get_DeprecatedDocId();
        }

        public override int Tell()
        {
            return 0;
        }

        public override void Seek(int @bytes)
        {
        }

        /// <summary>
        /// Seeks only for a record number in 0..mNumRecords-1, and only when Tell differs from the
        /// table offset, which saves a redundant Seek. Needs the offset table to be filled first.
        /// </summary>
        public override void otSeekToRecord(int recordNumber)
        {
            if (IsOpen())
            {
                int pos = Tell();

                if (recordNumber >= 0 && recordNumber < mNumRecords)
                {

                    int recordOffset = mRecordOffsetTable[recordNumber];
                    if (pos != recordOffset)
                    {
                        Seek(recordOffset);
                    }
                }
            }
        }

        public override int otFileLength()
        {
            return 0;
        }

        public override int Read(byte[] tableData, int lengthToRead)
        {
            return 0;
        }

        public override int Read(byte[] data, int startIndex, int lengthToRead)
        {
            return 0;
        }

        public override int Write(byte[] tableData, int lengthToRead)
        {
            return 0;
        }

        public override int otWriteModify(int offset, byte[] tableData, int lengthToWrite)
        {
            return 0;
        }

        /// <summary>
        /// Reads the 78-byte header from offset 0 into mPalmHeader, takes the record count from it,
        /// then reads and parses the record table. Returns 200 if the header read comes up short or
        /// the count is zero or less. A short table read still returns 0 and leaves the offset
        /// table as it was.
        /// </summary>
        public override int ReadPalmHeader()
        {
            Seek(0);

            int numNeeded = 78; //78 bytes
            byte[] headerData = new byte[numNeeded];

            if (Read(headerData, numNeeded) != numNeeded)
            {
                headerData = null;
                return 200;
            }

            otByteParser parser = new otByteParser();
            parser.Initialize(headerData);

            mPalmHeader.read(parser);

            mNumRecords = mPalmHeader.GetNumRecs();

            //  if error occurred, return appropriate error indication
            if (mNumRecords <= 0)
            {
                headerData = null;
                parser = null;
                return 200;
            }

            //  Parse Record Table(offset array).
            // Calculate space needed for record table
            //
            int recordTableSize = mNumRecords * 8;

            // Create new memory space
            byte[] recordTableMemory;
            // Each table entry is 8 bytes, the two 32-bit words ParseRecordTable consumes per
            // record; for 3 records this reads 24 bytes.
            recordTableMemory = new byte[recordTableSize];

            // Read record table to the memory
            if (Read(recordTableMemory, recordTableSize) == recordTableSize)
            {
                // Reuses the same parser by pointing it at the table bytes, since the header bytes
                // have already been consumed.
                parser.Initialize(recordTableMemory);
                ParseRecordTable(parser, mNumRecords);
            }

            parser = null;
            headerData = null;
            recordTableMemory = null;
            return 0;
        }

        public override PalmPilotDb GetPalmPilotHeader()
        {
            return mPalmHeader;
        }

        /// <summary>
        /// Keeps mNumRecords in step with the new header, or sets it to 0 for null. Passing the
        /// same object again changes nothing, so a count altered inside that object is not re-read.
        /// </summary>
        public override void SetPalmPilotHeader(PalmPilotDb palmHeader)
        {
            if (palmHeader != mPalmHeader)
            {
                mPalmHeader = palmHeader;
                if (mPalmHeader != null)
                {
                    mNumRecords = mPalmHeader.GetNumRecs();
                }
                else
                {
                    mNumRecords = 0;
                }
            }
        }

        /// <summary>
        /// Builds offsets for an in-memory layout: entry 0 is the doc header block just after the
        /// 78-byte header and the table, and entry i+1 holds records[i]. For two records of 10 and
        /// 20 bytes the table has 3 entries: entry 0 = 78 + 3*8 = 102, entry 1 = 102 + 6746 = 6848,
        /// entry 2 = 6858.
        /// </summary>
        public virtual void ParseRecordTableFromByteArrayOfRecords(otMutableArray<otByteArray> records)
        {
            // Reallocates when there is no table or it is not larger than records.Length(), since
            // records.Length()+1 entries are needed.
            if (records.Length() >= mRecordTableLength || mRecordOffsetTable == null)
            {
                if (mRecordOffsetTable != null)
                {
                    mRecordOffsetTable = null;
                }

                mRecordTableLength = records.Length() + 1;
                mRecordOffsetTable = new int[mRecordTableLength];
            }

            int offsetFileRecord = 78; //78 bytes
            offsetFileRecord += ((records.Length() + 1) * 8);

            mRecordOffsetTable[0] = offsetFileRecord;
            // 6746 is the byte count WriteDocHeader writes and the length InitializeForWriting
            // gives record 0.
            offsetFileRecord += 6746;

            for (int i = 0; i < records.Length(); i++)
            {
                otByteArray arrayOfBytes = records.GetAt(i);
                // A null entry gets no offset and adds no length, so its slot keeps whatever value
                // it held before.
                if (arrayOfBytes != null)
                {
                    mRecordOffsetTable[i + 1] = offsetFileRecord;
                    offsetFileRecord += arrayOfBytes.Length();
                }
            }
        }

        /// <summary>
        /// Grows the table only when needed, then reads wNumRecsToParse entries of two 32-bit words
        /// each through NextInt32_From68k. It keeps the first word as the record offset and
        /// discards the second.
        /// </summary>
        public override void ParseRecordTable(otByteParser parser, int wNumRecsToParse)
        {
            /// Allocate memory for mRecordOffsetTable array based on parameter
            if (wNumRecsToParse > mRecordTableLength || mRecordOffsetTable == null)
            {
                // If we already had any memory for this array, we need to delete it.
                if (mRecordOffsetTable != null)
                {
                    mRecordOffsetTable = null;
                }
                mRecordOffsetTable = new int[wNumRecsToParse];
                mRecordTableLength = wNumRecsToParse;
            }

            ///
            /// Read all records. Only the offset is kept.
            ///
            for (int i = 0; i < wNumRecsToParse; i++)
            {
                mRecordOffsetTable[i] = parser.NextInt32_From68k();  //Offset of record data
                // The second word must still be consumed so that the parser lands on the start of
                // the next entry.
                parser.NextInt32_From68k();  //Record Id and attribute
            }
        }

        /// <summary>
        /// A record's size is the distance to the next offset; for example, offsets 102 and 6848
        /// give record 0 a size of 6746. The last record has no next offset, so its size is the
        /// file length minus its offset, computed only while open. Numbers at or past mNumRecords,
        /// or the last record while not open, give 0.
        /// </summary>
        public override int GetRecordSize(int recordNumber)
        {
            if (recordNumber < mNumRecords - 1)
            {
                return mRecordOffsetTable[recordNumber + 1] - mRecordOffsetTable[recordNumber];
            }
            else if (IsOpen() && recordNumber == mNumRecords - 1)
            {
                int iPos = Tell();
                int iLen = otFileLength();
                // Seeks back to the position saved before otFileLength, so measuring the last
                // record leaves the read position where it was.
                Seek(iPos);
                return iLen - mRecordOffsetTable[mNumRecords - 1];
            }
            else
            {
                return 0;
            }
        }

        public override void ReadRecord(int recordNumber, byte[] recordPtr, int startIndex)
        {
            int bytesToRead = GetRecordSize(recordNumber);
            ReadRecord(recordNumber, recordPtr, startIndex, bytesToRead);
        }

        /// <summary>
        /// Moves to the record's offset only if not already there, then reads BytesToRead bytes
        /// into recordPtr at startIndex. A record number at or past mNumRecords skips the seek and
        /// reads from the current position.
        /// </summary>
        public virtual void ReadRecord(int recordNumber, byte[] recordPtr, int startIndex, int BytesToRead)
        {
            if (IsOpen())
            {
                int pos = Tell();

                if (recordNumber < mNumRecords)
                {
                    int recordOffset = mRecordOffsetTable[recordNumber];
                    if (pos != recordOffset)
                    {
                        Seek(recordOffset);
                    }
                }

                Read(recordPtr, startIndex, BytesToRead);
            }
        }

        /// <summary>
        /// A record of 60000 bytes or more does not fit a pool buffer, so it gets a new array of
        /// exactly its size that the pool does not track. A smaller record is read into the first
        /// unlocked slot, which stays locked until UnlockRecordPtr gets that same array back. A
        /// pooled array is 60000 bytes long, not the record's size, so callers need GetRecordSize
        /// to know how much is valid.
        /// </summary>
        public override object LockRecordPtr(int recordNumber)
        {
            if (GetRecordSize(recordNumber) >= 60000)
            {
                byte[] tempPtr = new byte[GetRecordSize(recordNumber)];
                ReadRecord(recordNumber, tempPtr, 0, GetRecordSize(recordNumber));
                return tempPtr;
            }

            bool foundOpenRecord = false;
            int foundWhere = 0;
            // The scan stops at the first unlocked slot, so the lowest free slots are reused
            // first.
            for (int i = 0; i < mNumberReadRecords && !foundOpenRecord; i++)
            {
                if (!mLockedRecords[i])
                {
                    foundWhere = i;
                    foundOpenRecord = true;
                }
            }

            //  if we didn't find an open record, increment the size of the arrays and raid them
            if (!foundOpenRecord)
            {

                // With every slot locked, the pool grows by five: it copies the existing buffers
                // and flags, clears the new tail and uses the first new slot. For example, 5
                // locked slots become arrays of 10, and slot 5 is taken.
                byte[][] newBuffers = new byte[mNumberReadRecords + INITIAL_NUM_READ_RECORDS][];
                bool[] newLockedBuffers = new bool[mNumberReadRecords + NUM_READ_RECORDS_INC_AMOUNT];

                Array.Copy(mReadRecords, 0, newBuffers, 0, mNumberReadRecords);
                Array.Copy(mLockedRecords, 0, newLockedBuffers, 0, mNumberReadRecords);

                Array.Clear(newBuffers, mNumberReadRecords, NUM_READ_RECORDS_INC_AMOUNT);
                Array.Clear(newLockedBuffers, mNumberReadRecords, NUM_READ_RECORDS_INC_AMOUNT);

                mReadRecords = null;
                mLockedRecords = null;
                mReadRecords = newBuffers;
                mLockedRecords = newLockedBuffers;
                foundWhere = mNumberReadRecords;
                mNumberReadRecords += NUM_READ_RECORDS_INC_AMOUNT;
            }

            //  now build the record to return at foundWhere position

            if (mReadRecords[foundWhere] == null)
            {
                // A slot that was never used or was freed by LowMemory gets its buffer here. A
                // reused buffer still holds old bytes past the new record's length.
                mReadRecords[foundWhere] = new byte[60000];
            }

            //  read the record into the readRecordBuffer of our char[][] array
            ReadRecord(recordNumber, mReadRecords[foundWhere], 0, GetRecordSize(recordNumber));

            // Locking after the read keeps this slot from being handed out again until it is
            // unlocked.
            mLockedRecords[foundWhere] = true;

            return mReadRecords[foundWhere];
        }

        /// <summary>
        /// Open a record in Palm Pilot Database...This is a simulation method
        /// </summary>
        /// <param name="recordNumber"></param>
        /// <param name="bytesToRead"></param>
        /// <returns></returns>
        public override object LockPortionOfRecordPtr(int recordNumber, int bytesToRead)
        {
            // A requested length of 60000 or more cannot fit a pool buffer, so it is read into an
            // untracked array of exactly that size.
            if (bytesToRead >= 60000)
            {
                byte[] tempBuf = new byte[bytesToRead];
                ReadRecord(recordNumber, tempBuf, 0, bytesToRead);
                return tempBuf;
            }

            // A bytesToRead of 0 asks for the whole record, and a whole record of 60000 bytes or
            // more also bypasses the pool.
            if (GetRecordSize(recordNumber) >= 60000 && bytesToRead == 0)
            {
                byte[] tempBuf = new byte[GetRecordSize(recordNumber)];
                ReadRecord(recordNumber, tempBuf, 0, GetRecordSize(recordNumber));
                return tempBuf;
            }

            bool foundOpenRecord = false;
            int foundWhere = 0;

            for (int i = 0; i < mNumberReadRecords && !foundOpenRecord; i++)
            {
                if (!mLockedRecords[i])
                {
                    foundWhere = i;
                    foundOpenRecord = true;
                }
            }

            //  if we didn't find an open record, increment the size of the arrays and raid them
            if (!foundOpenRecord)
            {

                byte[][] newBuffers = new byte[mNumberReadRecords + INITIAL_NUM_READ_RECORDS][];
                bool[] newLockedBuffers = new bool[mNumberReadRecords + NUM_READ_RECORDS_INC_AMOUNT];

                Array.Copy(mReadRecords, 0, newBuffers, 0, mNumberReadRecords);
                Array.Copy(mLockedRecords, 0, newLockedBuffers, 0, mNumberReadRecords);

                Array.Clear(newBuffers, mNumberReadRecords, NUM_READ_RECORDS_INC_AMOUNT);
                Array.Clear(newLockedBuffers, mNumberReadRecords, NUM_READ_RECORDS_INC_AMOUNT);

                mReadRecords = null;
                mLockedRecords = null;
                mReadRecords = newBuffers;
                mLockedRecords = newLockedBuffers;
                foundWhere = mNumberReadRecords;
                mNumberReadRecords += NUM_READ_RECORDS_INC_AMOUNT;
            }

            //  now build the record to return at foundWhere position

            if (mReadRecords[foundWhere] == null)
            {
                mReadRecords[foundWhere] = new byte[60000];
            }

            //  read the record into the readRecordBuffer of our char[][] array
            //
            //  if bytesToRead == 0  we read the entire record
            //  this should never fail because we already checked that it will be below the cached buffer size
            if (bytesToRead == 0)
            {
                bytesToRead = GetRecordSize(recordNumber);
            }
            ReadRecord(recordNumber, mReadRecords[foundWhere], 0, bytesToRead);

            mLockedRecords[foundWhere] = true;

            return mReadRecords[foundWhere];
        }

        /// <summary>
        /// Matches by reference, not by content, so only the exact array a lock returned frees its
        /// slot. Any other object, including an untracked large-record array, matches nothing and
        /// is ignored.
        /// </summary>
        public override void UnlockRecordPtr(object recordPtr)
        {
            bool foundRecordPtr = false;
            for (int i = 0; i < mNumberReadRecords && !foundRecordPtr; i++)
            {
                if (mReadRecords[i] == recordPtr)
                {
                    mLockedRecords[i] = false;
                    foundRecordPtr = true;
                }
            }
        }

        /// <summary>
        /// Starts a write by allocating one length per record and setting record 0 to 6746, the
        /// size of the block WriteDocHeader emits. The other lengths stay 0 until SetRecordLength
        /// sets them. numRecords must be at least 1.
        /// </summary>
        public override void InitializeForWriting(int numRecords)
        {
            if (mHeaderRecordsLen != null)
            {
                mHeaderRecordsLen = null;
            }

            mHeaderRecordsLen = new int[numRecords];
            mHeaderRecordsLen[0] = 6746;
            mNumRecords = numRecords;
        }

        /// <summary>
        /// Does nothing before InitializeForWriting or for an id at or past the record count.
        /// </summary>
        public override void SetRecordLength(int RecordId, int length)
        {
            if (mHeaderRecordsLen == null)
            {
                return;
            }
            if (RecordId >= mNumRecords)
            {
                return;
            }
            mHeaderRecordsLen[RecordId] = length;
        }

        /// <summary>
        /// Turns the lengths into running offsets, starting after the 78-byte header and the
        /// 8-byte-per-record table. For 2 records with record 1 of length 100: entry 0 = 78 + 16 =
        /// 94, entry 1 = 94 + 6746 = 6840. Needs mHeaderRecordsLen to have at least numRecords
        /// entries.
        /// </summary>
        public override void SetPalmRecordOffsetTable(int numRecords)
        {
            if (mRecordOffsetTable != null)
            {
                mRecordOffsetTable = null;
            }
            mRecordOffsetTable = null;
            mRecordTableLength = numRecords;
            mRecordOffsetTable = new int[numRecords];

            int currLen = 78 + numRecords * 8;

            for (int a = 0; a < numRecords; a++)
            {
                mRecordOffsetTable[a] = currLen;
                currLen += mHeaderRecordsLen[a];
            }
        }

        /// <summary>
        /// Writes one 8-byte table entry per record in the layout ParseRecordTable reads: the
        /// offset, then a second word derived from the record index.
        /// </summary>
        private int WritePalmDBIndex(otByteBuilder byteBuilder)
        {
            for (int a = 0; a < mNumRecords; a++)
            {
                byteBuilder.PutNextInt32_68k(mRecordOffsetTable[a]);

                //Record ID and attribute.
                byteBuilder.PutNextInt32_68k(a + 18);
            }

            return 0;
        }

        private int WriteRecordsToPDB()
        {
            return 0;
        }

        /// <summary>
        /// Writes the header, then the offset table, then the doc header block, reusing one buffer
        /// for all three. The buffer is 6746 bytes, or 8 bytes per record if that is larger, so it
        /// holds either the table or the doc header block.
        /// </summary>
        public override int WritePalmAndDocHeaders(bool bFreeMemoryForAdditionalFields)
        {
            int numNeeded = 8 * mNumRecords;
            int bufferSize = 6746;

            if (bufferSize < numNeeded)
            {
                bufferSize = numNeeded;
            }

            byte[] bufTable = new byte[bufferSize];
            otByteBuilder byteBuilder = otByteBuilder.Instance();
            byteBuilder.Initialize(bufTable);

            //  write the Palm Header to the record
            mPalmHeader.write(byteBuilder);
            Write(bufTable, mPalmHeader.DBSize());

            // Re-initialising rewinds the builder to the start of the buffer, so the table
            // overwrites header bytes that have already been written out.
            byteBuilder.Initialize(bufTable);

            //  write the Palm offset table
            WritePalmDBIndex(byteBuilder);
            Write(bufTable, 8 * mNumRecords);

            //  write the Doc Header to the record
            int returnVal = WriteDocHeader(bufTable, bFreeMemoryForAdditionalFields);

            bufTable = null;
            bufTable = null;

            return returnVal;
        }

        /// <summary>
        /// Serialises the doc header and all 400 record layouts into the buffer, then writes a
        /// fixed 6746 bytes, matching the record 0 length set by InitializeForWriting. The buffer
        /// must hold at least 6746 bytes. Memory for additional fields is requested first and freed
        /// afterwards only when the flag asks for it.
        /// </summary>
        public virtual int WriteDocHeader(byte[] pMemoryForByteBuilder, bool bFreeMemoryForAdditionalFields)
        {
            GetMemoryForAdditionalFields();

            otByteBuilder byteBuilder = otByteBuilder.Instance();
            byteBuilder.Initialize(pMemoryForByteBuilder);

            mDocHeader12.write(byteBuilder);

            //  otRecordLayouts are always maxed out to 400
            for (int i = 0; i < 400; i++)
            {
                mRecordLayout[i].write(byteBuilder);
            }

            Write(pMemoryForByteBuilder, 6746);

            if (bFreeMemoryForAdditionalFields)
            {
                FreeMemoryForAdditionalFields();
            }

            return 0;
        }

        /// <summary>
        /// Copies the doc header contents and all 400 layout entries from src. The layouts are
        /// assigned by reference, so both simulators share the same layout objects afterwards.
        /// </summary>
        public virtual void CopyOtherHeadersFromPalmDataSimulator(otPalmDataSimulator src)
        {
            mDocHeader12.Copy(src.GetDocHeader12());
            GetMemoryForAdditionalFields();

            if (src != null)
            {
                for (int i = 0; i < 400; i++)
                {
                    mRecordLayout[i] = src.mRecordLayout[i];
                }
            }
        }

        /// <summary>
        /// Writes a whole two-record file in one pass: record 0 is the doc header block and record
        /// 1 holds the given bytes. The order matters because SetPalmRecordOffsetTable needs the
        /// lengths and the headers need the offsets and the record count.
        /// </summary>
        public override int WriteRecord(int recordNumber, object recordPtr, int length)
        {
            // Only record 1 is supported
            if (recordNumber != 1)
                return 0;

            int numberOfRecords = 2;

            InitializeForWriting(numberOfRecords);
            SetRecordLength(1, length);
            SetPalmRecordOffsetTable(numberOfRecords);

            otMutableString docTitle;
            docTitle = otMutableString.CreateMutableString();
            // Gives the header an empty title and a record count of 2, matching the offset table
            // written next.
            mPalmHeader.SetThePalmHeader(docTitle, numberOfRecords, 0L, 0, 0);
            WritePalmAndDocHeaders(true);
            Write((byte[])recordPtr, length);

            docTitle = null;

            return 0;
        }

        /// <summary>
        /// Overwrites a record in place only when the new length equals its current size, since any
        /// other length would shift every later offset. Returns -1 while the source reports open,
        /// on a size mismatch or on a non-positive offset, and 0 otherwise.
        /// </summary>
        public override int WriteExistingRecord(int recordNumber, object recordPtr, int length)
        {
            if (IsOpen())
            {
                return -1;
            }

            int offsetFromTable = mRecordOffsetTable[recordNumber];
            int bytesToWrite = GetRecordSize(recordNumber);

            // error checking
            if (bytesToWrite != length)
            {
                return -1;
            }

            // Seek to location in file to write
            if (offsetFromTable > 0)
                otWriteModify(offsetFromTable, (byte[])recordPtr, bytesToWrite);
            else
                return -1; // File error

            return 0;
        }
    }
}
