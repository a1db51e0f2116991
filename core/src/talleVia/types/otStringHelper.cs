/*
 * Exposes otMutableString operations to plain strings. Each call converts the input to a new
 * otMutableString through the implicit operator, runs one in-place operation, and converts the
 * result back. A null input converts to null, so those in-place calls throw
 * NullReferenceException.
 */
using System.Collections.Generic;
using core.pelmeTia;
using core.talleVia.prideDexs.windows;
using core.talleVia.util;

namespace core.talleVia.types
{
  public static class otStringHelper
  {
    public static string ConvertStringToLookupIndexForm(string @string)
    {
      otMutableString str = @string;
      str.ConvertStringToLookupIndexForm();
      return str;
    }

    public static IList<string> Explode(string @string, char delimitor)
    {
      // Splits through otMutableString.Explode and converts each otString piece back to string
      // with SafeToList.
      return ((otMutableString)@string).Explode(delimitor).SafeToList<otString, string>(x => (string)x, false);
    }

    public static string ConvertePointedPresentationFormShinToUnpointedShin(string @string)
    {
      otMutableString str = @string;
      str.ConvertePointedPresentationFormShinToUnpointedShin();
      return str;
    }

    public static string TrimPunctuation(string @string)
    {
      otMutableString str = @string;
      str.TrimPunctuation();
      return str;
    }

    public static IObject Convert(string @string)
    {
      // Returns the otMutableString created from the input itself, typed as IObject, rather than a
      // string.
      return (otMutableString)@string;
    }

    public static string ConvertStringToSearchIndexForm(string @string)
    {
      otMutableString str = @string;
      str.ConvertStringToSearchIndexForm();
      return str;
    }

    public static string RemoveAllPuctuation(string @string, bool contextSensitiveSingleQuote)
    {
      otMutableString str = @string;
      str.RemoveAllPunctuation(contextSensitiveSingleQuote);
      return str;
    }

    public static string GetStringByEscapingEntitiesForURL(string @string)
    {
      // Unlike the other helpers, this one converts through otString and otStringUtilities instead
      // of an otMutableString.
      return (string)otStringUtilities.CreateStringByEscapingEntitiesForURL((otString)@string);
    }
  }
}
