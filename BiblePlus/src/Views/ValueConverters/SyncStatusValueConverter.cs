/*
 * Turns an int sync status code into localized text for success, failure or cancellation,
 * comparing it against the status constants on the managed data manager. Other ints and non-int
 * values give null.
 */
using core;
using core.otData.managedData.windows;
using core.melreTor;
using System;

namespace BiblePlus.Views.ValueConverters
{
    public class SyncStatusValueConverter : MarkupValueConverter<SyncStatusValueConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a boxed int matches, so a long holding the same code gives null.
            if (value is int)
            {
                var intval = (int)value;

                if (intval == otManagedDataManager.SYNC_SUCCESS_STATUS_CODE)
                {
                    return IoC.Get<ILocalization>().Localize("Successful");    
                }

                if (intval == otManagedDataManager.SYNC_FAILED_STATUS_CODE)
                {
                    return IoC.Get<ILocalization>().Localize("Failed");
                }

                if (intval == otManagedDataManager.SYNC_CANCELLED_STATUS_CODE)
                {
                    return IoC.Get<ILocalization>().Localize("Canceled");
                }
            }

            return null;
        }
    }
}
