/*
 * Implements a plain-text notes editor on top of the WPF RichTextBox, exposing its content as a
 * bindable Text string with an optional character limit. Typed input, space and paste are checked
 * against MaxLength using a Length value that is recomputed on each text change; input over the
 * limit is blocked and a timed Error message is set. While the box is unfocused, each text run is
 * scanned for web addresses and for verse references from an injected parser, and the matching
 * spans are wrapped in hyperlinks. A followed link opens the browser for http(s), or a popup Bible
 * view at the verse.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using BiblePlus.Properties;
using BiblePlus.Utils;
using BiblePlus.ViewModels;
using BiblePlus.ViewModels.Navigation;
using BiblePlus.ViewModels.TextRendering;
using core;
using core.sybeTor.library;
using core.sybeTor.location;
using core.sybeTor.util;
using core.sybeTor.util.Windows;
using core.melreTor;
using core.melreTor.webTextView;
using JetBrains.Annotations;
using IDispatcher = BiblePlus.Utils.IDispatcher;

// ReSharper disable ConstantNullCoalescingCondition

namespace BiblePlus.Views.Controls
{
	public class NotesRichTextBox : RichTextBox
	{
		private static readonly Regex UrlRegex = new Regex(@"(?<=(\s+)|^)((https?://)|(www\.))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		private static readonly Regex HebrewRegex = new Regex(@"\p{IsHebrew}[^\s]*", RegexOptions.Compiled);
		private readonly CoreVerseReferenceParser _parser;
		/// <summary>
		/// Set while the control writes its own content into Text, so the property callback does
		/// not rewrite the document it has just read from.
		/// </summary>
		private bool _ignoreTextChange;
		private bool _updateLinksWired;
		/// <summary>
		/// True after any edit since the document last matched Text; UseXamlToFreezeText writes
		/// back only when this is set.
		/// </summary>
		private bool _needsSaved;

		#region Text property 

		public string Text
		{
			get => (string) GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		/// <summary>
		/// An outside change to Text replaces the whole document with the string as unformatted
		/// text, through SetTextInternal.
		/// </summary>
		public static DependencyProperty TextProperty = DependencyProperty.Register("Text",
			typeof(string), typeof(NotesRichTextBox),
			new PropertyMetadata(null, delegate (DependencyObject o, DependencyPropertyChangedEventArgs e)
			{
				(o as NotesRichTextBox)?.SetTextInternal((string)e.NewValue);
			}));
		
		private void SetTextInternal(string text)
		{
			try
			{
				if (_ignoreTextChange)
				{
					return;
				}

				var doc = Document;
				// Null becomes empty text. Setting the range raises TextChanged, which sets
				// _needsSaved, so the flag is cleared afterwards to mark the loaded text as
				// already saved.
				new TextRange(doc.ContentStart, doc.ContentEnd).Text = text ?? string.Empty;
				_needsSaved = false;
			}
			catch
			{
			}
		}

		#endregion

		#region Error property

		public string Error
		{
			get => (string)GetValue(ErrorProperty);
			set => SetValue(ErrorProperty, value);
		}

		public static readonly DependencyProperty ErrorProperty = DependencyProperty.Register("Error", typeof(string), typeof(NotesRichTextBox), new PropertyMetadata(null));
		private CancellationTokenSource _errorCts;

		private async void ShowError(string message, TimeSpan? timeout = null)
		{
			using (var cts = new CancellationTokenSource())
			{
				try
				{
					// Swaps in this call's token and cancels any earlier pending clear, so an
					// older timer cannot wipe a newer message; a cancelled call leaves through the
					// empty catch without touching Error.
					Interlocked.Exchange(ref _errorCts, cts)?.Cancel();
					Error = message;
					await Task.Delay(timeout ?? TimeSpan.FromSeconds(3), cts.Token);
					Error = null;
					Interlocked.Exchange(ref _errorCts, null);
				}
				catch (OperationCanceledException)
				{
				}
			}
		}

		#endregion

		#region MaxLength property

		public int MaxLength
		{
			get => (int)GetValue(MaxLengthProperty);
			set => SetValue(MaxLengthProperty, value);
		}

		public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(NotesRichTextBox), new PropertyMetadata(0));

		#endregion

		#region Length property
		
		public int Length => (int)GetValue(LengthProperty);

		/// <summary>
		/// The value comes only from the coerce callback, which TextChangedEventHandler triggers
		/// with CoerceValue after each edit.
		/// </summary>
		public static readonly DependencyProperty LengthProperty = DependencyProperty.Register("Length", typeof(int), typeof(NotesRichTextBox), new PropertyMetadata(0, null, CalculateLength));

		/// <summary>
		/// Counts characters the way the document flattens to plain text: each paragraph adds a
		/// newline after its inlines, each LineBreak counts as a newline, sections recurse, and
		/// other blocks or inlines count zero. For example, paragraphs "ab" and "cde" with a
		/// two-character newline give 2+2+3+2 = 9.
		/// </summary>
		private static object CalculateLength(DependencyObject sender, object currentValue)
		{
			if (!(sender is RichTextBox rtb))
			{
				return 0;
			}

			var newLineLength = Environment.NewLine.Length;

			int BlockLength(Block block)
			{
				switch (block)
				{
					case Section s:
						return s.Blocks.Sum(bb => BlockLength(bb));
					case Paragraph p:
						return p.Inlines.Sum(i => InlineLength(i)) + newLineLength;
					default:
						return 0;
				}
			}

			int InlineLength(Inline inline)
			{
				switch (inline)
				{
					case Span s:
						return s.Inlines.Sum(ii => InlineLength(ii));
					case Run r:
						return r.Text.Length;
					case LineBreak l:
						return newLineLength;
					default:
						return 0;
				}
			}

			var document = rtb.Document;
			return document?.Blocks.Sum(b => BlockLength(b));
		}

		#endregion

		#region Overrides

		/// <summary>
		/// The editor language follows the current keyboard input language. Edits, focus loss and
		/// the length limit are all wired here.
		/// </summary>
		public NotesRichTextBox()
		{
			Loaded += NotesRichTextBox_Loaded;
			Unloaded += NotesRichTextBox_Unloaded;
			Language = System.Windows.Markup.XmlLanguage.GetLanguage(InputLanguageManager.Current.CurrentInputLanguage.IetfLanguageTag);
			_parser = IoC.Get<CoreVerseReferenceParser>();
			TextChanged += TextChangedEventHandler;
			PreviewTextInput += (o, e) =>
			{
				// A MaxLength of zero or less means no limit.
				if (MaxLength <= 0)
				{
					return;
				}

				// The check runs before the typed text is inserted, so a document already at
				// MaxLength rejects further input.
				if (Length >= MaxLength)
				{
					ShowErrorTooLong();
					e.Handled = true;
				}
			};
			PreviewKeyDown += (o, e) =>
			{
				if (e.Handled)
				{
					return;
				}

				if (MaxLength <= 0)
				{
					return;
				}

				// Space key presses are held to the same limit rule.
				if (e.Key == Key.Space && Length >= MaxLength)
				{
					ShowErrorTooLong();
					e.Handled = true;
				}
			};
			// Any edit, whether typed, pasted or set through Text, marks the content as unsaved.
			TextChanged += (o, e) => _needsSaved = true;
			// Both focus events push the content back to Text. The _needsSaved check makes the
			// second call do nothing.
			LostKeyboardFocus += (o, e) => UseXamlToFreezeText();
			LostFocus += (o, e) => UseXamlToFreezeText();
		}

		internal static IEnumerable<RoutedUICommand> GetFormattingCommands()
		{
			return new[]
			{
				EditingCommands.ToggleBold, EditingCommands.ToggleItalic, EditingCommands.ToggleUnderline,
				EditingCommands.ToggleSubscript, EditingCommands.ToggleSuperscript,
				EditingCommands.IncreaseFontSize, EditingCommands.DecreaseFontSize,
				EditingCommands.ToggleBullets, EditingCommands.ToggleNumbering,
			};
		}

		/// <summary>
		/// Registers class-wide handlers so that formatting commands do nothing and clipboard
		/// commands carry plain text only, which keeps the document to content that Text can hold.
		/// </summary>
		static NotesRichTextBox()
		{
			foreach (var command in GetFormattingCommands())
			{
				CommandManager.RegisterClassCommandBinding(typeof(NotesRichTextBox),
					new CommandBinding(command, OnFormattingCommand, OnCanExecuteFormattingCommand));
			}

			CommandManager.RegisterClassCommandBinding(typeof(NotesRichTextBox),
				new CommandBinding(ApplicationCommands.Copy, OnCopy, OnCanExecuteCopy));
			CommandManager.RegisterClassCommandBinding(typeof(NotesRichTextBox),
				new CommandBinding(ApplicationCommands.Paste, OnPaste, OnCanExecutePaste));
			CommandManager.RegisterClassCommandBinding(typeof(NotesRichTextBox),
				new CommandBinding(ApplicationCommands.Cut, OnCut, OnCanExecuteCut));
		}

		private void ShowErrorTooLong() => ShowError(string.Format("Notes cannot be longer than {0:N0} characters.", 48000));

		/// <summary>
		/// Copies the document's plain text into Text so bindings receive the edits.
		/// _ignoreTextChange stops the property callback from replacing the document, hyperlinks
		/// included, with the same string. Because the flag is reset in finally, an exception from
		/// a binding cannot leave the box ignoring later Text changes.
		/// </summary>
		private void UseXamlToFreezeText()
		{
			if (!_needsSaved)
			{
				return;
			}

			try
			{
				_ignoreTextChange = true;
				Text = new TextRange(Document.ContentStart, Document.ContentEnd).Text;
				_needsSaved = false;
			}
			finally
			{
				_ignoreTextChange = false;
			}
		}

		private async void NotesRichTextBox_Loaded(object sender, RoutedEventArgs e)
		{
			// Subscribing on load and unsubscribing on unload stops the static settings object
			// from holding an unloaded box. The setting is read here because it may have changed
			// while the box was unloaded.
			Settings.Default.PropertyChanged += SettingChanged;
			SpellCheck.IsEnabled = Settings.Default.EnableSpellCheckInNotes;
		}

		private void NotesRichTextBox_Unloaded(object sender, RoutedEventArgs e)
		{
			Settings.Default.PropertyChanged -= SettingChanged;
		}

		/// <summary>
		/// Reacts to any settings change by reapplying the spell-check setting.
		/// </summary>
		private void SettingChanged(object sender, PropertyChangedEventArgs e)
		{
			SpellCheck.IsEnabled = Settings.Default.EnableSpellCheckInNotes;
		}

		private static void OnFormattingCommand(object sender, ExecutedRoutedEventArgs e)
		{
			// Marks formatting commands as handled without acting on them, so bold, lists, font
			// size and similar commands leave the text unchanged.
			e.Handled = true;
		}

		private static void OnCopy(object sender, ExecutedRoutedEventArgs e)
		{
			CopySelection((NotesRichTextBox) sender);
			e.Handled = true;
		}

		private static void OnCut(object sender, ExecutedRoutedEventArgs e)
		{
			var textBox = (NotesRichTextBox) sender;
			CopySelection(textBox);
			// The cut text is removed only after it has been placed on the clipboard.
			textBox.Selection.Text = string.Empty;
			e.Handled = true;
		}

		private static void CopySelection(NotesRichTextBox textBox)
		{
			IoC.Get<IClipboardHelper>().SetText(textBox.Selection.Text, false);
		}

		private static void OnPaste(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				var textBox = (NotesRichTextBox) sender;
				// Only text is pasted. Anything else is ignored, but finally still marks the
				// command handled so the base paste cannot insert it.
				if (!Clipboard.ContainsText())
				{
					return;
				}

				var text = Clipboard.GetText();
				// Rejects the whole paste if it would go past MaxLength. For example, Length
				// 47,990 plus 20 characters against 48,000 is refused. The length of any selection
				// being replaced still counts.
				if (textBox.MaxLength > 0 && textBox.Length + text.Length > textBox.MaxLength)
				{
					textBox.ShowError(string.Format("Notes cannot be longer than {0:N0} characters. The contents of the clipboard are too long to paste.", 48000));
					return;
				}

				textBox.Selection.Text = text;
				// Moves the caret past the inserted text.
				textBox.CaretPosition = textBox.Selection.End;
			}
			finally
			{
				e.Handled = true;
			}
		}

		private static void OnCanExecuteFormattingCommand(object target, CanExecuteRoutedEventArgs args)
		{
			args.CanExecute = true;
		}

		private static void OnCanExecuteCopy(object target, CanExecuteRoutedEventArgs args)
		{
			var box = (NotesRichTextBox) target;
			// Copy stays available on a read-only box; cut and paste do not.
			args.CanExecute = box.IsEnabled && !box.Selection.IsEmpty;
		}

		private static void OnCanExecuteCut(object target, CanExecuteRoutedEventArgs args)
		{
			var box = (NotesRichTextBox) target;
			args.CanExecute = box.IsEnabled && !box.IsReadOnly && !box.Selection.IsEmpty;
		}

		private static void OnCanExecutePaste(object target, CanExecuteRoutedEventArgs args)
		{
			var box = (NotesRichTextBox) target;
			// Paste is disabled once the box is full. Handled stops other handlers from changing
			// the answer.
			args.CanExecute = box.IsEnabled && !box.IsReadOnly && (box.MaxLength <= 0 || box.Length < box.MaxLength) && Clipboard.ContainsText();
			args.Handled = true;
		}

		#endregion

		/// <summary>
		/// Recomputes Length before the link pass so the limit checks see the edit.
		/// </summary>
		private async void TextChangedEventHandler(object sender, TextChangedEventArgs args)
		{
			CoerceValue(LengthProperty);
			UpdateHyperlinks();
		}

		/// <summary>
		/// Rebuilds hyperlinks only while the box is unfocused, so typing is not disturbed. While
		/// focused it subscribes OnLostFocus once, guarded by _updateLinksWired, and the rebuild
		/// runs when focus leaves.
		/// </summary>
		private async void UpdateHyperlinks()
		{
			if (IsFocused)
			{
				if (!_updateLinksWired)
				{
					_updateLinksWired = true;
					LostFocus += OnLostFocus;
				}

				return;
			}

			var links = await GetLinks();

			// Unsubscribing keeps the hyperlink insertions from re-entering this handler and
			// starting another pass.
			TextChanged -= TextChangedEventHandler;

			BeginChange();

			try
			{
				var range = new TextRange(Document.ContentStart, Document.ContentEnd);
				// Resets formatting across the whole document before the links found are applied.
				range.ClearAllProperties();
				foreach (var linkInfo in links)
				{
					try
					{
						var (tpStart, tpEnd, uri) = linkInfo;

						// A pointer can be null when an offset falls outside the document, and
						// such matches are skipped. A failure while building one link is ignored
						// so that the rest are still applied.
						if (tpStart == null || tpEnd == null)
							continue;

						var hyperlink = new Hyperlink(tpStart, tpEnd) {NavigateUri = uri, ToolTip = "Ctrl+Click to follow link"};
						hyperlink.RequestNavigate += OnHyperlinkRequestNavigate;
						// Touching a link follows it through the same handler as RequestNavigate.
						hyperlink.TouchDown += delegate { OnHyperlinkRequestNavigate(hyperlink, new RoutedEventArgs()); };
					}
					catch
					{
					}
				}
			}
			finally
			{
				// Runs in finally so the change batch is closed and the handler is subscribed
				// again even if the pass throws.
				EndChange();
				TextChanged += TextChangedEventHandler;
			}
		}

		/// <summary>
		/// Clears the flag and removes itself before rebuilding, so each focus period adds it at
		/// most once.
		/// </summary>
		private void OnLostFocus(object o, RoutedEventArgs e)
		{
			_updateLinksWired = false;
			var notesBox = (NotesRichTextBox) o;
			notesBox.LostFocus -= OnLostFocus;
			notesBox.UpdateHyperlinks();
		}

		/// <summary>
		/// Walks the document by context positions. At each position that begins text, it takes
		/// only the text up to the next element boundary, so a reference split across formatting
		/// runs is not found. Offsets from the regex and the parser are relative to that run and
		/// are turned into pointers from the same position.
		/// </summary>
		private async Task<List<(TextPointer start, TextPointer end, Uri uri)>> GetLinks()
		{
			var links = new List<(TextPointer start, TextPointer end, Uri uri)>();
			var contextPosition = Document.ContentStart;

			while (contextPosition != null && contextPosition.CompareTo(Document.ContentEnd) < 0)
			{
				var text = contextPosition.GetTextInRun(LogicalDirection.Forward);
				if (!string.IsNullOrWhiteSpace(text))
				{
					var urls = await GetUrls(text);
					var references = await GetReferences(text);

					foreach (var offsetSpan in urls.Concat(references).ToList())
					{
						// The start moves forward past whitespace and the end moves backward past
						// it, so the link covers only visible characters.
						var tpStart = GetTextPointerAtOffset(contextPosition, offsetSpan.start, LogicalDirection.Forward);
						var tpEnd = GetTextPointerAtOffset(contextPosition, offsetSpan.end, LogicalDirection.Backward);
						links.Add((tpStart, tpEnd, offsetSpan.uri));
					}
				}

				contextPosition = contextPosition.GetNextContextPosition(LogicalDirection.Forward);
			}

			return links;
		}

		internal class VersePointer
		{
			public int B { get; set; }
			public int C { get; set; }
			public int V { get; set; }
			public int Offset { get; set; }
		}

		internal class VerseReference
		{
			public VersePointer Start { get; set; }
			public VersePointer End { get; set; }
		}

		internal static Task<IEnumerable<(int start, int end, Uri uri)>> GetUrls(string text)
		{
			return Task.Run(() => UrlRegex.Matches(text).OfType<Match>().Select(m =>
				{
					var s = new string(text.Skip(m.Index).TakeWhile(x => !char.IsSeparator(x)).ToArray());
					return Uri.TryCreate(s, UriKind.Absolute, out var uri)
					       || s.StartsWith("www.", StringComparison.OrdinalIgnoreCase) && Uri.TryCreate("http://" + s, UriKind.Absolute, out uri)
						       ? (m.Index, m.Index + s.Length, uri)
						       : (-1, -1, (Uri) null);
				})
				.Where(l => l.Item1 >= 0
				            && (string.Equals(l.Item3.Scheme, "http", StringComparison.OrdinalIgnoreCase)
				                || string.Equals(l.Item3.Scheme, "https", StringComparison.OrdinalIgnoreCase))).ToList().AsEnumerable());
		}

		private async Task<IEnumerable<(int start, int end, Uri uri)>> GetReferences(string text)
		{
			var references = await _parser.ParseAsync(text, 0).ConfigureAwait(false);
			return references
				.Select(r => (r.Start.Offset, r.End.Offset, new Uri($"verse://{r.Start.B}.{r.Start.C}.{r.Start.V}")))
				.ToList();
		}

		/// <summary>
		/// Wraps the callback-style IVerseReferenceParser in one awaitable call. ParseAsync clears
		/// the shared list, the parser reports each match through DidFindVerseReference, and a copy
		/// of the list is returned. The lock keeps concurrent parses from mixing results, which
		/// requires the parser to call back within Parse.
		/// </summary>
		public class CoreVerseReferenceParser : IVerseReferenceParserDelegate
		{
			private readonly IVerseReferenceParser _parser;
			private readonly List<VerseReference> _references = new List<VerseReference>();

			public CoreVerseReferenceParser([NotNull] IVerseReferenceParser parser)
			{
				if (parser == null) throw new ArgumentNullException("parser");

				_parser = parser;
			}

			internal Task<VerseReference[]> ParseAsync(string contents, int index)
			{
				return Task.Run(() =>
				{
					lock (_references)
					{
						_references.Clear();
						_parser.Parse(contents, index, this);
						return _references.ToArray();
					}
				});
			}

			public void DidFindVerseReference(int startBook, int startChapter, int startVerse, int endBook, int endChapter, int endVerse, int startOffsetInString, int endOffsetInString)
			{
				_references.Add(new VerseReference
				{
					Start = new VersePointer {B = startBook, C = startChapter, V = startVerse, Offset = startOffsetInString},
					End = new VersePointer {B = endBook, C = endChapter, V = endVerse, Offset = endOffsetInString}
				});
			}
		}

		private async void OnHyperlinkRequestNavigate(object @object, RoutedEventArgs routedEventArgs)
		{
			var hyperlink = (Hyperlink) @object;

			if (IsHttpScheme(hyperlink.NavigateUri))
			{
				// ReSharper disable once AssignNullToNotNullAttribute
				Process.Start(hyperlink.NavigateUri.ToString());
			}
			else
			{
				var parts = hyperlink.NavigateUri.OriginalString.Substring(8).Split(new[] {'.'});
				var location = VerseLocation.Create(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]));
				var bible = await IoC.Get<core.sybeTor.library.ILibrary>().GetDefaultBibleAsync();
				var activeDoc = bible;
				var viewModel = IoC.Get<BookViewModel>();
				// The popup is requested before Init and the location change, so the view fills in
				// after it opens.
				IoC.Get<IPopupHelper>().Show((NavigableViewModelBase) viewModel);
				await viewModel.Init(activeDoc, WindowType.Popup);
				await viewModel.ChangeLocationAsync(location, true);
			}
		}

		/// <summary>
		/// Moves offset symbols from tp, then steps in the given direction while the next character
		/// that way is whitespace. Returns null when the offset lies outside the document.
		/// </summary>
		internal static TextPointer GetTextPointerAtOffset(TextPointer tp, int offset, LogicalDirection direction)
		{
			if (tp == null)
			{
				throw new ArgumentNullException(nameof(tp));
			}

			var tpSpan = tp.GetPositionAtOffset(offset);
			var outChar = new[] {'\0'};

			while (tpSpan != null
			       && (tpSpan.GetTextInRun(direction, outChar, 0, 1) == 1 && Char.IsWhiteSpace(outChar[0])))
			{
				tpSpan = tpSpan.GetNextInsertionPosition(direction);
			}

			return tpSpan;
		}

		/// <summary>
		/// Throws on a null URI; otherwise the scheme check ignores case.
		/// </summary>
		internal static bool IsHttpScheme(Uri uri)
		{
			if (uri == null) throw new ArgumentNullException("uri");

			return string.Equals(uri.Scheme, "http", StringComparison.OrdinalIgnoreCase)
			       || string.Equals(uri.Scheme, "https", StringComparison.OrdinalIgnoreCase);
		}
	}
}
