/*
 * Reports whether a dependency object has an ancestor of the Type given as the parameter, using
 * the FindParentOfType extension.
 */
using BiblePlus.Extensions;
using System;
using System.Windows;


namespace BiblePlus.Views.ValueConverters
{
    public class HasParentOfTypeConverter : MarkupValueConverter<HasParentOfTypeConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null gives false, but a value that is not a DependencyObject, or a parameter that is
            // not a Type, throws ArgumentException.
            if (value == null)
            {
                return false;
            }

            var dependencyObject = value as DependencyObject;

            if (!(value is DependencyObject))
            {
                throw new ArgumentException("value must be a FrameworkElement");
            }

            var type = parameter as Type;

            if (type == null)
            {
                throw new ArgumentException("parameter must be a Type");
            }

            return dependencyObject.FindParentOfType(type) != null;
        }
    }
}
