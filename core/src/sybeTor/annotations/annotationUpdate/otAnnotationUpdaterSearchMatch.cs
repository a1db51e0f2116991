/*
 * Records one search hit found while updating an annotation: a word location, a match type and a
 * source code, fixed at construction with no setters. The constructor rejects a null location and
 * a match type of 0, and needs a nonzero source unless the match type is BCV snap.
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
	internal class otAnnotationUpdaterSearchMatch : otObject
	{
		internal const int MATCH_TYPE_BCV_SNAP = 1;
		internal const int MATCH_TYPE_ADVANCED_SEARCH = 2;
		internal const int MATCH_TYPE_SYSTEMATIC_SEARCH = 3;
		internal const int MATCH_TYPE_FULL_PHRASE = 4;
		internal const int RECOVERY_SOURCE_PHRASE = 2;
		internal const int SOURCE_CONTENT = 1;
		internal const int SOURCE_NONE = 0;
		private otEPubWordLocation mLocation;
		private int mType;
		private int mSource;
		
		private void convHelper()
		{
		} //convHelper
		
		public otAnnotationUpdaterSearchMatch(otEPubWordLocation location, int matchType, int source)
		{
			if (location == null)
			{
				throw new otArgumentNullException("location");
			} //if
			if (matchType == 0)
			{
				throw new otArgumentException("matchType", "Match type must be specified");
			} //if
			// For example, type 1 with source 0 is accepted, while type 2 with source 0 throws;
			// any nonzero source passes for every type.
			if (source == 0 && matchType != MATCH_TYPE_BCV_SNAP)
			{
				throw new otArgumentException("source", "Source must be specified when the match type is not BCV snap");
			} //if
			mLocation = otEPubWordLocation.CreateFromCopy(location);
			mType = matchType;
			mSource = source;
		}
		public virtual otEPubWordLocation GetLocation()
		{
			return mLocation;
		}
		public virtual int GetMatchType()
		{
			return mType;
		}
		public virtual int GetSource()
		{
			return mSource;
		}
	} //otAnnotationUpdaterSearchMatch
}
