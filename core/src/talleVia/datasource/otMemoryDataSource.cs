using System;
using core.talleVia.util;
using core.talleVia.prideDexs;
using core.talleVia.types;
using Int64 = System.Int64;

using core.sybeTor.bookDatabase;

namespace core.talleVia.datasource {
	/// <summary>
	/// Creates a document in BCO on memory as opposed to file based for testing.
	/// </summary>
	class otMemoryDataSource : otPalmDataSimulator {
		protected otMutableArray<otObject> mRecords;
		protected Int32 mFilePosition;
		
		private void convHelper()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public otMemoryDataSource() {
			mRecords = new otMutableArray<otObject>();
			mFilePosition = 0;
		}


		public override Int32 Open(Int32 mode) {
			var result = 0;
			// Only read mode parses the header; every mode resets the position to the start.
			if (mode == OT_OPEN_MODE_READ) {
				result = ReadDocumentHeader();
			}
			
			mFilePosition = 0;
			
			return result;
		}

		public override bool Close() {
			base.Close();
			mFilePosition = 0;
			return false;
		}

		public override bool IsOpen() {
			// Always open, so the base Close always posts the close notification.
			return true;
		}

		public override Int32 GetNumberOfRecords() {
			return mRecords.Length();
		}

		public override Object LockRecordPtr(Int32 recordNumber) {
			// Returns the stored otByteArray itself, not a byte array copy.
			return mRecords.GetAt(recordNumber);
		}

		public override Object LockPortionOfRecordPtr(Int32 recordNumber, Int32 bytesToRead) {
			// The byte count is ignored and the whole record is returned.
			return mRecords.GetAt(recordNumber);
		}

		/// <param name="recordNumber">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <param name="recordPtr">
		/// A <see cref="System.Byte[]"/>
		/// </param>
		public override void ReadRecord(Int32 recordNumber, byte[] recordPtr, Int32 startIndex) {
			var recordSize = GetRecordSize(recordNumber);
			
			var record = (otByteArray)mRecords.GetAt(recordNumber);
			
			for (var i = 0; i < recordSize; i++) {
				recordPtr[startIndex + i] = record.GetByteAtIndex(i);
			}
		}

		public override void UnlockRecordPtr(Object recordPtr) {
		}

		public override Int32 Read(byte[] data, Int32 lengthToRead) {
			var retVal = Read(data, mFilePosition, lengthToRead);
			// Moves forward by the requested length even when fewer bytes existed.
			mFilePosition += lengthToRead;
			return retVal;
		}

		/// <summary>
		/// Reads a section througout all the records
		///
		/// This is surprisingly low efficiency, but for historical deprecated VelnoVik platform reasons it was never optimized ahead of time.
		/// </summary>
		/// <param name="data">
		/// A <see cref="System.Byte[]"/>
		/// </param>
		/// <param name="startIndex">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <param name="lengthToRead">
		/// A <see cref="System.Int32"/>
		/// </param>
		public override Int32 Read(byte[] data, Int32 startIndex, Int32 lengthToRead) {
			// Treats the records as one stream joined end to end; for example, with records of 10
			// and 20 bytes, startIndex 12 reads from byte 2 of the second record.
			var currentPosition = 0; // this is the record starting index value		
			var bytesRead = 0;
			
			var numRecords = mRecords.Length();
			for (var j = 0; j < numRecords && bytesRead < lengthToRead; j++) {
				var thisRecordSize = GetRecordSize(j);
				if (startIndex >= currentPosition && startIndex < (currentPosition + thisRecordSize)) {
					var record = (otByteArray)mRecords.GetAt(j);
					// find the starting byte of the requested total data within the record
					for (int i = startIndex - currentPosition; i < thisRecordSize && bytesRead < lengthToRead; i++) {
						data[bytesRead] = record.GetByteAtIndex(i);
						bytesRead++;
						startIndex++; // start index must also move past the current position!
					}
				}
				currentPosition += thisRecordSize;
			}
			
			// Always returns 0, not the number of bytes read.
			return 0;
		}

		public override Int32 WritePalmAndDocHeaders(bool bFreeMemoryForAdditionalFields) {
			var writeLocation = new byte[6746];
			return WriteDocHeader(writeLocation, bFreeMemoryForAdditionalFields);
		}

		public override Int32 Write(byte[] tableData, Int32 lengthToWrite) {
			// Each Write stores one new record holding a copy of the data; the position is neither
			// used nor advanced.
			var recordData = new byte[lengthToWrite];
			
			Array.Copy(tableData, 0, recordData, 0, lengthToWrite);
			
			var record = new otByteArray(recordData, lengthToWrite, true);
			mRecords.Append(record);
			
			return 0;
		}

		public override Int32 otWriteModify(Int32 offset, byte[] tableData, Int32 lengthToRead) {
			return 0;
		}

		/// <summary>
		/// The total length is the sum of all record sizes.
		/// </summary>
		public override Int32 otFileLength() {
			Int32 len = 0;
			
			var numRecords = mRecords.Length();
			
			for (int i = 0; i < numRecords; i++) {
				len += GetRecordSize(i);
			}
			
			return len;
		}

		/// <summary>
		/// Returns the length of the record.
		/// </summary>
		/// <param name="recordNumber">
		/// A <see cref="System.Int32"/>
		/// </param>
		public override Int32 GetRecordSize(Int32 recordNumber) {
			return ((otByteArray)mRecords.GetAt(recordNumber)).Length();
		}

		/// <summary>
		/// This overload takes Int64 arguments, so it does not override the Int32 WriteRecord. It
		/// appends a new record, and recordNumber is ignored.
		/// </summary>
		public virtual int WriteRecord(Int64 recordNumber, object recordPtr, Int64 length) {
			Write((byte[])recordPtr, (Int32)length);
			return 0;
		}

		public override int WriteExistingRecord(Int32 recordNumber, object recordPtr, Int32 length) {
			return 0;
		}
	}
}
