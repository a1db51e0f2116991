/*
 * Deselects the TreeView's current item when the left mouse button goes down on the tree. It finds
 * the container that belongs to the selected data item and clears that container's IsSelected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace BiblePlus.Views.Behaviors
{
    public class ClearTreeSelectionOnClickBehavior : Behavior<TreeView>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonDown += AssociatedObjectOnMouseLeftButtonDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonDown -= AssociatedObjectOnMouseLeftButtonDown;
        }

        private void AssociatedObjectOnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var selectedItem = AssociatedObject.SelectedItem;
            if (selectedItem == null)
                return;

            // SelectedItem is a data item, not a container, so the matching TreeViewItem has to be
            // located through the item container generators.
            var item = FindTreeViewItemRecursive(AssociatedObject, selectedItem);

            if (item == null)
                return;

            item.IsSelected = false;
        }

        /// <summary>
        /// This is a depth-first search. It asks this level's generator first, then recurses into
        /// each child container in index order. ContainerFromIndex returns null for children that
        /// have not been generated, such as those in branches never expanded, and those children
        /// are skipped.
        /// </summary>
        private TreeViewItem FindTreeViewItemRecursive(ItemsControl itemsControl, object @object)
        {
            var item = itemsControl.ItemContainerGenerator.ContainerFromItem(@object) as TreeViewItem;

            if (item != null)
                return item;

            // An empty control has nothing to descend into.
            if (!itemsControl.HasItems || itemsControl.Items == null)
                return null;

            for (var i = 0; i < itemsControl.Items.Count; i++)
            {
                var childItemsControl = itemsControl.ItemContainerGenerator.ContainerFromIndex(i) as ItemsControl;

                if (childItemsControl == null)
                    continue;

                var childItem = FindTreeViewItemRecursive(childItemsControl, @object);

                if (childItem == null)
                    continue;

                return childItem;
            }
            return null;
        }
    }
}
