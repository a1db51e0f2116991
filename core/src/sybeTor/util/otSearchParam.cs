/*
 * Holds the settings for one search: the raw query, its display form, a rebuilt index-form query,
 * filter id, sort order, database type and context options. One instance is the shared one, found
 * by reference comparison with otReaderSettings.Instance().GetSearchParameters(). For that
 * instance the sort, database-type, show-context and filter accessors read from, and write to, the
 * default options of otSearchContextManager; other instances keep these values in their own
 * fields. Setters raise mOptionsChanged on real changes. State is saved and restored through a
 * key:value content-tab string paired with InitFromDataDictionary, and through tagged binary
 * records.
 */
namespace core.sybeTor.util {
	using core.sybeTor.library;
	using core.talleVia.types;
	using core.talleVia.util;
	using core.melreTor.readerSettings;
	using core.sybeTor.search;
	using core.talleVia.@file;
	using core.talleVia.prideDexs;

	internal class otSearchParam : otObject, ISearchParam {
		protected otMutableString mSearchText;
		/// <summary>
		/// Output buffer of the document overload of GetInvertedIndexFormattedSearchText; each
		/// rebuild overwrites it, so the parameterless overload returns whatever the last rebuild
		/// left.
		/// </summary>
		protected otMutableString mInvertedIndexFormattedSearchText;
		/// <summary>
		/// When empty, GetPrettySearchText fills it from mSearchText, and that copy stays.
		/// </summary>
		protected otMutableString mPrettySearchText;

		protected bool mCaseSensitive;
		/// <summary>
		/// -1 means no filter; any other value is a filter object id resolved through
		/// otSearchContextManager on every GetSearchFilter call.
		/// </summary>
		protected long mSearchFilterId;
		protected int mContextInWords;
		protected int mShowContext;
		protected int mFindMethod;
		/// <summary>
		/// Values 1, 2 and 3 map to the location, word and morph sort constants in GetSortBy and
		/// SetSortBy.
		/// </summary>
		protected int mSortBy;
		/// <summary>
		/// Only the value 1 makes the Strong's rewrite put a leading *[ marker before Greek and
		/// Hebrew words.
		/// </summary>
		protected int mSearchDatabaseType;

		protected bool mHasRestoredLastSearchString;
		protected bool mHasRestoredLastDisplayString;
		/// <summary>
		/// Raised by setters only when a value really changes, and always by Copy; only
		/// SetOptionsChanged clears it.
		/// </summary>
		protected bool mOptionsChanged;
		protected bool mSearchDatabaseTypeSet;			// true if the search database type (value) is valid

