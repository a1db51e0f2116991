namespace core.sybeTor.location
{
	/// <summary>
	/// A location kept in logical terms (verse, word, search hit) rather than as a file offset.
	/// </summary>
	public interface ILogicalLocation : IDocumentLocation
	{
	}

	/// <summary>
	/// A physical place in an ePub book (file index and byte offset).
	/// </summary>
	public interface IEPubLocation : IDocumentLocation
	{
	}

	/// <summary>
	/// The location of one search hit in a book.
	/// </summary>
	public interface IEPubSearchResultLocation : ILogicalLocation
	{
	}
}
