/*
 * Holds a verse position (book, chapter, verse) together with relative and absolute record/offset
 * pairs, a word index, a document id, a timestamp and a user category, and moves it to and from a
 * tagged byte record. SaveSettings writes tag/length/value entries that RestoreSettings reads
 * back, ending with an end tag of length zero. Record and offset fields use -1 for unknown, set by
 * the default constructor through ClearRecordOffset, while a book of 0 means no verse; IsEmpty
 * combines both tests. Formatting, parsing and share links are handed to otVerseLocation and
 * otVerseRange rather than built here.
 */
using core.sybeTor.bibleInfo;
using core.sybeTor.location;
using core.talleVia.file;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;

namespace core.sybeTor.util
{
	/// <summary>
	/// The legacy (PDB era) book location: book, chapter and verse plus the record/offset pairs,
	/// word index, document id, timestamp and user category that old books, search files and
	/// settings stored with it.
	/// </summary>
	internal class ot_DeprecatedBookLocation : otObject, IBookLocation
	{
		// Settings record tags (see otConstValues OT_DATA_ot_DeprecatedBookLocation_*).
		private const int TAG_BOOK_CHAPTER_VERSE = 201;
		private const int TAG_RECORD_OFFSET = 202;
		private const int TAG_DOC_ID = 203;
		private const int TAG_WORD_INDEX_IN_VERSE = 204;
		private const int TAG_RECORD_OFFSET_DWORD = 205;
		private const int TAG_TIMESTAMP = 206;
		/// <summary>
		/// Marks the end of a record: RestoreSettings returns true on it, and SaveSettings writes
		/// it with length 0 and no value.
		/// </summary>
		private const int TAG_END_SECTION = 33067;

		protected int mBook;
		protected int mChapter;
		protected int mVerse;
		protected int mAbsoluteRecord;
		protected int mAbsoluteOffset;
		protected int mRelativeRecord;
		protected int mRelativeOffset;
		protected int mWordIndexInVerse;
		protected long mDocId;
		protected int mTimestamp;
		protected int mUserCategory;

		public ot_DeprecatedBookLocation()
		{
			// Sets all four record/offset fields to -1, so a new location reports no record offset
			// and, with the book still 0, IsEmpty is true.
			ClearRecordOffset();
		}

		/// <summary>
		/// Runs the default constructor first, so the record offsets start at -1 rather than 0.
		/// </summary>
		public ot_DeprecatedBookLocation(int book, int chapter, int verse) : this()
		{
			SetVerse(book, chapter, verse);
		}

		public virtual void Copy(ot_DeprecatedBookLocation other)
		{
			// Copies field by field; a field added to the class has to be added here too, or Copy
			// and CopyTo will drop it.
			mBook = other.mBook;
			mChapter = other.mChapter;
			mVerse = other.mVerse;
			mAbsoluteRecord = other.mAbsoluteRecord;
			mAbsoluteOffset = other.mAbsoluteOffset;
			mRelativeRecord = other.mRelativeRecord;
			mRelativeOffset = other.mRelativeOffset;
			mWordIndexInVerse = other.mWordIndexInVerse;
			mDocId = other.mDocId;
			mTimestamp = other.mTimestamp;
			mUserCategory = other.mUserCategory;
		}

		public virtual void CopyTo(out IBookLocation location)
		{
			// Builds a fresh instance and copies into it, so later setter calls on either object
			// don't change the other.
			ot_DeprecatedBookLocation copy = new ot_DeprecatedBookLocation();
			copy.Copy(this);
			location = copy;
		}

		public virtual void SetVerse(int book, int chapter, int verse)
		{
			mBook = book;
			mChapter = chapter;
			mVerse = verse;
		}

		public virtual int GetBook()
		{
			return mBook;
		}

		public virtual int GetChapter()
		{
			return mChapter;
		}

		public virtual int GetVerse()
		{
			return mVerse;
		}

		public virtual bool HasBcv()
		{
			// A book number of 0 (the default) or below counts as no verse, whatever chapter and
			// verse hold.
			return mBook > 0;
		}

		public virtual bool IsEmpty()
		{
			return !HasBcv() && !HasRecordOffset();
		}

