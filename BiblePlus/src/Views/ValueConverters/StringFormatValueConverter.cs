/*
 * Formats the single bound value with the string parameter as a composite format. A non-string
 * parameter gives null.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;

namespace BiblePlus.Views.ValueConverters
{
    public class StringFormatValueConverter : MarkupValueConverter<StringFormatValueConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var format = parameter as string;

            return format != null ? string.Format(format, value) : null;
        }
    }
}
