using core.otData.sql;
using core.otData.managedData;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.prideDexs;
using core.talleVia.logging;
using core.talleVia.device;
using core.sybeTor.location;

namespace core.sybeTor.library.util {
	// PURPOSE:
	//  - Keep track of which electronic pub
	//    the user has read up to
	//    based on some kind of location value.
	//    The user can have this setting come from
	//    multiple devices - so we use the 
	//    device_id to keep track of this.
	internal class otLastReadLocation : otManagedData {



		// PURPOSE:
		//  - Accessor function
		//
		internal virtual long GetProductIdVersion() {
			// Every accessor reads or writes one column of this row through the managed data
			// layer, so the column name constants below must match the table model built in
			// TableModel.
			return this.getInt64AtColumnNamed (PRODUCT_ID_VERSION_COL_WCHAR);
		}

		internal virtual void SetProductIdVersion(long ProductIdVersion) {
			this.putInt64AtColumnNamed (PRODUCT_ID_VERSION_COL_WCHAR, ProductIdVersion);
		}

		internal virtual long GetAbsoluteRecord() {
			return this.getInt64AtColumnNamed (ABSOLUTE_RECORD_COL_WCHAR);
		}

		internal virtual void SetAbsoluteRecord(long AbsoluteRecord) {
			this.putInt64AtColumnNamed (ABSOLUTE_RECORD_COL_WCHAR, AbsoluteRecord);
		}

		internal virtual long GetAbsoluteOffset() {
			return this.getInt64AtColumnNamed (ABSOLUTE_OFFSET_COL_WCHAR);
		}
		internal virtual void SetAbsoluteOffset(long AbsoluteOffset) {
			this.putInt64AtColumnNamed (ABSOLUTE_OFFSET_COL_WCHAR, AbsoluteOffset);
		}

		internal virtual long GetBook() {
			return this.getInt64AtColumnNamed (BOOK_COL_WCHAR);
		}
		internal virtual void SetBook(long Book) {
			this.putInt64AtColumnNamed (BOOK_COL_WCHAR, Book);
		}

		internal virtual long GetChapter() {
			return this.getInt64AtColumnNamed (CHAPTER_COL_WCHAR);
		}
		internal virtual void SetChapter(long Chapter) {
			this.putInt64AtColumnNamed (CHAPTER_COL_WCHAR, Chapter);
		}

		internal virtual long GetVerse() {
			return this.getInt64AtColumnNamed (VERSE_COL_WCHAR);
		}
		internal virtual void SetVerse(long Verse) {
			this.putInt64AtColumnNamed (VERSE_COL_WCHAR, Verse);
		}

		internal virtual long GetWindowId () {
			return this.getInt64AtColumnNamed (WINDOW_ID_COL_WCHAR);
		}
		internal virtual void SetWindowId(long WindowId) {
			this.putInt64AtColumnNamed (WINDOW_ID_COL_WCHAR, WindowId);
		}

		internal virtual otString GetDeviceId() {
			return this.getStringAtColumnNamed (DEVICE_ID_COL_WCHAR);
		}
		internal virtual void SetDeviceId(otString DeviceId) {
			this.putStringAtColumnNamed (DEVICE_ID_COL_WCHAR, DeviceId);
		}
		internal virtual void SetDeviceId(string DeviceId) {
			// The platform string is wrapped in an otString so both overloads store the device id
			// through the same column writer.
			otString s = otString.CreateString (DeviceId);
			this.SetDeviceId (s);
			s = null;
		}

		private void convHelper() {
		}



