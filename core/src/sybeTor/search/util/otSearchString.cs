/*
 * Turns a raw search query into a normalised form. Whitespace and spelled-out operators are
 * rewritten, parenthesised groups are formatted recursively, runs of terms around '|' are wrapped
 * in parentheses, and each quoted phrase becomes a group with a proximity suffix.
 * CreateFormattedString does the text substitutions, then calls FormatSearchString and
 * HandleTopLevelQuotes in that order on one instance; every step edits that instance's
 * searchStringToModify in place. Any step may set mHasSyntaxError and mErrorNumber, which later
 * steps test before going on. FindEndOfParenthesisExpression and FindEndOfDoubleQuotationMarks
 * locate group and phrase ends for all the steps.
 */
using System;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;



namespace core.sybeTor.search.util {

	class otSearchString : otObject {

        

			/// <summary>
			/// The query text being formatted. Each step inserts into and removes from it in place,
			/// so the indexes a step holds must be shifted by every edit it makes.
			/// </summary>
			private otMutableString searchStringToModify;
			/// <summary>
			/// Once true, HandleTopLevelQuotes and HandleDoubleQuotationSection stop looping, and
			/// FindEndOfDoubleQuotationMarks returns -1.
			/// </summary>
			private bool mHasSyntaxError;
			private int mErrorNumber;

			/// <summary>
			/// Error code used by the quote and top-level checks; the other checks take their codes
			/// from otSearchConstants.
			/// </summary>
			internal const int ERROR_INVALID_SEARCH_SYNTAX = -3;

			public static otSearchString CreateFormattedString(string unformattedString, bool allowWithinVerseOption, int searchIndexType) {

				otMutableString formattedStringMutable = otMutableString.CreateMutableString(unformattedString);

				// Tabs and line breaks are removed rather than turned into spaces, so words
				// separated only by them run together.
				formattedStringMutable.RemoveAllOccurancesOfCharactersInList("\t\r\n");

				// Replace is repeated until it reports no replacement, so a run of spaces of any
				// length ends as a single space.
				bool replaceResult = formattedStringMutable.Replace("  ", " ", false);
				while(replaceResult) {
					replaceResult  = formattedStringMutable.Replace("  ", " ", false);
				}

				// Only the spellings listed here are rewritten, and this happens before
				// lowercasing. AND and '&' become a single space between terms, and OR becomes " |
				// ", the form FormatSearchString looks for.
				formattedStringMutable.Replace(" AND ", " ", true);
                formattedStringMutable.Replace(" ANd ", " ", true);
                formattedStringMutable.Replace(" And ", " ", true);
                formattedStringMutable.Replace(" & ", " ", true);
				formattedStringMutable.Replace(" OR ", " | ", true);
                formattedStringMutable.Replace(" Or ", " | ", true);
                

                // Curly quotes are made straight because the later steps only look for '"'.
                string curlyOpenQuote = "“";
                formattedStringMutable.Replace(curlyOpenQuote, "\"", false);
                string curlyCloseQuote = "”";
                formattedStringMutable.Replace(curlyCloseQuote, "\"", false);

				//Lowercases the string unless the index is semantic
				if (searchIndexType != otSearchConstants.kINDEX_TYPE_SEMANTIC)
					formattedStringMutable.ToLowerCase();

				// Empty parentheses are removed so that no empty group reaches the formatting
				// steps.
				formattedStringMutable.Replace("()","",false);

				
				// HandleTopLevelQuotes does nothing if FormatSearchString has already set a syntax
				// error, because its loop tests the flag.
				otSearchString formattedStringManager = new otSearchString(formattedStringMutable.ToPlatformString());
				formattedStringManager.FormatSearchString(allowWithinVerseOption);
				formattedStringManager.HandleTopLevelQuotes(allowWithinVerseOption);

				formattedStringMutable = null;
				return formattedStringManager;
			}

			public otSearchString(string searchString) {

				mHasSyntaxError = false;
				mErrorNumber = 0;
				searchStringToModify = otMutableString.CreateMutableString(searchString);
			}

			public virtual string GetString() {

				return searchStringToModify.ToPlatformString();
			}

			public virtual bool HasSyntaxError() {

				return mHasSyntaxError;
			}

