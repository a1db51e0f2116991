using System;
using core.sybeTor.annotations;
using core.sybeTor.location;
using core.sybeTor.util;
using core.talleVia.exception;
using core.talleVia.math;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;

namespace core.sybeTor.annotations.annotationUpdate
{
	/// <summary>
	/// Gathers candidate start and end word locations for one annotation, then chooses the pair
	/// that best fits the annotation's expected word count and its recorded verse range.
	/// </summary>
	internal class otAnnotationUpdaterLocation : otObject
	{
		private otAnnotation mAnnotation;

		/// <summary>
		/// Zero means the length is unknown, and length is then ignored when scoring.
		/// </summary>
		private int mExpectedWordSpan;


		/// <summary>
		/// Deprecated value. If set, this value is modeled as much more restrictive 
		/// than scriptureRange because some annotations are forced to chapter start.
		/// Eventually this should all be folded into scriptureRange.
		/// </summary>
		private otVerseLocation mOriginalStartingBCVLocation;

		/// <summary>
		/// Deprecated value. If set, this value is modeled as much more restrictive 
		/// than scriptureRange because some annotations are forced to chapter end.
		/// Eventually this should all be folded into scriptureRange. </summary>
		private otVerseLocation mOriginalEndingBCVLocation;

		/// <summary>
		/// The scriptureRange matching the original BCVStart location / BCVEnd </summary>
		private otLocationRange mCloseBCVRange;

		/// <summary>
		/// The location where this annotation was originally made. </summary>
		private otEPubWordLocation mReferenceStartingLocation;

		/// <summary>
		/// whether or not we are currently looking to fit our next word
		/// match as the start location or end location. </summary>
		/// <br> nonnull </br>
		private bool mFindStartingLocation;

		/// <summary>
		/// Matches that could be the starting location </summary>
		/// <br> nonnull </br>
		private otMutableArray<otAnnotationUpdaterSearchMatch> mPotentialStartingMatches;

		/// <summary>
		/// matches that could be the ending location </summary>
		/// <br> nonnull </br>
		private otMutableArray<otAnnotationUpdaterSearchMatch> mPotentialEndingMatches;

		private void convHelper()
		{
		}

