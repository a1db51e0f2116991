using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using core.pelmeTia;
using core.talleVia.util;

namespace core.talleVia.types
{
	/// <summary>
	/// String helpers shared by otString, otMutableString and their callers: comparisons, character
	/// tests, escaping for XML/URLs/form posts, the search index form and hex/base-59 conversions.
	/// </summary>
	internal static class otStringUtilities
	{
		/// <summary>
		/// The 59 digits of a DRM word token (see otDomEncryptWords); '|', '#' and '@' frame tokens, so
		/// they are not digits.
		/// </summary>
		internal const string Base59Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvw";

		public static int Strcmp(string left, string right)
		{
			return otString.wstrcmp(left, right);
		}

		public static int Stricmp(string left, string right)
		{
			return otString.wstricmp(left, right);
		}

		public static int Strnicmp(string left, int leftIndex, string right, int rightIndex, int length)
		{
			return otString.wstrnicmp(left, leftIndex, right, rightIndex, length);
		}

		/// <summary>
		/// Length up to the first NUL character, or the whole length when there is none.
		/// </summary>
		public static int StrLength(string str)
		{
			int nul = str.IndexOf('\0');
			return nul < 0 ? str.Length : nul;
		}

		public static bool IsNumber(IString str)
		{
			string s = str.ToPlatformString();
			return s.Length > 0 && s.All(char.IsDigit);
		}

