/*
 * Finds Bible references in a piece of text and replaces each with the OTML tag that otVerseRange
 * builds for it. ConvertVerseRefsToOTMLTags first runs preprocess_chapters, which rewrites
 * mOriginalText in place for chapter-only and single-chapter-book references. It then copies that
 * text to mCovertedText and walks it with FindFirst/FindNext. Each successful find leaves the
 * match between mStartIndex+1 and mEndIndex, and the conversion loop replaces that span in the
 * copy, shifting positions by the running mTagLen. One mVerseRange is re-parsed for every
 * candidate, and mPreviousBook/mPreviousBookChapter carry the last valid reference forward so that
 * book-less references such as "v 16" or ", 18" resolve against it.
 */
using System;
using System.Linq;
using core.sybeTor.bibleInfo;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;

namespace core.sybeTor.util {
    #region C++ Friends

    /// <summary>
    /// All scanning state lives in instance fields, so calls on one instance share it;
    /// mPreviousBook and mPreviousBookChapter are not cleared by ConvertVerseRefsToOTMLTags, so
    /// context from one converted text carries into the next call.
    /// </summary>
    internal class otVerseFinder : otObject {
        #region Backing Fields

        /// <summary>
        /// Index one before the first character of the current reference; reference text is always
        /// read as CreateSubstring(mStartIndex + 1, mEndIndex). It becomes -1 when
        /// find_index_of_ChapterDelimiter finds nothing more.
        /// </summary>
        protected int mStartIndex;
        /// <summary>
        /// End bound of the current reference as set by move_to_end or check_for_verse_ref_list,
        /// passed as the second argument to CreateSubstring.
        /// </summary>
        protected int mEndIndex;
        /// <summary>
        /// Scan position in mOriginalText from which FindNext and its marker searches look for the
        /// next candidate.
        /// </summary>
        protected int mMarker;
        /// <summary>
        /// Start of the current word while preprocess_chapters walks the text.
        /// </summary>
        protected int mWordIndex;
        protected int mV_Marker;
        /// <summary>
        /// Running total of (tag length - replaced text length) over all replacements made so far,
        /// used to map an index in mOriginalText to the same spot in mCovertedText.
        /// </summary>
        protected int mTagLen;
        /// <summary>
        /// Length of the span last measured by move_to_end; FindNext uses it to jump past the
        /// reference just examined.
        /// </summary>
        protected int mRefLen;
        /// <summary>
        /// Number of chapter delimiters at_valid_char has seen during the current move_to_end; it
        /// is reset at the end of each move_to_end.
        /// </summary>
        protected int mChapterDelimiterCount;
        protected int mConvertedMarker;
        /// <summary>
        /// End index of the last reference found; move_to_beginning shortens its backward search so
        /// it does not run back into that reference.
        /// </summary>
        protected int mStop;
        protected int mTaggedCount;
        protected char mLastChar;
        protected char mLastChar2;
        /// <summary>
        /// Effective flag passed to AsOTMLTag; FindNext reloads it from the user setting at every
        /// call.
        /// </summary>
        protected bool mUseOriginalRefText;
        protected bool mUserSetting_UseOriginalRefText;
        /// <summary>
        /// Character that separates chapter from verse, ':' by default; the delimiter search,
        /// at_valid_char, check_for_verse_ref_list and the verse-marker branch of FindNext use it.
        /// </summary>
        protected char mChapterDelimiter;

        /// <summary>
        /// Single parser reused for every candidate: each Set call re-parses a string, and IsValid
        /// tells whether it named a real reference.
        /// </summary>
        protected otVerseRange mVerseRange;

        /// <summary>
        /// Output buffer; it receives a copy of the preprocessed text and then has each reference
        /// replaced by its tag.
        /// </summary>
        protected otMutableString mCovertedText;
        /// <summary>
        /// Text being scanned; preprocess_chapters replaces references in it directly, and every
        /// index field refers to positions in it.
        /// </summary>
        protected otMutableString mOriginalText;
        protected otBibleInfo mBibleInfo;
        /// <summary>
        /// Book name of the last valid reference, prefixed to chapter-only text such as "ch 5" or a
        /// list item that contains a delimiter.
        /// </summary>
        protected otMutableString mPreviousBook;
        /// <summary>
        /// Book and chapter of the last valid reference, prefixed to verse-only text such as "vs
        /// 16" or ", 18".
        /// </summary>
        protected otMutableString mPreviousBookChapter;
        /// <summary>
        /// Scratch buffer shared by most helpers; any helper call overwrites it, so its contents
        /// never survive across calls.
        /// </summary>
        protected otMutableString mTemp;

        #endregion

        void convHelper() {
        }

        /// <summary>
        /// Every instance starts with KJV book data, ':' as the chapter delimiter and original
        /// reference text switched on for tags; IgnoreTags(true) is set on the shared range before
        /// any parsing.
        /// </summary>
        public otVerseFinder() {
            mVerseRange = new otVerseRange("", otKJVBibleInfo.GetInstance());
            mVerseRange.IgnoreTags(true);
            mCovertedText = otMutableString.CreateMutableString();
            mPreviousBook = otMutableString.CreateMutableString();
            mTemp = otMutableString.CreateMutableString();
            mPreviousBookChapter = otMutableString.CreateMutableString();
            mBibleInfo = otKJVBibleInfo.GetInstance();
            mStartIndex = 0;
            mEndIndex = 0;
            mTagLen = 0;
            mRefLen = 0;
            mConvertedMarker = 0;
            mChapterDelimiter = ':';
            mChapterDelimiterCount = 0;
            mUserSetting_UseOriginalRefText = true;
            mUseOriginalRefText = true;
        }

