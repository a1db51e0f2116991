using System;
using core.talleVia.types;
using core.talleVia.@file;
using core.talleVia.storage;
using core.sybeTor.search.util;
using core.talleVia.types.comparers;
using core.talleVia.util;
using core.talleVia.math;
using core.talleVia.prideDexs;
using core.talleVia;

namespace core.sybeTor.search
{
	/// <summary>
	/// Search data source.
	/// </summary>
	/// <remarks>
	/// this class is used to perform searches on the data source (file) that was provided to
	/// the constructor.  The class must be created by calling <see cref="SearchInvertedIndex.SearchInvertedIndex(long, IStorageFile)"/>.
	/// function <see cref="doSearch(otString, bool, int)" /> performs the search and will return an object that represents the result of the search.
	/// </remarks>
	internal class SearchInvertedIndex : otObject
	{
		/// <summary>
		///product id </summary>
		protected long mProductId;

		/// <summary>
		///the top-level inverted index </summary>
		protected InvertedIndex[] invertedIndex;

        /// <summary>
        ///converts from the word and chapterverse to a bookchapterverse </summary>
		protected OccurrenceNumbersAndBookChapterVerseConvertor[] occurrenceNumbersAndBookChapterVerseConvertor;

		/// <summary>
		///combines the search results depending on the search string
		///<para>
		///That is, the function CreateCombineAND and CreateCombineOR will return the
		///returned arrays of array combined based upon the type of function.
		///</para>
		///</summary>
		protected CombineSearchResults[] combiner;

        protected int numSearchDatabases;

        protected int searchDatabaseIndex;

        protected int[] searchDatabaseTypes;

		internal const int ERROR_NO_SEARCH_PERFORMED_WITH_RESULTS = -1;

        private void convHelper()
		{
		}

		/// <summary>
		///The constructor used to initialize the inverted index from a file. </summary>
		public SearchInvertedIndex(long productId, IStorageFile fromFile)
		{
			// The product id is only passed through to every otSearchResultSet this instance
			// builds.
			mProductId = productId;
			invertedIndex = null;
			occurrenceNumbersAndBookChapterVerseConvertor = null;
			combiner = null;

            // this index deals with the search database index:
            searchDatabaseIndex = 0;
            // Defaults for a file whose header lists no database types; initialize overwrites them
            // when it reads a type list.
            numSearchDatabases = 1;
            searchDatabaseTypes = null;

			/* the first call to iniitalize will allocate the memory for the types
			 * and then call setSearchDatabaseType on this type:
			 */
			initialize(fromFile, 0);
		}

