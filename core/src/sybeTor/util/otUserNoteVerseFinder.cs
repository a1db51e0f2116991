/*
 * Finds Bible verse references in note text and rewrites each one as an OTML tag built by
 * otVerseRange. ConvertVerseRefsToOTMLTags first runs preprocess_chapters, which tags chapter-only
 * references and references to single-chapter books directly in mOriginalText. It then copies that
 * text into mCovertedText and walks it with FindFirst and FindNext. Each search finds a chapter
 * delimiter outside markup, scans forward over the digits after it with move_to_end, and scans
 * backward for a parsable book with move_to_beginning. Partial references and comma lists fall
 * back to the previous book or chapter. All helpers share the index fields and the single
 * mVerseRange and mTemp objects, so they depend on the order in which FindNext calls them.
 */
using core.talleVia.types;
using System;
using core.talleVia.prideDexs;
using core.sybeTor.bibleInfo;


namespace core.sybeTor.util
{
	internal class otUserNoteVerseFinder : otObject
	{

		/// <summary>
		/// Position just before the current reference. The backward scans post-decrement it after
		/// each try, so a match starts at mStartIndex + 1.
		/// </summary>
		protected int mStartIndex;
		/// <summary>
		/// End bound of the current reference, set by move_to_end or check_for_verse_ref_list and
		/// used as the end of every backward substring.
		/// </summary>
		protected int mEndIndex;
		/// <summary>
		/// Search position in mOriginalText where the next delimiter or comma list is looked for.
		/// </summary>
		protected int mMarker;
		protected int mWordIndex;
		/// <summary>
		/// Net growth of mCovertedText over mOriginalText caused by the tags inserted so far; it
		/// maps original indices to converted ones.
		/// </summary>
		protected int mTagLen;
		protected int mRefLen;
		protected int mChapterDelimiterCount;
		protected int mConvertedMarker;
		/// <summary>
		/// End of the previous match. move_to_beginning limits its backward scan so it does not
		/// reach into that match.
		/// </summary>
		protected int mStop;
		protected int mTaggedCount;

		/// <summary>
		/// Copied from mUserSetting_UseOriginalRefText at the start of every FindNext.
		/// </summary>
		protected bool mUseOriginalRefText;
		protected bool mUserSetting_UseOriginalRefText;

		protected char mChapterDelimiter;

		protected otVerseRange mVerseRange;
		protected otMutableString mCovertedText;
		protected otMutableString mOriginalText;
		protected otBibleInfo mBibleInfo;
		/// <summary>
		/// Book name and "book chapter" text of the last valid match, used to complete references
		/// such as "3:16" or ", 18".
		/// </summary>
		protected otMutableString mPreviousBook;
		protected otMutableString mPreviousBookChapter;
		/// <summary>
		/// Scratch buffer shared by several helpers; each helper overwrites it, so its contents do
		/// not survive another helper call.
		/// </summary>
		protected otMutableString mTemp;

		public otUserNoteVerseFinder()
		{
			// The range is reused for every parse attempt, and Set("") is used throughout to mark
			// it invalid.
			mVerseRange = new otVerseRange("", otKJVBibleInfo.GetInstance());
			mVerseRange.IgnoreTags(true);
			mCovertedText = otMutableString.CreateMutableString();
			mOriginalText = otMutableString.CreateMutableString();
			mPreviousBook = otMutableString.CreateMutableString();
			mTemp = otMutableString.CreateMutableString();
			mPreviousBookChapter = otMutableString.CreateMutableString();
			mBibleInfo = otKJVBibleInfo.GetInstance();
			mStartIndex = 0;
			mEndIndex = 0;
			mTagLen = 0;
			mRefLen = 0;
			mConvertedMarker = 0;
			// Default delimiter; SetChapterDelimiter changes it for the delimiter search and the
			// forward scan, but preprocessing still tests ':' literally.
			mChapterDelimiter = ':';
			mChapterDelimiterCount = 0;
			mUserSetting_UseOriginalRefText = true;
			mUseOriginalRefText = true;
		}

