/*
 * Combines per-term search results, where each result is a list of matches and each match is an
 * array of word occurrence numbers. CreateCombineAND takes the term lists in the order
 * OrderCombineAnd gives and folds them into a running result: each match on the shorter side asks
 * CreateMatchesAND for partners on the longer side, which bounds them with BuildMatchRange and
 * finds them with FindIndex's binary search. Each fold's output is re-sorted with
 * mIntArrayComparer so the next fold can search it. CreateCombineOR just concatenates and sorts,
 * and CreateExpandedArray turns bare occurrence numbers into one-element matches.
 */
using System;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.types.comparers;
using core.sybeTor.search.util;

namespace core.sybeTor.search
{
    class CombineSearchResults : otObject
    {
        /// <summary>
        /// Read only by the SENTENCE branches of BuildMatchRange, to map occurrence numbers to
        /// verses and back; the parameterless constructor leaves it null.
        /// </summary>
        OccurrenceNumbersAndBookChapterVerseConvertor occurrenceNumbersAndBookChapterVerseConvertor;
        IComparer<int> mIntComparer;
        IntArrayComparator mIntArrayComparer;

        public CombineSearchResults() : this(null)
        {
        }

        public CombineSearchResults(OccurrenceNumbersAndBookChapterVerseConvertor converter)
        {
            mIntComparer = new SimpleIntComparer();
            mIntArrayComparer = new IntArrayComparator();
            occurrenceNumbersAndBookChapterVerseConvertor = converter;

        }

        /// <summary>
        /// Every input list must already be sorted with mIntArrayComparer, because FindIndex
        /// binary-searches them, and there must be at least one list. Each fold pairs a match with
        /// every fitting partner, so the output can hold more entries than either input.
        /// </summary>
        public virtual IArray<IArray<int>> CreateCombineAND(IArray<IArray<IArray<int>>> resultsToCombine, int maxProximity, int proximityType, bool mustRetainOrder)
        {
            int numResultsToCombine = resultsToCombine.Length();
            IArray<IArray<IArray<int>>> orderedResults = otObjectFactory.CreateArray<IArray<IArray<int>>>(numResultsToCombine);
            bool[] addToFrontValues = new bool[numResultsToCombine];

            OrderCombineAnd(resultsToCombine, mustRetainOrder, orderedResults, addToFrontValues);
            // The first ordered list seeds the running result, so a single input list comes back
            // as the same array.
            IArray<IArray<int>> result = orderedResults.GetAt(0);
            for (int i = 1; i < numResultsToCombine; i++)
            {
                // A list flagged add-to-front precedes the running result in query order, so it
                // becomes first and the running result second.
                IArray<IArray<int>> first = addToFrontValues[i] ? orderedResults.GetAt(i) : result;
                IArray<IArray<int>> second = addToFrontValues[i] ? result : orderedResults.GetAt(i);


                // The shorter side is walked and the longer one searched. Ties also swap. After a
                // swap the walked entries belong after the others, which is why !switchedOrder is
                // passed as singleResultComesFirst.
                bool switchedOrder = first.Length() >= second.Length();

                if (switchedOrder)
                {
                    IArray<IArray<int>> temp = first;
                    first = second;
                    second = temp;

                }

                IArrayList<IArray<int>> matches = otObjectFactory.CreateList<IArray<int>>();
                for (int m = first.Length(), j = 0; j < m; j++)
                {
                    IArray<int> entry = first.GetAt(j);

                    IArrayList<IArray<int>> newMatches = CreateMatchesAND(entry, second, maxProximity, proximityType, mustRetainOrder, !switchedOrder);

                    // Null means the entry's window was empty or inverted, so the entry simply
                    // adds nothing.
                    if (newMatches != null)
                    {

                        for (int n = newMatches.Length(), k = 0; k < n; k++)
                        {
                            matches.Append(newMatches.GetAt(k));
                        }

                        newMatches = null;
                    }
                }

                result = null;//done to get rid of as many circular references as possible
                result = matches.CreateArray();

                matches = null;
                
                otArrayUtilities.Sort(result, mIntArrayComparer);
            }
            addToFrontValues = null;

            orderedResults = null;

            return result;
        }

