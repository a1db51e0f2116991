/*
 * Returns a Color with the same red, green and blue but alpha 0. Values that are not a Color pass
 * through unchanged rather than becoming null.
 */
using System;
using System.Windows.Media;

namespace BiblePlus.Views.ValueConverters
{
    public class MakeTransparentValueConverter : MarkupValueConverter<MakeTransparentValueConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Color)
            {
                return MakeTransparent((Color) value);
            }

            return value;
        }
        
        private static Color MakeTransparent(Color color)
        {
            return Color.FromArgb(0, color.R, color.G, color.B);
        }
    }
}
