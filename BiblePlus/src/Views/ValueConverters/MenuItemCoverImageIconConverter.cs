using core.talleVia.graphics;
using core.talleVia.image;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BiblePlus.Views.ValueConverters
{
    /// <summary>
    /// Wraps a core image as a 20-pixel-high Image for a menu icon.
    /// </summary>
    public class MenuItemCoverImageIconConverter : MarkupValueConverter<MenuItemCoverImageIconConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var image = value as IImage;

            // Null or a value that is not an IImage throws instead of returning null.
            if (image == null)
            {
                throw new ArgumentException("value is not an IImage");
            }

            // Here we are actually returning an Image and this can cause problems since there is no translation
            // between an Image and an ImageSource. We may need to figure out a way to return a ImageSource
            var icon = new Image {Height = 20, Source = image.ToBitmapFrame()};


            // When the bitmap cannot be produced, null is returned so that no empty icon is shown.
            if (icon.Source == null)
            {
                return null;
            }

            return icon;
        }
    }
}