		private void convHelper() {
		}
		/// <summary>
		/// mSearchDatabaseTypeSet starts false, so a non-shared instance replaces the default 1
		/// with the reader setting on its first GetSearchDatabaseType call.
		/// </summary>
		public otSearchParam() {
			mSearchText = otMutableString.CreateMutableString("");
			mInvertedIndexFormattedSearchText = otMutableString.CreateMutableString();
			mCaseSensitive = false;
			mSearchFilterId = -1;
			mContextInWords = 6;
			mShowContext = 2;
			mFindMethod = 1;	//otSearchParam.ORD;
			mSearchDatabaseType = 1;					// search strong's
			mSearchDatabaseTypeSet = false;				// value isn't valid yet
			mSortBy = 1;	//otSearchParam.LOCATION;
			mPrettySearchText = otMutableString.CreateMutableString("");
			mOptionsChanged = false;
		}
		public virtual void RestoreFromMostRecentSearchInDocument(long productId) {
			otManagedSearchEvent lastEvent = otSearchContextManager.Instance().getMostRecentSearchEvent(productId);

			if (lastEvent != null) {
				// A hidden event still restores sort, database type and filter, but leaves both
				// texts empty.
				if (!lastEvent.IsHidden()) {
					mSearchText.Strcpy(lastEvent.GetSearchString());
					mPrettySearchText.Strcpy(lastEvent.GetDisplayString());
				} else {
					mSearchText.Clear();
					mPrettySearchText.Clear();
				}

				// Fields are assigned directly instead of through SetSortBy and
				// SetSearchDatabaseType, so nothing is saved to the default options and
				// mOptionsChanged is not raised.
				mSortBy = (int)lastEvent.GetSort();
				mSearchDatabaseType = (int)lastEvent.GetDatabaseType();
				mSearchDatabaseTypeSet = true;

				otManagedSearchFilter filter = lastEvent.GetFilter();
				// When the filter's priority equals the anonymous-range id, it is swapped for the
				// existing filter with that id, rebuilt from the event filter's book list, so
				// later calls see book ranges on that shared filter.
				if (filter != null && filter.GetPriority() == otManagedSearchFilter.SEARCH_FILTER_DEFAULT_ANONYMOUS_RANGE_ID) {
					// hack to always have a range (only driven by book ids) associated with last search filter
					otManagedSearchFilter existingFilter = (otManagedSearchFilter)otSearchContextManager.Instance().CreateExistingManagedSearchFilterHavingId(otManagedSearchFilter.SEARCH_FILTER_DEFAULT_ANONYMOUS_RANGE_ID);
					((otManagedSearchFilter)existingFilter).RemoveAllRanges();

					otArray<otInt32> ba = filter.GetFilterAsArrayOfBooks();
					for (int i = 0; i < ba.Length(); i++) {
						otInt32 book = (otInt32)(ba.GetAt(i));
						((otManagedSearchFilter)existingFilter).AddBook_ChangeToBCVRange(book.GetValue());
					}
					filter = existingFilter;
				}
				// For the shared instance this also writes the filter into the default search
				// options.
				SetSearchFilter(filter);
			}
		}
		public virtual otMutableString GetSearchText() {
			return (mSearchText);
		}
		/// <summary>
		/// Changing the text does not raise mOptionsChanged.
		/// </summary>
		public virtual void SetSearchText(string text) {
			mHasRestoredLastSearchString = true;
			mSearchText.Strcpy(text);
		}

