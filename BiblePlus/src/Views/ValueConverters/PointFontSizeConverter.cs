using System;
using System.Windows;

namespace BiblePlus.Views.ValueConverters
{
    /// <summary>
    /// This class appends 'pt' to the end of a number to make it a font size readable in XAML views
    /// </summary>
    public class PointFontSizeConverter : MarkupValueConverter<PointFontSizeConverter>
    {
        /// <summary>
        /// One shared FontSizeConverter is created on first use.
        /// </summary>
        private static readonly Lazy<FontSizeConverter> Converter =
            new Lazy<FontSizeConverter>(() => new FontSizeConverter());

        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // For example, 12 becomes "12pt", which converts to 16 device-independent pixels (12 ×
            // 96 / 72).
            return Converter.Value.ConvertFrom($"{value}pt");
        }
    }
}
