/*
 * Always returns true, so any XAML that uses it treats the build as a release build.
 */
using System;
using System.Windows.Markup;

namespace BiblePlus.Views.MarkupExtensions
{
    [MarkupExtensionReturnType(typeof(bool))]
    public class IsReleaseExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return true;
        }
    }
}
