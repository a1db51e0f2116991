/*
 * Moves keyboard focus onto the element when it becomes enabled. When the element is disabled
 * again, focus goes back to whatever held it before, but only if that element is a UIElement that
 * passes HasCommonParent with this one.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using BiblePlus.Extensions;

namespace BiblePlus.Views.Behaviors
{
    public class FocusOnEnabledBehavior : Behavior<UIElement>
    {
        private IInputElement _previousFocus;

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.IsEnabledChanged += AssociatedObjectIsEnabledChanged;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.IsEnabledChanged -= AssociatedObjectIsEnabledChanged;

            base.OnDetaching();
        }

        private void AssociatedObjectIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (AssociatedObject.IsEnabled)
            {
                // The current focus is remembered before focusing, so it can be restored on
                // disable; each enable overwrites it.
                _previousFocus = Keyboard.FocusedElement;

                AssociatedObject.Focus();
            }
            else
            {
                if (_previousFocus == null)
                    return;

                var uiPreviousFocus = _previousFocus as UIElement;
                // If the restore does not happen, the stored element is kept; it is cleared only
                // after focus has actually been handed back.
                if (uiPreviousFocus != null && AssociatedObject.HasCommonParent(uiPreviousFocus))
                {
                    _previousFocus.Focus();
                    _previousFocus = null;
                }
            }
        }
    }
}
