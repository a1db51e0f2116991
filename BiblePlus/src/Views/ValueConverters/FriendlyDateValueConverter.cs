/*
 * Formats a DateTime as a localized "Today" or "Yesterday" when it falls on the current or
 * previous local day, and otherwise as a date string; non-DateTime values give null.
 */
using core;
using core.melreTor;
using System;

namespace BiblePlus.Views.ValueConverters
{
    public class FriendlyDateValueConverter : MarkupValueConverter<FriendlyDateValueConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is DateTime)
            {
                var date = (DateTime) value;
                
                // Only the date parts are compared, so any time on today's date matches.
                if (DateTime.Now.Date == date.Date)
                {
                    return IoC.Get<ILocalization>().Localize("Today");    
                }

                if (DateTime.Now.AddDays(-1).Date == date.Date)
                {
                    return IoC.Get<ILocalization>().Localize("Yesterday");
                }
                
                // A string parameter is used as the format; otherwise the abbreviated month, day
                // and four-digit year are written in the binding's culture.
                return date.ToString(parameter as string ?? "MMM d, yyyy", culture);
            }

            return null;
        }
    }
}
