using System;

namespace BiblePlus.Views.ValueConverters
{
    /// <summary>
    /// Converter to determine if the value passed in is not null. returns TRUE in that
    /// case, otherwise FALSE.
    /// </summary>
    public class NotNullValueConverter : MarkupValueConverter<NotNullValueConverter>
    {
        #region Overrides of MarkupValueConverter<NotNullValueConverter>

        /// <summary>
        /// Strings count as non-null even when they are empty.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null;
        }

        #endregion
    }
}
