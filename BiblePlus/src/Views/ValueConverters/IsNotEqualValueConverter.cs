/*
 * Returns the negation of value.Equals(parameter); a null value or null parameter throws
 * ArgumentNullException instead of returning a result.
 */
using System;

namespace BiblePlus.Views.ValueConverters
{
    internal class IsNotEqualValueConverter : MarkupValueConverter<IsNotEqualValueConverter>
    {
        public override object Convert(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            // No conversion is done first, so a string "1" and an int 1 compare as not equal.
            return !value.Equals(parameter);
        }
    }
}
