/*
 * Defines the abstract mutable string type. Its conversion operators and factories all go through
 * otCSStringBuilder, so every instance created here is that concrete type. The abstract members
 * declare the in-place editing, searching, trimming and index-form API that the subclass
 * implements. Comparison only accepts another otMutableString with no attribute name and hands the
 * ordering to otStringUtilities.Stricmp. JSON output writes the platform text as a plain string
 * value.
 */
using System;
using core.talleVia.json;
using core.talleVia.prideDexs;
using core.talleVia.prideDexs.windows;
using core.talleVia.util;

namespace core.talleVia.types
{
  internal abstract class otMutableString : otObject, IString, IJsonSerializable
  {
    #region Conversion.

    /// <summary>
    /// Null maps to null. Otherwise the value is downcast to otCSStringBuilder, which throws
    /// InvalidCastException for any other subclass, and that type's own string conversion produces
    /// the text.
    /// </summary>
    public static implicit operator string(otMutableString value)
    {
      return value == null ? null : (string)(otCSStringBuilder)value;
    }

    /// <summary>
    /// A null string yields a null reference rather than an empty builder. Non-null input is
    /// converted by the string conversion defined on otCSStringBuilder.
    /// </summary>
    public static implicit operator otMutableString(string value)
    {
      return value == null ? null : (otCSStringBuilder)value;
    }

    public static explicit operator char[](otMutableString value)
    {
      // ToCharArray returns a new array, so writing to the result never changes this string.
      return value == null ? null : value.ToPlatformString().ToCharArray();
    }

    public static explicit operator otString(otMutableString value)
    {
      // Null stays null. Otherwise ToOTString builds an otString from the current text.
      return value == null ? null : value.ToOTString();
    }

    private void convHelper() { }

    public static otMutableString CreateMutableString()
    {
      // default(string) passes a null that is typed as string, which picks the string constructor
      // among the string, char[], otString and otMutableString overloads that a bare null would
      // leave ambiguous.
      return new otCSStringBuilder(default(string));
    }

    public static otMutableString CreateMutableString(int initialCapacity)
    {
      return new otCSStringBuilder(initialCapacity);
    }

    public static otMutableString CreateMutableString(int initialCapacity, int resizeAmount)
    {
      return new otCSStringBuilder(initialCapacity);
    }

    public static otMutableString CreateMutableString(string str, int str_len)
    {
      return new otCSStringBuilder(str);
    }

    public static otMutableString CreateMutableString(char[] copy)
    {
      return new otCSStringBuilder(copy);
    }

    public static otMutableString CreateMutableString(char[] wrapStr, int str_len, bool noCopy)
    {
      return new otCSStringBuilder(wrapStr);
    }

    public static otMutableString CreateMutableString(string copy)
    {
      return new otCSStringBuilder(copy);
    }

    public static otMutableString CreateMutableString(otString copy)
    {
      return new otCSStringBuilder(copy);
    }

    public static otMutableString CreateMutableString(otMutableString copy)
    {
      return new otCSStringBuilder(copy);
    }

    /// <summary>
    /// Reads only the "mString" entry. A null dictionary, a missing key, or a value that is not
    /// already an otMutableString yields null. Otherwise the result is a new copy, not the stored
    /// instance.
    /// </summary>
    public static otMutableString CreateMutableStringFromJSONDictionary(otDictionary dict)
    {
      otMutableString result = null;

      if (dict != null)
      {
        otMutableString s = dict.GetValueForKey("mString") as otMutableString;
        if (s != null)
          result = CreateMutableString(s);
      }

      return result;
    }
    #endregion

    #region Factories

    public static otMutableString CreateMutableStringWithFormat(string format, params object[] args)
    {
      // Uses the printf translation in otStringExtensions.PrintF. That method returns null when
      // formatting throws, and this method passes that null on to CreateMutableString(string).
      return CreateMutableString(otStringExtensions.PrintF(format, args));
    }

    public static otMutableString MutableStringWithFormat(string format, params object[] args)
    {
      // Unlike CreateMutableStringWithFormat, this method delegates formatting to
      // otString.CreateStringWithFormat.
      return CreateMutableString(otString.CreateStringWithFormat(format, args));
    }

    public virtual void AppendFormat(string format, params object[] args)
    {
      Append(otObjectFactory.CreateFormatString(format, args));
    }

    public static otMutableString StringWithString(otString copy)
    {
      // A null copy still produces a new builder; it simply receives Append(null) instead of the
      // copy's text.
      return copy == null ? StringWithWChars(null) : StringWithWChars(copy.ToPlatformString());
    }

    public static otMutableString StringWithString(otMutableString copy)
    {
      return copy == null ? StringWithWChars(null) : StringWithWChars(copy.ToPlatformString());
    }

    /// <summary>
    /// Builds an empty builder first and then appends, so the result goes through the subclass's
    /// Append path, with startIndex left at its default of -1.
    /// </summary>
    public static otMutableString StringWithWChars(string copy)
    {
      otMutableString str = CreateMutableString();
      str.Append(copy);
      return str;
    }

    public static otMutableString StringWithInteger(long value)
    {
      otMutableString str = CreateMutableString();
      str.AppendInt64(value);
      return str;
    }
    #endregion

    #region Constructors

    protected otMutableString() { }

    #endregion

    #region Comparison

