namespace core.sybeTor.search
{
	/// <summary>
	/// Search index types and the error numbers a search string can end with. The error numbers
	/// continue the negative codes of the search classes (-1 no search performed, -2 invalid index
	/// requested, -3 invalid syntax).
	/// </summary>
	internal static class otSearchConstants
	{
		// Index types as listed in a search file header: 0 plain, 1 Strong's, 2 unlocked, 3 semantic.
		internal const int kINDEX_TYPE_SEMANTIC = 3;

		internal const int ERROR_SYNTAX_INVALID = -3;
		internal const int ERROR_EMPTY_SEARCH_STRING = -4;
		internal const int ERROR_PARENTHESIS_MISMATCH = -5;
	}
}
