using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BiblePlus.Views.DragDrop
{
    /// <summary>
    /// The drop that ended a drag inside a ReorderablePanel.
    /// </summary>
    public sealed class DDSourceArgs
    {
        public DDSourceArgs(DragEventArgs dragEventArgs)
        {
            DragEventArgs = dragEventArgs;
        }

        public DragEventArgs DragEventArgs { get; }
    }

    /// <summary>
    /// A list whose items (of type TItem, shown in TContainer) can be dragged onto each other to
    /// reorder them; the subclass does the move in ItemDropped.
    /// </summary>
    public abstract class ReorderablePanel<TItem, TContainer> : ListView
        where TItem : class
        where TContainer : FrameworkElement
    {
        /// <summary>
        /// Whether a drop goes before or after the item under the pointer (added to its index).
        /// </summary>
        public enum InsertLocation
        {
            Before = 0,
            After = 1,
        }

        private Point _dragStart;
        private TItem _dragItem;

        protected ReorderablePanel()
        {
            AllowDrop = true;
        }

        protected abstract void ItemDropped(TItem item, DDSourceArgs args);

        /// <summary>
        /// Before when the point is in the upper half of the container, After otherwise.
        /// </summary>
        protected InsertLocation GetInsertLocation(TContainer container, Point pointInContainer)
        {
            return pointInContainer.Y < container.ActualHeight / 2 ? InsertLocation.Before : InsertLocation.After;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            _dragStart = e.GetPosition(this);
            _dragItem = (ContainerFromElement(e.OriginalSource as DependencyObject) as TContainer)?.DataContext as TItem;
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (_dragItem == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            var delta = e.GetPosition(this) - _dragStart;
            if (System.Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance &&
                System.Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            var item = _dragItem;
            _dragItem = null;
            System.Windows.DragDrop.DoDragDrop(this, new DataObject(typeof(TItem), item), DragDropEffects.Move);
        }

        private DependencyObject ContainerFromElement(DependencyObject element)
        {
            while (element != null && !(element is TContainer))
                element = VisualTreeHelper.GetParent(element);
            return element;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            if (e.Data.GetData(typeof(TItem)) is TItem item)
            {
                e.Handled = true;
                ItemDropped(item, new DDSourceArgs(e));
            }
        }
    }
}
