/*
 * Builds the text a copy of a book range puts on the clipboard, adding the source document's
 * abbreviated title according to application settings. Both the start and end locations are
 * required. The overload taking a text engine only validates its arguments and returns null. Title
 * inclusion, placement and line break are each read from Settings.Default when a copy is made.
 */
using System;
using BiblePlus.Properties;
using core.sybeTor.library;
using core.sybeTor.util;
using core.melreTor;
using core.melreTor.readerSettings;
using core.talleVia;
using JetBrains.Annotations;

namespace BiblePlus.Utils
{
	public class CopyHelper : ICopyHelper
	{
		private readonly IReaderSettings _settings;

		public CopyHelper([NotNull] IReaderSettings settings)
		{
			if(settings == null)
				throw new ArgumentNullException(nameof(settings));

			_settings = settings;
		}

		#region Implementation of ICopyHelper

		public string GetCopyText(IBookLocation startLocation, IBookLocation endLocation, object textEngine)
		{
			if(startLocation == null)
				throw new ArgumentNullException(nameof(startLocation));

			if(endLocation == null)
				throw new ArgumentNullException(nameof(endLocation));

			if(textEngine == null)
				throw new ArgumentNullException(nameof(textEngine));

			return null;
		}

		public string GetCopyText(string initialText, IBookLocation startLocation, IBookLocation endLocation, IDocument document)
		{
			if(startLocation == null)
				throw new ArgumentNullException(nameof(startLocation));

			if(endLocation == null)
				throw new ArgumentNullException(nameof(endLocation));

			// Null text is treated as empty. The title is added first, and the result then passes
			// through AddVerseReference.
			return AddVerseReference(AddDocumentTitle(initialText ?? string.Empty, document), startLocation, endLocation);
		}

		#endregion

		private static string AddVerseReference(string text, IBookLocation startLocation, IBookLocation endLocation) { if(Settings.Default.IncludeVerseReferenceInCopy) { } return text; }

		/// <summary>
		/// With the title "Gen", the text "In the beginning", own-line off and at-beginning on, the
		/// result is "(Gen) In the beginning". Text is returned unchanged when no document is
		/// given, its title is blank, or IncludeTitleInCopy is off.
		/// </summary>
		private static string AddDocumentTitle(string text, IDocument document)
		{
			if(Settings.Default.IncludeTitleInCopy)
			{
				string title = null;

				if(document != null)
				{
					string docTitle = document.GetAbbreviatedTitle();
					if(!string.IsNullOrWhiteSpace(docTitle))
						title = string.Format("({0})", docTitle);
				}

				if(!string.IsNullOrWhiteSpace(title))
				{
					// we don't necessarily need a line break if we are just concatenating the title to the text string
					string lineBreak = Settings.Default.TitleInCopyOnItsOwnLine ? Environment.NewLine : " ";

					text = Settings.Default.TitleInCopyAtBeginning ? title + lineBreak + text : text + lineBreak + title;
				}
			}

			return text;
		}

		// ReSharper disable once UnusedMethodReturnValue.Local
		// ReSharper disable once UnusedParameter.Local
		private string GetTextEngineText(IBookLocation startLocation, IBookLocation endLocation, object textEngine)
		{
			_settings.GetBoolForId(CoreConst.OT_DATA_otDisplaySettings_IncludeVerseNumbersInCopiedText, true);

			return null;
		}
	}
}
