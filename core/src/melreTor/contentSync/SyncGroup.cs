namespace core.melreTor.contentSync
{
	/// <summary>
	/// Represents a "sync group" in a particular background.
	/// 
	/// "Sync" is a somewhat misleading term as this is the basis
	/// for all Location-based communication.
	/// </summary>
	public enum SyncGroup
	{
		/// <summary>
		/// A sync group that does nothing when listeners are moved to it
		/// </summary>
		None = 0,

		/// <summary>
		/// Listeners in the same group follow one another's location.
		/// </summary>
		Main = 1,

		A = 2,

		B = 3,

		C = 4,

		/// <summary>
		/// The default: in no group of its own, so a listener moved here leaves every group.
		/// </summary>
		AllWindows = None,

		Group1 = Main,

		Split = A,

		Popup = B,

		Floating = C
	};
}