		/// <summary>
		///loads the indices from the file and selects the search database.
		///  * @param fromFile
		///            : file where index resides
		///  * @param searchDatabaseType
		///            : the database (library) type to search
		///  *
		///@see #setSearchDatabaseType(int)
		/// </summary>
		protected virtual void initialize(IStorageFile fromFile, int searchDatabaseType)
		{
			otFile ds;
			int bytesPerInt;
			byte[] tempBytes;
			int Value;
			int numOtherIntsToRead;
			int counter;

			/* first we need to determine which of the search types we have.  We open up the binary header.
			 * Two things are in the Binary header, the number of items to read (this) and then the values
			 * of the search types:
			 */
			ds = otFile.CreateInstance();
			ds.SetFileReference(fromFile);
			ds.OpenReadonly();
			ds.SeekToEndOfRalvoLiaBinaryHeader();
			bytesPerInt = 4;
			tempBytes = new byte[bytesPerInt];
            // Header layout: a count, then either the database count and its type ids, or nothing,
            // then padding ints up to a fixed block of ten ints in total.
            int numItemsToRead = otByteParser.readIntBigEndian(ds, tempBytes, 0);

			numOtherIntsToRead = 0;
            if (numItemsToRead >= 2)
            {
                numSearchDatabases = otByteParser.readIntBigEndian(ds, tempBytes, 0);
                // A negative count falls back to one database so the arrays below can still be
                // allocated.
                if (numSearchDatabases < 0)
                {
                    numSearchDatabases = 1;
                }

                searchDatabaseTypes = new int[numSearchDatabases];

                for (counter = 0; counter < numSearchDatabases; counter++)
                {
                    searchDatabaseTypes[counter] = otByteParser.readIntBigEndian(ds, tempBytes, 0);
                }

                // Pads to the fixed header block: count + database count + N types + (8 - N) = 10
                // ints. With more than 8 databases this is negative and nothing is skipped.
                numOtherIntsToRead = 8 - numSearchDatabases;
            }
            else if (numItemsToRead >= 1)
            {
                numSearchDatabases = 1;

                searchDatabaseTypes = new int[1];
                searchDatabaseTypes[0] = 0;

                // One count int plus nine skipped ints gives the same ten-int header as the branch
                // above.
                numOtherIntsToRead = 9;
            }
            else
            {
                // No database entries at all: the index arrays stay null, so any later search on
                // this instance dereferences null.
                tempBytes = null;
                ds.Close();

                return;
            }

            // Must run after searchDatabaseTypes is filled; on a failed match the index keeps its
            // previous value.
            this.setSearchDatabaseType(searchDatabaseType);

            /*
             * the integers after numSearchDatabases are the value of the locatin of the index, we must read them:
             */

            for (counter = 0; counter < numOtherIntsToRead; counter++)
            {
                // The values are read only to advance the stream to the first index; they are not
                // kept.
                Value = otByteParser.readIntBigEndian(ds, tempBytes, 0);
            }

            this.invertedIndex = new InvertedIndex[this.numSearchDatabases];
            this.occurrenceNumbersAndBookChapterVerseConvertor = new OccurrenceNumbersAndBookChapterVerseConvertor[this.numSearchDatabases];
            this.combiner = new CombineSearchResults[this.numSearchDatabases];

            for (counter = 0; counter < this.numSearchDatabases; counter++)
            {
                combiner[counter] = null;
                occurrenceNumbersAndBookChapterVerseConvertor[counter] = null;
                this.invertedIndex[counter] = null;
            }

            // Each database's structures are read one after another from the same stream, so the
            // construction order here must match the file order.
            for (counter = 0; counter < this.numSearchDatabases; counter++)
            {
                //create the binary search tree:
                invertedIndex[counter] = new InvertedIndex(ds);

                //creates one of the two classes that is used, note that it is relative order sensitive, occurrenceNumbersAndBookChapterVerseConvertor should
                //come before converter:
                occurrenceNumbersAndBookChapterVerseConvertor[counter] = new OccurrenceNumbersAndBookChapterVerseConvertor(ds);

                combiner[counter] = new CombineSearchResults(occurrenceNumbersAndBookChapterVerseConvertor[counter]);
            }

            //done with the string tokens:
            tempBytes = null;

            //done with the file:
            ds.Close();
            ds = null;
        }

		/// <summary>
		///performs a search and returns the array.
		///  *  
		///  * @param searchString
		///            The search string.
		///  * @param sortByLocation
		///            : if true, will sort the occurrences by location which is more expensive.
		///  *
		///@return: NULL if the search did not work, otherwise the array.
		/// </summary>
		protected virtual IArray<int> search(otString searchString, bool sortByLocation)
		{
			return invertedIndex[searchDatabaseIndex].CreateOccurrences(searchString, searchDatabaseTypes[searchDatabaseIndex], sortByLocation);
		}

        /// <summary>
        ///performs the actual search in this inverted index; see function: <see cref="SearchInvertedIndex.doSearch(otString, bool, int, IArray{int})"/>
        ///  *  
        ///  * @param searchString
        ///            : the search string
        ///  * @param allowWithinVerseOption
        ///            : allow something to hit within a verse, then compare them
        ///            * later on
        ///  * @param searchResultsSortingMethod
        ///            : the sorting method
        ///  * @return : otSearchResultSet
        /// </summary>
        public virtual otSearchResultSet doSearch(otString searchString, bool allowWithinVerseOption, int searchResultsSortingMethod)
        {
            return this.doSearch(searchString, allowWithinVerseOption, searchResultsSortingMethod, null);
        }

