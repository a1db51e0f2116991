/*
 * Adds the parameter to the value as doubles. Both are converted with TryConvert, with 0.0 as the
 * default.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;
using BiblePlus.Extensions;

namespace BiblePlus.Views.ValueConverters
{
    public class OffsetValueConverter : MarkupValueConverter<OffsetValueConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var offset = parameter.TryConvert( 0.0 );

            return value.TryConvert( 0.0 ) + offset;
        }
    }
}
