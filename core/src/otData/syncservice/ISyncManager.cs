/*
 * Top-level sync control. It covers initialization and background syncing of managed data, with
 * flags for one-time and user-initiated runs. It also pauses and resumes syncing, lists the
 * registered data sets, and answers asynchronous status queries for timestamp, error, success,
 * message and progress.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using core.otData.managedData;
using core.talleVia.prideDexs.windows;

namespace core.otData.syncservice
{
	public interface ISyncManager : IObject
	{
		bool SyncInProgress ();

		void SyncAllManagedDataInBackgroundThread (bool oneTime, bool userInitiated);

		void InitSyncManager ();

		/// <summary>
		/// allowFlush and a millisecond timeout together govern flushing while pausing.
		/// </summary>
		Task PauseAsync (bool allowFlush, int millisecondTimeoutForFlush);

		/// <summary>
		/// dropQueued controls whether queued work is kept on resume.
		/// </summary>
		Task ResumeAsync (bool dropQueued);

		IList<IManagedDataManager> GetRegisteredSyncableDataSets ();

		/// <summary>
		/// Each status query takes excludeLibrary, which defaults to false when omitted.
		/// </summary>
		Task<long> GetLastSyncTimestampAsync (bool excludeLibrary = false);

		Task<int> GetLastErrorCodeAsync (bool excludeLibrary = false);

		Task<bool> WasLastSyncSuccessfulAsync (bool excludeLibrary = false);

		Task<double> GetSyncPercentDoneAsync ();

		Task<string> GetLastSyncMessageAsync (bool excludeLibrary = false);

		Task<string> GetLastErrorStringAsync (bool excludeLibrary = false);
	}
}