        /// <summary>
        /// Convert all Bible References that have been found to OTML tags.
        /// </summary>
        ///<param name="text">text to convert</param>
        ///<returns>converted text</returns>
        public virtual otMutableString ConvertVerseRefsToOTMLTags(otMutableString text) {
            new otAutoReleasePool();
            // preprocess_chapters must run before the copy below, because it inserts tags into
            // mOriginalText and those tags have to be present in the converted text and be skipped
            // by FindNext.
            mTaggedCount = 0;
            mOriginalText = text;
            preprocess_chapters();
            mCovertedText.Strcpy((string) mOriginalText);
            // FindFirst resets the scan fields, so the loop can be rerun on new text.
            otVerseRange vr = FindFirst();
            // prev holds the last tagged range; it starts empty, so the first reference never
            // counts as the same book as the previous one.
            var prev = new otVerseRange("", mVerseRange.First.GetBibleInfo());

            mConvertedMarker = mStartIndex == -1 ? 0 : mStartIndex;
            mTagLen = 0;
            for (; vr.IsValid(); vr = FindNext()) {
                new otAutoReleasePool();
                // t is the exact text that the tag will replace; trimming it here keeps
                // surrounding spaces and punctuation in the output.
                otMutableString t = mOriginalText.CreateSubstring(mStartIndex + 1, mEndIndex).ToOTMutableString();
                t.TrimWhitespace();
                t.TrimPunctuation();
                // For chapter-only ranges the display text is shortened. After a chapter range in
                // the same book only the chapter number is shown, so "Genesis 5, 6" shows "6" for
                // the second tag. Otherwise the original reference is cut at its first colon.
                if (vr.Is_Chapter()) {
                    if (prev.Is_Chapter() && prev.First.GetBook() == vr.First.GetBook()) {
                        mTemp.Clear();
                        mTemp.AppendInt32(vr.First.GetChapter());
                        vr.SetOriginalRef(mTemp.ToOTString());
                    } else {
                        mTemp.Strcpy((string) vr.OriginalRef());
                        int index1 = mTemp.IndexOf(0, ':');
                        if (index1 != -1) {
                            mTemp.SetToSubstring(0, index1);
                            vr.SetOriginalRef(mTemp.ToOTString());
                        }
                    }
                }
                // For books in the one-chapter list the chapter is dropped from the display text.
                // Repeating the previous book shows only the verse number. Otherwise the first
                // "1:" is removed from the generated string, so a string of the form "Book 1:3"
                // becomes "Book 3".
                if (book_has_only_one_chapter(vr.First.GetBook())) {
                    if (vr.First.GetBook() == prev.First.GetBook()) {
                        mTemp.Clear();
                        mTemp.AppendInt32(vr.First.GetVerse());
                        vr.SetOriginalRef(mTemp.ToOTString());
                    } else {
                        mTemp.Strcpy((string) vr.AsString(false));
                        int index1 = mTemp.IndexOf(0, "1:");
                        mTemp.RemoveSubstring(index1, 2);
                        vr.SetOriginalRef(mTemp.ToOTString());
                    }
                }

                otMutableString tag = vr.AsOTMLTag(mUseOriginalRefText);

                mTaggedCount++;
                // Worked example: a 9-character reference at original index 100 with mTagLen 0 is
                // looked for from 101 in mCovertedText; if its tag is 40 characters, mTagLen
                // becomes 31, so a later reference at original index 150 is looked for from 182.
                mRefLen = t.Length();
                mConvertedMarker = mStartIndex + 1 + mTagLen;
                mCovertedText.ReplaceOneTime(mConvertedMarker, t.ToPlatformString(), tag.ToPlatformString());
                mTagLen += tag.Length();
                mTagLen -= mRefLen;
                t = null;

                // Copy into prev instead of keeping vr, because vr is the shared mVerseRange and
                // the next FindNext re-parses it.
                prev.First.Copy(vr.First);
                prev.Last.Copy(vr.Last);
            }
            prev = null;
            return mCovertedText;
        }

        /// <summary>
        /// Clears the scan fields so that FindNext's first advance lands on index 0: with
        /// mStartIndex 0, mRefLen 0 and mMarker 0, mMarker becomes 1 and is then set back to 0.
        /// </summary>
        protected virtual otVerseRange FindFirst() {
            mStartIndex = 0;
            mMarker = 0;
            mStop = 0;
            mWordIndex = 0;
            mRefLen = 0;
            return FindNext();
        }

