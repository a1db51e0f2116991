/*
 * Maps true to the wait cursor and anything else to null, which means no cursor override;
 * ConvertBack maps the wait cursor back to true.
 */
using System;
using System.Windows.Input;

namespace BiblePlus.Views.ValueConverters
{
    public class LoadingCursorValueConverter : MarkupValueConverter<LoadingCursorValueConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool && (bool) value)
            {
                return Cursors.Wait;
            }

            return null;
        }

        public override object ConvertBack(
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var cursor = value as Cursor;

            // Any other cursor, or null, converts back to false.
            if (cursor != null && cursor == Cursors.Wait)
            {
                return true;
            }

            return false;
        }
    }
}
