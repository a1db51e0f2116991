/*
 * Attached properties that set a Control's Background or Foreground, or clear the local value when
 * given the RESET_COLOR brush so that styles or inherited values apply again. Each property's
 * change callback does the work; the Set and Get accessors only store and read the attached value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BiblePlus.Views.Controls
{
    public static class ResetProperties
    {
        /// <summary>
        /// Sentinel matched by reference: only this instance clears, and any other SolidColorBrush,
        /// even an equal one, is applied as an ordinary value.
        /// </summary>
        public static readonly Brush RESET_COLOR = new SolidColorBrush();

        public static readonly DependencyProperty ResetBackgroundProperty =
            DependencyProperty.RegisterAttached("ResetBackground", typeof(Brush), typeof(ResetProperties),
                new PropertyMetadata(null, ResetBackgroundChanged));

        /// <summary>
        /// Runs only when the attached value actually changes. Non-Control targets are ignored, and
        /// a null value becomes a local null Background rather than clearing it.
        /// </summary>
        static void ResetBackgroundChanged(DependencyObject @do, DependencyPropertyChangedEventArgs e)
        {
            var control = @do as Control;
            if (control == null)
                return;
            if (e.NewValue == RESET_COLOR)
                control.ClearValue(Control.BackgroundProperty);
            else
                control.Background = (Brush)e.NewValue;
        }

        public static void SetResetBackground(UIElement element, Brush value)
        {
            element.SetValue(ResetBackgroundProperty, value);
        }

        public static Brush GetResetBackground(UIElement element)
        {
            return (Brush)element.GetValue(ResetBackgroundProperty);
        }


        public static readonly DependencyProperty ResetForegroundProperty =
            DependencyProperty.RegisterAttached("ResetForeground", typeof(Brush), typeof(ResetProperties),
                new PropertyMetadata(null, ResetForegroundChanged));

        /// <summary>
        /// Same rules as for the background, applied to Foreground.
        /// </summary>
        static void ResetForegroundChanged(DependencyObject @do, DependencyPropertyChangedEventArgs e)
        {
            var control = @do as Control;
            if (control == null)
                return;
            if (e.NewValue == RESET_COLOR)
                control.ClearValue(Control.ForegroundProperty);
            else 
                control.Foreground = (Brush)e.NewValue;
        }

        public static void SetResetForeground(UIElement element, Brush value)
        {
            element.SetValue(ResetForegroundProperty, value);
        }

        public static Brush GetResetForeground(UIElement element)
        {
            return (Brush)element.GetValue(ResetForegroundProperty);
        }
    }
}
