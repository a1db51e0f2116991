/*
 * String helpers for NUL-terminated text and pipe-and-colon key-value parsing, plus a
 * seconds-to-DateTime conversion and a URL escaping wrapper.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using core.talleVia.types;
using core.talleVia.util;
using JetBrains.Annotations;

namespace core.pelmeTia
{
    [DebuggerStepThrough]
    public static class otExtensionMethods
    {
        #region NullTerminatedString
        internal static bool IsNullTerminated(this string @string)
        {
            return @string.EndsWith("\0");
        }

        /// <summary>
        /// Appends a NUL only when one is missing: "ab" gives {'a','b','\0'}, while "ab\0" is
        /// converted as it is.
        /// </summary>
        public static char[] ToCoreSafeCharArray(this string @string)
        {
            if (@string == null)
            {
                throw new ArgumentNullException("string");
            }

            if (!@string.EndsWith("\0")) @string += "\0";

            return @string.ToCharArray();
        }

        #endregion

        #region Strings

        public static bool IsNullOrWhiteSpace(this string @string)
        {
            return string.IsNullOrWhiteSpace(@string);
        }

        public static bool NotNullOrWhiteSpace(this string @string)
        {
            return !IsNullOrWhiteSpace(@string);
        }

        /// <summary>
        /// Splits on '|' and drops empty entries, then takes the text before the first ':' as the
        /// key and the text after the last ':' as the value. For example, "a:1||b:2" gives a→1 and
        /// b→2, "x" maps x to itself, and "a:1:2" gives a→2. A repeated key makes ToDictionary
        /// throw.
        /// </summary>
        [NotNull]
        internal static IDictionary<string, string> ParseFromPipeColonString([NotNull] this string dataString)
        {
            if (dataString == null)
            {
                throw new ArgumentNullException("dataString");
            }

            return IsNullOrWhiteSpace(dataString) ? new Dictionary<string, string>() : dataString.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries).Select(item => new {Key = item.Split(':').First(), Value = item.Split(':').Last()}).ToDictionary(x => x.Key, x => x.Value);
        }
        #endregion

        #region Dates

        /// <summary>
        /// Adds the number of seconds to otDate.Epoch, so 60 gives one minute after it.
        /// </summary>
        public static DateTime GetDateTimeForUTCTimestamp(this long timestamp)
        {
            return otDate.Epoch + TimeSpan.FromSeconds(timestamp);
        }
        #endregion
    }

    public static class StringExtensionMethods
    {
        public static string EscapeEntitiesForUrl(this string @string)
        {
            return (string)otStringUtilities.CreateStringByEscapingEntitiesForURL((otString)@string);
        }
    }
}
