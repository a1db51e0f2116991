/*
 * Signals that managed data needs syncing, with a force flag.
 */
namespace core.otData.syncservice
{
	internal interface IManagedDataDirtyListenerDelegate
	{
		void ManagedDataNeedsSync (bool force);
	}
}
