/*
 * Reads the Left side of a Thickness as a double, and builds a uniform Thickness from a number
 * when converting back; it works the other way round from DoubleToThicknessConverter.
 */
using System;
using System.Windows;

namespace BiblePlus.Views.ValueConverters
{
    public class ThicknessToDoubleConverter : MarkupValueConverter<ThicknessToDoubleConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-Thickness values, including null, give 0.
            return ((value as Thickness?) ?? new Thickness(0)).Left;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new Thickness(System.Convert.ToDouble(value));
        }
    }
}
