/*
 * Holds one Bible reference as book, chapter and verse numbers, and parses it from text, steps it
 * verse by verse and formats it for display, ranges and tags. The three int fields are mirrored in
 * an otVerseLocation, mLoc, which is what validity checks, stepping through otBibleInfo and
 * formatting read, so each setter rewrites mLoc after changing a field. Parsing goes through Set,
 * which trims the text, lets mLoc parse it, zeroes an invalid result and fills a missing chapter
 * or verse either with 1 or with the last one reached by walking forward. Constructors without an
 * otBibleInfo create an otKJVBibleInfo. Several string methods reuse and return the shared buff
 * field, so the next such call on the same object overwrites their result.
 */
using core.sybeTor.bibleInfo;
using core.sybeTor.location;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.melreTor;

namespace core.sybeTor.util {
	internal class otBCV : otObject, IBCV {
		/// <summary>
		/// When true, GetBookChapter and GetBookName use short book names, and AsString and the
		/// two-argument range methods pass false as the full-name flag.
		/// </summary>
		public bool mAbbreviated;
		protected int Book;
		protected int Chapter;
		protected int Verse;
		/// <summary>
		/// Scratch buffer owned by this object; AsString, AsXMLTag, AsOTMLTag, GetBookChapter and
		/// GetBookName clear it, and the last four return it.
		/// </summary>
		protected otMutableString buff;
		protected otBibleInfo mBibleInfo;
		/// <summary>
		/// Location that IsValid, Increment, Decrement and formatting work on; it must match Book,
		/// Chapter and Verse or those calls see stale values.
		/// </summary>
		protected otVerseLocation mLoc;
		protected bool mBookIgnoreCase;

		/// <summary>
		/// Forwards to the virtual GetLocation so a subclass override also applies through the
		/// interface.
		/// </summary>
		IVerseLocation IBCV.GetLocation () {
			return GetLocation ();
		}


		private void convHelper () {

		}

		/// <summary>
		/// Resets every field except mBookIgnoreCase, so each constructor sets that flag itself,
		/// before any Set call that passes it to Parse.
		/// </summary>
		protected virtual void Init (otBibleInfo b_info) {
			Book = 0;
			Chapter = 0;
			Verse = 0;
			buff = otMutableString.CreateMutableString ();
			mAbbreviated = false;
			mBibleInfo = b_info;
			mLoc = new otVerseLocation (0, 0, 0);
		}

		public otBCV () {
			mBookIgnoreCase = true;
			otBibleInfo b_info = new otKJVBibleInfo ();
			Init (b_info);
			b_info = null;
		}

		public otBCV (otBibleInfo b_info) {
			mBookIgnoreCase = true;
			Init (b_info);
		}

		public otBCV (int book, int chapter, int verse, otBibleInfo b_info) {
			mBookIgnoreCase = true;
			Init (b_info);
			Book = book;
			Chapter = chapter;
			Verse = verse;
			mLoc.SetVerse (0, Book, Chapter, Verse, 0);
		}

		public otBCV (int book, int chapter, int verse) {
			mBookIgnoreCase = true;
			otBibleInfo b_info = new otKJVBibleInfo ();
			Init (b_info);
			b_info = null;
			Book = book;
			Chapter = chapter;
			Verse = verse;
			mLoc.SetVerse (0, Book, Chapter, Verse, 0);
		}

		public otBCV (otString _ref, otBibleInfo b_info, bool book_ignore_case) {
			mBookIgnoreCase = book_ignore_case;
			Init (b_info);
			Set (_ref, false);
		}

		public otBCV (otString _ref, bool book_ignore_case) {
			mBookIgnoreCase = book_ignore_case;
			otBibleInfo b_info = new otKJVBibleInfo ();
			Init (b_info);
			b_info = null;
			Set (_ref, false);

		}

		public otBCV (otString _ref, otBibleInfo b_info, bool book_ignore_case, bool useLastVerseForNotFullyQualifiedVerses) {
			mBookIgnoreCase = book_ignore_case;
			Init (b_info);
			Set (_ref, false, useLastVerseForNotFullyQualifiedVerses);
		}

		public otBCV (otString _ref, bool book_ignore_case, bool useLastVerseForNotFullyQualifiedVerses) {
			mBookIgnoreCase = book_ignore_case;
			otBibleInfo b_info = new otKJVBibleInfo ();
			Init (b_info);
			b_info = null;
			Set (_ref, false, useLastVerseForNotFullyQualifiedVerses);
		}

