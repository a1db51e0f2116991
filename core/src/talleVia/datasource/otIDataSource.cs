using System;

using core.talleVia.file;
using core.talleVia.types;
using Int64 = System.Int64;
using core.talleVia.util;
using core.talleVia.prideDexs;
using core.talleVia.application;
using core.talleVia.storage;

using core.sybeTor.bookDatabase;

namespace core.talleVia.datasource {
	/// <summary>
	/// A nearly pure virtual implementation describing how to read / write a data source.
	///
	/// @par Details
	///
	/// This class and the subclasses attempt to read palmpilot type databases.  A good portion of this API
	/// and subclass API mirrors the palm API.  On the palm, the device itself indexes and presents the abstract
	/// records then leaves it up to the developer programmer using their own domain specific knowledge to put the
	/// individual records back together into the appropriate form.  The intention of mirroring this API is that
	/// most code can be ported "as-is" with minimal changes (we added additional constructors).
	///
	/// The general pattern is you check a database "type" and a different database "creator id" to really know what type of
	/// data source you are working with.  Then once you know what source you have, the meaning of individual records varies wildly depending
	/// on your database.
	///
	/// @sa otFileDataSource, otMemoryDataSource
	/// </summary>
	class otIDataSource : otObject {
		/// <summary>
		/// The largest url length
		/// </summary>
		internal const Int32 MAX_SIZE_URL = 256;
		internal const Int32 OT_OPEN_MODE_NONE = 0;
		internal const Int32 OT_OPEN_MODE_READ = 1;
		internal const Int32 OT_OPEN_MODE_WRITE = 2;
		internal const Int32 OT_OPEN_MODE_MODIFY = 3;
		internal const Int32 OT_OPEN_MODE_WRITE_TEXT = 4;
		internal const Int32 OT_OPEN_MODE_READ_TEXT = 5;

		public static otIDataSource CreateInstanceFromFile(IStorageFile file) {
			var ret = new otFileDataSource();
			ret.SetFileReference(file);
			return ret;
		}

		private void convHelper()
		{
		}

		public otDocHeader12 mDocHeader12;
		
		public otRecordLayout[] mRecordLayout;

		/// <summary>
		/// This is the number of records in the database
		///
		/// @sa GetNumberOfRecords()
		/// </summary>
		protected Int32 mNumRecords;
						
		/// <summary>
		/// An array of the author names.
		/// </summary>
		protected otMutableArray<otObject> mAuthors;
		
		/// <summary>
		/// message
		/// </summary>
		protected otMutableString mLastErrorMessage;

		/// <summary>
		/// An array containing category names.
		/// </summary>
		protected otMutableArray<otObject> mCategories;

		/// <summary>
		/// The current open mode the file descriptor is opened with
		///
		/// @sa GetOpenMode()
		/// </summary>
		protected Int32			mOpenMode;
		
		/// <summary>
		/// Default Constructor
		/// </summary>
		public otIDataSource() {
			mNumRecords = 0;
			// One slot per index layout kind. The slots stay null until
			// GetMemoryForAdditionalFields fills them.
			mRecordLayout = new otRecordLayout[(Int32)EnumNumberOfIndexLayouts.eTotalNumberOfIndexLayouts];
			for (int i = 0; i < (Int32)EnumNumberOfIndexLayouts.eTotalNumberOfIndexLayouts; i++) {
				mRecordLayout[i] = null;
			}
			mAuthors = null;
			mLastErrorMessage = null;
			mCategories = null;
			mDocHeader12 = new otDocHeader12();
		}

