/*
 * Stores and looks up CUID lists keyed by book, chapter and verse in a file laid out as a
 * four-level tree of 177-entry Int32 arrays. Levels 0 to 2 hold file offsets of the next level's
 * array, where 0 means no child, and level 3 holds a zero-terminated CUID list. Readers parse the
 * header to find the level-0 array, then walk down, caching each loaded level in mHash so that
 * lookups sharing a book or chapter reread only the deeper levels. Writers queue CUIDs with
 * AddCUIDAtLocation and then call CommittData, which writes the header and the whole tree.
 */
using System;
using System.Linq;
using core.sybeTor.bibleInfo;
using core.sybeTor.library;
using core.sybeTor.location;
using core.sybeTor.util;
using core.deprecated.dortaRia.common;
using core.talleVia.prideDexs;
using core.talleVia.@file;
using core.talleVia.logging;
using core.talleVia.storage;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;

namespace core.pelteTo
{
	internal class RCFastVerseIndex : otObject
	{
		private void convHelper()
		{
		}

		/// <summary>
		/// Used as the monitor for lookups. C# lock is reentrant, so CreateCUIDsForLocations can
		/// call CreateCUIDsAtLocation while already holding it.
		/// </summary>
		protected  otThreadMutex  mLock;
		protected  IStorageFile  mFVIFile;
		protected  otFile  mFileStream;
		
		protected  int  mNumHashLevels;
		/// <summary>
		/// mHash[level] is the 177-entry array currently loaded for that level, and
		/// mHashOffsets[level] is where that array lives in the file.
		/// </summary>
		protected  int[][]  mHash;
		/// <summary>
		/// mHashValues[level] is the key at that level whose child array is loaded into level + 1,
		/// or -1 when none is; LoadDataForHashBytes compares against it to skip rereads.
		/// </summary>
		protected  int[]  mHashValues;
		protected  int[]  mHashOffsets;
		/// <summary>
		/// Keys requested per level, with book, chapter and verse in slots 0 to 2.
		/// </summary>
		protected  int[]  mHashBytes;
		
		/// <summary>
		/// Scratch buffer of 177 Int32s (708 bytes) reused by every read and write, so no two file
		/// operations may interleave.
		/// </summary>
		protected  byte[]  mTempData;
		protected  int  mTempDataLen;
		
		protected  otByteParser  mByteParser;
		protected  otByteBuilder  mByteBuilder;
		
		protected  int[]  mCUIDs;
		protected  int[]  mRangeCUIDs;
		
		/// <summary>
		/// Pending writes indexed as [book][chapter][verse][slot]. AddCUIDAtLocation allocates them
		/// lazily and CommittData releases them.
		/// </summary>
		protected  int[][][][]  mDataToCommit;
		
		protected  otBCV  mBCV;
		
		protected  bool  mValid;

		
		internal const int MAX_CUIDS = 177;
		internal const int MAX_DATA_PER_LEVEL = 177;
		internal const int MAX_DATA_WITH_PSALMS = 177;
		internal const int MAX_CUIDS_PER_REQUEST = 177;
		
		public RCFastVerseIndex (IStorageFile file, bool forWriting)
		{
			mLock = new otThreadMutex();
			mFVIFile = file;
			mBCV = null;
			
			// Four levels: book, chapter, verse, then the CUID list.
			int x = 4;
			mNumHashLevels = x;
			mHash = new int[mNumHashLevels][];
			mHashOffsets = new int[mNumHashLevels];
			mHashValues = new int[mNumHashLevels];
			for (int i = 0; i < mNumHashLevels; i++) {
				mHash[i] = new int[177];
				// -1 marks that no level is loaded, so the first lookup loads every level.
				mHashOffsets [i] = -1;
				mHashValues [i] = -1;
				
				for (int j = 0; j < 177; j++)
					mHash [i] [j] = 0;
			}
			
			mHashBytes = new int[mNumHashLevels];
			
			mDataToCommit = null;
			
			mTempDataLen = 177 * 4;
			mTempData = new byte[mTempDataLen];
			mByteParser = new otByteParser();
			mByteBuilder = otByteBuilder.Instance();
			
			mFileStream = otFile.CreateInstance();
			
			mFileStream.Open(mFVIFile, forWriting ? otFile.RDWR : otFile.RDONLY);
			
			mValid = true;
			// A file opened for writing gets its header from CommittData, so only readers parse it
			// here; parsing also loads level 0.
			if (!forWriting)
				ParseFileHeader();
		}  
		
		public virtual void Close()
		{
			if (mFileStream == null)
				return;
			mFileStream.Close();
			mFileStream = null;
		}
		
