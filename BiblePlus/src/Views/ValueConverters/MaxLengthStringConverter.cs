/*
 * Shortens a string to a maximum length and appends an ellipsis when it is cut. The limit comes
 * from the parameter if it parses as an int, else MAX_LENGTH.
 */
using System;

namespace BiblePlus.Views.ValueConverters
{
    public class MaxLengthStringConverter : MarkupValueConverter<MaxLengthStringConverter>
    {
        /// <summary>
        /// The single-character horizontal ellipsis, U+2026.
        /// </summary>
        public const char ELLIPSIS = (char)8230;
        public const int MAX_LENGTH = 50;

        #region Overrides of MarkupValueConverter<MaxLengthStringConverter>

        public override object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            var strValueToTranslate = value as string;

            if (strValueToTranslate == null)
            {
                return null;
            }

            int numLength;

            if (parameter == null || !int.TryParse(parameter.ToString(), out numLength))
            {
                numLength = MAX_LENGTH;
            }
           
            if (strValueToTranslate.Length <= numLength)
            {
                return strValueToTranslate;
            }

            // The ellipsis is extra, so the result can be one character longer than the limit:
            // with a limit of 5, "Genesis" becomes "Genes" plus the ellipsis.
            return $"{strValueToTranslate.Substring(0, numLength)}{ELLIPSIS}";
        }

        #endregion
    }
}
