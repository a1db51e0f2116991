/*
 * Unboxes a long and narrows it to int; the value must be a boxed long, or the cast throws.
 */
using System;

namespace BiblePlus.Views.ValueConverters
{
    public class AsIntValueConverter : MarkupValueConverter<AsIntValueConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (int)(long)value;
        }
    }
}