		/// <summary>
		/// Constructor. </summary>
		/// <param name="annotation"> Annotation that we are trying to trim. </param>
		/// <param name="productId"> id of the product this annotation is in. </param>
		/// <exception cref="otArgumentNullException"> if annotation is null. </exception>
		/// <exception cref="otArgumentException"> if productId is 0 or negative </exception>
		public otAnnotationUpdaterLocation(otAnnotation annotation, long productId)
		{
			// Both checks run before any field is set, so an invalid call never leaves a
			// half-built object.
			if (annotation == null)
			{
				throw new otArgumentNullException("annotation");
			}

			if (productId <= 0)
			{
				throw new otArgumentException("productId","Product id must be positive");
			}

			mAnnotation = annotation;
			//some rough knowledge of how far to go.  if the user
			//selects more than this (or less), we throw out a search result
			mExpectedWordSpan = 0;
			mCloseBCVRange = null;
			mFindStartingLocation = true;

			mPotentialStartingMatches = new otMutableArray<otAnnotationUpdaterSearchMatch>();
			mPotentialEndingMatches = new otMutableArray<otAnnotationUpdaterSearchMatch>();

			mOriginalStartingBCVLocation = null;
			mOriginalEndingBCVLocation = null;
			mReferenceStartingLocation = null;

			/*
			 * Figure out the number of words this annotation should cover from its content
			 */
			if (annotation.GetAnnotationTypeId() != 1)
			{

				otString AnnotationContent = annotation.GetContent();
				if (AnnotationContent != null && AnnotationContent.Length() > 0)
				{

					otArray<otString> BrokenString = otLinguisticTagger.BreakStringIntoWords(AnnotationContent);

					if (BrokenString != null)
					{
						mExpectedWordSpan = BrokenString.Length();
					}
				}
			}

			// Also covers content that is empty or that produces no words.
			if (mExpectedWordSpan <= 0)
			{
				mExpectedWordSpan = (int)annotation.Get_DeprecatedTotalWordSpan();
			}


			//build a scripture range for our verse range
			if (annotation.Get_DeprecatedBookBegin() > 0)
			{

				otVerseLocation BCVLocationBegin = new otVerseLocation(productId, (int)annotation.Get_DeprecatedBookBegin(), (int)annotation.Get_DeprecatedChapterBegin(), (int)annotation.Get_DeprecatedVerseBegin(),annotation.Get_DeprecatedVersification());
				// A copy of the starting verse is kept before BCVLocationBegin is moved by the
				// loop below.
				mOriginalStartingBCVLocation = BCVLocationBegin.CreateVerseLocation();

				new otAutoReleasePool();

				//Getting to the bottom can make this process very slow, so cutting off
				//at just a few verses off in this case is okay.
				for (bool succeeded = BCVLocationBegin.PrevLocation(); succeeded && BCVLocationBegin.IsSpecialChapterMapping(); succeeded = BCVLocationBegin.PrevLocation())
				{
				}

				otVerseLocation BCVLocationEnd = null;

				if (annotation.Get_DeprecatedBookEnd() > 0)
				{
					BCVLocationEnd = new otVerseLocation(productId,(int) annotation.Get_DeprecatedBookEnd(), (int)annotation.Get_DeprecatedChapterEnd(), (int)annotation.Get_DeprecatedVerseEnd(), annotation.Get_DeprecatedVersification());
					mOriginalEndingBCVLocation = BCVLocationEnd.CreateVerseLocation();

					new otAutoReleasePool();

					//Getting to the bottom can make this process very slow, so cutting off
					//at just a few verses off in this case is okay.
					for (bool succeeded = BCVLocationEnd.NextLocation(); succeeded && BCVLocationEnd.IsSpecialChapterMapping(); succeeded = BCVLocationEnd.NextLocation())
					{
					}
				}

				// When no end was recorded, BCVLocationEnd is null and the range is built with a
				// null end.
				mCloseBCVRange = new otLocationRange(BCVLocationBegin, BCVLocationEnd);

				BCVLocationBegin = null;
				BCVLocationEnd = null;
			}
			//90% sure that we only use the title..which is now deprecated...if we only support it at all anymore.
			else if ((annotation.GetAnnotationTypeId() != 1) && (annotation.GetTitle() != null))
			{
				//try to find the location from title

				otVerseLocation TempBCVLoc = new otVerseLocation();
				// Only a title that parses to a book, chapter and verse all above zero is used, as
				// a single-verse range.
				if ((TempBCVLoc.Parse(annotation.GetTitle().ToOTMutableString(),true,true)) && (TempBCVLoc.GetBook() > 0) && (TempBCVLoc.GetChapter() > 0) && (TempBCVLoc.GetVerse() > 0))
				{
					mCloseBCVRange = new otLocationRange(TempBCVLoc, TempBCVLoc);
				}

				TempBCVLoc = null;
			}

			// The recorded start verse takes priority over the range start as the reference point
			// for sorting start matches.
			if (mOriginalStartingBCVLocation != null)
			{
				mReferenceStartingLocation = mOriginalStartingBCVLocation.CreateWordLocation();
			}
			else if(mCloseBCVRange != null)
			{
				otDocumentLocation DescriptiveBCVLocation = mCloseBCVRange.GetStartLocation();
				DescriptiveBCVLocation.SetProductId(productId);
				mReferenceStartingLocation = DescriptiveBCVLocation.CreateWordLocation();
				if (mReferenceStartingLocation != null)
				{
					otVerseLocation VerseLocation = DescriptiveBCVLocation.CreateVerseLocation();
					mReferenceStartingLocation.SetVerseLocation(VerseLocation);
					VerseLocation = null;
				}
			}

			if (mReferenceStartingLocation != null)
			{
				// A product id of 0 means none is set, so the constructor's productId is applied.
				if (mReferenceStartingLocation.GetProductId() == 0)
				{
					mReferenceStartingLocation.SetProductId(productId);
				}
			}

		}

