/*
 * Multiplies a number by the parameter, and divides by it when converting back, so the two
 * directions undo each other. The value and parameter may each be a double or anything whose text
 * parses as a number. If the parameter does not parse it counts as 1, and if the value does not
 * parse the result is UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;

namespace BiblePlus.Views.ValueConverters
{
    public class MultiplyValueConverter : MarkupValueConverter<MultiplyValueConverter>
    {
        public override object Convert(
            object value, Type targetType, object parameter, CultureInfo culture)
        {
            double? number = null;
            double? multiplier = null;

            SetValue(ref number, value);
            SetValue(ref multiplier, parameter);

            return number != null
                ? ((number ?? 0) * (multiplier ?? 1))
                : (object)DependencyProperty.UnsetValue;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double? number = null;
            double? multiplier = null;

            SetValue(ref number, value);
            SetValue(ref multiplier, parameter);

            // The math is done in double, so a parameter of 0 gives infinity or NaN rather than an
            // exception.
            return number != null
                ? ((number ?? 0) / (multiplier ?? 1))
                : (object)DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Leaves the target untouched when the input is neither a double nor parseable text, and
        /// the callers use that null to detect a missing number.
        /// </summary>
        private static void SetValue(ref double? target, object value)
        {
            if (value is double)
            {
                target = (double) value;
            }
            else
            {
                double tr;

                // The invariant culture makes "0.5" parse the same on any system, so parameter
                // "0.5" turns 40 into 20; an int value goes through its text.
                if (value != null &&
                    Double.TryParse(
                        value.ToString(),
                        NumberStyles.Any,
                        CultureInfo.InvariantCulture,
                        out tr))
                {
                    target = tr;
                }
            }
        }
    }
}
