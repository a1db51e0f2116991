/*
 * Returns true when the IList in the first bound value contains every other bound value; if the
 * first value is not a list, the result is false.
 */
using System;
using System.Collections;

namespace BiblePlus.Views.ValueConverters
{
    public class ListContainsMultiValueConverter : MarkupMultiValueConverter<ListContainsMultiValueConverter>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var list = values[0] as IList;

            if (list != null)
            {
                // The loop stops at the first missing item. With only the list bound, it never
                // runs and the result is true.
                for (var i = 1; i < values.Length; i++)
                {
                    if (!list.Contains(values[i]))
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }
    }
}
