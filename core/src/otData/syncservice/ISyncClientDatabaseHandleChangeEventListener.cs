/*
 * Notified of a coming change and of a completed change to the sync client's database handle.
 */
namespace core.otData.syncservice
{
	internal interface ISyncClientDatabaseHandleChangeEventListener
	{
		void SyncClientDatabaseHandleChanged ();

		void SyncClientDatabaseHandleWillChange ();
	}
}
