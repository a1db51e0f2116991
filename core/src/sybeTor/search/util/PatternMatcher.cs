/*
 * Decides whether a string matches a pattern in which '*' stands for any run of characters and '?'
 * for exactly one character. The two-argument matches starts the recursive overload at the start
 * of both strings. That overload first settles the end cases, then compares the literal text up to
 * the next wildcard and calls itself with both cursors moved past what was consumed. No state is
 * kept between calls.
 */
using System;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;


namespace core.sybeTor.search.util {

    /// <summary>
    /// 
    /// A limited implementation of wild card pattern
    /// matching.
    /// 
    /// </summary>
	internal class PatternMatcher : otObject {


		/**
	    @param theString String to check 
	    @param pattern pattern with wildcards 
	 */
	public virtual bool matches(string theString, string pattern) {
		return matches(theString,pattern,0,0);
	}

/**
 * Method that recurs to see if a pattern 
 * matches a string.
 */

public virtual bool matches(string theString, string pattern, int theStringIndex,
        int patternIndex) {
	int theStringLength = theString.Length;
	int patternLength = pattern.Length;
	bool result = false;

	char starChar = '*';
	char questionChar = '?';
	otMutableString supportedWildCards = otMutableString.CreateMutableString(new string(new char[]{starChar,questionChar}));

	bool bail = false;
	// A cursor past its end gives no match. A spent pattern matches only a spent string, and a
	// lone trailing '*' matches whatever is left. A spent string with pattern still left, other
	// than a lone '*', fails, so "?" or "**" against an empty remainder give false.
	if(patternIndex > patternLength || theStringIndex > theStringLength) {
		result = false;
		bail = true;
	} else if(patternLength == patternIndex) {
		if(theStringLength - theStringIndex <= 0) {
			result = true;
		} else {
			result = false;
		}
		bail  =true;
	} else if (patternLength - patternIndex == 1) {
		if (pattern[patternIndex] == starChar) {
			result = true;
			bail = true;
		}
	} else if (theStringLength == theStringIndex) {
		result = false;
		bail = true;
	}

	if(!bail) {
		otString pat = otString.CreateString(pattern);
        // index is the first wildcard at or after patternIndex; -1 means the rest of the pattern
        // is plain text.
        int index = pat.IndexOf(patternIndex, supportedWildCards.ToPlatformString());
		if (index < 0) {
			// With no wildcard left, the remainders must have equal length and compare equal
			// through Strnicmp.
			if (theStringLength - theStringIndex == patternLength - patternIndex
					&& otStringUtilities.Strnicmp(theString, theStringIndex, pattern,
							patternIndex, patternLength - patternIndex) == 0) {

				result = true;
			} else {
				result = false;
			}

		} else if (index == patternIndex) {

			otString theStringOTString = otString.CreateString(theString);
			// assume a wild card since its the only
			// special character
			if(pattern[patternIndex] == starChar) {
				// start recurs on differing amounts of the
				// string and pattern
				int nextIndex = -1;

				// The wildcard after this '*' decides how far the '*' may stretch.
				if(index < patternLength - 1) {
					nextIndex = pat.IndexOf(index + 1, supportedWildCards.ToPlatformString());
				}
				if(nextIndex < 0) {

					// The '*' is the last wildcard, so its literal tail must sit at the very end
					// of the string. For pattern "ab*cd" against "abxxcd", the tail "cd" (length
					// 2) is searched from index 4 and found there.
					int length = patternLength - patternIndex - 1;
					if(length <= theStringLength - theStringIndex) {

						if(otStringExtensions.IndexOfSubstring(theStringOTString,theStringLength - length, pattern, patternIndex+1, length, false) == theStringLength - length) {
							result = true;
						} else {
							result = false;
						}
					} else {
						result = false;
					}

				} else if (pattern[nextIndex] == starChar) {
					// more than one wild card recurs
					int length = nextIndex - patternIndex - 1;
					// When the next wildcard is also '*', only the first occurrence of the literal
					// between the stars is tried, and matching resumes at the second '*'.
					int startIndex = otStringExtensions.IndexOfSubstring(theStringOTString, theStringIndex, pattern, patternIndex+1, length, false);
					if(startIndex < 0) {
						result = false;
					} else {
						result = matches(theString, pattern, startIndex + length, nextIndex);
					}
				} else {
					result = false;
					int beginIndex = theStringIndex;
					int length = nextIndex - patternIndex  - 1;
					// Before a '?' the first occurrence may be the wrong one, so every occurrence
					// from theStringIndex on is tried in turn. The loop ends when a recursion
					// succeeds or when IndexOfSubstring returns -1.
					while(!result && beginIndex >= 0) {
						int startIndex = otStringExtensions.IndexOfSubstring(theStringOTString, beginIndex, pattern, patternIndex+1, length, false);
						if(startIndex < 0) {
							beginIndex = startIndex;
						} else {
							result = matches(theString,pattern,startIndex + length, nextIndex);
							beginIndex = startIndex + 1;
						}
					}

				}
			} else {
				// only one character audits so recurs

				result = matches(theString, pattern, theStringIndex + 1, patternIndex + 1);
			}

			theStringOTString  = null;
		} else {
			// Literal text comes before the next wildcard. It must match at the string cursor;
			// then both cursors move by its length, so the recursion starts at that wildcard.
			if (otStringUtilities.Strnicmp(theString, theStringIndex, pattern,
					patternIndex, index - patternIndex) == 0) {
				result = matches(theString, pattern, theStringIndex + index
						- patternIndex, index);
			} else {
				result = false;
			}
		}
		pat = null;
	}

	supportedWildCards = null;

	return result;
}
}
}
