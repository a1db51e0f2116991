/*
 * Uses the string parameter as a composite format with the bound values as arguments: "{0} {1}"
 * with ["Gen", "1"] gives "Gen 1".
 */
using System;
using System.Globalization;
using JetBrains.Annotations;

namespace BiblePlus.Views.ValueConverters
{
    public class StringFormatMultiValueConverter : MarkupMultiValueConverter< StringFormatMultiValueConverter >
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var format = parameter as string;

            return format == null ? null : string.Format(format, values);
        }
    }
}
