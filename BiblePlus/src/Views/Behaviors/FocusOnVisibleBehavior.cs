/*
 * Gives the element keyboard focus whenever it is shown, including at attach time if it is already
 * visible. When the element is hidden, focus goes back to the previously focused element, but only
 * if that element is a UIElement that passes HasCommonParent with this one; the stored reference
 * is cleared after a restore.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using BiblePlus.Extensions;

namespace BiblePlus.Views.Behaviors
{
    public class FocusOnVisibleBehavior : Behavior<UIElement>
    {
        private IInputElement _previousFocus;

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.IsVisibleChanged += AssociatedObjectIsVisibleChanged;

            // An element that is already visible at attach raises no IsVisibleChanged for that
            // state, so it is focused here. Unlike the change handler, this path calls Focus
            // without the Focusable workaround.
            if (AssociatedObject.IsVisible)
            {
                _previousFocus = Keyboard.FocusedElement;
                AssociatedObject.Focus();
            }
        }

        protected override void OnDetaching()
        {
            AssociatedObject.IsVisibleChanged -= AssociatedObjectIsVisibleChanged;
            base.OnDetaching();
        }

        private void AssociatedObjectIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (AssociatedObject.IsVisible)
            {
                // This is overwritten each time the element is shown, so only the most recent
                // prior focus can be restored.
                _previousFocus = Keyboard.FocusedElement;

                if (AssociatedObject.Focusable)
                    AssociatedObject.Focus();
                else
                {
                    // A non-focusable container is made focusable just long enough to take focus.
                    // Focus then moves on to its first focusable child, and the flag is
                    // restored.
                    AssociatedObject.Focusable = true;
                    AssociatedObject.Focus();
                    AssociatedObject.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    AssociatedObject.Focusable = false;
                }
            }
            else
            {
                // If nothing was recorded, for example because the element was never shown while
                // attached, there is nothing to restore.
                if (_previousFocus == null)
                    return;

                var uiPreviousFocus = _previousFocus as UIElement;
                if (uiPreviousFocus != null && AssociatedObject.HasCommonParent(uiPreviousFocus))
                {
                    _previousFocus.Focus();
                    _previousFocus = null;
                }
            }
        }
    }
}
