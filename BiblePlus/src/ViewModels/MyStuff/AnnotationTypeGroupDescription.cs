/*
 * Groups annotation items by their runtime type, mapping annotations, categories and highlighters
 * to localization keys, and GroupNameFromItem turns the key into the shown group name through the
 * localization service resolved from the IoC container.
 */
using System.ComponentModel;
using System.Globalization;
using JetBrains.Annotations;
using core.sybeTor.annotations;
using core.melreTor;
using core;

namespace BiblePlus.ViewModels.MyStuff
{
    public class AnnotationTypeGroupDescription : GroupDescription
    {
        public AnnotationTypeGroupDescription()
        {
        }

        public override object GroupNameFromItem(object item, int level, CultureInfo culture)
        {
            return core.IoC.Get<ILocalization>().Localize(_groupName(item));
        }

        private string _groupName(object item)
        {
			// The checks run in order, so an item matching more than one interface takes the first
			// group.
			if (item is IAnnotation)
                return @"ann_type_name_annotations";
			if (item is IAnnotationCategory)
                return @"subcategories";
			if (item is IAnnotationHighlighter)
                return @"annotations_highlighters";

            return string.Empty;
        }
    }
}
