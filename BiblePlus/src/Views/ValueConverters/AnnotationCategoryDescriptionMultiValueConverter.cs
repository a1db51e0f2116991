/*
 * Builds a short description of a category's contents from three bound values: a category id, an
 * annotation type id and an optional resource id. It fetches the subcategory count and the
 * annotation count from the annotation manager together, writes each non-zero count as a phrase,
 * and joins the two phrases with a comma. When both counts are zero, it returns a localized
 * "Empty".
 */
using BiblePlus.ViewModels.MyStuff;
using core;
using core.sybeTor.annotations;
using core.melreTor;
using System;
using System.Text;
using System.Threading.Tasks;

namespace BiblePlus.Views.ValueConverters
{
    public class AnnotationCategoryDescriptionMultiValueConverter : MarkupMultiValueConverter<AnnotationCategoryDescriptionMultiValueConverter>
    {
        /// <summary>
        /// Both services are resolved from IoC in field initializers, so they must be registered
        /// before this converter is constructed.
        /// </summary>
        readonly IAnnotationManager _annotationManager = IoC.Get<IAnnotationManager>();
        readonly ILocalization     _localization       = IoC.Get<ILocalization>();

        public override object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound values must come in this order: category id, type id, resource id. Each is
            // converted to long, and a null resource id becomes a null long? passed to the
            // annotation count.
            var categoryIdentifier = System.Convert.ToInt64(value[0]);
            var typeIdentifier     = System.Convert.ToInt64(value[1]);
            var resourceId         = value[2] == null
                ? (long?)null
                : System.Convert.ToInt64(value[2]);

            // Both count tasks start before the wait, and Result then blocks the calling thread
            // until both finish. results[0] is the subcategory count and results[1] the annotation
            // count, in the order the tasks are listed.
            var results = Task.WhenAll(
                _annotationManager.CountContainedCategoriesAsync(categoryIdentifier),
                _annotationManager.CountContainedAnnotationsAsync(categoryIdentifier, typeIdentifier, resourceId)
                ).Result;

            var builder = new StringBuilder();

            var categoryCount = results[0];

            if (categoryCount != 0)
            {
                builder.Append(categoryCount > 1
                    ? _localization.Localize($"{categoryCount} Subcategories")
                    : _localization.Localize("1 Subcategory"));
            }

            var annotationCount = results[1];

            if (annotationCount != 0)
            {
                // The comma is added only when a subcategory phrase already exists, e.g. "2
                // Subcategories, " followed by the annotation phrase.
                if (builder.Length > 0)
                {
                    builder.Append(", ");
                }

                if (annotationCount > 1)
                {
                    // More than one annotation uses the plural type name, e.g. 4 gives "4 " plus
                    // the plural; exactly one uses the singular name.
                    builder.AppendFormat("{0} {1}", annotationCount, AnnotationIdConverter.GetAnnotationTypeName(typeIdentifier, true));
                }
                else
                {
                    builder.AppendFormat("1 {0}", AnnotationIdConverter.GetAnnotationTypeName(typeIdentifier, false));
                }
            }

            if (builder.Length == 0)
            {
                return _localization.Localize("Empty");
            }

            return builder.ToString();
        }
    }
}
