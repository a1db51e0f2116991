namespace core.sybeTor.util {
	/// <summary> This class is responsible for helping in the use of BookLocations.
	/// </summary>
	public static class BookLocation {
		/// <summary> Create a normal book location instance
		/// from the given book, chapter, and verse information
		/// </summary>
		/// <returns> 
		/// a new book location object matching the given book, chapter, and verse
		/// </returns>
		/// <param name="book"> 
		/// the book number associated with the bible
		/// </param>
		/// <param name="chapter"> 
		/// the chapter number associated with the bible
		/// </param>
		/// <param name="verse"> 
		/// the verse number associated with the bible
		/// </param>
		[System.ObsoleteAttribute("ot_DeprecatedBookLocation is being removed, eventually all calls should be using otDocumentLocation (IDocumentLocation) or it derivatives")]
		public static IBookLocation Create(int book, int chapter, int verse)
		{
			// Each call builds a new deprecated location from the three numbers. The Obsolete
			// attribute flags every call site, so callers should move to the document location
			// types.
			return new ot_DeprecatedBookLocation(book, chapter, verse);
		}
	}
}