		/// <summary>
		/// Close sets mFileStream to null, so a second call (explicit close and then finalizer)
		/// does nothing.
		/// </summary>
		~RCFastVerseIndex ()
		{
			Close ();
		}
		
		/// <summary>
		/// maxHits -1 means no limit other than the 177-slot result.
		/// </summary>
		public virtual int[] CreateCUIDsInRange (otVerseLocation start, otVerseLocation end)
		{
			return CreateCUIDsInRange (start, end, -1);
		}
		
		public virtual int[] CreateCUIDsInRange (otVerseLocation start, otVerseLocation end, int maxHits)
		{
			// Locations are expanded using the verse data of the start location's product, falling
			// back to the KJV info when that resource has none.
			otBibleInfo verseInfo = otLibrary.Instance ().GetDocumentFromProductId (start.GetProductId ()).GetMainEPubResource ().GetVerseData ();
			if (verseInfo == null)
				verseInfo = otKJVBibleInfo.GetInstance ();
			
			otArray<otVerseLocation> locations = verseInfo.GetOrderedLocationsInRange (start, end);
			
			int[] cuids = CreateCUIDsForLocations (locations, maxHits);
			
			return cuids;
		}
		
		public virtual int[] CreateCUIDsForLocations (otArray<otVerseLocation> locations)
		{
			return CreateCUIDsForLocations (locations, -1);
		}
		
		/// <summary>
		/// Returns a 177-slot array of distinct CUIDs in location order, ended by the first 0
		/// unless it is full. Out-of-range locations, including book 0, are skipped. A positive
		/// maxHits stops collection once maxHits - 1 CUIDs are stored; for example, maxHits 5 stops
		/// at 4.
		/// </summary>
		public virtual int[] CreateCUIDsForLocations (otArray<otVerseLocation> locations, int maxHits)
		{
			int[] cuids = new int[177];
			int cuidsIndex = 0;
			
			lock (mLock) {
				if (mBCV == null)
					mBCV = new otBCV();
				
				for (int i = 0; i < locations.Length(); i++) {
					otVerseLocation loc = locations.GetAt(i);
					
					if ((loc.GetBook() <= 0) || (loc.GetBook() > 177) || (loc.GetChapter() < 0) || (loc.GetChapter() > 177) || (loc.GetVerse() < 0) || (loc.GetVerse() > 177)) {
						continue;
					}
					
					// Reuses a single otBCV to turn the location into the book, chapter and verse
					// keys.
					mBCV.SetBCV(loc);
					
					int[] locationCUIDs = CreateCUIDsAtLocation(mBCV.GetBook(), mBCV.GetChapter(), mBCV.GetVerse());
					
					for (int j = 0; locationCUIDs != null && j < 177; j++) {
						int cuid;
						cuid = locationCUIDs [j];
						if (cuid == 0)
							break;
						
						//If this CUID already exists in our list, don't add it again
						bool exists = false;
						// A linear scan of the collected CUIDs up to the first 0 keeps a CUID
						// shared by several verses from being added twice.
						for (int k = 0; k < 177; k++) {
							if (cuids [k] == 0)
								break;
							if (cuid == cuids [k]) {
								exists = true;
								break;
							}
						}
						
						if (!exists) {
							if (cuidsIndex >= 177)
								break;
							cuids [cuidsIndex] = cuid;
							cuidsIndex++;
							if (cuidsIndex >= 177 || (maxHits > 0 && cuidsIndex >= maxHits - 1))
								break;
						}
					}
					
					locationCUIDs = null;
					if (cuidsIndex >= 177 || (maxHits > 0 && cuidsIndex > 0 && cuidsIndex >= maxHits - 1))
						break;
				}
			}
			
			return cuids;
		}
		
		
		/// <summary>
		/// Returns null for out-of-range keys, or when any level on the path has no entry.
		/// </summary>
		public virtual int[] CreateCUIDsAtLocation (int book, int chapter, int verse)
		{
			if ((book > 177) || (chapter > 177) || (verse > 177) || book < 0 || chapter < 0 || verse < 0)
				return null;
			
			int[] cuids = null;
			
			//let's lock the fvi file and look up all the cuids
			lock (mLock) {
				mHashBytes [0] = book;
				mHashBytes [1] = chapter;
				mHashBytes [2] = verse;
				cuids = CreateCUIDsForHashBytes();
			}
			
			return cuids;
		}
		