		public otBCV (string _ref, otBibleInfo b_info, bool book_ignore_case) {
			mBookIgnoreCase = book_ignore_case;
			Init (b_info);
			Set (_ref, false);
		}

		public otBCV (string _ref, bool book_ignore_case) {
			mBookIgnoreCase = book_ignore_case;
			otBibleInfo b_info = new otKJVBibleInfo ();
			Init (b_info);
			b_info = null;
			Set (_ref, false);

		}

		/// <summary>
		/// mLoc is replaced by a location built from loc with CreateFromCopy, and the fields are
		/// read from loc; the IsValid result here is not kept.
		/// </summary>
		public otBCV (otVerseLocation loc, otBibleInfo b_info) {
			mBookIgnoreCase = true;
			Init (b_info);
			Book = loc.GetBook ();
			Chapter = loc.GetChapter ();
			Verse = loc.GetVerse ();
			mLoc = null;
			mLoc = otVerseLocation.CreateFromCopy (loc);
			mBibleInfo.IsValid (mLoc);
		}

		public otBCV (otVerseLocation loc) {
			mBookIgnoreCase = true;
			otBibleInfo b_info = new otKJVBibleInfo ();
			Init (b_info);
			b_info = null;
			Book = loc.GetBook ();
			Chapter = loc.GetChapter ();
			Verse = loc.GetVerse ();
			mLoc = null;
			mLoc = otVerseLocation.CreateFromCopy (loc);
			mBibleInfo.IsValid (mLoc);
		}


		/// <summary>
		/// Replaces the otBibleInfo only when a different instance is passed.
		/// </summary>
		public virtual void SetBibleInfo (otBibleInfo b_info) {
			if (mBibleInfo != b_info) {
				mBibleInfo = null;
				mBibleInfo = b_info;
			}
		}

		public virtual void Set (otString _ref, bool force_bcv) {
			Set (_ref, force_bcv, false);
		}

		public virtual void Set (otString _ref, bool force_bcv, bool useLastVerseForNotFullyQualifiedVerses) {
			Set (_ref, force_bcv, useLastVerseForNotFullyQualifiedVerses, false);
		}

		public virtual void Set (otString _ref, bool force_bcv, bool useLastVerseForNotFullyQualifiedVerses, bool ignoreLocalization) {
			bool useLastVerse = useLastVerseForNotFullyQualifiedVerses;
			otMutableString m_ref = otMutableString.CreateMutableString (_ref);
			m_ref.TrimWhitespace ();
			// Parse fills mLoc from the trimmed text; the fields are read back from mLoc
			// afterwards, so they match whatever it parsed.
			mLoc.Parse (m_ref, useLastVerse, mBookIgnoreCase, ignoreLocalization);
			// An invalid parse becomes 0:0:0, so Book is 0 and the fill-in steps below are
			// skipped.
			if (!IsValid ()) {
				mLoc.SetVerse (0, 0, 0, 0, 0);
			}
			Book = mLoc.GetBook ();
			Chapter = mLoc.GetChapter ();
			Verse = mLoc.GetVerse ();

			if (Book > 0) {
				if (Chapter <= 0 || Verse <= 0) {
					if (useLastVerseForNotFullyQualifiedVerses) {
						// Only a book was given: start at 1:1 and step forward without leaving the
						// book, ending on the book's last verse.
						if (Chapter <= 0) {
							Chapter = 1;
							Verse = 1;
							mLoc.SetVerse (0, Book, Chapter, Verse, 0);

							while (HasNextVerse (true)) {
								if (!Increment ()) {
									break;
								}
							}
						} else if (Verse <= 0) {
							// Only book and chapter were given: step forward from verse 1 and
							// remember the last verse still in that chapter. For a chapter of
							// three verses starting at 5:1, the loop records 2 and 3, then
							// Increment reaches 6:1 and breaks, and the result is 5:3.
							int chap = Chapter;
							int verse = 1;
							Verse = 1;
							mLoc.SetVerse (0, Book, Chapter, Verse, 0);

							while (HasNextVerse (true) && Increment ()) {
								if (Chapter != chap) {
									break;
								}
								verse = Verse;
							}
							Chapter = chap;
							Verse = verse;
						}
						mLoc.SetVerse (0, Book, Chapter, Verse, 0);
					} else {
						// Without the last-verse option a missing chapter or verse becomes 1, so
						// "book 5" gives 5:1:1.
						if (Chapter <= 0) {
							Chapter = 1;
						}
						if (Verse <= 0) {
							Verse = 1;
						}
						mLoc.SetVerse (0, Book, Chapter, Verse, 0);
					}
				}
			}

			// Sets chapter and verse to 1 for a book-only or chapter-only value, then rewrites
			// mLoc from the fields in every case.
			if (force_bcv) {
				if (IsBook ()) {
					Chapter = 1;
					Verse = 1;
				} else if (IsChapter ()) {
					Verse = 1;

				}
				mLoc.SetVerse (0, Book, Chapter, Verse, 0);
			}
		}

