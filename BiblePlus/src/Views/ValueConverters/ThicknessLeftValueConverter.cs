/*
 * Builds an indent margin. Left is the value times the parameter multiplier, and top is fixed at
 * 3. For example, 2 with parameter 10 gives Thickness(20, 3, 0, 0). A null value gives an all-zero
 * Thickness.
 */
using System;
using System.Windows;
using System.Globalization;
using JetBrains.Annotations;
using BiblePlus.Extensions;

namespace BiblePlus.Views.ValueConverters
{
    public class ThicknessLeftValueConverter : MarkupValueConverter<ThicknessLeftValueConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return new Thickness();

            var val = value.TryConvert( 0 );
            var mult = parameter.TryConvert( 1 );

            return new Thickness(val * mult, 3, 0, 0);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var thickness = value.TryConvert( new Thickness() );
            var mult = parameter.TryConvert( 1 );
            // Left is cast to int before the integer division, so Left 25 with multiplier 10 gives
            // 2. A zero multiplier gives 0.
            return mult == 0 ? (object)0 : (int)thickness.Left / mult;
        }
    }
}
