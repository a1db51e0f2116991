/*
 * Wraps the raw results of a search for one product: an array of hits, each of which is an array
 * of word occurrence numbers. A converter turns those numbers into book, chapter and verse plus
 * block-relative positions. Callers may first narrow the hits to chosen books and reorder hits
 * within a verse. They can then read the hits either as paged otEPubSearchHit objects, using a
 * stored cursor that the two-argument LoadSearchHits advances, or as flat arrays of word locations
 * whose offsets are carried past block ends. The product's main ePub, taken from the library,
 * decides whether Bible-style verse handling applies.
 */
using System;
using core.sybeTor.ePub;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.types.comparers;
using core.talleVia.util;
using core.sybeTor.library;
using core.sybeTor.ePub.index;
using core.sybeTor.util;
using core.sybeTor.location;
using core.sybeTor.search.util;
using core.sybeTor.ePub.util;

namespace core.sybeTor.search
{
	internal class otSearchResultSet : otObject
	{
		protected long mProductId;
		protected OccurrenceNumbersAndBookChapterVerseConvertor mBcvConverter;
		protected int mSortMethod;
		protected bool mEachResultDefinitelyHasExactlyOneLocation;
		
		/// <summary>
		/// Raw hit index at which the next paged LoadSearchHits call resumes; it starts at 0.
		/// </summary>
		protected int mLastInvertedSearchPosition;
		
		/**
	 search results hits
	 */
		private IArray<IArray<int>> mLocations;
		/// <summary>
		/// Returned by GetNumElementsInHit for an index past the end. Used as a count it is
		/// negative, so the loops that consume it run zero times.
		/// </summary>
		internal const int ERROR_INVALID_INDEX_REQUESTED = -2;

		private void convHelper()
		{
		}


		public otSearchResultSet(long productId, IArray<IArray<int>> rawHits, int actualSortMethod, bool eachResultDefinitelyHasExactlyOneLocation, OccurrenceNumbersAndBookChapterVerseConvertor bcvConverter)
			: base()
		{
			mProductId = productId;
			mBcvConverter = bcvConverter;
			mLastInvertedSearchPosition = 0;
			// Keeps the reference that was passed in; FilterResultsForLimits later replaces it
			// with a newly built array.
			mLocations = rawHits;
			mSortMethod = actualSortMethod;
			mEachResultDefinitelyHasExactlyOneLocation = eachResultDefinitelyHasExactlyOneLocation;
			mSortMethod = 2;
			mEachResultDefinitelyHasExactlyOneLocation = false;
		}

		public virtual int GetSortMethod()
		{
			return mSortMethod;
		}

		public virtual void FilterResultsForLimits(IArray<int> searchLimitsBookNumbers)
		{
			// Null or empty limits leave the hits unchanged.
			if ((mLocations == null) || (searchLimitsBookNumbers == null) || (searchLimitsBookNumbers.Length() <= 0))
			{
				return;
			}
			int numberOfLocations = mLocations.Length();
			IArrayList<IArray<int>> filteredLocations = otObjectFactory.CreateList <IArray<int>>();
			for (int locationIndex = 0; locationIndex < numberOfLocations; locationIndex++)
			{
				IArray<int> locationArray = mLocations.GetAt(locationIndex);
				int numElements = locationArray.Length();
				for (int elementIndex = 0; elementIndex < numElements; elementIndex++) 
				{
					ot_DeprecatedBookLocation tmpLocation = new ot_DeprecatedBookLocation();
					mBcvConverter.getLogicalLocationOfWordOccurrenceNumber(locationArray.GetAt(elementIndex), tmpLocation);
					var comparator = new SimpleIntComparer();
					// The binary search needs searchLimitsBookNumbers sorted ascending. A hit is
					// kept as soon as any one of its words lies in a listed book, and the break
					// stops it being added twice. For example, limits {1, 2} keep a hit whose
					// words fall in books 3 and 2.
					int foundIndex = otArrayUtilities.BinarySearch(searchLimitsBookNumbers, tmpLocation.GetBook(), comparator);
					comparator = null;
					if (foundIndex >= 0)
					{
							filteredLocations.Append(locationArray);
							break;
					}
				}
			}
			mLocations = null;
			// Kept hits retain their original relative order in the new array.
			mLocations = filteredLocations.ToArray();
		}

