/*
 * Adapts delegates into an IValueConverter. The forward delegate is required and is checked when
 * the converter is built, and the backward one is optional. Both receive only the value, so target
 * type, parameter and culture are ignored.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using JetBrains.Annotations;

namespace BiblePlus.Views.ValueConverters
{
    public class FuncValueConverter : IValueConverter
    {
        [NotNull]
        private readonly Func<object, object> _convert;

        [CanBeNull]
        private readonly Func<object, object> _convertBack;

        public FuncValueConverter([NotNull] Func<object, object> convert, [CanBeNull] Func<object, object> convertBack = null )
        {
            if (convert == null)
                throw new ArgumentNullException("convert");

            _convert = convert;
            _convertBack = convertBack;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture )
        {
            return _convert(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture )
        {
            // Without a convertBack delegate, ConvertBack returns null rather than throwing.
            return _convertBack?.Invoke(value);
        }
    }
}
