/*
 * A content control that only stores the settings for its two side buttons. No code here reacts to
 * changes, so whatever draws the buttons must read these values through bindings. The commands and
 * their parameters are kept as separate properties. Only the left button has a style property, and
 * only the right button has a visibility property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BiblePlus.Views.Controls
{
    /// <summary>
    ///  Navigation bar control with a left button, a right button
    /// and "main content" control, whose buttons' style and commands can be set
    /// </summary>
    public class NavigationBar : ContentControl
    {
        public Style LeftButtonStyle
        {
            get { return (Style)GetValue(LeftButtonStyleProperty); }
            set { SetValue(LeftButtonStyleProperty, value); }
        }

        /// <summary>
        /// A null default leaves the left button with its default or implicit style.
        /// </summary>
        public static readonly DependencyProperty LeftButtonStyleProperty =
            DependencyProperty.Register("LeftButtonStyle", typeof(Style), typeof(NavigationBar), new PropertyMetadata(null));

        public ICommand LeftButtonCommand
        {
            get { return (ICommand)GetValue(LeftButtonCommandProperty); }
            set { SetValue(LeftButtonCommandProperty, value); }
        }

        /// <summary>
        /// The command has no default value, so it is null until bound.
        /// </summary>
        public static readonly DependencyProperty LeftButtonCommandProperty =
            DependencyProperty.Register("LeftButtonCommand", typeof(ICommand), typeof(NavigationBar), new PropertyMetadata());

        public object LeftButtonCommandParameter
        {
            get { return GetValue(LeftButtonCommandParameterProperty); }
            set { SetValue(LeftButtonCommandParameterProperty, value); }
        }

        /// <summary>
        /// Passed alongside LeftButtonCommand, and independent of it.
        /// </summary>
        public static readonly DependencyProperty LeftButtonCommandParameterProperty =
            DependencyProperty.Register("LeftButtonCommandParameter", typeof(object), typeof(NavigationBar), new PropertyMetadata());

        public ICommand RightButtonCommand
        {
            get { return (ICommand)GetValue(RightButtonCommandProperty); }
            set { SetValue(RightButtonCommandProperty, value); }
        }


        /// <summary>
        /// Unset, the right button has no command to run.
        /// </summary>
        public static readonly DependencyProperty RightButtonCommandProperty =
            DependencyProperty.Register("RightButtonCommand", typeof(ICommand), typeof(NavigationBar), new PropertyMetadata());


        public object RightButtonCommandParameter
        {
            get { return GetValue(RightButtonCommandParameterProperty); }
            set { SetValue(RightButtonCommandParameterProperty, value); }
        }

        /// <summary>
        /// Also defaults to null.
        /// </summary>
        public static readonly DependencyProperty RightButtonCommandParameterProperty =
            DependencyProperty.Register("RightButtonCommandParameter", typeof(object), typeof(NavigationBar), new PropertyMetadata());

        public Visibility RightButtonVisibility
        {
            get { return (Visibility)GetValue(RightButtonVisibilityProperty); }
            set { SetValue(RightButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Defaults to Visible, so the right button shows unless it is hidden explicitly. Collapsed
        /// also removes its space.
        /// </summary>
        public static readonly DependencyProperty RightButtonVisibilityProperty =
            DependencyProperty.Register("RightButtonVisibility", typeof(Visibility), typeof(NavigationBar), new PropertyMetadata(Visibility.Visible));
    }
}
