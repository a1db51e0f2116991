/*
 * Gives true when any bound value is boolean true, so [UnsetValue, false, true] gives true. Values
 * that are not bool are ignored. A null array, or one with no true, gives false.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Practices.Prism.Mvvm;
using JetBrains.Annotations;

namespace BiblePlus.Views.ValueConverters
{
    public class OrMultiValueConverter : MarkupMultiValueConverter<OrMultiValueConverter>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
                return false;

            return values.OfType<bool>().Any( x => x );
        }
    }
}
