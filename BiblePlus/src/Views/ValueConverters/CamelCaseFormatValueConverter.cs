/*
 * Inserts a space before each capital letter that sits between two lowercase letters, so
 * "camelCaseText" becomes "camel Case Text". Values that are not strings give null.
 */
using System;
using System.Text.RegularExpressions;

namespace BiblePlus.Views.ValueConverters
{
    public class CamelCaseFormatValueConverter : MarkupValueConverter<CamelCaseFormatValueConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Get string to convert
            var valueAsString = value as String;
            if (valueAsString == null)
            {
                return null;
            }


            // Matches characters on word boundaries
            Regex regex = new Regex(@"(?<=[a-z])(?<Letter>[A-Z])(?=[a-z])");

            // Replace matches with space
            return regex.Replace(valueAsString, " ${Letter}");
        }
    }
}