		public virtual void Set (string _ref, bool force_bcv) {
			otString _ref_buff = otString.CreateString (_ref);
			Set (_ref_buff, force_bcv);
			_ref_buff = null;
		}

		public virtual int GetBook () {
			return Book;
		}

		public virtual int GetChapter () {
			return Chapter;
		}

		public virtual int GetVerse () {
			return Verse;
		}

		public virtual otBibleInfo GetBibleInfo () {
			return mBibleInfo;
		}

		public virtual void SetBook (int book) {
			Book = book;
			mLoc.SetVerse (0, Book, Chapter, Verse, 0);
		}

		public virtual void SetChapter (int chapter) {
			Chapter = chapter;
			mLoc.SetVerse (0, Book, Chapter, Verse, 0);
		}

		public virtual void SetVerse (int verse) {
			Verse = verse;
			mLoc.SetVerse (0, Book, Chapter, Verse, 0);
		}

		public virtual void SetBCV (int book, int chapter, int verse) {
			Book = book;
			Chapter = chapter;
			Verse = verse;
			mLoc.SetVerse (0, Book, Chapter, Verse, 0);
		}

		public virtual void SetBCV (otVerseLocation loc) {
			mLoc = null;
			mLoc = otVerseLocation.CreateFromCopy (loc);
			Book = mLoc.GetBook ();
			Chapter = mLoc.GetChapter ();
			Verse = mLoc.GetVerse ();
		}

		/// <summary>
		/// Checks validity against mLoc before syncing it from the fields, then formats with
		/// product id and scheme 0; an invalid reference yields the localized "bible_verse" and
		/// "bible_error" texts joined by a space.
		/// </summary>
		public virtual otString AsString () {
			buff.Clear ();
			if (IsValid ()) {
				mLoc.SetVerse (0, Book, Chapter, Verse, 0);
				return mLoc.GetFormattedString (!mAbbreviated);
			}
			buff.Append (IoC.Get<ILocalization> ().Localize ("bible_verse"));
			buff.Append (" ");
			buff.Append (IoC.Get<ILocalization> ().Localize ("bible_error"));
			return buff.ToOTString ();
		}

		/// <summary>
		/// Unlike AsString, this keeps mLoc's product id and versification scheme when syncing it,
		/// and builds the error text in a new string instead of buff.
		/// </summary>
		public virtual otString GetFormattedString (bool useFullBookName) {
			otString ret = null;
			if (IsValid ()) {
				mLoc.SetVerse (mLoc.GetProductId (), Book, Chapter, Verse, mLoc.GetVersisficationScheme ());
				ret = mLoc.GetFormattedString (useFullBookName);
			} else {
				otMutableString add = otMutableString.CreateMutableString (IoC.Get<ILocalization> ().Localize ("bible_verse"));
				add.Append (" ");
				add.Append (IoC.Get<ILocalization> ().Localize ("bible_error"));
				ret = add.ToOTString ();
			}
			return ret;
		}

		/// <summary>
		/// Passes !mAbbreviated as the third argument.
		/// </summary>
		public virtual otMutableString AsFirstStringForRange (otBCV endOfRange, bool condensed) {
			return AsFirstStringForRange (endOfRange, condensed, !mAbbreviated);
		}

		/// <summary>
		/// Formats the start of a range and adds a separator: nothing when endOfRange is equal, "-"
		/// when both share book and chapter and condensed is true, otherwise " - ". The third flag
		/// goes to GetFormattedString as its useFullBookName argument.
		/// </summary>
		public virtual otMutableString AsFirstStringForRange (otBCV endOfRange, bool condensed, bool shortBookNames) {
			otMutableString buff = otMutableString.CreateMutableString ();

			buff.Append ((string)GetFormattedString (shortBookNames));

			if (!Equal (endOfRange)) {
				if ((this.GetBook ()).Equals (endOfRange.GetBook ()) && (this.GetChapter ()).Equals (endOfRange.GetChapter ()) && condensed) {
					buff.Append ("-");
				} else {
					buff.Append (" - ");
				}
			}

			return buff;
		}

		public virtual otMutableString AsLastStringForRange (otBCV startOfRange, bool condensed) {
			return AsLastStringForRange (startOfRange, condensed, !mAbbreviated);
		}