		public virtual void Copy(otSearchParam src) {
			if (mSearchText == null) {
				mSearchText = otMutableString.CreateMutableString();
			}
			// The values are read through src's getters, so when src is the shared instance, sort,
			// database type, filter and show-context come from the default options rather than
			// from src's fields.
			mSearchText.Strcpy(src.GetSearchText());

			if (mPrettySearchText == null) {
				mPrettySearchText = otMutableString.CreateMutableString();
			}
			mPrettySearchText.Strcpy(src.GetPrettySearchText());

			if (mInvertedIndexFormattedSearchText == null) {
				mInvertedIndexFormattedSearchText = otMutableString.CreateMutableString();
			}
			mInvertedIndexFormattedSearchText.Strcpy(src.GetInvertedIndexFormattedSearchText());

			mCaseSensitive = src.GetCaseSensitive();
			mSearchFilterId = src.GetSearchFilterId();

			mContextInWords = src.GetContextInWords();
			mShowContext = src.GetShowContext();
			mFindMethod = src.GetFindMethod();
			mSortBy = src.GetSortBy();
			mSearchDatabaseType = src.GetSearchDatabaseType();
			mSearchDatabaseTypeSet = src.mSearchDatabaseTypeSet;

			// Raised even when every copied value equals the old one.
			mOptionsChanged = true;
		}
		public virtual int GetSortBy() {
			// this is a kludge - the sort order is a global setting and we should be managing it in
			// otSearchContextManager instead of otSearchParam since otSearchParams will either match
			// what is found in settings in the case of something like a shared otSearchParam in
			// otReaderSettings or will be a temporary otSearchParam for the latest user input

			// only the shared otSearchParam should resolve the sort option from the otSearchContextManager's
			// default options

			// this only makes sense if we have just a single sort option across all documents
			if (this == otReaderSettings.Instance().GetSearchParameters()) {
				int temp = (int)otSearchContextManager.Instance().GetDefaultSearchOptions().GetSort();
				// A default sort outside these three constants leaves mSortBy unchanged.
				if (temp == otManagedSearchOptions.SEARCH_OPTIONS_SORT_LOCATION) {
					mSortBy = 1;
				} else if (temp == otManagedSearchOptions.SEARCH_OPTIONS_SORT_WORD) {
					mSortBy = 2;
				} else if (temp == otManagedSearchOptions.SEARCH_OPTIONS_SORT_MORPH) {
					mSortBy = 3;
				}
			}
			return (mSortBy);
		}
		public virtual void SetSortBy(int sortBy) {
			// only the shared otSearchParam should force the sort order into the default options
			if (this == otReaderSettings.Instance().GetSearchParameters()) {
				// This compares against the old mSortBy before the code below updates it, so
				// options are saved only on a real change; a value outside 1–3 still calls Save
				// with the sort left as it was.
				if (mSortBy != sortBy) {
					otManagedSearchOptions options = otSearchContextManager.Instance().GetDefaultSearchOptions();
					switch (sortBy) {
						case 1:	// LOCATION
							options.SetSort(otManagedSearchOptions.SEARCH_OPTIONS_SORT_LOCATION);
							break;
						case 2:	// WORD
							options.SetSort(otManagedSearchOptions.SEARCH_OPTIONS_SORT_WORD);
							break;
						case 3:	// MORPH
							options.SetSort(otManagedSearchOptions.SEARCH_OPTIONS_SORT_MORPH);
							break;
					}
					options.Save();
				}
			}
			// Runs for every instance, after the shared-options update, so the comparison above
			// still sees the old value.
			if (mSortBy != sortBy) {
				mSortBy = sortBy;
				mOptionsChanged = true;
			}
		}
		// support for searching against Strong's or unlocked (BibleWorks) database
		//    values for searchDatabaseType: 1 = strongs, 2 = unlocked
		public virtual void SetSearchDatabaseType(int searchDatabaseType) {
			// only the shared otSearchParam should force the search database value into the default options into the app settings
			if (this == otReaderSettings.Instance().GetSearchParameters()) {
				if (mSearchDatabaseType != searchDatabaseType) {
					otManagedSearchOptions options = otSearchContextManager.Instance().GetDefaultSearchOptions();
					options.SetDatabaseType(searchDatabaseType);
					options.Save();
				}
			}
			if (mSearchDatabaseType != searchDatabaseType) {
				mSearchDatabaseType = searchDatabaseType;
				mSearchDatabaseTypeSet = true;				// mark that we've changed the value
				mOptionsChanged = true;
			}
		}
		public virtual int GetSearchDatabaseType() {
			// only the shared otSearchParam should retrieve the search database value from the default options from the app settings
			if (this == otReaderSettings.Instance().GetSearchParameters()) {
				// The shared instance reloads the value from the default options on every call, so
				// its field never outlives a change made there.
				mSearchDatabaseType = (int)otSearchContextManager.Instance().GetDefaultSearchOptions().GetDatabaseType();
				mSearchDatabaseTypeSet = true;				// mark that we've restored the value from the style setting
			} else if (!mSearchDatabaseTypeSet) {
				// any otSearchParam which have not been changed need to be initialized from the app setting (which has the default at this time)
				mSearchDatabaseType = otReaderSettings.Instance().GetInt16ForId(1276, 1);
				mSearchDatabaseTypeSet = true;	// mark that we've restored the value from the default
			}
			return mSearchDatabaseType;
		}

