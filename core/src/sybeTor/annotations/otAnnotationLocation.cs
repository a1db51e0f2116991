/*
 * Wraps one row of the annotation_locations table as a managed object, reading and writing each
 * column through the base class's typed column accessors. A row can hold verse coordinates (book,
 * chapter, verse), ePub word coordinates (block hash plus word indexes), or both.
 * GetDocumentLocation and GetEndLocation turn those columns into location objects: a word location
 * built from the block hash gets the verse location attached to it, and the verse location stands
 * alone when there is no hash. The two overlap tests rest on those two methods. The static helpers
 * derive repeatable row ids from the same coordinates, rebuild the stored start and end phrases
 * from the current ePub inside a context transaction, and build the table model on first use and
 * reuse it afterwards.
 */
using core.talleVia;
using System.Threading.Tasks;
using core.sybeTor.ePub;
using core.sybeTor.ePub.index;
using core.sybeTor.ePub.util;
using core.sybeTor.ePub.contentParsing.writers;
using core.sybeTor.library;
using core.sybeTor.location;
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.types;
using core.talleVia.util;

namespace core.sybeTor.annotations{
	/// <summary>
	/// Each instance is bound to one row id and to the data context of the manager passed to the
	/// constructor. The same manager is used to find the linked annotation, to write verse ranges
	/// directly and to look up version-info links.
	/// </summary>
	internal class otAnnotationLocation : otManagedData, IAnnotationLocation
	{
        /// <summary>
        /// This name is handed to otTableModel. TableName() reads the name back from the model, not
        /// from this field.
        /// </summary>
        internal static string TABLE_NAME_WCHAR = "annotation_locations";
        internal const int TABLE_MODEL_VERSION = 1;
        /// <summary>
        /// The column the location-to-annotation relationship adds to this table.
        /// </summary>
        internal static string ANNOTATION_ID = "annotation_id";

        //all non nullable book/chapter/verse is a 1-based BCV index
        internal static string BOOK_BEGIN_COL = "book_begin";
        internal static string CHAPTER_BEGIN_COL = "chapter_begin";
        internal static string VERSE_BEGIN_COL = "verse_begin";

        /// <summary>
        /// End coordinates of the range. GetEndLocation reads them only when the end book is above
        /// zero, and SetVerseRange copies the start into them when no end verse is given.
        /// </summary>
        internal static string BOOK_END_COL = "book_end";
        internal static string CHAPTER_END_COL = "chapter_end";
        internal static string VERSE_END_COL = "verse_end";

        internal static string VERSIFICATION_COL = "versification"; //this is a versification index

      
        /// <summary>
        /// Block hash, word indexes and location index are the word-based coordinates.
        /// GetIUIDForWordBaseAnnotation hashes exactly these values together with the annotation
        /// id.
        /// </summary>
        internal static string BLOCK_HASH_COL = "block_hash";
        internal static string WORD_INDEX_BEGIN_COL = "word_index_begin";
        internal static string WORD_INDEX_END_COL = "word_index_end";
        internal static string LOCATION_INDEX_COL = "location_index";


        /// <summary>
        /// Text snippets taken around the begin and end words. AttemptToSetStartAndEndPhrase fills
        /// them from the ePub content and writes them only as a pair.
        /// </summary>
        internal static string END_PHRASE_COL = "end_phrase";
        internal static string START_PHRASE_COL = "start_phrase";

        internal static string TOTAL_WORD_SPAN_COL = "total_word_span";

        //we would reset this to timestamp when we have AnnotationLocations we are not sure
        //where to move for new version of the document as well as the highlights and/or
        //notes associated with them.  Most likely a result of a version upgrade of the ePub
        //that it won't find the same location using block hash as it did with the previous
        //version of the ePub
        internal static string INVALID_RECOVERY_COL = "invalid_recovery";

        /// <summary>
        /// The product id selects the ePub resource used to resolve the block hash. The product
        /// timestamp is written together with INVALID_RECOVERY when that block can no longer be
        /// found.
        /// </summary>
        internal static string PRODUCT_ID_COL = "product_id";
        internal static string PRODUCT_TIMESTAMP_COL = "product_timestamp";

        /// <summary>
        /// Shared by all instances and built on the first TableModel call. Nothing in this class
        /// resets it afterwards.
        /// </summary>
        private static otTableModel mTable = null;

