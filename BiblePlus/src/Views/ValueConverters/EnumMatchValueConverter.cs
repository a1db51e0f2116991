/*
 * Compares an enum value with an enum member name given as the parameter. ConvertBack hands the
 * parameter back when the target becomes true, and leaves the source alone otherwise.
 */
using System;
using System.Windows.Data;

namespace BiblePlus.Views.ValueConverters
{
    /// <summary>
    /// Converter to determine if a passed in enum value is the same as the parameter
    /// </summary>
    public class EnumMatchValueConverter : MarkupValueConverter<EnumMatchValueConverter>
    {
        #region Overrides of MarkupValueConverter<EnumMatchValueConverter>

        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return false;
            }

            var enumType = value.GetType();

            if (!enumType.IsEnum)
            {
                // A non-enum value throws instead of returning false.
                throw new InvalidOperationException($"Object of type: {enumType.FullName} is not an enum");
            }

            if (parameter == null)
            {
                return false;
            }

            // The parameter's text is parsed case-insensitively into the value's own enum type, so
            // "red" matches a member Red; an unknown name makes Enum.Parse throw.
            var enumParam = Enum.Parse(enumType, parameter.ToString(), true);
            
            return value.Equals(enumParam);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // False, or any non-true value, yields Binding.DoNothing so the source keeps its
            // value. The value must not be null here, and the parameter is returned unchanged,
            // possibly as a string.
            if (!value.Equals(true))
            {
                return Binding.DoNothing;
            }

            return parameter;
        }

        #endregion
    }
}
