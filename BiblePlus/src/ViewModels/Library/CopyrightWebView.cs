using System.Windows;
using System.Windows.Controls;

namespace BiblePlus.ViewModels.Library
{
    public static class CopyrightWebView
    {
        public static readonly DependencyProperty BindableSourceProperty = DependencyProperty.RegisterAttached("BindableSource", typeof(string), typeof(CopyrightWebView), new UIPropertyMetadata(null, BindableSourcePropertyChanged));

        public static string GetBindableSource(DependencyObject obj)
        {
            return (string)obj.GetValue(BindableSourceProperty);
        }

        public static void SetBindableSource(DependencyObject obj, string value)
        {
            obj.SetValue(BindableSourceProperty, value);
        }

        public static void BindableSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // On any element other than a WebBrowser the value is stored but has no effect.
            var browser = o as WebBrowser;
            if (browser == null)
                return;

            var uri = e.NewValue as string;
            // Null is turned into an empty string before navigating, giving a blank page instead
            // of passing null on.
            browser.NavigateToString(uri ?? string.Empty);
        }
    }
}
