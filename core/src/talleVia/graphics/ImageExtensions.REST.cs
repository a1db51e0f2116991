/*
 * Decodes an image's stream into its first WPF bitmap frame. OnLoad caching reads the pixels
 * before the stream is disposed, and any decoding failure yields null instead of an exception.
 */
using System.Windows.Media.Imaging;
using core.talleVia.image;

namespace core.talleVia.graphics
{
    public static class ImageExtensions
    {
        public static BitmapFrame ToBitmapFrame(this IImage image)
        {
            using (var stream = image.OpenStream())
            {
                try
                {
                    return
                        BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat,
                            BitmapCacheOption.OnLoad).Frames[0];
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
