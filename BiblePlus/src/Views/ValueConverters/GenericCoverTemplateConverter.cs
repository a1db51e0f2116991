/*
 * Maps a resource-type name to a generic cover resource from the application resources. The
 * value's ToString result must match one of the listed names exactly and with the same case.
 * Anything else, for example "Bible" with a capital B, falls to GenericCover. A null value makes
 * the ToString call throw.
 */
using System;
using System.Windows;
using BiblePlus.Extensions;

namespace BiblePlus.Views.ValueConverters
{
    public class GenericCoverTemplateConverter : ValueConverterBase
    {
        protected override object ConvertCore(object value, Type targetType, object parameter)
        {
            // Matching is exact: surrounding spaces or different casing skip every named case and
            // reach the default.
            switch( value.ToString() )
            {
                case "bible":           return FindResource("GenericBibleCover");
                case "commentary":      return FindResource("GenericCommentaryCover");
                case "dictionary":      return FindResource("GenericDictionaryCover");
                case "original language": return FindResource("GenericOriginalLanguageCover");
                case "devotional":      return FindResource("GenericDevotionalCover");
                case "cross ref":       return FindResource("GenericCrossReferencesCover");
                case "image":           return FindResource("GenericImageCover");
                case "map":             return FindResource("GenericMapCover");
                case "ebook":           return FindResource("GenericEBookCover");

                default:                return FindResource("GenericCover");
            }
        }

        private static object FindResource(string key)
        {
            object outVal;
            // If the cover key is missing from the application resources, the converter returns
            // null.
            return Application.Current.Resources.TryGetValue( key, out outVal ) ? outVal : null;
        }
    }
}