        /// <summary>
        /// Finds the next reference after the previous one and returns the shared mVerseRange. It
        /// is invalid when the text is exhausted. Candidates are tried in text order. A comma, '['
        /// or '(' at the marker starts a list item. Otherwise the nearest of a chapter delimiter, a
        /// verse abbreviation or a chapter abbreviation is taken, and the book is filled in from
        /// the previous reference or found by scanning backwards.
        /// </summary>
        protected virtual otVerseRange FindNext() {
            mUseOriginalRefText = mUserSetting_UseOriginalRefText;
            bool foundBook, foundChapter;
            bool foundIt = false;

            while (!foundIt) {
                foundBook = false;
                foundChapter = false;
                int marker = mMarker;
                // The sum simplifies to mMarker = mStartIndex + mRefLen + 1, just past the span
                // last measured; e.g. mStartIndex 10 and mRefLen 7 give 18, whatever mMarker was
                // before.
                mMarker += mRefLen - (mMarker - mStartIndex) + 1; //move mMarker ahead past verse refeference that was just looked at (in len)
                // Forces progress of at least one character when the jump would leave the marker
                // where it was, which would otherwise loop on the same candidate.
                if (marker == mMarker) {
                    mMarker++;
                }
                if (mMarker == 1) {
                    mMarker = 0;
                }
                // Past the end of the text: return an empty, invalid range so the caller's loop
                // stops.
                if (mMarker >= mOriginalText.Length()) {
                    mVerseRange.Set("", false);
                    break;
                }

                // Both marker searches run from mMarker; each returns the index of the space
                // before the number, or -1.
                int v_Marker = find_verse_marker();

                int c_Marker = find_chapter_marker();

                char lastChar = mOriginalText.CharAt(mMarker);
                char nextChar = mOriginalText.CharAt(mMarker + 1);
                // A separator at the marker or just after it is stepped over; if both characters
                // are separators the marker moves by three.
                switch (lastChar) {
                    case ',':
                        mMarker++;
                        break;
                    case '[':
                        mMarker++;
                        break;
                    case '(':
                        mMarker++;
                        break;
                }
                switch (nextChar) {
                    case ',':
                        mMarker += 2;
                        break;
                    case '[':
                        mMarker += 2;
                        break;
                    case '(':
                        mMarker += 2;
                        break;
                }
                if (lastChar == ',' || nextChar == ',' || lastChar == '[' || nextChar == '[' || lastChar == '(' ||
                    nextChar == '(') {
                    // A list item such as ", 18" after "John 3:16" is completed from the previous
                    // reference; returning here skips the mPreviousBook update at the end of this
                    // method, so the list keeps the earlier context.
                    if (check_for_verse_ref_list()) {
                        return mVerseRange;
                    }
                }
                // Reset the range so that a failed list attempt cannot leave a valid-looking range
                // behind.
                mVerseRange.Set("", false);
                // Selection order: the first chapter delimiter is the default, a verse marker
                // replaces it if earlier, and a chapter marker replaces that if it is earlier than
                // both. foundBook and foundChapter record which abbreviation was taken.
                mMarker = find_index_of_ChapterDelimiter();
                if (v_Marker != -1 && mMarker == -1 || (v_Marker != -1 && v_Marker < mMarker)) {
                    mMarker = v_Marker;
                    foundBook = true;
                }
                if (c_Marker != -1 && mMarker == -1 || (c_Marker != -1 && c_Marker < mMarker)) {
                    if (v_Marker == -1 || c_Marker < v_Marker) {
                        mMarker = c_Marker;
                        foundChapter = true;
                    }
                }

                // No delimiter and no marker left: stop with the invalid range set above.
                if (mMarker == -1) {
                    break;
                }
                mStartIndex = mMarker;

                //per ticket #2860. iterate over
                //each instance of a verse reference until it is valid reference or not.
                while (!move_to_end() && mMarker > -1) {
                    mMarker++;
                    mMarker = find_index_of_ChapterDelimiter();
                    mStartIndex = mMarker;
                    foundIt = (mMarker == -1);
                }

                if (mStartIndex > -1) {
                    // Verse marker case: text "vs 16" after a reference to "John 3" is parsed as
                    // "John 3:16". The original reference keeps only the text after the marker's
                    // space.
                    if (foundBook) {
                        mTemp.Strcpy((string) mPreviousBookChapter);
                        mTemp.Append(mChapterDelimiter);
                        otMutableString t = mOriginalText.CreateSubstring(mStartIndex + 1, mEndIndex).ToOTMutableString();
                        mTemp.Append(t);
                        mVerseRange.Set(mTemp.ToOTString(), false);
                        if (mVerseRange.IsValid()) {
                            t = null;
                            t = mOriginalText.CreateSubstring(mStartIndex--, mEndIndex).ToOTMutableString();
                            t.TrimWhitespace();
                            mVerseRange.SetOriginalRef(t.ToOTString());
                        }
                        t = null;
                        if (!mVerseRange.IsValid()) {
                            // An invalid composed reference sends the outer loop round again,
                            // advancing past the measured digits.
                            continue;
                        }
                        break;
                    }

                    // Chapter marker case: text "ch 5" after a reference to Genesis is parsed as
                    // "Genesis 5".
                    if (foundChapter) {
                        mTemp.Strcpy((string) mPreviousBook);
                        mTemp.Append(" ");
                        otMutableString t =
                            mOriginalText.CreateSubstring(mStartIndex + 1, mEndIndex).ToOTMutableString();
                        mTemp.Append(t);
                        mVerseRange.Set(mTemp.ToOTString(), false);
                        if (mVerseRange.IsValid()) {
                            t = null;
                            t = mOriginalText.CreateSubstring(mStartIndex--, mEndIndex).ToOTMutableString();
                            t.TrimWhitespace();
                            mVerseRange.SetOriginalRef(t.ToOTString());
                        }
                        t = null;
                        if (!mVerseRange.IsValid()) {
                            continue;
                        }
                        break;
                    }

                    // A plain chapter delimiter: the book must appear in the text before it, so
                    // the start is walked backwards; on failure the outer loop tries the next
                    // candidate.
                    if (move_to_beginning()) {
                        break;
                    }
                }
            }

            // Only valid finds from this path update the context used for later book-less
            // references.
            if (mVerseRange.IsValid()) {
                mPreviousBook.Strcpy((string) mVerseRange.First.GetBookName());
                mPreviousBookChapter.Strcpy((string) mVerseRange.First.GetBookChapter());
            }
            mStop = mEndIndex;
            return mVerseRange;
        }

        #region Helpers

        /// <summary>
        /// Measures the number that follows mStartIndex. It reads at most 21 characters that are
        /// digits, spaces, dashes or the first further delimiter, and succeeds only if at least one
        /// digit was read. Example "John 3:16 is" with ':' at 6: reading stops at 'i' (10), so
        /// mEndIndex is 10 and mRefLen is 4.
        /// </summary>
        protected virtual bool move_to_end() {
            mEndIndex = mStartIndex;
            int count = 20;
            mEndIndex++;
            int digitCount = 0;
            char c = mOriginalText.CharAt(mEndIndex);
            // Text right after the start that is neither a digit nor a space is rejected without
            // scanning.
            if (!(c >= '0' && c <= '9') && c != ' ') {
                return false;
            }
            while ((count-- >= 0) && at_valid_char()) {
                c = mOriginalText.CharAt(mEndIndex);
                if (c >= '0' && c <= '9') {
                    digitCount++;
                }
                mEndIndex++;
            }
            // The bound can only sit on a space when the character budget ran out there, since
            // at_valid_char otherwise stops on a non-space; stepping back keeps that space out of
            // the reference.
            if (mOriginalText.CharAt(mEndIndex) == ' ') {
                mEndIndex--;
            }
            mChapterDelimiterCount = 0;
            mRefLen = mEndIndex - mStartIndex;
            return ((digitCount > 0) && (mEndIndex != mStartIndex));
        }