		public static bool IsFloatingPointNumber(IString str)
		{
			double value;
			return double.TryParse(str.ToPlatformString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}

		/// <summary>
		/// True when every character is white space (so also for an empty string).
		/// </summary>
		public static bool IsWhitespace(IString str)
		{
			return str.ToPlatformString().All(char.IsWhiteSpace);
		}

		public static bool ContainsNumber(IString str)
		{
			return str.ToPlatformString().Any(char.IsDigit);
		}

		public static bool ContainsGreek(IString str)
		{
			return str.ToPlatformString().Any(c => (c >= '\u0370' && c <= '\u03FF') || (c >= '\u1F00' && c <= '\u1FFF'));
		}

		public static bool ContainsHebrew(IString str)
		{
			return str.ToPlatformString().Any(c => (c >= '\u0590' && c <= '\u05FF') || (c >= '\uFB1D' && c <= '\uFB4F'));
		}

		/// <summary>
		/// Splits at delimiter, except inside startChar...endChar (which may nest); empty pieces are
		/// dropped, as Explode(char) does.
		/// </summary>
		public static otArray<otString> Explode(IString str, char delimiter, char startChar, char endChar)
		{
			string s = str.ToPlatformString();
			List<otString> pieces = new List<otString>();
			int depth = 0;
			int start = 0;
			for (int i = 0; i <= s.Length; i++)
			{
				if (i == s.Length || (s[i] == delimiter && depth == 0))
				{
					if (i > start)
					{
						pieces.Add(otString.CreateString(s.Substring(start, i - start)));
					}
					start = i + 1;
				}
				else if (s[i] == startChar)
				{
					depth++;
				}
				else if (s[i] == endChar && depth > 0)
				{
					depth--;
				}
			}
			return pieces.ToOTArray();
		}

		/// <summary>
		/// Lower case with accents, breathings and vowel points (non-spacing marks) taken off, so
		/// "Ἀβραάμ" and "αβρααμ" meet; every other character is kept.
		/// </summary>
		public static otMutableString ConvertStringToIndexForm(IString str, bool useLookupForm)
		{
			string decomposed = str.ToPlatformString().ToLowerInvariant().Normalize(NormalizationForm.FormD);
			StringBuilder result = new StringBuilder(decomposed.Length);
			foreach (char c in decomposed)
			{
				if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
				{
					result.Append(c);
				}
			}
			return otMutableString.CreateMutableString(result.ToString().Normalize(NormalizationForm.FormC));
		}

		public static otMutableString ConvertStringToSimpleSearchForm(IString str)
		{
			return ConvertStringToIndexForm(str, false);
		}

		/// <summary>
		/// Stored words are already in their display form.
		/// </summary>
		public static otMutableString ConvertToDisplayForm(IString str)
		{
			return str.ToOTMutableString();
		}

		public static otString CreateStringByEscapingEntitiesForXML(string str)
		{
			StringBuilder result = new StringBuilder(str.Length);
			foreach (char c in str)
			{
				switch (c)
				{
					case '&': result.Append("&amp;"); break;
					case '<': result.Append("&lt;"); break;
					case '>': result.Append("&gt;"); break;
					case '"': result.Append("&quot;"); break;
					case '\'': result.Append("&apos;"); break;
					default: result.Append(c); break;
				}
			}
			return otString.CreateString(result.ToString());
		}

		/// <summary>
		/// The five XML entities and numeric character references; anything else is left as it is.
		/// </summary>
		public static otString CreateStringByUnescapingEntitiesForXML(IString text)
		{
			string str = text.ToPlatformString();
			StringBuilder result = new StringBuilder(str.Length);
			int i = 0;
			while (i < str.Length)
			{
				int semi = str[i] == '&' ? str.IndexOf(';', i) : -1;
				string replacement = semi > i ? _xmlEntity(str.Substring(i + 1, semi - i - 1)) : null;
				if (replacement != null)
				{
					result.Append(replacement);
					i = semi + 1;
				}
				else
				{
					result.Append(str[i]);
					i++;
				}
			}
			return otString.CreateString(result.ToString());
		}

		private static string _xmlEntity(string name)
		{
			switch (name)
			{
				case "amp": return "&";
				case "lt": return "<";
				case "gt": return ">";
				case "quot": return "\"";
				case "apos": return "'";
			}
			int code;
			if (name.StartsWith("#x", StringComparison.OrdinalIgnoreCase)
				? int.TryParse(name.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code)
				: name.StartsWith("#") && int.TryParse(name.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out code))
			{
				return code >= 0 && code <= 0x10FFFF ? char.ConvertFromUtf32(code) : null;
			}
			return null;
		}

		/// <summary>
		/// Characters above 127 become numeric character references (&amp;#233;).
		/// </summary>
		public static otString CreateStringByEscapingNonAscii(string str)
		{
			StringBuilder result = new StringBuilder(str.Length);
			for (int i = 0; i < str.Length; i++)
			{
				if (str[i] < 128)
				{
					result.Append(str[i]);
				}
				else
				{
					int code = char.ConvertToUtf32(str, i);
					if (code > 0xFFFF)
					{
						i++;
					}
					result.Append("&#").Append(code.ToString(CultureInfo.InvariantCulture)).Append(';');
				}
			}
			return otString.CreateString(result.ToString());
		}

		/// <summary>
		/// Percent-encodes everything but the unreserved characters (RFC 3986).
		/// </summary>
		public static otMutableString CreateStringByEscapingEntitiesForURL(IString str)
		{
			return otMutableString.CreateMutableString(Uri.EscapeDataString(str.ToPlatformString()));
		}

		public static otMutableString CreateStringByUnescapingEntitiesForURL(string str)
		{
			return otMutableString.CreateMutableString(Uri.UnescapeDataString(str));
		}

		/// <summary>
		/// application/x-www-form-urlencoded: a space becomes '+'.
		/// </summary>
		public static otMutableString CreateStringByEscapingEntitiesForFormPostData(otString str)
		{
			return otMutableString.CreateMutableString(WebUtility.UrlEncode(str.ToPlatformString()));
		}

		/// <summary>
		/// Two hex digits a byte ("0aFF" gives 0x0A 0xFF).
		/// </summary>
		public static otByteArray GetBytesFromHexString(string hex)
		{
			byte[] bytes = new byte[hex.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
			{
				bytes[i] = otString.GetByteFromHex(hex[2 * i], hex[2 * i + 1]);
			}
			return new otByteArray(bytes, bytes.Length);
		}

		/// <summary>
		/// Most significant digit first; 0 gives "0".
		/// </summary>
		public static otString GetBase59StringFromInt32(int value)
		{
			uint rest = (uint)value;
			StringBuilder digits = new StringBuilder();
			do
			{
				digits.Insert(0, Base59Digits[(int)(rest % 59)]);
				rest /= 59;
			} while (rest > 0);
			return otString.CreateString(digits.ToString());
		}

		/// <summary>
		/// Reads a GetBase59StringFromInt32 string back; -1 when a character is not a base-59 digit.
		/// </summary>
		public static int GetInt32FromBase59String(string digits)
		{
			uint value = 0;
			foreach (char c in digits)
			{
				int digit = Base59Digits.IndexOf(c);
				if (digit < 0)
				{
					return -1;
				}
				value = value * 59 + (uint)digit;
			}
			return (int)value;
		}
	}
}
