/*
 * Supplies the current local date and time as text, formatted for the current culture. With no
 * Format, or a blank one, the culture's default date-time pattern is used.
 */
using System;
using System.Globalization;
using System.Windows.Markup;

namespace BiblePlus.Views.MarkupExtensions
{
    [MarkupExtensionReturnType(typeof(string))]
    public class CurrentDateTimeExtension : MarkupExtension
    {
        [ConstructorArgument("format")]
        public string Format { get; set; }

        public CurrentDateTimeExtension()
        {
        }

        public CurrentDateTimeExtension(string format)
        {
            this.Format = format;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            string format = this.Format;
            // The text is computed when ProvideValue runs and does not change after that.
            if (string.IsNullOrWhiteSpace(format))
            {
                return DateTime.Now.ToString(CultureInfo.CurrentCulture);
            }
            return DateTime.Now.ToString(format, CultureInfo.CurrentCulture);
        }
    }
}