        /// <summary>
        /// Fills the two output arrays, which the caller sizes to the input count. Without retained
        /// order the lists go in length order and every flag is false. With retained order,
        /// combining starts at the list that sorts first by length and grows outward through its
        /// neighbours. It takes the shorter side each time and the left one on ties, so the running
        /// result always covers a contiguous run of query terms. For example, lengths [5,2,7,3]
        /// starting at index 1 give order 1,0,2,3 with flags true,true,false,false.
        /// </summary>
        public virtual void OrderCombineAnd(IArray<IArray<IArray<int>>> resultsToCombine, bool mustRetainOrder, IArray<IArray<IArray<int>>> outOrderedResults, bool[] outAddToFrontValues)
        {
            IArray<IArray<IArray<int>>> copyOfSortedResults = otObjectFactory.CreateArray<IArray<IArray<int>>>(resultsToCombine.Length());

            // Sorting a copy leaves the caller's array in query order, which the retained-order
            // branch walks.
            Array.Copy(resultsToCombine.RawData(), 0, copyOfSortedResults.RawData(), 0, resultsToCombine.Length());

            IComparer<IArray<IArray<int>>> resultSizeComparer = new ArrayLengthComparer<IArray<int>>();
            otArrayUtilities.Sort(copyOfSortedResults, resultSizeComparer);

            resultSizeComparer = null;

            if (!mustRetainOrder)
            {
                Array.Copy(copyOfSortedResults.RawData(), 0, outOrderedResults.RawData(), 0, copyOfSortedResults.Length());

                for (int i = 0; i < resultsToCombine.Length(); i++)
                {
                    outAddToFrontValues[i] = false;
                }

            }
            else
            {

                IArray<IArray<IArray<int>>> docArray = resultsToCombine;
                int nOIs = docArray.Length();//number of invert indecies
                int indexOfResult = 0;


                for (int i = 0; i < nOIs; i++)
                {
                    // This compares references, and with no break the last index holding that same
                    // list wins.
                    if (docArray.GetAt(i) == copyOfSortedResults.GetAt(0))//found index of result
                    {
                        indexOfResult = i;
                    }
                }


                int writeIndex = 0;
                int nextIndex = indexOfResult + 1;
                int prevIndex = indexOfResult;

                do
                {
                    // The right side is taken when the left is used up or strictly longer. The
                    // else branch covers every other case, so each pass writes exactly one list.
                    if (prevIndex < 0 || (nextIndex < nOIs && docArray.GetAt(prevIndex).Length() > docArray.GetAt(nextIndex).Length()))
                    {
                        outOrderedResults.SetAt(writeIndex, docArray.GetAt(nextIndex++));
                        outAddToFrontValues[writeIndex] = false;
                    }
                    else if (nextIndex >= nOIs || docArray.GetAt(prevIndex).Length() <= docArray.GetAt(nextIndex).Length())
                    {
                        outOrderedResults.SetAt(writeIndex, docArray.GetAt(prevIndex--));
                        outAddToFrontValues[writeIndex] = true;
                    }

                    writeIndex++;

                } while (prevIndex >= 0 || nextIndex < nOIs);
            }

            copyOfSortedResults = null;
        }


