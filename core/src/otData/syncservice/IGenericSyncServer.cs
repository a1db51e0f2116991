/*
 * The client side of a sync server exchange. Items are pushed one at a time with SyncItem, and
 * server status is queried with QueryServerForStatus. Updates are pulled with UpdateGetNextItem
 * between BeginUpdateRequest and EndUpdateRequest. Errors are read with GetLastError and reset
 * with ClearLastError.
 */
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.prideDexs;

namespace core.otData.syncservice
{
	internal interface IGenericSyncServer
	{
		otObject SyncItem (otSyncRow itemPayload, bool lastItem);

		bool QueryServerForStatus (long aboveCutoff, bool doNotLock);

		long GetNumUpdatesAvailable ();

		long GetMasterSequenceNumber ();

		bool BeginUpdateRequest (long seqNum);

		otObject UpdateGetNextItem ();

		bool EndUpdateRequest ();

		int GetLastError ();

		void ClearLastError ();

		int GetServerStatusMessage ();

		int GetMinProtocolVersion ();

		bool ReleaseDeviceLock ();

		/// <summary>
		/// Takes a table name and a starting version and returns an array of objects.
		/// </summary>
		otArray<otObject> GetTableSchemaAndOrMigrations (otString tableName, int fromVersion);

		otString GetManagedDataSetName ();

		void ClearLastCachedMasterSequenceNumber ();

		otString GetCustomerId ();
	}
}