		/// <summary>
		/// Returns mCovertedText itself, so a later call overwrites the result. Every tag inserted
		/// by the main loop is counted in mTaggedCount; tags made by preprocess_chapters are not
		/// counted.
		/// </summary>
		public virtual otMutableString ConvertVerseRefsToOTMLTags(otMutableString text)
		{
			otAutoReleasePool _ = new otAutoReleasePool();
			mTaggedCount = 0;

			// Preprocessing edits mOriginalText in place. All later index arithmetic refers to the
			// text as it is after that step.
			mOriginalText.Strcpy((string)text);
			//first preprocess chapters
			preprocess_chapters();

			//we parse the string here to maintain spans while we parse
			mCovertedText.Strcpy((string)mOriginalText);

			otVerseRange vr = FindFirst();
			// Starts as an empty range, so on the first iteration the same-book test below
			// compares against no book.
			otVerseRange previous_vr = new otVerseRange("", mVerseRange.First.GetBibleInfo());

			// FindNext leaves mStartIndex at -1 when no delimiter exists, so the marker falls back
			// to 0.
			mConvertedMarker = mStartIndex == -1 ? 0 : mStartIndex;

			mTagLen = 0;

			while (vr.IsValid())
			{

				_ = new otAutoReleasePool();

				// The reference is taken from the unconverted text because mStartIndex and
				// mEndIndex are indices into mOriginalText.
				otMutableString orig_ref = mOriginalText.CreateSubstring(mStartIndex + 1, mEndIndex).ToOTMutableString();

				orig_ref.TrimWhitespace();
				orig_ref.TrimPunctuation();

				// For books with one chapter, the displayed text drops the chapter: only the verse
				// is shown when the book repeats, otherwise the first "1:" is removed from the
				// canonical string.
				if (book_has_only_one_chapter(vr.First.GetBook()))
				{

					if (vr.First.GetBook() == previous_vr.First.GetBook())
					{

						mTemp.Clear();
						mTemp.AppendInt32(vr.First.GetVerse());
						vr.SetOriginalRef(mTemp.ToOTString());

					}
                    else
                    {

						mTemp.Strcpy(vr.AsString(false));
						int i = mTemp.IndexOf(0, "1:");
						mTemp.RemoveSubstring(i, 2);
						vr.SetOriginalRef(mTemp.ToOTString());

					}

				}


                // Builds the tag either from the user's own wording or from the canonical form,
                // according to the per-search setting.
                otMutableString NewString = vr.AsOTMLTag(mUseOriginalRefText);


				//count even if it's the same tag;

				mTaggedCount++;

				mRefLen = orig_ref.Length();
				// Maps the original start to converted text. For example, if an earlier
				// 8-character reference became a 40-character tag, mTagLen is 32 and later
				// positions move right by 32.
				mConvertedMarker = mStartIndex + 1 + mTagLen;

				//do one time replaces				
				mCovertedText.ReplaceOneTime(mConvertedMarker, orig_ref.ToPlatformString(), NewString.ToPlatformString());
				//over write the orig_ref with new tag in the cov_ref_text

                //adjust with new lenghts
                mTagLen += NewString.Length();
				// mTagLen grows by the tag length minus the replaced length. mRefLen also feeds
				// the next FindNext's marker arithmetic.
				mTagLen -= mRefLen;

                orig_ref = null;

				// Only the bounds are copied, so previous_vr keeps its own objects while vr (the
				// shared mVerseRange) is reused.
				previous_vr.First.Copy(vr.First);
				previous_vr.Last.Copy(vr.Last);

                vr = FindNext();

			}

			previous_vr = null;


			return mCovertedText;
		}

		/// <summary>
		/// Resets the scan state to the start of the text; the marker arithmetic in FindNext turns
		/// the resulting 1 back into 0.
		/// </summary>
		protected virtual otVerseRange FindFirst()
		{


			mStartIndex = 0;
			mMarker = 0;
			mStop = 0;
			mWordIndex = 0;
			mRefLen = 0;
			return FindNext();
		}