		/// <summary>
		/// Signal the end of starting location matches and provide the updater
		/// ending matches to sort through. </summary>
		public virtual void StartSearchForEnd()
		{
			mFindStartingLocation = false;
		}

		/// <summary>
		/// GetOriginalStartingBCV
		/// </summary>
		/// <returns>may be null </returns>
		public virtual otVerseLocation GetOriginalStartingBCV()
		{
			return mOriginalStartingBCVLocation;
		}

		/// <summary>
		/// GetOriginalEndingBCV
		/// </summary>
		/// <returns>may be null </returns>
		public virtual otVerseLocation GetOriginalEndingBCV()
		{
			return mOriginalEndingBCVLocation;
		}

		/// <summary>
		/// True if we have a point to start searching.  
		/// </summary>
		public virtual bool HasStartingMatch()
		{
			return mPotentialStartingMatches.Length() > 0;
		}

		/// <summary>
		/// True if we have a point to search after starting search
		/// </summary>
		public virtual bool HasEndingMatch()
		{
			return mPotentialEndingMatches.Length() > 0;
		}

		/// <summary>
		/// Return the location where the default location should be placed,
		/// if there is no anchored location.  Right now we rely on this information
		/// to see if our historical data tells us who the most likely product is. </summary>
		/// <returns> this should be null or nonnull. </returns>
		public virtual otEPubWordLocation GetReferenceStartingLocation()
		{
			return mReferenceStartingLocation;
		}

		/// <summary>
		/// Processes a search result for a start (or endy if in end mode) </summary>
		/// <param name="searchResult"> whether we found anything reasonable </param>
		/// <exception cref="otArgumentNullException"> if searchResult is null.
		/// </exception>
		public virtual bool ProcessSearchResult(otAnnotationUpdaterSearchResult searchResult, otAnnotationUpdaterSearchParameter searchParameter, int matchType)
		{

			new otAutoReleasePool();

			if (searchResult == null)
			{
				throw new otArgumentNullException("searchResult");
			}

			if (!searchResult.HasReasonableSearchHits())
			{
				return false;
			}

			bool anyMatches = false;

			// The search parameter decides whether the end or the start of each hit counts as its
			// location.
			otArray<otEPubSearchResultLocation> searchResults = searchParameter.UseLocationAtEnd() ? searchResult
				.CreateEndingWordHitsArray() : searchResult.CreateStartingWordHitsArray();

			for (int i = 0; i < searchResults.Length(); ++i)
			{

				new otAutoReleasePool();

				otEPubSearchResultLocation ELSR = searchResults.GetAt(i);

				otEPubWordLocation EPL = ELSR.CreateWordLocation();

				if (EPL != null)
				{
					otAnnotationUpdaterSearchMatch SM = new otAnnotationUpdaterSearchMatch(EPL, matchType, searchParameter.GetSource());
					EPL = null;

					// In start mode every hit is kept without further checks.
					if (mFindStartingLocation)
					{
						mPotentialStartingMatches.Append(SM);
						anyMatches = true;
					}
					else
					{
						//get the start location
						for (int j = 0; j < mPotentialStartingMatches.Length(); ++j)
						{

							bool breakCount = false;

							if (mPotentialStartingMatches.GetAt(j).GetLocation().CompareToObject(ELSR) <= 0)
							{
								mPotentialEndingMatches.Append(SM);
								anyMatches = true;
								breakCount = true;
							}

							if (breakCount)
							{
								// Stops at the first qualifying start, so each end hit is appended
								// at most once.
								break;
							}
						}
					}

					SM = null;
				}
			}
			searchResults = null;

			return anyMatches;
		}