        /// <summary>
        /// Looks backwards from the delimiter for a complete reference, parsing ever longer text
        /// ending at mEndIndex until it is valid. In "1 John 3:16" the walk reaches "John 3:16",
        /// and check_for_book_number then extends it to "1 John 3:16". If no book is found, it
        /// retries with the previous reference as context, and it restores mStartIndex when
        /// everything fails.
        /// </summary>
        protected virtual bool move_to_beginning() {
            // The backward budget is the distance to the end of the previous reference when that
            // is under 20 and non-zero, otherwise 20, so an earlier reference's text is not parsed
            // again.
            int count = (mEndIndex - mStop < 20) && (mEndIndex != mStop) ? mEndIndex - mStop : 20;
            mVerseRange.Set("", false);
            int foundIndex = mStartIndex;
            while ((mStartIndex >= 0) && ((count-- >= 0) && (!mVerseRange.IsValid()))) {
                // With a previous book known, ';' or '[' marks the start of a new reference, so
                // the walk stops there and leaves the fallbacks below to use the previous book.
                if ((mOriginalText.CharAt(mStartIndex) == ';' ||
                    mOriginalText.CharAt(mStartIndex) == '[') && mPreviousBook.Length() > 0) {
                    break;
                }
                // The post-decrement leaves mStartIndex one before the parsed text, matching the
                // rule that references begin at mStartIndex + 1.
                otString t = mOriginalText.CreateSubstring(mStartIndex--, mEndIndex);
                mVerseRange.Set(t, false);
                if (mVerseRange.IsValid()) {
                    check_for_book_number();
                }
                t = null;
            }
            if (mVerseRange.IsValid()) {
                return true;
            }

            // Fallbacks run only when no book was found in the text: first a comma start as a
            // verse of the previous chapter, then the previous book plus this text needing a
            // chapter, then, if no ':' falls before mEndIndex, the previous book and chapter
            // needing a verse.
            if ((mOriginalText.CharAt(foundIndex) == ',') && comma_check_it_with_previous_ref(mPreviousBookChapter,
                                                                                              foundIndex) &&
                mVerseRange.First.GetVerse() != 0) {
                return true;
            }
            if (check_it_with_previous_ref(mPreviousBook, foundIndex) && mVerseRange.First.GetChapter() != 0) {
                return true;
            }

            int index = mOriginalText.IndexOf(foundIndex, ':');
            if ((index == -1) || (index > mEndIndex)) {
                if (check_it_with_previous_ref(mPreviousBookChapter, foundIndex) &&
                    mVerseRange.First.GetVerse() != 0) {
                    return true;
                }
            }
            mStartIndex = foundIndex;
            return false;
        }

        /// <summary>
        /// Has a side effect: each delimiter it sees raises mChapterDelimiterCount, and only the
        /// first delimiter after the starting one is accepted, so "16-4:2" is read whole but a
        /// second ':' ends it.
        /// </summary>
        protected virtual bool at_valid_char() {
            char next = mOriginalText.CharAt(mEndIndex);
            if (next == mChapterDelimiter) {
                mChapterDelimiterCount++;
            }
            return ((next >= '0' && next <= '9') || next == ' ' || is_dash_char(next) ||
                    ((next == mChapterDelimiter) && (mChapterDelimiterCount <= 1)));
        }

        /// <summary>
        /// set if a verse format has a different reference format
        /// </summary>
        /// <param name="delim"></param>
        public virtual void SetChapterDelimiter(char delim) {
            // Changes what counts as the chapter/verse separator for later searches.
            mChapterDelimiter = delim;
        }

        /// <summary>
        /// Moves start back to the beginning of the word at mOriginalStartIndex, just after a
        /// space, comma, '(' or '['. It then parses "_ref " plus ever longer text ending at
        /// mEndIndex, up to 21 tries, until valid, stopping at '[', ';' or '('. The loop only runs
        /// while mVerseRange is invalid, so callers must leave it invalid. The original reference
        /// omits the prefix.
        /// </summary>
        protected virtual bool check_it_with_previous_ref(otMutableString _ref, int mOriginalStartIndex) {
            mStartIndex = mOriginalStartIndex;
            int count = 20;
            while ((mStartIndex >= 0) && ((mOriginalText.CharAt(mStartIndex) != ' ') &&
                                          (mOriginalText.CharAt(mStartIndex) != ',') &&
                                          (mOriginalText.CharAt(mStartIndex) != '(') &&
                                          (mOriginalText.CharAt(mStartIndex) != '['))) {
                mStartIndex--;
            }
            mStartIndex++;
            while ((count-- >= 0) && (!mVerseRange.IsValid())) {
                mTemp.Strcpy((string) _ref);
                mTemp.Append(" ");
                otMutableString t = mOriginalText.CreateSubstring(mStartIndex--, mEndIndex).ToOTMutableString();
                if (t != null) {
                    mTemp.Append(t);
                    mVerseRange.Set(mTemp.ToOTString(), false);
                    if (mVerseRange.IsValid()) {
                        t.TrimWhitespace();
                        mVerseRange.SetOriginalRef(t.ToOTString());
                    } else if (((mOriginalText.CharAt(mStartIndex) == '[') || (mOriginalText.CharAt(mStartIndex) == ';'))
                               || (mOriginalText.CharAt(mStartIndex) == '(')) {
                        break;
                    }
                }
                t = null;
            }
            return mVerseRange.IsValid();
        }