		// a search string with each word replaced with a phonetic indexing code
		public virtual otMutableString GetInvertedIndexFormattedSearchText() {
			return (mInvertedIndexFormattedSearchText);
		}
		// a search string with each word replaced with a phonetic indexing code
		// and normalized for wild card entries for Strong's searching
		public virtual otMutableString GetInvertedIndexFormattedSearchText(otDocument forDocument) {
			// Rebuilt from mSearchText on each call, so earlier rewrites never pile up; an empty
			// query returns at once with the buffer empty.
			mInvertedIndexFormattedSearchText.Strcpy(mSearchText);
			if (mInvertedIndexFormattedSearchText.Length() <= 0) {
				return (mInvertedIndexFormattedSearchText);
			}
			mInvertedIndexFormattedSearchText.TrimWhitespace();
			mInvertedIndexFormattedSearchText.Replace("\n", " ", false);
			mInvertedIndexFormattedSearchText.Replace("\t", " ", false);
			mInvertedIndexFormattedSearchText.Replace("\r", " ", false);
			// Each loop repeats until Replace reports no change, so a run of any length collapses
			// to one space and spaces just inside parentheses are removed.
			while (mInvertedIndexFormattedSearchText.Replace("  ", " ", false)) {
			}
			while (mInvertedIndexFormattedSearchText.Replace(" )", ")", false)) {
			}
			while (mInvertedIndexFormattedSearchText.Replace("( ", "(", false)) {
			}
			// When this lookup finds none of the operator characters, the query is split into
			// words by otLinguisticTagger and rejoined with single spaces, leaving a trailing
			// space.
			if (otStringExtensions.IndexOf(mInvertedIndexFormattedSearchText, 0, "()[]*?\"|") < 0) {
				otArray<otString> words = otLinguisticTagger.BreakStringIntoWords(mInvertedIndexFormattedSearchText.ToOTString());
				if (words != null) {
					mInvertedIndexFormattedSearchText.Clear();
					for (int w = 0; w < words.Length(); w++) {
						mInvertedIndexFormattedSearchText.Append(words.GetAt(w));
						mInvertedIndexFormattedSearchText.Append(" ");
					}
				}
			}
			mInvertedIndexFormattedSearchText.ConvertStringToSearchIndexForm();
			bool bIsStrongsLaunched = false;
			// Strong's tagging runs only when the document's main EPub resource has a Strong's
			// dictionary id above 0; a null document or resource skips it and returns the
			// index-form text as is.
			if (forDocument != null && forDocument.GetMainEPubResource() != null) {
				long did = forDocument.GetMainEPubResource().GetStrongsDictionaryId();
				bIsStrongsLaunched = did > 0;
			}
			// Text that already holds a '[' is left as is and is not tagged again.
			if (bIsStrongsLaunched && mInvertedIndexFormattedSearchText.IndexOf(0, '[') < 0) {
				// A space is appended unless the text already ends in a space, quote or ')', so
				// the last word also ends at a delimiter that the scan below reacts to.
				if (mInvertedIndexFormattedSearchText.LastIndexOf((char)(' ')) != mInvertedIndexFormattedSearchText.Length() - 1) {
					char last = mInvertedIndexFormattedSearchText.CharAt(mInvertedIndexFormattedSearchText.Length() - 1);
					if (last != '\"' && last != ')') {
						mInvertedIndexFormattedSearchText.Append(" ");
					}
				}
				char[] pChars = new char[3];
				bool bInGreekWordList = false;
				int wordStart = 0;
				// scan mInvertedIndexFormattedSearchText changing search items cased as:
				//		G 123 to g00000123
				//		H 123 to h00000123
				//		Greek to Greek[*
				//		Hebrew to Hebrew[*
				bool bInQuotes = true;

				// bInQuotes starts true and flips on each quote, so it is false between quotes; a
				// quote ends a word only when it closes a quoted part.
				for (int i = 0; i < mInvertedIndexFormattedSearchText.Length(); i++) {
					char ch = mInvertedIndexFormattedSearchText.CharAt(i);

					if (ch == '\"') {
						bInQuotes = !bInQuotes;
					}
					// A word inside parentheses starts after the '(' itself.
					if (ch == '(') {
						wordStart = i + 1;
						continue;
					}
					// On a delimiter, the span from wordStart to i is classified: a Strong's
					// number, a Greek or Hebrew word, or another word. Every insertion moves i
					// forward by the inserted length so it still points at the delimiter.
					if (ch == ' ' || ch == ')' || (ch == '\"' && bInQuotes)) {
						char firstch = mInvertedIndexFormattedSearchText.CharAt(wordStart);
						if (firstch == 'g' || firstch == 'G' || firstch == 'h' || firstch == 'H') {
							bool bNumberFixSafe = true;
							int numDigits = 0;
							bool bStarPresent = false;
							// The word may hold only digits and '*' after its g/G/h/H; the
							// character just before the delimiter is exempt from this check.
							for (int j = wordStart + 1; bNumberFixSafe && j < i; j++) {
								firstch = mInvertedIndexFormattedSearchText.CharAt(j);
								if (firstch == '*') {
									bStarPresent = true;
								}
								if (j < i - 1) {
									// check for errant characters
									if (firstch < '0' || firstch > '9') {
										if (firstch != '*') {
											bNumberFixSafe = false;
										}
									}
								}
								if (firstch >= '0' && firstch <= '9') {
									numDigits++;
								}
							}
							// Example: the word G123 followed by a space becomes g123, then *[g123
							// with i moved by 2, then gets one pad zero to give *[g0123; the
							// plain-word branch later appends ]* because bInGreekWordList is set,
							// giving *[g0123]*.
							if (bNumberFixSafe && numDigits > 0) {
								firstch = mInvertedIndexFormattedSearchText.CharAt(wordStart);
								if (firstch == 'G') {
									mInvertedIndexFormattedSearchText.RemoveCharAt(wordStart);
									mInvertedIndexFormattedSearchText.InsertAt(wordStart, "g");
								} else if (firstch == 'H') {
									mInvertedIndexFormattedSearchText.RemoveCharAt(wordStart);
									mInvertedIndexFormattedSearchText.InsertAt(wordStart, "h");
								}
								pChars[0] = '*';
								pChars[1] = '[';
								pChars[2] = '\0';
								bInGreekWordList = true;
								otMutableString new_string = otMutableString.CreateMutableString(pChars);
								mInvertedIndexFormattedSearchText.InsertAt(wordStart, (otString)new_string);
								new_string = null;
								i += 2;
								if (!bStarPresent) {
									// Pads to four digits only when there is no wildcard: two
									// digits get two zeros, four or more get none.
									int ze = 4 - numDigits;
									for (int q = 0; q < ze; q++) {
										mInvertedIndexFormattedSearchText.InsertAt(wordStart + 3 + q, "0");
										i++;
									}

								}
							}
						}
						// These are the Unicode Greek and Coptic and Hebrew blocks. Here firstch
						// may hold a later character read by the digit scan above, not the word's
						// first character.
						if ((firstch >= 0x0370 && firstch <= 0x03ff) || (firstch >= 0x0590 && firstch <= 0x05ff)) {
							// if it's Greek or Hebrew
							//
							if (mSearchDatabaseType == 1) {
								// Database type 1 gets the *[ prefix; other types get no prefix
								// and, below, a [* suffix instead of ]*.
								pChars[0] = '*';
								pChars[1] = '[';
								pChars[2] = '\0';
								bInGreekWordList = true;
								otMutableString new_string = otMutableString.CreateMutableString(pChars);
								mInvertedIndexFormattedSearchText.InsertAt(wordStart, (otString)new_string);
								new_string = null;
								i += 2;
							}
							bool bProcessed = false;
							// Moves i to the end of the word: a space, ')', closing quote or the
							// last character.
							while (!bProcessed && i < mInvertedIndexFormattedSearchText.Length()) {
								ch = mInvertedIndexFormattedSearchText.CharAt(i);
								if (ch == ' ' || ch == ')' || (ch == '\"' && bInQuotes) || i == mInvertedIndexFormattedSearchText.Length() - 1) {
									// fix char index for final sigma if it's there
									//    Note: for bible works, change to Greek final sigma if needed
									if (i > 0 && mInvertedIndexFormattedSearchText.CharAt(i - 1) == (char)(0x03C2)) {
										// A final sigma is turned into the medial form, also when
										// it is followed by '*'; for example λογος becomes λογοσ
										// before ]* is inserted.
										mInvertedIndexFormattedSearchText.ReplaceCharAt((char)(0x03C3), i - 1);
									} else if (i > 1 && mInvertedIndexFormattedSearchText.CharAt(i - 1) == '*' && mInvertedIndexFormattedSearchText.CharAt(i - 2) == (char)(0x03C2)) {
										mInvertedIndexFormattedSearchText.ReplaceCharAt((char)(0x03C3), i - 2);
									}
									pChars[0] = ']';
									pChars[1] = '*';
									pChars[2] = '\0';
									bInGreekWordList = false;
									if (mSearchDatabaseType != 1) {
										pChars[0] = '[';
									}
									otMutableString new_string = otMutableString.CreateMutableString(pChars);
									mInvertedIndexFormattedSearchText.InsertAt(i, (otString)new_string);
									new_string = null;
									i += 2;
									bProcessed = true;
									continue;
								}
								i++;
							}
						} else {
							firstch = mInvertedIndexFormattedSearchText.CharAt(wordStart);
							// Plain words get [* appended, or ]* when the previous word opened a
							// *[ list; words that start with a digit, & or | are left untouched.
							if (!(firstch >= '0' && firstch <= '9') && firstch != '&' && firstch != '|') {
								if (bInGreekWordList) {
									pChars[0] = ']';
								} else {
									pChars[0] = '[';
								}
								pChars[1] = '*';
								pChars[2] = '\0';
								bInGreekWordList = false;
								otMutableString new_string = otMutableString.CreateMutableString(pChars);
								mInvertedIndexFormattedSearchText.InsertAt(i, (otString)new_string);
								new_string = null;
								i += 2;
							}
						}

						// After a ')', everything up to the next space is skipped, so text that
						// directly follows a closing parenthesis is not tagged as a new word.
						if (ch == ')') {
							// move past rest of characters if this is the end of a (OR WORD)
							i++;
							while (ch != ' ' && i < mInvertedIndexFormattedSearchText.Length()) {
								ch = mInvertedIndexFormattedSearchText.CharAt(i);
								i++;
							}
							if (ch == ' ') {
								i--;
							}
						}

						// The next word starts after a space, or at the delimiter itself when the
						// scan stopped on something else.
						if (ch == ' ') {
							wordStart = i + 1;
						} else {
							wordStart = i;
						}
						continue;
					}
				}
				mInvertedIndexFormattedSearchText.TrimWhitespace();
				pChars = null;
			}
			return (mInvertedIndexFormattedSearchText);
		}

