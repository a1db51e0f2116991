/*
 * Holds one search to run during annotation update: the text, a flag for whether to use the
 * location at the end, and a source code, with no setters afterwards.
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
	internal class otAnnotationUpdaterSearchParameter : otObject
	{
		private string mSearchString;
		private bool mUseLocationAtEnd;
		private int mSource;
		
		private void convHelper()
		{
		} //convHelper
		
		public otAnnotationUpdaterSearchParameter(string searchString, bool useLocationAtEnd, int source)
		{
			// Only null is checked for the text and only 0 for the source, so any other source
			// value passes.
			if (searchString == null)
			{
				throw new otArgumentNullException("searchString");
			} //if
			if (source == 0)
			{
				throw new otArgumentException("source", "Source must be specified");
			} //if
			mSearchString = searchString;
			mUseLocationAtEnd = useLocationAtEnd;
			mSource = source;
		}
		public virtual string GetSearchString()
		{
			return mSearchString;
		}
		public virtual bool UseLocationAtEnd()
		{
			return mUseLocationAtEnd;
		}
		public virtual int GetSource()
		{
			return mSource;
		}
	} //otAnnotationUpdaterSearchParameter
}
