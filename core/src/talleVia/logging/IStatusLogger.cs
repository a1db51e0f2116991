using core.talleVia.prideDexs;

namespace core.talleVia.logging
{
	/// <summary>
	/// Rules for this interface:
	///   * Some of the techniques used to gather information
	///     are actually somewhat intrusive, so includes should
	///     be limited to the implementation of IStatusLogger
	///     and no other client (because the background thread
	///     and the ui thread will need to synchronize as
	///     to when to toggle that information).
	///   * This interface should be called by the sync engine
	///     while it is processing to indicate increments in
	///     what is happening.
	///   * Requests for the UI should be fast with memory that
	///     is already allocated/interrupts off/locks live while
	///     being read.
	///   * The actual implementation of all the state change
	///     management: own file: otStatusLoggerImplementation
	///     or similar.
	///   * UI clients should not call any of these functions; a
	///     separate set of public methods that do platform
	///     appropriate observable things should be brokered by
	///     the Sync Service implementation and available for
	///     platform surface UIs (WindowsRT Surface UI, iPhone UI,
	///     Android UI, etc should call them.
	/// </summary>
	internal interface IStatusLogger : IObject
	{
		/// <summary>
		/// Called by the sync engine as it works; UI code should not call it.
		/// </summary>
		bool LogSyncEvent (long eventCode, bool isError, string message);
	}
}