			/// <summary>
			/// Walks the string with lastOpIndex as a cursor, one token at a time. The flags
			/// prevIsOr, prevIsString and prevIsParenthesisExpression decide when the terms seen so
			/// far are closed into a group. For "a b | c", the '|' after two terms gives "(a b) |
			/// c"; for "a | b c", the term after the OR gives "(a | b) c".
			/// </summary>
			private void FormatSearchString(bool allowWithinVerseOption) {

				searchStringToModify.TrimWhitespace();
				// An empty or all-blank query is an error. This also catches a group whose inner
				// text is blank, since groups are formatted by a recursive call.
				if(searchStringToModify.Length() == 0) {
					mHasSyntaxError = true;
					mErrorNumber = otSearchConstants.ERROR_EMPTY_SEARCH_STRING;
					return;
				}

				bool done = false;
				int lastOpIndex = 0;
				bool prevIsOr = false;
				bool prevIsParenthesisExpression = false;
				bool prevIsString = false;
				bool isFirstExpression = true;
				while(!done && lastOpIndex < searchStringToModify.Length()) {

					if(searchStringToModify.CharAt(lastOpIndex) == '(') {

						int closeParenthesisIndex = otSearchString.FindEndOfParenthesisExpression(searchStringToModify.ToOTString(), lastOpIndex);

						if(closeParenthesisIndex < 0) {
							mHasSyntaxError = true;
							mErrorNumber = otSearchConstants.ERROR_PARENTHESIS_MISMATCH;
							done = true;
						} else if(lastOpIndex == 0 && closeParenthesisIndex == searchStringToModify.Length() - 1) {

							// The whole query is one group, so its outer parentheses are dropped
							// and lastOpIndex stays at 0 to re-read the new first character; "((a
							// b))" becomes "a b" after two passes.
							searchStringToModify.RemoveCharAt(closeParenthesisIndex);
							searchStringToModify.RemoveCharAt(0);
						} else {

							// The inner text is formatted by a fresh instance and written back in
							// place, and any syntax error it finds is copied to this instance.
							otString parenthesisExpression = searchStringToModify.Substring(lastOpIndex + 1, closeParenthesisIndex);
							otSearchString parenFormatter = new otSearchString(parenthesisExpression.ToPlatformString());
							parenFormatter.FormatSearchString(allowWithinVerseOption);
							parenthesisExpression = parenFormatter.searchStringToModify.ToOTString();

							if(parenFormatter.mHasSyntaxError) {
								mHasSyntaxError = true;
								mErrorNumber = parenFormatter.mErrorNumber;
							}

							searchStringToModify.RemoveSubstring(lastOpIndex + 1, closeParenthesisIndex - (lastOpIndex + 1));
							searchStringToModify.InsertAt(lastOpIndex + 1, parenthesisExpression.ToPlatformString());

							// Steps past the '(', the formatted group, the ')' and the character after it.
							lastOpIndex += parenthesisExpression.Length() + 3;
							isFirstExpression = false;
						}
					} else if(searchStringToModify.CharAt(lastOpIndex) == '|') {

						// A '|' after a term closes everything before it into one group. For "a b
						// | c", the ")" goes before the space at index 3 and the "(" at 0. The +4
						// covers both insertions plus the "| " just passed, which leaves the
						// cursor on "c".
						if(prevIsString) {
							if(lastOpIndex > 0) {
								searchStringToModify.InsertAt(lastOpIndex - 1, ")");
								searchStringToModify.InsertAt(0, "(");
								lastOpIndex += 4;
							} else {
								mHasSyntaxError = true;
								mErrorNumber = otSearchConstants.ERROR_SYNTAX_INVALID;
								done = true;
							}
						} else {
							lastOpIndex += 2;
						}
						prevIsOr = true;
						// Marking the OR as a parenthesis expression keeps the very next term from
						// wrapping; the wrap happens at the term after that one.
						prevIsParenthesisExpression = true;
						prevIsString = false;
					} else if (searchStringToModify.CharAt(lastOpIndex) == '"' || searchStringToModify.CharAt(lastOpIndex) == ' ') {

						lastOpIndex++;
					} else if (searchStringToModify.CharAt(lastOpIndex) == '*'
							&& IsInTopLevelOfDoubleQuotationSection(lastOpIndex)) {

						// A '*' at the top level of a quoted phrase is left for
						// HandleDoubleQuotationSection, so it and the space after it are skipped
						// here.
						lastOpIndex += 2;
					} else {
						bool isProximityInfo = false;

						// Digits right after a term may form a proximity token such as "5w", "3v"
						// or "2c". The digits are scanned, and the character after them decides.
						if(searchStringToModify.CharAt(lastOpIndex) >= '0'
								&& searchStringToModify.CharAt(lastOpIndex) <= '9') {

							if(prevIsString) {

								int i = lastOpIndex;
								for(; i < searchStringToModify.Length() - 1; i++) {
									if(searchStringToModify.CharAt(i) < '0'
											|| searchStringToModify.CharAt(i) > '9') {
										break;
									}
								}

								if(i < searchStringToModify.Length()) {

									if(searchStringToModify.CharAt(i) == 'v'
											|| searchStringToModify.CharAt(i) == 'w'
											|| searchStringToModify.CharAt(i) == 'c') {

										isProximityInfo = true;
										// A proximity token that makes up the whole string has no
										// term to apply to, so it is an error.
										if(lastOpIndex == 0
												&& searchStringToModify.Length() == i + 1) {

											mHasSyntaxError = true;
											mErrorNumber = otSearchConstants.ERROR_SYNTAX_INVALID;
											done = true;
										} else {
											// The cursor moves past the token's letter. If a space
											// follows, scanning ends here and the rest of the
											// string is left as it is.
											lastOpIndex = i + 1;
											if(searchStringToModify.IndexOf(lastOpIndex,' ') > 0) {
												done = true;
											}
										}
									}
								}
							}
						}

						if(!isProximityInfo) {
							// After an OR expression that is not itself a group, a further term
							// closes the OR into a group. For "a | b c" at "c", this yields "(a |
							// b) c", and the +2 puts the cursor back on "c".
							if(!isFirstExpression & prevIsOr && !prevIsParenthesisExpression) {
								if(lastOpIndex > 0) {
									searchStringToModify.InsertAt(lastOpIndex - 1, ")");
									searchStringToModify.InsertAt(0, "(");
									lastOpIndex += 2;
									prevIsOr = false;
									prevIsParenthesisExpression = false;
									prevIsString = true;
								} else {
									mHasSyntaxError = true;
									mErrorNumber = otSearchConstants.ERROR_SYNTAX_INVALID;
									done = true;
								}
							}

							if(!done) {
								// Moves to the character after the next space; if there is no
								// space, this term is the last and scanning ends.
								int index = searchStringToModify.IndexOf(lastOpIndex,' ');
								if(index > 0) {
									lastOpIndex = index + 1;
								} else {
									done = true;
								}

								// The first term never counts as a previous string, so a '|'
								// directly after it adds no parentheses.
								if(!prevIsParenthesisExpression && !isFirstExpression) {
									prevIsOr = false;
									prevIsString = true;
								}
								prevIsParenthesisExpression = false;
							}
							isFirstExpression = false;
						}
					}
				}
			}