		// PURPOSE:
		//  - Static factory method to create a new last read
		//    managed data object
		// NOTES:
		//  - Will return null if we can't create the object
		//    for some reason
		public static otLastReadLocation GetNewLastReadLocationForDocumentOnDeviceWithManager(otLibrary library, otDocument doc, otString deviceId) {
			// Returns null when any argument is null, when the library has no managed data
			// context, or when the row cannot be created.
			otLastReadLocation result = null;
			if (doc != null && deviceId != null && library != null) {
				otManagedDataContext ctx = library.GetManagedDataContext ();
				if (ctx != null) {
					otSQLContentValues values = new otSQLContentValues ();
					// The product id version column is filled from the document time stamp, not
					// from its product id.
					values.AppendInt64Value (PRODUCT_ID_VERSION_COL_WCHAR, doc.GetTimeStamp ());
					values.AppendStringValue (DEVICE_ID_COL_WCHAR, deviceId);
					// The row id is derived from the device id and product id, so the same
					// document on the same device always maps to the same row, and a second call
					// targets the row that already exists.
					long itemId = otLastReadLocation.getIUIDForDocumentOnDevice (doc, deviceId);
					if (ctx.CreateNewManagedDataWithIdInTableWithValues(itemId, otLastReadLocation.TableName(), values)) {
						result = new otLastReadLocation (itemId, library);
						// The new row is linked to the document's user detail record, which is
						// what lets the all-devices query below find it by that relationship
						// column.
						library.AssociateManagedDataObjects (doc.GetUserDocumentDetail (), result);
					}
					values = null;
				}
			}
			return result;
		}

		public static otLastReadLocation GetNewLastReadLocationForDocumentOnDevice(otDocument doc, otString deviceId) {
			return otLastReadLocation.GetNewLastReadLocationForDocumentOnDeviceWithManager (otLibrary.Instance (), doc, deviceId);
		}

		// PURPOSE:
		//  - Get an existing last read location for
		//    a given document id on this device
		public static otLastReadLocation GetExistingLastReadLocationForDocumentOnDeviceWithManager(otLibrary library, otDocument doc, otString deviceId) {
			otLastReadLocation result = null;
			if (doc != null && deviceId != null && library != null) {
				otManagedDataContext ctx = library.GetManagedDataContext ();
				if (ctx != null) {
					// We can do this by examining the hash.
					long hash = otLastReadLocation.getIUIDForDocumentOnDevice (doc, deviceId);
					bool readLoactionFound = ctx.ObjectExistsWithIdInTable (hash, otLastReadLocation.TableName());
					if (readLoactionFound == true) {
						result = new otLastReadLocation(hash, library);
					}
				}
			}

			return result;
		}

		public static otLastReadLocation GetNewLastReadLocationForDocumentOnThisDevice(otDocument doc) {
			// The device id is read from the device singleton on each call, so these helpers
			// always act on the current device.
			otString deviceIdString = otString.CreateString (otDevice.Instance ().GetDeviceId ());
			otLastReadLocation result = otLastReadLocation.GetNewLastReadLocationForDocumentOnDeviceWithManager (otLibrary.Instance (), doc, deviceIdString);
			deviceIdString = null;
			return result;
		}

		public static otLastReadLocation GetExistingLastReadLocationForDocumentOnDevice(otDocument doc, otString deviceId) {
			return otLastReadLocation.GetExistingLastReadLocationForDocumentOnDeviceWithManager (otLibrary.Instance (), doc, deviceId);
		}

		public static otLastReadLocation GetExistingLastReadLocationForDocumentOnThisDevice(otDocument doc) {
			otString deviceIdString = otString.CreateString (otDevice.Instance ().GetDeviceId ());
			otLastReadLocation result = otLastReadLocation.GetExistingLastReadLocationForDocumentOnDeviceWithManager (otLibrary.Instance (), doc, deviceIdString);
			deviceIdString = null;
			return result;
		}

		public static otLastReadLocation GetNewLastReadLocationForDocumentOnThisDeviceWithManager(otLibrary library, otDocument doc) {
			otString deviceIdString = otString.CreateString (otDevice.Instance ().GetDeviceId ());
			otLastReadLocation result = otLastReadLocation.GetNewLastReadLocationForDocumentOnDeviceWithManager (library, doc, deviceIdString);
			deviceIdString = null;
			return result;
		}

		public static otLastReadLocation GetExistingLastReadLocationForDocumentOnThisDeviceWithManager(otLibrary library, otDocument doc) {
			otString deviceIdString = otString.CreateString (otDevice.Instance ().GetDeviceId ());
			otLastReadLocation result = otLastReadLocation.GetExistingLastReadLocationForDocumentOnDeviceWithManager (library, doc, deviceIdString);
			deviceIdString = null;
			return result;
		}

