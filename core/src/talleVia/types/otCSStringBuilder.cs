/*
 * Implements the mutable otMutableString on top of a StringBuilder, so callers can build and edit
 * text in place. Many edits read the whole contents with ToString, transform that string with .NET
 * string or Regex methods, and write the result back through SetContents. Others change the
 * builder directly. Character arrays and byte buffers are read as C-style text ending at the first
 * '\0'. Out-of-range indexes are mostly ignored or give null or an empty result instead of
 * exceptions. Searching, ordering, hashing and the search and display conversions are handed to
 * otStringExtensions and otStringUtilities.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using core.pelmeTia;
using core.talleVia.exception;
using core.talleVia.prideDexs;
using core.talleVia.util;
using JetBrains.Annotations;

namespace core.talleVia.types
{
    [UsedImplicitly]
    [DebuggerStepThrough, DebuggerDisplay("{ToPlatformString()}")]
    internal class otCSStringBuilder : otMutableString
    {
        private readonly StringBuilder _internalBuilder;

        /// <summary>
        /// Punctuation set used for trimming and removal. It holds the ASCII symbols plus '*', the
        /// General Punctuation block U+2000–U+206F (112 code points) and the CJK Symbols and
        /// Punctuation block U+3000–U+303F (64 code points). Both blocks include space characters
        /// such as U+2000–U+200A and U+3000. Lazy builds the set once, on first use, and every
        /// instance shares it.
        /// </summary>
        private static readonly Lazy<char[]> _trimPunctArray = new Lazy<char[]>(() =>
            "+=!@#$%^&()-_?/\\|\"'<,>.:;{}[]~`".ToCharArray()
            .Union(Enumerable.Range(0, 112).Select(i => (char) (i + 0x2000)))
            .Union(Enumerable.Range(0, 64).Select(i => (char) (i + 0x3000))).Union(new[] {'*'}).ToArray());

        #region Casting Operator Overloads

        public static implicit operator string(otCSStringBuilder value)
        {
            if (value == null)
                return null;
            return value.ToString();
        }

        public static implicit operator otCSStringBuilder(string value)
        {
            if (value == null)
                return null;
            return new otCSStringBuilder(value);
        }

        #endregion

        public override string ToString()
        {
            return _internalBuilder.ToString();
        }

        #region Constructors

        public otCSStringBuilder(otString value) : this((string) value)
        {
        }

        public otCSStringBuilder(otMutableString value) : this((string) value)
        {
        }

        /// <summary>
        /// Keeps characters only up to the first '\0', whose position the IndexOf extension
        /// supplies.
        /// </summary>
        public otCSStringBuilder(char[] value)
            : this(value != null ? new string(value, 0, value.IndexOf(c => c == '\0')) : null)
        {
        }

        /// <summary>
        /// Null gives an empty builder.
        /// </summary>
        public otCSStringBuilder(string value = null)
        {
            _internalBuilder = value != null ? new StringBuilder(value) : new StringBuilder();
        }

        public otCSStringBuilder(int initialCapacity)
        {
            _internalBuilder = new StringBuilder(initialCapacity);
        }

        #endregion

        #region Assignment Functions

        private void SetContents(string str)
        {
            _internalBuilder.Clear();
            _internalBuilder.Append(str);
        }

        /// <summary>
        /// Goes through Append(char[]), so the new contents stop at the array's first '\0'.
        /// </summary>
        private void SetContents(char[] str)
        {
            _internalBuilder.Clear();
            Append(str);
        }

        // Returns a string representation of the object that is safe to use to print in both Objective-C and C# platforms
        public override string ToPlatformString()
        {
            return _internalBuilder.ToString();
        }

        #endregion

        #region Inquiry Methods

        public override int Length()
        {
            return _internalBuilder.Length;
        }

        public override char CharAt(int index)
        {
            if (index < 0 || index >= _internalBuilder.Length)
                throw new otException(string.Format("Index out of bounds for otCSStringBuilder.CharAt, Index: {0}",
                    index));
            return _internalBuilder[index];
        }

        private bool _equals(string str, StringComparison comparison = StringComparison.Ordinal)
        {
            return _internalBuilder.ToString().Equals(str, comparison);
        }

        public override bool Equals(string str, bool caseSensitive = true)
        {
            return _equals(str, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Always case-sensitive. Any object that is neither an otString nor an otMutableString
        /// compares unequal.
        /// </summary>
        public override bool IsEqual(otObject obj)
        {
            otString ostring = obj as otString;
            if (ostring != null)
                return _equals((string) ostring);
            otMutableString omutablestring = obj as otMutableString;
            return omutablestring != null && _equals((string) omutablestring);
        }

        #endregion

        #region otSortable

        public override long CompareToObject(otSortable other, string attributeNameRef)
        {
            var otherSortable = other as IString;
            if (otherSortable == null)
                throw new otIncomparableException(GetType().Name, null, null, attributeNameRef);
            if (!CanCompare(other, attributeNameRef) || !other.CanCompare(this, attributeNameRef))
                throw new otIncomparableException(GetType().Name, other.GetType().Name, null, attributeNameRef);
            return otStringExtensions.Compare(this, otherSortable);
        }

        #endregion

        public override int CountOccurancesOf(char c)
        {
            return _internalBuilder.ToString().ToCharArray().Count(ch => ch == c);
        }

        public override bool StartsWith(string str, bool caseSensitive)
        {
            return otStringExtensions.StartsWith(this, str, caseSensitive);
        }

        public override bool EndsWith(string str, bool caseSensitive)
        {
            return otStringExtensions.EndsWith(this, str, caseSensitive);
        }

        public override int LastIndexOf(char c)
        {
            return otStringExtensions.LastIndexOf((IString) this, c);
        }

        /// <summary>
        /// Parses the whole contents as base 16 with Convert.ToInt32, so "ff" gives 255 and non-hex
        /// text throws FormatException.
        /// </summary>
        public override int ToInt32_FromHex()
        {
            return Convert.ToInt32(_internalBuilder.ToString(), 16);
        }

        public override int IndexOf(int startIndex, char c)
        {
            return otStringExtensions.IndexOf((IString) this, startIndex, c);
        }

        public override long GetHash(long initval = 0L)
        {
            return otStringExtensions.GetHash(this, initval);
        }

        /// <summary>
        /// Uses the same exclusive-end rule as otCSString.Substring, and ToString(start, length)
        /// copies only the requested slice.
        /// </summary>
        public override otString Substring(int startIndex, int endIndex)
        {
            if (startIndex < 0 || endIndex > _internalBuilder.Length || endIndex < startIndex)
                return null;
            return (otString) _internalBuilder.ToString(startIndex, endIndex - startIndex);
        }

        // Core interface for creating a substring.
        public override otString CreateSubstring(int startIndex, int endIndex)
        {
            return Substring(startIndex, endIndex);
        }

        #region Splitting Functions

        /// <summary>
        /// Empty pieces are dropped, so "a,,b" split on ',' yields two items.
        /// </summary>
        private otArray<otString> Explode(char[] delimiters)
        {
            var arr = _internalBuilder.ToString().Split(delimiters, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => (otString) s).ToArray();
            return new otArray<otString>(arr, arr.Length);
        }

        public override otArray<otString> Explode(string delimiters)
        {
            return Explode(delimiters.ToCharArray());
        }

        public override otArray<otString> Explode(char delimiter)
        {
            return Explode(new[] {delimiter});
        }

        public override otArray<otInt64> ExplodeToInt64(char delimiter)
        {
            // Pieces whose ToOTInt64 gives null are left out, so the result can be shorter than
            // the number of pieces.
            var arr = Explode(delimiter).Select(s => s.ToOTInt64()).Where(i => i != null).ToArray();
            return new otArray<otInt64>(arr, arr.Length);
        }

        public override otArray<otString> Explode(char delimiter, char ignoreDelimiterInNestingWithStartChar,
            char ignoreDelimiterInNestingWithEndChar)
        {
            return otStringUtilities.Explode(this, delimiter, ignoreDelimiterInNestingWithStartChar, ignoreDelimiterInNestingWithEndChar);
        }

        #endregion

        /// <summary>
        /// Copies at most maxLength characters, and never more than either array holds. For
        /// "hello", a 10-slot buffer and maxLength 3, the buffer gets "hel". Slots past the copied
        /// ones are not written.
        /// </summary>
        public override void GetCharString(char[] buffer, int maxLength)
        {
            char[] myChars = _internalBuilder.ToString().ToCharArray();
            int len = Math.Min(myChars.Length, buffer.Length);
            Array.Copy(myChars, buffer, Math.Min(maxLength, len));
        }

        #region Modification Functions

        public override void Clear()
        {
            _internalBuilder.Clear();
        }

        public override void Append(char c)
        {
            // A '\0' argument is ignored instead of appended.
            if (c != '\0')
                _internalBuilder.Append(c);
        }

        public override void Append(char[] str, int startIndex = -1)
        {
            // A negative startIndex counts as 0, and copying stops at the first '\0' after the
            // skipped prefix.
            _internalBuilder.Append(str.Skip(Math.Max(0, startIndex)).TakeWhile(c => c != '\0').ToArray());
        }

        public override void Append(string str, int startIndex = -1)
        {
            // A startIndex of 0 or below appends the whole string; a positive one appends the tail
            // from that index.
            if (startIndex <= 0)
                _internalBuilder.Append(str);
            else
                Append(str, startIndex, (str ?? string.Empty).Length - startIndex);
        }

        public override void Append(string str, int startIndex, int length)
        {
            // Null text, or a start outside the string, appends nothing. length is clamped to what
            // remains, so "abcdef" with (2, 10) appends "cdef".
            if (str != null && startIndex >= 0 && startIndex < str.Length)
                _internalBuilder.Append(str.Substring(startIndex, Math.Min(length, str.Length - startIndex)));
        }

        public override void AppendFormat(string format, params object[] args)
        {
            // If TryBuildConversion yields a .NET composite format, that format is applied with
            // otFormatProvider. If it yields null, the original format goes through the PrintF
            // extension instead.
            var newFormat = otStringExtensions.TryBuildConversion(format);
            if (newFormat != null)
                _internalBuilder.AppendFormat(otFormatProvider.Instance, newFormat, args);
            else
                _internalBuilder.Append(format.PrintF(args));
        }

        public override void AppendInt32(int intValue)
        {
            // Uses the invariant culture, so the output does not depend on the current locale.
            _internalBuilder.Append(intValue.ToString(NumberFormatInfo.InvariantInfo));
        }

        public override void AppendInt64(long intValue)
        {
            _internalBuilder.Append(intValue.ToString(NumberFormatInfo.InvariantInfo));
        }

        public override void AppendDouble(double doubleValue)
        {
            // Formats with sixteen digits after the decimal point.
            this.AppendDoubleWithPrecision(doubleValue, 16);
        }

		public override void AppendDoubleWithPrecision(double doubleValue, int precision)
		{
            // Builds a printf pattern from the precision (for example, 2 becomes "%.2lf") and
            // formats the value with otString.StringWithFormat.
            var doubleStringValue = otString.StringWithFormat(string.Format("%.{0}lf",precision), doubleValue);
			this.Append((string)doubleStringValue);
		}

        public override void AppendIntInHex(int intValue, bool include0X = false)
        {
            // The int is widened to long, so a negative value prints as sixteen hex digits: -1
            // gives "FFFFFFFFFFFFFFFF".
            this.AppendInt64InHex(intValue, include0X);
        }

        public override void AppendInt64InHex(long intValue, bool include0X = false)
        {
            // X2 gives uppercase digits padded to at least two places: 10 gives "0A", or "0x0A"
            // with include0X.
            Append(string.Format("{0}{1:X2}", include0X ? "0x" : "", intValue));
        }

        public override void AppendUTF8String(byte[] str, int count = -1)
        {
            // A non-negative count is used as given. Otherwise decoding stops at the first zero
            // byte, or covers the whole array when the search finds none.
            var byteCount = count >= 0 ? count : str.IndexOf(b => b == 0);
            if (byteCount < 0)
                byteCount = str.Length;
            Append(Encoding.UTF8.GetString(str, 0, byteCount));
        }

        public override void GetNullTerminedBytesInASCII(byte[] str, int maxLen)
        {
            // Casting each char to byte keeps only its low eight bits. 'é' (U+00E9) becomes 0xE9,
            // and characters above U+00FF lose their high byte.
            var cstr =
                _internalBuilder.ToString()
                    .ToCharArray()
                    .Take(maxLen)
                    .Select(c => (byte) c)
                    .ToArray();
            // Copies at most maxLen bytes, further limited by the size of str. Bytes of str past
            // the copied ones keep their old values.
            Array.Copy(cstr, str, Math.Min(cstr.Length, str.Length));
        }

        public override void InsertAt(int index, string str)
        {
            // An index past the end is ignored; an index equal to Length appends.
            if (index <= _internalBuilder.Length)
                _internalBuilder.Insert(index, str);
        }

        public override void RemoveSubstring(int index, int len)
        {
            // A range that does not fit is ignored as a whole. For "abcdef", (4, 3) removes
            // nothing, since 4 + 3 > 6.
            if (index >= 0 && index < _internalBuilder.Length && index + len <= _internalBuilder.Length && len >= 0)
                _internalBuilder.Remove(index, len);
        }

        public override void Prepend(string str)
        {
            InsertAt(0, str);
        }

        public override void RemoveCharAt(int index)
        {
            RemoveSubstring(index, 1);
        }

        #endregion

        #region General Actions

        #region Explicit Replacements

        public override void Strcpy(string src)
        {
            SetContents(src);
        }

        public override void Strcpy(char[] src)
        {
            SetContents(src);
        }

        public override void Strncpy(string str, int count)
        {
            Strncpy(str, 0, count);
        }

        public override void Strncpy(string str, int startIndex, int count)
        {
            // count is clamped between 0 and the number of characters left after startIndex. Null
            // text or a negative start clears the contents.
            if (str != null && startIndex >= 0)
                Strcpy(str.Substring(startIndex, Math.Max(0, Math.Min(count, str.Length - startIndex))));
            else
                Clear();
        }

        public override void ToLowerCase()
        {
            // ToLower without arguments follows the current culture's casing rules; ToUpperCase
            // below does the same.
            SetContents(_internalBuilder.ToString().ToLower());
        }

        public override void ToUpperCase()
        {
            SetContents(_internalBuilder.ToString().ToUpper());
        }

        public override void SetToSubstring(int startIndex, int length)
        {
            // Unlike Substring, the second argument here is a length, so "abcdef" with (1, 3)
            // keeps "bcd". A zero or negative length, or a range that runs past the end, clears
            // the contents.
            if (startIndex < 0 || length <= 0 || startIndex > _internalBuilder.Length ||
                startIndex + length > _internalBuilder.Length)
                Clear();
            else
                SetContents(_internalBuilder.ToString().Substring(startIndex, length));
        }

        public override void ReplaceCharAt(char c, int index)
        {
            if (index >= 0 && index < _internalBuilder.Length)
                _internalBuilder[index] = c;
        }

        public override bool Replace(char c, char replacement)
        {
            // Reports whether c was present before the replacement.
            bool ret = _internalBuilder.ToString().IndexOf(c) >= 0;
            _internalBuilder.Replace(c, replacement);
            return ret;
        }

        #endregion

        #region Conditional Replacements

        /// <summary>
        /// Searches only the text from startIndex onward and keeps the prefix before it unchanged.
        /// oldStr is escaped so it matches literally. The evaluator's return value is inserted as
        /// is, so '$' in the replacement is not treated as a substitution token.
        /// </summary>
        private bool _replace(string oldStr, string replacement,
            StringComparison comparison = StringComparison.Ordinal, int startIndex = 0, int numberToReplace = -1)
        {
            if (startIndex < 0 || startIndex > _internalBuilder.Length)
                return false;

            bool limitResults = numberToReplace > 0;
            bool changed = false;

            var str = _internalBuilder.ToString(startIndex, _internalBuilder.Length - startIndex);
            var patterntoFind = Regex.Escape(oldStr);
            MatchEvaluator evaluator =
                m =>
                {
                    // Limits replacements when numberToReplace is positive. With 1, the first
                    // match sees 1, decrements it to 0 and is replaced; later matches see 0 and
                    // keep their text.
                    if (limitResults && (numberToReplace-- <= 0))
                        return m.Value;
                    changed = true;
                    return replacement;
                };
            // Only OrdinalIgnoreCase and CurrentCultureIgnoreCase turn on RegexOptions.IgnoreCase.
            var options =
                (comparison == StringComparison.OrdinalIgnoreCase || comparison == StringComparison.CurrentCultureIgnoreCase)
                    ? RegexOptions.IgnoreCase | RegexOptions.Multiline
                    : RegexOptions.Multiline;

            string newstr = Regex.Replace(str, patterntoFind, evaluator, options);

            // Writes the result back over the whole builder, untouched prefix first.
            SetContents(_internalBuilder.ToString(0, startIndex) + newstr);
            return changed;
        }

        public override bool Replace(string pattern, string replacement, bool caseSensitive = false)
        {
            // Case-insensitive unless caseSensitive is true. A null or empty pattern returns false
            // without searching.
            return pattern != null && pattern.Length > 0 && _replace(pattern, replacement,
                caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase, 0);
        }

        public override void ReplaceOneTime(string pattern, string replacement)
        {
            ReplaceOneTime(0, pattern, replacement);
        }

        public override void ReplaceOneTime(int index, string pattern, string replacement)
        {
            if (pattern == null || pattern.Length <= 0)
                return;
            // Always case-insensitive, and replaces only the first match at or after index.
            _replace(pattern, replacement, StringComparison.OrdinalIgnoreCase, index, 1);
        }

        #endregion

        #region String Trimming

        private void _trim(char[] chars)
        {
            SetContents(_internalBuilder.ToString().Trim(chars));
        }

        public override void TrimWhitespace()
        {
            // Only space, tab, LF and CR are trimmed; other Unicode spaces stay.
            _trim(" \t\n\r".ToCharArray());
        }

        public override void TrimPunctuation()
        {
            _trim(_trimPunctArray.Value);
        }

        public override void Trim(string charsToTrim)
        {
            // A null or empty list leaves the contents unchanged, instead of falling back to
            // string.Trim's whitespace default.
            if (!string.IsNullOrEmpty(charsToTrim))
                _trim(charsToTrim.ToCharArray());
        }

        public override void TrimStart(string charsToTrim)
        {
            if (!string.IsNullOrEmpty(charsToTrim))
                SetContents(_internalBuilder.ToString().TrimStart(charsToTrim.ToCharArray()));
        }

        public override void TrimEnd(string charsToTrim)
        {
            if (!string.IsNullOrEmpty(charsToTrim))
                SetContents(_internalBuilder.ToString().TrimEnd(charsToTrim.ToCharArray()));
        }

        #endregion

        #endregion

        #region Advanced Functions

        public override otMutableString CreateCopy()
        {
            // Built from a string snapshot, so later edits to this builder do not show in the
            // copy.
            return (otMutableString) ToString();
        }

        public override void RemoveAllPunctuation(bool contextSensitiveSingleQuote)
        {
            string currentStr = _internalBuilder.ToString();
            // '.' matches every character except '\n', so line breaks are never removed.
            string newStr = Regex.Replace(currentStr, ".", m =>
            {
                char c = m.Value[0];
                // With contextSensitiveSingleQuote set, an apostrophe survives only when it is
                // neither first nor last and has a non-space on each side. "don't" keeps it, while
                // "'hi'" loses both quotes. Every other listed character is always removed.
                if (_trimPunctArray.Value.Contains(c) &&
                    (c != '\'' || !contextSensitiveSingleQuote || m.Index == 0 || m.Index == currentStr.Length - 1 ||
                     currentStr[m.Index - 1] == ' ' || currentStr[m.Index + 1] == ' ')) return string.Empty;
                return m.Value;
            });
            SetContents(newStr);
        }

        public override void RemoveAllOccurancesOfCharactersInList(string list)
        {
            if (string.IsNullOrEmpty(list)) return;

            var cleanString = _internalBuilder.ToString();

            // Regex.Escape leaves '-' and ']' as they are, and inside a character class they would
            // mean a range or the class end. Escaping them makes every listed character literal,
            // so "a-z" removes only 'a', '-' and 'z'.
            string pattern = "[" + Regex.Escape(list).Replace("-", "\\-").Replace("]", "\\]") + "]";
            string newStr = Regex.Replace(cleanString, pattern, string.Empty);
            SetContents(newStr);
        }

        public override void RemoveAllNumbers()
        {
            // Removes only the ASCII digits 0–9.
            SetContents(Regex.Replace(_internalBuilder.ToString(), "[0-9]+", ""));
        }

        public override void ConvertStringToSimpleSearchForm()
        {
            otMutableString h = otStringUtilities.ConvertStringToSimpleSearchForm(this);
            // If the conversion returns null, the contents stay as they were.
            if (h != null)
                SetContents((string) h);
        }

        public override void ConvertStringToLookupIndexForm()
        {
            ConvertStringToIndexForm(true);
        }

        public override void ConvertStringToSearchIndexForm()
        {
            ConvertStringToIndexForm(false);
        }

        public override void ConvertStringToIndexForm(bool useLookupForm)
        {
            SetContents((string) otStringUtilities.ConvertStringToIndexForm(this, useLookupForm));
        }

        public override void ConvertePointedPresentationFormShinToUnpointedShin()
        {
            // U+FB2A and U+FB2B are the Hebrew presentation forms of shin with shin dot and with
            // sin dot. Both become plain shin, edited in place.
            _internalBuilder.Replace('\uFB2A', 'ש');
            _internalBuilder.Replace('\uFB2B', 'ש');
        }

        public override void ConvertToDisplayForm()
        {
            SetContents((string) otStringUtilities.ConvertToDisplayForm(this));
        }

        public override void ReplaceHTMLSpecialCharacters()
        {
            SetContents(otHtmlDecoder.GetDecodedStringOrOriginal(_internalBuilder.ToString()));
        }

        #endregion
    }
}
