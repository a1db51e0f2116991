/*
 * Turns a Color into a 16 by 16 Image control filled with that color, for use as a menu icon; any
 * other value gives null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BiblePlus.Views.ValueConverters
{
    public class ColorMenuIconConverter : MarkupValueConverter<ColorMenuIconConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is Color))
            {
                return null;
            }

            var color = (Color)value;

            var icon = new Image
            {
                Height = 16,
                Width = 16
            };

            // The rectangle is 20 by 20 while the Image is 16 by 16; the Image's default stretch
            // scales the drawing to fit.
            var drawingImage = new DrawingImage(
                new GeometryDrawing(
                    new SolidColorBrush(color),
                    null,
                    new RectangleGeometry(new Rect(0, 0, 20, 20))));

            // Freezing makes the drawing read-only, so it can be shared and used across threads.
            drawingImage.Freeze();

            icon.Source = drawingImage;

            if (icon.Source == null)
            {
                return null;
            }

            return icon;
        }
    }
}