		public virtual bool GetCaseSensitive() {
			return (mCaseSensitive);
		}
		public virtual void SetCaseSensitive(bool case_sensitive) {
			mCaseSensitive = case_sensitive;
		}
		public virtual otManagedSearchFilter GetSearchFilter() {
			otManagedSearchFilter filter = null;
			if (mSearchFilterId == -1) {
				// only the shared otSearchParam should retrieve the filter from the default options from the app settings
				if (this == otReaderSettings.Instance().GetSearchParameters()) {
					otManagedSearchOptions options = otSearchContextManager.Instance().GetDefaultSearchOptions();
					if (options != null) {
						filter = options.GetFilter();
						if (filter != null) {
							mSearchFilterId = filter.GetObjectId();
						}
					}
				}
			}
			if (mSearchFilterId != -1) {
				// A new filter object is fetched by id on every call; an id that the manager no
				// longer knows may give null.
				filter = (otManagedSearchFilter)otSearchContextManager.Instance().CreateExistingManagedSearchFilterHavingId(mSearchFilterId);
			}
			return filter;
		}
		public virtual long GetSearchFilterId() {
			if (mSearchFilterId == -1) {
				// For the shared instance this can resolve and store the id from the default
				// options as a side effect.
				GetSearchFilter();
			}
			return mSearchFilterId;
		}
		public virtual void SetSearchFilter(otManagedSearchFilter filter) {
			if (filter != null && mSearchFilterId != filter.GetObjectId()) {
				mOptionsChanged = true;
				mSearchFilterId = filter.GetObjectId();
			} else if (filter == null) {
				// Clearing the filter does not raise mOptionsChanged.
				mSearchFilterId = -1;
			}

			// only the shared otSearchParam should force the filter into the default options into the app settings
			if (this == otReaderSettings.Instance().GetSearchParameters()) {
				otManagedSearchOptions options = otSearchContextManager.Instance().GetDefaultSearchOptions();
				options.SetFilter(filter);
			}
		}
		public virtual void SetShowContext(int showContext) {
			// only the shared otSearchParam should force the value into the default options and app settings
			if (this == otReaderSettings.Instance().GetSearchParameters()) {
				// Options are saved only when the value changes, and before the field is updated,
				// so the comparison sees the old value.
				if (mShowContext != showContext) {
					otManagedSearchOptions options = otSearchContextManager.Instance().GetDefaultSearchOptions();
					options.SetShowContext(showContext);
					options.Save();
				}
			}
			if (mShowContext != showContext) {
				mOptionsChanged = true;
				mShowContext = showContext;
			}
		}
		public virtual int GetShowContext() {
			// only the shared otSearchParam should retrieve the value from the default options from app settings
			if (this == otReaderSettings.Instance().GetSearchParameters()) {
				// The shared instance reloads the value from the default options on every call.
				mShowContext = (int)otSearchContextManager.Instance().GetDefaultSearchOptions().GetShowContext();
			}
			return (mShowContext);
		}
		public virtual void SetFindMethod(int findMethod) {
			mFindMethod = findMethod;
		}
		public virtual int GetFindMethod() {
			return (mFindMethod);
		}
		public virtual int GetContextInWords() {
			return (mContextInWords);
		}
		public virtual void SetContextInWords(int ContextInWords) {
			// Clamped to 2..200: 1 becomes 2 and 500 becomes 200.
			mContextInWords = ContextInWords;
			if (mContextInWords < 2)
				mContextInWords = 2;
			if (mContextInWords > 200)
				mContextInWords = 200;
		}
		public virtual otMutableString GetPrettySearchText() {
			if (mPrettySearchText.Length() == 0) {
				mPrettySearchText.Strcpy(mSearchText);
			}
			return (mPrettySearchText);
		}
		public virtual void SetPrettySearchText(string prettyText) {
			mHasRestoredLastDisplayString = true;
			mPrettySearchText.Strcpy(prettyText);
		}

