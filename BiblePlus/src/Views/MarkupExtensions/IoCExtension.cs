/*
 * Lets XAML get an object from the IoC container by passing ObjectType to IoC.Get. When no type is
 * set, it returns null without calling the container.
 */
using System;
using System.Windows.Markup;
using core;

namespace BiblePlus.Views.MarkupExtensions
{
    [MarkupExtensionReturnType(typeof(object))]
    public class IoCExtension : MarkupExtension
    {
        [ConstructorArgument("objectType")]
        public Type ObjectType { get; set; }

        public IoCExtension()
        {
        }

        public IoCExtension(Type objectType)
        {
            this.ObjectType = objectType;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            Type objectType = this.ObjectType;
            if (objectType != null)
            {
                return IoC.Get(objectType);
            }
            return null;
        }
    }
}
