/*
 * Converts between the core color interface and WPF colors, keeping all four channels. A null core
 * color becomes the default, fully transparent black.
 */
using core.talleVia.graphics;

namespace core.talleVia.graphics
{
    public static class ColorExtenions
    {
        public static System.Windows.Media.Color AsWindowsColor(this IColor color)
        {
            return color == null ? default(System.Windows.Media.Color) : System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static IColor AsCoreColor(this System.Windows.Media.Color color)
        {
            return new otColor(color.R, color.G, color.B, color.A);
        }
    }
}