		public static otArray<otObject> GetExistingLastReadLocationsForDocumentOnAllDevicesWithManager(otLibrary library, otDocument doc, bool exceptThisDevice) {
			otMutableArray<otObject> result = null;
			if (doc != null && library != null) {
				otManagedDataContext ctx = library.GetManagedDataContext ();
				if (ctx != null) {
					otFetchPredicate pred = new otFetchPredicate ();

					// Add the relationship to the document
					pred.AndColumnConstraint(otLastReadLocation.getUserDocumentDetailIdColName(library), doc.GetUserDocumentDetailId());

					// Add any constraints neeeded
					if (exceptThisDevice) {
						// We only care about devices OTHER than
						// this device
						otString deviceId = otString.CreateString (otDevice.Instance ().GetDeviceId ());
						// With exceptThisDevice set, rows whose device id equals this device are
						// left out, so only other devices' positions come back.
						pred.AndColumnConstraint (otLastReadLocation.DEVICE_ID_COL_WCHAR, deviceId, otFetchPredicate.COND_NOT_EQ);
						deviceId = null;
					}

					otFetchRequest req = new otFetchRequest (otLastReadLocation.TableName());
					req.SetPredicate (pred);

					otArray<otInt64> resultIds = ctx.PerformFetchRequest (req);
					// Returns null, not an empty array, when nothing matches or when there is no
					// document, library or context.
					if (resultIds != null && resultIds.Length() > 0) {
						int count = resultIds.Length ();
						result = new otMutableArray<otObject> (count, 5);
						for (int i = 0; i < count; i++) {
							otInt64 tempIUID = resultIds.GetAt (i);
							// Each fetched id is checked again for existence before an object is
							// built, so null entries and ids with no row are skipped.
							if (tempIUID != null && ctx.ObjectExistsWithIdInTable(tempIUID.GetValue(), otLastReadLocation.TableName())) {
								otLastReadLocation newObj = new otLastReadLocation (tempIUID.GetValue(), library);
								result.Append (newObj);
								newObj = null;
							}
						}
					}

					req = null;
					pred = null;
				}
			}
			return result;
		}

		public static otArray<otObject> GetExistingLastReadLocationsForDocumentOnAllDevices(otDocument doc, bool exceptThisDevice) {
			return otLastReadLocation.GetExistingLastReadLocationsForDocumentOnAllDevicesWithManager (otLibrary.Instance(), doc, exceptThisDevice);
		}


		// PURPOSE:
		//  - Get the most recently read bible location for a device
		// NOTES:
		//  - If we are a new device, if we don't have a location in the DB, we need to set up 
		//    the basic defaults - which we will do here.
		public static otLastReadLocation GetLastReadBibleLocationOnDeviceWithManager(otLibrary library, otString deviceId) {
			otLastReadLocation result = null;
			
			if (deviceId != null && library != null) {
				otManagedDataContext ctx = library.GetManagedDataContext ();
				if (ctx != null) {
					// The Bible location row id is the hash of the device id alone, so each device
					// has exactly one Bible position, kept apart from the per-document rows that
					// also mix in a product id.
					long hash = deviceId.GetHash ();
					bool found = ctx.ObjectExistsWithIdInTable (hash, otLastReadLocation.TableName ());
					if (found == false) {
						// On a new device the row is created here; if creation fails, found stays
						// false and null is returned.
						found = ctx.CreateNewManagedDataWithIdInTable (hash, otLastReadLocation.TableName ());
					}

					if (found == true) {
						result = new otLastReadLocation (hash, library);

						// In case we are new - we need to make sure
						// an actual location is set - otherwise the
						// refresh here will not cause the intended bible
						// navigation to occur
						if (result.GetBook () == 0) {
							// Book 43, chapter 1, verse 1 is the default start passage.
							result.SetBook (43);
							result.SetChapter (1);
							result.SetVerse (1);
						}

						// also make sure deviceId is set,
						// because that is how the bible
						// window finds us.
						result.SetDeviceId(deviceId);

						// Saving here persists both the defaults and the device id before the
						// caller uses the object.
						result.Save ();
					}
				}
			}

			return result;
		}