		/// <summary>
		/// This method resets all object member variables.
		/// </summary>
		public virtual void Clear() {
			// Resets everything a header read filled in, so the object can be reused for another
			// document.
			this.mDocHeader12.Clear();

			if (this.mAuthors != null) {
				var ln = this.mAuthors.Length();
				for (var i = 0; i < ln; ++i) {
					this.mAuthors.GetAt(i);
				}
				
				this.mAuthors = null;
			}
			
			this.mAuthors = null;
			
			// The layout array is rebuilt with null slots, so a header must be read again before
			// the record-usage lookups.
			this.FreeMemoryForAdditionalFields();
			
			if (mRecordLayout != null) {
				mRecordLayout = null;
			}
			
			mRecordLayout = null;
			mRecordLayout = new otRecordLayout[(Int32)EnumNumberOfIndexLayouts.eTotalNumberOfIndexLayouts];
			for (int i = 0; i < (Int32)EnumNumberOfIndexLayouts.eTotalNumberOfIndexLayouts; i++) {
				mRecordLayout[i] = null;
			}
			
			if (this.mCategories != null) {
				var ln = this.mCategories.Length();
				for (var i = 0; i < ln; ++i) {
					this.mCategories.GetAt(i);
				}
				
				this.mCategories = null;
			}
			
			this.mCategories = null;
			
			if (this.mLastErrorMessage != null) {
				this.mLastErrorMessage = null;
			}
			
			this.mLastErrorMessage = null;
		}

		public virtual otDocHeader12 GetDocHeader12() {
			return mDocHeader12;
		}

		/// <summary>
		/// A virtual method that Opens the underlying file with the specified mode.  This method is expected to be overridden by subclasses.
		///
		/// Modes are those listed in the otIDataSource class.
		/// </summary>
		/// <param name="mode">
		/// A <see cref="System.Int32"/>
		/// </param>
		public virtual int Open(Int32 mode) {
			return 0;
		}

		/// <summary>
		/// A virtual method that Closes the underlying file.  This method is expected to be overridden by subclasses.
		///
		/// Posts a "DatasourceCloseEvent" notification if the data source is open.
		///
		/// @return Always returns false.
		/// </summary>
		public virtual bool Close() {
			if (IsOpen()) {
				// The notification is posted only if the source reports itself open, so subclasses
				// must call this before their own handle is closed.
				otNotificationCenter.Instance().PostNotification(this, "DatasourceCloseEvent", this);
			}
			
			// Always returns false, whatever happens.
			return false;
		}

		/// <summary>
		/// A method to determine if the data source is open or not.  This method is expected to be overridden by subclasses.
		/// </summary>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		public virtual bool IsOpen() {
			return false;
		}

		/// <summary>
		/// A virtual method that returns the creator ID.  This method is expected to be overridden by subclasses.
		/// </summary>
		/// <returns>
		/// A <see cref="System.Int32"/>
		/// </returns>
		public virtual Int32 GetCreatorId() {
			return 0;
		}

		/// <summary>
		/// A virtual method that returns the file size.  This method is expected to be overridden by subclasses.
		/// </summary>
		public virtual Int32 otFileLength() {
			return 0;
		}

