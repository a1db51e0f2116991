/*
 * Holds a book, chapter and verse for a document, plus a product id and a versification scheme,
 * and answers comparison, formatting and parsing from those numbers alone. Validity checks and
 * next/previous steps go to the document's verse data when the library has it, and to the KJV data
 * otherwise. Word and physical locations are looked up through the document's verse data and
 * cached. SetVerse clears both caches and the bible-info column index, and the setters and Parse
 * all change the verse through it. Copies carry the numbers, the scheme, the column index and the
 * anchor, but not the cached word or physical locations.
 */
using System;
using core.sybeTor.bibleInfo;
using core.sybeTor.ePub;
using core.sybeTor.library;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;

namespace core.sybeTor.location
{
	/// <summary>
	/// A book/chapter/verse location in a document, with the word and physical locations looked up
	/// lazily from the document's verse data.
	/// </summary>
	internal class otVerseLocation : otLogicalLocation, IVerseLocation
	{
		protected int mBook;
		protected int mChapter;
		protected int mVerse;
		protected long mVersificationScheme;
		/// <summary>
		/// -1 means no column index is known; SetVerse resets it to -1.
		/// </summary>
		protected long mEPubBibleInfoColIndex;

		/// <summary>
		/// These caches are filled by CreateWordLocation and CreatePhysicalLocation or set
		/// directly; SetVerse drops them.
		/// </summary>
		private otEPubWordLocation mWordLocation;
		private otPhysicalLocation mPhysicalLocation;

		/// <summary>
		/// The empty location: product id 0 and book 0, so IsEmpty is true.
		/// </summary>
		public otVerseLocation() : this(0L, 0, 0, 0, 0L)
		{
		}

		/// <summary>
		/// With product id 0, validity checks and stepping use the KJV data, and no word or
		/// physical location can be found.
		/// </summary>
		public otVerseLocation(int book, int chapter, int verse) : this(0L, book, chapter, verse, 0L)
		{
		}

		public otVerseLocation(long productId, int book, int chapter, int verse, long versificationScheme) : base(productId)
		{
			mBook = book;
			mChapter = chapter;
			mVerse = verse;
			mVersificationScheme = versificationScheme;
			mEPubBibleInfoColIndex = -1L;
		}

		public static otVerseLocation CreateFromCopy(otVerseLocation original)
		{
			if (original == null)
			{
				return null;
			}
			// The word and physical caches are not copied, so the copy looks them up again.
			otVerseLocation ret = new otVerseLocation(original.GetProductId(), original.mBook, original.mChapter, original.mVerse, original.mVersificationScheme);
			ret.mEPubBibleInfoColIndex = original.mEPubBibleInfoColIndex;
			ret.SetAnchor(original.GetAnchor());
			return ret;
		}

		/// <summary>
		/// Reads the internal "book.chapter.verse" form used by data-verse attributes (e.g.
		/// "55.2.15"); anything else gives null.
		/// </summary>
		public static otVerseLocation CreateFromInternalVerseReference(otString reference)
		{
			if (reference == null)
			{
				return null;
			}
			// Splits on '.' after trimming: "55.2.15" gives book 55, chapter 2, verse 15. "55.2"
			// has only two parts and gives null, as does a book of 0 or less. Chapter and verse
			// are accepted as parsed, even when zero or negative.
			string[] parts = reference.ToPlatformString().Trim().Split('.');
			int book, chapter, verse;
			if (parts.Length != 3 || !int.TryParse(parts[0], out book) || !int.TryParse(parts[1], out chapter) || !int.TryParse(parts[2], out verse) || book <= 0)
			{
				return null;
			}
			return new otVerseLocation(book, chapter, verse);
		}