        /// <summary>
        /// May be null if the constructor received null. GetAnnotation, SetVerseRange and
        /// IsLocationValidForCurrentVersionOfotPub dereference it, so they require a real manager.
        /// </summary>
        private otAnnotationManager mManager;
        /// <summary>
        /// Built on the first GetDocumentLocation call and returned as-is on later calls. The
        /// setters and SetVerseRange do not clear it, so a location built before a write keeps the
        /// earlier coordinates.
        /// </summary>
        private otDocumentLocation mCachedDocumentLocation;

        /// <summary>
        /// Runs the synchronous GetDocumentLocation on a thread-pool task, so the same cache and
        /// the same column reads apply. The task yields the cached object itself.
        /// </summary>
        public Task<core.sybeTor.location.IDocumentLocation> GetDocumentLocationAsync()
        {

            var task = Task.Run<core.sybeTor.location.IDocumentLocation>(() =>
            {
                return GetDocumentLocation();
            });

            return task;

        }

		/// <param name="iuid">
        /// the internal iuid of the object
        /// </param>
		public otAnnotationLocation(long iuid, otAnnotationManager manager)
		: base(iuid, otAnnotationLocation.TableName(), manager != null ? manager.GetManagedDataContext() : null)
		{

			mManager = manager;
			mCachedDocumentLocation = null;
		}


        private void convHelper()
        {
           

        }

        /// <summary>
        /// Each getter and setter below maps one column to the base class's typed accessor.
        /// HasBCVData and GetDocumentLocation treat zero in a book column as "no verse data".
        /// </summary>
        internal virtual long GetBookBegin()
        {
               return getInt64AtColumnNamed(BOOK_BEGIN_COL);

        }

        internal virtual void SetBookBegin(long BookBegin)
        {
            putInt64AtColumnNamed(BOOK_BEGIN_COL, BookBegin);

        }

        internal virtual long GetChapterBegin()
        {
               return getInt64AtColumnNamed(CHAPTER_BEGIN_COL);

        }

        internal virtual void SetChapterBegin(long ChapterBegin)
        {
            putInt64AtColumnNamed(CHAPTER_BEGIN_COL, ChapterBegin);

        }

        internal virtual long GetVerseBegin()
        {
               return getInt64AtColumnNamed(VERSE_BEGIN_COL);

        }

        internal virtual void SetVerseBegin(long VerseBegin)
        {
            putInt64AtColumnNamed(VERSE_BEGIN_COL, VerseBegin);

        }

        internal virtual long GetBookEnd()
        {
               return getInt64AtColumnNamed(BOOK_END_COL);

        }

        internal virtual void SetBookEnd(long BookEnd)
        {
            putInt64AtColumnNamed(BOOK_END_COL, BookEnd);

        }

        internal virtual long GetChapterEnd()
        {
               return getInt64AtColumnNamed(CHAPTER_END_COL);

        }

        internal virtual void SetChapterEnd(long ChapterEnd)
        {
            putInt64AtColumnNamed(CHAPTER_END_COL, ChapterEnd);

        }

        internal virtual long GetVerseEnd()
        {
               return getInt64AtColumnNamed(VERSE_END_COL);

        }

        internal virtual void SetVerseEnd(long VerseEnd)
        {
            putInt64AtColumnNamed(VERSE_END_COL, VerseEnd);

        }

        internal virtual long GetVersification()
        {
               return getInt64AtColumnNamed(VERSIFICATION_COL);

        }

        internal virtual void SetVersification(long Versification)
        {
            putInt64AtColumnNamed(VERSIFICATION_COL, Versification);

        }

        internal virtual otString GetBlockHash()
        {
               return getStringAtColumnNamed(BLOCK_HASH_COL);

        }

        internal virtual void SetBlockHash(otString BlockHash)
        {
            putStringAtColumnNamed(BLOCK_HASH_COL, BlockHash);

        }

        /// <summary>
        /// Convenience overload that wraps the plain string in an otString and delegates to the
        /// otString overload, so both overloads write the same column.
        /// </summary>
        internal virtual void SetBlockHash(string BlockHash)
        {
            otString stringValue = otString.CreateString(BlockHash);
            this.SetBlockHash(stringValue);
            stringValue = null;

        }

        internal virtual long GetWordIndexBegin()
        {
               return getInt64AtColumnNamed(WORD_INDEX_BEGIN_COL);

        }

        internal virtual void SetWordIndexBegin(long WordIndexBegin)
        {
            putInt64AtColumnNamed(WORD_INDEX_BEGIN_COL, WordIndexBegin);

        }

        internal virtual long GetWordIndexEnd()
        {
               return getInt64AtColumnNamed(WORD_INDEX_END_COL);

        }

