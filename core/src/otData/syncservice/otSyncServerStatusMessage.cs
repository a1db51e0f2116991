/*
 * Carries one poll result from the sync server: overall status, last connection error, minimum
 * protocol version, the client push wait, and for each data set an update count and a master
 * sequence number. The per-set data lives in three arrays kept in step, so entry i of each array
 * refers to the same data set. Every add, replace or remove touches the matching index in all
 * three. The status service fills a new instance while parsing a server reply and hands it out in
 * a notification, where readers query it by name or by index.
 */
namespace core.otData.syncservice {
	using talleVia.prideDexs;
	using talleVia.util;
	using talleVia.types;

	class otSyncServerStatusMessage : otObject {
		protected int	mServerStatus;
		protected int	mLastError;
		protected int	mServerMinProtocolVersion;
		/// <summary>
		/// Index-aligned with the two arrays below. The setters append a new name only when
		/// GetIndexOfObject does not find it.
		/// </summary>
		protected otMutableArray<otObject>	mManagedDataSetNames;
		protected otMutableArray<otObject>	mManagedDataSetUpdateCounts;
		protected otMutableArray<otObject>	mManagedDataSetMasterSeqNums;
		/// <summary>
		/// The constructor does not set this, so it reads 0 until SetClientPushUpdateWait is
		/// called. The service stores milliseconds here.
		/// </summary>
		protected int		mClientPushUpdateWait;

		/// <summary>
		/// The server status of a poll whose data set update counts can be acted on: the server is
		/// online (12289).
		/// </summary>
		public static class ManagedDataStatus {
			public const int MANAGED_DATA_UPDATE_AVAILABLE = 12289;
		}

		public otSyncServerStatusMessage ()	{
			mServerStatus = 12303;
			mLastError = 0;
			mServerMinProtocolVersion = 0;
			mManagedDataSetNames = new otMutableArray<otObject>();
			mManagedDataSetUpdateCounts = new otMutableArray<otObject>();
			mManagedDataSetMasterSeqNums = new otMutableArray<otObject>();
		}
		public virtual void SetLastError(int lastError) {
			mLastError = lastError;
		}
		/// <summary>
		/// Removes the same index from all three arrays so they stay aligned. An unknown or null
		/// name does nothing.
		/// </summary>
		public virtual void RemoveManagedDataSetStatus(otString dataSetName) {
			if (dataSetName != null) {
				int index = mManagedDataSetNames.GetIndexOfObject(dataSetName);
				if (index != -1) {
					mManagedDataSetNames.RemoveAt(index);
					mManagedDataSetUpdateCounts.RemoveAt(index);
					mManagedDataSetMasterSeqNums.RemoveAt(index);
				}
			}
		}
		public virtual int GetLastError() {
			return mLastError;
		}
		public virtual void SetServerStatus(int serverStatus) {
			mServerStatus = serverStatus;
		}
		public virtual int GetServerStatus() {
			return mServerStatus;
		}
		public virtual void SetServerProtocol(int serverProtocol) {
			mServerMinProtocolVersion = serverProtocol;
		}
		public virtual int GetServerProtocol() {
			return mServerMinProtocolVersion;
		}
		/// <summary>
		/// Returns true only when a matching name has a stored count above 0. A missing name or a
		/// count of 0 gives false.
		/// </summary>
		public virtual bool DoesManagedDataSetHaveUpdates(otString dataSetName) {
			bool retVal = false;
			int total = mManagedDataSetNames.Length();
			int i;

			for (i=0;i<total;++i) {
				otString name = mManagedDataSetNames.GetAt(i) as otString;
				if (name != null && name.Equals((string)dataSetName,true)) {
					otInt64 count = mManagedDataSetUpdateCounts.GetAt(i) as otInt64;

					if (count != null && count.GetValue() > 0) {
						retVal = true;
						break;
					}
				}
			}
			return retVal;
		}
		/// <summary>
		/// For a known name, only the sequence number is replaced. For a new name, the name, a
		/// default otInt64 count and this sequence number are appended, so all three arrays stay
		/// the same length.
		/// </summary>
		public virtual void SetManagedDataSetMasterSeqNum(otString dataSetName,long masterSeqNum) {
			if (dataSetName != null) {
				int pos = mManagedDataSetNames.GetIndexOfObject(dataSetName);

				if (pos != -1) {
					otInt64 num = new otInt64(masterSeqNum);
	
					mManagedDataSetMasterSeqNums.ReplaceAt(num,pos);
					num = null;
				} else {
					otInt64 count = new otInt64();
					otInt64 num = new otInt64(masterSeqNum);
					otString name = otString.CreateString(dataSetName);
					
					mManagedDataSetNames.Append(name);
					mManagedDataSetUpdateCounts.Append(count);
					mManagedDataSetMasterSeqNums.Append(num);
					
					count = null;
					name = null;
					num = null;
				}
			}
		}
		/// <summary>
		/// Mirrors the sequence-number setter. For a new name, the sequence-number slot is filled
		/// with INVALID_SEQ_NUM.
		/// </summary>
		public virtual void SetManagedDataSetUpdateCount(otString dataSetName,long updateCount) {
			if (dataSetName != null) {
				int pos = mManagedDataSetNames.GetIndexOfObject(dataSetName);
				if (pos != -1) {
					otInt64 count = new otInt64(updateCount);
					
					mManagedDataSetUpdateCounts.ReplaceAt(count,pos);
					count = null;
				} else {
					otInt64 count = new otInt64(updateCount);
					otInt64 seqNum = new otInt64(otSQLStatements.INVALID_SEQ_NUM);
					otString name = otString.CreateString(dataSetName);
					
					mManagedDataSetNames.Append(name);
					mManagedDataSetUpdateCounts.Append(count);
					mManagedDataSetMasterSeqNums.Append(seqNum);
					count = null;
					name = null;
					seqNum = null;
				}
			}
		}
		public virtual int ManagedDataSetCount() {
			return mManagedDataSetNames.Length();
		}
		public virtual otString ManagedDataSetNameAt(int index) {
			otString name = null;

			if (index < mManagedDataSetNames.Length()) {
				name = mManagedDataSetNames.GetAt(index) as otString;
			}
			return name;
		}
		public virtual void SetClientPushUpdateWait(int waitTime) {
			mClientPushUpdateWait = waitTime;
		}
		public virtual int GetClientPushUpdateWait() {
			return mClientPushUpdateWait;
		}
		/// <summary>
		/// Returns 0 for an index past the end or for a slot that does not hold an otInt64, so 0
		/// does not distinguish a missing entry from a zero count.
		/// </summary>
		public virtual long ManagedDataSetUpdateCountAt(int index) {
			long retVal = 0;
			if (index < mManagedDataSetNames.Length()) {
				otInt64 count = mManagedDataSetUpdateCounts.GetAt(index) as otInt64;
				if (count != null) {
					retVal = count.GetValue();
				}
			}
			return retVal;
		}
	};
}
