/*
 * Adds IString extension methods that mostly convert the value to a .NET string and call the
 * matching framework method. They add guards so out-of-range indexes or null arguments give -1 or
 * false instead of exceptions. Numeric parsing swallows failures and returns 0 or null. PrintF
 * translates C printf specifiers into .NET composite format strings; it caches each whole-format
 * translation and formats the result through otFormatProvider. When a format cannot be translated
 * as a whole, PrintF formats each specifier separately and sends any it cannot translate to the
 * IoC-registered IStringFormatter.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using core.pelmeTia;
using core.talleVia.util;
using JetBrains.Annotations;

namespace core.talleVia.types
{
    internal static class otStringExtensions
    {
        public static bool IsNumber(this IString @string)
        {
            return otStringUtilities.IsNumber(@string);
        }

        public static bool IsFloatingPointNumber(this IString @string)
        {
            return otStringUtilities.IsFloatingPointNumber(@string);
        }

        public static bool IsWhitespace(this IString @string)
        {
            return otStringUtilities.IsWhitespace(@string);
        }

        public static bool ContainsNumber(this IString @string)
        {
            return otStringUtilities.ContainsNumber(@string);
        }

        public static bool ContainsGreek(this IString @string)
        {
            return otStringUtilities.ContainsGreek(@string);
        }

        public static bool ContainsHebrew(this IString @string)
        {
            return otStringUtilities.ContainsHebrew(@string);
        }

        public static int LastIndexOf(this IString @string, char c)
        {
            // Searches the ToString() text, not ToPlatformString(); both are used across these
            // helpers.
            return @string.ToString().LastIndexOf(c);
        }

        public static int LastIndexOf(this IString @string, int endIndex, char c)
        {
            var workingString = @string.ToString();
            // endIndex is clamped to the last index. For example, endIndex 99 on "abc" searches
            // backward from index 2.
            return workingString.LastIndexOf(c, Math.Min(workingString.Length - 1, endIndex));
        }

        public static int LastIndexOf(this IString @string, string charsToFind)
        {
            if (charsToFind == null) return -1;
            // Finds the last occurrence of any single character in charsToFind. A null set gives
            // -1.
            return @string.ToString().LastIndexOfAny(charsToFind.ToCharArray());
        }

        public static int LastIndexOfSubstring(this IString @string, int startIndex, string substringToFind, bool caseSensitive = false)
        {
            // Matches the whole substringToFind. A null value becomes length 0, which the overload
            // below turns into -1.
            return LastIndexOfSubstring(@string, startIndex, substringToFind, 0, (substringToFind ?? string.Empty).Length, caseSensitive);
        }

        public static int LastIndexOfSubstring(this IString @string, int startIndex,
          string substringToFind, int substringToFindStartIndex, int lengthToMatch, bool caseSensitive = false)
        {
            // Any slice outside substringToFind returns -1 rather than letting Substring throw.
            // For example, start 2 with length 3 on "abcd" fails because 4 < 5.
            if (substringToFind == null || substringToFindStartIndex < 0 || substringToFind.Length < substringToFindStartIndex + lengthToMatch || lengthToMatch < 0) return -1;
            var substring = substringToFind.Substring(substringToFindStartIndex, lengthToMatch);
            // Looking for an empty string yields -1 rather than a match
            if (substring.Length == 0) return -1;
            var workingString = @string.ToString();
            // startIndex is clamped to the text length, and the backward search uses culture-aware
            // comparison that ignores case unless caseSensitive is set.
            return workingString.LastIndexOf(substring, Math.Min(workingString.Length, startIndex), caseSensitive ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase);
        }

        public static int IndexOf(this IString @string, int startIndex, char c)
        {
            // An out-of-range start returns -1 instead of the ArgumentOutOfRangeException that
            // string.IndexOf would throw.
            if (startIndex < 0 || startIndex >= @string.Length()) return -1;
            return @string.ToString().IndexOf(c, startIndex);
        }

        public static int IndexOf(this IString @string, int startIndex, string charsToFind)
        {
            if (startIndex < 0 || startIndex >= @string.Length()) return -1;
            if (charsToFind == null) return -1;
            // Returns the first position at or after startIndex that holds any of the characters
            // in charsToFind.
            return @string.ToString().IndexOfAny(charsToFind.ToCharArray(), startIndex);
        }

        public static int IndexOfSubstring(this IString @string, int startIndex, string substringToFind, bool caseSensitive = false)
        {
            return IndexOfSubstring(@string, startIndex, substringToFind, 0, (substringToFind ?? string.Empty).Length, caseSensitive);
        }

        public static int IndexOfSubstring(this IString @string, int startIndex,
          string substringToFind, int substringToFindStartIndex, int lengthToMatch, bool caseSensitive = false)
        {
            var workingString = @string.ToString();
            // Because startIndex must be below the length, an empty working string always gives
            // -1. Unlike LastIndexOfSubstring, an empty slice is not rejected, and string.IndexOf
            // then returns startIndex.
            if (substringToFind == null ||
              startIndex < 0 || workingString.Length <= startIndex ||
              substringToFindStartIndex < 0 || substringToFind.Length < substringToFindStartIndex + lengthToMatch ||
              lengthToMatch < 0)
                return -1;

            var substring = substringToFind.Substring(substringToFindStartIndex, lengthToMatch);
            return workingString.IndexOf(substring, startIndex, caseSensitive ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase);
        }

        public static long GetUniqueId(this IString @string)
        {
            // Returns the raw platform string hash with no seed mixing.
            return GetHash(@string, 0);
        }

        /// <summary>
        /// With initval 0 the int string hash is returned widened to long. Any other seed is mixed
        /// in by XOR with initval * 397; for example, a seed of 2 gives hash ^ 794. The unchecked
        /// block lets the multiplication wrap instead of throwing on overflow.
        /// </summary>
        public static long GetHash(this IString @string, long initval = 0)
        {
            var intermediateHashResult = @string.ToPlatformString().GetHashCode();
            if (initval == 0)
                return intermediateHashResult;
            else
            {
                // http://stackoverflow.com/a/263416
                unchecked
                {
                    return intermediateHashResult ^ (initval * 397);
                }
            }
        }

        public static otMutableString GetSHA256Hash(this IString @string)
        {
            // Delegates to the IoC-registered IHasher and casts its result to otMutableString.
            return (otMutableString) IoC.Get<IHasher>().Sha256HashString(@string.ToPlatformString());
        }

        public static int ToInt32(this IString @string)
        {
            // Narrows the ToINT64 result with a cast, so values outside the int range do not come
            // through intact.
            return (int) ToINT64(@string);
        }

        /// <summary>
        /// Parses an optional leading sign followed by the leading digits, and stops at the first
        /// non-digit. For example, "-42abc" gives -42 and "abc" gives 0. A lone "+" or a digit run
        /// too long for long makes long.Parse throw, which the catch turns into 0.
        /// </summary>
        public static long ToINT64(this IString @string)
        {
            long result;
            try
            {
                var str = @string.ToString();
                var parsable = new char[str.Length];

                int iParseChar = 0;
                if (str.Length > 0)
                {
                    char c = str[0];
                    if ((c == '+') || (c == '-'))
                        parsable[iParseChar++] = str[0];
                }
                // The loop starts at iParseChar, so when a sign was copied it skips str[0]. This
                // keeps the parsable buffer aligned with the source text.
                for (int i = iParseChar, max = str.Length; i < max; ++i)
                {
                    char c = str[i];
                    if (char.IsDigit(c))
                    {
                        parsable[iParseChar++] = c;
                        continue;
                    }
                    break;
                }

                result = iParseChar == 0 ? 0 : long.Parse(new string(parsable, 0, iParseChar));
            }
            catch
            {
                result = 0;
            }
            return result;
        }

        public static otInt64 ToOTInt64(this IString @string)
        {
            long val;
            var tmp = @string.ToString();
            // Returns null for empty text, and for text whose parse gives 0 without a leading '0'.
            // This separates "0" and "007" (0 and 7) from "abc" (null). "-0" also yields null,
            // because its first char is '-'.
            if (tmp.Length == 0 || ((val = @string.ToINT64()) == 0 && tmp[0] != '0'))
                return null;
            return val;
        }

        public static otDouble ToOTDouble(this IString @string)
        {
            if (@string == null || @string.Length() == 0)
                return null;
            return @string.ToDouble();
        }

        public static double ToDouble(this IString @string)
        {
            double result;
            // Only the text before the first space is parsed, using the current culture. For
            // example, "3.5 kg" parses "3.5". A parse failure gives 0.
            var firstComponent = (@string.ToString().Split(' ').FirstOrDefault() ?? string.Empty);
            if (!Double.TryParse(firstComponent, out result))
                result = 0;
            return result;
        }

        public static otMutableString GetBase64EncodedString(this IString @string)
        {
            // Encodes the UTF-8 bytes of the ToString() text as base64.
            return (otMutableString) Convert.ToBase64String(Encoding.UTF8.GetBytes(@string.ToString()));
        }

        public static otMutableString GetBase64DecodedString(this IString @string)
        {
            // Each decoded byte becomes one char with the same numeric value; no text encoding is
            // applied. Input that is not valid base64 makes Convert.FromBase64String throw
            // FormatException.
            return (otMutableString) string.Join("", Convert.FromBase64String(@string.ToString()).Select(b => (char)b));
        }

        public static bool StartsWith(this IString @string, string str, bool caseSensitive = false)
        {
            // A null argument returns false. By default the comparison is culture-aware and
            // ignores case.
            if (str == null) return false;
            return @string.ToString().StartsWith(str, caseSensitive ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase);
        }

        public static bool EndsWith(this IString @string, string str, bool caseSensitive = false)
        {
            if (str == null) return false;
            return @string.ToString().EndsWith(str, caseSensitive ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase);
        }

        public static int Strcmp(this IString @string, IString str)
        {
            return otString.wstrcmp(@string.ToPlatformString(), str.ToPlatformString());
        }

        public static int Stricmp(this IString @string, IString str)
        {
            return otString.wstricmp(@string.ToPlatformString(), str.ToPlatformString());
        }

        /// <summary>
        /// These are the named capture groups of STRING_REPLACE_PATTERN, which TryBuildMatchFormat
        /// and PrintF read by name.
        /// </summary>
        private const string PARAMETER = "parameter";
        private const string FLAGS = "flags";
        private const string WIDTH = "width";
        private const string PRECISION = "precision";
        private const string LENGTH = "length";
        private const string TYPE = "type";

        /// <summary>
        /// Matches one printf specifier: %, an optional 1-based "n$" position, flags, width,
        /// ".precision", an h/l/ll length, and a type letter. For example, "%1$-5.2lf" captures
        /// parameter 1, flags "-", width 5, precision 2, length "l" and type "f". The type set
        /// includes '%', so "%%" also matches.
        /// </summary>
        private const string STRING_REPLACE_PATTERN =
          @"\%((?<" + PARAMETER + @">\d*)\$)?" +
          @"(?<" + FLAGS + @">[\'\#\-\+ 0]+)?" +
          @"(?<" + WIDTH + @">\d+)?" +
          @"(\.(?<" + PRECISION + @">\d+))?" +
          @"(?<" + LENGTH + @">[hl]l?)?" +
          @"(?<" + TYPE + @">[dioxXucCsfeEgGpn%@])";

        /// <summary>
        /// Also matches lone braces so the whole-format translation can double them, keeping
        /// literal braces from being read as .NET placeholders.
        /// </summary>
        private const string CONVERSION_PATTERN =
          STRING_REPLACE_PATTERN + "|" +
          @"[{}]";

        /// <summary>
        /// Maps each format string to its translated composite format, or to null when it cannot be
        /// translated, so repeated formats skip the regex pass.
        /// </summary>
        private static readonly TimedDictionaryCache<string, string> _formatConversions = new TimedDictionaryCache<string, string>(60 * 1000);

        public static string PrintF([NotNull]this string format, params object[] args)
        {
            if (format == null) throw new ArgumentNullException("format");
            var conv = TryBuildConversion(format);
            // Fast path: the whole format translated into one composite string, for example "%d of
            // %s" becoming "{0} of {1}".
            if (conv != null) return string.Format(otFormatProvider.Instance, conv, args);

            try
            {
                int argIndex = 0;

                // Slow path: each specifier is replaced on its own and the literal text in between
                // is left untouched. Any exception, such as a specifier that indexes past the end
                // of args, is logged and makes PrintF return null.
                return Regex.Replace(format, STRING_REPLACE_PATTERN,
                  match =>
                  {
                      var all = match.Value;

                      if (all == "%%") return "%";

                      var paramsIndexGroup = match.Groups[PARAMETER];
                      // A "n$" position is 1-based and becomes n-1, and it does not advance the
                      // sequential counter. For example, in "%2$s %s" the first specifier uses
                      // args[1] and the second uses args[0].
                      var paramsIndex = paramsIndexGroup.Success ? int.Parse(paramsIndexGroup.Value) - 1 : argIndex++;

                      string resultFormat;

                      // The single placeholder built here selects its argument by index from the
                      // full args array.
                      if (TryBuildMatchFormat(match, paramsIndex, out resultFormat))
                          return string.Format(otFormatProvider.Instance, resultFormat, args);

                      // Rebuilds the specifier without its "n$" part, because IStringFormatter
                      // receives only the one selected argument.
                      var fallbackFormat = string.Join(string.Empty,
                        "%",
                        match.Groups[FLAGS],
                        match.Groups[WIDTH],
                        match.Groups[PRECISION].Success ? "." + match.Groups[PRECISION] : string.Empty,
                        match.Groups[LENGTH],
                        match.Groups[TYPE]);

                      return IoC.Get<IStringFormatter>().Format(fallbackFormat, args[paramsIndex]);
                  }, RegexOptions.ExplicitCapture);
            }
            catch (Exception e)
            {
                e.LogException();
                return null;
            }
        }

        /// <summary>
        /// Translates every specifier and brace in one pass. If any specifier cannot be translated,
        /// validConversion turns false, later matches are replaced with nothing, and the result
        /// becomes null. For example, "%d {x}" becomes "{0} {{x}}", while "%-5d" yields null
        /// because flags are rejected.
        /// </summary>
        public static string TryBuildConversion(string format)
        {
            string conversion;
            if (_formatConversions.TryGetValue(format, out conversion)) return conversion;

            var argIndex = 0;
            var validConversion = true;
            conversion = Regex.Replace(format, CONVERSION_PATTERN, match =>
            {
                if (!validConversion) return string.Empty;

                var all = match.Value;
                switch (all)
                {
                    case "%%": return "%";
                    case "{":
                    case "}": return match.Value + match.Value;
                    default:
                        validConversion = TryBuildMatchFormat(match, argIndex++, out all);
                        if (!validConversion) return string.Empty;
                        break;
                }
                return all;
            }, RegexOptions.ExplicitCapture);

            if (!validConversion) conversion = null;
            // Null results are cached as well, so a format known to be untranslatable goes
            // straight to PrintF's slow path next time.
            _formatConversions[format] = conversion;
            return conversion;
        }

        /// <summary>
        /// Produces a single .NET placeholder, or returns false. Any flag, and the types o, e, E,
        /// g, G, p, n and %, are rejected. Length modifiers are ignored, and width becomes a
        /// right-aligning ",w". For example, "%5.2f" becomes "{0,5:F2}", "%.3d" becomes "{0:D3}",
        /// "%x" becomes "{0:x}", and "%c" becomes "{0:W}" for otFormatProvider to handle.
        /// </summary>
        private static bool TryBuildMatchFormat(Match match, int paramsIndex, out string format)
        {
            format = null;
            if (match.Groups[FLAGS].Success) return false;

            var paramsIndexGroup = match.Groups[PARAMETER];
            var paramsIndexGroupIndex = paramsIndexGroup.Success ? int.Parse(paramsIndexGroup.Value) - 1 : paramsIndex;

            var valid = false;
            string widthSpecifier = match.Groups[WIDTH].Success ? match.Groups[WIDTH].Value : null;
            string typeSpecifier = null;
            string precisionSpecifier = null;
            switch (match.Groups[TYPE].Value)
            {
                case "C":
                case "c":
                    valid = true;
                    typeSpecifier = "W";
                    break;
                case "s":
                case "@":
                    valid = true;
                    break;
                case "d":
                case "i":
                case "u":
                    valid = true;
                    if (!match.Groups[PRECISION].Success) break;
                    typeSpecifier = "D";
                    precisionSpecifier = match.Groups[PRECISION].Value;
                    break;
                case "f":
                case "F":
                    valid = true;
                    typeSpecifier = "F";
                    // When no precision is given, "F6" is used, which gives six decimals as C's %f
                    // does.
                    precisionSpecifier = match.Groups[PRECISION].Success ? match.Groups[PRECISION].Value : "6";
                    break;
                case "x":
                case "X":
                    valid = true;
                    typeSpecifier = match.Groups[TYPE] + string.Empty;
                    break;
            }
            // The tripled braces in the pattern emit literal braces around the placeholder. A null
            // width, type or precision part contributes nothing.
            if (valid) format = string.Format("{{{0}{1}{2}{3}}}", paramsIndexGroupIndex,
              widthSpecifier != null ? "," + widthSpecifier : null, typeSpecifier != null ? ":" + typeSpecifier : null,
              precisionSpecifier);
            return format != null;
        }

        /// <summary>
        /// Uses ordinal comparison, unlike Strcmp and Stricmp, and normalizes the result to exactly
        /// -1, 0 or 1.
        /// </summary>
        public static int Compare(this IString left, IString right)
        {
          var result = string.CompareOrdinal(left.ToPlatformString(), right.ToPlatformString());
          return result > 0 ? 1 : result < 0 ? -1 : 0;
        }
    }
}