		public virtual void SortByVerseOfFirstThenVerseOfLast()
		{
			if ((mLocations == null) || (mLocations.Length() <= 1))
			{
				return;
			}
			// No reordering happens when hits are flagged as single-location, or when no hit has
			// three or more entries.
			if (mEachResultDefinitelyHasExactlyOneLocation)
			{
				return;
			}
			bool needToSort = false;
			int count = mLocations.Length();
			for (int i = 0; i < count; i++)
			{
				if (mLocations.GetAt(i).Length() >= 3)
				{
					needToSort = true;
					break;
				}
			}
			if (!needToSort)
			{
				return;
			}
			for (int i = 0; i < count; i++)
			{
				IArray<int> locationArray = mLocations.GetAt(i);
				// Finds the occurrence number of the last word in the verse that holds this hit's
				// first word. Following hits whose first word does not pass it count as the same
				// verse. Because the scan stops at the first hit beyond that point, hits must
				// already be in ascending order of first word.
				int verseNumber = mBcvConverter.getAbsoluteVerseNumber(locationArray.GetAt(0));
				int eofOccurrence = mBcvConverter.getLastWordOccurrenceNumber(verseNumber);
				int lastInVerse = i;
				for (int j = i + 1; j < count; j++)
				{
					if (mLocations.GetAt(j).GetAt(0) > eofOccurrence)
					{
						break;
					}
					lastInVerse++;
				}
				if (lastInVerse != i)
				{
					IntArrayComparator comparator = new LastEntryIntArrayComparator();
					// Sorts the run from i to lastInVerse inclusive by each hit's last entry, then
					// moves i to the run's end so the loop's increment starts on the next verse.
					// For example, if hits 4 to 6 share a verse they are sorted and the loop
					// resumes at 7.
					otArrayUtilities.Sort(mLocations, i, lastInVerse + 1, comparator);
					comparator = null;
					i = lastInVerse;
				}
			}
		}

		public virtual int GetNumHits()
		{
			// Zero when no hits were given.
			if (mLocations != null)
			{
				return mLocations.Length();
			}
			return 0;
		}

		private int GetNumElementsInHit(int index)
		{
			if (mLocations != null)
			{
				if (mLocations.Length() <= index)
				{
                    // some client called us with a weird index
					return ERROR_INVALID_INDEX_REQUESTED;
				}
				return mLocations.GetAt(index).Length();
			}
            // no initialized search hits
			return 0;
		}

		private int GetLogicalLocations(int index, ot_DeprecatedBookLocation[] logicalLocations)
		{
			// Fills the locations from index 0 of the target array.
			return GetLogicalLocations(index, logicalLocations, 0);
		}

		private int GetLogicalLocations(int lastSearchResultsindex, ot_DeprecatedBookLocation[] logicalLocations, int logicalLocationsStartIndex)
		{
			// The target array must already hold a location object at every index from
			// logicalLocationsStartIndex up to that index plus the hit's word count. The converter
			// fills those existing objects in place, and the word count is returned.
			int numElements = GetNumElementsInHit(lastSearchResultsindex);
			for (int i = 0; i < numElements; i++)
			{
				mBcvConverter.getLogicalLocationOfWordOccurrenceNumber(mLocations.GetAt(lastSearchResultsindex).GetAt(i), logicalLocations[i + logicalLocationsStartIndex]);
			}
			return numElements;
		}

		public virtual otEPubSearchHit SearchHitAtIndex(int index)
		{
			var indexToLoad = new otEPubSearchHit[1];
			indexToLoad[0] = null;
			// Passing null for the end index leaves the paging cursor untouched. If index is at or
			// past the hit count, nothing loads and null is returned. Following raw hits that
			// merge into the loaded hit are included in it.
			LoadSearchHits(indexToLoad, index, 1, null);
			otEPubSearchHit toReturn = indexToLoad[0];
			indexToLoad = null;
			return toReturn;
		}