			/// <summary>
			/// Handles quoted phrases one at a time and searches again from the start after each
			/// one, because HandleDoubleQuotationSection removes the quotes it handles and shifts
			/// later text. openParenthesisIndex holds the index of an opening '"'. The loop ends
			/// when no quote is left or an error is set.
			/// </summary>
			private void HandleTopLevelQuotes(bool allowWithinVerseOption) {



				int beginDoubleQuotationMarkIndex = 0;
				int openParenthesisIndex = searchStringToModify.IndexOf(beginDoubleQuotationMarkIndex, '"');


				while(openParenthesisIndex >= 0 && !mHasSyntaxError) {

					int endDoubleQuotationMarkIndex = FindEndOfDoubleQuotationMarks(openParenthesisIndex);
					if(endDoubleQuotationMarkIndex < 0) {
						mHasSyntaxError = true;
						mErrorNumber = ERROR_INVALID_SEARCH_SYNTAX;
					} else {
						// If another '"' lies before the computed close, that quote is taken as
						// the opening one on the next pass, so the inner phrase is handled before
						// the phrase around it.
						int anotherOpenParenthesisIndex = searchStringToModify.IndexOf(openParenthesisIndex + 1, '"');
						if(anotherOpenParenthesisIndex > 0
								&& anotherOpenParenthesisIndex < endDoubleQuotationMarkIndex) {

							beginDoubleQuotationMarkIndex = anotherOpenParenthesisIndex;
						} else {
							// Digits starting two characters after the closing quote (past the
							// quote and one space) are proximity information. endProximityIndex
							// stops on the first non-digit; for "\"a b\" 5w" it is 7, the index of
							// 'w'.
							int endParenthesisIndex = endDoubleQuotationMarkIndex + 2;
							bool hasProximityInformation = false;
							for(; endParenthesisIndex < searchStringToModify.Length(); endParenthesisIndex++) {
								if(searchStringToModify.CharAt(endParenthesisIndex) >= '0'
									&& searchStringToModify.CharAt(endParenthesisIndex) <= '9') {

									hasProximityInformation = true;
								} else {
									break;
								}
							}

							int endProximityIndex = endParenthesisIndex;
							HandleDoubleQuotationSection(openParenthesisIndex,
									endDoubleQuotationMarkIndex, hasProximityInformation,
									endProximityIndex, allowWithinVerseOption);

							beginDoubleQuotationMarkIndex = 0;
						}
					}

					openParenthesisIndex = searchStringToModify.IndexOf(beginDoubleQuotationMarkIndex,'"');
				}
			}

