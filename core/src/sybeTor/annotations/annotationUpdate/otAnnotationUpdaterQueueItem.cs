/*
 * Describes one queued update request as a type and an id, both held as longs that the setters can
 * change after construction. IsEqual counts two items as equal only when both values match.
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
	internal class otAnnotationUpdaterQueueItem : otObject
	{
		internal static int SCAN_TYPE_ALL = 0;
		internal static int SCAN_TYPE_PRODUCT = 1;
		internal static int SCAN_TYPE_ANNOTATION = 2;
		/// <summary>
		/// Used as an id, -1 stands for every item of the chosen type instead of one id; the other
		/// three values are types.
		/// </summary>
		internal static int SCAN_EVERYTHING_OF_TYPE = -1;
		private long mRequestId;
		private long mRequestType;
		
		private void convHelper()
		{
		} //convHelper
		
		public otAnnotationUpdaterQueueItem()
		{
			// The default item stores SCAN_TYPE_ALL (0) as its type and SCAN_EVERYTHING_OF_TYPE (-1)
			// as its id, so it asks for every item of every type.
			mRequestType = SCAN_TYPE_ALL;
			mRequestId = SCAN_EVERYTHING_OF_TYPE;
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
		public override bool IsEqual(otObject _object)
		{
			bool bIsEqual = false;
			// The as-cast gives null for a null argument or an object of another class, and either
			// case leaves the result false.
			otAnnotationUpdaterQueueItem otherObj = _object as otAnnotationUpdaterQueueItem;
			if (otherObj != null)
			{
				bIsEqual = otherObj.mRequestType == mRequestType && otherObj.mRequestId == mRequestId;
			}
			return bIsEqual;
		}
	} //otAnnotationUpdaterQueueItem
}
