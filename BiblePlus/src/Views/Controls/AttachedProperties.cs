/*
 * Holds the attached properties that let XAML views attach extra behaviour to stock controls. Each
 * property is registered once as a static field and has a static Set/Get pair that XAML calls when
 * parsing. Some properties react in a change callback: they forward a bound Uri to a WebBrowser,
 * run a command on Enter, position an element from its right edge, push a command parameter and
 * requery the command, or map a bool to Visibility. The remaining properties only store a value
 * for other elements or templates to read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BiblePlus.ViewModels.Commands;
using core.pelmeTia;

namespace BiblePlus.Views.Controls
{
    public static class AttachedProperties
    {
        /// <summary>
        /// WebBrowser.Source is a plain CLR property and cannot be a binding target, so this
        /// attached property takes the binding and copies each new value across.
        /// </summary>
        public static readonly DependencyProperty BindableSourceProperty =
            DependencyProperty.RegisterAttached("BindableSource", typeof(Uri), typeof(AttachedProperties), new PropertyMetadata(null, BindableSourceChanged));

        static void BindableSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Attached to anything other than a WebBrowser, the value is stored but has no effect.
            // A null or non-Uri value sets Source to null.
            if (!(d is WebBrowser webBrowser)) return;
            webBrowser.Source = e.NewValue as Uri;
        }

        public static void SetBindableSource(WebBrowser element, Uri value)
        {
            element.SetValue(BindableSourceProperty, value);
        }

        public static Uri GetBindableSource(WebBrowser element)
        {
            return (Uri)element.GetValue(BindableSourceProperty);
        }

        /// <summary>
        /// Holds the command that the Enter key runs. It is usually filled through
        /// SetEnterKeyCommand from a button.
        /// </summary>
        public static readonly DependencyProperty EnterKeyCommandProperty =
            DependencyProperty.RegisterAttached("EnterKeyCommand", typeof(ICommand), typeof(AttachedProperties), new PropertyMetadata(null, EnterKeyCommandChanged));

        /// <summary>
        /// The parameter passed to the Enter command is read from the element itself when the key
        /// is pressed, not when the command is attached.
        /// </summary>
        public static readonly DependencyProperty EnterCommandParameterProperty =
           DependencyProperty.RegisterAttached("EnterCommandParameter", typeof(object), typeof(AttachedProperties), new PropertyMetadata(null));

        static void EnterKeyCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement element)) return;
            // Clearing the property, or setting a value that is not a command, subscribes nothing.
            if (!(e.NewValue is ICommand command)) return;

            // PreviewKeyDown tunnels before the element handles the key itself, so Enter is seen
            // before a TextBox or similar control acts on it.
            element.PreviewKeyDown += (sender, args) =>
            {
                if (args.Key != Key.Return) return;
                if (!command.CanExecute(null)) return;

                command.Execute(GetEnterCommandParameter(d));
                // Marking the event handled stops the normal KeyDown processing of this Enter
                // press once the command has run.
                args.Handled = true;
            };
        }

        /// <summary>
        /// Takes a Button rather than a command and stores only that button's Command. A null
        /// button stores null, and the button's own CommandParameter is not used.
        /// </summary>
        public static void SetEnterKeyCommand(UIElement obj, Button button)
        {
            obj.SetValue(EnterKeyCommandProperty, button?.Command);
        }

        public static void GetEnterKeyCommand(UIElement obj)
        {
            obj.GetValue(EnterKeyCommandProperty);
        }

        public static void SetEnterCommandParameter(DependencyObject element, object value)
        {
            element.SetValue(EnterCommandParameterProperty, value);
        }


        public static object GetEnterCommandParameter(DependencyObject element)
        {
            return element.GetValue(EnterCommandParameterProperty);
        }

        /// <summary>
        /// Emulates a Canvas.Right based on width. Canvas.Left becomes the given value minus the
        /// element's current ActualWidth, so Right 300 on an element 100 wide gives Left 200. The
        /// cast requires a FrameworkElement.
        /// </summary>
        public static readonly DependencyProperty RightProperty =
        DependencyProperty.RegisterAttached("Right", typeof(double), typeof(AttachedProperties), new FrameworkPropertyMetadata(0.0,
            FrameworkPropertyMetadataOptions.AffectsArrange, delegate (DependencyObject dependObj, DependencyPropertyChangedEventArgs args) {
                var element = (FrameworkElement)dependObj;
                Canvas.SetLeft(element, (double)args.NewValue - element.ActualWidth);
            }));

        public static void SetRight(DependencyObject element, double value)
        {
            element.SetValue(RightProperty, value);
        }
        public static double GetRight(DependencyObject element)
        {
            return (double)element.GetValue(RightProperty);
        }


        #region UpdatingCommandParameter

        /// <summary>
        /// Setting this copies the value into the element's CommandParameter and then asks the
        /// command to requery CanExecute, so enabled state follows the new parameter at once.
        /// </summary>
        public static readonly DependencyProperty UpdatingCommandParameterProperty =
            DependencyProperty.RegisterAttached("UpdatingCommandParameter", typeof(object), typeof(AttachedProperties),
            new PropertyMetadata(null, OnUpdatingCommandParameterChanged));

        private static void OnUpdatingCommandParameterChanged(DependencyObject @do,
            DependencyPropertyChangedEventArgs e)
        {
            // Elements that are not command sources ignore the value.
            if (@do.IsOfType(out ICommandSource commandSource))
            {
                ((dynamic)commandSource).CommandParameter = e.NewValue;
                // The two checks are independent, so a command matching both raises
                // CanExecuteChanged twice.
                if (commandSource.Command.IsOfType(out Microsoft.Practices.Prism.Commands.DelegateCommandBase dlgCommandBase)) 
                    dlgCommandBase.RaiseCanExecuteChanged();
                if (commandSource.Command.IsOfType(out ICanExecuteChanged canExecuteChanged))
                    canExecuteChanged.RaiseCanExecuteChanged();
            }
        }

        public static void SetUpdatingCommandParameter(UIElement element, object value)
        {
            element.SetValue(UpdatingCommandParameterProperty, value);
        }

        public static object GetUpdatingCommandParameter(UIElement element)
        {
            return element.GetValue(UpdatingCommandParameterProperty);
        }

        #endregion
        #region ListItemInvokedCommand

        /// <summary>
        /// Inherits lets descendants, such as items inside a list, read the command set on an
        /// ancestor through GetListItemInvokedCommand.
        /// </summary>
        public static readonly DependencyProperty ListItemInvokedCommandProperty =
            DependencyProperty.RegisterAttached("ListItemInvokedCommand", typeof (ICommand),
                typeof (AttachedProperties),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static void SetListItemInvokedCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(ListItemInvokedCommandProperty, value);
        }

        public static ICommand GetListItemInvokedCommand(DependencyObject element)
        {
            return (ICommand) element.GetValue(ListItemInvokedCommandProperty);
        }

        #endregion
        #region FallbackContent

        // Using a DependencyProperty as the backing store for FallbackContent.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty FallbackContentProperty =
            DependencyProperty.RegisterAttached("FallbackContent", typeof (UIElement), typeof (AttachedProperties),
                new PropertyMetadata(null));

        /// <summary>
        /// Stored only. This class reads neither this value nor Placeholder.
        /// </summary>
        public static void SetFallbackContent(DependencyObject element, UIElement value)
        {
            element.SetValue(FallbackContentProperty, value);
        }

        public static UIElement GetFallbackContent(DependencyObject element)
        {
            return (UIElement) element.GetValue(FallbackContentProperty);
        }

        #endregion
        #region Placeholder

        public static readonly DependencyProperty PlaceholderProperty =
            DependencyProperty.RegisterAttached("Placeholder", typeof (string), typeof (AttachedProperties),
                new PropertyMetadata(null));

        public static void SetPlaceholder(DependencyObject element, string value)
        {
            element.SetValue(PlaceholderProperty, value);
        }

        public static string GetPlaceholder(DependencyObject element)
        {
            return (string) element.GetValue(PlaceholderProperty);
        }

        #endregion
        #region BooleanVisibility

        /// <summary>
        /// Defaults to true, and the callback runs only on change, so an element keeps its own
        /// Visibility until the value is set to false.
        /// </summary>
        public static readonly DependencyProperty BooleanVisibilityProperty =
            DependencyProperty.RegisterAttached("BooleanVisibility", typeof (bool), typeof (AttachedProperties),
                new PropertyMetadata(true, OnBooleanVisibilityChanged));

        /// <summary>
        /// False maps to Collapsed rather than Hidden, so the element also gives up its layout
        /// space. The cast assumes a UIElement, which the setter enforces.
        /// </summary>
        private static void OnBooleanVisibilityChanged(DependencyObject @do,
            DependencyPropertyChangedEventArgs e)
        {
            ((UIElement)@do).Visibility = ((bool) e.NewValue) ? Visibility.Visible : Visibility.Collapsed;
        }

        public static void SetBooleanVisibility(UIElement element, bool value)
        {
            element.SetValue(BooleanVisibilityProperty, value);
        }

        public static bool GetBooleanVisibility(UIElement element)
        {
            return (bool)element.GetValue(BooleanVisibilityProperty);
        }

        #endregion
    }
}
