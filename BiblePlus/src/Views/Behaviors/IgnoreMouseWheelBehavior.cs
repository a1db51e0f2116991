using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace BiblePlus.Views.Behaviors
{
    /// <summary>
    /// This behavior prevents handling of the MouseWheel event
    /// </summary>
    public sealed class IgnoreMouseWheelBehavior : Behavior<UIElement>
    {
        #region Protected methods

        /// <summary>
        /// Gets invoked when behavior attaches to AssociatedObject
        /// </summary>
        protected override void OnAttached()
        {
            // Swallows the preview wheel event and re-raises MouseWheel from this element, so
            // inner controls such as a nested ScrollViewer do not scroll and an outer container
            // receives the wheel instead.
            base.OnAttached();
            this.AssociatedObject.PreviewMouseWheel += AssociatedObjectPreviewMouseWheel;
        }

        /// <summary>
        /// Gets invoked when behavior is detaching from AssociatedObject
        /// </summary>
        protected override void OnDetaching()
        {
            this.AssociatedObject.PreviewMouseWheel -= AssociatedObjectPreviewMouseWheel; 
            base.OnDetaching();
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Handles the PreviewMouseWheel event of the associated object
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">Information about the event</param>
        private void AssociatedObjectPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;

            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                               {
                                   RoutedEvent = UIElement.MouseWheelEvent
                               };
            // Raised from the associated object, so the new event bubbles only to its ancestors,
            // not its children.
            AssociatedObject.RaiseEvent(eventArg);
        }

        #endregion
    }
}