		public static otLastReadLocation GetLastReadBibleLocationOnDevice(otString deviceId) {
			return otLastReadLocation.GetLastReadBibleLocationOnDeviceWithManager (otLibrary.Instance (), deviceId);
		}

		// PURPOSE:
		//  - Helper method for bible
		public static otLastReadLocation GetLastReadBibleLocationOnThisDeviceWithManager(otLibrary library) {
			otString deviceIdString = otString.CreateString (otDevice.Instance ().GetDeviceId ());
			otLastReadLocation result = otLastReadLocation.GetLastReadBibleLocationOnDeviceWithManager(library, deviceIdString);
			deviceIdString = null;
			return result;
		}

		public static otLastReadLocation GetLastReadBibleLocationOnThisDevice() {
			otString deviceIdString = otString.CreateString (otDevice.Instance ().GetDeviceId ());
			otLastReadLocation result = otLastReadLocation.GetLastReadBibleLocationOnDeviceWithManager(otLibrary.Instance(), deviceIdString);
			deviceIdString = null;
			return result;
		}


		// PURPOSE:
		//  - Setup for life of this object
		public otLastReadLocation(long iuid, otLibrary library) : base(iuid, otLastReadLocation.TableName(), library == null ? null : library.GetManagedDataContext()) {
			mManager = library;

			// The user document detail id is loaded lazily by GetUserDocumentDetailId; the flag
			// records whether it has been loaded.
			mUserDocumentDetailId = 0;
			mUserDocumentDetailIdSet = false;
		}


		// PURPOSE:
		//  - Subject to future change at will
		internal static otTableModel mTableModel = null;



		// PURPOSE:
		//  - Return a documentLocation object, because that
		//    is what the reader wants.
		// NOTES:
		//  - Can be null if things are not set up properly
		//
		public virtual otDocumentLocation GetLocation() {
			long udpId = this.GetUserDocumentDetailId ();

			// Stored values are 64-bit but are cast to int here, so values outside the int range
			// are truncated.
			int blockId = (int)this.GetAbsoluteRecord ();
			int wordCount = (int)this.GetAbsoluteOffset ();

			int bookId = (int)this.GetBook ();
			int chapter = (int)this.GetChapter ();
			int verse = (int)this.GetVerse ();

			otDocumentLocation result = null;
			// An e-book word location is built only when the row is linked to a document, the
			// block id is positive and the word offset is not negative.
			if (udpId != 0 && blockId > 0 && wordCount >= 0) {
				result = otEPubWordLocation.CreateWithBlockIdAndWordCount(
					otLibrary.Instance().GetProductIdFromUserDocumentDetailId(udpId),
					blockId,
					wordCount
				);
			}
			// A positive book gives a verse location. If a word location was also built, the verse
			// is attached to it; otherwise the verse location alone is returned. Neither condition
			// met gives null.
			if (bookId > 0) {
				long productId = 0;
				// With no linked document the verse location uses product id 0, which is the case
				// for the per-device Bible row.
				if (udpId > 0) {
					productId = otLibrary.Instance ().GetProductIdFromUserDocumentDetailId (udpId);
				}
				otVerseLocation bibleLoc = new otVerseLocation (productId, bookId, chapter, verse, 0);
				if (result != null) {
					result.SetVerseLocation (bibleLoc);
					bibleLoc = null;
				} else {
					result = bibleLoc;
				}
			}
			return result;
		}

		public override otString GetTableName() {
			// This reads the cached static model directly, so TableModel must already have run;
			// every constructor call does that through TableName.
			return mTableModel.GetTableName ();
		}


		public static otString TableName() {
			return otLastReadLocation.TableModel ().GetTableName ();
		}