		/// <summary>
		/// Copies the level-3 list up to its first 0 into a new 177-slot array, so the result is
		/// not overwritten when the next lookup reuses mHash.
		/// </summary>
		protected virtual int[] CreateCUIDsForHashBytes ()
		{
			//Validate the module
			if (mNumHashLevels > 4 || mNumHashLevels < 0)
				return null;
			
			if (LoadDataForHashBytes(mHashBytes, false)) {
				int numCUIDsFound = 0;
				int[] newCUIDArray = new int[177];
				
				newCUIDArray [0] = 0;
				int maxIndex = 177;

				if (mHashBytes [0] == 19)
					maxIndex = 177;

				for (int i = 0; i < maxIndex; i++) {
					int cuid = mHash [mNumHashLevels - 1] [i];
					if (cuid == 0) {
						newCUIDArray [numCUIDsFound] = 0;
						break;
					}
					
					newCUIDArray [numCUIDsFound] = cuid;
					numCUIDsFound++;
				}
				
				return newCUIDArray;
			}
			
			return null;
		}

		protected virtual bool LoadDataForHashBytes (int[] hashBytes, bool createHashAsNeeded)
		{
			//This method populates an array of integers on each level of the fast verse index.  If createEmptyArrays is YES, it
			//will create empty arrays if none existed before.  If it is no, it will return NO if those arrays do not previously
			//exist.  CreateEmptyArray will only return NO if hte file has already been committed.
			
			//Validate the module
			if (mNumHashLevels > 4 || mNumHashLevels < 0)
				return false;
			
			if (mFileStream == null || !mFileStream.IsOpen())
				return false;
			
			if (!mValid)
				return false;
			
			bool retSuccess = true;
			
			//start confirming that we have the data on each level
			for (int i = 1; i < mNumHashLevels; i++) {
				if (mHashValues [i - 1] != hashBytes [i - 1]) {
					int offset = mHash [i - 1] [hashBytes [i - 1]];
					// An offset of 0 means no child was written for that key.
					if (offset > 0) {
						//We have a file offset, so let's load that data
						mHashOffsets [i] = offset;
						ReadHashAtLevel(i);
						mHashValues [i - 1] = hashBytes [i - 1];
					}
					else if (createHashAsNeeded) {
						//Data does not already exist, so let's create it
						if (CreateNewHashAtLevel(i) < 0) {
							retSuccess = false;
							break;
						}
						else {
							// Records the new child's offset in the parent and rewrites the parent
							// in place, so the file points to the new array.
							mHash [i - 1] [hashBytes [i - 1]] = mHashOffsets [i];
							CommitHashAtLevel(i - 1);
							mHashValues [i - 1] = hashBytes [i - 1];
						}
					}
					else {
						retSuccess = false;
						break;
					}
				}
			}
			return retSuccess;
		}

		/// <summary>
		/// Rewrites the whole level array at its recorded offset, so mHashOffsets[level] must
		/// already be set.
		/// </summary>
		protected virtual void CommitHashAtLevel (int level)
		{
			if (level > 4 || level < 0)
				return;
			
			int it;

			int maxIndex = 177;

			if (level != 0 && mHashValues [0] == 19)
				maxIndex = 177;
			
			mByteBuilder.Initialize(mTempData);
			
			for (it = 0; it < maxIndex; it++) {
				mByteBuilder.PutNextInt32_Arm(mHash [level] [it]);
			}
			
			mFileStream.Write(mTempData, maxIndex * 4, mHashOffsets [level]);
			mFileStream.otFlush();
		}

		protected virtual void ReadHashAtLevel (int level)
		{
			if (level > 4 || level < 0 || mNumHashLevels > 4 || mNumHashLevels < 0)
				return;

			int maxIndex = 177;

			if (level != 0 && mHashValues [0] == 19)
				maxIndex = 177;

			mFileStream.Seek (mHashOffsets [level], otEnum.SeekDir.Seek_Set);
			mFileStream.Read (mTempData, 0, maxIndex * 4);
			mByteParser.Initialize (mTempData);

			for (int i = 0; i < maxIndex; i++) {
				mHash [level] [i] = mByteParser.NextInt32_FromArm ();
			}

			// A newly loaded level invalidates the cached keys of itself and every deeper level,
			// because their children were found through the old array.
			for (int i = level; i < mNumHashLevels; i++) {
				mHashValues [i] = -1;
			}
		}

