/*
 * Models an inclusive span of verses between two otBCV positions and turns it into display text
 * and tag markup. A range can be built from a reference string, from two otBCV values, from six
 * numbers or from dot notation. String input is trimmed, split at the first hyphen and stripped of
 * one angle-bracket tag in BuildBCV, while numeric and otBCV input goes through validate to widen
 * whole-book or whole-chapter ends. The formatting methods write into the single mRefText buffer
 * and return that same object, so each call overwrites the text an earlier call returned.
 * VerseRange exposes the class through IVerseRange and IBCV.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using core.sybeTor.bibleInfo;
using core.sybeTor.location;
using core.talleVia.prideDexs;
using core.talleVia.prideDexs.windows;
using core.talleVia.types;
using core.talleVia.util;
using core.melreTor;

namespace core.sybeTor.util {
  /// <summary>
  /// Holds a range from First to Last whose ends are built on the norlazo kept in mBibleInfo;
  /// IsValid accepts it only when First is not after Last, or when it covers a whole book or
  /// chapter.
  /// </summary>
  internal class otVerseRange : otObject, IVerseRange {
    /// <summary>
    /// First and Last are public and read directly by the tag builders; the constructors create new
    /// otBCV objects for them rather than storing the objects passed in.
    /// </summary>
    public otBCV First;
    public otBCV Last;

    /// <summary>
    /// Output buffer reused by every formatter; a caller that needs to keep a result must copy it
    /// before the next formatting call on this range.
    /// </summary>
    private otMutableString mRefText;
    /// <summary>
    /// Reference text as passed to Set, trimmed; it stays empty for ranges built from numbers or
    /// otBCV values, which makes OriginalRef fall back to AsString.
    /// </summary>
    private otMutableString mOrigText;
    private otBibleInfo mBibleInfo;
    /// <summary>
    /// Passed to otBCV when BuildBCV parses the book names.
    /// </summary>
    private bool mBookIgnoreCase;
    /// <summary>
    /// When set, the OTML and SQL tags take their inner text from AsBriefString; AsXMLTag does not
    /// look at it.
    /// </summary>
    private bool mBriefXBTag;
    private bool mIgnoreTags;

    /// <summary>
    /// Looks up the translation code for forBookId, falling back to a fixed default when the id is
    /// absent, then fills the template: placeholder {6}, the code, comes first in the path,
    /// followed by book name, chapter and verse of First and then the same for Last.
    /// </summary>
    public Uri ShareUri(long forBookId) {
      string translation;
      if (!Translations.TryGetValue(forBookId, out translation)) {
        translation = "ESV";
      }
      return new Uri(String.Format("http://bible-reader.example/read/{6}/{0}/{1}.{2}/to/{3}/{4}.{5}", otBibleInfo.GetBookName(First.GetBook(), false, true), First.GetChapter(), First.GetVerse(), otBibleInfo.GetBookName(Last.GetBook(), false, true), Last.GetChapter(), Last.GetVerse(), translation));
    }

    /// <summary>
    /// Either end may be null: with both null the result is null, and with only one given the other
    /// becomes a copy of it, so a single location yields the text for that one verse.
    /// </summary>
    public static string GetStringForRange(otVerseLocation startLoc, otVerseLocation endLoc, bool abbreviate = false) {
      if (startLoc == null && endLoc == null) return null;
      if (startLoc == null) { startLoc = endLoc; endLoc = null; }
      if (endLoc == null) endLoc = otVerseLocation.CreateFromCopy(startLoc);

      var first = new otBCV(startLoc);
      var last = new otBCV(endLoc);

      return (string)new otVerseRange(first, last).AsString(abbrev: abbreviate);
    }

    /// <summary>
    /// The explicit interface members hand IVerseRange callers the concrete otBCV ends and the
    /// formatted text.
    /// </summary>
    string IVerseRange.AsString(bool abbrev) {
      return (string)AsString(abbrev);
    }

    IBCV IVerseRange.First {
      get { return First; }
    }

    IBCV IVerseRange.Last {
      get { return Last; }
    }
    private void convHelper() {
    }

    /// <summary>
    /// Splits the input at hyphens and accepts only one or two pieces; three or more pieces, or a
    /// first piece that CreateFromInternalVerseReference rejects, return null. With a single piece
    /// the end is a copy of the start, giving a one-verse range.
    /// </summary>
    public static otVerseRange ParseBCVFromDotNotation(otString _string) {
      otVerseRange verseRange = null;

      otArray<otString> arr = _string.Explode('-');
      if (arr.Length() == 2 || arr.Length() == 1) {
        otString fp = arr.GetAt(0);
        if (fp != null) {
          otVerseLocation loc = otVerseLocation.CreateFromInternalVerseReference(fp);
          if (loc != null) {
            otBCV firstPart = new otBCV(loc);
            otBCV secondPart;
            if (arr.Length() == 2) {
              secondPart = new otBCV(otVerseLocation.CreateFromInternalVerseReference(arr.GetAt(1)));
            } else {
              secondPart = new otBCV();
              secondPart.Copy(firstPart);
            }

            // The two-otBCV constructor runs validate, so a start that marks a whole book or
            // chapter is widened.
            verseRange = new otVerseRange(firstPart, secondPart);
            firstPart = null;
            secondPart = null;
          }
          loc = null;
        }
      }
      return verseRange;
    }

    /// <summary>
    /// init must run before any formatter is used, since it creates the buffers that AsString and
    /// the tag methods write into.
    /// </summary>
    public otVerseRange(int s_book, int s_chap, int s_verse, int e_book, int e_chap, int e_verse, otBibleInfo b_info) {
      mBibleInfo = b_info;
      mIgnoreTags = false;
      mBookIgnoreCase = true;
      mRefText = null;
      mOrigText = null;
      First = null;
      Last = null;
      init(); // initialize the variables
      First = new otBCV(mBibleInfo);
      Last = new otBCV(mBibleInfo);
      First.SetBCV(s_book, s_chap, s_verse);
      Last.SetBCV(e_book, e_chap, e_verse);
      mBriefXBTag = false;
      // Takes the norlazo back from First, so later lookups use whatever First actually holds.
      mBibleInfo = First.GetBibleInfo();
      validate();
    }

    /// <summary>
    /// f must not be null, because its norlazo is read before anything else; both ends, Last
    /// included, are rebuilt on that norlazo.
    /// </summary>
    public otVerseRange(otBCV f, otBCV l) {
      mIgnoreTags = false;
      mBookIgnoreCase = true;
      mRefText = null;
      mOrigText = null;
      First = null;
      Last = null;
      init();
      mBibleInfo = f.GetBibleInfo();
      First = new otBCV(mBibleInfo);
      Last = new otBCV(mBibleInfo);
      First.Copy(f);
      Last.Copy(l);
      mBriefXBTag = false;
      validate();
    }

    /// <summary>
    /// The string constructors skip validate, so their ends come only from BuildBCV; Set calls
    /// init, so the buffers exist afterwards.
    /// </summary>
    public otVerseRange(otString _ref, otBibleInfo b_info) {
	      mIgnoreTags = false;
	      mBookIgnoreCase = true;
	      mRefText = null;
	      mOrigText = null;
	      First = null;
	      Last = null;
	      mBibleInfo = b_info;
	      mBriefXBTag = false;
	      Set(_ref, mBookIgnoreCase);
    }

    public otVerseRange(string _ref, otBibleInfo b_info) {
      mIgnoreTags = false;
      mBookIgnoreCase = true;
      mRefText = null;
      mOrigText = null;
      First = null;
      Last = null;
      mBibleInfo = b_info;
      mBriefXBTag = false;
      Set(_ref, mBookIgnoreCase);
    }

    /// <summary>
    /// Replaces the whole range from text: init clears both buffers, the trimmed text becomes the
    /// original reference, BuildBCV rebuilds First and Last, and IsValid gives the result, so a
    /// failed parse leaves an invalid range rather than the previous one.
    /// </summary>
    public virtual bool Set(otString _ref, bool book_ignore_case) {
      bool retval = true;

      mBookIgnoreCase = book_ignore_case;
      init();
      mOrigText.Append(_ref);
      mOrigText.TrimWhitespace();
      BuildBCV();

      retval = IsValid();

      return retval;
    }

    public virtual bool Set(string _ref, bool book_ignore_case) {
      bool retval = true;

      mBookIgnoreCase = book_ignore_case;
      init();
      mOrigText.Append(_ref);
      mOrigText.TrimWhitespace();
      BuildBCV();

      retval = IsValid();

      return retval;
    }

    /// <summary>
    /// Creates the two buffers on first use and only clears them afterwards, so a text returned
    /// earlier from mRefText is emptied by a later Set.
    /// </summary>
    private void init() {
      if (mRefText == null)
        mRefText = otMutableString.CreateMutableString();
      else
        mRefText.Clear();

      if (mOrigText == null)
        mOrigText = otMutableString.CreateMutableString();
      else
        mOrigText.Clear();
    }


    /// <summary>
    /// Splits mOrigText at the first hyphen found after position 0; with a hyphen at index 0 or
    /// none at all, both parts are the whole text. Each part then loses its first &lt;...&gt; span,
    /// but only when a '&lt;' comes before the first '&gt;'.
    /// </summary>
    private void BuildBCV()
    {
      otMutableString firstPart = null;
      otMutableString lastPart = null;

      int index = mOrigText.IndexOf(0, '-');
      if (index > 0)
      {
        firstPart = otMutableString.CreateMutableString(mOrigText.Substring(0, index));
        lastPart = otMutableString.CreateMutableString(mOrigText.Substring(index + 1, mOrigText.Length()));
      }
      else
      {
        firstPart = otMutableString.CreateMutableString();
        lastPart = otMutableString.CreateMutableString();
        firstPart.Strcpy(mOrigText.ToString());
        lastPart.Strcpy(mOrigText.ToString());
      }

      int foffset = firstPart.IndexOf(0, '<');
      if (foffset > -1)
      {
        int eoffset = firstPart.IndexOf(0, '>');
        if (eoffset > -1 && foffset < eoffset)
          firstPart.RemoveSubstring(foffset, eoffset - foffset + 1);
      }

      foffset = lastPart.IndexOf(0, '<');
      if (foffset > -1)
      {
        int eoffset = lastPart.IndexOf(0, '>');
        if (eoffset > -1 && foffset < eoffset)
          lastPart.RemoveSubstring(foffset, eoffset - foffset + 1);
      }

      firstPart.TrimWhitespace();
      lastPart.TrimWhitespace();

      // Last is parsed with an extra flag; if it is still invalid, the part is read below as
      // shorthand relative to First.
      First = new otBCV(firstPart.ToOTString(), mBibleInfo, mBookIgnoreCase);
      Last = new otBCV(lastPart.ToOTString(), mBibleInfo, mBookIgnoreCase, true);

      if (!Last.IsValid())
      {
        // "Gen 1:1-2:4" gives lastPart "2:4", so Last becomes chapter 2 verse 4 in First's book;
        // both tokens must be numbers, or Last stays invalid.
        index = lastPart.IndexOf(0, ':');
        if (index > 0)
        {
          otString token1 = lastPart.CreateSubstring(0, index);
          otString token2 = lastPart.CreateSubstring(index + 1, lastPart.Length());
          if (token1.IsNumber() && token2.IsNumber())
            Last.SetBCV(First.GetBook(), token1.ToInt32(), token2.ToInt32());
        }
        else if (lastPart.IsNumber())
        {
          // "Gen 1:1-5" has a colon in the first part, so 5 is a verse and Last becomes chapter 1
          // verse 5.
          if (firstPart.IndexOf(0, ':') >= 0)
            Last.SetBCV(First.GetBook(), First.GetChapter(), lastPart.ToInt32());
          else
          {
            // "Gen 1-3" has no colon, so 3 is a chapter: Last starts at chapter 3 verse 1 and
            // steps forward until the chapter changes or no verse follows, keeping the last verse
            // number seen, so the range ends at the final verse of chapter 3.
            Last.SetBCV(First.GetBook(), lastPart.ToInt32(), 1);
            int lastChapter = Last.GetChapter();
            int lastVerse = 1;
            while (Last.HasNextVerse(true) && Last.Increment())
            {
              if (Last.GetChapter() != lastChapter)
                break;
              lastVerse = Last.GetVerse();
            }
            // Resetting is needed because the loop can stop with Last already on the first verse
            // of the next chapter.
            Last.SetBCV(First.GetBook(), lastChapter, lastVerse);
          }
        }
      }
      lastPart = null;
      firstPart = null;
    }


    /// <summary>
    /// Whole-book and whole-chapter ranges pass first; otherwise both ends must be valid and in
    /// order, so a reversed range such as 1:5 to 1:1 is invalid.
    /// </summary>
    public virtual bool IsValid() {
      if (Is_Book() || Is_Chapter() || (First.IsValid() && Last.IsValid() && (First.LessThan(Last) || First.Equal(Last)))) {
        return true;
      }

      return false;
    }

    public virtual otMutableString AsString() {
      return AsString(false);
    }

    /// <summary>
    /// Sets the abbreviation flag on both ends and leaves it set, so it affects later otBCV
    /// formatting. Writes the book name, the book and chapter, a single verse, or a two-part range
    /// text, and the localized verse_error text when either end is invalid.
    /// </summary>
    public virtual otMutableString AsString(bool abbrev) {
      mRefText.Clear();
      First.mAbbreviated = abbrev;
      Last.mAbbreviated = abbrev;

      if (First.IsValid() && Last.IsValid()) {
        if (Is_Book()) {
          mRefText.Append(First.GetBookName());
        } else if (Is_Chapter()) {
          mRefText.Append(First.GetBookChapter());
        } else if (First.Equal(Last)) {
          mRefText.Append(First.AsString());
        } else {
          mRefText.Append(First.AsFirstStringForRange(Last, true));
          mRefText.Append(Last.AsLastStringForRange(First, true));
        }
      } else {
        mRefText.Append(IoC.Get<ILocalization>().Localize("verse_error"));
      }

      return mRefText;
    }

    public virtual bool Is_Book() {
      bool retval = false;
      // A whole book runs from chapter 1 verse 1 to the last verse of the last chapter of the same
      // book, using the chapter and verse counts from Last's norlazo.
      if (First.IsValid() && Last.IsValid() && First.GetBook() == Last.GetBook() && First.GetChapter() == 1 && First.GetVerse() == 1 && Last.GetChapter() == Last.GetBibleInfo().NumberOfChaptersInBook(Last.GetBook()) && Last.GetVerse() == Last.GetBibleInfo().NumberOfVersesInChapter(Last.GetBook(), Last.GetChapter()))
        retval = true;
      return retval;
    }

    /// <summary>
    /// Requires the same book and chapter and verse 1 through the last verse per Last's norlazo; a
    /// one-chapter whole book also meets Is_Book, which the formatters test first.
    /// </summary>
    public virtual bool Is_Chapter() {
      bool retval = false;
      if (First.IsValid() && Last.IsValid() && First.GetChapter() == Last.GetChapter() && First.GetBook() == Last.GetBook() && First.GetVerse() == 1 && Last.GetVerse() == Last.GetBibleInfo().NumberOfVersesInChapter(Last.GetBook(), Last.GetChapter())) {
        retval = true;
      }
      return retval;
    }

    /// <summary>
    /// Widens ends when First marks a whole book (chapter 1 verse 1 through the final verse) or a
    /// chapter (verses only). Last's chapter is set before its verse because the verse count is
    /// read for that chapter.
    /// </summary>
    private void validate() {
      if (First.IsValid() && Last.IsValid()) {
        if (First.IsBook()) {
          First.SetChapter(1);
			    First.SetVerse(1);
			    Last.SetChapter(Last.GetBibleInfo().NumberOfChaptersInBook(Last.GetBook()));
			    Last.SetVerse(Last.GetBibleInfo().NumberOfVersesInChapter(Last.GetBook(), Last.GetChapter()));
        } else if (First.IsChapter() && First.IsChapter()) {
          First.SetVerse(1);
			    Last.SetVerse(Last.GetBibleInfo().NumberOfVersesInChapter(Last.GetBook(), Last.GetChapter()));
        }
      }
    }

    public virtual bool IsEqualToFirstAndLastInRange(otVerseRange range) {
	    return First.Equal(range.First) && Last.Equal(range.Last);
    }

    /// <summary>
    /// Anything that is not an otVerseRange, null included, compares unequal; only the ends are
    /// compared, not the stored text.
    /// </summary>
    public override bool IsEqual(otObject obj) {
	    var temp = obj as otVerseRange;
	    return temp != null && IsEqualToFirstAndLastInRange(temp);
	  }

    /// <summary>
    /// Produces markup such as &lt;xb href=1.2.3-1.2.9&gt;, then the reference text and
    /// &lt;/xb&gt;; the hyphen and end part are left out when both ends are equal.
    /// </summary>
    public virtual otMutableString AsXMLTag(bool use_original_ref_text) {
      otMutableString xmlTag = otMutableString.CreateMutableString();
      mRefText.Clear();
      xmlTag.Append("<xb href=");
      xmlTag.AppendInt32(First.GetBook());
      xmlTag.Append('.');
      xmlTag.AppendInt32(First.GetChapter());
      xmlTag.Append('.');
      xmlTag.AppendInt32(First.GetVerse());
      if (!Last.Equal(First)) {
        xmlTag.Append('-');
        xmlTag.AppendInt32(Last.GetBook());
        xmlTag.Append('.');
        xmlTag.AppendInt32(Last.GetChapter());
        xmlTag.Append('.');
        xmlTag.AppendInt32(Last.GetVerse());
      }
      xmlTag.Append('>');
      // Both this and the result share mRefText, so the buffer is cleared first and the finished
      // tag copied over it afterwards; the returned object is overwritten by the next formatting call.
      xmlTag.Append(use_original_ref_text ? OriginalRef() : AsString());
      xmlTag.Append("</xb>");
      mRefText.Strcpy(xmlTag);
      xmlTag = null;
      return mRefText;
    }

    public virtual otMutableString AsOTMLTag(bool use_original_ref_text) {
      otMutableString xmlTag = otMutableString.CreateMutableString();
      xmlTag.Append("<xb=");
      xmlTag.AppendInt32(First.GetBook());
      xmlTag.Append('.');
      xmlTag.AppendInt32(First.GetChapter());
      xmlTag.Append('.');
      xmlTag.AppendInt32(First.GetVerse());
      if (!Last.Equal(First)) {
        xmlTag.Append('-');
        xmlTag.AppendInt32(Last.GetBook());
        xmlTag.Append('.');
        xmlTag.AppendInt32(Last.GetChapter());
        xmlTag.Append('.');
        xmlTag.AppendInt32(Last.GetVerse());
      }
      xmlTag.Append('>');
      if (mBriefXBTag) {
        xmlTag.Append(AsBriefString());
      } else {
        // When "([>" is found in the original text and the original wording is asked for, the text
        // up to and including the found position goes before the tag and the rest after it.
        int found = mOrigText.IndexOf(0, "([>");
        if (found != -1 && use_original_ref_text) {
          otString prefix = mOrigText.CreateSubstring(0, found + 1);
          xmlTag.InsertAt(0, prefix);
          prefix = null;
          prefix = mOrigText.CreateSubstring(found + 1, mOrigText.Length());
          xmlTag.Append(prefix);
          prefix = null;
        } else if (found != -1 && (!use_original_ref_text) && Is_Chapter()) {
          otString prefix = mOrigText.CreateSubstring(0, found + 1);
          xmlTag.InsertAt(0, prefix);
          prefix = null;
          xmlTag.AppendInt32(First.GetChapter());
        } else {
          xmlTag.Append(use_original_ref_text ? OriginalRef() : AsString());
        }
      }
      xmlTag.Append("</xb>");
      mRefText.Strcpy(xmlTag);
      xmlTag = null;
      return mRefText;
    }

    /// <summary>
    /// Always writes all six numbers separated by commas, even for a single verse.
    /// </summary>
    public virtual otMutableString AsSQLTag(bool use_original_ref_text) {
      otMutableString xmlTag = otMutableString.CreateMutableString();
      xmlTag.Append("<sql=");
      xmlTag.AppendInt32(First.GetBook());
      xmlTag.Append(',');
      xmlTag.AppendInt32(First.GetChapter());
      xmlTag.Append(',');
      xmlTag.AppendInt32(First.GetVerse());
      xmlTag.Append(',');
      xmlTag.AppendInt32(Last.GetBook());
      xmlTag.Append(',');
      xmlTag.AppendInt32(Last.GetChapter());
      xmlTag.Append(',');
      xmlTag.AppendInt32(Last.GetVerse());
      xmlTag.Append('>');
      if (mBriefXBTag) {
        xmlTag.Append(AsBriefString());
      } else {
        xmlTag.Append(use_original_ref_text ? OriginalRef() : AsString());
      }
      xmlTag.Append("</xb>");
      mRefText.Strcpy(xmlTag);
      xmlTag = null;
      return mRefText;
    }

    /// <summary>
    /// Returns mOrigText itself when it holds text, so later Set or SetOriginalRef calls change
    /// what the caller holds.
    /// </summary>
    public virtual otMutableString OriginalRef() {
      if (mOrigText.Length() > 0)
        return mOrigText;
      return AsString();
    }

    public virtual void SetOriginalRef(otString _ref) {
      mOrigText.Strcpy(_ref);
    }

    public virtual void SetOriginalRef(string _ref) {
      mOrigText.Strcpy(_ref);
    }

    public virtual void UseBriefXBTag(bool value) {
      mBriefXBTag = value;
    }

    /// <summary>
    /// Works like AsString but forces abbreviation and, for a single verse, writes only
    /// chapter:verse without the book; an invalid range gets the localized verse and error words
    /// joined by a space.
    /// </summary>
    public virtual otMutableString AsBriefString() {
      mRefText.Clear();
      First.mAbbreviated = true;
      Last.mAbbreviated = true;
      if (First.IsValid() && Last.IsValid()) {
        if (Is_Book()) {
          mRefText.Append(First.GetBookName());
        }
        else if (Is_Chapter()) {
          mRefText.Append(First.GetBookChapter());
        }
        else if (First.Equal(Last)) {
          mRefText.AppendInt32(First.GetChapter());
          mRefText.Append(':');
          mRefText.AppendInt32(First.GetVerse());
        }
        else {
          mRefText.Append(First.AsFirstStringForRange(Last, true));
          mRefText.Append(Last.AsLastStringForRange(First, true));
        }
      } else {
        mRefText.Append(IoC.Get<ILocalization>().Localize("verse"));
        mRefText.Append(' ');
        mRefText.Append(IoC.Get<ILocalization>().Localize("error"));
      }
      return mRefText;
    }

    public virtual void IgnoreTags(bool value) {
      mIgnoreTags = value;
    }

    /// <summary>
    /// Keys are the ids passed to ShareUri, and several ids map to the same code; ids not listed
    /// here use the default in ShareUri.
    /// </summary>
    private static readonly Dictionary<long, string> Translations = new Dictionary<long, string>() {
      {16583, "ESV"}, {17504, "ESV"}, {17242, "ESV"},
      {16633, "NKJV"}, {17550, "NKJV"}, {21009, "NKJV"},
      {16604, "HCSB"}, {17422, "HCSB"}, {17438, "HCSB"}, {17494, "HCSB"},
      {16615, "KJV"},
      {0, "KjvLex"},
      {16554, "ASV"},
      {16631, "NASB"}, {16998, "NASB"}, {16629, "NasbLex"}, {17263, "NasbLex"},
      {16570, "CEV"},
      {16679, "TEV"},
      {16663, "RVR60"}, {16659, "RVR60"}, {16661, "RVR60"}, {17047, "RVR60"}, {21400, "RVR60"},
      {16653, "RSV"},
      {16637, "NRSV"},
      {16613, "JPS1917"},
      {16561, "BBE"},
      {21098, "ISV"}, {16609, "ISV"},
      {16573, "Darby"},
      {16689, "weynt"},
      {16696, "young"},
      {16625, "mkjv"},
      {16620, "litv"},
      {16576, "DouayRheims"},
      {16586, "FrenchDAR"}, {17394, "FrenchLSG"}, {16587, "FrenchLSG"},
      {16589, "GermanLUT"}, {16591, "GermanLUT"}, {16590, "GermanEBR"},
      {17258, "GodsWord"}
    };
    }

  /// <summary>
  /// Entry points for code that works through IVerseRange; the casts require the concrete ot types,
  /// and any other implementation throws InvalidCastException.
  /// </summary>
  public static class VerseRange {
    public static IVerseRange Create(IBCV startLocation, IBCV endLocation) {
      return new otVerseRange((otBCV)startLocation, (otBCV)endLocation);
    }

    /// <summary>
    /// With no norlazo given, the KJV layout of books and verses is used.
    /// </summary>
    public static IVerseRange Create(string @ref, IBibleInfo bibleInfo = null) {
      if (bibleInfo == null) {
        bibleInfo = otKJVBibleInfo.GetInstance();
      }
      return new otVerseRange(@ref, (otBibleInfo) bibleInfo);
    }

    /// <summary>
    /// Both locations may be null, which returns null, as in otVerseRange.GetStringForRange.
    /// </summary>
    public static string GetStringForRange(IVerseLocation startLocation, IVerseLocation endLocation, bool abbreviate = false) {
      return otVerseRange.GetStringForRange((otVerseLocation) startLocation, (otVerseLocation)endLocation, abbreviate);
    }
  }

}
