namespace core.talleVia.datasource
{
	/// <summary>
	/// Number of record layout slots in a document header; they are always written out in full
	/// (see otPalmDataSimulator.WriteDocHeader).
	/// </summary>
	internal enum EnumNumberOfIndexLayouts
	{
		eTotalNumberOfIndexLayouts = 400
	}

	/// <summary>
	/// otDocHeader12.SpecialFlags bits beyond the SpecialFlags_* constants of otConstValues (bits 0
	/// to 7).
	/// </summary>
	internal enum SybeTorSpecialStuff
	{
		/// <summary>
		/// Record 1 holds the package's category entries.
		/// </summary>
		MultiPlatformPackageFile = 1 << 8
	}
}