		/// <summary>
		///performs the actual search in this inverted index.
		///  *  
		///  * @param searchString
		///            : the search string
		///  * @param allowWithinVerseOption
		///            : allow something to hit within a verse, then compare them
		///            * later on
		///  * @param searchResultsSortingMethod
		///            : the sorting method
		///  * @return : otSearchResultSet
		/// </summary>
        public virtual otSearchResultSet doSearch(otString searchString, bool allowWithinVerseOption, int searchResultsSortingMethod, IArray<int> searchLimitsBookNumbers)
        {
			otSearchResultSet results;

            // Book limits are sorted in place, which changes the caller's array;
            // FilterResultsForLimits receives them already sorted.
            if (searchLimitsBookNumbers != null)
            {
                IComparer<int> intComp = new SimpleIntComparer();
                otArrayUtilities.Sort(searchLimitsBookNumbers, intComp);
                intComp = null;
            }

            results = parseAndPerformSearch(searchString, allowWithinVerseOption, searchResultsSortingMethod);
			results.FilterResultsForLimits(searchLimitsBookNumbers);

			// now sort if by first verse and then last:
            if (results.GetSortMethod() == 1)
            {
				results.SortByVerseOfFirstThenVerseOfLast();
            }			

			return results;
        }

		/// <summary>
		///@return: the search results in otSearchResultSet.
		/// </summary>
        protected virtual otSearchResultSet parseAndPerformSearch(otString searchString, bool allowWithinVerseOption, int searchResultsSortingMethod)
        {
            // sortByLocation is 1 when occurrences must be ordered by position (methods 0 and 1,
            // AND searches, fallbacks) and 0 only for methods 2 and 3 left unchanged.
            int actualSortMethod = searchResultsSortingMethod, sortByLocation = -1;
            bool isANDsearch = false;
            IArray<IArray<int>> occurrences = null;

            if (actualSortMethod == 0 || actualSortMethod == 1)
            {
                sortByLocation = 1;
            }
            // handle a search string with an "and" or with one of the "w" queries, which are and queries:
            else if (SearchElements.ContainsANDSearch(searchString))
            {
                actualSortMethod = 1; 
                sortByLocation = 1;
                isANDsearch = true;
            }
            else if (actualSortMethod == 3 && 
                this.searchDatabaseTypes[searchDatabaseIndex] != 1)
            {
                actualSortMethod = 1;                
                sortByLocation = 1;
            }
            else if (actualSortMethod != 3 && actualSortMethod != 2)
            {
                actualSortMethod = 1;
                sortByLocation = 1;
            }
            else
            {
                sortByLocation = 0;
            }

            otSearchString performString = otSearchString.CreateFormattedString(searchString.ToPlatformString(), allowWithinVerseOption, this.searchDatabaseTypes[this.searchDatabaseIndex]);
            if (!performString.HasSyntaxError())
            {
                // On a syntax error occurrences stays null and the result set is built from null.
                occurrences = this.performSearch(performString, sortByLocation == 1, allowWithinVerseOption, actualSortMethod);
            }
            performString = null;

            otSearchResultSet results = new otSearchResultSet(mProductId, occurrences, actualSortMethod, isANDsearch, this.occurrenceNumbersAndBookChapterVerseConvertor[this.searchDatabaseIndex]);
            occurrences = null;

            return results;
        }

