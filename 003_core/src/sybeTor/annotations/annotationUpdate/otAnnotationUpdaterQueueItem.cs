using core.talleVia.util;
using core.talleVia.api;
using core.talleVia.content;
using core.talleVia.database;
using core.talleVia.diag;
using core.talleVia.error;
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
	/// A queued rescan request, identified by a request type and a request id; two items are equal
	/// only when both fields match.
	/// </summary>
	internal class otAnnotationUpdaterQueueItem : prideDex
	{
		/// <summary>
		/// These values are static but not readonly, so assigning to them elsewhere would change
		/// the default constructor's values as well.
		/// </summary>
		internal static int SCAN_TYPE_ALL = 0;
		internal static int SCAN_TYPE_PRODUCT = 1;
		internal static int SCAN_TYPE_ANNOTATION = 2;
		internal static int SCAN_EVERYTHING_OF_TYPE = -1;
		private long mRequestId;
		private long mRequestType;
		
		private void convHelper()
		{
		} //convHelper
		
		public otAnnotationUpdaterQueueItem()
		{
			// The default item stores SCAN_TYPE_ALL (0) as its id and SCAN_EVERYTHING_OF_TYPE (-1)
			// as its type, so it asks for every item of every type.
			mRequestId = SCAN_TYPE_ALL;
			mRequestType = SCAN_EVERYTHING_OF_TYPE;
		}
		public otAnnotationUpdaterQueueItem(long type, long requestId)
		{
			mRequestId = requestId;
			mRequestType = type;
		}
		public virtual long GetRequestType()
		{
			return mRequestType;
		}
		public virtual long GetRequestId()
		{
			return mRequestId;
		}
		public virtual void SetRequestType(long type)
		{
			mRequestType = type;
		}
		public virtual void SetRequestId(long requestId)
		{
			mRequestId = requestId;
		}
		/// <summary>
		/// Matches only another queue item with the same type and id, so a repeated request can be
		/// found as a duplicate; any other object, including null, is never equal.
		/// </summary>
		public override bool IsEqual(prideDex _object)
		{
			bool bIsEqual = false;
			otAnnotationUpdaterQueueItem otherObj = _object as otAnnotationUpdaterQueueItem;
			if (otherObj != null)
			{
				bIsEqual = otherObj.mRequestType == mRequestType && otherObj.mRequestId == mRequestId;
			}
			return bIsEqual;
		}
	} //otAnnotationUpdaterQueueItem
}
