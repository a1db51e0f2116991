using core.talleVia.types;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.device;

namespace core.otData.syncservice
{
	/// <summary>
	/// Sync event whose timestamps are unique and increasing among events created in the same
	/// millisecond.
	/// </summary>
	internal class otSyncEvent : otObject
	{
		/// <summary>
		/// Shared across all instances and guarded by mLock so concurrent constructors see one
		/// sequence.
		/// </summary>
		internal static long mLastEventTimeStamp = 0;
		internal static otThreadMutex mLock = new otThreadMutex();
		
		protected long mEventCode;
		protected bool mEventIsError;
		protected otString mEventMessage;
		protected long mEventTimeStamp;
		
		private void convHelper() 
		{
		}
		
		public otSyncEvent(long code, bool isError, otString message)
		{
			mEventCode = code;
			mEventIsError = isError;
			mEventMessage = message;
			mEventTimeStamp = otDevice.Instance().GetUTCTimeInMilliseconds();
			lock (mLock)
			{
				// Two events in the same millisecond get distinct stamps: if the last was 1000 and
				// the clock again reads 1000, this one becomes 1001. Any reading at or below the
				// last stamp is bumped past it, so stamps stay unique and increasing.
				if (mLastEventTimeStamp >= mEventTimeStamp)
				{
					mEventTimeStamp = mLastEventTimeStamp + 1;
				}
				mLastEventTimeStamp = mEventTimeStamp;
			}
		}
		
		public virtual long GetEventCode()
		{
			return mEventCode;
		}
		
		public virtual bool IsError()
		{
			return mEventIsError;
		}
		
		public virtual otString GetEventMessage()
		{
			return mEventMessage;
		}
		
		public virtual long GetEventTimeStamp()
		{
			return mEventTimeStamp;
		}
	}
}
