using System;
using System.Globalization;

namespace BiblePlus.Views.ValueConverters
{
    /// <summary>
    /// Names an annotation type id (1 note, 16 highlight, 256 bookmark, 4096 book ribbon; any mix
    /// of them is an annotation). The converter's parameter, when true, asks for the plural.
    /// </summary>
    public class AnnotationIdConverter : MarkupValueConverter<AnnotationIdConverter>
    {
        public static string GetAnnotationTypeName(long typeIdentifier, bool plural)
        {
            string name;
            switch (typeIdentifier)
            {
                case 1L:
                    name = "Note";
                    break;
                case 16L:
                    name = "Highlight";
                    break;
                case 256L:
                    name = "Bookmark";
                    break;
                case 4096L:
                    name = "Book Ribbon";
                    break;
                default:
                    name = "Annotation";
                    break;
            }
            return plural ? name + "s" : name;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            var plural = parameter != null && System.Convert.ToBoolean(parameter, CultureInfo.InvariantCulture);
            return GetAnnotationTypeName(System.Convert.ToInt64(value, CultureInfo.InvariantCulture), plural);
        }
    }
}
