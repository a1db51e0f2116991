/*
 * Returns true for null, an empty ICollection or an IEnumerable with no first item, and false for
 * a collection or sequence that has items.
 */
using System;
using System.Collections;

namespace BiblePlus.Views.ValueConverters
{
    public class NullOrEmptyValueConverter : MarkupValueConverter<NullOrEmptyValueConverter>
    {
        #region Overrides of MarkupValueConverter<NullOrEmptyValueConverter>

        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return true;
            }

            var col = value as ICollection;

            if (col != null)
            {
                return col.Count == 0;
            }

            var enu = value as IEnumerable;
            
            if (enu != null)
            {
                // MoveNext is called once, so only the first item is produced; an empty string
                // counts as empty.
                return !enu.GetEnumerator().MoveNext();
            }
            
            // A value that is neither a collection nor a sequence, such as an int, is also treated
            // as empty.
            return true;
        }

        #endregion
    }
}
