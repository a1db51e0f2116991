/*
 * Turns an annotation type id into a display name for XAML bindings, using the one shared instance
 * that MarkupValueConverter provides. Only the four exact type constants get their own names; any
 * other id, including a mix of them, falls to "Annotation".
 */
using System;
using System.Globalization;
using core.sybeTor.annotations;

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
                case AnnotationTypes.Note:
                    name = "Note";
                    break;
                case AnnotationTypes.Highlight:
                    name = "Highlight";
                    break;
                case AnnotationTypes.Bookmark:
                    name = "Bookmark";
                    break;
                case AnnotationTypes.Ribbon:
                    name = "Book Ribbon";
                    break;
                default:
                    name = "Annotation";
                    break;
            }
            // The plural only appends an s, so "Book Ribbon" becomes "Book Ribbons".
            return plural ? name + "s" : name;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value gives null, not a name.
            if (value == null)
                return null;
            // A bool or a string such as "True" from XAML both work here; a missing parameter
            // means singular.
            var plural = parameter != null && System.Convert.ToBoolean(parameter, CultureInfo.InvariantCulture);
            return GetAnnotationTypeName(System.Convert.ToInt64(value, CultureInfo.InvariantCulture), plural);
        }
    }
}
