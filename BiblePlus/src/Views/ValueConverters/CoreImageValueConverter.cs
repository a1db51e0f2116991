/*
 * Turns a core IImage into a WPF bitmap frame through ToBitmapFrame for use in bindings. A null
 * value passes through as null, and any other type throws ArgumentException.
 */
using System;
using core.talleVia.graphics;
using core.talleVia.image;

namespace BiblePlus.Views.ValueConverters
{
    internal class CoreImageValueConverter : ValueConverterBase
    {
        protected override object ConvertCore( object value, Type targetType, object parameter)
        {
            if (value == null)
                return null;

            var coreImage = value as IImage;

            if ( !( value is IImage ) )
                throw new ArgumentException( "value is not an IImage" );

            return coreImage.ToBitmapFrame();
        }
    }
}
