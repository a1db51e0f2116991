/*
 * Orders annotation update search matches so the preferred one sorts first: by source, then by
 * distance from a reference location, then by match type.
 */
using core.talleVia.util;
using core.talleVia.file;
using core.talleVia.text;
using core.talleVia.prideDexs;
using core.sybeTor.location;
using core.sybeTor.library;
using core.sybeTor.search;

namespace core.sybeTor.annotations.annotationUpdate
{
	internal class otAnnotationUpdaterSearchMatchComparator : otObject, IObjectComparator<otAnnotationUpdaterSearchMatch>
	{
        private otEPubWordLocation mReferenceLocation;
		private bool mSortMatchTypeDescending;
		
		private void convHelper()
		{
		} //convHelper
		
		public otAnnotationUpdaterSearchMatchComparator(otEPubWordLocation referenceLocation, bool sortMatchTypeDescending)
		{
			mReferenceLocation = referenceLocation;
			mSortMatchTypeDescending = sortMatchTypeDescending;
		}
		public virtual int Compare(otAnnotationUpdaterSearchMatch first, otAnnotationUpdaterSearchMatch second)
		{
			int result = +1;
			// A higher source sorts first: sources 2 and 1 give 1 - 2 = -1, so the first match
			// sorts ahead.
			result = second.GetSource() - first.GetSource();
			// A null reference location skips the distance step and leaves ties to the match type.
			if (result == 0 && mReferenceLocation != null)
			{
				long firstSpan = otEPubWordLocation.GetWordSpan(mReferenceLocation, first.GetLocation());
				long secondSpan = otEPubWordLocation.GetWordSpan(mReferenceLocation, second.GetLocation());
				// Spans are compared by absolute size, smaller first; -3 against 3 tie on size and
				// the negative one sorts first, while 2 against -5 gives -1.
				if (firstSpan != secondSpan)
				{
					long firstSpanAbs = firstSpan;
					long secondSpanAbs = secondSpan;
					if (firstSpanAbs < 0)
					{
						firstSpanAbs *= -1;
					} //if
					if (secondSpanAbs < 0)
					{
						secondSpanAbs *= -1;
					} //if
					if (firstSpanAbs == secondSpanAbs)
					{
						if (firstSpan < 0)
						{
							result = -1;
						}
						else
						{
							result = +1;
						} //if
					}
					else
					{
						result = (firstSpanAbs - secondSpanAbs) > 0 ? +1 : -1;
					} //if
				} //if
			} //if
			// When the flag is true the lower match type sorts first (1 against 4 gives -3);
			// otherwise the higher one does.
			if (result == 0)
			{
				if (mSortMatchTypeDescending)
				{
					result = first.GetMatchType() - second.GetMatchType();
				}
				else
				{
					result = second.GetMatchType() - first.GetMatchType();
				} //if
			} //if
			return result;
		}
	} //otAnnotationUpdaterSearchMatchComparator
}