			/// <summary>
			/// Rewrites one quoted phrase into a group with a proximity suffix and removes its
			/// quotes. Words are counted into numResultsMin and numResultsMax, with each group
			/// adding the range from FindMinAndMaxNumberOfResults. The suffix is numResultsMax - 1
			/// followed by the letter from ProximityForResultCounts and "o)". For example, "\"a
			/// b\"" counts two words, gets " 1wo)" after the closing quote and "(" after the
			/// opening one, and ends as "(a b 1wo)". With a given proximity, "\"a b\" 5w" only
			/// gains an 'o' and ends as "a b 5wo".
			/// </summary>
			private void HandleDoubleQuotationSection(
					int beginDoubleQuotationMarkIndex,
					int endDoubleQuotationMarkIndex, bool hasProximityInformation,
					int endProximityIndex, bool allowWithinVerseOption) {

				int numResultsMin = 0;
				int numResultsMax = 0;
				bool containsAtLeast2WordsSeperatedByWildcards = false;
				int expressionStartIndex = 0;
				int exprCount = 0;
				bool isDone = false;
				int currentIndex = beginDoubleQuotationMarkIndex + 1;
				char wildcard = '*';
				while(!mHasSyntaxError && !isDone
						&& currentIndex < endDoubleQuotationMarkIndex) {

					if(searchStringToModify.CharAt(currentIndex) == '(') {

						int endParenthesisIndex = otSearchString.FindEndOfParenthesisExpression(searchStringToModify.ToOTString(), currentIndex);

						// A group's range is measured only when the suffix will be derived from
						// the counts, that is, when there is no given proximity and no '*'
						// separator has been seen yet.
						if(!hasProximityInformation && !containsAtLeast2WordsSeperatedByWildcards) {

							otMutableString formatter2 = otMutableString.CreateMutableString(searchStringToModify);
							int[] minAndMaxNumberOfResults = new int[2];

							formatter2.SetToSubstring(currentIndex + 1, endParenthesisIndex - (currentIndex + 1));
							FindMinAndMaxNumberOfResults(formatter2.ToOTString(), minAndMaxNumberOfResults, allowWithinVerseOption);
							numResultsMin += minAndMaxNumberOfResults[0];
							numResultsMax += minAndMaxNumberOfResults[1];

							minAndMaxNumberOfResults = null;
							minAndMaxNumberOfResults = null;
						}

						// expressionStartIndex marks the first expression of the current segment,
						// where a "(" is inserted if the segment gets its own suffix.
						if(exprCount == 0) {
							expressionStartIndex = currentIndex;
						}
						// Steps past the group's last character and the space after it.
						currentIndex = endParenthesisIndex + 2;

						exprCount++;

					} else if(searchStringToModify.CharAt(currentIndex) == '|') {

						// '|' and digits are not allowed inside a quoted phrase.
						mHasSyntaxError = true;
						mErrorNumber = ERROR_INVALID_SEARCH_SYNTAX;
					} else if(searchStringToModify.CharAt(currentIndex) >= '0'
							&& searchStringToModify.CharAt(currentIndex) <= '9') {

						mHasSyntaxError = true;
						mErrorNumber = ERROR_INVALID_SEARCH_SYNTAX;
					} else if(searchStringToModify.CharAt(currentIndex) == wildcard
							&& searchStringToModify.CharAt(currentIndex + 1) == ' ') {

						// A '*' followed by a space splits the phrase into segments. A segment
						// holding more than one expression is closed into its own group with a
						// suffix built from its counts. The cursor then steps over "* " and the
						// counts restart for the next segment.
						containsAtLeast2WordsSeperatedByWildcards = true;
						if(exprCount > 1) {
							otMutableString proximity = otMutableString.CreateMutableString(" ");
							proximity.AppendInt32(numResultsMax - 1);

							proximity.Append(ProximityForResultCounts(
									numResultsMin, numResultsMax));

							proximity.Append("o)", -1);

							searchStringToModify.InsertAt(currentIndex, proximity.ToPlatformString());

							searchStringToModify.InsertAt(expressionStartIndex, "(");
							// Indexes at or after the insertion point move by the length of the
							// inserted suffix plus one for the "(".
							currentIndex += proximity.Length() + 1;
							endDoubleQuotationMarkIndex += proximity.Length() + 1;
							endProximityIndex += proximity.Length() + 1;
							proximity = null;
							proximity = null;
						}

						currentIndex += 2;
						expressionStartIndex = currentIndex;
						exprCount = 0;
						numResultsMin = 0;
						numResultsMax = 0;
					} else {
						// A plain word adds exactly one to both counts. If no space follows it,
						// the word is the last one and the loop ends at endProximityIndex.
						int spaceIndex = searchStringToModify.IndexOf(currentIndex,' ');

						if(exprCount == 0) {
							expressionStartIndex = currentIndex;
						}
						exprCount++;

						numResultsMin++;
						numResultsMax++;

						if(spaceIndex > 0) {
							currentIndex = spaceIndex + 1;
						} else {
							currentIndex = endProximityIndex;
							isDone = true;
						}
					}
				}

				// The last segment after a '*' separator gets its own group and suffix in the same
				// way.
				if(!mHasSyntaxError && exprCount > 1
						&& containsAtLeast2WordsSeperatedByWildcards) {

					otMutableString proximity = otMutableString.CreateMutableString(" ");
					proximity.AppendInt32(numResultsMax - 1);
					proximity.Append(ProximityForResultCounts(numResultsMin,
							numResultsMax));

					proximity.Append("o)", -1);

					searchStringToModify.InsertAt(currentIndex, proximity.ToPlatformString());
					searchStringToModify.InsertAt(expressionStartIndex, "(");
					endDoubleQuotationMarkIndex++;
                    endProximityIndex += proximity.Length() + 1;

                    proximity = null;
				}

				// insert parenthesis around
				// double-quotation-mark-enclosed expression
				if(!mHasSyntaxError && !hasProximityInformation) {

					// A phrase with '*' separators gets the fixed suffix " 0vo)" around its
					// segments; otherwise the suffix comes from the phrase's own counts.
					if(containsAtLeast2WordsSeperatedByWildcards) {
						if(allowWithinVerseOption) {
							searchStringToModify.InsertAt(
									endDoubleQuotationMarkIndex + 1,
									" 0vo)");
						} else {
							searchStringToModify.InsertAt(
									endDoubleQuotationMarkIndex + 1,
									" 0vo)");
						}
					} else {
						otMutableString formatter2 = otMutableString.CreateMutableString(" ");
						formatter2.AppendInt32(numResultsMax - 1);
						formatter2.Append(ProximityForResultCounts(numResultsMin,numResultsMax));
						formatter2.Append("o)",-1);

						searchStringToModify.InsertAt(endDoubleQuotationMarkIndex + 1, formatter2.ToPlatformString());
					}

					// The "(" goes just inside the opening quote, which moves the closing quote
					// one place to the right; the quotes themselves are removed below.
					searchStringToModify.InsertAt(beginDoubleQuotationMarkIndex + 1, "(");
					endDoubleQuotationMarkIndex++;
					endProximityIndex += 6;
				} else if(hasProximityInformation) {
					// With a given proximity such as "5w", an 'o' is placed after its letter and
					// no parentheses are added.
					searchStringToModify.InsertAt(endProximityIndex + 1, "o");
				}

				// removes the double quotation marks and the starred wild cards
				// that are at the top level between them
				if(!mHasSyntaxError) {

					// The closing quote is removed first so that beginDoubleQuotationMarkIndex
					// still points at the opening quote.
					searchStringToModify.RemoveCharAt(endDoubleQuotationMarkIndex);
					searchStringToModify.RemoveCharAt(beginDoubleQuotationMarkIndex);

					otMutableString buf = otMutableString.CreateMutableString(
                        new char[] {' ', wildcard, ' ', '\0'});
                    // Each " * " left inside the phrase is cut down to one space by removing its
                    // space and '*', and the closing index moves back by 2 each time.
                    int currIndex = otStringExtensions.IndexOfSubstring(searchStringToModify, beginDoubleQuotationMarkIndex + 1, buf.ToPlatformString(), false);
					while(currIndex >= 0 && currIndex < endDoubleQuotationMarkIndex) {
						searchStringToModify.RemoveCharAt(currIndex);
						searchStringToModify.RemoveCharAt(currIndex);
						endDoubleQuotationMarkIndex -= 2;
                        endProximityIndex -= 2;

                        currIndex = otStringExtensions.IndexOfSubstring(searchStringToModify, currIndex + 1, buf.ToPlatformString(), false);

					}
					buf = null;
				}
			}