		public static otVerseLocation CreateFromInternalVerseReference(string reference)
		{
			return reference == null ? null : CreateFromInternalVerseReference(otString.CreateString(reference));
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

		public virtual long GetVersisficationScheme()
		{
			return mVersificationScheme;
		}

		public virtual void SetVerse(int book, int chapter, int verse)
		{
			SetVerse(GetProductId(), book, chapter, verse, mVersificationScheme);
		}

		public virtual void SetVerse(long docId, int book, int chapter, int verse, long versificationScheme)
		{
			SetProductId(docId);
			mBook = book;
			mChapter = chapter;
			mVerse = verse;
			mVersificationScheme = versificationScheme;
			// The cached index row and the looked-up locations belong to the old verse.
			mEPubBibleInfoColIndex = -1L;
			mWordLocation = null;
			mPhysicalLocation = null;
		}

		public virtual long GetEPubBibleInfoColIndex()
		{
			return mEPubBibleInfoColIndex;
		}

		public virtual void SetEPubBibleInfoColIndex(long colIndex)
		{
			mEPubBibleInfoColIndex = colIndex;
		}

		public virtual otString GetInternalVerseReference()
		{
			return otString.CreateString(string.Format("{0}.{1}.{2}", mBook, mChapter, mVerse));
		}

		public virtual long GetLocationHash()
		{
			// The hash comes only from the book.chapter.verse text, so the same verse in different
			// documents or schemes hashes alike.
			return GeneralHashFunctions.GetPersistentHash(GetInternalVerseReference());
		}

		public virtual bool IsSpecialBookMapping()
		{
			return otBibleInfo.IdentifierIsSpecialConstant(mBook);
		}

		public virtual bool IsSpecialChapterMapping()
		{
			return otBibleInfo.IdentifierIsSpecialConstant(mChapter);
		}

		public virtual bool IsSpecialLocation()
		{
			return IsSpecialBookMapping() || IsSpecialChapterMapping() || otBibleInfo.IdentifierIsSpecialConstant(mVerse);
		}

		public override bool IsEmpty()
		{
			// A location is empty when it has no book; chapter and verse play no part.
			return mBook <= 0;
		}

		/// <summary>
		/// The versification of the location's own document when it has verse data, else KJV.
		/// </summary>
		protected virtual otBibleInfo GetBibleInfo()
		{
			// A product id of 0 or less, or a document without verse data, falls back to the KJV
			// data.
			if (GetProductId() > 0L)
			{
				otEPubResource resource = otLibrary.Instance().GetMainEPubFromProductId(GetProductId());
				otEPubBibleInfo bibleInfo = resource == null ? null : resource.GetVerseData();
				if (bibleInfo != null)
				{
					return bibleInfo;
				}
			}
			return otKJVBibleInfo.GetInstance();
		}

		public virtual bool IsValid()
		{
			return GetBibleInfo().IsValid(this);
		}

		/// <summary>
		/// Moves to the next verse in place; false when there is none.
		/// </summary>
		public virtual bool NextLocation()
		{
			return GetBibleInfo().NextVerse(this);
		}

		public virtual bool PrevLocation()
		{
			return GetBibleInfo().PreviousVerse(this);
		}

		public virtual long CompareToVerseLocation(otVerseLocation other)
		{
			if (other == null)
			{
				throw new otIncomparableException(this.GetType().Name);
			}
			// Compares book first, then chapter, then verse, and the sign gives the order: for
			// example, 43.3.16 against 43.3.10 gives 6.
			long result = mBook - other.mBook;
			if (result == 0L)
			{
				result = mChapter - other.mChapter;
			}
			if (result == 0L)
			{
				result = mVerse - other.mVerse;
			}
			return result;
		}

		public override long CompareToObject(otSortable other)
		{
			// Other document locations are converted to a verse location first; anything else
			// becomes null, which CompareToVerseLocation rejects with otIncomparableException.
			otVerseLocation loc = other as otVerseLocation;
			if (loc == null)
			{
				otDocumentLocation docLoc = other as otDocumentLocation;
				loc = docLoc == null ? null : docLoc.CreateVerseLocation();
			}
			return CompareToVerseLocation(loc);
		}

		public override bool IsEqual(otObject _object)
		{
			otVerseLocation loc = _object as otVerseLocation;
			// Equality ignores the product id and the scheme and matches only book, chapter and
			// verse.
			return loc != null && loc.mBook == mBook && loc.mChapter == mChapter && loc.mVerse == mVerse;
		}

		public virtual otString GetFormattedString()
		{
			return GetFormattedString(true);
		}

		/// <summary>
		/// "John 3:16" (or "Jn 3:16" when not using the full book name); a book or chapter level
		/// location leaves out what it lacks.
		/// </summary>
		public virtual otString GetFormattedString(bool useFullBookName)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(otBibleInfo.GetBookName(mBook, !useFullBookName));
			// Chapter 0 gives just the book name, such as "John", and verse 0 gives book and
			// chapter, such as "John 3".
			if (mChapter > 0)
			{
				sb.Append(' ');
				// Chapters of 200 and above are written through the special text mappings, full or
				// short as the flag says, instead of as a number.
				sb.Append(mChapter >= 200
					? (useFullBookName ? otBibleInfo.VerseNumberToSpecialTextMapping_Full(mChapter) : otBibleInfo.VerseNumberToSpecialTextMapping_Short(mChapter))
					: otBibleInfo.GetFormattedVerseNumber(mChapter));
				if (mVerse > 0)
				{
					sb.Append(':');
					sb.Append(otBibleInfo.GetFormattedVerseNumber(mVerse));
				}
			}
			return otString.CreateString(sb.ToString());
		}

