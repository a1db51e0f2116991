using System;
using core.talleVia.prideDexs;
using core.sybeTor.util;
using Math=core.talleVia.math.otMath;
using core.talleVia.types;
using core.talleVia.file;
using core.talleVia.thread;

namespace core.sybeTor.search.util {

	/// <summary>
	/// Converts between wordOccurrenceNumbers and logical
	/// locations (books, chapters, verses, and relative
	/// record offsets).  An archive of an 
	/// <code>OccurrenceNumbersAndBookChapterVerseConvertor</code>
	/// should be written to a text file.  When the conversion is to be done,
	/// the file should be opened and the
	/// <code>OccurrenceNumbersAndBookChapterVerseConvertor</code> should be
	/// instantiated with the created file.
	/// </summary>
	class OccurrenceNumbersAndBookChapterVerseConvertor : otObject {

/// <summary>
/// Guards every read of the compressed arrays; each getter takes it, so calls from several threads
/// do not interleave reads on the same compressor.
/// </summary>
private otThreadMutex mLock;
		/// <summary>
		/// An array of word occurrence numbers.
		/// </summary>
		private FixedBitWidthCompressor wordOccurrenceNumbers;

		/// <summary>
		/// An array of books.
		/// </summary>
		private FixedBitWidthCompressor books;

		/// <summary>
		/// An array of chapters.
		/// </summary>
		private FixedBitWidthCompressor chapters;

		/// <summary>
		/// An array of verses.
		/// </summary>
		private FixedBitWidthCompressor verses;

		/// <summary>
		/// An array of relative record offsets.
		/// </summary>
		private FixedBitWidthCompressor records;

		/// <summary>
		/// An array of relative record offsets.
		/// </summary>
		private FixedBitWidthCompressor offsets;

		/// <summary>
		/// The number of word occurrences there are.
		/// </summary>
		private int numLocations;

		/// <summary>
		/// The greatest word occurrence number.
		/// </summary>
		private int maxOccurrenceNumber;

		/// <summary>
		/// Every field is reset before read runs, so a partly read stream leaves nulls and zeros
		/// rather than stale values.
		/// </summary>
		public OccurrenceNumbersAndBookChapterVerseConvertor (otFile ds) {
            wordOccurrenceNumbers = null;
            books = null;
            chapters = null;
            verses = null;
            records = null;
            offsets = null;
            numLocations = 0;
            maxOccurrenceNumber = 0;

            //Set up lock..
            mLock = new otThreadMutex();
			read (ds);
		}

		/// <summary>
		/// Converts the given word occurrence number to an absolute verse
		/// number.
		/// </summary>
		/// <param name="wordOccurrenceNumber">
		/// The word occurrence number.
		/// </param>
		/// <returns>
		/// The absolute verse in which the word occurs.
		/// </returns>
		public virtual int getAbsoluteVerseNumber (int wordOccurrenceNumber) {
			int absoluteVerse;
            lock (mLock) {
                // wordOccurrenceNumbers holds the first occurrence number of each verse in
                // ascending order, so the verse containing a word is the last entry not greater
                // than it.
                absoluteVerse = wordOccurrenceNumbers.binarySearch(0,numLocations - 1,
                    wordOccurrenceNumber);
                if (absoluteVerse < 0) {
                    // A miss returns -(insertion point) - 1; subtracting one more gives the entry
                    // before the insertion point. Example: entries 0, 12, 30 and query 20 give -3,
                    // so verse 1. A query below the first entry yields -1.
                    absoluteVerse = -absoluteVerse - 2;
                }
            }
			return absoluteVerse;
		}

		/// <summary>
		/// Converts the given word occurrence number to a 
		/// SybeTorLocation containing...
		/// </summary>
		/// <param name="wordOccurrenceNumber">
		/// The word occurrence number to convert to a logical location.
		/// </param>
		/// <param name="logicalLocationOut">
		/// </param>
		public virtual void getLogicalLocationOfWordOccurrenceNumber (int wordOccurrenceNumber, ot_DeprecatedBookLocation logicalLocationOut) {
			// The word index within the verse is the distance from the verse's first occurrence
			// number, so the verse must be resolved first.
			int absoluteVerse = getAbsoluteVerseNumber (wordOccurrenceNumber);
			getLogicalLocationOfAbsoluteVerse (absoluteVerse, logicalLocationOut);
			logicalLocationOut.SetWordIndexInVerse(wordOccurrenceNumber
					- getFirstWordOccurrenceNumber(absoluteVerse));
		}

		/// <summary>
		/// Converts the given absolute verse number to a SybeTorLocation
		/// containing...
		/// </summary>
		/// <param name="absoluteVerse">
		/// The absolute verse number to convert to a logical location.
		/// </param>
		/// <param name="logicalLocationOut">
		/// </param>
		public virtual void getLogicalLocationOfAbsoluteVerse (int absoluteVerse, ot_DeprecatedBookLocation logicalLocationOut) {
            lock (mLock) {
                int book = books.readValue(absoluteVerse);
                int chapter = chapters.readValue(absoluteVerse);
                int verse = verses.readValue(absoluteVerse);
                logicalLocationOut.SetVerse(book, chapter, verse);
                int recordOffset = records.readValue(absoluteVerse);
                int offset = offsets.readValue(absoluteVerse);
                // The document id already held by the output object is passed back unchanged, so
                // only the record offsets are replaced.
                logicalLocationOut.SetRelativeRecordOffset(recordOffset,offset,logicalLocationOut.Get_DeprecatedDocId());
            }
		}

