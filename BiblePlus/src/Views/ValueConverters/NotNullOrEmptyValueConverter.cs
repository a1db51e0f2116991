/*
 * Returns true for a collection or sequence with at least one item; null, and values that are
 * neither ICollection nor IEnumerable, give false.
 */
using System;
using System.Collections;

namespace BiblePlus.Views.ValueConverters
{
    public class NotNullOrEmptyValueConverter : MarkupValueConverter<NotNullOrEmptyValueConverter>
    {
        #region Overrides of MarkupValueConverter<NotNullOrEmptyValueConverter>

        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return false;
            }

            var col = value as ICollection;

            if (col != null)
            {
                // ICollection is checked first, so its Count is used without enumerating.
                return col.Count > 0;
            }

            var enu = value as IEnumerable;

            if (enu != null)
            {
                // Only the first item is fetched. A string is IEnumerable, so a non-empty string
                // counts as not empty.
                return enu.GetEnumerator().MoveNext();
            }

            return false;
        }

        #endregion
    }
}
