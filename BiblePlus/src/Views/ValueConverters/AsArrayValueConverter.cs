/*
 * Copies any enumerable value into a new object array, so the binding gets a snapshot. A string
 * yields an array of its chars, and a non-enumerable value, including null, gives null.
 */
using System;
using System.Collections;
using System.Linq;

namespace BiblePlus.Views.ValueConverters
{
    public class AsArrayValueConverter : MarkupValueConverter<AsArrayValueConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var collection = value as IEnumerable;

            if (!(value is IEnumerable))
            {
                return null;
            }

            return collection.OfType<object>().ToArray();
        }
    }
}