		/// <summary>
		/// Advances the search and returns mVerseRange, which stays invalid when no further
		/// reference is found. Callers must consume it before the next call because it is reused.
		/// </summary>
		protected virtual otVerseRange FindNext()
		{

			mUseOriginalRefText = mUserSetting_UseOriginalRefText;


			bool neg_one = false;

			while (!neg_one)
			{

				int prev_mStopMarker = mMarker;

				// This simplifies to mStartIndex + mRefLen + 1. For example, with start 10 and
				// length 5 the search resumes at 16.
				mMarker = mMarker + (mRefLen - (mMarker - mStartIndex)) + 1;

				// Forces progress when the arithmetic gives no movement, which would otherwise
				// repeat the same match forever.
				if (prev_mStopMarker == mMarker)
				{
					mMarker = mMarker + 1;
				}

				// On the first search all fields are 0, so the formula gives 1; this resets it so
				// index 0 is examined.
				if (mMarker == 1)
				{
					mMarker = 0;
				}

				if (mMarker >= mOriginalText.Length())
				{

					mVerseRange.Set("", false);
					break;

				}


				char cc = mOriginalText.CharAt(mMarker);
				char cc1 = mOriginalText.CharAt(mMarker + 1);


				// A comma at or just after the marker means a list continuation such as "3:16,
				// 18"; the marker is moved past the comma before the list check.
				if (cc == ',')
				{
					mMarker++;
				}
				if (cc1 == ',')
				{
					mMarker += 2;
				}

				if (cc == ',' || cc1 == ',')
				{
					if (check_for_verse_ref_list())
					{
						return mVerseRange;
					}
				}




				mVerseRange.Set("", false);

				// Returns -1 when no delimiter remains, which ends the search with an invalid
				// range.
				mMarker = find_index_of_ChapterDelimiter();

				if (mMarker == -1)
				{
					break;
				}


				mStartIndex = mMarker;

				// When the text after a delimiter is not a valid reference tail, the search moves
				// on to the next delimiter.
				while (!move_to_end() && mMarker > -1)
				{


					mMarker++;

					mMarker = find_index_of_ChapterDelimiter();
					mStartIndex = mMarker;

					neg_one = mMarker == -1;

				}

				// The outer loop repeats when no book can be found before the delimiter,
				// continuing past this reference.
				if (mStartIndex > -1 && move_to_beginning())
				{
					break;
				}

			}



			// Records the context that later partial references use.
			if (mVerseRange.IsValid())
			{

				mPreviousBook.Strcpy(mVerseRange.First.GetBookName());
				mPreviousBookChapter.Strcpy(mVerseRange.First.GetBookChapter());

			}

			// Stores the end of this match so the next backward scan stays after it.
			mStop = mEndIndex;
			return mVerseRange;

		}


		/// <summary>
		/// Scans forward from the delimiter over digits, spaces, dashes and at most one more
		/// delimiter. It succeeds only if it moved and saw at least one digit.
		/// </summary>
		protected virtual bool move_to_end()
		{

			mEndIndex = mStartIndex;

			// The post-decrement test allows at most 21 characters to be examined.
			int count = 20;

			mEndIndex = mEndIndex + 1;

			int digitCount = 0;

			char j = mOriginalText.CharAt(mEndIndex);

			// A delimiter followed by something other than a digit or space is not a reference,
			// for example a colon ending a sentence.
			if (!(j >= '0' && j <= '9' || j == ' '))
			{
				return false;
			}

			while (count-- >= 0 && at_valid_char())
			{

				j = mOriginalText.CharAt(mEndIndex);



				if (j >= '0' && j <= '9')
				{
					digitCount++;
				}


				mEndIndex = mEndIndex + 1;

			}


			// A trailing space is excluded from the reference.
			if (mOriginalText.CharAt(mEndIndex) == ' ')
			{
				mEndIndex = mEndIndex - 1;
			}

			// Reset here so the next scan's count starts from zero.
			mChapterDelimiterCount = 0;

			mRefLen = mEndIndex - mStartIndex;

			return !(mEndIndex == mStartIndex) && digitCount > 0;

		}


		/// <summary>
		/// Tries successively longer substrings ending at mEndIndex until one parses. If none
		/// parses, it falls back to the previous chapter or book and restores mStartIndex on
		/// failure.
		/// </summary>
		protected virtual bool move_to_beginning()
		{


			// Example: mEndIndex 50 and mStop 40 give 10 steps. A distance of 0 or of 20 or more
			// gives 20.
			int count = mEndIndex - mStop < 20 && mEndIndex != mStop ? mEndIndex - mStop : 20;



			mVerseRange.Set("", false);



			int originalStartIndex = mStartIndex;

			char cc = mOriginalText.CharAt(mStartIndex - 1);



			// Only a digit directly before the delimiter, as in "3:16", starts a backward search.
			if (cc >= '0' && cc <= '9')
			{

				while (mStartIndex >= 0 && (count-- >= 0 && !mVerseRange.IsValid()))
				{


					// A semicolon ends the scan when a previous book exists, so text after it
					// falls back to that book.
					if (mOriginalText.CharAt(mStartIndex) == ';' && mPreviousBook.Length() > 0)
					{
						break;
					}


					// The post-decrement leaves mStartIndex one before this substring's start.
					otString ref_string = mOriginalText.CreateSubstring(mStartIndex--, mEndIndex);

					mVerseRange.Set(ref_string, false);

					if (mVerseRange.IsValid())
					{

						// A parse such as "Kings 3:4" may omit a leading book number; this extends
						// it to "2 Kings 3:4".
						check_for_book_number();

					}

					ref_string = null;

				}


				if (mVerseRange.IsValid())
				{
					return true;
				}

				// A comma at the delimiter position is completed with the previous book and
				// chapter. Verse 0 is treated as failure.
				if (mOriginalText.CharAt(originalStartIndex) == ',' && comma_check_it_with_previous_ref(mPreviousBookChapter, originalStartIndex) && mVerseRange.First.GetVerse() != 0)
				{

					return true;
				}


				// Tries the previous book in front of the text, for example "John" plus "3:16".
				// Chapter 0 is treated as failure.
				if (check_it_with_previous_ref(mPreviousBook, originalStartIndex) && mVerseRange.First.GetChapter() != 0)
				{
					return true;
				}


				// Used only when no ':' occurs from the delimiter up to mEndIndex.
				int indexOf = mOriginalText.IndexOf(originalStartIndex, ':');

				if (indexOf == -1 || indexOf > mEndIndex)
				{

					if (check_it_with_previous_ref(mPreviousBookChapter, originalStartIndex) && mVerseRange.First.GetVerse() != 0)
					{
						return true;
					}


				}



				// On failure the index returns to the delimiter, so the marker arithmetic moves
				// forward from there.
				mStartIndex = originalStartIndex;

			}

			return false;

		}


