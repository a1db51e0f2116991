/*
 * Scrolls a ListView so the item at the bound Index moves to the top of the view. It does this
 * when Index changes and again when the list finishes loading. Scrolling goes through the
 * template's PART_ScrollViewer and only ever moves downward.
 */
#region

using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

#endregion

namespace BiblePlus.Views.Behaviors
{
    public class ScrollToDayBehavior : Behavior<ListView>
    {
        /// <summary>
        /// The change callback scrolls at once; it can run before the behavior is attached, which
        /// ScrollToIndex guards against.
        /// </summary>
        public static readonly DependencyProperty IndexProperty = DependencyProperty.Register("Index",
                                                                                              typeof(int),
                                                                                              typeof(ScrollToDayBehavior),
                                                                                              new PropertyMetadata(0,
                                                                                                                   (o, args) =>
                                                                                                                   ((ScrollToDayBehavior)o).ScrollToIndex((int)args.NewValue)));

        public int Index
        {
            get
            {
                return (int)GetValue(IndexProperty);
            }
            set
            {
                SetValue(IndexProperty, value);
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            // Repeats the scroll on Loaded, because the item containers and the template's
            // scroller don't exist before then.
            AssociatedObject.Loaded += (sender,
                                        args) => ScrollToIndex(Index);
        }

        private void ScrollToIndex(int index)
        {
            if(AssociatedObject == null) return;
            // Out-of-range indexes, including any index on an empty list, are ignored rather than
            // clamped.
            if(index < 0 || index >= AssociatedObject.Items.Count) return;

            var item = AssociatedObject.ItemContainerGenerator.ContainerFromIndex(index) as UIElement;
            // An item whose container has not been generated (for instance one virtualized
            // off-screen) is skipped.
            if(item == null) return;

            var scroller = AssociatedObject.Template.FindName("PART_ScrollViewer", AssociatedObject) as ScrollViewer;
            if(scroller == null) return;

            var position = item.TranslatePoint(new Point(0, 0), scroller);
            // Only scrolls forward: an item at or above the top is left as is. The Y found is
            // relative to the current view, so it is added to the current offset, or the index is
            // used when the list scrolls by item.
            if(position.Y <= 0) return;

            // E.g. with item scrolling, index 7 sets offset 7; with pixel scrolling, offset 300
            // and the item 120 below the top set 420.
            scroller.ScrollToVerticalOffset(scroller.CanContentScroll
                                                ? index
                                                : scroller.VerticalOffset + position.Y);
        }
    }
}
