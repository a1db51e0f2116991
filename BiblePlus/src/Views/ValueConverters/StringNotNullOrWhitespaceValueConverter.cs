/*
 * Passes the value to NotNullOrWhiteSpace as a string, where a non-string becomes null, and
 * returns the result.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;
using core.pelmeTia;

namespace BiblePlus.Views.ValueConverters
{
    public class StringNotNullOrWhitespaceValueConverter : MarkupValueConverter<StringNotNullOrWhitespaceValueConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string).NotNullOrWhiteSpace();
        }
    }
}
