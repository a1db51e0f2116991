using core;
using core.sybeTor.annotations;
using System;
using System.Linq;

namespace BiblePlus.Views.ValueConverters
{
    /// <summary>
    /// Tells whether the annotation's category is the bound category. The values may come in any
    /// order, and the last value of each type wins.
    /// </summary>
    public class AnnotationCategorySelectedMultiValueConverter : MarkupMultiValueConverter<AnnotationCategorySelectedMultiValueConverter>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Count() < 2)
            {
                return false;
            }

            IAnnotation annotation = null;
            IAnnotationCategory category = null;

            foreach (var value in values)
            {
                if (value is IAnnotation)
                {
                    annotation = value as IAnnotation;
                }
                else if (value is IAnnotationCategory)
                {
                    category = value as IAnnotationCategory;
                }
            }

            if (annotation == null)
            {
                return false;
            }

            // With no category bound, the comparison falls back to the root category.
            if (category == null)
            {
                var manager = IoC.Get<IAnnotationManager>();

                // These calls block on async results and must not run on a thread the tasks need
                // to finish.
                var rootCategory = manager.GetRootCategoryAsync().Result;
                
                // Because the annotation.GetCategory() will never return the same object as we get from the root category call,
                // we need to just get the Ids to do the compare otherwise value.Equals(otherValue) will fail for another copy of the same thing
                var currentCategory = annotation.GetCategoryAsync().Result;
                if (currentCategory != null && currentCategory.GetObjectId() == rootCategory.GetObjectId())
                {
                    category = rootCategory;    
                }
            }

            if (category == null)
            {
                return false;
            }

            // The category is fetched again here and may be null.
            var annotationCategory = annotation.GetCategoryAsync().Result;

            // Because the annotation.GetCategory() will never return the same object as we get from the category.GetContainedCategoryAtIndex() call,
            // we need to just get the Ids to do the compare otherwise value.Equals(otherValue) will fail for another copy of the same thing
            if (annotationCategory != null && annotationCategory.GetObjectId() == category.GetObjectId())
            {
                return true;
            }

            return false;
        }
    }
}
