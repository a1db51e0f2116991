/*
 * Always returns false, so any XAML that uses it treats the build as not a beta.
 */
using System;
using System.Windows.Markup;

namespace BiblePlus.Views.MarkupExtensions
{
    [MarkupExtensionReturnType(typeof(bool))]
    public class IsBetaExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return false;
        }
    }
}
