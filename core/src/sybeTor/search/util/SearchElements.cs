using System;
using System.Linq;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.prideDexs;
namespace core.sybeTor.search.util
{
	/**
	 * This is the simple search strings below that we are supporting. Just a 
	 * reference.
	 * 0 - no search has been done
	 * 1 -word
	 * 2 -words
	 * 3 -19words
	 * 4 -within 25words
	 * 5 -word|word2
	 * 6 -word|2 words
	 * 7 -word|within 25words
	 * 8 -3words|word
	 * 9 -3words|2 words
	 * 10 -3words|within 25words
	 * 11 -within 25words|word
	 * 12 -within 25words|2 words
	 * 13 -within 25words|within 25words
	 * 
	 * There are a few rules that we need to keep in mind when we are parsing this string:
	 * 1. Parenthesis are treated as one word
	 * 2. We cannot nest parenthesis
	 * 3. We can only have one '|' per search
	 * 
	 * New Plan
	 * 0 - no search has been done
	 * 1 - word 
	 * 2 - "before" "within" "verse" - word1 word2 (25|before)|(who before or verse war) // within a verse 
	 *      2|before (word1 word2 word3)
	 * 3 - Type "|"
	 */
	internal class SearchElements : otObject
	{private void convHelper()
		{
		}public const int SEARCH_TYPE_AND = 0;
	public const int SEARCH_TYPE_OR = 1;
	public const int SEARCH_PROXIMITY_TYPE_WORDS = 0;
	public const int SEARCH_PROXIMITY_TYPE_VERSES = 1;
	public const int SEARCH_PROXIMITY_TYPE_WORDS_CONSECUTIVE = 2;
	
	private string mSearchString;
	private bool mHasSyntaxError;
	private otMutableArray<otString> elements;
	private int searchType;
	private int proximity;
	private int proximityType;
	private bool isOrdered;
	
	// This function parses the search string into the data
	// elements string, searchType, proximity, and proximityType
	public SearchElements(string searchString, bool allowWithinVerseOption)
	{
		mSearchString = searchString;
		mHasSyntaxError = false;
		isOrdered = false;
	
		// Elements are kept in the order they appear in the query; a parenthesised group stays as
		// a single element, brackets included.
		elements = new otMutableArray<otString>(5, 5);
		init(allowWithinVerseOption);
	}
	
	public virtual bool HasSyntaxError()
	{
		return mHasSyntaxError;
	}
	
	public virtual otArray<otString> getElements()
	{
		return elements;
	}
	
	public virtual int getSearchType()
	{
		return searchType;
	}
	
	public virtual int getProximity()
	{
		return proximity;
	}
	
	public virtual int getProximityType()
	{
		return proximityType;
	}
	
	public virtual bool getIsOrdered()
	{
		return isOrdered;
	}
	
