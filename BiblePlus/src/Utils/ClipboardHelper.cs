/*
 * Puts text on the Windows clipboard as plain text and, when asked, also in the "HTML Format"
 * clipboard format, and retries once if the clipboard is busy. SetText HTML-encodes plain input
 * and hands it to SetRichText. SetRichText runs SetTextImpl through the retry wrapper. SetTextImpl
 * strips tags for the plain formats and wraps the raw markup in the HTML header, whose offsets are
 * counted in bytes. TestClipboard writes a probe string and, if that fails, uses the window
 * holding the clipboard open to name the blocking process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Xml;
using Window = BibleStudyText.Interop.Window;
using core;
using core.pelmeTia;
using BiblePlus.Views.Windows;

namespace BiblePlus.Utils
{
	public class ClipboardHelper : IClipboardHelper
	{
		/// <summary>
		/// Encoding first lets characters like &lt; and &amp; survive as literal text, both when
		/// StripTags parses them back for the plain formats and inside the HTML fragment.
		/// </summary>
		public void SetText(string text, bool includeHtml = false)
		{
			SetRichText(HttpUtility.HtmlEncode(text), includeHtml);
		}

		public void SetRichText(string text, bool includeHtml = false)
		{
			// Going through the retry wrapper means a locked clipboard gets one more attempt, and
			// no exception ever reaches the caller.
			_setClipboardData(() => SetTextImpl(text, includeHtml));
		}

		private void SetTextImpl(string text, bool includeHtml)
		{
			var clipData = new DataObject();
			// Both plain formats get the tag-stripped text, while the HTML format below gets the
			// unstripped markup.
			string strippedText = _encodeString(StripTags(text));

			clipData.SetText(strippedText, TextDataFormat.Text);
			clipData.SetText(strippedText, TextDataFormat.UnicodeText);
			
			if(includeHtml)
			{
				// Each offset is padded to ten characters, so the header length does not depend on
				// the numbers written into it.
				string htmlHeader =
					"Format:HTML Format\r\n" +
					"Version:1.0\r\n" +
					"StartHTML:{0,10}\r\n" +
					"EndHTML:{1,10}\r\n" +
					"StartFragment:{2,10}\r\n" +
					"EndFragment:{3,10}\r\n";
				const string htmlStart = "<!DOCTYPE HTML><HTML><HEAD><TITLE></TITLE></HEAD><BODY><!--StartFragment-->";
				const string htmlEnd = "<!--EndFragment--></BODY></HTML>";

				// Because of that padding, formatting with zeros gives the final header length of
				// 125 characters, and StartHTML points just past the header.
				int sh = string.Format(htmlHeader, 0, 0, 0, 0).Length;
				// All of htmlStart is ASCII, so its 75 characters are 75 bytes, which puts
				// StartFragment at 200.
				int sf = sh + htmlStart.Length;
				// The format's offsets are in bytes, so the fragment is measured in UTF-8: the
				// text "é" is one character but two bytes, giving an EndFragment of 202.
				int ef = sf + Encoding.UTF8.GetByteCount(text);
				int eh = ef + htmlEnd.Length;
				string htmlClipboardData = string.Join("", string.Format(htmlHeader, sh, eh, sf, ef), htmlStart, text, htmlEnd);

				clipData.SetText(
					_encodeString(htmlClipboardData),
					TextDataFormat.Html);
			}

			// Passing true asks Windows to keep the data on the clipboard after this application
			// exits.
			Clipboard.SetDataObject(clipData, true);
		}

		/// <summary>
		/// Round-tripping through UTF-8 replaces unpaired surrogate characters with U+FFFD and
		/// leaves all other text unchanged.
		/// </summary>
		private static string _encodeString(string @string) { return Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(@string)); }

		/// <summary>
		/// The first attempt runs synchronously on the caller's thread. Because the method is async
		/// void, the caller returns once the delay starts and never sees whether the retry worked,
		/// and a second failure is swallowed.
		/// </summary>
		private static async void _setClipboardData(Action action)
		{
			try
			{
				action();
			}
			catch(Exception)
			{
				await Task.Delay(250);
				try
				{
					action();
				}
				catch(Exception)
				{ }
			}
		}

		/// <summary>
		/// Gets the title of window that currently has clipboard open
		/// </summary>
		private static string OpenClipboardWindowTitle()
		{
			// A zero handle means no window has the clipboard open, so there is no title to
			// report.
			IntPtr clipboardWindow = Window.GetOpenClipboardWindow();
			if(clipboardWindow == IntPtr.Zero)
				return null;

			int length = Window.GetWindowTextLength(clipboardWindow);
			// The extra character leaves room for the terminating null that GetWindowText writes,
			// and the returned count trims the buffer to the real title.
			var sb = new string('\0', length + 1);
			int count = Window.GetWindowText(clipboardWindow, sb, sb.Length);
			return sb.Substring(0, count);
		}

		/// <summary>
		/// Gets the process that currently has clipboard open
		/// </summary>
		private static Process ProcessHoldingClipboard()
		{
			IntPtr clipboardWindow = Window.GetOpenClipboardWindow();
			if(clipboardWindow == IntPtr.Zero)
				return null;

			Process process = null;
			uint pid;

			Window.GetWindowThreadProcessId(clipboardWindow, out pid);

			// Every running process is checked, matching either on its main window handle or on
			// the process ID that owns the clipboard window; if several match, the last one
			// enumerated wins.
			foreach(Process p in Process.GetProcesses())
			{
				if(p.MainWindowHandle == clipboardWindow)
				{
					process = p;
				}
				else if(pid == p.Id)
				{
					process = p;
				}
			}

			return process;
		}

		/// <summary>
		/// Wrapping the input in a div turns bare text or several top-level elements into one
		/// well-formed root. Each br element becomes a line break, text is kept, and every other
		/// tag is dropped. Markup that is not well-formed XML makes XmlReader throw, and the retry
		/// wrapper catches that.
		/// </summary>
		private static string StripTags(string htmlContent)
		{
			var stripped = new StringBuilder(htmlContent.Length);

			using(var stringReader = new StringReader(string.Format("<div>{0}</div>", htmlContent)))
			{
				using(XmlReader reader = XmlReader.Create(stringReader))
				{
					while(reader.Read())
					{
						switch(reader.NodeType)
						{
							case XmlNodeType.Element:

								if(reader.Name.Equals("br", StringComparison.InvariantCultureIgnoreCase))
								{
									stripped.AppendLine();
								}

								break;

							// Only Text nodes are copied, with entities such as &amp; already
							// decoded in Value. Whitespace-only runs between elements arrive as
							// Whitespace nodes and are dropped.
							case XmlNodeType.Text:
								stripped.Append(reader.Value);
								break;
						}
					}
				}
			}
			return stripped.ToString();
		}

		public static void TestClipboard()
		{
			try
			{
				Clipboard.SetText("Testing the clipboard.");
			}
			catch(Exception ex)
			{
				ex.LogException();
				
				Process process = ProcessHoldingClipboard();

				if(process != null)
				{
					// The clipboard window is looked up again here, so if the holder has released
					// it in the meantime the process's main window title is shown instead.
					string clipWindowTitle = OpenClipboardWindowTitle() ?? process.MainWindowTitle;
					IoC.Get<IMessage>().Show(string.Format("\"{0} - {1}\" is using the clipboard. ", process.ProcessName, clipWindowTitle), "Copy failed");
				}
				else
				{
					IoC.Get<IMessage>().Show("Unknown error in copying text. Another application may be using the clipboard.", "Copy failed");
				}
			}
		}
	}
}