			/// <summary>
			/// Returns 'w' when the two counts agree and 'c' when they differ; a phrase of two
			/// plain words has both counts at 2, which gives 'w'.
			/// </summary>
			private static char ProximityForResultCounts(int minNumberOfResults, int maxNumberOfResults) {

				if(minNumberOfResults != maxNumberOfResults) {
					return 'c';
				}

				return 'w';
			}

            /// <summary>
            /// Computes the smallest and largest word counts an expression can match, using
            /// SearchElements to split it into elements with a search type. Under AND, the bounds
            /// of the elements add up. Under OR, parenthesised elements, which are measured by
            /// recursion with their outer parentheses stripped, can only raise the bounds, while a
            /// plain element sets the minimum to 1.
            /// </summary>
            private static void FindMinAndMaxNumberOfResults(otString searchString, int[] minAndMaxNumberOfResultsOut, bool allowWithinVerseOption) {

				minAndMaxNumberOfResultsOut[0] = 0;
				minAndMaxNumberOfResultsOut[1] = 0;

				SearchElements sElements = new SearchElements(searchString.ToPlatformString(), allowWithinVerseOption);

				bool toBreak = false;
				// An AND with a word proximity fixes the maximum at that proximity; toBreak then
				// stops the elements from adding to it.
				if((sElements.getSearchType() == SearchElements.SEARCH_TYPE_AND)
						&& (sElements.getProximityType() == SearchElements.SEARCH_PROXIMITY_TYPE_WORDS)) {

					minAndMaxNumberOfResultsOut[1] = sElements.getProximity();
					toBreak = true;
				}

				otArray<otString> expressions = sElements.getElements();
                for (int i = 0; i < expressions.Length(); i++)
                { 
                    otMutableString prevExpression = expressions.GetAt(i).ToOTMutableString();
					if(prevExpression.CharAt(0) == '(') {
						prevExpression.RemoveCharAt(prevExpression.Length() - 1);
						prevExpression.RemoveCharAt(0);
						int[] tmpMinAndMaxNumberOfResultsOut = new int[2];

                        FindMinAndMaxNumberOfResults(prevExpression.ToOTString(), tmpMinAndMaxNumberOfResultsOut, allowWithinVerseOption);
							if(sElements.getSearchType() == SearchElements.SEARCH_TYPE_AND) {
								minAndMaxNumberOfResultsOut[0] += tmpMinAndMaxNumberOfResultsOut[0];

								if(!toBreak) {
									minAndMaxNumberOfResultsOut[1] += tmpMinAndMaxNumberOfResultsOut[1];
								}
							}

							if(sElements.getSearchType() == SearchElements.SEARCH_TYPE_OR) {
								if(i == 0) {
									// The first OR element sets both bounds; later elements can
									// only raise them.
									minAndMaxNumberOfResultsOut[0] = tmpMinAndMaxNumberOfResultsOut[0];
									if(!toBreak) {
										minAndMaxNumberOfResultsOut[1] = tmpMinAndMaxNumberOfResultsOut[1];
									}
								} else {
									if(minAndMaxNumberOfResultsOut[0] < tmpMinAndMaxNumberOfResultsOut[0]) {
										minAndMaxNumberOfResultsOut[0] = tmpMinAndMaxNumberOfResultsOut[0];
									}
									if(!toBreak) {
										if(minAndMaxNumberOfResultsOut[1] < tmpMinAndMaxNumberOfResultsOut[1]) {
											minAndMaxNumberOfResultsOut[1] = tmpMinAndMaxNumberOfResultsOut[1];
										}
									}
								}
							}

							tmpMinAndMaxNumberOfResultsOut = null;
							tmpMinAndMaxNumberOfResultsOut = null;
					} else {
						// If the prevExpression isn't a parenthesis expression
						if(sElements.getSearchType() == SearchElements.SEARCH_TYPE_AND) {
							// Each plain AND element adds one word to both bounds, so two plain
							// AND elements give 2 and 2.
							minAndMaxNumberOfResultsOut[0]++;
							if(!toBreak)
								minAndMaxNumberOfResultsOut[1]++;
						}

						// For example, an OR whose first element is a group measured at 2 and 2,
						// followed by a plain element, ends at a minimum of 1 and a maximum of 2,
						// and ProximityForResultCounts then gives 'c'.
						if(sElements.getSearchType() == SearchElements.SEARCH_TYPE_OR) {
							// Since its presumed that the minimum number of
							// results will be 0 the smallest total given
							// here has to be 1
							minAndMaxNumberOfResultsOut[0] = 1;
							if(!toBreak && minAndMaxNumberOfResultsOut[1] < 1) {
								minAndMaxNumberOfResultsOut[1] = 1;
							}
						}
					}
				}

				if(sElements != null) {
					sElements = null;
					sElements = null;
				}
			}

