/*
 * Tests whether the bound value is an instance of the Type given as the parameter, derived types
 * included. A missing or non-Type parameter throws, and a null value gives null rather than false.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;

namespace BiblePlus.Views.ValueConverters
{
    public class ObjectTypeConverter : MarkupValueConverter<ObjectTypeConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            var type = parameter as Type;

            if (type == null)
                throw new ArgumentException("Parameter must be a System.Type");

            if (value == null)
                return null;

            return type.IsInstanceOfType( value );
        }
    }
}