		public virtual bool Parse(otMutableString reference, bool useLastVerse, bool bookIgnoreCase)
		{
			return Parse(reference, useLastVerse, bookIgnoreCase, false);
		}

		/// <summary>
		/// Reads a typed reference such as "John 3:16", "1 Cor 13" or "Gen": the longest book name
		/// that starts the text, then an optional chapter and an optional ":" or "." and verse.
		/// Parts not given are 0; the book is 0 when no book name matches. With useLastVerse a
		/// chapter without a verse ends on the chapter's last verse.
		/// </summary>
		public virtual bool Parse(otMutableString reference, bool useLastVerse, bool bookIgnoreCase, bool ignoreLocalization)
		{
			// Cleared first, so a failed parse leaves book 0 and the location empty.
			SetVerse(GetProductId(), 0, 0, 0, mVersificationScheme);
			if (reference == null)
			{
				return false;
			}
			string text = reference.ToPlatformString().Trim();
			StringComparison comparison = bookIgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			int book = 0;
			int nameLength = 0;
			// Every book number in the loop is tried with each of its comma-separated names, and
			// the longest name that starts the text wins. A name followed by a letter doesn't
			// count, so "John" doesn't match in "Johnny".
			for (int b = 1; b <= 96; b++)
			{
				string names = otBibleInfo.GetAllBookNames(b, ignoreLocalization);
				if (string.IsNullOrEmpty(names))
				{
					continue;
				}
				foreach (string n in names.Split(','))
				{
					string name = n.Trim();
					if (name.Length > nameLength && text.StartsWith(name, comparison)
						&& (text.Length == name.Length || !char.IsLetter(text[name.Length])))
					{
						book = b;
						nameLength = name.Length;
					}
				}
			}
			if (book == 0)
			{
				return false;
			}
			// Spaces, dots and tabs after the book name are dropped, so "John. 3" reads as chapter
			// 3.
			string rest = text.Substring(nameLength).TrimStart(' ', '.', '\t');
			int chapter = 0;
			int verse = 0;
			int i = 0;
			while (i < rest.Length && char.IsDigit(rest[i]))
			{
				// Digits build the number left to right: "316" gives 3, then 31, then 316.
				chapter = chapter * 10 + (rest[i++] - '0');
			}
			// A verse is read only after at least one chapter digit followed by ':' or '.'. So
			// "John 3:16" gives 3 and 16, while "John :16" leaves chapter and verse at 0, and any
			// text after the verse digits is ignored.
			if (i > 0 && i < rest.Length && (rest[i] == ':' || rest[i] == '.'))
			{
				i++;
				while (i < rest.Length && char.IsDigit(rest[i]))
				{
					verse = verse * 10 + (rest[i++] - '0');
				}
			}
			if (useLastVerse && chapter > 0 && verse <= 0)
			{
				// With useLastVerse, "John 3" ends on the chapter's last verse, counted by the
				// versification in use.
				verse = GetBibleInfo().NumberOfVersesInChapter(book, chapter);
			}
			// Returns true once a book is found, even when chapter and verse stay 0.
			SetVerse(GetProductId(), book, chapter, verse, mVersificationScheme);
			return true;
		}

