namespace core.sybeTor.search
{
	/// <summary>
	/// The search options data set (search events, filters, range filters, option sets), as the
	/// app sees it.
	/// </summary>
	public interface ISearchContextManager : core.otData.managedData.IManagedDataManager
	{
	}
}
