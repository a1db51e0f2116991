/*
 * Routes both IValueConverter calls into virtual ConvertCore and ConvertBackCore, dropping the
 * culture argument. Both hooks return null unless overridden, so subclasses override only the
 * direction they support.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using JetBrains.Annotations;

namespace BiblePlus.Views.ValueConverters
{
    public class ValueConverterBase : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertCore(value, targetType, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertBackCore(value, targetType, parameter);
        }

        protected virtual object ConvertCore(object value, Type targetType, object parameter)
        {
            return null;
        }

        protected virtual object ConvertBackCore(object value, Type targetType, object parameter)
        {
            return null;
        }
    }
}