        internal virtual void SetWordIndexEnd(long WordIndexEnd)
        {
            putInt64AtColumnNamed(WORD_INDEX_END_COL, WordIndexEnd);

        }

        internal virtual long GetLocationIndex()
        {
               return getInt64AtColumnNamed(LOCATION_INDEX_COL);

        }

        internal virtual void SetLocationIndex(long LocationIndex)
        {
            putInt64AtColumnNamed(LOCATION_INDEX_COL, LocationIndex);

        }

        internal virtual otString GetEndPhrase()
        {

               return getStringAtColumnNamed(END_PHRASE_COL);

        }

        internal virtual void SetEndPhrase(otString EndPhrase)
        {
            putStringAtColumnNamed(END_PHRASE_COL, EndPhrase);

        }

        /// <summary>
        /// Same wrapping as SetBlockHash(string), applied to the end phrase column.
        /// </summary>
        internal virtual void SetEndPhrase(string EndPhrase)
        {
            otString stringValue = otString.CreateString(EndPhrase);
            this.SetEndPhrase(stringValue);
            stringValue = null;

        }

        internal virtual otString GetStartPhrase()
        {

               return getStringAtColumnNamed(START_PHRASE_COL);

        }

        internal virtual void SetStartPhrase(otString StartPhrase)
        {
            putStringAtColumnNamed(START_PHRASE_COL, StartPhrase);

        }

        /// <summary>
        /// Same wrapping as SetBlockHash(string), applied to the start phrase column.
        /// </summary>
        internal virtual void SetStartPhrase(string StartPhrase)
        {
            otString stringValue = otString.CreateString(StartPhrase);
            this.SetStartPhrase(stringValue);
            stringValue = null;

        }

        internal virtual long GetTotalWordSpan()
        {

               return getInt64AtColumnNamed(TOTAL_WORD_SPAN_COL);

        }

        internal virtual void SetTotalWordSpan(long TotalWordSpan)
        {
            putInt64AtColumnNamed(TOTAL_WORD_SPAN_COL, TotalWordSpan);

        }

        /// <summary>
        /// Holds the document timestamp that AttemptToSetStartAndEndPhrase stores when the phrases
        /// could not be rebuilt but the document was found.
        /// </summary>
        internal virtual long GetInvalidRecovery()
        {

               return getInt64AtColumnNamed(INVALID_RECOVERY_COL);

        }

        internal virtual void SetInvalidRecovery(long InvalidRecovery)
        {
            putInt64AtColumnNamed(INVALID_RECOVERY_COL, InvalidRecovery);

        }

        internal virtual long GetProductId()
        {

               return getInt64AtColumnNamed(PRODUCT_ID_COL);

        }

        internal virtual void SetProductId(long ProductId)
        {
            putInt64AtColumnNamed(PRODUCT_ID_COL, ProductId);

        }

        internal virtual long GetProductTimestamp()
        {

               return getInt64AtColumnNamed(PRODUCT_TIMESTAMP_COL);

        }

        internal virtual void SetProductTimestamp(long ProductTimestamp)
        {
            putInt64AtColumnNamed(PRODUCT_TIMESTAMP_COL, ProductTimestamp);

        }

    


        /// <summary>
        ///     returns the anotation (ie: note(s), highlight(s)) associated with this location as necessary to do all the renderings returned as a 
        ///     new object that needs to be freed by the caller
		/// </summary>
		public virtual otAnnotation GetAnnotation()
		{

            // Asks the manager for the ids of annotations linked to this row, without sorting.
            // Only the first id is used, so when there are several links, which one comes back
            // depends on the manager's order. Each call creates a new otAnnotation.
            core.talleVia.util.otArray<otInt64> array = mManager.GetAssociatedObjectIds(this, otAnnotation.TableName(), otManagedDataManager.MANAGED_DATA_IGNORE_SORT);


            if (array != null && array.Length() > 0)
			{
				return new otAnnotation(array.GetAt(0).GetValue(), mManager);
			}
    		
			return null;
		}

