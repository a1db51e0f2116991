namespace core.sybeTor.history.windows
{
	/// <summary>
	/// Content that a history event can hold and a text view can load again (such as a word-study
	/// popup), as the app sees it; core.sybeTor.history.IHistoryData adds the core side.
	/// </summary>
	public interface IHistoryData
	{
	}
}