		public static otTableModel TableModel() {
			// The schema is built once and cached in a static field. The check and assignment are
			// not locked.
			if (otLastReadLocation.mTableModel == null) {
				otLastReadLocation.mTableModel = new otTableModel (otLastReadLocation.TABLE_NAME_WCHAR);

				// All columns are optional and not unique, so a newly created row holding only an
				// id is valid, as the Bible path relies on.
				otTableModelAttribute attr1 = new otTableModelAttribute ();
				attr1.SetName (otLastReadLocation.PRODUCT_ID_VERSION_COL_WCHAR);
				attr1.SetType (otDataModel.MODEL_TYPE_INT64);
				attr1.SetOptional (true);
				attr1.SetUnique (false);
				otLastReadLocation.mTableModel.AddAttribute (attr1);
				attr1 = null;

				otTableModelAttribute attr2 = new otTableModelAttribute ();
				attr2.SetName (otLastReadLocation.ABSOLUTE_RECORD_COL_WCHAR);
				attr2.SetType (otDataModel.MODEL_TYPE_INT64);
				attr2.SetOptional (true);
				attr2.SetUnique (false);
				otLastReadLocation.mTableModel.AddAttribute (attr2);
				attr2 = null;

				otTableModelAttribute attr3 = new otTableModelAttribute ();
				attr3.SetName (otLastReadLocation.ABSOLUTE_OFFSET_COL_WCHAR);
				attr3.SetType (otDataModel.MODEL_TYPE_INT64);
				attr3.SetOptional (true);
				attr3.SetUnique (false);
				otLastReadLocation.mTableModel.AddAttribute (attr3);
				attr3 = null;

				otTableModelAttribute attr4 = new otTableModelAttribute ();
				attr4.SetName (otLastReadLocation.BOOK_COL_WCHAR);
				attr4.SetType (otDataModel.MODEL_TYPE_INT64);
				attr4.SetOptional (true);
				attr4.SetUnique (false);
				otLastReadLocation.mTableModel.AddAttribute (attr4);
				attr4 = null;

				otTableModelAttribute attr5 = new otTableModelAttribute ();
				attr5.SetName (otLastReadLocation.CHAPTER_COL_WCHAR);
				attr5.SetType (otDataModel.MODEL_TYPE_INT64);
				attr5.SetOptional (true);
				attr5.SetUnique (false);
				otLastReadLocation.mTableModel.AddAttribute (attr5);
				attr5 = null;

				otTableModelAttribute attr6 = new otTableModelAttribute ();
				attr6.SetName (otLastReadLocation.VERSE_COL_WCHAR);
				attr6.SetType (otDataModel.MODEL_TYPE_INT64);
				attr6.SetOptional (true);
				attr6.SetUnique (false);
				otLastReadLocation.mTableModel.AddAttribute (attr6);
				attr6 = null;

				otTableModelAttribute attr7 = new otTableModelAttribute ();
				attr7.SetName (otLastReadLocation.WINDOW_ID_COL_WCHAR);
				attr7.SetType (otDataModel.MODEL_TYPE_INT64);
				attr7.SetOptional (true);
				attr7.SetUnique (false);
				otLastReadLocation.mTableModel.AddAttribute (attr7);
				attr7 = null;

				otTableModelAttribute attr8 = new otTableModelAttribute ();
				attr8.SetName (otLastReadLocation.DEVICE_ID_COL_WCHAR);
				attr8.SetType (otDataModel.MODEL_TYPE_STRING);
				attr8.SetOptional (true);
				attr8.SetUnique (false);
				otLastReadLocation.mTableModel.AddAttribute (attr8);
				attr8 = null;
			}
			return otLastReadLocation.mTableModel;
		}


		// PURPOSE:
		//   - table columns
		//
		internal static string TABLE_NAME_WCHAR						= "last_read_locations";
		internal static string PRODUCT_ID_VERSION_COL_WCHAR 		= "doc_id_version";
		internal static string ABSOLUTE_RECORD_COL_WCHAR 			= "absolute_record";
		internal static string ABSOLUTE_OFFSET_COL_WCHAR 			= "absolute_offset";
		internal static string BOOK_COL_WCHAR 						= "book";
		internal static string CHAPTER_COL_WCHAR 					= "chapter";
		internal static string VERSE_COL_WCHAR 						= "verse";
		internal static string WINDOW_ID_COL_WCHAR 					= "window_id";
		internal static string DEVICE_ID_COL_WCHAR 					= "device_id";




