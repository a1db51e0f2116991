/*
 * Supplies display text to XAML. A set EnglishString is used as it is; otherwise Key is looked up
 * in the strings resource table, and a missing entry gives an empty string instead of null.
 */
using core.Resources;
using System;
using System.Windows.Markup;

namespace BiblePlus.Views.MarkupExtensions
{
    [MarkupExtensionReturnType(typeof(string))]
    public class LocalizeExtension : MarkupExtension
    {
        [ConstructorArgument("englishString")]
        public string EnglishString { get; set; }

        [ConstructorArgument("key")]
        public string Key { get; set; }

        public LocalizeExtension()
        {
        }

        public LocalizeExtension(string englishString, string key)
        {
            this.EnglishString = englishString;
            this.Key = key;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this.EnglishString ?? strings.ResourceManager.GetString(this.Key) ?? string.Empty;
        }
    }
}
