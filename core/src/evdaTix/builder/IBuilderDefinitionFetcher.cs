using core.sybeTor.library.util;

namespace core.evdaTix.builder
{
	/// <summary>
	/// Some clients need access to the builder document definition built from an epub,
	/// but it's not really part of the reader framework and I didn't want to just
	/// blow up 'IDocument' interface with setters for DefinitionFetcher.
	/// </summary>
	internal interface IBuilderDefinitionFetcher
	{
		/// <summary>
		/// Looks up a stored document definition by the source epub path and product id.
		/// </summary>
		DocumentDefinition GetFromStore (string inputEpubPath, long productId);
	}
}