		public virtual int LoadSearchHits(otEPubSearchHit[] hits, int numberToLoad)
		{
			var lastInvertedSearchPositionTempReference = new otInt32(0);
			// Resumes from the stored cursor and then saves where loading stopped, so successive
			// calls page through the hits.
			int returner = LoadSearchHits(hits, mLastInvertedSearchPosition, numberToLoad, lastInvertedSearchPositionTempReference);
			mLastInvertedSearchPosition = lastInvertedSearchPositionTempReference.GetValue();
			lastInvertedSearchPositionTempReference = null;
			return returner;
		}

		public virtual int LoadSearchHits(otEPubSearchHit[] hits, int startHitIndex, int numberToLoad, otInt32 hitIndexAtEndOfLoad)
		{
			int numLoaded = 0;
			var newHitWords = new otMutableArray<otEPubSearchResultLocation>();
			// Looks up the product's main ePub on every call. Bible content gets verse-relative
			// positions; other content gets block-relative positions, with a verse set only when
			// the book number is above 0.
			var isBible = otLibrary.Instance().GetMainEPubFromProductId(mProductId).IsBible();
			// Scratch buffer of location objects, reused for every raw hit and grown when a hit
			// has more words than it holds.
			int maxExpectedWordsInHit = 50;
			var newHitLocations = new ot_DeprecatedBookLocation[maxExpectedWordsInHit];
			for (int i = 0; i < maxExpectedWordsInHit; i++)
			{
				newHitLocations[i] = new ot_DeprecatedBookLocation();
			}
			otEPubSearchHit previousHit = null;
			int numHits = GetNumHits();
			int hitIndex = startHitIndex;
			for (; hitIndex < numHits; hitIndex++)
			{
				int numWordsInHit = GetNumElementsInHit(hitIndex);
				if (numWordsInHit > maxExpectedWordsInHit)
				{
					// Grows to the hit's word count plus 50 and keeps the existing objects. With
					// capacity 50, a 73-word hit gives 123 slots: the first 50 are copied and 73
					// are created new.
					int newMaxExpectedWordsInHit = numWordsInHit + 50;
					var tmpLocationArray = new ot_DeprecatedBookLocation[newMaxExpectedWordsInHit];
					System.Array.Copy(newHitLocations, 0, tmpLocationArray, 0, maxExpectedWordsInHit);
					for (int i = maxExpectedWordsInHit; i < newMaxExpectedWordsInHit; i++)
					{
						tmpLocationArray[i] = new ot_DeprecatedBookLocation();
					}
					newHitLocations = null;
					newHitLocations = tmpLocationArray;
					maxExpectedWordsInHit = newMaxExpectedWordsInHit;
				}
				GetLogicalLocations(hitIndex, newHitLocations);
				for (int elementIndex = 0; elementIndex < numWordsInHit; elementIndex++)
				{
					ot_DeprecatedBookLocation temp = newHitLocations[elementIndex];
					int blockId = temp.GetRelativeRecord();
					// Word position counted from the start of the block: the verse's offset within
					// the block plus the word's index in the verse.
					int location = temp.GetRelativeOffset() + temp.GetWordIndexInVerse();
					otEPubSearchResultLocation newHit = null;
					if (isBible)
                        // get the exact word location and check block boundaries after we finalize the results
					{
						newHit = otEPubSearchResultLocation.CreateWithBlockIdAndSearchWordCountFromStartOfVerse(mProductId, blockId, location, temp.GetWordIndexInVerse(), hitIndex);
						// Block boundary checks are suspended while hits are built and are
						// switched back on for every loaded hit at the end.
						newHit.SetIgnoreCheckingBlockBoundaries(true);
						otVerseLocation vLoc = new otVerseLocation(mProductId, temp.GetBook(), temp.GetChapter(), temp.GetVerse(), 0);
						newHit.SetVerseLocation(vLoc);
						vLoc = null;
					}
					else // optimize to get location once we are sure where we are in the viewer
					{
						newHit = otEPubSearchResultLocation.CreateWithBlockIdAndSearchWordCountFromStartOfBlock(mProductId, blockId, location, hitIndex);
						if (temp.GetBook() > 0)
						{
							otVerseLocation vLoc = new otVerseLocation(mProductId, temp.GetBook(), temp.GetChapter(), temp.GetVerse(), 0);
							newHit.SetVerseLocation(vLoc);
							vLoc = null;
						}
					}
					newHitWords.Append(newHit);
					newHit = null;
				}
				otEPubSearchResultLocation lastWordOfLastHit = null;
				otEPubSearchResultLocation firstWordOfThisHit = null;
				otEPubSearchResultLocation firstWordOfLastHit = null;
				otEPubSearchResultLocation lastWordOfThisHit = null;
				bool isNewHit = true;
				if (previousHit != null) {
					otArray<otEPubSearchResultLocation> lastHitLocations = previousHit.GetWordHitsInHit(false);
					if (lastHitLocations.Length() > 0)
					{
					    lastWordOfLastHit = lastHitLocations.GetAt(lastHitLocations.Length() - 1);
					    firstWordOfLastHit = lastHitLocations.GetAt(0);
					}
					if (newHitWords.Length() > 0)
					{
					    lastWordOfThisHit = newHitWords.GetAt(newHitWords.Length() - 1);
					    firstWordOfThisHit = newHitWords.GetAt(0);
					}
					if ((firstWordOfThisHit != null) && (firstWordOfLastHit != null) && (lastWordOfLastHit != null) && (lastWordOfThisHit != null)) {
						otVerseLocation potentialVerseLocation = firstWordOfLastHit.GetVerseLocation();
						// Two hits match in one of two ways. For Bible content, where the previous
						// hit's first verse has book, chapter and verse all below 220, they match
						// when that verse equals this hit's first-word verse and both last words
						// share a verse. Otherwise they match when their first words and their
						// last words have the same block id and in-block word count.
						if (isBible && (potentialVerseLocation != null) && (potentialVerseLocation.GetBook() < 220) && (potentialVerseLocation.GetChapter() < 220) && (potentialVerseLocation.GetVerse() < 220)) {
                            // we have a valid verseLocation
							otVerseLocation newHitFirstWord = firstWordOfThisHit.CreateVerseLocation();
							otVerseLocation newHitLastWord = lastWordOfThisHit.CreateVerseLocation();
							otVerseLocation lastHitLastWord = lastWordOfLastHit.CreateVerseLocation();
							if (potentialVerseLocation.IsEqual(newHitFirstWord) && lastHitLastWord.IsEqual(newHitLastWord)) {
							    isNewHit = false;
							}
							newHitFirstWord = null;
							newHitLastWord = null;
							lastHitLastWord = null;
						}
                        else if ((firstWordOfThisHit.GetBlockId() == firstWordOfLastHit.GetBlockId()) 
                                && (firstWordOfThisHit.GetSearchResultsWordCountInBlock() == firstWordOfLastHit.GetSearchResultsWordCountInBlock()) 
                                && (lastWordOfThisHit.GetBlockId() == lastWordOfLastHit.GetBlockId()) 
                                && (lastWordOfThisHit.GetSearchResultsWordCountInBlock() == lastWordOfLastHit.GetSearchResultsWordCountInBlock())) {
						    isNewHit = false;
						}
					}
				}
				// A raw hit that matches the previous one is merged into it instead of being
				// counted as a new hit.
				if (isNewHit)
					//append as new hit
				{
					// The limit is checked only for new hits, so raw hits that merge into the last
					// loaded hit are still absorbed. The raw hit that would start a further hit is
					// left for the next call, because the cursor stores its index.
					if (numLoaded >= numberToLoad)
					{
						break;
					}
					var tempHit = new otEPubSearchHit(mProductId);
					tempHit.SetWordHitsInHit(newHitWords);
					// The hits array must have room for numberToLoad entries.
					hits[numLoaded] = tempHit;
					numLoaded++;
					previousHit = null;
					previousHit = tempHit;
					tempHit = null;
				}
				else
					//append to last hit
				{
					// Only reachable after a hit has been loaded, since isNewHit stays true while
					// previousHit is null.
					previousHit.AppendWordHitsInHit(newHitWords);
				}
				newHitWords.Clear();
			}
			if (hitIndexAtEndOfLoad != null)
			{
				// Records either the hit count, when every hit was read, or the index of the raw
				// hit that stopped loading.
				hitIndexAtEndOfLoad.SetValue(hitIndex);
			}
            // finalize the annotation content for the hits we indeed loaded
			for (int i = 0; i < numLoaded; i++) {
				// Stops at the first empty slot.
				if (hits[i] == null)
				{
					break;
				}
				otArray<otEPubSearchResultLocation> wordHits = hits[i].GetWordHitsInHit(false);
				for (int j = 0; j < wordHits.Length(); j++)
				{
					wordHits.GetAt(j).SetIgnoreCheckingBlockBoundaries(false);
				}
			}
			previousHit = null;
			newHitWords = null;
			newHitLocations = null;
			return numLoaded;
		}

