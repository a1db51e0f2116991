/*
 * Gives XAML the IRCStoreLink instance resolved from the IoC container, so markup can bind to it
 * without code-behind.
 */
using core;
using core.pelteTo.displayable;
using System;
using System.Windows.Markup;

namespace BiblePlus.Views.MarkupExtensions
{
    [MarkupExtensionReturnType(typeof(IRCStoreLink))]
    public class RCStoreLink : MarkupExtension
    {
        public RCStoreLink()
        {
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return IoC.Get<IRCStoreLink>();
        }
    }
}
