/*
 * Pairs an integer change-type code with the sync row it concerns; both are set in the constructor
 * and this class has no setters.
 */
using core.otData.sql;
using core.talleVia.prideDexs;

namespace core.otData.syncservice
{
	internal class otSyncChangeEvent : otObject
	{
		protected int mSyncChangeEventType;
		protected otSyncRow mSyncRow;

		private void convHelper()
		{
		}

		public otSyncChangeEvent(int syncChangeType, otSyncRow syncRow)
		{
			mSyncChangeEventType = syncChangeType;
			mSyncRow = syncRow;
		}

		public virtual int GetSyncChangeEventType()
		{
			return mSyncChangeEventType;
		}

		public virtual otSyncRow GetSyncRow()
		{
			return mSyncRow;
		}
	}
}