			/**
			 * Determines if the index of a character is located in the top level
			 * of double quotation marks or outside the all double quotation marks
			 *
			 * @param index
			 *            The index of the character we're checking
			 * @return True if the character was in the top level of double quotation marks,
			 *         false otherwise
			 */
			private bool IsInTopLevelOfDoubleQuotationSection(int index) {
				// Returns true only when index lies inside a quoted section and inside no
				// parenthesised group that opens before it; outside all quotes it returns false.
				// Unmatched parentheses or quotes met on the way set the syntax error and also
				// give false.
				bool potentiallyInTopLevel = true;

				// find out if its inside parenthesis which violates the top level rule
				int openParenthesisIndex = searchStringToModify.IndexOf(0, '(');
				while(potentiallyInTopLevel
						&& !mHasSyntaxError && openParenthesisIndex >= 0
						&& openParenthesisIndex < index) {

					// A group that opens before index and ends at or after it contains the
					// character.
					int closeParenthesisIndex = otSearchString.FindEndOfParenthesisExpression(searchStringToModify.ToOTString(), openParenthesisIndex);
					if(closeParenthesisIndex < 0) {
						mHasSyntaxError = true;
						mErrorNumber = ERROR_INVALID_SEARCH_SYNTAX;
						potentiallyInTopLevel = false;
					} else if(closeParenthesisIndex >= index) {
						potentiallyInTopLevel = false;
					} else {
						openParenthesisIndex = searchStringToModify.IndexOf(openParenthesisIndex + 1,'(');
					}
				}

				// find out if its inside another set of double quotation marks
				// which also violates the top level rule
				if(potentiallyInTopLevel) {
					// The result is reset and becomes true only if a quoted section that opens
					// before index closes at or after it.
					potentiallyInTopLevel = false;
					int openDoubleQuotationMarkIndex = searchStringToModify.IndexOf(0, '"');

					while(!potentiallyInTopLevel
							&& !mHasSyntaxError && openDoubleQuotationMarkIndex >= 0
							&& openDoubleQuotationMarkIndex < index) {

						int closeDoubleQuotationMarkIndex = FindEndOfDoubleQuotationMarks(openDoubleQuotationMarkIndex);
						if(closeDoubleQuotationMarkIndex < 0) {
							mHasSyntaxError = true;
							mErrorNumber = ERROR_INVALID_SEARCH_SYNTAX;
							potentiallyInTopLevel = false;
						} else if(closeDoubleQuotationMarkIndex >= index) {
							potentiallyInTopLevel = true;
						} else {
							openDoubleQuotationMarkIndex = searchStringToModify.IndexOf(openDoubleQuotationMarkIndex + 1 ,'"');
						}
					}
				}

				return potentiallyInTopLevel;
			}

