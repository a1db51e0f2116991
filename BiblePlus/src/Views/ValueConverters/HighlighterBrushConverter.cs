/*
 * Blends a highlight color over a fixed pale background into an opaque brush, and a strength value
 * sets how much of the highlight shows. The first long and the first Color among the bound values
 * are used, in any order.
 */
using System;
using System.Linq;
using System.Windows.Media;

namespace BiblePlus.Views.ValueConverters
{
    public class HighlighterBrushConverter : MarkupMultiValueConverter<HighlighterBrushConverter>
    {
        #region Overrides of MarkupMultiValueConverter<HighlighterBrushConverter>

        public override object Convert(
            object[] values,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // If there is no long or no Color, First throws and the catch returns a new brush with
            // its default color.
            try
            {
                var strength = values.OfType<long>().First();
                var color    = values.OfType<Color>().First();
                var backBackgroundColor = new Color
                {
                    A = (byte)255,
                    R = (byte)255,
                    G = (byte)252,
                    B = (byte)230
                };

                // Strength maps linearly to opacity from 0.7 to 1.0 as it goes from 0 to 100, e.g.
                // 50 gives (0.7 + 0.15) * 255 = 216.
                color.A = (byte)((0.7 + ((strength * 0.01) * 0.3)) * 255);

                // The highlight is weighted by its opacity and the background by the remainder.
                // The two are then added and made fully opaque, so the result does not depend on
                // what lies behind it.
                var highlighterColor = Color.Multiply(color, color.A / 255.0f);
                var backgroundColor  = Color.Multiply(backBackgroundColor, 1.0f - (color.A / 255.0f));

                var fillcolor = Color.Add(highlighterColor, backgroundColor);

                fillcolor.A = (byte)255;

                return new SolidColorBrush(fillcolor);

            }
            catch
            {
                return new SolidColorBrush();
            }
        }
        #endregion
    }
}
