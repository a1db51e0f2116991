/*
 * Stretches the last child of a WrapPanel to fill the rest of its row after every layout pass. The
 * handler finds where the second-to-last child ends, relative to the panel, and gives the last
 * child the remaining width. When that remainder is below the last child's MinWidth, the child
 * takes the full panel width and so wraps onto a row of its own.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace BiblePlus.Views.Behaviors
{
    class FillLastChildWrapPanelBehavior : Behavior<WrapPanel>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.LayoutUpdated += AssociatedObject_LayoutUpdated;
        }

        private void AssociatedObject_LayoutUpdated(object sender, System.EventArgs e)
        {
            var items = AssociatedObject.Children.OfType<FrameworkElement>().ToArray();
            var lastItem = items.LastOrDefault();
            if (lastItem == null)
                return;

            var secondToLastItem = items.Reverse().Skip(1).FirstOrDefault();
            if (secondToLastItem == null)
            {
                lastItem.Width = AssociatedObject.ActualWidth;
                return;
            }

            var secondToLastItemPosition = secondToLastItem.TranslatePoint(new Point(secondToLastItem.ActualWidth, 0), AssociatedObject);
            // E.g. a panel 500 wide with the previous child ending at X 320 leaves 180 for the
            // last child.
            var width = AssociatedObject.ActualWidth - secondToLastItemPosition.X;

            var minWidth = width;

            if (!double.IsNaN(lastItem.MinWidth))
            {
                if (width >= lastItem.MinWidth)
                    minWidth = width;
                else
                    minWidth = AssociatedObject.ActualWidth;
            }
            
            lastItem.Width = minWidth;

        }
    }
}