		/// <summary>
		/// Record and offset are -1 when not known.
		/// </summary>
		public virtual void ClearRecordOffset()
		{
			mAbsoluteRecord = -1;
			mAbsoluteOffset = -1;
			mRelativeRecord = -1;
			mRelativeOffset = -1;
		}

		public virtual bool HasRecordOffset()
		{
			// Only the record numbers are tested: an offset alone, with both records at -1, does
			// not count.
			return mAbsoluteRecord >= 0 || mRelativeRecord >= 0;
		}

		public virtual void SetAbsoluteAndRelativeRecordOffset(int absoluteRecord, int absoluteOffset, int relativeRecord, int relativeOffset, long docId)
		{
			mAbsoluteRecord = absoluteRecord;
			mAbsoluteOffset = absoluteOffset;
			mRelativeRecord = relativeRecord;
			mRelativeOffset = relativeOffset;
			mDocId = docId;
		}

		public virtual void SetRelativeRecordOffset(int relRecord, int relOffset, long docId)
		{
			// Leaves the absolute pair untouched, so it may still hold values from an earlier
			// SetAbsoluteAndRelativeRecordOffset.
			mRelativeRecord = relRecord;
			mRelativeOffset = relOffset;
			mDocId = docId;
		}

		public virtual int GetAbsoluteRecord()
		{
			return mAbsoluteRecord;
		}

		public virtual int GetAbsoluteOffset()
		{
			return mAbsoluteOffset;
		}

		public virtual int GetRelativeRecord()
		{
			return mRelativeRecord;
		}

		public virtual int GetRelativeOffset()
		{
			return mRelativeOffset;
		}

		public virtual int GetWordIndexInVerse()
		{
			return mWordIndexInVerse;
		}

		public virtual void SetWordIndexInVerse(int wordIndexInVerse)
		{
			mWordIndexInVerse = wordIndexInVerse;
		}

		public virtual long Get_DeprecatedDocId()
		{
			return mDocId;
		}

		public virtual void Set_DeprecatedDocId(long docId)
		{
			mDocId = docId;
		}

		public virtual int GetTimestamp()
		{
			return mTimestamp;
		}

		public virtual void SetTimestamp(int timeStamp)
		{
			mTimestamp = timeStamp;
		}

		public virtual int GetUserCategory()
		{
			return mUserCategory;
		}

		public virtual void SetUserCategory(int userCategory)
		{
			mUserCategory = userCategory;
		}

		public virtual otVerseLocation CreateVerseLocation()
		{
			// Only the doc id and book, chapter and verse go into the otVerseLocation; record
			// offsets, word index and timestamp are not carried over.
			return new otVerseLocation(mDocId, mBook, mChapter, mVerse, 0L);
		}

		public virtual string VerseNumberToSpecialTextMapping_Full(int number)
		{
			return otBibleInfo.VerseNumberToSpecialTextMapping_Full(number);
		}

		public virtual string GetFormattedString(bool useFullBookName)
		{
			return CreateVerseLocation().GetFormattedString(useFullBookName);
		}

		/// <summary>
		/// Reads a typed reference such as "John 3:16"; see otVerseLocation.Parse.
		/// </summary>
		public virtual void Parse(string str)
		{
			otVerseLocation loc = new otVerseLocation();
			// A null string is parsed as empty; only book, chapter and verse are taken from the
			// result, and every other field keeps its value.
			loc.Parse(otMutableString.CreateMutableString(str ?? string.Empty), false, true);
			SetVerse(loc.GetBook(), loc.GetChapter(), loc.GetVerse());
		}

		/// <summary>
		/// The share link for this verse in the document given by the deprecated doc id.
		/// </summary>
		public virtual otMutableString GetShortURL(bool abbreviated)
		{
			if (!HasBcv())
			{
				return null;
			}
			// A one-verse range, start and end equal, built with the KJV Bible info.
			otVerseRange range = new otVerseRange(mBook, mChapter, mVerse, mBook, mChapter, mVerse, otKJVBibleInfo.GetInstance());
			return otMutableString.CreateMutableString(range.ShareUri(mDocId).ToString());
		}

