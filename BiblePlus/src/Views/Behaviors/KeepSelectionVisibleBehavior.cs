/*
 * Scrolls a TreeView so that a newly selected item is visible, by getting the item's container and
 * calling BringIntoView on it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace BiblePlus.Views.Behaviors
{
    public class KeepSelectionVisibleBehavior : Behavior<TreeView>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            // Virtualization is checked only once, at attach; turning it on later is not caught
            // here.
            if (VirtualizingPanel.GetIsVirtualizing(AssociatedObject))
                throw new InvalidOperationException("Cannot keep selection visible while virtualizing");

            AssociatedObject.SelectedItemChanged += OnSelectedItemChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.SelectedItemChanged -= OnSelectedItemChanged;
        }

        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.OldValue == e.NewValue)
                return;

            // Only the tree's own generator is asked, and it knows only top-level containers, so
            // for a nested selected item this returns null and nothing scrolls.
            var item = AssociatedObject.ItemContainerGenerator.ContainerFromItem(e.NewValue) as TreeViewItem;

            if (item == null)
                return;

            item.BringIntoView();
        }
    }
}
