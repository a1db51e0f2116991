/*
 * Returns DependencyProperty.UnsetValue for every input, so a binding using it falls back to its
 * FallbackValue or the property's default.
 */
using core;
using core.melreTor;
using System;
using System.Windows;

namespace BiblePlus.Views.ValueConverters
{
    public class WindowTypeFromWindowIdConverter : MarkupValueConverter<WindowTypeFromWindowIdConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