		public virtual bool GetOptionsChanged() {
			return mOptionsChanged;
		}
		public virtual void SetOptionsChanged(bool changed) {
			mOptionsChanged = changed;
		}
		public virtual bool RestoreSettings(otByteParser byteParser) {
			// Reads tag and length pairs of 16-bit values. Known tags consume and discard their
			// payloads, so no field is changed; unknown tags skip len bytes.
			int tag = byteParser.NextInt16_FromArm();
			int len = byteParser.NextInt16_FromArm();
			// At most 100 records are read; without the 33467 terminator in that span the method
			// returns false.
			int loops = 100;
			bool keepGoing = true;
			bool gotData = false;
			while (keepGoing && loops-- > 0) {
				switch (tag) {
					case 601:
						byteParser.NextInt16_FromArm();
						break;
					case 608:
						byteParser.NextInt16_FromArm();
						break;
					case 602:
						byteParser.NextInt16_FromArm();
						break;
					case 609:
						byteParser.NextInt16_FromArm();
						break;
					case 603:
						byteParser.NextByteAsBool();
						break;
					case 604:
						byteParser.NextByteAsBool();
						break;
					case 605:
						byteParser.NextByteAsBool();
						break;
					case 606:
						byteParser.NextByteAsBool();
						break;
					case 607:
						{
							// Tag 607 holds len / 2 16-bit values; for example len 6 reads three.
							int count = len / 2;
							for (int i = 0; i < count; i++) {
								byteParser.NextInt16_FromArm();
							}
						}
						break;
					case 33467:
						gotData = true;
						keepGoing = false;
						break;
					default:
						byteParser.SkipByte(len);
						break;
				}
				if (keepGoing) {
					tag = byteParser.NextInt16_FromArm();
					len = byteParser.NextInt16_FromArm();
				}
			}
			return gotData;
		}

