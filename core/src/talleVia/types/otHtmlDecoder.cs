using System.Net;

namespace core.talleVia.types
{
	/// <summary>
	/// Turns HTML character references (&amp;amp;, &amp;#233; ...) back into characters.
	/// </summary>
	internal static class otHtmlDecoder
	{
		/// <summary>
		/// Text with no character reference comes back as it was.
		/// </summary>
		public static string GetDecodedStringOrOriginal(string text)
		{
			if (string.IsNullOrEmpty(text) || text.IndexOf('&') < 0)
			{
				return text;
			}
			return WebUtility.HtmlDecode(text);
		}
	}
}
