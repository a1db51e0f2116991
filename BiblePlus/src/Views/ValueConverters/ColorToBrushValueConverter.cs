/*
 * Converts a Color to a new SolidColorBrush and a SolidColorBrush back to its Color, for two-way
 * bindings; mismatched types give null in either direction.
 */
using System;
using System.Windows.Media;

namespace BiblePlus.Views.ValueConverters
{
    /// <summary>
    /// Converts a Color to solidcolor brush and the reverse
    /// </summary>
    public class ColorToBrushValueConverter : MarkupValueConverter<ColorToBrushValueConverter>
    {
        #region Overrides of MarkupValueConverter<ColorToBrushValueConverter>

        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Color)
            {
                // A new brush is created on every conversion, so brushes are never shared between
                // bindings.
                return new SolidColorBrush((Color)value);
            }
            
            return null;
        }

        public override object ConvertBack(
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only solid brushes convert back; gradient or other brushes return null.
            var brush = value as SolidColorBrush;

            if (brush != null)
            {
                return brush.Color;    
            }

            return null;
        }

        #endregion
    }
}