			/// <summary>
			/// Finds where the group opened at openParenthesisIndex ends by stepping to the next
			/// ')' and the next '(' together; the first ')' that comes before the next '(', or
			/// after the last '(', is taken. For "(a (b)) c" from 0, the first step finds ')' at 5
			/// and '(' at 3 and goes on. The second finds ')' at 6 with no '(' left, giving 6.
			/// Returns -1 when the ')' characters run out first.
			/// </summary>
			public static int FindEndOfParenthesisExpression(otString searchString, int openParenthesisIndex) {

				int result = -1;
				int nextOpenParenthesisIndex = openParenthesisIndex;
				int nextCloseParenthesisIndex = openParenthesisIndex;

				bool done = false;
				while(!done) {
					nextCloseParenthesisIndex = searchString.IndexOf(nextCloseParenthesisIndex + 1,')');
					nextOpenParenthesisIndex = searchString.IndexOf(nextOpenParenthesisIndex + 1,'(');

					if(nextCloseParenthesisIndex >= 0) {
						if(nextCloseParenthesisIndex < nextOpenParenthesisIndex
								|| nextOpenParenthesisIndex < 0) {

							// The returned index is the character before the next space at or
							// after that ')'. If there is no such space, it is the character
							// before the next ')'; failing that, it is the last index.
							int n = searchString.IndexOf(nextCloseParenthesisIndex, ' ');
							if(n < 0) {
								int n2 = searchString.IndexOf(nextCloseParenthesisIndex + 1, ')');
								if(n2 < 0) {
									result = searchString.Length() - 1;
								} else {
									result = n2 - 1;
								}
							} else {
								result = n - 1;
							}
							done = true;
						}
					} else {
						result = -1;
						done = true;
					}
				}

				return result;
			}

