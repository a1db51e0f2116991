/*
 * Returns whether the parameter is the first item of an enumerable value; other values give false.
 */
using System;
using System.Collections;
using System.Linq;

namespace BiblePlus.Views.ValueConverters
{
    public class IsFirstItemValueConverter : MarkupValueConverter<IsFirstItemValueConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var enumerable = value as IEnumerable;

            if (enumerable != null)
            {
                // The comparison is by reference, since both sides are object, and an empty
                // sequence's first item is null, so a null parameter then returns true.
                return enumerable.Cast<object>().FirstOrDefault() == parameter;
            }

            return false;
        }
    }
}
