/*
 * Returns the first bound value that is neither null nor DependencyProperty.UnsetValue, so
 * [UnsetValue, null, "x"] gives "x". If no value qualifies, it returns null.
 */
using System;
using System.Linq;
using System.Windows;
using System.Globalization;
using JetBrains.Annotations;

namespace BiblePlus.Views.ValueConverters
{
    public class NotNullFallbackConverter : MarkupMultiValueConverter<NotNullFallbackConverter>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.FirstOrDefault( o => o != null && o != DependencyProperty.UnsetValue );
        }
    }
}