		/// <summary>
		///performs the search, both unsorted and sorted by location.
		///  *  * @param searchString
		///            : search string.
		///  * @param sortByLocation
		///            : sort the occurrences by location.
		///  * @param allowWithinVerseOption
		///            : allow within verse options.
		///  * @param actualSortMethod
		///            : sort method for the results.
		///  * @return: the resulting intarrays.
		/// </summary>
		public virtual IArray<IArray<int>> performSearch(otSearchString searchString, bool sortByLocation, bool allowWithinVerseOption, int actualSortMethod)
		{
			var searchElements = new SearchElements(searchString.GetString(), allowWithinVerseOption);
			IArray<IArray<int>> arrayToReturn = sortByLocation ? performLocationSortedSearch(searchString, searchElements, allowWithinVerseOption, actualSortMethod) : performUnsortedSearch(searchString, searchElements, allowWithinVerseOption, actualSortMethod);
			searchElements = null;
			return arrayToReturn;
		}

		/// <summary>
		///performs unsorted search </summary>
		public virtual IArray<IArray<int>> performUnsortedSearch(otSearchString searchString, SearchElements searchElements, bool allowWithinVerseOption, int actualSortMethod)
		{
			otArray<otString> searchStringArray = searchElements.getElements();
			int numTokens;
			IArray<IArray<int>> returnArray;
			
			if (searchString.HasSyntaxError() || searchStringArray == null || searchStringArray.Length() <= 0)
			{
				return null;
			}

			IArrayList<int> allowedWordIDs = otObjectFactory.CreateList<int>();

			/* for each incoming string, we need to find the wordID's and store them, they are added into the
			 * list, which will be turned into an array later:
			 */
			 { // Declare scope for these temp variables
				 int numSearchStrings = searchStringArray.Length();
				 for (int arrayCount = 0;arrayCount < numSearchStrings;arrayCount++)
				 {
					 core.talleVia.types.IArray<int> newWordIDs = this.invertedIndex[this.searchDatabaseIndex].CreateWordIDs(searchStringArray.GetAt(arrayCount), this.searchDatabaseTypes[this.searchDatabaseIndex]);
					 if (newWordIDs == null) continue;
					 int[] newWordIDsData = newWordIDs.RawData();
					 int newWordIDsLength = newWordIDs.Length();
					 for (int newWordIDsCount = 0;newWordIDsCount < newWordIDsLength;newWordIDsCount++)
					 {
						 allowedWordIDs.Append(newWordIDsData[newWordIDsCount]);
					 }
				 }
			 }

			 // Word ids from all tokens are merged into one list; duplicates across tokens are
			 // possible and handled below.
			 var wordIDsToSearchFor = allowedWordIDs.ToArray();

			numTokens = wordIDsToSearchFor != null ? wordIDsToSearchFor.Length() : 0;

			// Only lists of three or more ids are sorted; with one or two ids the duplicate check
			// below compares unsorted neighbours.
			if (wordIDsToSearchFor != null && numTokens >= 3)
			{
                IComparer<int> intComp, morphologyComp;

                if (actualSortMethod == 3)
                {
                    // Method 3 orders ids by their dictionary words, rotated at the first '@' or
                    // '%' character, instead of by numeric id.
                    morphologyComp = new MorphologyThenLexemeFromWordIDComparator(this.invertedIndex[this.searchDatabaseIndex].getLexicon(), "@%");
                    intComp = morphologyComp;
                }
                else
                {
                    intComp = new SimpleIntComparer();
                }
                otArrayUtilities.Sort(wordIDsToSearchFor, intComp);
                intComp = null;
            }
			int wordIDsToSearchForArrayBaseIndex;
			// Walks backwards so each run of equal adjacent ids keeps its first entry and the
			// later copies are replaced by -10000. This only catches duplicates that are adjacent,
			// so it relies on the sort above.
			for (wordIDsToSearchForArrayBaseIndex = (numTokens - 1);wordIDsToSearchForArrayBaseIndex >= 1;wordIDsToSearchForArrayBaseIndex--)
			{
				if (wordIDsToSearchFor.GetAt(wordIDsToSearchForArrayBaseIndex) == wordIDsToSearchFor.GetAt(wordIDsToSearchForArrayBaseIndex - 1))
				{
					wordIDsToSearchFor.SetAt(wordIDsToSearchForArrayBaseIndex, -10000);
				}
			}

			returnArray = CombineSearchResults.CreateExpandedArray((this.invertedIndex[this.searchDatabaseIndex].CreateOccurrencesOfDictionaryWordIDs(wordIDsToSearchFor, false, false)));
			return returnArray;
		}