	private void init(bool allowWithinVerseOption)
	{
		// Set the search type
		searchType = SearchElements.SEARCH_TYPE_AND;
		
		// With the within-verse option the default is proximity 0 in verses; otherwise it is 20
		// words. A proximity token in the query overrides these defaults.
		if (allowWithinVerseOption)
		{
			proximityType = SEARCH_PROXIMITY_TYPE_VERSES;
			proximity = 0;
		}
		else
		{
			proximityType = SEARCH_PROXIMITY_TYPE_WORDS;
			proximity = 20;
		}
		
		// Set the default values for the output variables
		isOrdered = false;
				
		
		bool done = false;
		int currIndex = 0;
		otString str = otString.StringWithWChars(mSearchString);
		while (!done && currIndex < str.Length())
		{
			// check for parenthesis, which means to treat the characters inside as one word
			if (str.CharAt(currIndex) == '(')
			{
				int endParen = otSearchString.FindEndOfParenthesisExpression(str, currIndex);
				otString tmp = str.Substring(currIndex, endParen + 1);
				elements.Append(tmp);
				// Skips the closing bracket and one separator, which assumes a space follows the
				// group.
				currIndex = endParen + 2;
				continue;
			}
			
			// Check for '|'
			if (str.CharAt(currIndex) == '|')
			{
				searchType = SEARCH_TYPE_OR;
				// Skips the '|' and the space that follows it. Any '|' turns the whole search into
				// OR.
				currIndex += 2;
				continue;
			}
			
			// check for within | before
			bool foundProximity = false;
			int curr = currIndex;
			
			// check numbers
			if (str.CharAt(curr) >= '0' && str.CharAt(curr) <= '9')
			{
				int foundProx = 0;
				// Stops one character short of the end so a suffix letter, such as 'w' in "25w",
				// is always left to inspect. A query that ends in a digit therefore never counts
				// as a proximity token.
				while (curr < (str.Length() - 1) && str.CharAt(curr) >= '0' && str.CharAt(curr) <= '9')
				{
					foundProx *= 10;
					foundProx += (str.CharAt(curr) - '0');
					curr++;
				}
				
				if (curr < str.Length())
				{
					int prox = foundProx;
					int proximityType_local = -1;
					bool isOrdered_local = false;
				
					// The suffix sets the unit: 'v' means verses, 'w' means words, 'c' means
					// consecutive words; an optional 'o' afterwards marks the terms as ordered.
					if (str.CharAt(curr) == 'v')
					{
						proximityType_local = SEARCH_PROXIMITY_TYPE_VERSES;
						foundProximity = true;
						curr++;
					}
					else if (str.CharAt(curr) == 'w')
					{
						proximityType_local = SEARCH_PROXIMITY_TYPE_WORDS;
						foundProximity = true;
						curr++;
					}
					else if (str.CharAt(curr) == 'c')
					{
						proximityType_local = SEARCH_PROXIMITY_TYPE_WORDS_CONSECUTIVE;
						foundProximity = true;
						curr++;
					}
					
					if (foundProximity)
					{
						if (str.Length() > curr)
						{
							if (str.CharAt(curr) == 'o')
							{
								isOrdered_local = true;
								curr++;
							}
						}
					}
					
					// check to see if this is it
					if (curr == str.Length())
					{
						// we are done
						done = true;
						
						// Make sure that we do not have a within by itself
						if (elements.Length() == 0)
						{
							mHasSyntaxError = true;
						} // Set the results
						else
						{
							this.proximity = prox;
							this.proximityType = proximityType_local;
							this.isOrdered = isOrdered_local;
							currIndex = curr;
						}
						
					}
					else
					{
						// make sure that the next character is a space\
						if (foundProximity)
						{
							if (str.CharAt(curr) != ' ')
							{
								// Digits followed by anything other than a space, such as
								// "25words", are treated as an ordinary word.
								foundProximity = false;
							}
							else
							{
								this.proximity = prox;
								this.proximityType = proximityType_local;
								this.isOrdered = isOrdered_local;
								currIndex = curr;
							}
							
						}
					}
				}
			}
			
			// Otherwise look for the next space if there is one
			int nextSpace = str.IndexOf(currIndex, ' ');
			if (!foundProximity)
			{
				// if there are no more spaces then set curr to the end of the end of the string
				if (nextSpace > 0)
				{
					otString tmp = str.Substring(currIndex, nextSpace);
					elements.Append(tmp);
				
					currIndex = nextSpace + 1;
				}
				else
				{
					otString tmp = str.Substring(currIndex, str.Length());
					elements.Append(tmp);
						
					done = true;
				}
				
			} // If we did not find another space and we have a word or (word) then we are done
			else
			{
				if (nextSpace < 0)
				{
					done = true;
				} 
				else
				{
					currIndex = nextSpace + 1;
				}
				
			}
		}
		
		// Note: We do not need to clean up the data because no new allocations were done
		
		// Make sure that we do not leave and data in the output field if
		// we did not use it.
		if (mHasSyntaxError)
		{
			elements.Clear();
		}
	}
	
	/// <summary>
	/// True when the query is an AND search, or when it is OR but some parenthesised group inside
	/// it is an AND search once its brackets are removed. Nesting is checked by recursion.
	/// </summary>
	public static bool ContainsANDSearch(otString searchString)
	{
		bool foundAndSearch = false;
		
		SearchElements elements = new SearchElements(searchString.ToPlatformString(), true);
		
		// Now look for an and search within the search elements
		if (elements.getSearchType() == SearchElements.SEARCH_TYPE_AND)
		{
			foundAndSearch = true;
		}
		else
		{
			// we have to check subsearches now
			int i = 0;
			otArray<otString> eleArr = elements.getElements();
			while (!foundAndSearch && i < eleArr.Length())
			{
				otMutableString ele = eleArr.GetAt(i).ToOTMutableString();
				// An empty element, such as one from a double space, is skipped.
				if (ele.Length() > 0 && ele.CharAt(0) == '(')
				{
					ele.RemoveCharAt(ele.Length() - 1);
					ele.RemoveCharAt(0);
					
					foundAndSearch = ContainsANDSearch(ele.ToOTString());
				}
				i++;
			}
			
		}
		
		elements = null;
		return foundAndSearch;
	}
}
}