        /// <summary>
        /// Pairs singleResult with each candidate that ends inside BuildMatchRange's window, sits
        /// directly beside it for PHRASE searches, and shares no occurrence number with it. Returns
        /// null when the window or index range is empty; otherwise it returns a list, which may be
        /// empty.
        /// </summary>
        public virtual IArrayList<IArray<int>> CreateMatchesAND(IArray<int> singleResult, IArray<IArray<int>> potentialMatchingResults, int maxProximity, int proximityType, bool mustRetainOrder, bool singleResultComesFirst)
        {
            IArrayList<IArray<int>> matches = null;
            otInt32 minPossibleMatch = new otInt32();
            otInt32 maxPossibleMatch = new otInt32();
            otInt32 contiguousValue = new otInt32();

            BuildMatchRange(singleResult, maxProximity, proximityType, mustRetainOrder, singleResultComesFirst, minPossibleMatch, maxPossibleMatch, contiguousValue);


            if (minPossibleMatch.GetValue() <= maxPossibleMatch.GetValue())
            {
                int minIndex = FindIndex(potentialMatchingResults, minPossibleMatch.GetValue());
                int maxIndex = FindIndex(potentialMatchingResults, maxPossibleMatch.GetValue());

                if (maxIndex >= minIndex)
                {
                    matches = otObjectFactory.CreateList<IArray<int>>();
                    // maxIndex can equal the list length when the bound lies past every entry,
                    // hence the extra length check.
                    for (int i = minIndex; i <= maxIndex && i < potentialMatchingResults.Length(); i++)
                    {
                        IArray<int> inQuestion = potentialMatchingResults.GetAt(i);
                        int inQuestionEnd = inQuestion.GetAt(inQuestion.Length() - 1);

                        // The test uses the candidate's last occurrence, so a match must end
                        // inside the window, not merely start there.
                        if (inQuestionEnd <= maxPossibleMatch.GetValue())
                        {
                            // For a phrase the other result must sit directly beside this one: its
                            // last element has to be this result's length before the contiguous
                            // value, or its own length after it.
                            if (proximityType != (int)ProximityType.PHRASE || (contiguousValue.GetValue() - inQuestionEnd == singleResult.Length() || inQuestionEnd - contiguousValue.GetValue() == inQuestion.Length()))
                            {
                                // Rejects pairs that reuse an occurrence number, so one word
                                // position never fills two query terms. The nested loops stop at
                                // the first shared value.
                                bool repeatWord = false;

                                for (int j = 0; !repeatWord && j < inQuestion.Length(); j++)
                                {
                                    for (int k = 0; !repeatWord && k < singleResult.Length(); k++)
                                    {
                                        repeatWord = inQuestion.GetAt(j) == singleResult.GetAt(k);
                                    }
                                }


                                if (!repeatWord)
                                {
                                    IArray<int> combined = otObjectFactory.CreateArray<int>(inQuestion.Length() + singleResult.Length());
                                    //put inQuestion first so that we don't conflict with the integrity of the data structInfo that's going on with the linking of sorted results
                                    Array.Copy(inQuestion.RawData(), 0, combined.RawData(), 0, inQuestion.Length());
                                    Array.Copy(singleResult.RawData(), 0, combined.RawData(), inQuestion.Length(), singleResult.Length());
                                    // Keeps each combined match ordered, because BuildMatchRange
                                    // treats a match's first and last values as its ends.
                                    otArrayUtilities.Sort(combined, mIntComparer);

                                    matches.Append(combined);

                                    combined = null;//for memory

                                }//end if no repeat words
                            }//end if proper relative distance
                        }//end if potentialMatch not out of range
                    }//end matching loop

                }//end if range okay
            }

            minPossibleMatch = null;
            maxPossibleMatch = null;
            contiguousValue = null;


            return matches;
        }

        /// <summary>
        /// Returns the index where a match starting with value sits or would be inserted. A miss
        /// turns the negative binary-search result into the insertion point by bitwise complement,
        /// so -4 becomes 3. A hit steps back to the first entry whose first element equals value,
        /// since the search may land anywhere in a run of equal entries.
        /// </summary>
        public virtual int FindIndex(IArray<IArray<int>> potentialResults, int value)
        {
            IArray<int> queryResult = otObjectFactory.CreateArray<int>(1);

            queryResult.SetAt(0, value);
            int index = otArrayUtilities.BinarySearch(potentialResults, queryResult, mIntArrayComparer);
            queryResult = null;


            if (index < 0)
            {
                index = ~index;
            }
            else
            {
                while (index > 0 && potentialResults.GetAt(index - 1).GetAt(0) == value)
                {
                    index--;
                }
            }

            return index;
        }