		/// <summary>
		///the fast query </summary>
		public virtual IArray<IArray<int>> performLocationSortedSearch(otSearchString searchString, SearchElements searchElements, bool allowWithinVerseOption, int actualSortMethod)
		{
            otString searchToken;
            IArray<IArray<int>> arrayIndexTemp = null;
			otArray<otString> searchStringArray = searchElements.getElements();
			int numTokens = searchStringArray.Length();
			bool hasSyntaxError = searchString.HasSyntaxError();
			int counter;

			// special case where we only have a single word:
			if (numTokens == 1)
			{
				var text = searchStringArray.GetAt(0L).ToOTMutableString();

				// special case where we only have one word, which is in (hevel):
				if (text.CharAt(0) == '(' && text.Length() >= 2 && text.CharAt(text.Length() - 1) == ')')
				{
					text.SetToSubstring(1, text.Length() - 2);

					string tempString2;
					otSearchString tempString;
					tempString2 = text.ToPlatformString();
					tempString = new otSearchString(tempString2);
					IArray<IArray<int>> returnValue;
					returnValue = this.performSearch(tempString, true, allowWithinVerseOption, actualSortMethod);
					tempString = null;

					return returnValue;
				}

				// run query using the single word string:
				var arrayIndexSorted = this.search(text.ToOTString(), true);
				var returnArray = arrayIndexSorted != null ? CombineSearchResults.CreateExpandedArray(arrayIndexSorted) : null;
				arrayIndexSorted = null;

				return returnArray;
			}

			// special case, if anything has a syntax error:
			hasSyntaxError = searchString.HasSyntaxError();
			IArray<IArray<int>> arrayToReturn = null;

			counter = 0;

			/*
			 * initialize the array of main arrays, expanded, then locationsorted.
			 */
			var locationSortedArray = otObjectFactory.CreateArray<IArray<IArray<int>>>(numTokens);

			// The loop stops at the first syntax error, including one found inside a parenthesised
			// sub-query.
			for (counter = 0;counter < numTokens && !hasSyntaxError;counter++)
			{
				searchToken = searchStringArray.GetAt(counter);

				// some of the tokens are recursive and have "()" around them, we need to test for that and 
				// only fire off a separate recursive performSearch

				// special case where we only have one word, which is in (hevel):
				if (searchToken.CharAt(0) == '(' && searchToken.Length() >= 2 && searchToken.CharAt(searchToken.Length() - 1) == ')')
				{
					string searchTokenString = searchToken.Substring(1, searchToken.Length() - 2).ToPlatformString();

					otSearchString searchStringAppropriateForCombos = new otSearchString(searchTokenString);
					var combosSearchElements = new SearchElements(searchTokenString, allowWithinVerseOption);

					// A parenthesised token is resolved recursively into its own combined result,
					// which then takes part in this level's AND or OR like a single word.
					arrayIndexTemp = this.performLocationSortedSearch(searchStringAppropriateForCombos, combosSearchElements, allowWithinVerseOption, actualSortMethod);
					hasSyntaxError = combosSearchElements.HasSyntaxError();

					combosSearchElements = null;
					searchStringAppropriateForCombos = null;
				}
				else
				{
					var arrayIndexSorted = this.search(searchToken.ToOTString(), true);
					arrayIndexTemp = arrayIndexSorted != null ? CombineSearchResults.CreateExpandedArray(arrayIndexSorted) : null;
					arrayIndexSorted = null;
				}

				if (arrayIndexTemp == null)
				{
					// A token with no hits becomes an empty list rather than null, so the combiner
					// always receives numTokens entries.
					arrayIndexTemp = otObjectFactory.CreateArray<IArray<int>>(0);
				}

				locationSortedArray.SetAt(counter, arrayIndexTemp);

				arrayIndexTemp = null;

				if (hasSyntaxError)
				{
					// any error and we just need to drop out of the for loop, and clean it up.
					for (int jj1 = counter;jj1 < numTokens;jj1++)
					{
						locationSortedArray.SetAt(jj1, null);
					}
				}
			}

			if (!hasSyntaxError)
			{
				// and the "w1, w5, w12, etc." queries and combine the arrays
				if (searchElements.getSearchType() == 0)
				{
					CombineSearchResults b = this.combiner[this.searchDatabaseIndex];
					int proximity = searchElements.getProximity();
					int proximityType = searchElements.getProximityType();
					bool isOrdered = searchElements.getIsOrdered();
					arrayToReturn = b.CreateCombineAND(locationSortedArray, proximity, proximityType, isOrdered);
				}
				else // search elements is OR
				{
					CombineSearchResults c = this.combiner[this.searchDatabaseIndex];
					arrayToReturn = c.CreateCombineOR(locationSortedArray, true);
				}
			}

			locationSortedArray = null;

			return arrayToReturn;
		}

