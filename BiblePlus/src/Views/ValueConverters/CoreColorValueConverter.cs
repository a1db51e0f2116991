/*
 * Converts between the core IColor type and the WPF Color struct with the AsWindowsColor and
 * AsCoreColor calls; inputs of any other type give null.
 */
using core.talleVia.graphics;
using System;
using System.Windows.Media;

namespace BiblePlus.Views.ValueConverters
{
    public class CoreColorValueConverter : MarkupValueConverter<CoreColorValueConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var color = value as IColor;

            // The result is a nullable Color, so a non-IColor value comes back as null rather than
            // as a default Color.
            Color? asWindowsColor = (value is IColor) ? color.AsWindowsColor() : (Color?)null;

            return asWindowsColor;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is Color))
            {
                return null;
            }

            return ((Color)value).AsCoreColor();
        }
    }
}