		/// <summary>
		/// We know snap our location to a verse offset
		/// </summary>
		public virtual void SnapToBCV(otVerseLocation verseLocation, bool startLocation)
		{

			// If the verse has no word location, nothing is added.
			otEPubWordLocation loc = verseLocation.CreateWordLocation();
			if (loc == null)
			{
				return;
			}

			loc.SetVerseLocation(verseLocation);
			// A snapped verse counts as a BCV snap match from no search source.
			otAnnotationUpdaterSearchMatch match = new otAnnotationUpdaterSearchMatch(loc, otAnnotationUpdaterSearchMatch.MATCH_TYPE_BCV_SNAP, otAnnotationUpdaterSearchMatch.SOURCE_NONE);

			if (startLocation)
			{
				mPotentialStartingMatches.Append(match);
			}
			else
			{
				mPotentialEndingMatches.Append(match);
			}

			match = null;
			loc = null;
		}


		/// <summary>
		/// Return the range from the updater
		/// </summary>
		/// <returns> the range. </returns>
		public virtual otLocationRange GetLocationRange()
		{
			otEPubWordLocation bestStartLocation = null;
			otEPubWordLocation bestEndLocation = null;

			// No start candidate means no range can be formed.
			if (mPotentialStartingMatches.Length() == 0)
			{
				return null;
			}

			otArray<otAnnotationUpdaterSearchMatch> startLocations = getOrderedStartLocations();

			if (otAnnotationUpdater.DeprecatedLocationIsValidSingleWordLocation(mAnnotation))
			{
				// A single-word annotation uses the best-ranked start as both ends, so end
				// candidates are not consulted.
				bestEndLocation = bestStartLocation = startLocations.GetAt(0).GetLocation();
			}
			else
			{
				otArray<otAnnotationUpdaterSearchMatch> endLocations = getOrderedEndLocations();

				// Tries every start/end pair with the start strictly before the end, O(starts x
				// ends); with no end candidates the result is null.
				for (int i = 0; i < startLocations.Length(); ++i)
				{
					otEPubWordLocation potentialStartLocation = startLocations.GetAt(i).GetLocation();

					for (int j = 0; j < endLocations.Length(); ++j)
					{

						otEPubWordLocation potentialEndLocation = endLocations.GetAt(j).GetLocation();

						if (potentialStartLocation.IsBefore(potentialEndLocation))
						{
							if (isBetterMatch(bestStartLocation, bestEndLocation, potentialStartLocation, potentialEndLocation))
							{
								bestStartLocation = potentialStartLocation;
								bestEndLocation = potentialEndLocation;
							}
						}											
					}
				}
			}

			if ((bestStartLocation != null) && (bestEndLocation != null))
			{
				//if our end point is inside a block and takes only one word, set it
				//to beginning of that word
				if (bestEndLocation.GetWordCountInBlock() == 0)
				{
					bestEndLocation.GoBackOneWord();
				}
				else if (bestEndLocation.GetVerseLocation() != null)
				{
					otVerseLocation e1 = bestEndLocation.GetVerseLocation();

					otEPubWordLocation newLocation = otEPubWordLocation.CreateFromCopy(bestEndLocation);

					//prefer moving to a new verse if it makes sense irrespective of characters
					if (newLocation.GoBackOneWord())
					{
						otVerseLocation e2 = newLocation.GetVerseLocation();

						if (bestStartLocation.IsBefore(newLocation))
						{
							// One word back already lands in a different verse, so the end is
							// moved there so the range does not reach into the next verse.
							if (!e1.IsEqual(e2))
							{
								bestEndLocation.GoBackOneWord();
							}
							//go back an extra word to see if that makes for a better match.
							else if (newLocation.GoBackOneWord())
							{
								e2 = newLocation.GetVerseLocation();

								if ((bestStartLocation.IsBefore(newLocation)) && (!e1.IsEqual(e2)))
								{
									bestEndLocation = newLocation;
								}
							}
						}
					}

					newLocation = null;
				}

				return new otLocationRange(bestStartLocation, bestEndLocation);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Determines whether or not the currentStart and currentEnd should be
		/// updated based on comparing it to the other potential locations provided.
		/// 
		/// Definitions for comparing pairs above may use word size, scripture range, or
		/// other information.
		/// </summary>
		/// <param name="currentStart"> the current start.  Nothing is acceptable as being better than this. </param>
		/// <param name="currentEnd"> the current end.  Nothing is acceptable as being better than this. </param>
		/// <param name="start"> the word matching our search criteria as the starting word </param>
		/// <param name="end"> the word matching our search criteria as the ending word </param>
		/// <exception cref="otArgumentNullException"> if some parameters are null </exception>
		/// <returns> bool stating whether or not (start, end) should be saved instead of (currentStart, currentEnd) </returns>
		public virtual bool isBetterMatch(otEPubWordLocation currentStart, otEPubWordLocation currentEnd, otEPubWordLocation start, otEPubWordLocation end)
		{

			if (start == null)
			{
				throw new otArgumentNullException("start");
			}

			if (end == null)
			{
				throw new otArgumentNullException("end");
			}

			// With no current pair, any candidate pair wins.
			if (currentStart == null || currentEnd == null)
			{
				return true;
			}

			//word spans longer than this threshold count against a match
			int closeToWordSpanThreshold = 2000;

			// Each side collects points, and the candidate replaces the current pair only with
			// strictly more points, so on a tie the current pair stays.
			int currentHeurisitic = 0;
			int startHeurisitic = 0;

			if (mExpectedWordSpan > 0)
			{
				//affect the numbers based on how well we are matching scripture at this point
				long currentWordSpan = otEPubWordLocation.GetWordSpan(currentStart, currentEnd);
				long wordSpan = otEPubWordLocation.GetWordSpan(start, end);

				// Closer to the expected length scores for the candidate, otherwise for the
				// current pair. A tie in distance falls through to the next check, which gives the
				// candidate a point, so the result is 1 to 1. Example: expected 10, current span
				// 12, candidate span 8: both are 2 off, so the score is 1 to 1.
				if (Math.Abs(wordSpan - mExpectedWordSpan) < Math.Abs(currentWordSpan - mExpectedWordSpan))
				{
					++startHeurisitic;
				}
				else
				{
					++currentHeurisitic;
				}

				if (Math.Abs(wordSpan - mExpectedWordSpan) == Math.Abs(currentWordSpan - mExpectedWordSpan))
				{
					++startHeurisitic;
				}

				// A span over 2000 words costs a point whatever its closeness.
				if (currentWordSpan > closeToWordSpanThreshold)
				{
					--currentHeurisitic;
				}

				if (wordSpan > closeToWordSpanThreshold)
				{
					--startHeurisitic;
				}
			}

			// Each end that falls inside the recorded verse range earns one point, up to 2 per
			// pair.
			if (mCloseBCVRange != null)
			{

				//affect the numbers based on how close the location is to the scripture range we're looking for
				otVerseLocation currentStartBCV = currentStart.CreateVerseLocation();
				if (currentStartBCV != null)
				{
					if (mCloseBCVRange.IsInRange(currentStartBCV))
					{
						++currentHeurisitic;
					}
				}
				currentStartBCV = null;

				otVerseLocation currentEndBCV = currentEnd.CreateVerseLocation();
				if (currentEndBCV != null)
				{
					if (mCloseBCVRange.IsInRange(currentEndBCV))
					{
						++currentHeurisitic;
					}
				}
				currentEndBCV = null;

				otVerseLocation startBCV = start.CreateVerseLocation();
				if (startBCV != null)
				{
					if (mCloseBCVRange.IsInRange(startBCV))
					{
						++startHeurisitic;
					}
				}
				startBCV = null;

				otVerseLocation endBCV = end.CreateVerseLocation();
				if (endBCV != null)
				{
					if (mCloseBCVRange.IsInRange(endBCV))
					{
						++startHeurisitic;
					}
				}
				endBCV = null;
			}

			// An exact book, chapter and verse match to the recorded start earns a further point,
			// and likewise for the end below.
			if (mOriginalStartingBCVLocation != null)
			{
				otVerseLocation currentStartVerseLocation = currentStart.CreateVerseLocation();
				if ((currentStartVerseLocation != null) && (isExactVerseMatch(currentStartVerseLocation, mOriginalStartingBCVLocation)))
				{
					++currentHeurisitic;
				}

				currentStartVerseLocation = null;

				otVerseLocation startVerseLocation = start.CreateVerseLocation();
				if ((startVerseLocation != null) && (isExactVerseMatch(startVerseLocation, mOriginalStartingBCVLocation)))
				{
					++startHeurisitic;
				}

				startVerseLocation = null;
			}

			if (mOriginalEndingBCVLocation != null)
			{
				otVerseLocation currentEndVerseLocation = currentEnd.CreateVerseLocation();
				if ((currentEndVerseLocation != null) && (isExactVerseMatch(currentEndVerseLocation, mOriginalEndingBCVLocation)))
				{
					++currentHeurisitic;
				}

				currentEndVerseLocation = null;

				otVerseLocation endVerseLocation = end.CreateVerseLocation();
				if ((endVerseLocation != null) && (isExactVerseMatch(endVerseLocation, mOriginalEndingBCVLocation)))
				{
					++startHeurisitic;
				}

				endVerseLocation = null;
			}

			//just a silly little way of adding some primitive prioritization. 
			//may need to be replaced if we prioritize paragraph span over wordspan
			//compared to scripture


			if (startHeurisitic > currentHeurisitic)
			{
				return true;
			}

			return false;

		}

		/// <summary>
		/// Returns the ordered list of end locations we use for updating annotation
		/// </summary>
		private otArray<otAnnotationUpdaterSearchMatch> getOrderedEndLocations()
		{
			// End candidates are sorted without a reference location; start candidates are sorted
			// against mReferenceStartingLocation.
			otAnnotationUpdaterSearchMatchComparator comp = new otAnnotationUpdaterSearchMatchComparator(null, false);

			// Sorts the stored array in place and returns it, so the candidate order stays changed
			// after this call.
			mPotentialEndingMatches.SortWith(comp);

			comp = null;

			return mPotentialEndingMatches;

		}

		/// <summary>
		/// similar to getOrderedEndLocations
		/// </summary>
		private otArray<otAnnotationUpdaterSearchMatch> getOrderedStartLocations()
		{

			otAnnotationUpdaterSearchMatchComparator comp = new otAnnotationUpdaterSearchMatchComparator(mReferenceStartingLocation, true);

			mPotentialStartingMatches.SortWith(comp);

			comp = null;

			return mPotentialStartingMatches;

		}

		/// <summary>
		/// Returns whether a potential verse location exactly matches an original verse location.
		/// </summary>
		/// <param name="potentialLocation"> the location we are considering for its scripture match </param>
		/// <param name="originalLocation"> gold standard.  used to determine if the potential location matches this location </param>
		/// <returns> bool stating if it matches exactly or not. </returns>
		/// <exception cref="otArgumentNullException"> if potentialLocation is null </exception>
		private static bool isExactVerseMatch(otVerseLocation potentialLocation, otVerseLocation originalLocation)
		{

			if (potentialLocation == null)
			{
				throw new otArgumentNullException("potentialLocation");
			}

			// A null original counts as a match; otherwise book, chapter and verse must all be
			// equal.
			return originalLocation == null || potentialLocation.GetBook() == originalLocation.GetBook() && potentialLocation.GetChapter() == originalLocation.GetChapter() && potentialLocation.GetVerse() == originalLocation.GetVerse();
		}

	}

}