        /// <summary>
        /// Parses "_ref:" plus the trimmed text from mOriginalStartIndex; e.g. previous "John 3"
        /// with text ",18" gives "John 3:18".
        /// </summary>
        protected virtual bool comma_check_it_with_previous_ref(otMutableString _ref, int mOriginalStartIndex) {
            mStartIndex = mOriginalStartIndex;
            mTemp.Strcpy((string) _ref);
            mTemp.Append(":");
            otMutableString t = mOriginalText.CreateSubstring(mStartIndex, mEndIndex).ToOTMutableString();
            t.TrimWhitespace();
            t.TrimPunctuation();
            mTemp.Append(t);
            mVerseRange.Set(mTemp.ToOTString(), false);
            if (mVerseRange.IsValid()) {
                t.TrimWhitespace();
                mVerseRange.SetOriginalRef(t.ToOTString());
            }
            t = null;
            return mVerseRange.IsValid();
        }

        /// <summary>
        /// A leading numeral of '1' to '5' or 'I' at mStartIndex or just before it is taken into
        /// the reference, and the range is re-parsed from there; the start moves back only when the
        /// earlier character matches.
        /// </summary>
        protected virtual void check_for_book_number() {
            bool found = false;
            int start = mStartIndex;
            char c = mOriginalText.CharAt(start);
            if ((c >= '1' && c <= '5') || (c == 'I')) {
                found = true;
            }
            start--;
            c = mOriginalText.CharAt(start);
            if ((c >= '1' && c <= '5') || (c == 'I')) {
                mStartIndex = start;
                found = true;
            }
            if (found) {
                otString t = mOriginalText.CreateSubstring(mStartIndex--, mEndIndex);
                mVerseRange.Set(t, false);
                t = null;
            }
        }

