using System.Windows;
using System;
using core.pelmeTia;

namespace BiblePlus.Views.ValueConverters
{
    /// <summary>
    /// Shows the element for true and collapses it otherwise.
    /// </summary>
    public class BooleanVisibilityValueConverter : ValueConverterBase
    {
        protected override object ConvertCore(object value, Type targetType, object parameter)
        {
            return value is bool b && b ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public class InvertBooleanVisibilityValueConverter : ValueConverterBase
    {
        protected override object ConvertCore(object value, Type targetType, object parameter)
        {
            try
            {
                // Convertible values are inverted; any other non-null value collapses and only
                // null shows.
                return (value is IConvertible ? System.Convert.ToBoolean(value) : value != null) ? Visibility.Collapsed : Visibility.Visible;
            }
            catch
            {
                // Conversion failures collapse rather than show.
                return Visibility.Collapsed;
            }
        }
    }

    public class StringNotNullOrEmptyVisibilityValueConverter : BooleanVisibilityValueConverter
    {
        protected override object ConvertCore(object value, Type targetType, object parameter)
        {
            // Calls ToString on a non-null value; a null value counts as empty.
            return base.ConvertCore(value != null && !value.ToString().IsNullOrEmpty(), targetType, parameter);
        }
    }

    public class StringIsNullOrEmptyVisibilityValueConverter : BooleanVisibilityValueConverter
    {
        protected override object ConvertCore(object value, Type targetType, object parameter)
        {
            return base.ConvertCore(value == null || value.ToString().IsNullOrEmpty(), targetType, parameter);
        }
    }
}
