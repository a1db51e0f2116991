/*
 * Multi-binding converter that reports whether all bound values equal the first one, comparing
 * with Equals and treating two nulls as equal.
 */
using core.pelmeTia;
using System;
using System.Linq;

namespace BiblePlus.Views.ValueConverters
{
    public class AreEqualMultiValueConverter : MarkupMultiValueConverter<AreEqualMultiValueConverter>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or empty array yields null rather than false.
            if (values.IsNullOrEmpty())
            {
                return null;
            }

            if (values.Length == 1)
            {
                return true;
            }

            // Each later value is compared only with values[0], e.g. [1, 1, 2] fails at the third
            // item.
            return values.Skip(1).All(x => AreEqual(values[0], x));
        }
        
        private bool AreEqual(object first, object second)
        {
            if (first == null && second == null)
            {
                return true;
            }
            
            if (first == null || second == null)
            {
                return false;
            }

            return first.Equals(second);
        }
    }
}