        /// <summary>
        /// Returns true for eight fixed book numbers in the numbering GetBook uses; callers treat
        /// these books as having chapter 1 only.
        /// </summary>
        protected virtual bool book_has_only_one_chapter(int book) {
            switch (book) {
                case 31:
                case 57:
                case 63:
                case 64:
                case 65:
                case 73:
                case 80:
                case 81:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Tags references that need no chapter:verse colon directly in mOriginalText, walking word
        /// by word; a word ends at a space, ']', ')', '&lt;' or newline. It tags a multi-chapter
        /// book followed by a chapter or chapter range, and a one-chapter book followed by a verse.
        /// It joins a numeral word to the next word to form names such as "1 John". References
        /// followed by ':' are left for FindNext.
        /// </summary>
        protected virtual void preprocess_chapters() {
            int indexOfNextWord = 0;
            mWordIndex = 0;

            otMutableString saveBook = otMutableString.CreateMutableString();
            otMutableString saveSubstr = otMutableString.CreateMutableString();

            indexOfNextWord = mOriginalText.IndexOf(mWordIndex, " ])<\n");
            char c;
            bool convertBook = false;
            bool addBook = false;
            bool foundRefList = false;
            bool didVerse = false;
            bool stop = false;
            // The walk ends when no word ending is left or when a word would begin at a newline.
            while ((indexOfNextWord != -1) && (!stop)) {
                otMutableString subString = mOriginalText.CreateSubstring(mWordIndex, indexOfNextWord).ToOTMutableString();
                if (subString == null) {
                    break;
                }
                // A word directly preceded by "<h" and containing '>' is skipped along with its
                // markup.
                if (subString.IndexOf(0, '>') != -1) {
                    c = mOriginalText.CharAt(mWordIndex - 1);
                    if (c == 'h') {
                        c = mOriginalText.CharAt(mWordIndex - 2);
                        if (c == '<') {
                            mWordIndex = indexOfNextWord + 1;
                            subString = null;
                            indexOfNextWord = mOriginalText.IndexOf(mWordIndex, '\n');
                            if (indexOfNextWord == mWordIndex) {
                                stop = true;
                            }
                            indexOfNextWord = mOriginalText.IndexOf(mWordIndex, " ])<\n");
                            c = mOriginalText.CharAt(indexOfNextWord);
                            if ((c == ']') || (c == ')') || (c == '<')) {
                                indexOfNextWord++;
                            }
                            continue;
                        }
                    }
                }
                c = mOriginalText.CharAt(mWordIndex - 1);
                // A word "f" preceded by 'x' jumps the walk past the next "</xf>", so text inside
                // that markup is never tagged; with no closing markup the walk ends.
                if (subString.Equals("f", true) && (c == 'x')) {
                    mWordIndex = mOriginalText.IndexOfSubstring(mWordIndex, "</xf>", false);
                    if (mWordIndex == -1) {
                        subString = null;
                        break;
                    }
                    mWordIndex += 5;

                    indexOfNextWord = mOriginalText.IndexOf(mWordIndex, '\n');
                    if (indexOfNextWord == mWordIndex) {
                        subString = null;
                        break;
                    }

                    indexOfNextWord = mOriginalText.IndexOf(mWordIndex, " ])<\n");
                    c = mOriginalText.CharAt(indexOfNextWord);
                    if ((c == ']') || (c == ')') || (c == '<')) {
                        indexOfNextWord++;
                    }
                }

                c = subString.CharAt(subString.Length() - 1);
                // A word ending in ';', ']', ')' or '<' closes a reference and clears the list
                // state; a whole "[...]" word is skipped instead.
                convertBook = ((c == ';') || (c == ']') || (c == ')') || (c == '<'));
                bool comma = (c == ',');
                if (c == ']') {
                    c = subString.CharAt(0);
                    if (c == '[') {
                        mWordIndex += subString.Length();
                        indexOfNextWord = mWordIndex + 1;
                        convertBook = false;
                    }
                }
                if (convertBook) {
                    didVerse = false;
                    foundRefList = false;
                    c = subString.CharAt(0);
                    if (c != ':') {
                        subString.TrimPunctuation();
                    }
                }

                // A comma continues a list only if the previous word produced a chapter tag; a
                // colon in the word sets addBook, which stops book handling until a closing word.
                if (comma) {
                    foundRefList = didVerse;
                    if (subString.IndexOf(0, ':') != -1) {
                        addBook = true;
                    }
                    mWordIndex = indexOfNextWord + 1;
                }
                if (!addBook) {
                    // Joining words: after "1", the word "John" becomes "1 John" and mWordIndex
                    // moves back 2 so later replacement starts at the numeral.
                    if (saveBook.Length() > 0) //do we have a book from a prev word
                    {
                        saveBook.Append(" ");
                        subString.InsertAt(0, (string) saveBook); //put together 'song of songs' for example
                        mWordIndex -= 2;
                        saveBook.Clear();
                    } else if ((subString.IsNumber())) {
                        saveBook.Strcpy((string) subString);
                        if (convertBook | stop) {
                            subString.Strcpy((string) saveSubstr);
                            convertBook = false;
                            c = mOriginalText.CharAt(mWordIndex--);
                            while ((c >= '0') && (c <= '9')) {
                                c = mOriginalText.CharAt(mWordIndex--);
                            }
                            indexOfNextWord = mWordIndex + 1;
                        }
                    }
                    if (foundRefList) {
                        subString.InsertAt(0, " ");
                        subString.InsertAt(0, (string) saveSubstr);
                        subString.TrimPunctuation();
                    }
                    // index keeps the word start in mOriginalText; every replacement below starts
                    // its search there.
                    mVerseRange.Set(subString.ToOTString(), false);
                    int index = mWordIndex;
                    mWordIndex = indexOfNextWord + 1;
                    // One-chapter book followed by digits: the digits are read as a verse of
                    // chapter 1 and "Book N" is replaced by its tag; mWordIndex then moves past
                    // the inserted tag.
                    if (mVerseRange.IsValid() && book_has_only_one_chapter(mVerseRange.First.GetBook())) {
                        c = mOriginalText.CharAt(mWordIndex);
                        if ((c >= '0') && (c <= '9')) {
                            saveSubstr.Strcpy((string) subString);
                            saveSubstr.Append(" ");
                            subString.Clear();
                            while ((c >= '0') && (c <= '9')) {
                                subString.Append(c);
                                c = mOriginalText.CharAt(++mWordIndex);
                            }
                            mVerseRange.First.SetBCV(mVerseRange.First.GetBook(), 1,
                                                     subString.ToInt32());
                            mVerseRange.Last.SetBCV(mVerseRange.First.GetBook(), 1,
                                                    subString.ToInt32());
                            //combined verses
                            if (is_dash_char(c)) {
                                c = mOriginalText.CharAt(++mWordIndex);
                                while ((c >= '0') && (c <= '9')) {
                                    subString.Append(c);
                                    c = mOriginalText.CharAt(++mWordIndex);
                                }
                                mVerseRange.Last.SetBCV(mVerseRange.First.GetBook(), 1,
                                                        subString.ToInt32());
                            }
                            saveSubstr.Append((string) subString);
                            mVerseRange.SetOriginalRef(saveSubstr.ToOTString());
                            if (mVerseRange.IsValid()) {
                                mOriginalText.ReplaceOneTime(index, saveSubstr.ToPlatformString(),
                                                             mVerseRange.AsOTMLTag(mUseOriginalRefText).ToPlatformString());
                            }
                            mWordIndex = index + mVerseRange.AsOTMLTag(mUseOriginalRefText).Length();
                        }
                    }
                    // Multi-chapter book: following digits are a chapter. With a dash, e.g.
                    // "Genesis 5-7", First is parsed from "Genesis 5" and Last becomes chapter 7
                    // at that chapter's final verse, and the whole text is tagged.
                    if (mVerseRange.IsValid() && !book_has_only_one_chapter(mVerseRange.First.GetBook())) {
                        saveSubstr.Strcpy((string) subString);
                        c = mOriginalText.CharAt(mWordIndex);
                        subString.Append(' ');
                        bool flag = false;
                        while ((c >= '0') && (c <= '9')) {
                            subString.Append(c);
                            c = mOriginalText.CharAt(++mWordIndex);
                            flag = true;
                        }
                        if (is_dash_char(c) && flag) {
                            saveSubstr.Strcpy((string) subString);
                            saveSubstr.Append(c);
                            mVerseRange.Set(subString.ToOTString(), false);
                            subString.Clear();
                            c = mOriginalText.CharAt(++mWordIndex);
                            while ((c >= '0') && (c <= '9')) {
                                subString.Append(c);
                                c = mOriginalText.CharAt(++mWordIndex);
                            }
                            saveSubstr.Append((string) subString);
                            mVerseRange.Last.SetChapter(subString.ToInt32());
                            if (mVerseRange.Last.IsValid()) {
                                mVerseRange.Last.SetVerse(
                                    mVerseRange.Last.GetBibleInfo().NumberOfVersesInChapter(mVerseRange.Last.GetBook(),
                                                                                            mVerseRange.Last
                                                                                                       .GetChapter()));
                            }

                            if (mVerseRange.IsValid()) {
                                flag = false;
                                mVerseRange.SetOriginalRef(saveSubstr.ToOTString());
                                mOriginalText.ReplaceOneTime(index, saveSubstr.ToPlatformString(),
                                                             mVerseRange.AsOTMLTag(mUseOriginalRefText).ToPlatformString());
                                mWordIndex = index + mVerseRange.AsOTMLTag(mUseOriginalRefText).Length();
                            }
                        }
                        // Digits not followed by ':' form a chapter-only reference such as
                        // "Genesis 5"; didVerse lets a later comma word continue it as a list.
                        if (!(c == ':') & flag) {
                            mVerseRange.Set(subString.ToOTString(), false);
                            if (mVerseRange.IsValid()) {
                                mVerseRange.SetOriginalRef(subString.ToOTString());
                                mOriginalText.ReplaceOneTime(index, subString.ToPlatformString(),
                                                             mVerseRange.AsOTMLTag(mUseOriginalRefText).ToPlatformString());
                                didVerse = true;
                                mWordIndex = index + mVerseRange.AsOTMLTag(mUseOriginalRefText).Length();
                            }
                        }
                    }
                }
                if (addBook) {
                    mWordIndex = indexOfNextWord + 1;
                }
                if (addBook & convertBook) {
                    addBook = false;
                }
                subString = null;
                // Advance to the next word; when it ends in ']', ')' or '<' that character is kept
                // in the word so the closing test above sees it.
                indexOfNextWord = mOriginalText.IndexOf(mWordIndex, '\n');
                if (indexOfNextWord == mWordIndex) {
                    stop = true;
                }
                indexOfNextWord = mOriginalText.IndexOf(mWordIndex, " ])<\n");
                c = mOriginalText.CharAt(indexOfNextWord);
                if ((c == ']') || (c == ')') || (c == '<')) {
                    indexOfNextWord++;
                }
            }
            saveBook = null;
            saveSubstr = null;
        }

        /// <summary>
        /// set the user setting whether to use original reference instead of reference reconstructed from verse range
        /// </summary>
        public virtual void SetUseOriginalRefText(bool value) {
            // Takes effect from the next FindNext, which copies it into mUseOriginalRefText.
            mUserSetting_UseOriginalRefText = value;
        }

        protected virtual bool original_text_too_long() {
            // True when the original reference text is longer than the string generated from the
            // parsed range.
            return (mVerseRange.OriginalRef().Length() > mVerseRange.AsString(false).Length());
        }

        ///<summary>
        ///debug purposes. returns number of verse markers converted</summary>
        ///<returns>int</returns>
        public virtual int GetTaggedCount() {
            // Counts only tags placed by the FindNext loop, not those inserted by
            // preprocess_chapters.
            return mTaggedCount;
        }

        /// <summary>
        /// Returns the index of the space before the verse number following the earliest "v ", "vs
        /// ", "ver " or "vv. " from mMarker, or -1. Example: in "see vs 16", "vs " is at 4, the
        /// next space is at 6 and '1' follows, so it returns 6. 10000 serves as "nothing found".
        /// </summary>
        protected virtual int find_verse_marker() {
            int vMarker = 10000;
            int found = mOriginalText.IndexOfSubstring(mMarker, "v ", false);
            if (found != -1) {
                vMarker = found;
            }
            found = mOriginalText.IndexOfSubstring(mMarker, "vs ", false);
            if (found != -1) {
                vMarker = found < vMarker ? found : vMarker;
            }
            found = mOriginalText.IndexOfSubstring(mMarker, "ver ", false);
            if (found != -1) {
                vMarker = found < vMarker ? found : vMarker;
            }
            found = mOriginalText.IndexOfSubstring(mMarker, "vv. ", false);
            if (found != -1) {
                vMarker = found < vMarker ? found : vMarker;
            }
            if (vMarker == 10000) {
                vMarker = -1;
            }
            if (vMarker != -1) {
                // A preceding 'v' or 'V' is passed over so the check looks at the character before
                // it; a digit or letter there means the match is inside a word, as in "Rev ".
                char next = mOriginalText.CharAt(vMarker - 1);
                if ((next == 'v') || (next == 'V')) {
                    next = mOriginalText.CharAt(vMarker - 2);
                }
                if (((next >= '0') && (next <= '9')) || ((next >= 'A') && (next <= 'Z')) ||
                    ((next >= 'a') && (next <= 'z'))) {
                    vMarker = -1;
                } else {
                    // The marker counts only if a digit follows the next space; returning that
                    // space makes mStartIndex + 1 the first digit.
                    int next_ws = mOriginalText.IndexOf(vMarker + 1, ' ');
                    next = mOriginalText.CharAt(next_ws + 1);
                    if ((next < '0') || (next > '9')) {
                        vMarker = -1;
                    } else {
                        vMarker = next_ws;
                    }
                }
            }
            return vMarker;
        }

        /// <summary>
        /// Same method as find_verse_marker for "c ", "ch ", "ch. ", "chap " and "chs "; e.g. "see
        /// ch. 5" returns the space at 7 before '5'.
        /// </summary>
        protected virtual int find_chapter_marker() {
            int cMarker = 10000;
            int found = mOriginalText.IndexOfSubstring(mMarker, "c ", false);
            if (found != -1) {
                cMarker = found;
            }
            found = mOriginalText.IndexOfSubstring(mMarker, "ch ", false);
            if (found != -1) {
                cMarker = found < cMarker ? found : cMarker;
            }
            found = mOriginalText.IndexOfSubstring(mMarker, "ch. ", false);
            if (found != -1) {
                cMarker = found < cMarker ? found : cMarker;
            }
            found = mOriginalText.IndexOfSubstring(mMarker, "chap ", false);
            if (found != -1) {
                cMarker = found < cMarker ? found : cMarker;
            }
            found = mOriginalText.IndexOfSubstring(mMarker, "chs ", false);
            if (found != -1) {
                cMarker = found < cMarker ? found : cMarker;
            }
            if (cMarker == 10000) {
                cMarker = -1;
            }

            if (cMarker != -1) {
                char next = mOriginalText.CharAt(cMarker - 1);
                if (((next >= '0') && (next <= '9')) || ((next >= 'A') && (next <= 'Z')) ||
                    ((next >= 'a') && (next <= 'z'))) {
                    cMarker = -1;
                } else {
                    int next_ws = mOriginalText.IndexOf(cMarker + 1, ' ');
                    next = mOriginalText.CharAt(next_ws + 1);
                    if ((next < '0') || (next > '9')) {
                        cMarker = -1;
                    } else {
                        cMarker = next_ws;
                    }
                }
            }
            return cMarker;
        }

        /// <summary>
        /// a reference list is a list that does not have a book as its reference.
        /// for example: '3:16,17,18', '3:16 & 17,18', '3:16;17', etc...
        /// </summary>
        protected virtual bool check_for_verse_ref_list() {
            bool foundIt = false;
            bool stop = false;
            while (!stop) {
                int index = mMarker;
                char c = mOriginalText.CharAt(index);
                bool isC = false;
                if (c == ' ') {
                    // The loop leaves index one past the first non-space, and the decrement brings
                    // it back onto it.
                    while (c == ' ') {
                        c = mOriginalText.CharAt(index++);
                    }
                    index--;
                }
                if (c >= '0' && c <= '9') {
                    int start = index;
                    c = mOriginalText.CharAt(index);
                    while (((c >= '0') && (c <= '9')) || ((is_dash_char(c)) ||
                                                          (mOriginalText.CharAt(index) == mChapterDelimiter))) {
                        index++;
                        c = mOriginalText.CharAt(index);
                        if (!isC) {
                            isC = (mOriginalText.CharAt(index) == mChapterDelimiter);
                        }
                    }
                    index++;
                    otMutableString t = mOriginalText.CreateSubstring(start, index).ToOTMutableString();
                    t.TrimWhitespace();
                    t.TrimPunctuation();
                    if (isC) {
                        mTemp.Strcpy((string) mPreviousBook);
                        mTemp.Append(' ');
                        mTemp.Append(t);
                        mVerseRange.Set(mTemp.ToOTString(), false);
                    } else if (mVerseRange.Is_Chapter()) {
                        mVerseRange.Set(mPreviousBook.ToOTString(), false);
                        mVerseRange.First.SetChapter(t.ToInt32());
                        mVerseRange.First.SetVerse(1);
                        mVerseRange.Last.SetChapter(t.ToInt32());
                        // The last verse is set to the chapter's verse count so the range spans
                        // the whole chapter.
                        int numChapters = mVerseRange.Last.GetBibleInfo().NumberOfVersesInChapter(
                            mVerseRange.Last.GetBook(), mVerseRange.Last.GetChapter());
                        mVerseRange.Last.SetVerse(numChapters);
                    } else {
                        mTemp.Strcpy((string) mPreviousBookChapter);
                        mTemp.Append(':');
                        mTemp.Append(t);
                        mVerseRange.Set(mTemp.ToOTString(), false);
                    }
                    mVerseRange.SetOriginalRef(t.ToOTString());
                    mEndIndex = index;
                    mStop = mEndIndex;
                    // One before the marker, so the conversion loop's mStartIndex + 1 starts at
                    // this item.
                    mStartIndex = mMarker - 1;
                    t = null;
                    foundIt = mVerseRange.IsValid();
                    if (foundIt) {
                        stop = true;
                    } else {
                        c = mOriginalText.CharAt(index);
                        if (c == ',') {
                            index++;
                        }
                        mMarker = index;
                    }
                } else {
                    stop = true;
                }
            }
            return foundIt;
        }

        /// <summary>
        /// Returns the index of the first chapter delimiter at or after mMarker that is outside
        /// '&lt;...&gt;' markup and outside the marked regions below, or -1. Inside markup certain
        /// letters set region flags. Those flags outlast the closing '&gt;', so delimiters stay
        /// ignored until a '/' inside later markup clears them, once didTitle or stop is set.
        /// </summary>
        protected virtual int find_index_of_ChapterDelimiter() {
            int len = mOriginalText.Length();
            bool inBacknote = false;
            bool inBibleLink = false;
            bool inFootnote = false;
            bool inXRef = false;
            bool didTitle = false;
            bool stop = false;
            int count = 0;
            bool foundIt = false;
            if (mMarker < len) {
                for (int i = mMarker; i < len; i++) {
                    char nextChar = mOriginalText.CharAt(i);
                    if (nextChar == '<') {
                        inBibleLink = true;
                    }
                    if ((nextChar == '>') && inBibleLink) {
                        inBibleLink = false;
                    }
                    if ((nextChar == 'x') && inBibleLink) {
                        inFootnote = true;
                    }
                    if ((nextChar == 'b') && inBibleLink) {
                        inBacknote = true;
                    }
                    if ((nextChar == 'f') && inFootnote && inBibleLink) {
                        inXRef = true;
                    }
                    // Letters from a fixed set are counted inside markup, 's' counting twice
                    // across both checks; the count accumulates until a reset, and exactly 7 sets
                    // stop.
                    if ((nextChar == 's') && inBibleLink) {
                        count++;
                    }
                    if ((nextChar == 't') && inBibleLink) {
                        count++;
                    }
                    if ((nextChar == 'r') && inBibleLink) {
                        count++;
                    }
                    if ((nextChar == 'o') && inBibleLink) {
                        count++;
                    }
                    if ((nextChar == 'n') && inBibleLink) {
                        count++;
                    }
                    if ((nextChar == 'g') && inBibleLink) {
                        count++;
                    }
                    if ((nextChar == 's') && inBibleLink) {
                        count++;
                    }
                    if (inFootnote && inBacknote && inBibleLink) {
                        didTitle = true; //we have entered a title we don't want to change.
                    }
                    if ((count == 7) && inBibleLink) {
                        stop = true; //we have entered a title we don't want to change.
                    }
                    if ((nextChar == '/') && didTitle && inBibleLink) {
                        foundIt = true;
                    }
                    if ((nextChar == '/') && stop && inBibleLink) {
                        foundIt = true;
                    }
                    // A reset clears every flag and the letter count, so scanning resumes as in
                    // plain text.
                    if (foundIt) {
                        didTitle = false;
                        inBibleLink = false;
                        inFootnote = false;
                        inBacknote = false;
                        foundIt = false;
                        stop = false;
                        inXRef = false;
                        count = 0;
                    }
                    if (!inBibleLink && !stop && !didTitle && !inXRef && (nextChar == mChapterDelimiter)) {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Accepts the ASCII hyphen, the em dash and five further listed code points, so ranges
        /// written with typographic dashes are read as ranges.
        /// </summary>
        protected virtual bool is_dash_char(char ch) {
            if ((ch == '-') || (ch == '—') || (ch == 0x2013) || (ch == 0x2012) || (ch == 0x2015) || (ch == 0x2010) ||
                (ch == 0x2011)) {
                return true;
            }
            return false;
        }

        #endregion
    };

    #endregion
}
