/*
 * Turns a Color, or the color of a SolidColorBrush, into gray from weighted red, green and blue
 * while keeping alpha; other values give null.
 */
using System;
using System.Windows.Media;

namespace BiblePlus.Views.ValueConverters
{
    public class GrayScaleValueConverter : MarkupValueConverter<GrayScaleValueConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Color)
            {
                return ConvertToGrayScale((Color)value);
            }

            var brush = value as SolidColorBrush;

            if (brush != null)
            {
                // A new brush is returned and the input brush is left unchanged.
                return new SolidColorBrush(ConvertToGrayScale(brush.Color));
            }  
   
            return null;
        }
    
        private static Color ConvertToGrayScale(Color color)
        {
            // Each weighted channel is truncated to a byte before summing, so white gives 76 + 150
            // + 28 = 254. The weights add to 1.0, so the sum fits in a byte.
            var avg = (byte) ((byte)(color.R*0.3) + (byte)(color.G*0.59) + (byte)(color.B*0.11));

            return new Color
            {
                A = color.A,
                R = avg,
                G = avg,
                B = avg
            };
        }
    }
}