		/// <summary>
		/// Builds one word location per raw hit, in hit order. It uses the first or the last word
		/// of each hit, as firstWord selects, and moves that word forward past block ends.
		/// </summary>
		public virtual otArray<otEPubSearchResultLocation> CreateWordHitsArrayForAnnotationUpdate(bool firstWord)
		{
			var hits = new otMutableArray<otEPubSearchResultLocation>();
			otEPubResource mainEpub = otLibrary.Instance().GetMainEPubFromProductId(mProductId);
			bool isBible = mainEpub.IsBible();
			// Sized to the total word count of all hits, although each hit's locations are written
			// starting at index 0.
			int maxExpectedWordsInHit = 0;
			for (int i = 0; i < GetNumHits(); i++)
			{
				maxExpectedWordsInHit += GetNumElementsInHit(i);
			}
			ot_DeprecatedBookLocation[] hitLocations = new ot_DeprecatedBookLocation[maxExpectedWordsInHit];
			for (int i = 0; i < maxExpectedWordsInHit; i++)
			{
				hitLocations[i] = new ot_DeprecatedBookLocation();
			}
			otEPubBlockIndex blockIndex = mainEpub.GetBlockIndex();
			for (int i = 0; i < GetNumHits(); i++)
			{
				int numWordsInHit = GetNumElementsInHit(i);
				// Index 0 selects the first word of the hit; numWordsInHit minus one selects the
				// last.
				int wordIndex = firstWord ? 0 : numWordsInHit - 1;
				GetLogicalLocations(i, hitLocations);
				ot_DeprecatedBookLocation temp = hitLocations[wordIndex];
				int blockId = temp.GetRelativeRecord();
				int location = temp.GetRelativeOffset() + temp.GetWordIndexInVerse();
				bool wordIsPastEndOfBlock = false;
				otEPubBlockElement block = blockIndex.GetBlockWithBlockId(blockId);
				// Carries an offset that overflows its block into the following blocks, counted in
				// search words. If block 10 holds 30 search words and location is 45, location
				// becomes 15 in block 11. The walk stops when the next block is missing or lies in
				// another spine, and blockId stays advanced.
				while ((block != null) && (location >= block.GetNumSearchWordsInBlock())) {
						wordIsPastEndOfBlock = true;
						location -= (int)block.GetNumSearchWordsInBlock();
						blockId += 1;
						otString spineId = block.GetSpineId();
						block = blockIndex.GetBlockWithBlockId(blockId);
						if ((block != null) && (!block.GetSpineId().Equals((string)spineId, false))) { // report -1 length when running off end of spine
							block = null;
						}
				}
				otEPubSearchResultLocation newHit = null;
				if (isBible)
                    // get the exact word location and check block boundaries after we finalize the results
				{
					// Once the word has moved to a later block, its index within the verse no
					// longer applies, so the position is counted from the start of the block.
					if (wordIsPastEndOfBlock)
					{
						newHit = otEPubSearchResultLocation.CreateWithBlockIdAndSearchWordCountFromStartOfBlock(mProductId, blockId, location, i);
					}
					else
					{
						newHit = otEPubSearchResultLocation.CreateWithBlockIdAndSearchWordCountFromStartOfVerse(mProductId, blockId, location, temp.GetWordIndexInVerse(), i);
					}
					otVerseLocation vLoc = new otVerseLocation(mProductId, temp.GetBook(), temp.GetChapter(), temp.GetVerse(), 0);
					newHit.SetVerseLocation(vLoc);
					vLoc = null;
				}
				else // optimize to get location once we are sure where we are in the viewer
				{
					newHit = otEPubSearchResultLocation.CreateWithBlockIdAndSearchWordCountFromStartOfBlock(mProductId, blockId, location, i);
					if (temp.GetBook() > 0)
					{
						otVerseLocation vLoc = new otVerseLocation(mProductId, temp.GetBook(), temp.GetChapter(), temp.GetVerse(), 0);
						newHit.SetVerseLocation(vLoc);
						vLoc = null;
					}
				}
				hits.Append(newHit);
				newHit = null;
			}
			for (int i = 0; i < maxExpectedWordsInHit; i++)
			{
				hitLocations[i] = null;
			}
			hitLocations = null;
			hitLocations = null;
			return hits;
		}

