using core.otData.managedData;

namespace core.otData.managedData.windows {
    using otString = core.talleVia.types.otString;
	
	/// <summary>
	/// Exposes the managed data manager's sync status codes.
	/// </summary>
	public static class otManagedDataManager {
		/// <summary>
		/// Forwards to the managed data manager so code in this namespace can read the sync status
		/// codes.
		/// </summary>
		public static int SYNC_SUCCESS_STATUS_CODE
		{
			get { return otData.managedData.otManagedDataManager.SYNC_SUCCESS_STATUS_CODE; }
		}
		
		public static int SYNC_FAILED_STATUS_CODE
		{
			get { return otData.managedData.otManagedDataManager.SYNC_FAILED_STATUS_CODE; }
		}
		
		public static int SYNC_CANCELLED_STATUS_CODE
		{
			get { return otData.managedData.otManagedDataManager.SYNC_CANCELLED_STATUS_CODE; }
		}
		
		/// <summary>
		/// <para>Retrieves a status code from one of our notificaions.</para>
		/// </summary>
		/// <param name="status">The string containing the status code to convert to an int.</param>
		/// <returns>An int containing the status code.</returns>
		public static int GetStatusCodeFromString(string status) {
            // Converts the string to otString and defers all parsing to the managed data manager.
            return otData.managedData.otManagedDataManager.GetStatusCodeFromString((otString)status);
		}
	}
}