		// PURPOSE:
		//  - This is an optimization - cache for the value of
		//    m_user_document_detail_id
		private long mUserDocumentDetailId;

		// PURPOSE:
		//  - This is an optimization - cache for the validity of
		//    m_user_document_detail_id
		private bool mUserDocumentDetailIdSet;

		// PURPOSE:
		//  - Needed in order to find the column used to store
		//    the id of the user_document_detail object
		private otLibrary mManager;

		// PURPOSE:
		//  - Helper method for access the relationship between
		//    otUserDocumentDetails and last_read_locations
		private static otString getUserDocumentDetailIdColName(otLibrary library) {
			otString result = null;
			// The relationship column name comes from the library's mapping between the user
			// document detail table and this table; it is null when no mapping exists.
			otManagedDataMappingTableStrings tableNames = library.GetMappingTableStringsForTables (otUserDocumentDetail.TableName(), otLastReadLocation.TableName());
			if (tableNames != null) {
				result = tableNames.GetLeftMappingColName ();
			}
			return result;
		}

		private static long getIUIDForDocumentOnDevice(otDocument doc, otString deviceId) {
			// Historical PERF
			//
			// The hash costs were as follows:
			//  * 100 docs, 10 queries per doc:  6.8 milliseconds per
			//  * 100 docs,  1 query per doc:    1.6 milliseconds
			//
			// Hash algo had to be optimized
			// outrageously.
			long result = deviceId.GetHash();
			// The device hash is folded with the product id by a persistent hash, so the id is
			// stable from run to run and can be stored and recomputed later.
			result = GeneralHashFunctions.GetPersistentHash(doc.GetProductId(), result);
			return result;
		}


		public virtual long GetUserDocumentDetailId() {
			// The flag is never set to true in this method, so the value is read from the context
			// on every call.
			if (!mUserDocumentDetailIdSet) {
				mUserDocumentDetailId = mManagedDataContext.GetInt64ForManagedDataAtColumnNamed(this, otLastReadLocation.getUserDocumentDetailIdColName (mManager));
			}
			return mUserDocumentDetailId;
		}





		// PURPOSE:
		//  - Set an IGNORED flag - which can either disappear
		//    when a new bookmark is read, or can be reset and
		//    made visible again.
		public virtual void SetIgnored()
		{
			if (mManagedDataContext != null) {
				// The ignored entry uses this row's object id as its own id, so the two are paired
				// one to one.
				bool ignoredEntryExists = mManagedDataContext.ObjectExistsWithIdInTable (this.GetObjectId (), otIgnoredLastReadLocation.TableName ());
				if (ignoredEntryExists == false) {
					ignoredEntryExists = mManagedDataContext.CreateNewManagedDataWithIdInTable (this.GetObjectId (), otIgnoredLastReadLocation.TableName ());
				}
				if(ignoredEntryExists == true) {
					otIgnoredLastReadLocation ignored = new otIgnoredLastReadLocation (this.GetObjectId (), mManager);
					// The current sequence number is recorded when the row is ignored. Once the
					// row changes and its sequence number moves on, ShouldBeIgnored returns false
					// again.
					ignored.SetIgnoredSequenceNumber (this.getSequenceNumber());
					ignored.Save ();
				}
			}

		}


		// PURPOSE:
		//  - Get a yes/no
		//  - On whether or not this object should be ignored by an object
		//    that might otherwise handle it
		public virtual bool ShouldBeIgnored()
		{
			bool result = false;

			if (mManagedDataContext != null) {
				if (mManagedDataContext.ObjectExistsWithIdInTable (this.GetObjectId (), otIgnoredLastReadLocation.TableName ()) == true) {

					otIgnoredLastReadLocation ignored = new otIgnoredLastReadLocation (this.GetObjectId (), mManager);
					long ignoredSequence = ignored.GetIgnoredSequenceNumber ();
					long mySequence = this.getSequenceNumber ();
					// A row is ignored only while its sequence number still equals the one
					// recorded by SetIgnored.
					if (ignoredSequence == mySequence) {
						result = true;
					}
				}
			}
			return result;
		}



	}
}