		public virtual otArray<otEPubWordLocation> GetWordHits()
		{
			otEPubResource res = otLibrary.Instance().GetMainEPubFromProductId(mProductId);
			int maxExpectedWordsInHit = 0;
			for (int i = 0; i < GetNumHits(); i++)
			{
				maxExpectedWordsInHit += GetNumElementsInHit(i);
			}
			otEPubWordLocation[] determinedWordHits = new otEPubWordLocation[maxExpectedWordsInHit];
			ot_DeprecatedBookLocation[] hitLocations = new ot_DeprecatedBookLocation[maxExpectedWordsInHit];
			for (int i = 0; i < maxExpectedWordsInHit; i++)
			{
				hitLocations[i] = new ot_DeprecatedBookLocation();
			}
			int startSearchResultsIndex = 0;
			otEPubBlockIndex blockIndex = res.GetBlockIndex();
			for (int i = 0; i < GetNumHits(); i++)
			{
				int numWordsInHit = GetNumElementsInHit(i);
				// Each hit fills its own slice of the shared buffers, so hits of 2 and 3 words use
				// indices 0 to 1 and 2 to 4.
				GetLogicalLocations(i, hitLocations, startSearchResultsIndex);
				for (int j = startSearchResultsIndex; j < (startSearchResultsIndex + numWordsInHit); j++)
				{
					ot_DeprecatedBookLocation temp = hitLocations[j];
					int blockId = temp.GetRelativeRecord();
					int location = temp.GetRelativeOffset() + temp.GetWordIndexInVerse();
					otEPubBlockElement block = blockIndex.GetBlockWithBlockId(blockId);
					// Same block walk as in CreateWordHitsArrayForAnnotationUpdate, but counted in
					// all words of a block rather than search words.
					while ((block != null) && (location >= block.GetNumWordsInBlock())) 
					{
						location -= (int)block.GetNumWordsInBlock();
						blockId += 1;
						otString spineId = block.GetSpineId();
						block = blockIndex.GetBlockWithBlockId(blockId);
						if ((block != null) && (!block.GetSpineId().Equals((string)spineId, false))) 
                        { 
                            // report -1 length when running off end of spine
							block = null;
						}
					}
				    determinedWordHits[j] = otEPubWordLocation.CreateWithBlockIdAndWordCount(mProductId, blockId, location);
				}
				startSearchResultsIndex += numWordsInHit;
			}
			// Holds every word of every hit in hit order, one entry per occurrence.
			otMutableArray<otEPubWordLocation> returner = new otMutableArray<otEPubWordLocation>(determinedWordHits, maxExpectedWordsInHit);
			for (int i = 0; i < maxExpectedWordsInHit; i++)
			{
				hitLocations[i] = null;
				determinedWordHits[i] = null;
			}
			hitLocations = null;
			determinedWordHits = null;
			return returner;
		}
	}
}
