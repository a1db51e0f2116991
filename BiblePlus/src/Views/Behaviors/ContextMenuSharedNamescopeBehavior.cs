/*
 * Gives an element's ContextMenu the element's own WPF name scope when the behavior attaches, so
 * names declared in that scope resolve inside the menu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace BiblePlus.Views.Behaviors
{
    public class ContextMenuSharedNamescopeBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            var contextMenu = AssociatedObject.ContextMenu;
            var namescope = NameScope.GetNameScope(AssociatedObject);

            NameScope.SetNameScope(contextMenu, namescope);
        }
    }
}