		/// <summary>
		/// Returns the first wordOccurrenceNumber for
		/// the given absolute verse.
		/// </summary>
		/// <param name="absoluteVerse">
		/// The absolute verse number.
		/// </param>
		/// <returns>
		/// </returns>
		public virtual int getFirstWordOccurrenceNumber(int absoluteVerse) {
			int result;
            lock (mLock) {
                result = wordOccurrenceNumbers.readValue(absoluteVerse);
            }
			return result;
		}

		/// <summary>
		/// Returns the greatest wordOccurrenceNumber for
		/// the given absolute verse.
		/// </summary>
		/// <param name="absoluteVerse">
		/// The absolute verse number.
		/// </param>
		/// <returns>
		/// </returns>
		public virtual int getLastWordOccurrenceNumber(int absoluteVerse) {
			int result;
            lock (mLock) {
                // The last verse has no following entry, so its end comes from the stored maximum;
                // every other verse ends one before the next verse's first occurrence.
                result = absoluteVerse >= numLocations - 1 ? maxOccurrenceNumber
                        : wordOccurrenceNumbers.readValue(absoluteVerse + 1) - 1;
            }
			return result;
		}

		/**reads the data structures into memory*/

		private void read (otFile ds) {
			// One four-byte buffer is reused for every big-endian integer; the fields must be read
			// in exactly this order because the stream has no tags.
			byte[] fourBytes = new byte[4];

			numLocations = otByteParser.readIntBigEndian(ds, fourBytes, 0);
			maxOccurrenceNumber = otByteParser.readIntBigEndian(ds, fourBytes, 0);
			
			// Each occurrence number is stored in just enough bits to hold the maximum.
			int wordOccurrenceNumbersBits = Math.logBase2Ceiling(maxOccurrenceNumber + 1);
			
			
			int booksBits, chaptersBits, versesBits, recordsBits, offsetsBits;
			
			{
				// The occurrence numbers are Golomb coded as gaps between neighbours; the
				// parameter and the coded bit count come before the coded bytes.
				int golombParameter = otByteParser.readIntBigEndian(ds, fourBytes, 0);
				int golombBits = otByteParser.readIntBigEndian(ds, fourBytes, 0);
				
				IArray<byte> golombArray = otObjectFactory.CreateArray<byte>(golombBits);
                ds.Read(golombArray.RawData(), golombBits);
				
				Golomb golombCompressor = new Golomb();
                golombCompressor.setBytesForBits(golombArray, golombBits);
				golombCompressor.setB(golombParameter);
				
				// Starting at -1 means the first decoded gap equals the first occurrence number
				// plus one; a gap of 1 yields 0.
				int priorValue = -1;
				
				int wordOccurrenceNumbersArraySize = numLocations * wordOccurrenceNumbersBits;
				wordOccurrenceNumbers = new FixedBitWidthCompressor(wordOccurrenceNumbersArraySize, wordOccurrenceNumbersBits);
				
				for (int i = 0; i < numLocations; ++i) {
					int difference = golombCompressor.readNextBits();
					// Example: gaps 1, 5, 3 rebuild 0, 4, 7.
					int wordOccurenceNumber = priorValue + difference;
					wordOccurrenceNumbers.writeNextBits(wordOccurenceNumber, false);
					priorValue = wordOccurenceNumber;
				}

                              
				golombArray = null;	
				
				FixedBitWidthCompressor fixedBitCompressor = wordOccurrenceNumbers;
				// The sequentially written compressor is swapped for a mapped form built from it;
				// the binary search and readValue calls above run on this mapped form.
				wordOccurrenceNumbers = FixedBitWidthCompressor.CreateMappedFixedBitCompressor(fixedBitCompressor);
				fixedBitCompressor = null;
			}
			
			
			{
				booksBits = otByteParser.readIntBigEndian(ds, fourBytes, 0);
				// Each table is packed at a fixed bit width per verse, rounded up to whole bytes.
				// Example: 7 bits for 10 verses is 70 bits, 9 bytes.
				int booksSize = Math.ceiling(booksBits * numLocations / 8.0);
				books = FixedBitWidthCompressor.CreateFixedBitWidthCompressor(ds,booksSize, booksBits);
			}
			
			
			{
				chaptersBits = otByteParser.readIntBigEndian(ds, fourBytes, 0);
				int chaptersSize = Math.ceiling(chaptersBits * numLocations / 8.0);
				chapters = FixedBitWidthCompressor.CreateFixedBitWidthCompressor(ds,chaptersSize, chaptersBits);
			}
			
			
			{
				versesBits = otByteParser.readIntBigEndian(ds, fourBytes, 0);
				int versesSize = Math.ceiling(versesBits * numLocations / 8.0);
				verses = FixedBitWidthCompressor.CreateFixedBitWidthCompressor(ds,versesSize, versesBits);
			}
			
			
			{
				recordsBits = otByteParser.readIntBigEndian(ds, fourBytes, 0);
				int recordsSize = Math.ceiling(recordsBits * numLocations / 8.0);
				records = FixedBitWidthCompressor.CreateFixedBitWidthCompressor(ds,recordsSize, recordsBits);
			}
			
			
			{
				offsetsBits = otByteParser.readIntBigEndian(ds, fourBytes, 0);
				int offsetsSize = Math.ceiling(offsetsBits * numLocations / 8.0);
				
				offsets = FixedBitWidthCompressor.CreateFixedBitWidthCompressor(ds,offsetsSize, offsetsBits);
			}

           

		}
	}
}
