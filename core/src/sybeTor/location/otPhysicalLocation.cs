namespace core.sybeTor.location
{
	/// <summary>
	/// Base for locations kept in physical terms (a file and an offset in it), such as
	/// otEPubLocation.
	/// </summary>
	internal abstract class otPhysicalLocation : otDocumentLocation
	{
		public otPhysicalLocation(long productId) : base(productId)
		{
		}
	}
}
