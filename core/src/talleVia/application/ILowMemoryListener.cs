namespace core.talleVia.application
{
	/// <summary>
	/// Implemented by clients that want to handle low memory events. This is best
	/// called a 'suggestion' from the operating system, or something like surrender
	/// now. Small amounts of current allocations are fine, though it is advised that
	/// all future 'use requests' be culled/dropped/removed, etc.
	/// 
	/// Low on memory means we are at the serious stage of getting out. Windows
	/// 8 allows two seconds before it evicts your process, iOS critical events
	/// mean you have five seconds, and the device will be unusable prior to the
	/// eviction.
	/// 
	/// Low on memory  events:
	///    *) Windows: system memory page count falls below 96 pages, so a meta
	///       memory resource is saying uncle.
	///    *) iOS: the app is eminently evictable; happens about 10 times before
	///       your process is killed again.
	/// 
	/// Under Windows and with potentially multiple locks, this class will do its
	/// best to call task on whatever method the client originally established
	/// the connection. It allows cross-platform design to remain consistent.
	/// </summary>
	internal interface ILowMemoryListener
	{
		/// <summary>
		/// Should give up cached memory quickly, because the process may soon be ended.
		/// </summary>
		void HandleLowMemoryEvent ();
	}
}
