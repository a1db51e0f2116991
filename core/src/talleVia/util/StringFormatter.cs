/*
 * Formats a single printf directive against one argument: Format matches the whole directive with
 * a regular expression, reads flags, width, precision and length, builds a sign and a body
 * according to the type, and finally pads to the width. Integer types go through _unsigned and
 * _digits, floating types through _floating, which uses _exponential and _trimZeros for e and g. A
 * string that is not exactly one directive throws FormatException. The class keeps no state beyond
 * the shared compiled pattern.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using core.talleVia.types;

namespace core.talleVia.util
{
	/// <summary>
	/// Formats one printf directive ("%[flags][width][.precision][h|l|ll]type") with the C rules,
	/// for the directives that PrintF cannot turn into a .NET format: flags ' # - + space 0, and
	/// the types d i u o x X c C s @ f e E g G p n %.
	/// </summary>
	internal class StringFormatter : IStringFormatter
	{
		/// <summary>
		/// Anchored at both ends, so the input must be one directive and nothing else; the length
		/// part accepts h, l, hl or ll.
		/// </summary>
		private static readonly Regex Directive = new Regex(
			@"^%(?<flags>[\'\#\-\+ 0]*)(?<width>\d+)?(\.(?<precision>\d*))?(?<length>[hl]l?)?(?<type>[dioxXucCsfeEgGpn%@])$");

		public string Format(string format, object arg)
		{
			Match m = Directive.Match(format);
			if (!m.Success)
			{
				throw new FormatException("Not a printf directive: " + format);
			}
			string flags = m.Groups["flags"].Value;
			bool leftAlign = flags.IndexOf('-') >= 0;
			bool plus = flags.IndexOf('+') >= 0;
			bool space = flags.IndexOf(' ') >= 0;
			bool alternate = flags.IndexOf('#') >= 0;
			// As in C, the '-' flag wins over '0'.
			bool zeroPad = flags.IndexOf('0') >= 0 && !leftAlign;
			bool group = flags.IndexOf('\'') >= 0;
			int width = m.Groups["width"].Success ? int.Parse(m.Groups["width"].Value, CultureInfo.InvariantCulture) : 0;
			int? precision = null;
			if (m.Groups["precision"].Success)
			{
				// A bare dot, as in "%.f", means precision 0.
				precision = m.Groups["precision"].Value.Length == 0 ? 0 : int.Parse(m.Groups["precision"].Value, CultureInfo.InvariantCulture);
			}
			// Only l and ll change anything (64-bit unsigned reading); h is accepted and ignored.
			bool wide = m.Groups["length"].Value.StartsWith("l", StringComparison.Ordinal);
			char type = m.Groups["type"].Value[0];

			string sign = "";
			string body;
			bool numeric = true;
			switch (type)
			{
				case '%':
					return "%";
				// 'n' writes nothing and the argument is left unused.
				case 'n':
					return "";
				case 'd':
				case 'i':
				{
					long value = Convert.ToInt64(arg, CultureInfo.InvariantCulture);
					sign = value < 0 ? "-" : plus ? "+" : space ? " " : "";
					// Takes the magnitude without overflowing on long.MinValue: -(MinValue + 1) is
					// long.MaxValue, plus 1 gives 2^63 as ulong; for -5 it is 4 + 1 = 5.
					ulong magnitude = value < 0 ? (ulong)(-(value + 1)) + 1 : (ulong)value;
					body = _digits(magnitude, 10, false, precision, group);
					// An explicit precision turns off '0' padding, as in C.
					if (precision.HasValue) zeroPad = false;
					break;
				}
				case 'u':
				case 'o':
				case 'x':
				case 'X':
				case 'p':
				{
					ulong value = _unsigned(arg, wide || type == 'p');
					int radix = type == 'u' ? 10 : type == 'o' ? 8 : 16;
					body = _digits(value, radix, type == 'X', precision, group && type == 'u');
					if (alternate && value != 0 && type == 'o' && !body.StartsWith("0", StringComparison.Ordinal)) body = "0" + body;
					// The 0x prefix is put in sign so zero padding lands after it: "%#08x" of 255
					// gives sign "0x", body "ff", four zeros, "0x0000ff".
					if ((alternate && value != 0 && (type == 'x' || type == 'X')) || type == 'p') sign = type == 'X' ? "0X" : "0x";
					if (precision.HasValue) zeroPad = false;
					break;
				}
				case 'c':
				case 'C':
					numeric = false;
					body = arg is char ? arg.ToString() : ((char)Convert.ToInt32(arg, CultureInfo.InvariantCulture)).ToString();
					break;
				case 's':
				case '@':
					numeric = false;
					body = arg == null ? "(null)" : arg.ToString();
					if (precision.HasValue && body.Length > precision.Value) body = body.Substring(0, precision.Value);
					break;
				default:
				{
					double value = Convert.ToDouble(arg, CultureInfo.InvariantCulture);
					// 1 / value is negative infinity only for -0.0, so negative zero keeps its
					// minus sign.
					sign = value < 0 || (value == 0 && 1 / value < 0) ? "-" : plus ? "+" : space ? " " : "";
					body = _floating(Math.Abs(value), type, precision ?? 6, alternate, group);
					break;
				}
			}

			// Width counts sign and body together; when they already fill it no padding is added
			// and nothing is cut.
			int padding = width - sign.Length - body.Length;
			if (padding <= 0)
			{
				return sign + body;
			}
			if (leftAlign)
			{
				return sign + body + new string(' ', padding);
			}
			// Characters and strings are padded with spaces even with the '0' flag.
			if (zeroPad && numeric)
			{
				return sign + new string('0', padding) + body;
			}
			return new string(' ', padding) + sign + body;
		}

		private static ulong _unsigned(object arg, bool wide)
		{
			if (arg is ulong)
			{
				return (ulong)arg;
			}
			long value = Convert.ToInt64(arg, CultureInfo.InvariantCulture);
			// Without l the value is cut to 32 bits: -1 with %x gives ffffffff, with %lx sixteen
			// f's.
			return wide ? (ulong)value : (uint)value;
		}

		private static string _digits(ulong value, int radix, bool upper, int? precision, bool group)
		{
			string digits;
			if (radix == 10)
			{
				// Decimal digits use .NET grouping, which inserts commas in the invariant culture.
				digits = value.ToString(group ? "#,0" : "0", CultureInfo.InvariantCulture);
			}
			else
			{
				StringBuilder sb = new StringBuilder();
				do
				{
					int d = (int)(value % (ulong)radix);
					sb.Insert(0, (char)(d < 10 ? '0' + d : (upper ? 'A' : 'a') + d - 10));
					value /= (ulong)radix;
				} while (value > 0);
				digits = sb.ToString();
			}
			if (precision.HasValue)
			{
				// Precision 0 with the value 0 prints no digits, as in C ("%.0d" of 0 is empty
				// before padding).
				if (precision.Value == 0 && digits == "0")
				{
					return "";
				}
				if (digits.Length < precision.Value)
				{
					digits = new string('0', precision.Value - digits.Length) + digits;
				}
			}
			return digits;
		}

		private static string _floating(double value, char type, int precision, bool alternate, bool group)
		{
			if (double.IsNaN(value))
			{
				return char.IsUpper(type) ? "NAN" : "nan";
			}
			if (double.IsInfinity(value))
			{
				return char.IsUpper(type) ? "INF" : "inf";
			}
			char lower = char.ToLowerInvariant(type);
			if (lower == 'g')
			{
				// Precision 0 counts as 1, and the decimal exponent picks the style. With p = 6,
				// 0.0001234 has exponent -4 and stays fixed with 9 decimals, "0.000123400",
				// trimmed to "0.0001234"; 1234567 has exponent 6 and becomes "1.23457e+06".
				int p = precision == 0 ? 1 : precision;
				int exponent = value == 0 ? 0 : (int)Math.Floor(Math.Log10(value));
				string text;
				if (exponent < -4 || exponent >= p)
				{
					text = _exponential(value, p - 1, type == 'G' ? 'E' : 'e');
					if (!alternate)
					{
						int e = text.IndexOfAny(new[] { 'e', 'E' });
						// Trailing zeros are trimmed from the mantissa only, so the exponent is
						// kept whole.
						text = _trimZeros(text.Substring(0, e)) + text.Substring(e);
					}
				}
				else
				{
					text = value.ToString((group ? "#,0." : "0.") + new string('0', Math.Max(p - 1 - exponent, 0)), CultureInfo.InvariantCulture);
					if (!alternate) text = _trimZeros(text);
				}
				return text;
			}
			if (lower == 'e')
			{
				return _exponential(value, precision, type);
			}
			string fixedText = value.ToString((group ? "#,0" : "0") + (precision > 0 ? "." + new string('0', precision) : ""), CultureInfo.InvariantCulture);
			// The '#' flag with precision 0 keeps the decimal point, as C does.
			return alternate && precision == 0 ? fixedText + "." : fixedText;
		}

		/// <summary>
		/// d.ddde+XX, at least two exponent digits as in C.
		/// </summary>
		private static string _exponential(double value, int precision, char e)
		{
			// The .NET pattern "0.00e+00" gives a signed exponent of at least two digits:
			// 12345.678 with precision 2 gives "1.23e+04".
			string text = value.ToString((precision > 0 ? "0." + new string('0', precision) : "0") + "e+00", CultureInfo.InvariantCulture);
			return e == 'E' ? text.ToUpperInvariant() : text;
		}

		private static string _trimZeros(string text)
		{
			// Without a decimal point nothing is trimmed, so "100" stays "100".
			if (text.IndexOf('.') < 0)
			{
				return text;
			}
			return text.TrimEnd('0').TrimEnd('.');
		}
	}
}