		/// <summary>
		/// Writes all six verse columns in a single PutObjectValues call keyed by table name and
		/// object id, bypassing the per-column setters. With a null startVerse nothing is written
		/// and the method returns false.
		/// </summary>
		public virtual bool SetVerseRange(otVerseLocation startVerse, otVerseLocation endVerse)
		{
			bool success = false;

			if (startVerse != null)
			{
				otSQLContentValues cv = new otSQLContentValues();
				if (endVerse == null)
				{
					// A null end means a single-verse range. For example, start book 1, chapter 2,
					// verse 3 with no end stores 1, 2, 3 in the end columns too.
					endVerse = startVerse;
				}

				cv.AppendInt64Value(BOOK_BEGIN_COL, startVerse.GetBook());
				cv.AppendInt64Value(CHAPTER_BEGIN_COL, startVerse.GetChapter());
				cv.AppendInt64Value(VERSE_BEGIN_COL, startVerse.GetVerse());

				cv.AppendInt64Value(BOOK_END_COL, endVerse.GetBook());
				cv.AppendInt64Value(CHAPTER_END_COL, endVerse.GetChapter());
				cv.AppendInt64Value(VERSE_END_COL, endVerse.GetVerse());


				// The result is whatever the accessor reports. The cached document location is
				// left untouched, so a previously built one still shows the old verses.
				success = mManager.GetManagedDataContext().GetAccessor().PutObjectValues(TableName(), GetObjectId(), cv);

				cv = null;
			}
	
			return success;
		}

		public virtual otDocumentLocation GetDocumentLocation()
		{
			// The word location comes from the block hash and the begin word index. When the begin
			// book is above zero, the verse location is attached to that word location, or becomes
			// the result if there is no hash. With no hash and book 0 the result stays null and
			// the next call tries again.
			if (mCachedDocumentLocation == null)
			{
				int bookB = (int)GetBookBegin();
				int chapB = (int)GetChapterBegin();
				int verseB = (int)GetVerseBegin();

				otString blockHash = GetBlockHash();
				long wordIndexBegin = GetWordIndexBegin();

				if (blockHash != null)
				{
					mCachedDocumentLocation = otEPubWordLocation.CreateWithBlockHashAndWordCount(GetProductId(), blockHash, wordIndexBegin);
				}

				if (bookB > 0)
				{
					if (mCachedDocumentLocation == null)
					{
						mCachedDocumentLocation = new otVerseLocation(bookB, chapB, verseB);
					}
					else
					{

                        var tempVerseLocation = new otVerseLocation(bookB, chapB, verseB);
                        mCachedDocumentLocation.SetVerseLocation(tempVerseLocation);

                        tempVerseLocation = null;
					}
				}
			}

			return mCachedDocumentLocation; //you don't free the otDocumentLocation!
		}

		/// <summary>
		/// This location's start and end and both query bounds must all resolve to word locations;
		/// if any of them is missing, the method returns false.
		/// </summary>
		public virtual bool OverlapsLocationRange(otEPubWordLocation start, otEPubWordLocation end)
		{
			otDocumentLocation here =  GetDocumentLocation();
			otEPubWordLocation myStart = here == null ? null : here.GetWordLocation();

			otDocumentLocation hereEnd = GetEndLocation();
			otEPubWordLocation myEnd = hereEnd == null? null : hereEnd.GetWordLocation();

			if (myStart != null && myEnd != null && start != null && end != null)
			{
				// Only the query start's product is compared with this location's start, because
				// word positions from different products cannot be ordered against each other.
				if(start.GetProductId() != myStart.GetProductId())
				{
					return false;
				}

				//(x1 < y2 AND y1 < x2)
				return start.IsBefore(myEnd) && myStart.IsBefore(end);
			}

			//can't call it at this point
			return false;
		}

		/// <summary>
		/// Uses the verse part of this location's start and end. For example, a stored range of
		/// book 1, chapter 1, verses 5 to 10 against a query of verses 10 to 12 overlaps, because
		/// the shared verse 10 compares as equal.
		/// </summary>
		public virtual bool OverlapsLocationRange(otVerseLocation start, otVerseLocation end)
        {
            otDocumentLocation here = GetDocumentLocation();
            otVerseLocation myStart = here == null ? null : here.GetVerseLocation();
            otDocumentLocation hereEnd = GetEndLocation();
            otVerseLocation myEnd = hereEnd == null ? null : hereEnd.GetVerseLocation();

            // Verse ranges are inclusive, so ranges sharing an endpoint overlap. The test uses
            // CompareToVerseLocation in place of IsBefore.
            return myStart != null && myEnd != null && start != null && end != null && start.CompareToVerseLocation(myEnd) <= 0 && myStart.CompareToVerseLocation(end) <= 0;
        }

