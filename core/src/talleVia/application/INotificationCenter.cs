namespace core.talleVia.application
{
	/// <summary>
	/// Application-wide Notification Center (Shared pattern). Listeners populates a list that is iterated
	/// when ObserveName is called. All notifications are enqueued on the main thread,
	/// data size is small and if your notification is that important, you shouldn't
	/// be in this damn thing.
	/// </summary>
	public interface INotificationCenter
	{
		/// <summary>
		/// Posting is asynchronous, so listeners run later and not inside the caller.
		/// </summary>
		void PostAsync (string notificationName, object sender = null, object data = null);

		void Register (INotificationListener listener, string notificationName);

		/// <summary>
		/// The listener is removed from the given notification name.
		/// </summary>
		void Unregister (INotificationListener listener, string notificationNames);
	}
}
