/*
 * Converts a number into a uniform Thickness with that value on all four sides, and back by
 * reading the Left side.
 */
using System;
using System.Windows;

namespace BiblePlus.Views.ValueConverters
{
    public class DoubleToThicknessConverter : MarkupValueConverter<DoubleToThicknessConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                return new Thickness(System.Convert.ToDouble(value));
            }

            // Null yields UnsetValue, so the binding uses its fallback or the property's default.
            return DependencyProperty.UnsetValue;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-Thickness value reads as Thickness(0), giving 0.
            return ((value as Thickness?) ?? new Thickness(0)).Left;
        }
    }
}
