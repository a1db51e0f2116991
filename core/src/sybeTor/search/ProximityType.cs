using core.sybeTor.search.util;

namespace core.sybeTor.search
{
	/// <summary>
	/// How near the terms of an AND search must be, as SearchElements parses it: within so many
	/// words, within so many verses (sentences), or as a phrase (consecutive words).
	/// </summary>
	internal enum ProximityType
	{
		WORDS = SearchElements.SEARCH_PROXIMITY_TYPE_WORDS,
		SENTENCE = SearchElements.SEARCH_PROXIMITY_TYPE_VERSES,
		PHRASE = SearchElements.SEARCH_PROXIMITY_TYPE_WORDS_CONSECUTIVE,
	}

	/// <summary>
	/// Search database types listed in a search file header beside the plain one (0).
	/// </summary>
	internal static class SearchManager
	{
		internal enum DatabaseType
		{
			// A Bible converted from a double-byte source: its wildcards are bracketed.
			CONVERTED_BIBLE_DATABASE = 4,
		}
	}
}
