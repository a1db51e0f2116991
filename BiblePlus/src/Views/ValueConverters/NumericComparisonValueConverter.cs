/*
 * Evaluates a comparison made by putting the bound value in front of the parameter text, so a
 * parameter ">=3" asks whether the value is at least 3. The value is converted to a long first. A
 * regex then reads the left number, the operator and the right number from the combined text.
 */
using core.pelmeTia;
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace BiblePlus.Views.ValueConverters
{
    public class NumericComparisonValueConverter : MarkupValueConverter<NumericComparisonValueConverter>
    {
        /// <summary>
        /// The operator is &lt;, &gt; or =, optionally followed by =, and there is no not-equal
        /// form. Both numbers are whole and may be negative, and spaces around the operator are
        /// allowed.
        /// </summary>
        private static readonly Regex PATTERN_REGEX = new Regex(@"(?<Left>-?\d+)\s*(?<Operator>[<>=]{1}=?)\s*(?<Right>-?\d+)", RegexOptions.Compiled);

        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert rounds fractions to even, so 2.5 becomes 2; a null value becomes 0 here, but
            // the null check below still returns false.
            var intValue = System.Convert.ToInt64(value);

            return value != null && parameter != null && IsExpressionTrue($"{intValue.ToString(CultureInfo.InvariantCulture)}{parameter}");
        }

        private bool IsExpressionTrue(string expression)
        {
            if (expression.IsNullOrWhiteSpace())
            {
                return false;
            }

            var match = PATTERN_REGEX.Match(expression);

            if (match.Success)
            {
                var left = Int64.Parse(match.Groups["Left"].Value);
                var rite = Int64.Parse(match.Groups["Right"].Value);

                // For example, value 7 with parameter "<10" forms "7<10" and returns true.
                switch (match.Groups["Operator"].Value)
                {
                    case "=":
                    case "==":
                        return left == rite;
                    case ">":
                        return left > rite;
                    case "<":
                        return left < rite;
                    case "<=":
                        return left <= rite;
                    case ">=":
                        return left >= rite;
                }
            }

            return false;
        }
    }
}