		/// <summary>
		/// Returns true only when three things hold: a non-empty block hash is stored, the manager
		/// returns a non-null array of linked version-info ids, and the product's main ePub block
		/// index still holds a block with that hash. The contents of the id array are not examined.
		/// </summary>
		public virtual bool IsLocationValidForCurrentVersionOfotPub() 
		{
			bool result = false;

			if (GetBlockHash() != null && GetBlockHash().Length() > 0) 
			{
                otArray<otInt64> array = mManager.GetAssociatedObjectIds(this, otAnnotationLocationVersionInfo.TableName(), otManagedDataManager.MANAGED_DATA_IGNORE_SORT);

				if (array != null)
				{
					otEPubResource resource = otLibrary.Instance().GetMainEPubFromProductId(GetProductId());
					if (resource != null)
					{
						otEPubBlockIndex blockIndex = resource.GetBlockIndex();
						if (blockIndex != null)
						{
							if (blockIndex.GetBlockWithHash(GetBlockHash()) != null)
							{
								result = true;
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns true only when both phrases were written and Save reported success. The
		/// timestamp fallback path leaves the result false.
		/// </summary>
		public static bool AttemptToSetStartAndEndPhrase(long locationId, bool setDeprecatedInfo)
        {
            bool success = false;

            //we want to fetch the data first in case the blockHash does not exist
            //anymore
            otString startFragment = null;
            otString endFragment = null;
            // Stays -1 when the first existence check fails, which means no product was read.
            long productId = -1;

            if (otAnnotationManager.Instance().GetManagedDataContext().ObjectExistsWithIdInTable(locationId, otAnnotationLocation.TableName()))
            {
                otAnnotationLocation location = new otAnnotationLocation(locationId, otAnnotationManager.Instance());

                productId = location.GetProductId();

                otEPubResource resource = core.sybeTor.library.otLibrary.Instance().GetMainEPubFromProductId(productId);

                otEPubBlockIndex blockIndex = resource == null ? null : resource.GetBlockIndex();
                // If the resource, the block index or the block is missing, both fragments stay
                // null, and the write phase then takes the timestamp fallback.
                otEPubBlockElement blockElement = blockIndex == null ? null : blockIndex.GetBlockWithHash(location.GetBlockHash());

                if (blockElement != null)
                {
                    long blockId = blockElement.GetBlockId();

                    // Both word locations use the block found for the stored hash, so the end word
                    // index is resolved within the same block as the begin index.
                    otEPubWordLocation startLoc = otEPubWordLocation.CreateWithBlockIdAndWordCount(productId, blockId, location.GetWordIndexBegin());
                    otEPubWordLocation endLoc = otEPubWordLocation.CreateWithBlockIdAndWordCount(productId, blockId, location.GetWordIndexEnd());

                    startFragment = otAnnotationContentFragment.Create(productId, startLoc, 15).GetTextFragment();
                    endFragment = otAnnotationContentFragment.Create(productId, endLoc, 15).GetTextFragment();

                    startLoc = null;
                    endLoc = null;
                }

                location = null;
            }


            // Both fragments are read outside the transaction, and the row's existence is checked
            // again inside it, so a row deleted in between is skipped and no writes go to a
            // missing object. One manager serves the whole transaction, so its end reaches the
            // data set that its begin took, even if the manager is replaced meanwhile.
            otAnnotationManager manager = otAnnotationManager.Instance();
            manager.GetManagedDataContext().BeginContextTransaction();

				
            if (manager.GetManagedDataContext().ObjectExistsWithIdInTable(locationId, otAnnotationLocation.TableName()))
				{
					otAnnotationLocation location = new otAnnotationLocation(locationId, manager);

					// The phrases are written only as a pair; if either fragment is null, neither
					// phrase is written.
					if (startFragment != null && endFragment != null)
					{
						location.SetStartPhrase(startFragment);
						location.SetEndPhrase(endFragment);
						success = location.Save();
					}

					// Reached both when the fragments were missing and when Save returned false
					// after writing them.
					if(!success)
					{
						//we could not find the block anymore so we will store the timestamp of the production and find the best place
						//for hilights when we load the first time after the upgrade to production since both blockhash
						//and wordCounts may have changed in this situation

						otDocument pub = otLibrary.Instance().GetDocumentFromProductId(productId);
						if(pub != null)
						{
							// The same document timestamp goes into both columns. The result of
							// this Save is not kept, so success stays false on this path.
							location.SetProductTimestamp(pub.GetTimeStamp());
							location.SetInvalidRecovery(pub.GetTimeStamp());
							location.Save();
						}

					}
				

					//update our own internal bcv info
					if(setDeprecatedInfo)
					{

						otAnnotation annotation = location.GetAnnotation();
						if(annotation != null)
						{
							//for print versions of the material we added new annotationTypes
							//but we still want the old (deprecated) information for books that
							//that have not been upgraded yet. This was intended to be a 10-minute
							//temporary fixame so to speak until most biblias changed over to epubs
							//in general (and hebrew man.sist was upgraded to epub material).  
							//This update deprecation
							annotation.Update_DeprecatedLocationInfo();
						}
					}

				    location = null;
				}
			    // Closes the transaction on the same context whether or not the row still existed
			    // at the second check.
			    manager.GetManagedDataContext().EndContextTransaction();
			

			return success;
		}

		/// <summary>
		/// All three begin columns must be above zero, and the end columns are not checked. For
		/// example, begin 1, 1, 1 with end 0, 0, 0 still returns true, while begin 1, 0, 5 returns
		/// false.
		/// </summary>
		public virtual bool HasBCVData()
		{
			//this also verifies that these are not 0 which means they are not yet initialized
			return (GetBookBegin()>0 && GetChapterBegin()>0 && GetVerseBegin()>0);
		}

		/// <summary>
		/// Requires a positive product id, a non-empty block hash and non-negative begin and end
		/// word indexes. Word index 0 counts as valid, so a highlight starting at a block's first
		/// word qualifies.
		/// </summary>
		public virtual bool IsWordBasedLocation()
		{

			//it had previously been thought that all the annotations would have ePub word
			//base data but that was incorrect.  Some of the annotations are generated
			//by going to tags for the bible product - these come back to us typically as BCV
			//this will ABEND so if they don't have got->GetWordIndexBegin() >= 0 && location->GetWordIndexEnd() >= 0)

			return (GetProductId() > 0 && GetBlockHash() != null && GetBlockHash().Length() > 0 && GetWordIndexBegin() >= 0 && GetWordIndexEnd() >= 0);
		
		}

		/// <summary>
		/// Mirrors GetDocumentLocation for the end position: the block hash with the end word
		/// index, plus the end verse when the end book is above zero. Unlike GetDocumentLocation,
		/// it builds a new object on every call and caches nothing.
		/// </summary>
		public virtual otDocumentLocation GetEndLocation() //may be otEPubWordLocation or otVerseLocation and caller needs to free!
		{
			otString endBlockHash = GetBlockHash();
			long endWordCount = GetWordIndexEnd();
			otDocumentLocation endLoc = null;

			if (endBlockHash != null)
			{
				endLoc = otEPubWordLocation.CreateWithBlockHashAndWordCount(GetProductId(), endBlockHash, endWordCount);
			}

			int endBook = (int)GetBookEnd();

			if (endBook > 0)
			{

				int endChapter = (int)GetChapterEnd();
				int endVerse = (int)GetVerseEnd();
                var tempEndLoc = new otVerseLocation(endBook, endChapter, endVerse);


				if (endLoc == null)
				{
					endLoc = tempEndLoc;
				}
				else
				{
					endLoc.SetVerseLocation(tempEndLoc);
                    tempEndLoc = null;
				}
            }
            
			return endLoc;
		}


		/// <summary>
		/// Chains GetPersistentHash over the six verse values and then the annotation id, with each
		/// step seeded by the previous result. The same inputs always give the same id, and
		/// changing the order of the calls would change every id computed this way.
		/// </summary>
		public static long GetIUIDForVerseBaseAnnotationAt(long annotationId, long bookBegin,long chapterBegin,long verseBegin,long bookEnd,long chapterEnd,long verseEnd)
		{
			long newIUID = 0;
			
			//setup our order.  It is important to do this in a consistent manner when applying the hash
			newIUID = GeneralHashFunctions.GetPersistentHash(bookBegin);
			newIUID = GeneralHashFunctions.GetPersistentHash(chapterBegin, newIUID);
			newIUID = GeneralHashFunctions.GetPersistentHash(verseBegin, newIUID);
			newIUID = GeneralHashFunctions.GetPersistentHash(bookEnd, newIUID);
			newIUID = GeneralHashFunctions.GetPersistentHash(chapterEnd, newIUID);
			newIUID = GeneralHashFunctions.GetPersistentHash(verseEnd, newIUID);
			newIUID = GeneralHashFunctions.GetPersistentHash(annotationId, newIUID);
			
			return newIUID;
		}

		/// <summary>
		/// Uses the same chaining for word locations: begin index, end index, location index, block
		/// hash, then annotation id. The product id is not among the hashed values.
		/// </summary>
		public static long GetIUIDForWordBaseAnnotation(long annotationId, otString blockHash, long wordIndexBegin, long wordIndexEnd, long locationIndex)
		{
			long newIUID = 0;
			
			//setup our order.  It is important to do this in a consistent manner when applying the hash
			newIUID = GeneralHashFunctions.GetPersistentHash(wordIndexBegin);
			newIUID = GeneralHashFunctions.GetPersistentHash(wordIndexEnd, newIUID);
			newIUID = GeneralHashFunctions.GetPersistentHash(locationIndex, newIUID);
			newIUID = GeneralHashFunctions.GetPersistentHash(blockHash, newIUID);
			newIUID = GeneralHashFunctions.GetPersistentHash(annotationId, newIUID);
			
			return newIUID;
		
		}



        /// <summary>
        /// Reads the name from the model, so the first call anywhere builds the whole model.
        /// </summary>
        public static otString TableName()
        {
            return TableModel().GetTableName();
        }

        /// <summary>
        /// On first call, adds the columns in the order below, each marked optional and non-unique.
        /// The verse, product, block hash and word index columns are marked indexed. Location
        /// index, the phrases, the word span and invalid recovery are marked not indexed.
        /// </summary>
        public static otTableModel TableModel()
        {
	        
            if (mTable == null)
		    {
				mTable = new otTableModel(TABLE_NAME_WCHAR);

				otTableModelAttribute bookBeginCol = new otTableModelAttribute();
				bookBeginCol.SetName(BOOK_BEGIN_COL);
				bookBeginCol.SetIndexed(true);
				bookBeginCol.SetType(otDataModel.MODEL_TYPE_INT64);
				bookBeginCol.SetOptional(true);
				bookBeginCol.SetUnique(false);

				mTable.AddAttribute(bookBeginCol);
				bookBeginCol = null;

				otTableModelAttribute chapterBeginCol = new otTableModelAttribute();
				chapterBeginCol.SetName(CHAPTER_BEGIN_COL);
				chapterBeginCol.SetIndexed(true);
				chapterBeginCol.SetType(otDataModel.MODEL_TYPE_INT64);
				chapterBeginCol.SetOptional(true);
				chapterBeginCol.SetUnique(false);

				mTable.AddAttribute(chapterBeginCol);
				chapterBeginCol = null;

				otTableModelAttribute verseBeginCol = new otTableModelAttribute();
				verseBeginCol.SetName(VERSE_BEGIN_COL);
				verseBeginCol.SetIndexed(true);
				verseBeginCol.SetType(otDataModel.MODEL_TYPE_INT64);
				verseBeginCol.SetOptional(true);
				verseBeginCol.SetUnique(false);

				mTable.AddAttribute(verseBeginCol);
				verseBeginCol = null;

				otTableModelAttribute bookEndCol = new otTableModelAttribute();
				bookEndCol.SetName(BOOK_END_COL);
				bookEndCol.SetIndexed(true);
				bookEndCol.SetType(otDataModel.MODEL_TYPE_INT64);
				bookEndCol.SetOptional(true);
				bookEndCol.SetUnique(false);

				mTable.AddAttribute(bookEndCol);
				bookEndCol = null;

				otTableModelAttribute chapterEndCol = new otTableModelAttribute();
				chapterEndCol.SetName(CHAPTER_END_COL);
				chapterEndCol.SetIndexed(true);
				chapterEndCol.SetType(otDataModel.MODEL_TYPE_INT64);
				chapterEndCol.SetOptional(true);
				chapterEndCol.SetUnique(false);

				mTable.AddAttribute(chapterEndCol);
				chapterEndCol = null;

				otTableModelAttribute verseEndCol = new otTableModelAttribute();
				verseEndCol.SetName(VERSE_END_COL);
				verseEndCol.SetIndexed(true);
				verseEndCol.SetType(otDataModel.MODEL_TYPE_INT64);
				verseEndCol.SetOptional(true);
				verseEndCol.SetUnique(false);

				mTable.AddAttribute(verseEndCol);
				verseEndCol = null;

				// Versification is the only column with no SetIndexed call, so it keeps the
				// attribute's default setting.
				otTableModelAttribute versificationCol = new otTableModelAttribute();
				versificationCol.SetName(VERSIFICATION_COL);
				versificationCol.SetType(otDataModel.MODEL_TYPE_INT64);
				versificationCol.SetOptional(true);
				versificationCol.SetUnique(false);

				mTable.AddAttribute(versificationCol);
				versificationCol = null;

				otTableModelAttribute productIdCol = new otTableModelAttribute();
				productIdCol.SetName(PRODUCT_ID_COL);
				productIdCol.SetIndexed(true);
				productIdCol.SetType(otDataModel.MODEL_TYPE_INT64);
				productIdCol.SetOptional(true);
				productIdCol.SetUnique(false);

				mTable.AddAttribute(productIdCol);
				productIdCol = null;

				otTableModelAttribute productTimestampCol = new otTableModelAttribute();
				productTimestampCol.SetName(PRODUCT_TIMESTAMP_COL);
				productTimestampCol.SetIndexed(true);
				productTimestampCol.SetType(otDataModel.MODEL_TYPE_INT64);
				productTimestampCol.SetOptional(true);
				productTimestampCol.SetUnique(false);

				mTable.AddAttribute(productTimestampCol);
				productTimestampCol = null;

				otTableModelAttribute blockHashCol = new otTableModelAttribute();
				blockHashCol.SetName(BLOCK_HASH_COL);
				blockHashCol.SetIndexed(true);
				blockHashCol.SetType(otDataModel.MODEL_TYPE_STRING);
				blockHashCol.SetOptional(true);
				blockHashCol.SetUnique(false);

				mTable.AddAttribute(blockHashCol);
				blockHashCol = null;

				otTableModelAttribute wordIndexBeginCol = new otTableModelAttribute();
				wordIndexBeginCol.SetName(WORD_INDEX_BEGIN_COL);
				wordIndexBeginCol.SetIndexed(true);
				wordIndexBeginCol.SetType(otDataModel.MODEL_TYPE_INT64);
				wordIndexBeginCol.SetOptional(true);
				wordIndexBeginCol.SetUnique(false);

				mTable.AddAttribute(wordIndexBeginCol);
				wordIndexBeginCol = null;

				otTableModelAttribute wordIndexEndCol = new otTableModelAttribute();
				wordIndexEndCol.SetName(WORD_INDEX_END_COL);
				wordIndexEndCol.SetIndexed(true);
				wordIndexEndCol.SetType(otDataModel.MODEL_TYPE_INT64);
				wordIndexEndCol.SetOptional(true);
				wordIndexEndCol.SetUnique(false);

				mTable.AddAttribute(wordIndexEndCol);
				wordIndexEndCol = null;

				otTableModelAttribute locationIndexCol = new otTableModelAttribute();
				locationIndexCol.SetName(LOCATION_INDEX_COL);
				// Location index is the only column given a default value, 0, so rows created
				// without it read back as index 0.
				locationIndexCol.SetDefaultValue(0);
				locationIndexCol.SetIndexed(false);
				locationIndexCol.SetType(otDataModel.MODEL_TYPE_INT64);
				locationIndexCol.SetOptional(true);
				locationIndexCol.SetUnique(false);

				mTable.AddAttribute(locationIndexCol);
				locationIndexCol = null;

				otTableModelAttribute startPhraseCol = new otTableModelAttribute();
				startPhraseCol.SetName(START_PHRASE_COL);
				startPhraseCol.SetType(otDataModel.MODEL_TYPE_STRING);
				startPhraseCol.SetIndexed(false);
				startPhraseCol.SetOptional(true);
				startPhraseCol.SetUnique(false);

				mTable.AddAttribute(startPhraseCol);
				startPhraseCol = null;

				otTableModelAttribute endPhraseCol = new otTableModelAttribute();
				endPhraseCol.SetName(END_PHRASE_COL);
				endPhraseCol.SetType(otDataModel.MODEL_TYPE_STRING);
				endPhraseCol.SetIndexed(false);
				endPhraseCol.SetOptional(true);
				endPhraseCol.SetUnique(false);

				mTable.AddAttribute(endPhraseCol);
				endPhraseCol = null;

				otTableModelAttribute totalWordSpanCol = new otTableModelAttribute();
				totalWordSpanCol.SetName(TOTAL_WORD_SPAN_COL);
				totalWordSpanCol.SetType(otDataModel.MODEL_TYPE_INT64);
				totalWordSpanCol.SetIndexed(false);
				totalWordSpanCol.SetOptional(true);
				totalWordSpanCol.SetUnique(false);

				mTable.AddAttribute(totalWordSpanCol);
				totalWordSpanCol = null;

				otTableModelAttribute invalidCol = new otTableModelAttribute();
				invalidCol.SetName(INVALID_RECOVERY_COL);
				invalidCol.SetType(otDataModel.MODEL_TYPE_INT64);
				invalidCol.SetIndexed(false);
				invalidCol.SetOptional(true);
				invalidCol.SetUnique(false);

				mTable.AddAttribute(invalidCol);
				invalidCol = null;

            }

            return mTable;
        }


    }
}
