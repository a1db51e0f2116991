/*
 * Converts the value to the Type given as the parameter with Convert.ChangeType. A non-Type
 * parameter or a null value gives null.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;

namespace BiblePlus.Views.ValueConverters
{
    public class TypeCastValueConverter : MarkupValueConverter<TypeCastValueConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(parameter is Type))
                return null;

            if (value == null)
                return null;

            return System.Convert.ChangeType(value, (Type)parameter);
        }
    }
}
