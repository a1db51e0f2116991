/*
 * Wraps Regex: an instance builds its pattern once with culture-invariant matching, while the
 * static IsMatch passes the pattern to Regex.IsMatch with default options.
 */
using System.Text.RegularExpressions;

using core.talleVia;
using core.talleVia.prideDexs;

namespace core.talleVia.util
{
    internal class otRegex : otObject
    {
        private readonly Regex _backingRegex;

        public otRegex(string pattern)
        {
            _backingRegex = new Regex(pattern, RegexOptions.CultureInvariant);
        }

        public static bool IsMatch(string input, string pattern)
        {
            return Regex.IsMatch(input, pattern);
        }

        public virtual bool IsMatch(string input)
        {
            return _backingRegex.IsMatch(input);
        }
    }
}