		/// <summary>
		/// Formats the end of a range, leaving out what it shares with startOfRange: with start
		/// 1:3:5, an end of 1:3:9 gives "9", 1:4:2 gives "4:2", a different book gives the full
		/// formatted reference, and an equal one gives an empty string.
		/// </summary>
		public virtual otMutableString AsLastStringForRange (otBCV startOfRange, bool condensed, bool shortBookNames) {
			otMutableString buff = otMutableString.CreateMutableString ();

			if (!startOfRange.Equal (this)) {
				if (startOfRange.GetBook () == GetBook ()) {
					if (startOfRange.GetChapter () == GetChapter ()) {
						// Chapter or verse numbers of 200 and above are written through the
						// otBibleInfo special-text mappings, short when condensed, instead of as
						// digits.
						if (mLoc != null && GetVerse () >= 200) {
							if (condensed) {
								buff.Append (otBibleInfo.VerseNumberToSpecialTextMapping_Short (GetVerse (), false));
							} else {
								buff.Append (otBibleInfo.VerseNumberToSpecialTextMapping_Full (GetVerse (), false));
							}
						} else {
							buff.AppendInt32 (GetVerse ());
						}
					} else {
						if (mLoc != null && GetChapter () >= 200) {
							if (condensed) {
								buff.Append (otBibleInfo.VerseNumberToSpecialTextMapping_Short (GetChapter (), false));
							} else {
								buff.Append (otBibleInfo.VerseNumberToSpecialTextMapping_Full (GetChapter (), false));
							}
						} else {
							buff.AppendInt32 (GetChapter ());
						}
						// A special verse text follows the chapter after a space; a plain verse
						// number follows a colon.
						if (mLoc != null && GetVerse () >= 200) {
							buff.Append (" ");
							if (condensed) {
								buff.Append (otBibleInfo.VerseNumberToSpecialTextMapping_Short (GetVerse (), false));
							} else {
								buff.Append (otBibleInfo.VerseNumberToSpecialTextMapping_Full (GetVerse (), false));
							}
						} else {
							buff.Append (":");
							buff.AppendInt32 (GetVerse ());
						}
					}
				} else {
					buff.Append ((string)GetFormattedString (shortBookNames));
				}
			}

			return buff;
		}

		/// <summary>
		/// Builds the tag in a separate string because AsString clears buff; the result, "&lt;xb
		/// href=B.C.V&gt;" plus the display text and "&lt;/xb&gt;", is copied into buff and
		/// returned.
		/// </summary>
		public virtual otMutableString AsXMLTag () {
			otMutableString tag = otMutableString.CreateMutableString ();

			buff.Clear ();

			tag.Append ("<xb href=");
			tag.AppendInt32 (Book);
			tag.Append ('.');
			tag.AppendInt32 (Chapter);
			tag.Append ('.');
			tag.AppendInt32 (Verse);
			tag.Append ('>');

			tag.Append ((string)AsString ());
			tag.Append ("</xb>");

			buff.Clear ();
			buff.Append ((string)tag);

			tag = null;

			return buff;
		}

		/// <summary>
		/// Same as AsXMLTag except the tag opens with "&lt;xb=" instead of "&lt;xb href=".
		/// </summary>
		public virtual otMutableString AsOTMLTag () {
			otMutableString tag = otMutableString.CreateMutableString ();

			buff.Clear ();

			tag.Append ("<xb=");
			tag.AppendInt32 (Book);
			tag.Append ('.');
			tag.AppendInt32 (Chapter);
			tag.Append ('.');
			tag.AppendInt32 (Verse);
			tag.Append ('>');

			tag.Append ((string)AsString ());
			tag.Append ("</xb>");

			buff.Clear ();
			buff.Append ((string)tag);

			tag = null;

			return buff;
		}

		/// <summary>
		/// Gives book name and chapter number, such as the book's name followed by " 3", or the
		/// localized error text when mLoc is invalid.
		/// </summary>
		public virtual otMutableString GetBookChapter () {
			buff.Clear ();

			if (IsValid ()) {
				if (mAbbreviated) {
					buff.Append (otBibleInfo.GetShortBookName (Book));
				} else {
					buff.Append (otBibleInfo.GetFullBookName (Book));
				}
				buff.Append (' ');
				buff.AppendInt32 (Chapter);
				return buff;
			}

			buff.Append (IoC.Get<ILocalization> ().Localize ("bible_verse"));
			buff.Append (' ');
			buff.Append (IoC.Get<ILocalization> ().Localize ("bible_error"));
			return buff;
		}