		/// <summary>
		/// Returns whether the data source can be written to.
		/// </summary>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		public virtual bool IsWriteable() {
			return true;
		}

		/// <summary>
		/// Returns the total number of records accessible with this data source.
		///
		/// @return Number of records in the data source or 0 if none were found.
		/// </summary>
		public virtual Int32 GetNumberOfRecords() {
			return mNumRecords;
		}

		/// <summary>
		/// A basic accessor for the record number.
		/// </summary>
		/// <param name="recordNumber">
		/// A <see cref="System.Int32"/>
		/// </param>
		public virtual Object LockRecordPtr(Int32 recordNumber) {
			return null;
		}

		/// <param name="recordNumber">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <param name="bytes">
		/// A <see cref="System.Int32"/>
		/// </param>
		public virtual Object LockPortionOfRecordPtr(Int32 recordNumber, Int32 bytes) {
			return null;
		}
		
		/// <summary>
		/// Reads the record. The record number is found using GetUsageFromRecordNumber for many cases like resource files.
		/// </summary>
		public virtual void ReadRecord(Int32 recordNumber, byte[] recordPtr, Int32 startIndex) {
		}
		
		public virtual void UnlockRecordPtr(Object recordPtr) {
		}

		/// <summary>
		/// A virtual method that reads the palm header.  This method is expected to be overridden by subclasses.
		/// </summary>
		public virtual Int32 ReadPalmHeader() {
			return 0;
		}

		/// <summary>
		/// A virtual method to parse the record table.  This method is expected to be overridden by subclasses.
		/// </summary>
		/// <param name="parse">
		/// A <see cref="otByteParser"/>
		/// </param>
		/// <param name="wNumRecsToParse">
		/// A <see cref="System.Int32"/>
		/// </param>
		public virtual void ParseRecordTable(otByteParser parse, Int32 wNumRecsToParse) {
		}

		/// <summary>
		/// A much lower level read method.  This can allow reading across the 64K limit.  This method is expected to be overridden by subclasses.
		/// </summary>
		/// <param name="tableData">
		/// A <see cref="System.Byte[]"/>
		/// </param>
		/// <param name="lengthToRead">
		/// A <see cref="System.Int32"/>
		/// </param>
		public virtual Int32 Read(byte[] tableData, Int32 lengthToRead) {
			return 0;
		}

		/// <summary>
		/// A much lower level read method.  This can allow reading across the 64K limit.  This method is expected to be overridden by subclasses.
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
		public virtual Int32 Read(byte[] data, Int32 startIndex, Int32 lengthToRead) {
			return 0;
		}

		/// <summary>
		/// A much lower level write method.  This can allow writing across the 64K limit.  This method is expected to be overridden by subclasses.
		/// </summary>
		/// <param name="tableData">
		/// A <see cref="System.Byte[]"/>
		/// </param>
		/// <param name="lengthToWrite">
		/// A <see cref="System.Int32"/>
		/// </param>
		public virtual Int32 Write(byte[] tableData, Int32 lengthToWrite) {
			return 0;
		}

		/// <summary>
		/// A much lower level write method.  This can allow writing across the 64K limit.  This method is expected to be overridden by subclasses.
		/// </summary>
		/// <param name="data">
		/// A <see cref="System.Byte[]"/>
		/// </param>
		/// <param name="length">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <param name="atOffset">
		/// A <see cref="System.Int32"/>
		/// </param>
		public virtual Int32 Write(byte[] data, Int32 length, Int32 atOffset) {
			return 0;
		}

		/// <summary>
		/// A virtual method that Flushes any data waiting to be written to the fd.  This method is expected to be overridden by subclasses.
		/// </summary>
		public virtual void otFlush() {
			
		}

		/// <summary>
		/// This allows someone to safely overwrite a portion of a file.  This method is expected to be overridden by subclasses.
		/// </summary>
		public virtual Int32 otWriteModify(Int32 offset, byte[] tableData, Int32 lengthToWrite) {
			return 0;
		}

		/// <summary>
		/// A virtual method that returns the file position.  This method is expected to be overridden by subclasses.
		/// </summary>
		public virtual Int32 Tell() {
			return 0;
		}

		/// <summary>
		/// A virtual method that seek a specified file offset.  This method is expected to be overridden by subclasses.
		/// </summary>
		/// <param name="bytes">
		/// A <see cref="System.Int32"/>
		/// </param>
		public virtual void Seek(Int32 bytes) {
			
		}

		/// <summary>
		/// A virtual method that Seeks the record number specified. This method is expected to be overridden by subclasses.
		/// </summary>
		public virtual void otSeekToRecord(Int32 recordNumber) {
			
		}

		/// <summary>
		/// A virtual method that writes a record.  This method is expected to be overridden by subclasses.
		/// </summary>
		public virtual int WriteRecord(Int32 recordNumber, object recordPtr, Int32 length) {
			return 0;
		}

		/// <summary>
		/// A virtual method that Writes an existing.  This method is expected to be overridden by subclasses.
		/// </summary>
		public virtual int WriteExistingRecord(Int32 recordNumber, object recordPtr, Int32 length) {
			return 0;
		}

		/// <summary>
		/// This method returns the current open mode.
		/// </summary>
		/// <returns>
		/// A <see cref="System.Int32"/>
		/// </returns>
		public virtual Int32 GetOpenMode() {
			return mOpenMode;
		}

		/// <param name="numRecords">
		/// A <see cref="System.Int32"/>
		/// </param>
		public virtual void InitializeForWriting(Int32 numRecords) {
		}

		public virtual void SetRecordLength(Int32 RecordId, Int32 length) {
			
		}

		/// <param name="numRecords">
		/// A <see cref="System.Int32"/>
		/// </param>
		public virtual void SetPalmRecordOffsetTable(Int32 numRecords) {
		}

		public virtual Int32 WritePalmAndDocHeaders(bool bFreeMemoryForAdditionalFields) {
			return 0;
		}

		/// <summary>
		/// Returns the size of the given record.  This method is expected to be overridden by subclasses.
		/// </summary>
		public virtual Int32 GetRecordSize(Int32 recordNumber) {
			return 0;
		}

		/// <summary>
		/// This method is now effectively deprecated because the visibility of the class has changed.
		/// </summary>
		/// <returns>
		/// A <see cref="PalmPilotDb"/>
		/// </returns>
		public virtual PalmPilotDb GetPalmPilotHeader() {
			return null;
		}

		/// <summary>
		/// Deprecated - don't use this method!
		/// </summary>
		public virtual void SetPalmPilotHeader(PalmPilotDb palmHeader) {
			
		}

		/// <summary>
		/// This method will read the document header, the record layouts and, for multi platform package files, the categories.
		/// </summary>
		public virtual int ReadDocumentHeader() {
			var err = 0;
			// Record 0 holds the document header, followed by the record layout table.
			var headerSize = GetRecordSize(0);
			var offset = 0;
			 
			var headerPtr = (byte[])LockPortionOfRecordPtr(0, offset);
			var parse = new otByteParser();
			parse.Initialize(headerPtr);
			// On a header error the source is closed and the layouts are left unparsed.
			err = mDocHeader12.read(parse, false, headerSize);
			if (err != 0) {
				if (IsOpen() == true) {
					Close();
				}
				parse = null;
				UnlockRecordPtr(headerPtr);
				return err;
			}
			
			// Layout slots must exist before they are parsed; they are read in order, straight
			// after the header, from the same parser.
			GetMemoryForAdditionalFields();
			for (int i = 0; i < (Int32)EnumNumberOfIndexLayouts.eTotalNumberOfIndexLayouts; i++) {
				mRecordLayout[i].read(parse);
			}
			
			parse = null;
			UnlockRecordPtr(headerPtr);
			
			// Only multi platform package files have record 1, which holds a stream of entries: a
			// marker byte, a length byte, then length bytes of data.
			if ((mDocHeader12.SpecialFlags & (Int32)SybeTorSpecialStuff.MultiPlatformPackageFile) != 0) {
				headerPtr = (byte[])LockRecordPtr(0 + 1);
				headerSize = GetRecordSize(0 + 1);
				
				var i = 0;
				
				while (i < headerSize) {
					var marker = (Int32)headerPtr[i];
					i++;
					var length = (Int32)headerPtr[i];
					i++;
					
					// Stops when an entry's two-byte prefix reaches the end of the record, which
					// leaves no room for data.
					if (i >= headerSize) {
						break;
					}
					// Marker 1 carries a category name taken one byte per character; any other
					// marker is skipped using its length.
					if (marker == 0x01) {
						if (mCategories == null) {
							mCategories = new otMutableArray<otObject>();
						}
						var cat = otMutableString.CreateMutableString();
						for (var j = 0; j < length; j++) {
							var c = (char)headerPtr[i];
							i++;
							cat.Append(c);
						}
						mCategories.Append(cat);
						cat = null;
					}
					else {
						i = i + length;
					}
				}
				
				UnlockRecordPtr(headerPtr);
			}
			
			// A missing or empty category record is not an error; categories then stay null.
			return 0;
		}

		public virtual void FreeMemoryForAdditionalFields() {
			if (this.mRecordLayout != null) {
				for (var i = 0; i < (Int32)EnumNumberOfIndexLayouts.eTotalNumberOfIndexLayouts; ++i) {
					mRecordLayout[i] = null;
				}
			}
		}

		public virtual void GetMemoryForAdditionalFields() {
			for (int i = 0; i < (Int32)EnumNumberOfIndexLayouts.eTotalNumberOfIndexLayouts; i++) {
				if (mRecordLayout[i] == null) {
					mRecordLayout[i] = new otRecordLayout();
				}
			}
		}

		/// <summary>
		/// Returns the document "categories".
		/// </summary>
		public virtual otArray<otObject> GetCategories() {
			return mCategories;
		}

		/// <summary>
		/// Returns the categories and releases them from this object.
		///
		/// This method does *not* return a copy.  After the call this object no longer holds the categories.
		/// </summary>
		public virtual otMutableArray<otObject> GetCategories_TransferOwnership() {
			// Transfers ownership: after this call the object holds no categories, and a second
			// call returns null.
			var pointer = mCategories;
			mCategories = null;
			return pointer;
		}

		/// <summary>
		/// Returns the usage of the first layout whose range [BeginRecordNumber,
		/// Begin+NumberRecords) contains the record; usage 0 ends the table. Layouts must have been
		/// read first or the loop meets null.
		/// </summary>
		public virtual Int32 GetUsageFromRecordNumber(Int32 RecordNumber) {
			Int16 cnt = 0;
			
			for (cnt = 0; cnt != (Int32)EnumNumberOfIndexLayouts.eTotalNumberOfIndexLayouts; cnt++) {
				if (RecordNumber >= mRecordLayout[cnt].BeginRecordNumber && RecordNumber < (mRecordLayout[cnt].BeginRecordNumber + mRecordLayout[cnt].NumberRecords)) {
					return mRecordLayout[cnt].RecordUsage;
				}
				
				if (mRecordLayout[cnt].RecordUsage == 0) {
					break;
				}
			}
			
			return 0;
		}

		/// <param name="RecordUsage">
		/// A <see cref="System.Int32"/>
		/// </param>
		public virtual Int32 GetFirstRecordNumber(Int32 RecordUsage) {
			Int16 cnt = 0;
			
			for (cnt = 0; cnt != (Int32)EnumNumberOfIndexLayouts.eTotalNumberOfIndexLayouts; cnt++) {
				if (mRecordLayout[cnt].RecordUsage == RecordUsage) {
					return mRecordLayout[cnt].BeginRecordNumber;
				}
				
				if (mRecordLayout[cnt].RecordUsage == 0) {
					break;
				}
			}
			
			return 0;
		}

		/// <summary>
		/// Get the number of records for the given record usage.  If no layout with that usage is defined the default is 0.
		/// </summary>
		/// <param name="RecordUsage">
		/// A <see cref="System.Int32"/>
		/// </param>
		public virtual Int32 GetNumberOfRecords(Int32 RecordUsage) {
			Int16 cnt = 0;
			
			for (cnt = 0; cnt != (Int32)EnumNumberOfIndexLayouts.eTotalNumberOfIndexLayouts; cnt++) {
				if (mRecordLayout[cnt].RecordUsage == RecordUsage) {
					return mRecordLayout[cnt].NumberRecords;
				}
				
				if (mRecordLayout[cnt].RecordUsage == 0) {
					break;
				}
			}
			
			return 0;
		}

		public virtual Int32 GetUserCategory01() {
			return mDocHeader12.UserCategory01;
		}

		public virtual Int32 GetPrimaryDisplayFontGroup() {
			return mDocHeader12.PrimaryDisplayFontGroup;
		}

		/// <summary>
		/// Returns time 3 from the palm header, or 0 if there is no palm header.
		/// </summary>
		public virtual Int32 GetTimeStamp() {
			var pdb = GetPalmPilotHeader();
			
			if (pdb != null) {
				return pdb.dwTime3;
			}
			
			return 0;
		}

		/// <summary>
		/// A typesafe version of GetShortEnglishNameLE
		/// </summary>
		public virtual String GetShortEnglishName() {
			return otMutableString.CreateMutableString(mDocHeader12.AbbrevTitle).ToPlatformString();
		}

		public virtual Int64 Get_DeprecatedDocIdOfDefaultDictionary() {
			return mDocHeader12._DeprecatedDocIdOfDefaultDictionary;
		}

		/// <returns>
		/// A <see cref="System.Int32"/>
		/// </returns>
		public virtual Int32 GetUserCategory02() {
			return mDocHeader12.UserCategory02;
		}

		/// <summary>
		/// This value determines what minimum feature build needs to be run to access the document.
		/// </summary>
		/// <returns>
		/// A <see cref="System.Int32"/>
		/// </returns>
		public virtual Int32 GetMinimumFeatureBuildNumber() {
			return mDocHeader12.MinimumFeatureBuildNumber;
		}

		/// <summary>
		/// A typesafe version of GetLongEnglishNameLE
		/// </summary>
		public virtual String GetLongEnglishName() {
			return otMutableString.CreateMutableString(mDocHeader12.FullTitle).ToPlatformString();
		}

		/// <summary>
		/// A getter for the document's array of names the document has.
		///
		/// This method first clears the array and then fills it with the non-empty authors of the document header.
		/// </summary>
		public virtual otArray<otObject> GetAuthors() {
			if (mAuthors == null) {
				mAuthors = new otMutableArray<otObject>();
			}
			
			// Rebuilt on every call, so a previously returned array is changed in place.
			mAuthors.Clear();
			
			var author = otMutableString.CreateMutableString(mDocHeader12.Author01);
			if (author.Length() > 0) {
				mAuthors.Append(author);
			}
			author = null;
			
			var author2 = otMutableString.CreateMutableString(mDocHeader12.Author02);
			if (author2.Length() > 0) {
				mAuthors.Append(author2);
			}
			author2 = null;
			
			var author3 = otMutableString.CreateMutableString(mDocHeader12.Author03);
			if (author3.Length() > 0) {
				mAuthors.Append(author3);
			}
			author3 = null;
			
			var author4 = otMutableString.CreateMutableString(mDocHeader12.Author04);
			if (author4.Length() > 0) {
				mAuthors.Append(author4);
			}
			author4 = null;
			
			return mAuthors;
		}

		public virtual String GetPublisherName() {
			return otMutableString.CreateMutableString(mDocHeader12.Publisher).ToPlatformString();
		}

		/// <summary>
		///  This method is probably deprecated and shouldn't be used.
		/// </summary>
		public virtual String GetDescription() {
			return "";
		}

		public virtual Int64 Get_DeprecatedDocId() {
			return mDocHeader12.ProductRegistrationId;
		}

		public virtual Int64 Get_DeprecatedDocIdOfNotesFile() {
			return mDocHeader12._DeprecatedDocIdOfNotesFile;
		}

		/// <summary>
		/// The creation date of the document.
		/// </summary>
		/// <returns>
		/// A <see cref="System.Int32"/>
		/// </returns>
		public virtual Int32 GetCreationDate() {
			return mDocHeader12.CreationDate;
		}

		/// <summary>
		/// The last error message set for this object.
		/// </summary>
		public virtual otMutableString GetLastErrorMessage() {
			return mLastErrorMessage;
		}

		/// <summary>
		/// Returns true if this datasource has document text - i.e. it is not just a dictionary index file
		/// </summary>
		public virtual bool IsDocumentUserText() {
			var cat = mDocHeader12.UserCategory01;
			
			// These two category values mark documents without user text.
			if (cat == 0x00000400 || cat == 0x00080000) {
				return false;
			}
			
			return true;
		}

		public virtual void SetDocumentHeader12(Int64 mOtDocBuilderRegistrationId, Int32 UserCategory, otMutableString Title, otMutableString AbbrevTitle, otMutableString Author01, otMutableString Author02, otMutableString Author03, otMutableString Author04, otMutableString HandheldTitle, Int64 DatabaseProductRegistration, Int32 DocumentVersion, Int32 Time, Int32 CreationLocation) {
			// Does nothing if the header object is missing.
			if (this.mDocHeader12 == null) {
				return;
			}
			
			mDocHeader12.SetDocumentHeader12(mOtDocBuilderRegistrationId, UserCategory, Title, AbbrevTitle, Author01, Author02, Author03, Author04, HandheldTitle, DatabaseProductRegistration, DocumentVersion, Time, CreationLocation);
		}

		public virtual String GetStringFromRecordUsage(Int32 usage) {
			return "+++";
		}
	}
}