		public virtual void SaveSettings(otByteBuilder byteBuilder) {
			// Writes only the 33467 terminator with length 0, which RestoreSettings reads as a
			// complete block and returns true.
			byteBuilder.PutNextInt16_Arm(33467);
			byteBuilder.PutNextInt16_Arm(0);
		}

		public virtual otMutableString GetDataStringForContentTab() {
			// The keys match those read by InitFromDataDictionary; the case flag is written as 1
			// or 0.
			otMutableString ret = otMutableString.CreateMutableStringWithFormat("otSearchParamSearchText:%1$@|otSearchParamCaseSensitive:%2$d|otSearchParamContextInWords:%3$d|otSearchParamShowContext:%4$d|otSearchParamFindMethod:%5$d|otSearchParamSortBy:%6$d|otSearchParamDbType:%7$d", mSearchText.ToPlatformString(), mCaseSensitive ? 1 : 0, mContextInWords, mShowContext, mFindMethod, mSortBy, mSearchDatabaseType);
			// The filter key is written only when a filter id is set, so a missing key on restore
			// means no filter.
			if (mSearchFilterId != -1) {
				ret.AppendFormat("|otSearchParamFilter:%1$lld", mSearchFilterId);
			}
			return ret;
		}
		public virtual void InitFromDataDictionary(otDictionary dataDict) {
			IString searchText = dataDict.GetValueForKey("otSearchParamSearchText") as IString;
			otInt64 caseSensitive = dataDict.GetValueForKey("otSearchParamCaseSensitive") as otInt64;
			otInt64 contextInWords = dataDict.GetValueForKey("otSearchParamContextInWords") as otInt64;
			otInt64 showContext = dataDict.GetValueForKey("otSearchParamShowContext") as otInt64;
			otInt64 findMethod = dataDict.GetValueForKey("otSearchParamFindMethod") as otInt64;
			otInt64 sortBy = dataDict.GetValueForKey("otSearchParamSortBy") as otInt64;
			otInt64 searchDatabaseType = dataDict.GetValueForKey("otSearchParamDbType") as otInt64;
			// Only the text and filter keys may be missing; the other numeric keys are read
			// without null checks, so the dictionary must hold them as otInt64 values.
			otInt64 searchFilterId = dataDict.GetValueForKey("otSearchParamFilter") as otInt64;

			if (searchText != null) {
				// Goes through SetSearchText, while the other fields are assigned directly: shared
				// options are not updated, mOptionsChanged is not raised and context is not
				// clamped.
				SetSearchText(searchText.ToPlatformString());
			}
			if (searchFilterId != null) {
				mSearchFilterId = searchFilterId.GetValue();
			} else {
				mSearchFilterId = -1;
			}
			mCaseSensitive = caseSensitive.GetValue() == 1;
			mContextInWords = (int)contextInWords.GetValue();
			mShowContext = (int)showContext.GetValue();
			mFindMethod = (int)findMethod.GetValue();
			mSortBy = (int)sortBy.GetValue();
			mSearchDatabaseType = (int)searchDatabaseType.GetValue();
			mSearchDatabaseTypeSet = true;
		}
	}
}
