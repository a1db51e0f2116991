/*
 * Supplies the color and font preferences screen with an alphabetical list of installed system
 * font families, built once on first read, and a fixed HTML sample verse with verse-number and
 * footnote anchors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Media;
using BiblePlus.ViewModels.Navigation;

namespace BiblePlus.ViewModels.Preferences
{
	[DataContract(Name = "BF0C3AB0-7FB1-4898-8A88-77F7D4B0E960")]
	public sealed class ColorFontPrefsViewModel : NavigableViewModelBase
	{
		/// <summary>
		/// Sorting by Source and caching the list on first read of SortedFonts means system fonts
		/// are enumerated only once; the default Lazy mode lets only one thread build the list.
		/// </summary>
		private readonly Lazy<IList<FontFamily>> _sortedFonts = new Lazy<IList<FontFamily>>(() =>
			Fonts.SystemFontFamilies.OrderBy(font => font.Source).ToList()
		);
		public IList<FontFamily> SortedFonts
		{
			get { return _sortedFonts.Value; }
		}

		public static string ExampleText
		{
			get
			{
				return "<div><a data-verse=\"55.2.15\"></a><a class=\"vnum\" data-vnum=\"55.2.15\">15</a>Do your best to present yourself to God as one approved,<a class=\"footnote\">1</a> a worker <a class=\"footnote\">b</a>who has no need to be ashamed, rightly handling the word of truth.</div>";
			}
		}
	}
}
