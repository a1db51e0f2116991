/*
 * Picks one of three gray brushes for a verse chooser item from the starting book number of the
 * canonical section that contains the item's book, so neighbouring sections get different shades.
 * A value that is not a verse chooser item, or a section start that is not listed, falls back to
 * the lightest brush.
 */
using core.sybeTor.bibleInfo;
using core.sybeTor.navigation;
using System;
using System.Windows.Media;

namespace BiblePlus.Views.ValueConverters
{
    /// <summary>
    /// When Grouping by Independent item is set, this converter
    ///  helps set the background color for items in the collection.
    /// </summary>
    public class CanonicalGroupingBackgroundConverter : MarkupValueConverter<CanonicalGroupingBackgroundConverter>
    {
        /// <summary>
        /// These static brushes are shared by every item; 232 is the lightest gray, 220 the middle
        /// and 199 the darkest.
        /// </summary>
        private static readonly Brush _background1 = new SolidColorBrush(Color.FromRgb(232, 232, 232));
        private static readonly Brush _background2 = new SolidColorBrush(Color.FromRgb(199, 199, 199));
        private static readonly Brush _background3 = new SolidColorBrush(Color.FromRgb(220, 220, 220));

        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var verseChooserItem = value as IVerseChooserItem;            
            if ((verseChooserItem) == null)
            {                
                return _background1;
            }
            
            var booknum = verseChooserItem.GetVerseLocation().GetBook();
            // The cases are section-start book numbers returned by BibleInfo. For example, a book
            // whose section starts at 6 gets the 199 brush, and one whose section starts at 18
            // gets the 220 brush.
            switch(BibleInfo.StartOfCanonicalSectionContainingBookNum(booknum))
            {
                case 1:
                case 23:
                case 44:
                case 66:
                    return _background1;
                case 6:
                case 28:
                case 45:
                case 67:
                    return _background2;
                case 18:
                case 40:
                case 58:
                    return _background3;
                default:
                    return _background1;
            }
        }
    }
}
