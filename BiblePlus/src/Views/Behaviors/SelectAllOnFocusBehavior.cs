/*
 * Selects all the text in a text box whenever it receives keyboard focus, and once at attach if
 * the box is already focused.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace BiblePlus.Views.Behaviors
{
    public class SelectAllOnFocusBehavior : Behavior<TextBoxBase>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.GotKeyboardFocus += AssociatedObjectGotKeyboardFocus;

            // No GotKeyboardFocus will follow for focus the box already has, so the selection is
            // made here.
            if (AssociatedObject.IsFocused)
                AssociatedObject.SelectAll();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.GotKeyboardFocus -= AssociatedObjectGotKeyboardFocus;

            base.OnDetaching();
        }

        private void AssociatedObjectGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AssociatedObject.SelectAll();
        }
    }
}
