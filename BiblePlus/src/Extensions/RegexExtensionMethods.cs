/*
 * Reads an integer from text using a regex supplied by the caller.
 */
namespace BiblePlus.Extensions
{
	using System.Text.RegularExpressions;

	using JetBrains.Annotations;

	[System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming", Justification = "DB identifies dentifiers in this manner")]
	[System.Diagnostics.DebuggerStepThrough]
	internal static class RegexExtensionMethods
	{
		/// <summary>
		/// Parses the whole match, not a group. No match, or matched text that is not a valid int,
		/// gives 0, the same as a matched zero.
		/// </summary>
		public static int MatchInt([NotNull] this Regex regex, [NotNull] string input)
		{
			int value = 0;
			var match = regex.Match(input);
			if (match.Success)
			{
				if (!int.TryParse(match.Value, out value))
				{
					value = 0;
				}
			}

			return value;
		}
	}
}