		/// <summary>
		/// Appends a zeroed array at the end of the file, makes it the current array for the level
		/// and returns its offset.
		/// </summary>
		protected virtual int CreateNewHashAtLevel (int level)
		{
			if (level > 4 || level < 0 || mNumHashLevels > 4 || mNumHashLevels < 0)
				return -1;
			
			int maxIndex = 177;

			if (level != 0 && mHashValues [0] == 19)
				maxIndex = 177;

			//zero out the structure
			mByteBuilder.Initialize(mTempData);
			for (int i = 0; i < maxIndex; i++) {
				mByteBuilder.PutNextInt32_Arm(0);
				mHash [level] [i] = 0;
			}
			
			mHashOffsets [level] = mFileStream.otFileLength();
			mFileStream.Write(mTempData, maxIndex * 4, mHashOffsets[level]);
			mFileStream.otFlush();
			
			for (int i = level; i < mNumHashLevels; i++) {
				mHashValues [i] = -1;
			}
			
			return mHashOffsets [level];
		}

		public virtual bool IsValid ()
		{
			return mValid;
		}

		/// <summary>
		/// Queues a CUID for a later commit without writing anything to the file. Only the first
		/// 176 slots are filled, leaving the last one as a 0 terminator. A duplicate or a full list
		/// leaves the list unchanged.
		/// </summary>
		public virtual void AddCUIDAtLocation (int book, int chapter, int verse, int cuid)
		{
			if ((book > 177) || (chapter > 177) || (verse > 177) || book < 0 || chapter < 0 || verse < 0)
				return;
			
			if (mDataToCommit == null) {
				mDataToCommit = new int[177][][][];
				for (int i = 0; i < 177; i++)
					mDataToCommit [i] = null;
			}
			
			if (mDataToCommit [book] == null) {
				mDataToCommit [book] = new int[177][][];
				for (int i = 0; i < 177; i++)
					mDataToCommit [book] [i] = null;
			}
			
			if (mDataToCommit [book] [chapter] == null) {
				mDataToCommit [book] [chapter] = new int[177][];
				for (int i = 0; i < 177; i++)
					mDataToCommit [book] [chapter] [i] = null;
			}
			
			if (mDataToCommit [book] [chapter] [verse] == null) {
				mDataToCommit [book] [chapter] [verse] = new int[177];
				for (int i = 0; i < 177; i++)
					mDataToCommit [book] [chapter] [verse] [i] = 0;
			}
			
			for (int i=0; i < 176; i++) {
				if (mDataToCommit[book][chapter][verse][i] == cuid) {
					break;
				}
				else if (mDataToCommit[book][chapter][verse][i] == 0) {
					mDataToCommit [book] [chapter] [verse] [i] = cuid;
					break;
				}
			}
		}

		/// <summary>
		/// Writes children before parents, so each parent array can hold offsets of arrays already
		/// written: first the verse lists, then each chapter's verse array, then each book's
		/// chapter array. The book-level array is written first as a zero placeholder at curOffset
		/// and rewritten at the end with the real offsets.
		/// </summary>
		public virtual void CommittData ()
		{
			WriteFileHeader();
			
			// Taken right after the header write, so the book-level array starts where the
			// header's stored offset points.
			int curOffset = mFileStream.Tell();
			
			int[] bookLevel = new int[177];
			for (int i = 0; i < 177; i++)
				bookLevel [i] = 0;
			
			CommitDWORDArray(bookLevel, 177);
			ot_DeprecatedBookLocation defLoc = new ot_DeprecatedBookLocation();
			
			for (int book = 0; mDataToCommit != null && book < 177; book++) {
				if (mDataToCommit [book] != null) {
					int[] chLevel = new int[177];
					for (int k = 0; k < 177; k++)
						chLevel [k] = 0;
					
					for (int chapter = 0; chapter < 177; chapter++) {
						if (mDataToCommit [book] [chapter] != null) {
							int[] verseLevel = new int[177];
							for (int k = 0; k < 177; k++)
								verseLevel [k] = 0;

							for (int verse = 0; verse < 177; verse++) {
								if (mDataToCommit [book] [chapter] [verse] != null) {
									int count = 0;
									// count is the number of CUIDs plus one, so the 0 terminator
									// is written too; for example, 3 CUIDs give 4 Int32s, or 16
									// bytes.
									for (; count < 176 && mDataToCommit [book] [chapter] [verse] [count] != 0; count++) {
									}
									count++;
									if (count > 0) {
										verseLevel [verse] = mFileStream.Tell();
										CommitDWORDArray(mDataToCommit [book] [chapter] [verse], count);
									}

									// Each entry is released as soon as it is written, which keeps
									// memory bounded.
									mDataToCommit [book] [chapter] [verse] = null;
								}
							}
							chLevel [chapter] = mFileStream.Tell();

							CommitDWORDArray(verseLevel, 177);

							verseLevel = null;

							mDataToCommit [book] [chapter] = null;
						}
					}
					bookLevel [book] = mFileStream.Tell();
					CommitDWORDArray(chLevel, 177);
					chLevel = null;
					
					mDataToCommit [book] = null;
				}
			}
			
			// Returns to the placeholder and overwrites it with the offsets that are now known.
			mFileStream.Seek(curOffset, otEnum.SeekDir.Seek_Set);
			CommitDWORDArray(bookLevel, 177);
			
			bookLevel = null;
			
			mDataToCommit = null;
		}