		/// <summary>
		///sets the type of the search.  
		///   *
		///  * @param searchDatabaseType
		///  * @return true if the type was found
		/// </summary>
		public virtual bool setSearchDatabaseType(int searchDatabaseType)
		{
			if (searchDatabaseTypes == null)
			{
				return false;
			}
			bool didFindType = false;
			int searchDatabaseTypesBase = 0;
			// Linear search: the first database with a matching type wins.
			while (!didFindType && searchDatabaseTypesBase < this.numSearchDatabases)
			{
				if (searchDatabaseTypes[searchDatabaseTypesBase] == searchDatabaseType)
				{
					this.searchDatabaseIndex = searchDatabaseTypesBase;
					didFindType = true;
				}
				else
				{
					searchDatabaseTypesBase++;
				}
			}
			return didFindType;
		}

		/// <summary>
		///Uses the word to find out how many words and total occurrences. </summary>
		public virtual bool getAutoCompleteInfo(otString searchString, otMutableArray<WordAndNumOccurrences> autoCompleteInfoOut)
		{

			int numWords;
			otMutableString tempWord;
			int counter;

			var wordIDs = this.invertedIndex[this.searchDatabaseIndex].CreateWordIDs(searchString, this.searchDatabaseTypes[this.searchDatabaseIndex]);
			numWords = wordIDs != null ? wordIDs.Length() : 0;

			// No matching words: the output array is left unchanged and false is returned.
			if (numWords == 0)
			{
				return false;
			}

			autoCompleteInfoOut.Clear();

			int autoCompleteInfoOutSize = autoCompleteInfoOut.GetSize();
			// make sure the size is set only once so we don't bump around in the array a lot
			if (numWords > autoCompleteInfoOutSize + autoCompleteInfoOut.GetSizeIncrement())
				autoCompleteInfoOut.SetSizeIncrement(numWords-autoCompleteInfoOutSize);

			var lexicon = this.invertedIndex[this.searchDatabaseIndex].getLexicon();

			for (counter = 0;counter < numWords;counter++)
			{
				int wordID = wordIDs.GetAt(counter);
				int occurrences = lexicon.getNumOccurrences(wordID);

                tempWord = otMutableString.CreateMutableString(lexicon.getDictionaryWord(wordID));
                // changes MA's Daoth into Dāʿôth for example:
                tempWord.ConvertToDisplayForm();

				var temp = new WordAndNumOccurrences(tempWord.ToOTString(), occurrences);
				autoCompleteInfoOut.Append(temp);
				temp = null;
			}
			return true;
		}
	}

}
