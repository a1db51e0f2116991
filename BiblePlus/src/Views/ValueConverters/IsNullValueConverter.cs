using System;

namespace BiblePlus.Views.ValueConverters
{
    /// <summary>
    /// Converter to determine if the value passed in is null. Returns TRUE in that
    /// case, otherwise FALSE.
    /// </summary>
    public class IsNullValueConverter : MarkupValueConverter<IsNullValueConverter>
    {
        #region Overrides of MarkupValueConverter<IsNullValueConverter>

        /// <summary>
        /// Never throws. Any non-null value, including an empty string, gives false.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null;
        }

        #endregion
    }
}
