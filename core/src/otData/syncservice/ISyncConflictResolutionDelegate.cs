/*
 * For a conflict, returns whether the incoming sync row should replace the local row.
 */
namespace core.otData.syncservice
{
	internal interface ISyncConflictResolutionDelegate
	{
		bool ShouldAcceptIncomingItemOverLocalItem (otSyncRow incomingItem, otSyncRow localItem);
	}
}
