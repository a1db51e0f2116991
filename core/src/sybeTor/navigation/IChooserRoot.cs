namespace core.sybeTor.navigation
{
	/// <summary>
	/// Top of one of a document's chooser trees (verses, contents, dictionary).
	/// </summary>
	public interface IChooserRoot : IChooserItem
	{
	}

	public interface ITOCChooserRoot : IChooserRoot
	{
	}

	public interface IVerseChooserRoot : IChooserRoot
	{
	}
}
