/*
 * Returns true when the bound value is absent from a collection passed as the converter parameter,
 * which may be an IEnumerable or a CollectionViewSource with an enumerable Source.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Data;

namespace BiblePlus.Views.ValueConverters
{
    public class DoesNotContainValueConverter : MarkupValueConverter<DoesNotContainValueConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var collection = parameter as IEnumerable;

            if (collection == null)
            {
                // A CollectionViewSource is not itself enumerable, so its Source is searched
                // instead.
                var viewSource = parameter as CollectionViewSource;
                
                if (viewSource != null)
                {
                    collection = viewSource.Source as IEnumerable;
                }
            }

            if (collection != null)
            {
                return !collection.Cast<object>().Contains(value);
            }
            
            // Without a usable collection the result is false, as if the value were contained.
            return false;
        }
    }
}