		/// <summary>
		/// Writes the book name without checking validity.
		/// </summary>
		public virtual otMutableString GetBookName () {
			buff.Clear ();

			if (mAbbreviated) {
				buff.Append (otBibleInfo.GetShortBookName (Book, false));
			} else {
				buff.Append (otBibleInfo.GetFullBookName (Book, false));
			}
			return buff;
		}

		public virtual bool IsValid () {
			return mBibleInfo.IsValid (mLoc);
		}

		/// <summary>
		/// True only for a book with chapter and verse both 0, such as 5:0:0; IsChapter likewise
		/// needs verse 0 and a positive chapter.
		/// </summary>
		public virtual bool IsBook () {
			return Book > 0 && Chapter == 0 && Verse == 0;
		}

		public virtual bool IsChapter () {
			return Book > 0 && Chapter > 0 && Verse == 0;
		}

		/// <summary>
		/// Compares only book, chapter and verse, not the norlazo or mLoc's product or scheme.
		/// </summary>
		public virtual bool Equal (otBCV other) {
			return Book == other.Book && Chapter == other.Chapter && Verse == other.Verse;
		}

		/// <summary>
		/// Lexicographic order on book, then chapter, then verse: 2:1:1 is greater than 1:50:30,
		/// and 1:2:1 is greater than 1:1:99.
		/// </summary>
		public virtual bool Greater (otBCV other) {
			if (Book > other.Book)
				return true;
			if (Book == other.Book && Chapter > other.Chapter)
				return true;
			return Book == other.Book && Chapter == other.Chapter && Verse > other.Verse;
		}

		public virtual bool LessThan (otBCV other) {
			if (Book < other.Book)
				return true;
			if (Book == other.Book && Chapter < other.Chapter)
				return true;
			return Book == other.Book && Chapter == other.Chapter && Verse < other.Verse;
		}

		/// <summary>
		/// Advances mLoc through otBibleInfo and copies it into the fields; if NextVerse fails,
		/// both stay unchanged and false is returned, otherwise the result is the validity of the
		/// new position.
		/// </summary>
		public virtual bool Increment () {
			if (!mBibleInfo.NextVerse (mLoc)) {
				return false;
			}
			Book = mLoc.GetBook ();
			Chapter = mLoc.GetChapter ();
			Verse = mLoc.GetVerse ();
			return IsValid ();
		}

		public virtual bool Decrement () {
			if (!mBibleInfo.PreviousVerse (mLoc)) {
				return false;
			}
			Book = mLoc.GetBook ();
			Chapter = mLoc.GetChapter ();
			Verse = mLoc.GetVerse ();
			return IsValid ();
		}

		/// <summary>
		/// Probes on a location built from mLoc with CreateFromCopy, leaving mLoc and the fields
		/// unchanged; with stayInBook, a next verse in another book counts as none.
		/// </summary>
		public virtual bool HasNextVerse (bool stayInBook) {
			otVerseLocation testLoc = otVerseLocation.CreateFromCopy (mLoc);
			if (!mBibleInfo.NextVerse (testLoc)) {
				return false;
			}
			if (mBibleInfo.IsValid (testLoc)) {
				if (stayInBook && mLoc.GetBook () != testLoc.GetBook ()) {
					testLoc = null;
					return false;
				}
				testLoc = null;
				return true;
			}
			testLoc = null;
			return false;
		}

		public virtual bool HasPreviousVerse (bool stayInBook) {

			otVerseLocation testLoc = otVerseLocation.CreateFromCopy (mLoc);
			if (!mBibleInfo.PreviousVerse (testLoc)) {
				return false;
			}
			if (mBibleInfo.IsValid (testLoc)) {
				if (stayInBook && mLoc.GetBook () != testLoc.GetBook ()) {
					testLoc = null;
					return false;
				}
				testLoc = null;
				return true;
			}
			testLoc = null;
			return false;
		}

		public virtual otVerseLocation GetLocation () {
			return mLoc;
		}

		/// <summary>
		/// Takes over the other object's numbers, otBibleInfo, case flag and a location built from
		/// its mLoc, but keeps this object's mAbbreviated and buff.
		/// </summary>
		public virtual void Copy (otBCV other) {
			Book = other.Book;
			Chapter = other.Chapter;
			Verse = other.Verse;
			SetBibleInfo (other.mBibleInfo);
			mLoc = null;
			mLoc = otVerseLocation.CreateFromCopy (other.mLoc);
			mBookIgnoreCase = other.mBookIgnoreCase;
		}


	}


	public static class BCV {
	}
}