        /// <summary>
        /// Computes the window the other match must end in, plus the reference value for the PHRASE
        /// adjacency test; singleResult must not be empty. Example with [10,11] and maxProximity 3:
        /// if it must come first, the window is 12..15 with contiguous value 11; if it must come
        /// second, 8..9 with 11; if order is free, 8..13. SENTENCE proximity counts maxProximity in
        /// verses and widens each bound to a verse's first or last word.
        /// </summary>
        public virtual void BuildMatchRange(IArray<int> singleResult, int maxProximity, int proximityType, bool mustRetainOrder, bool singleResultComesFirst, otInt32 outMinPossibleMatch, otInt32 outMaxPossibleMatch, otInt32 outContiguousValue)
        {
            int firstValue = singleResult.GetAt(0);
            int lastValue = singleResult.GetAt(singleResult.Length() - 1);
            int minPossibleMatch, maxPossibleMatch;
            // Stays -2 unless order is retained; only the PHRASE check in CreateMatchesAND reads
            // it.
            int contiguousValue = -2;

            OccurrenceNumbersAndBookChapterVerseConvertor C = occurrenceNumbersAndBookChapterVerseConvertor;

            if (mustRetainOrder & singleResultComesFirst)
            {
                minPossibleMatch = lastValue + 1;
                maxPossibleMatch = (proximityType == (int)ProximityType.SENTENCE) ? C.getLastWordOccurrenceNumber(C.getAbsoluteVerseNumber(minPossibleMatch) + maxProximity) : minPossibleMatch + maxProximity;
                // With [10,11] first, the PHRASE test accepts a partner that ends its own length
                // after 11, such as [12] or [12,13].
                contiguousValue = lastValue;
            }
            else if (mustRetainOrder)
            {
                maxPossibleMatch = firstValue - 1;
                minPossibleMatch = (proximityType == (int)ProximityType.SENTENCE) ? C.getFirstWordOccurrenceNumber(C.getAbsoluteVerseNumber(lastValue) - maxProximity) : lastValue - maxProximity;
                // With [10,11] second, the PHRASE test accepts a partner that ends two positions
                // before 11, such as [8,9].
                contiguousValue = lastValue;
            }
            else if (proximityType == (int)ProximityType.SENTENCE)
            {
                maxPossibleMatch = C.getLastWordOccurrenceNumber(C.getAbsoluteVerseNumber(firstValue) + maxProximity);
                minPossibleMatch = C.getFirstWordOccurrenceNumber(C.getAbsoluteVerseNumber(lastValue) - maxProximity);
            }
            else
            {
                minPossibleMatch = lastValue - maxProximity;
                maxPossibleMatch = firstValue + maxProximity;
            }


            outMinPossibleMatch.SetValue(minPossibleMatch);
            outMaxPossibleMatch.SetValue(maxPossibleMatch);
            outContiguousValue.SetValue(contiguousValue);

        }

        /// <summary>
        /// Merges all lists by concatenation and one sort. Duplicates are kept, and no matches are
        /// combined with each other.
        /// </summary>
        public virtual IArray<IArray<int>> CreateCombineOR(IArray<IArray<IArray<int>>> resultsToCombine, bool cleanUpMemoryOfResultsToCombine)
        {
            int nIDs = resultsToCombine.Length();

            int nOccurrences = 0;
            for (int i = 0; i < nIDs; i++)
            {
                nOccurrences += resultsToCombine.GetAt(i).Length();//note: could be repeats (eg: the word was, 8311)
            }

            IArray<IArray<int>> v = otObjectFactory.CreateArray<IArray<int>>(nOccurrences);

            int j = 0;
            for (int i = 0; i < nIDs; i++)
            {
                IArray<IArray<int>> ithOccurrences = resultsToCombine.GetAt(i);
                int numIthOccurrences = ithOccurrences.Length();

                Array.Copy(ithOccurrences.RawData(), 0, v.RawData(), j, numIthOccurrences);
                j += numIthOccurrences;

            }

            otArrayUtilities.Sort(v, mIntArrayComparer);

            return v;
        }

        /// <summary>
        /// Wraps each occurrence number in its own one-element match, keeping input order, which is
        /// the shape the combiners take.
        /// </summary>
        public static IArray<IArray<int>> CreateExpandedArray(IArray<int> values)
        {
            int numVals = values.Length();
            IArray<IArray<int>> v = otObjectFactory.CreateArray<IArray<int>>(numVals);
            for (int i = 0; i < numVals; i++)
            {
                IArray<int> cur = otObjectFactory.CreateArray<int>(1);
                cur.SetAt(0, values.GetAt(i));
                v.SetAt(i, cur);
                cur = null;
            }
            return v;
        }
    }

}