		/// <summary>
		/// Appends len Int32s at the current position. Lengths outside 0 to 177 are skipped, since
		/// mTempData holds at most 177.
		/// </summary>
		protected virtual void CommitDWORDArray (int[] array, int len)
		{
			int it;
			
			if (len < 0 || len > 177)
				return;
			
			mByteBuilder.Initialize(mTempData);
			
			for (it = 0; it < len; it++) {
				mByteBuilder.PutNextInt32_Arm(array[it]);
			}
			
			mFileStream.Write(mTempData, len * 4);
			mFileStream.otFlush();
		}

		/// <summary>
		/// The header is a list of records, each an Int16 tag and an Int16 size, ended by tag
		/// 0x0960. Tag 0x0962 carries the Int32 offset of the level-0 array, and other tags are
		/// skipped by their size. More than 1000 records marks the index invalid, after which every
		/// lookup fails.
		/// </summary>
		protected virtual void ParseFileHeader ()
		{
			if (mByteParser == null || mFileStream == null || !mFileStream.IsOpen() || mTempData == null)
				return;
			
			mFileStream.Seek(0, otEnum.SeekDir.Seek_Set);
			// Only the first mTempDataLen bytes are read, so the header must fit in 708 bytes.
			int bytesRead = mFileStream.Read(mTempData, mTempDataLen);
			if (bytesRead <= 0)
				return;
			
			mByteParser.Initialize(mTempData, bytesRead);
			
			int newTag = mByteParser.NextInt16_FromArm();
			int newSize = mByteParser.NextInt16_FromArm();
			
			int count = 0;
			
			while (newTag != 0x0960) {
				if (newTag == 0x0961) {
					if (mByteParser.NextInt16_FromArm() != 1) {
						// Incorrect header size
					}
				}
				else if (newTag == 0x0962) {
					mHashOffsets [0] = mByteParser.NextInt32_FromArm();
				}
				else {
					mByteParser.SkipWord(newSize);
				}
				
				newTag = mByteParser.NextInt16_FromArm();
				newSize = mByteParser.NextInt16_FromArm();
				
				count++;
				
				if (count > 1000) {
					mValid = false;
					break;
				}
			}
			
			if (mValid)
				ReadHashAtLevel(0);
			else
				otLogger.Instance().LogError((string)otString.StringWithFormat("Error parsing file header for %@", new object[] { mFVIFile.GetPath() }));
		}

		/// <summary>
		/// Clears level 0 and sets its offset to 150, the byte length of the header written here: 6
		/// for tag 0x0961, 8 for tag 0x0962 with its Int32, 132 for tag 0x0963 with 64 Int16s, and
		/// 4 for the 0x0960 end record.
		/// </summary>
		protected virtual void WriteFileHeader ()
		{
			int level;
			for (int i = 0; i < 177; i++) {
				mHash [0] [i] = 0;
			}
			
			mHashOffsets [0] = 150;

			mByteBuilder.Initialize(mTempData);
			
			mByteBuilder.PutNextInt16_Arm(0x0961); //tag
			mByteBuilder.PutNextInt16_Arm(0x0001); //size of file header
			mByteBuilder.PutNextInt16_Arm(0x0002); //number of bytes for the size
			
			mByteBuilder.PutNextInt16_Arm(0x0962); //tag
			mByteBuilder.PutNextInt16_Arm(0x0002); //number of bytes for the file offset
			mByteBuilder.PutNextInt32_Arm(mHashOffsets[0]); //offset to file itself
			
			level = 64; //size of 1st level

			mByteBuilder.PutNextInt16_Arm(0x0963);
			mByteBuilder.PutNextInt16_Arm(level);
			for (int i = 0; i < level; i++) {
				mByteBuilder.PutNextInt16_Arm(0x0000);
			}

			mByteBuilder.PutNextInt16_Arm(0x0960);
			mByteBuilder.PutNextInt16_Arm(0x0000);
			
			// Written at offset 0; CommittData takes the stream position after this write as the
			// start of the book-level array.
			mFileStream.Write(mTempData, mByteBuilder.Index(), 0);
			mFileStream.otFlush();
		}
	}
}
