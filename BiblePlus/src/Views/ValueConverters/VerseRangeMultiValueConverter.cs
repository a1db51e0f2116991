/*
 * Formats a verse range string from the first two bound values, read as verse locations. Values
 * that are not IVerseLocation are passed as null, and fewer than two values throws.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;
using core.sybeTor.location;
using core.sybeTor.util;

namespace BiblePlus.Views.ValueConverters
{
    public class VerseRangeMultiValueConverter : MarkupMultiValueConverter<VerseRangeMultiValueConverter>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var firstVerse = values[0] as IVerseLocation;

            var lastVerse = values[1] as IVerseLocation;

            return VerseRange.GetStringForRange(firstVerse, lastVerse, false);
        }
    }
}
