/*
 * Supplies string.Format with a custom formatter that renders every placeholder in invariant
 * culture. It is the formatter used for the format strings that otStringExtensions builds from
 * printf-style specifiers.
 */
using System;

namespace core.talleVia.types
{
  internal class otFormatProvider : IFormatProvider, ICustomFormatter
  {
    public static readonly otFormatProvider Instance = new otFormatProvider();

    public object GetFormat(Type formatType)
    {
      if (formatType != typeof(ICustomFormatter)) return null;
      return this;
    }

    public string Format(string format, object arg, IFormatProvider formatProvider)
    {
      // Fix doubles coming in as Decimal
      if (format != null)
      {
        if (format.Contains("F"))
        {
          arg = Convert.ToDouble(arg);
        }
        else if (format.Contains("W"))
        {
          // "W" is the marker that TryBuildMatchFormat emits for %c. The format is cleared because
          // a char takes no format string.
          arg = Convert.ToChar(arg);
          format = null;
        }
      }

      return (arg as IFormattable)?.ToString(format, System.Globalization.CultureInfo.InvariantCulture) ?? arg?.ToString();
    }
  }
}