		public override otVerseLocation CreateVerseLocation()
		{
			return CreateFromCopy(this);
		}

		public override void SetVerseLocation(otVerseLocation verseLocation)
		{
			if (verseLocation != null)
			{
				// Keeps this location's product id while taking the other location's numbers and
				// scheme.
				SetVerse(GetProductId(), verseLocation.mBook, verseLocation.mChapter, verseLocation.mVerse, verseLocation.mVersificationScheme);
			}
		}

		protected virtual otEPubBibleInfo GetDocumentBibleInfo()
		{
			// Without a product id there is no document, and so no word or physical location.
			if (GetProductId() <= 0L)
			{
				return null;
			}
			otEPubResource resource = otLibrary.Instance().GetMainEPubFromProductId(GetProductId());
			return resource == null ? null : resource.GetVerseData();
		}

		public override otEPubWordLocation CreateWordLocation()
		{
			if (mWordLocation == null)
			{
				otEPubBibleInfo bibleInfo = GetDocumentBibleInfo();
				if (bibleInfo != null)
				{
					mWordLocation = bibleInfo.GetWordLocationAtVerse(this);
				}
			}
			// A copy is handed out so callers can't change the cached word location; a failed
			// lookup leaves the cache null, so it is retried on the next call.
			return otEPubWordLocation.CreateFromCopy(mWordLocation);
		}

		public override void SetWordLocation(otEPubWordLocation wordLocation)
		{
			mWordLocation = wordLocation;
		}

		public override otPhysicalLocation CreatePhysicalLocation()
		{
			if (mPhysicalLocation == null)
			{
				otEPubBibleInfo bibleInfo = GetDocumentBibleInfo();
				if (bibleInfo != null)
				{
					long packed = bibleInfo.GetPackedFIOFromVerseLocation(this);
					// A negative packed value means the verse has no physical location; the cache
					// stays null, so the lookup runs again on the next call.
					if (packed >= 0L)
					{
						mPhysicalLocation = otEPubLocation.CreateFromPackedFileIndexOffsetLocation(GetProductId(), packed);
					}
				}
			}
			// Hands out a copy of the cached physical location rather than the cache itself.
			return mPhysicalLocation == null ? null : mPhysicalLocation.CreatePhysicalLocation();
		}

		public override void SetPhysicalLocation(otPhysicalLocation physicalLocation)
		{
			mPhysicalLocation = physicalLocation;
		}

		[Obsolete("This is wrapping a static call on otVerseLocation")]
		void IVerseLocation.CopyTo(out IVerseLocation copiedLoc)
		{
			copiedLoc = CreateFromCopy(this);
		}
	}

	/// <summary>
	/// Public entry points for verse locations (typed references and book/chapter/verse triples).
	/// </summary>
	public static class VerseLocation
	{
		/// <summary>
		/// Parses a typed reference such as "John 3:16"; null when no book name is recognised.
		/// </summary>
		public static IVerseLocation Parse(string reference)
		{
			otVerseLocation loc = new otVerseLocation();
			// Parses with useLastVerse off and with book names matched ignoring case.
			if (reference == null || !loc.Parse(otMutableString.CreateMutableString(reference), false, true))
			{
				return null;
			}
			return loc;
		}

		public static IVerseLocation Create(int book, int chapter, int verse)
		{
			return new otVerseLocation(book, chapter, verse);
		}
	}
}
