using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace BiblePlus.Views.ValueConverters
{
    /// <summary>
    /// A value converter that XAML can use as a markup extension ({vc:SomeConverter}); every use
    /// shares one instance of T. Converting back is not supported unless overridden.
    /// </summary>
    public abstract class MarkupValueConverter<T> : MarkupExtension, IValueConverter where T : class, new()
    {
        private static T _instance;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new T());
        }

        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A multi-value converter usable as a markup extension; every use shares one instance of T.
    /// </summary>
    public abstract class MarkupMultiValueConverter<T> : MarkupExtension, IMultiValueConverter where T : class, new()
    {
        private static T _instance;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new T());
        }

        public abstract object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);

        public virtual object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