		/// <summary>
		/// Writes the tagged record RestoreSettings reads.
		/// </summary>
		public virtual bool SaveSettings(otByteBuilder byteBuilder)
		{
			// Each entry is a 16-bit tag, a 16-bit byte count, then the value; the counts 6, 8, 4,
			// 2 and 4 match the bytes written after them, since RestoreSettings reads known tags
			// by their type and uses the count only to skip unknown ones.
			byteBuilder.PutNextInt16_Arm(TAG_BOOK_CHAPTER_VERSE);
			byteBuilder.PutNextInt16_Arm(6);
			byteBuilder.PutNextInt16_Arm(mBook);
			byteBuilder.PutNextInt16_Arm(mChapter);
			byteBuilder.PutNextInt16_Arm(mVerse);
			// Only the relative pair is written, as 32-bit values under the DWORD tag; the
			// absolute pair and the user category are not part of the record, so a restored
			// location keeps whatever those fields held.
			byteBuilder.PutNextInt16_Arm(TAG_RECORD_OFFSET_DWORD);
			byteBuilder.PutNextInt16_Arm(8);
			byteBuilder.PutNextInt32_Arm(mRelativeRecord);
			byteBuilder.PutNextInt32_Arm(mRelativeOffset);
			byteBuilder.PutNextInt16_Arm(TAG_DOC_ID);
			byteBuilder.PutNextInt16_Arm(4);
			// The doc id goes into four bytes, matching the 32-bit read in RestoreSettings.
			byteBuilder.PutNextInt32_Arm((int)mDocId);
			byteBuilder.PutNextInt16_Arm(TAG_WORD_INDEX_IN_VERSE);
			byteBuilder.PutNextInt16_Arm(2);
			byteBuilder.PutNextInt16_Arm(mWordIndexInVerse);
			byteBuilder.PutNextInt16_Arm(TAG_TIMESTAMP);
			byteBuilder.PutNextInt16_Arm(4);
			byteBuilder.PutNextInt32_Arm(mTimestamp);
			byteBuilder.PutNextInt16_Arm(TAG_END_SECTION);
			byteBuilder.PutNextInt16_Arm(0);
			return true;
		}

		/// <summary>
		/// Reads the tagged record the legacy settings file stores: 16-bit little-endian tag and
		/// length, then the value; unknown tags are skipped by their length. True once the end tag
		/// is reached.
		/// </summary>
		public virtual bool RestoreSettings(otByteParser byteParser)
		{
			// The first header is read before the loop and each pass reads the next one at its
			// end, so every case must consume exactly its value bytes or the following tag is read
			// from the wrong place.
			int tag = byteParser.NextInt16_FromArm();
			int len = byteParser.NextInt16_FromArm();
			// At most 100 entries are read; if the end tag has not appeared by then the method
			// returns false. A record from SaveSettings has five entries, so it reaches the end
			// tag on the sixth pass.
			for (int loops = 0; loops < 100; loops++)
			{
				switch (tag)
				{
					case TAG_BOOK_CHAPTER_VERSE:
						mBook = byteParser.NextInt16_FromArm();
						mChapter = byteParser.NextInt16_FromArm();
						mVerse = byteParser.NextInt16_FromArm();
						break;
					case TAG_RECORD_OFFSET:
						// The 16-bit form of the relative record/offset; both this tag and the
						// DWORD tag fill the same fields, so whichever comes later wins.
						mRelativeRecord = byteParser.NextInt16_FromArm();
						mRelativeOffset = byteParser.NextInt16_FromArm();
						break;
					case TAG_RECORD_OFFSET_DWORD:
						mRelativeRecord = byteParser.NextInt32_FromArm();
						mRelativeOffset = byteParser.NextInt32_FromArm();
						break;
					case TAG_DOC_ID:
						mDocId = byteParser.NextInt32_FromArm();
						break;
					case TAG_WORD_INDEX_IN_VERSE:
						mWordIndexInVerse = byteParser.NextInt16_FromArm();
						break;
					case TAG_TIMESTAMP:
						mTimestamp = byteParser.NextInt32_FromArm();
						break;
					case TAG_END_SECTION:
						return true;
					default:
						// Unknown tags are skipped by their stated length so the entries after
						// them stay aligned.
						byteParser.SkipByte(len);
						break;
				}
				tag = byteParser.NextInt16_FromArm();
				len = byteParser.NextInt16_FromArm();
			}
			return false;
		}
	}
}
