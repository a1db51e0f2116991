/*
 * Multi-binding converter that yields true only when every bool among the bound values is true;
 * values of other types are skipped, and a null array gives false.
 */
using System;
using System.Linq;

namespace BiblePlus.Views.ValueConverters
{
    public class AndMultiValueConverter : MarkupMultiValueConverter<AndMultiValueConverter>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return values != null
                ? values.OfType<bool>().All(x => x)
                : false;
        }
    }
}
