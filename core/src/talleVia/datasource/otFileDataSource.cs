using System;
using core.talleVia.file;
using core.talleVia.storage;
using static core.deprecated.dortaRia.common.otEnum;

namespace core.talleVia.datasource {
	/// <summary>
	/// A partial implementation of the otIDataSource that allows data to be read/written to disk using otFile.
	///
	/// @sa otFile.h
	///
	/// The modify feature is not implemented here.
	///
	/// @par Unit Testing Criteria
	/// 	
	/// - buildTests/TestFileDataSource.contstruction_test
	/// - buildTests/TestFileDataSource.otTableRow_test
	/// </summary>
	class otFileDataSource : otPalmDataSimulator {

		protected otFile mFileIO;

		private void convHelper()
		{
		}

		/// <summary>
		/// Default Constructor
		/// </summary>
		public otFileDataSource() {
			mFileIO = otFile.CreateInstance();
		}

		/// <summary>
		/// An accessor to get the low level file API being used.
		///
		/// Notice that otFile is an ADT rather than an object.  For complex file
		/// IO the developer should evaluate creating additional reusable code
		/// rather than initializing otFile directly for maintainability.
		/// </summary>
		public virtual otFile GetFileIO() {
			return mFileIO;
		}

		/// <summary>
		/// Opens the file with the specified mode and, when reading, reads the palm and document headers.
		/// </summary>
		/// <param name="mode">
		/// A <see cref="System.Int32"/>
		/// </param>
		public override int Open(int mode) {
			// Reopening closes the previous handle first, so a second Open never leaks the earlier
			// file.
			if (IsOpen()) {
				Close();
			}

			int error = 0;
			int iFileMode = 0;

			// Maps the data source modes to the file layer modes: 1 for both write modes, 2 for
			// modify, and 0 otherwise, read-text included.
			if ((mode == OT_OPEN_MODE_WRITE) || (mode == OT_OPEN_MODE_WRITE_TEXT)) {
				iFileMode = 1;
			}
			else if (mode == OT_OPEN_MODE_MODIFY) {
				iFileMode = 2;
			}
			
			// Any failure of the file layer is reported as error 203 and the headers are left
			// unread.
			if (mFileIO.Open(iFileMode) != 0) {
				error = 203; /* kOTPdbFileNotFoundError */
				return error;
			}
			
			// Headers are parsed only in plain read mode; all the other modes return 0 after a
			// successful open.
			if (mode == OT_OPEN_MODE_READ) {
 				error = ReadPalmHeader();
				
				if (error == 0) /* kOTPdbNoErr */ {
					// Only this creator id is read as a document. The three ids below are
					// recognised formats that get error 213, and every other id gets error 200.
					Int32 creatorID = mPalmHeader.GetCreatorId();
					
					// The header is cleared first so a rejected file cannot leave stale values
					// from a previous open.
					mDocHeader12.Clear();
					
					if (creatorID == 0x42494243) {
						error = ReadDocumentHeader();
					}
					else if ((creatorID == 0x4B4A5633) || 
					          (creatorID == 0x45424F4B) || 
					          (creatorID == 0x42495230)) {
								  error = 213; /* kOTNotaBookFileError; */
					}
					else {
						error = 200; /* kOTPdbInvalidError */
					}
				}
			}
			
			return error;
		}

		/// <summary>
		/// Sets the file the low level file API works on.
		/// </summary>
		public virtual void SetFileReference(IStorageFile file) {
			mFileIO.SetFileReference(file);
		}

		/// <summary>
		/// Perform any required cleanup when closing this data source and return the appropriate error code.
		/// </summary>
		public override bool Close() {
			// The file is closed before the base class checks IsOpen, which here asks the file
			// layer; so a "DatasourceCloseEvent" posted from the base class would not happen.
			mFileIO.Close();
			
			return base.Close();
		}

		/// <summary>
		/// Unlike superclass, this method actually returns if the data source is actually open.
		/// </summary>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		public override bool IsOpen() {
			return mFileIO.IsOpen();
		}

		/// <summary>
		/// This method will read the requested number of bytes from the file from the last position read until specified so far.
		///
		/// @return The actual number of bytes read or -1 if there was an error reading the file
		/// </summary>
		/// <param name="data">
		/// A <see cref="System.Byte[]"/>
		/// </param>
		/// <param name="lengthToRead">
		/// A <see cref="System.Int32"/>
		/// </param>
		public override int Read(byte[] data, int lengthToRead) {
			return mFileIO.Read(data, lengthToRead);
		}

		/// <summary>
		/// This method will read the requested number of bytes from the file from the specified offset
		///
		/// @return The actual number of bytes read or -1 if there was an error reading the file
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
		public override int Read(byte[] data, int startIndex, int lengthToRead) {
			return mFileIO.Read(data, startIndex, lengthToRead);
		}

		/// <summary>
		/// This method will write the requested number of bytes to the file from the last position read until specified so far.
		///
		/// @return The actual number of bytes written or -1 if there was an error writing the file
		/// </summary>
		/// <param name="tableData">
		/// A <see cref="System.Byte[]"/>
		/// </param>
		/// <param name="lengthToWrite">
		/// A <see cref="System.Int32"/>
		/// </param>
		public override int Write(byte[] tableData, int lengthToWrite) {
			return mFileIO.Write(tableData, lengthToWrite);
		}

		/// <summary>
		/// Modifying data in place is not supported by this data source; always returns 0.
		/// </summary>
		/// <param name="offset">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <param name="tableData">
		/// A <see cref="System.Byte[]"/>
		/// </param>
		/// <param name="lengthToRead">
		/// A <see cref="System.Int32"/>
		/// </param>
		public override int otWriteModify(int offset, byte[] tableData, int lengthToRead) {
			// In-place modification is not supported, and 0 is returned without writing anything.
			return 0;
		}

		public override int otFileLength() {
			return mFileIO.otFileLength();
		}

		public override void otFlush() {
			mFileIO.otFlush();
		}

		public override int Tell() {
			return mFileIO.Tell();
		}

		/// <summary>
		/// This method will seek the file to the specified offset
		/// </summary>
		/// <param name="bytes">
		/// A <see cref="System.Int32"/>
		/// </param>
		public override void Seek(int bytes) {
			// Seeks are absolute, measured from the start of the file.
			mFileIO.Seek(bytes, SeekDir.Seek_Set);
		}
	}
}
