/*
 * Looks up, or creates and stores, the TextViewMetrics for a key in a shared dictionary. It takes
 * three bound values: the dictionary, the key and a window type.
 */
using BiblePlus.Properties;
using core;
using core.melreTor.webTextView;
using System;
using System.Collections;
using System.Globalization;

namespace BiblePlus.Views.ValueConverters
{
    public class TextViewMetricsMultiConverter : MarkupMultiValueConverter<TextViewMetricsMultiConverter>
    {
        public override object Convert(
            object[] values,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Any failure, such as too few values or a key that cannot become a long, yields null.
            try
            {
                var dictionary = values[0] as IDictionary;

                if (dictionary == null)
                {
                    return null;
                }

                var key = System.Convert.ToInt64(values[1]);

                // A notepad window always gets a new metrics object that is not stored in the
                // dictionary.
                if (values[2] is WindowType && (WindowType)values[2] == WindowType.NotePadWindow)
                {
                    return new TextViewMetrics();
                }

                // A missing key gets a new metrics object added to the dictionary, so later calls
                // with that key return the same instance; keys are boxed longs.
                return
                    dictionary.Contains(key)
                        ? dictionary[key]
                        : (dictionary[key] = new TextViewMetrics());
            }
            catch
            {
                return null;
            }
        }
    }
}
