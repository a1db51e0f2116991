using core.talleVia.util;
using core.talleVia.api;
using core.talleVia.content;
using core.talleVia.database;
using core.talleVia.diag;
using core.talleVia.error;
using core.talleVia.exception;
using core.talleVia.file;
using core.talleVia.language;
using core.talleVia.text;
using core.talleVia.prideDexs;
using core.sybeTor.content;
using core.sybeTor.debug;
using core.sybeTor.events;
using core.sybeTor.format;
using core.sybeTor.location;
using core.sybeTor.underlines;
using core.sybeTor.custom;
using core.sybeTor.annotations.annotationFilter;
using core.sybeTor.bible;
using core.sybeTor.decipher;
using core.sybeTor.enhancedContent;
using core.sybeTor.highlighting;
using core.sybeTor.library;
using core.sybeTor.logging;
using core.sybeTor.productdata;
using core.sybeTor.search;
using core.sybeTor.utility;
using core.sybeTor.workspace;
using core.sybeTor.reader;
using core.sybeTor.selection;

namespace core.sybeTor.annotations.annotationUpdate
{
	/// <summary>
	/// Input for one annotation search: the text to look for, which end of a hit to use, and the
	/// source of the text.
	/// </summary>
	internal class otAnnotationUpdaterSearchParameter : prideDex
	{
		private string mSearchString;
		private bool mUseLocationAtEnd;
		private int mSource;
		
		private void convHelper()
		{
		} //convHelper
		
		public otAnnotationUpdaterSearchParameter(string searchString, bool useLocationAtEnd, int source)
		{
			// An empty search string passes these checks; only null is rejected.
			if (searchString == null)
			{
				throw new otArgumentNullException("searchString");
			} //if
			// A source of zero is rejected, so unlike a match, a parameter can never carry
			// SOURCE_NONE.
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