		/// <summary>
		/// Returns the first delimiter at or after mMarker that lies outside markup. It also
		/// invalidates mVerseRange.
		/// </summary>
		protected virtual int find_index_of_ChapterDelimiter()
		{

			int max_i = mOriginalText.Length();


			mVerseRange.Set("", false);

			bool pie_bracket_start = false;


			bool angle_bracket_start = false;

			bool x_start = false;

			bool b_start = false;

			bool z_end = false;

			if (mMarker < max_i)
			{
				for (int i = mMarker; i < max_i; i++)
				{

					// A '<' opens a tag, a second '<' while open cancels it, and '>' closes it. An
					// 'x' and a 'b' seen inside a tag mark a region that stays skipped after '>'
					// until a '/' appears inside a later tag, so delimiters inside existing tags
					// are not matched again.
					char cc = mOriginalText.CharAt(i);

					//bracket
					if ((cc == '<') & angle_bracket_start)
					{
						angle_bracket_start = false;
					}
                    else if ((cc == '<'))
                    {
						angle_bracket_start = true;
					}

					if (cc == '>' & angle_bracket_start)
					{
						angle_bracket_start = false;
					}



					//x_start
					if (cc == 'x' & angle_bracket_start)
					{
						x_start = true;
					}

					if (cc == 'b' & angle_bracket_start)
					{
						b_start = true;
					}



					if (x_start & b_start & angle_bracket_start)
					{
						pie_bracket_start = true;
					}

					//z_end pie_bracket end
					if (cc == '/' & pie_bracket_start & angle_bracket_start)
					{
						z_end = true;
					}

					if (z_end)
					{
						pie_bracket_start = false;
						angle_bracket_start = false;
						x_start = false;
						b_start = false;
						z_end = false;
					}

					if (!angle_bracket_start && !pie_bracket_start && cc == mChapterDelimiter)
					{
						return i;
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// Accepts digits, spaces and dashes. The delimiter is accepted only the first time, since
		/// the count is reset after each scan.
		/// </summary>
		protected virtual bool at_valid_char()
		{
			char cc = mOriginalText.CharAt(mEndIndex);


			if (cc == mChapterDelimiter)
			{
				mChapterDelimiterCount++;
			}


			if ((cc < '0' || cc > '9') && ((cc != ' ' && !is_dash_char(cc))))
			{
				//makes sure we don't erroneously find reference to James I
				return cc == mChapterDelimiter && !(mChapterDelimiterCount > 1);
			}

			return true;

		}

		public virtual void SetChapterDelimiter(char delim)
		{
			mChapterDelimiter = delim;
		}

		/// <summary>
		/// Moves back from the delimiter to just after the nearest space or comma. It then prefixes
		/// the given context and a space to ever longer substrings, up to 21 tries, stopping at a
		/// semicolon.
		/// </summary>
		protected virtual bool check_it_with_previous_ref(otMutableString _ref, int mOriginalStartIndex)
		{

			mStartIndex = mOriginalStartIndex;
			int count = 20;

			while (mStartIndex >= 0 && (mOriginalText.CharAt(mStartIndex) != ' ' && mOriginalText.CharAt(mStartIndex) != ','))
			{
				mStartIndex--;
			}

			mStartIndex = mStartIndex + 1;

			while (count-- >= 0 && !mVerseRange.IsValid())
			{

				mTemp.Strcpy(_ref);
				mTemp.Append(" ", -1);

				otMutableString tempStr = mOriginalText.CreateSubstring(mStartIndex--, mEndIndex).ToOTMutableString();
				if (tempStr != null)
				{


					mTemp.Append(tempStr, -1);



					mVerseRange.Set(mTemp.ToOTString(), false);

					if (mVerseRange.IsValid())
					{

						tempStr.TrimWhitespace();
						// The original reference is the user's text without the added book, so the
						// tag can show the wording as written.
						mVerseRange.SetOriginalRef(tempStr.ToOTString());

					}
					else
					{
						if (mOriginalText.CharAt(mStartIndex) == ';')
						{
							break;

						}
					}
				}
				tempStr = null;
			}

			return mVerseRange.IsValid();
		}

		/// <summary>
		/// Builds context + ":" + the trimmed text from the start index to mEndIndex, for example
		/// "John 3" with "18" gives "John 3:18".
		/// </summary>
		protected virtual bool comma_check_it_with_previous_ref(otMutableString _ref, int mOriginalStartIndex)
		{


			mStartIndex = mOriginalStartIndex;
			mTemp.Strcpy(_ref);
			mTemp.Append(":", -1);


			otMutableString tempStr = mOriginalText.CreateSubstring(mStartIndex, mEndIndex).ToOTMutableString();
			tempStr.TrimWhitespace();
			tempStr.TrimPunctuation();


			mTemp.Append(tempStr, -1);


			mVerseRange.Set(mTemp.ToOTString(), false);



			if (mVerseRange.IsValid())
			{
				tempStr.TrimWhitespace();
				mVerseRange.SetOriginalRef(tempStr.ToOTString());

			}

			tempStr = null;

			return mVerseRange.IsValid();
		}


		/// <summary>
		/// Tests the character at mStartIndex and the one before it for '1' to '5' or 'I'. If
		/// either matches, the range is re-parsed from the earlier position.
		/// </summary>
		protected virtual void check_for_book_number()
		{
		
			bool book_num = false;
            int startIndex = mStartIndex;

			char ch = mOriginalText.CharAt(startIndex);

			if (ch >= '1' && ch <= '5' || ch == 'I')
			{
				book_num = true;
			}

			// Covers the space between the number and the name, as in "2 Kings".
			startIndex--;

            ch = mOriginalText.CharAt(startIndex);


			if (ch >= '1' && ch <= '5' || ch == 'I')
			{
				mStartIndex = startIndex;
				book_num = true;

			}

			if (book_num)
			{
				//2 Kings
				//4 Kings
                otString ref_string = mOriginalText.CreateSubstring(mStartIndex--, mEndIndex);

				mVerseRange.Set(ref_string, false);
				ref_string = null;
			}
		}

		/// <summary>
		/// The listed book numbers are treated as books with a single chapter by both preprocessing
		/// and the display logic in the main loop.
		/// </summary>
		protected virtual bool book_has_only_one_chapter(int book)
		{

			bool has_one = false;

			switch (book)
			{
				case 31:
				case 57:
				case 63:
				case 64:
				case 65:
				case 73:
				case 80:
				case 81:
					has_one = true;
					break;

			}

			return has_one;
		}


		public virtual void SetUseOriginalRefText(bool value)
		{
			this.mUserSetting_UseOriginalRefText = value;
		}

		/// <summary>
		/// True when the user's text is longer than the canonical string of the current range.
		/// </summary>
		protected virtual bool original_text_too_long()
		{
			return this.mVerseRange.OriginalRef().Length() > this.mVerseRange.AsString(false).Length();
		}

		/// <summary>
		/// Count from the last ConvertVerseRefsToOTMLTags call.
		/// </summary>
		public virtual int GetTaggedCount()
		{
			return mTaggedCount;
		}



		/// <summary>
		/// Parses a number run after a comma as a list item of the previous reference. Invalid
		/// items are skipped and the next one is tried. It stops at the first valid item or at
		/// anything that is not a digit.
		/// </summary>
		protected virtual bool check_for_verse_ref_list()
		{


			bool found_it = false;
			bool still_looking = false;

			while (!still_looking)
			{
				int startStop = mMarker;

				char cc = mOriginalText.CharAt(startStop);

				bool has_chapter_delimiter = false;

				//moves it past white space
				if (cc == ' ')
				{
					// The post-increment leaves startStop one past the first non-space, so it is
					// stepped back onto that character.
					while (cc == ' ')
					{
						cc = mOriginalText.CharAt(startStop++);
					}
					startStop--;

				}//end white space move


				//if it's a number then it is probably a ref
				if (cc >= '0' && cc <= '9')
				{

					int safetyStart = startStop;

					char c__ = mOriginalText.CharAt(startStop);
					// Collects digits, dashes and delimiters, and notes whether a delimiter
					// appears in the run.
					while (c__ >= '0' && c__ <= '9' || is_dash_char(c__) || mOriginalText.CharAt(startStop) == mChapterDelimiter)
					{
						startStop++;
						c__ = mOriginalText.CharAt(startStop);

						if (!has_chapter_delimiter)
						{

							has_chapter_delimiter = mOriginalText.CharAt(startStop) == mChapterDelimiter;

						}

					}

					startStop++;

					otMutableString possible_ref = mOriginalText.CreateSubstring(safetyStart, startStop).ToOTMutableString();

					possible_ref.TrimWhitespace();
					possible_ref.TrimPunctuation();

					//i.e. we have this "21:21,37" On this one we don't want to change
					//the book to "I Corinthians"


					if (has_chapter_delimiter)
					{

						// An item with its own chapter, such as "4:2", is completed with the
						// previous book only.
						mTemp.Strcpy(mPreviousBook);
						mTemp.Append(' ');
						mTemp.Append(possible_ref, -1);
						
						mVerseRange.Set(mTemp.ToOTString(), false);

					}
					else if (mVerseRange.Is_Chapter())
					{

						//only a list of chapters, so we intepret them as referencing the book not
						//previous chapter
						mVerseRange.Set(mPreviousBook.ToOTString(), false);
						// When the previous range is a chapter, a bare number is another whole
						// chapter: verse 1 through that chapter's last verse.
						mVerseRange.First.SetChapter(possible_ref.ToInt32());
						mVerseRange.First.SetVerse(1);

						mVerseRange.Last.SetChapter(possible_ref.ToInt32());
						int ctx1 = mVerseRange.Last.GetBibleInfo().NumberOfVersesInChapter(mVerseRange.Last.GetBook(), mVerseRange.Last.GetChapter());
						mVerseRange.Last.SetVerse(ctx1);

					}
					else
					{
						// Otherwise a bare number is a verse in the previous chapter, for example
						// "John 3" and "18" give "John 3:18".
						mTemp.Strcpy(mPreviousBookChapter);
						mTemp.Append(':');
						mTemp.Append(possible_ref, -1);
						mVerseRange.Set(mTemp.ToOTString(), false);
					}

					mVerseRange.SetOriginalRef(possible_ref.ToOTString());

					mEndIndex = startStop;
					mStop = mEndIndex;
					// Set so that the main loop's substring from mStartIndex + 1 starts at the
					// list item.
					mStartIndex = mMarker - 1;

					possible_ref = null;

                    found_it = mVerseRange.IsValid();
                    if (found_it)
					{
						still_looking = true;
					}
					else
					{

						//resume at valid position
						cc = mOriginalText.CharAt(startStop);
						// Skips a following comma so the next loop pass starts on the next item.
						if (cc == ',')
						{
							startStop++;
						}


						mMarker = startStop;


					}

				}
                else
                {
					still_looking = true;
				}

			}//end while



            return found_it;
		}


		/// <summary>
		/// Covers the hyphen and the Unicode hyphen and dash variants used between range ends.
		/// </summary>
		protected virtual bool is_dash_char(char ch)
		{

			if ((ch == '-' || ch == '—') || ch == '–' || ch == '\u2015' || ch == '‐' || ch == '‑' || ch == '‒')
			{

				return true;

			}

			return false;
		}


		/// <summary>
		/// Walks the text word by word and tags references that have no chapter delimiter. "Book N"
		/// becomes a whole chapter, "Book N-M" runs from chapter N to the end of chapter M, and a
		/// one-chapter book followed by a number becomes chapter 1 with that verse. Each one is
		/// replaced in mOriginalText, where the later delimiter search skips the tag.
		/// </summary>
		protected virtual void preprocess_chapters()
		{

			int stopper = 0;
			mWordIndex = 0;
			otMutableString stored_book = otMutableString.CreateMutableString();
			otMutableString stored_with_colon = otMutableString.CreateMutableString();
			// Words end at the next space, ']', ')', '<' or newline.
			stopper = mOriginalText.IndexOf(mWordIndex, " ])<\n");

			char delimChar;

			bool previous_does_end_with_colon = false;

			bool colon_in_text = false;

			bool found_outsidecolon = false;
			bool previous_ref_has_colon_outside = false;

			bool has_multiple_num_numSplitColon_note = false;

			while (stopper != -1 && !has_multiple_num_numSplitColon_note)
			{

				otMutableString nextRef = mOriginalText.CreateSubstring(mWordIndex, stopper).ToOTMutableString();
				if (nextRef == null)
				{
					break;
				}

				//remove any trailing whitespace or
				//ending punctuation

                delimChar = nextRef.CharAt(nextRef.Length() - 1);


                // Records whether the word ends with ';' or a space, which resets the
                // outside-colon state and clears the flag that blocks tagging.
                previous_does_end_with_colon = ((delimChar == ';') || (delimChar == ' '));

                bool end_comma = ((delimChar == ','));
                if (previous_does_end_with_colon)
				{

					previous_ref_has_colon_outside = false;
					found_outsidecolon = false;
					//clear any trailing whitepsace or punctuation from
					//preceding verse
					delimChar = nextRef.CharAt(0);

					if (delimChar != ':')
					{
						nextRef.TrimPunctuation();
					}


				}



				// A word ending in a comma that contains ':' blocks chapter tagging until a word
				// ending in ';' or a space.
				if (end_comma)
				{
					found_outsidecolon = previous_ref_has_colon_outside;
					if (nextRef.IndexOf(0, ':') != -1)
					{
						colon_in_text = true;
					}

					mWordIndex = stopper + 1;

				}


				//check for a book that has book number Genesis (1) it!
				if (!colon_in_text)
				{

					if (stored_book.Length() > 0)
					{

						stored_book.Append(" ", -1);
						nextRef.InsertAt(0, stored_book);

						// Moves the start back over a one-digit number and its space, such as "1 "
						// in "1 John", so the replacement covers the whole book name.
						mWordIndex = mWordIndex - 2;



						stored_book.Clear();

					}
                    else if (nextRef.IsNumber())
                    {

                        // A lone number is kept and prefixed to the next word as a book number.
                        stored_book.Strcpy(nextRef);

						if (previous_does_end_with_colon || has_multiple_num_numSplitColon_note)
						{


							nextRef.Strcpy(stored_with_colon);

							previous_does_end_with_colon = false;
							delimChar = mOriginalText.CharAt(mWordIndex--);

							while (delimChar >= '0' && delimChar <= '9')
							{
								delimChar = mOriginalText.CharAt(mWordIndex--);

							}
							stopper = mWordIndex + 1;

						}

					}


					// Continues a list after a tagged chapter reference by putting the stored book
					// text in front.
					if (found_outsidecolon)
					{
						nextRef.InsertAt(0, " ");
						nextRef.InsertAt(0, stored_with_colon);

						nextRef.TrimPunctuation();

					}

					mVerseRange.Set(nextRef.ToOTString(), false);

					int prevWordIndex = mWordIndex;
					mWordIndex = stopper + 1;

                    // For a one-chapter book followed by digits, the digits are the verse and an
                    // optional dash run gives the end verse. For example "Jude 3-5" becomes 1:3
                    // through 1:5.
                    if (mVerseRange.IsValid() && book_has_only_one_chapter(mVerseRange.First.GetBook()))
					{
						delimChar = mOriginalText.CharAt(mWordIndex);

						if (delimChar >= '0' && delimChar <= '9')
						{

							// Rebuilds the user's text so it can be used as the original reference
							// and as the search text for the replacement.
							stored_with_colon.Strcpy(nextRef);
							stored_with_colon.Append(" ", -1);
							nextRef.Clear();

							while (delimChar >= '0' && delimChar <= '9')
							{

								nextRef.Append(delimChar);
								delimChar = mOriginalText.CharAt(++mWordIndex);

							}

                            mVerseRange.First.SetBCV(mVerseRange.First.GetBook(), 1, nextRef.ToInt32());
                            mVerseRange.Last.SetBCV(mVerseRange.First.GetBook(), 1, nextRef.ToInt32());


							if (is_dash_char(delimChar))
							{
								stored_with_colon.Append(nextRef, -1);
								stored_with_colon.Append(delimChar);
								nextRef.Clear();

								delimChar = mOriginalText.CharAt(++mWordIndex);
								while (delimChar >= '0' && delimChar <= '9')
								{

									nextRef.Append(delimChar);
									delimChar = mOriginalText.CharAt(++mWordIndex);

								}

                                mVerseRange.Last.SetBCV(mVerseRange.First.GetBook(), 1, nextRef.ToInt32());

							}



							stored_with_colon.Append(nextRef, -1);

							mVerseRange.SetOriginalRef(stored_with_colon.ToOTString());

                            if (mVerseRange.IsValid())
                            {
								mOriginalText.ReplaceOneTime(prevWordIndex, stored_with_colon.ToPlatformString(), mVerseRange.AsOTMLTag(mUseOriginalRefText).ToPlatformString());
							}

							// Continues after the inserted tag so its contents are not parsed
							// again.
							mWordIndex = prevWordIndex + mVerseRange.AsOTMLTag(mUseOriginalRefText).Length();

						}


					}
					else if (mVerseRange.IsValid() && !book_has_only_one_chapter(mVerseRange.First.GetBook()))
					{

						stored_with_colon.Strcpy(nextRef);

						delimChar = mOriginalText.CharAt(mWordIndex);
						nextRef.Append(' ');

						bool has_dash = false;

                        if (found_outsidecolon)
                        {
                            stored_book.Clear();
                        }

						// Reads the chapter number after the book name. has_dash only records that
						// at least one digit was read.
						while (delimChar >= '0' && delimChar <= '9')
						{



							if (found_outsidecolon)
							{
								stored_book.Append(delimChar);
							}
                            else
                            {

                                nextRef.Append(delimChar);

							}

							delimChar = mOriginalText.CharAt(++mWordIndex);

							has_dash = true;


                        }


						if (found_outsidecolon)
						{
                            nextRef.Append(stored_book, -1);
						}



						// "Book N-M": the range runs from chapter N to the last verse of chapter
						// M.
						if (is_dash_char(delimChar) & has_dash)
						{

							stored_with_colon.Strcpy(nextRef);
							stored_with_colon.Append(delimChar);

							mVerseRange.Set(nextRef.ToOTString(), false);
							nextRef.Clear();

							delimChar = mOriginalText.CharAt(++mWordIndex);
							while (delimChar >= '0' && delimChar <= '9')
							{

								nextRef.Append(delimChar);
								delimChar = mOriginalText.CharAt(++mWordIndex);

							}


							stored_with_colon.Append(nextRef, -1);

							mVerseRange.Last.SetChapter(nextRef.ToInt32());

							if (mVerseRange.Last.IsValid())
							{
								mVerseRange.Last.SetVerse(mVerseRange.Last.GetBibleInfo().NumberOfVersesInChapter(mVerseRange.Last.GetBook(), mVerseRange.Last.GetChapter()));
							}


                            if (mVerseRange.IsValid())
                            {
								has_dash = false;
								mVerseRange.SetOriginalRef(stored_with_colon.ToOTString());

								// The replacement is searched from the word start so earlier
								// matching text is untouched.
								mOriginalText.ReplaceOneTime(prevWordIndex, stored_with_colon.ToPlatformString(), mVerseRange.AsOTMLTag(mUseOriginalRefText).ToPlatformString());
								mWordIndex = prevWordIndex + mVerseRange.AsOTMLTag(mUseOriginalRefText).Length();

							}


						}


						// A chapter number not followed by ':' is tagged as a chapter. After a
						// successful dash range has_dash is false, which skips this branch. A ':'
						// leaves the text for the main delimiter search.
						if (delimChar != ':' & has_dash)
						{

							mVerseRange.Set(nextRef.ToOTString(), false);

                            if (mVerseRange.IsValid())
                            {
								if (found_outsidecolon)
								{
									nextRef.Strcpy(stored_book);
								}

								mVerseRange.SetOriginalRef(nextRef.ToOTString());

								mOriginalText.ReplaceOneTime(prevWordIndex, nextRef.ToPlatformString(), mVerseRange.AsOTMLTag(mUseOriginalRefText).ToPlatformString());
								// Lets a following comma list reuse this book.
								previous_ref_has_colon_outside = true;
								mWordIndex = prevWordIndex + mVerseRange.AsOTMLTag(mUseOriginalRefText).Length();

							}


						}


					}

				}

				if (colon_in_text)
				{
					mWordIndex = stopper + 1;
				}

				if (colon_in_text & previous_does_end_with_colon)
				{
					colon_in_text = false;
				}

				nextRef = null;

				// The next word begins after the previous stop or after the tag just inserted.
				stopper = mOriginalText.IndexOf(mWordIndex, " ])<\n");

				found_outsidecolon = false;
				delimChar = mOriginalText.CharAt(stopper);


				// Extends the stop past a closing bracket or '<', so the next slice reaches past
				// that character.
				if ((delimChar == ']' || delimChar == ')' || delimChar == '<'))
				{
					stopper++;
				}

			}//end while





			stored_book = null;
			stored_with_colon = null;

		}

	}

}
