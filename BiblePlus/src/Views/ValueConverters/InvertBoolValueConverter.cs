/*
 * Negates a bool in both directions, so a two-way binding round-trips; values that are not bools
 * give null.
 */
using System;

namespace BiblePlus.Views.ValueConverters
{
    public class InvertBoolValueConverter : MarkupValueConverter<InvertBoolValueConverter>
    {
        #region Overrides of MarkupValueConverter<InvertBoolValueConverter>

        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                return !((bool)value);
            }

            // A null nullable bool stays null instead of being treated as false.
            return null;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                return !((bool)value);
            }

            return null;
        }

        #endregion
    }
}