    /// <summary>
    /// Rejects the comparison in three cases: a null other, this side refusing, or the other side
    /// refusing. Both sides are asked because another otSortable type can apply its own rule.
    /// Because CanCompare requires an otMutableString and a null attribute name, any attribute name
    /// throws otIncomparableException.
    /// </summary>
    public override long CompareToObject(otSortable other, string attributeNameRef)
    {
      if (other == null)
      {
        throw new otIncomparableException(GetType().Name, null, null, attributeNameRef);
      }

      if (!CanCompare(other, attributeNameRef) || !other.CanCompare(this, attributeNameRef))
      {
        otObject otRightObject = other as otObject;
        throw new otIncomparableException(GetType().Name, otRightObject.GetType().Name, null, attributeNameRef);
      }

      var otLeftIString = other as otMutableString;
      // Reaching this line means both CanCompare checks passed, so the cast to otMutableString has
      // succeeded.
      return otStringUtilities.Stricmp(this, otLeftIString);
    }

    public override bool CanCompare(otSortable toObject, string attributeNameRef)
    {
      return toObject is otMutableString && attributeNameRef == null;
    }

    public override long CompareToObject(otSortable other)
    {
      // Same as the two-argument form with no attribute name, which is the only form CanCompare
      // accepts.
      return CompareToObject(other, null);
    }
    #endregion

    #region IString Implementation

    public override otString ToOTString()
    {
      // Takes a snapshot of the current text; later edits to this builder are not reflected in the
      // returned otString.
      return otString.CreateString(ToPlatformString());
    }

    public virtual otMutableString ToOTMutableString()
    {
      // Returns a new copy rather than this instance, so callers may edit the result
      // independently.
      return CreateMutableString(this);
    }

    /// <summary>
    /// The remaining members are what each concrete subclass must supply. The factories,
    /// conversions, comparison and JSON output above all rely on ToPlatformString.
    /// </summary>
    public abstract string ToPlatformString();

    public abstract int Length();

    public abstract int CountOccurancesOf(char c);

    public abstract int IndexOf(int startIndex, char c);

    public abstract int LastIndexOf(char c);

    public abstract int ToInt32_FromHex();

    public abstract override long GetHash(long initval = 0);

    public abstract otString Substring(int startIndex, int endIndex);

    public abstract otString CreateSubstring(int startIndex, int endIndex);

    public abstract otArray<otString> Explode(string delimiters);

    public abstract otArray<otString> Explode(char delimiter);

    public abstract otArray<otString> Explode(char delimiter, char ignoreDelimiterInNestingWithStartChar, char ignoreDelimiterInNestingWithEndChar);

    public abstract otArray<otInt64> ExplodeToInt64(char delimiter);

    public abstract void GetCharString(char[] buffer, int MaxLength);

    public abstract void Clear();

    public abstract char CharAt(int index);

    public abstract void Append(char c);

    public abstract void Append(string str, int startIndex, int length);
    public abstract void AppendInt32(int intValue);
    public abstract void AppendInt64(long intValue);
    public abstract void AppendDouble(double doubleValue);
    public abstract void AppendDoubleWithPrecision(double doubleValue, int precision);

    public abstract void Append(string str, int startIndex = -1);

    public abstract void AppendIntInHex(int intValue, bool include0x = false);

    public abstract void AppendInt64InHex(long intValue, bool include0x = false);

    public abstract void AppendUTF8String(byte[] str, int count = -1);
    public abstract void Append(char[] str, int startIndex = -1);

    public abstract void GetNullTerminedBytesInASCII(byte[] str, int maxLen);

    public abstract void InsertAt(int index, string str);

    public abstract void Prepend(string str);

    public abstract void RemoveCharAt(int index);

    public abstract void RemoveSubstring(int index, int len);

    public abstract void Strcpy(char[] src);

    public abstract void Strncpy(string str, int count);

    public abstract void Strncpy(string str, int startIndex, int count);

    public abstract void Strcpy(string src);

    public abstract void ToLowerCase();

    public abstract void ToUpperCase();

    public abstract void SetToSubstring(int startIndex, int length);

    public abstract void ReplaceCharAt(char c, int index);

    public abstract bool Replace(char c, char replacement);

    public abstract void ReplaceOneTime(string pattern, string replacement);

    public abstract void ReplaceOneTime(int index, string pattern, string replacement); //other code can change the length of the string, so we allow replacing later in the string

    public abstract bool Replace(string pattern, string replacement, bool caseSensitive = false);

    public abstract bool Equals(string str, bool caseSensitive = true);

    public abstract bool EndsWith(string str, bool caseSensative);

    public abstract void TrimWhitespace();

    public abstract void TrimPunctuation();

    public abstract void Trim(string charsToTrim);

    public abstract void TrimStart(string charsToTrim);

    public abstract void TrimEnd(string charsToTrim);

    public abstract bool StartsWith(string str, bool caseSensitive);

    public abstract otMutableString CreateCopy();

    public abstract void RemoveAllPunctuation(bool contextSensitiveSingleQuote);
    public abstract void RemoveAllOccurancesOfCharactersInList(string list);
    public abstract void RemoveAllNumbers();
    public abstract void ConvertStringToSimpleSearchForm();
    public abstract void ConvertStringToSearchIndexForm();
    public abstract void ConvertStringToLookupIndexForm();
    public abstract void ConvertStringToIndexForm(bool useLookupForm);
    public abstract void ConvertePointedPresentationFormShinToUnpointedShin();
    public abstract void ConvertToDisplayForm();

    // -----------------HTML SPECIFIC METHODS--------------------------
    public abstract void ReplaceHTMLSpecialCharacters();
    #endregion

    #region Serializable

    /// <summary>
    /// Serializes as a JSON string built from ToPlatformString.
    /// </summary>
    public virtual IJsonValue ToJsonValue()
    {
      return otJsonUtility.CreateString(ToPlatformString());
    }
    #endregion
  }
}
