/*
 * Wraps a .NET string as an immutable otString, so the shared string API can run on a plain C#
 * string. Constructors turn null input into an empty string, while the implicit conversions pass
 * null through as null. Length, character access, equality and splitting on plain delimiters work
 * on the wrapped string directly. Index searches, prefix and suffix tests, ordering and hashing
 * are handed to otStringExtensions, and nested splitting to otStringUtilities, with this object
 * passed as IString.
 */
using System;
using System.Diagnostics;
using System.Linq;
using core.pelmeTia;
using core.talleVia.exception;
using core.talleVia.prideDexs;
using core.talleVia.util;
using JetBrains.Annotations;

namespace core.talleVia.types
{
    [UsedImplicitly]
    [DebuggerStepThrough, DebuggerDisplay("{ToPlatformString()}")]
    internal class otCSString : otString
    {
        /// <summary>
        /// Never null, because every constructor path ends in the string constructor, which
        /// replaces null with an empty string.
        /// </summary>
        private readonly string _internalString;

        #region Casting Operator Overloads

        /// <summary>
        /// Null stays null here instead of becoming an empty string, unlike the constructors.
        /// </summary>
        public static implicit operator string(otCSString value)
        {
            if (value == null)
                return null;
            return value._internalString;
        }

        public static implicit operator otCSString(string value)
        {
            if (value == null)
                return null;
            return new otCSString(value);
        }

        #endregion

        public override string ToString()
        {
            return _internalString;
        }

        #region Constructors

        public otCSString(otString value) : this((string) value ?? "")
        {
        }

        public otCSString(otMutableString value) : this((string) value ?? "")
        {
        }

        /// <summary>
        /// Reads the array as C-style text and stops at the first '\0', so {'a','b','\0','c'} gives
        /// "ab".
        /// </summary>
        public otCSString(char[] value)
            : this(value != null ? new string(value.TakeWhile(c => c != '\0').ToArray()) : "")
        {
        }

        /// <summary>
        /// Takes exactly len characters from the start, including any embedded '\0', unlike the
        /// single-argument array constructor.
        /// </summary>
        public otCSString(char[] value, int len) : this(value != null ? new string(value, 0, len) : "")
        {
        }

        public otCSString(string value)
        {
            _internalString = value ?? string.Empty;
        }

        #endregion

        #region Query Functions

        public override int Length()
        {
            return _internalString.Length;
        }

        public override int CountOccurancesOf(char c)
        {
            return _internalString.Cast<char>().Count(x => x == c);
        }

        public override char CharAt(int index)
        {
            // Out-of-range indexes raise otException, where a plain string indexer would throw
            // IndexOutOfRangeException.
            if (index < 0 || index >= _internalString.Length)
                throw new otException(string.Format("Index out of bounds for otCSStringBuilder.CharAt, Index: {0}",
                    index));
            return _internalString[index];
        }

        public override int LastIndexOf(char c)
        {
            return otStringExtensions.LastIndexOf((IString) this, c);
        }

        public override int IndexOf(int startIndex, char c)
        {
            return otStringExtensions.IndexOf((IString) this, startIndex, c);
        }

        public override int IndexOf(int startIndex, string charsToFind)
        {
            return otStringExtensions.IndexOf((IString) this, startIndex, charsToFind);
        }

        /// <summary>
        /// Uses an ordinal comparison, so case-insensitive matching folds case without culture
        /// rules.
        /// </summary>
        public override bool Equals(string str, bool caseSensitive = true)
        {
            return string.Equals(_internalString, str,
                caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Action functions

        /// <summary>
        /// Delimiters are read only up to the first '\0', and empty pieces are dropped: "a,,b;c"
        /// with ",;" gives ["a","b","c"].
        /// </summary>
        public override otArray<otString> Explode(string delimiters)
        {
            return
                _internalString.Split(delimiters.ToCharArray().TakeWhile(x => x != '\0').ToArray(),
                        StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => (otString) x)
                    .ToOTArray();
        }

        public override otArray<otString> Explode(char delimiter)
        {
            return _internalString.Split(new[] {delimiter}, StringSplitOptions.RemoveEmptyEntries).Select(s => (otString) s).ToOTArray();
        }

        /// <summary>
        /// Tokens that long.TryParse rejects are skipped silently: "1,x,,3" gives [1,3].
        /// </summary>
        public override otArray<otInt64> ExplodeToInt64(char delimiter)
        {
            return
                _internalString.Split(new[] {delimiter}, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x =>
                    {
                        long val;

                        if (long.TryParse(x, out val))
                            return new otInt64(val);
                        return null;
                    }).Where(x => x != null)
                    .ToOTArray();
        }

        public override otArray<otString> Explode(char delimiter, char ignoreDelimiterInNestingWithStartChar,
            char ignoreDelimiterInNestingWithEndChar)
        {
            return otStringUtilities.Explode(this, delimiter, ignoreDelimiterInNestingWithStartChar, ignoreDelimiterInNestingWithEndChar);
        }

        public override bool StartsWith(string str, bool caseSensitive)
        {
            return otStringExtensions.StartsWith(this, str, caseSensitive);
        }

        public override bool EndsWith(string str, bool caseSensitive)
        {
            return otStringExtensions.EndsWith(this, str, caseSensitive);
        }

        /// <summary>
        /// endIndex is exclusive, and invalid ranges return null instead of throwing. For
        /// "abcdefg", (2,5) gives "cde" and (5,2) gives null.
        /// </summary>
        public override otString Substring(int startIndex, int endIndex)
        {
            if (startIndex < 0 || endIndex > _internalString.Length || endIndex < startIndex)
                return null;
            return (otString) _internalString.Substring(startIndex, endIndex - startIndex);
        }

        // Core interface for creating a substring.
        public override otString CreateSubstring(int startIndex, int endIndex)
        {
            return Substring(startIndex, endIndex);
        }

        #endregion

        #region Helper functions

        // Returns a string representation of the object that is safe to use to print in both Objective-C and C# platforms
        public override string ToPlatformString()
        {
            return _internalString;
        }

        #endregion

        #region otSortable

        /// <summary>
        /// Throws otIncomparableException when other does not implement IString, or when either
        /// side's CanCompare refuses the pair for this attribute. Otherwise the order comes from
        /// otStringExtensions.Compare.
        /// </summary>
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

        public override long GetHash(long initval = 0L)
        {
            return otStringExtensions.GetHash(this, initval);
        }
    }
}
