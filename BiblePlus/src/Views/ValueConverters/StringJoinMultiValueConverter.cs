/*
 * Joins only the string values among the bound values, using the parameter as the separator, or a
 * newline if it is absent. A null array gives null.
 */
using System;
using System.Globalization;
using System.Linq;
using JetBrains.Annotations;

namespace BiblePlus.Views.ValueConverters
{
    public class StringJoinMultiValueConverter : MarkupMultiValueConverter< StringJoinMultiValueConverter >
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
                return null;

            return string.Join(parameter as string ?? Environment.NewLine, values.OfType<string>() );
        }
    }
}
