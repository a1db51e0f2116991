/*
 * Wraps a search result set with a hit limit and exposes its hit count, a check on whether that
 * count is usable, and the word hit arrays taken from the start or the end. CreateEmpty and the
 * parameterless constructor store no result set and a limit of 0.
 */
using core.talleVia.util;
using core.talleVia.exception;
using core.talleVia.file;
using core.talleVia.text;
using core.talleVia.prideDexs;
using core.sybeTor.location;
using core.sybeTor.library;
using core.sybeTor.search;

namespace core.sybeTor.annotations.annotationUpdate
{
	internal class otAnnotationUpdaterSearchResult : otObject
	{
		private int mMaxHits;
		private otSearchResultSet mSearchHits;
		
		private void convHelper()
		{
		} //convHelper
		
		public static otAnnotationUpdaterSearchResult CreateEmpty()
		{
			return new otAnnotationUpdaterSearchResult();
		}
		public otAnnotationUpdaterSearchResult(otSearchResultSet results, int maxHits)
		{
			if (results == null)
			{
				throw new otArgumentNullException("results");
			} //if
			mMaxHits = maxHits;
			mSearchHits = results;
		}
		public otAnnotationUpdaterSearchResult()
		{
			mMaxHits = 0;
			mSearchHits = null;
		}
		public virtual int GetCount()
		{
			return mSearchHits.GetNumHits();
		}
		public virtual bool HasReasonableSearchHits()
		{
			int numHits = mSearchHits.GetNumHits();
			// True only for 1 to mMaxHits - 1 hits: with a limit of 10, 9 hits pass but 0 or 10
			// fail, and a limit of 0 or 1 never passes.
			return ((numHits > 0) && (numHits < mMaxHits));
		}
		public virtual otArray<otEPubSearchResultLocation> CreateStartingWordHitsArray()
		{
			return mSearchHits.CreateWordHitsArrayForAnnotationUpdate(true);
		}
		public virtual otArray<otEPubSearchResultLocation> CreateEndingWordHitsArray()
		{
			return mSearchHits.CreateWordHitsArrayForAnnotationUpdate(false);
		}
	} //otAnnotationUpdaterSearchResult
}
