/*
 * Multi-value converter that returns, as a string, the first bound value (or else the converter
 * parameter) that NotNullOrWhiteSpace accepts, or null if none does.
 */
namespace BiblePlus.Views.ValueConverters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using core.pelmeTia;

    public class StringNullOrWhiteSpaceFallbackConverter : MarkupMultiValueConverter<StringNullOrWhiteSpaceFallbackConverter>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and DependencyProperty.UnsetValue entries drop out before ToString, so
            // unresolved bindings are skipped.
            var sources = new List<object>(values)
            {
                parameter
            }.Where(o => o != null && o != DependencyProperty.UnsetValue).Select(o => o.ToString());

            return sources.FirstOrDefault(x => x.NotNullOrWhiteSpace());
        }
    }
}
