/*
 * Attached to a TextBox, this behavior empties the box's text each time the box becomes visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace BiblePlus.Views.Behaviors
{
    public class ClearOnVisibleBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.IsVisibleChanged += AssociatedObjectIsVisibleChanged;
        }

        private void AssociatedObjectIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Becoming hidden also raises IsVisibleChanged; this check ignores that case.
            if (AssociatedObject.IsVisible)
                AssociatedObject.Text = string.Empty;
        }
    }
}
