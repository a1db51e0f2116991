/*
 * Returns whether the bound value equals the converter parameter using the value's Equals; a null
 * value or null parameter throws ArgumentNullException.
 */
using System;

namespace BiblePlus.Views.ValueConverters
{
    internal class IsEqualValueConverter : MarkupValueConverter<IsEqualValueConverter>
    {
        #region Overrides of MarkupValueConverter<IsEqualValueConverter>

        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            // No type conversion is done, so a string parameter "1" does not equal an int 1.
            return value.Equals(parameter);
        }

        #endregion
    }
}