			/**
			 * Looks for if there is an end of these double-quotation marks. Also
			 * checks for proper parenthesis syntax in and out of these double
			 * quotation marks.
			 *
			 * @param openDoubleQuotationMarksIndex
			 *            the index of the first double quotation mark (or where to
			 *            start looking)
			 * @return the index of the last double-quotation mark if correct. -1 if
			 *         incorrect
			 */
			private int FindEndOfDoubleQuotationMarks(int openDoubleQuotationMarksIndex) {
                // Takes the next '"' as the closing quote, then checks each group that opens
                // between the two quotes. A group that ends past that quote contains it, so the
                // closing quote is searched again after the group. Returns -1 with the syntax
                // error set when no closing quote is found or a group is unmatched. It also
                // returns -1 whenever the error flag is already set on entry.
                int result = -1;
                int startIndex = openDoubleQuotationMarksIndex + 1;
                int closeDoubleQuotationMarkIndex = searchStringToModify.IndexOf(startIndex,'"');


                if (closeDoubleQuotationMarkIndex < 0) {
                    mHasSyntaxError = true;
                    mErrorNumber = otSearchConstants.ERROR_EMPTY_SEARCH_STRING;
                }

                int nextOpenParenthesisIndex = searchStringToModify.IndexOf(startIndex,'(');

                while (!mHasSyntaxError && nextOpenParenthesisIndex >= 0
                        && nextOpenParenthesisIndex < closeDoubleQuotationMarkIndex) {
                    int endOfNextParenthesisIndex = FindEndOfParenthesisExpression(searchStringToModify.ToOTString(), nextOpenParenthesisIndex);
                    if (endOfNextParenthesisIndex > 0) {
                        if (endOfNextParenthesisIndex > closeDoubleQuotationMarkIndex) {
                            closeDoubleQuotationMarkIndex = searchStringToModify.IndexOf(endOfNextParenthesisIndex + 1,'"');
                            if (closeDoubleQuotationMarkIndex > 0) {
                                startIndex = closeDoubleQuotationMarkIndex + 1;
                            } else {
                                mHasSyntaxError = true;
                                mErrorNumber = otSearchConstants.ERROR_EMPTY_SEARCH_STRING;
                            }
                        } else {
                            // This group lies wholly inside the phrase, so the check goes on with
                            // the groups after it.
                            startIndex = endOfNextParenthesisIndex + 1;
                        }
                    } else {
                        mHasSyntaxError = true;
                        mErrorNumber = otSearchConstants.ERROR_EMPTY_SEARCH_STRING;
                    }

                    if (!mHasSyntaxError) {
                        nextOpenParenthesisIndex = searchStringToModify.IndexOf(startIndex,'(');
                    }
                }

                if (!mHasSyntaxError) {
                    result = closeDoubleQuotationMarkIndex;
                }

                return result;
			}
		}
} 
