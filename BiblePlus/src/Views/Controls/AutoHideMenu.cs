/*
 * A Menu that stays hidden at zero height until keyboard focus lands inside it. It then grows to
 * its natural height, and it collapses again once focus leaves for an element outside it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BiblePlus.Views.Controls
{
    public class AutoHideMenu : Menu
    {
        public AutoHideMenu()
        {
            Height = 0;
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (itemIsChild(e.NewFocus as DependencyObject))
            {
                Height = Double.NaN;
            }

            base.OnGotKeyboardFocus(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (!itemIsChild(e.NewFocus as DependencyObject))
            {
                Height = 0;
            }

            base.OnLostKeyboardFocus(e);
        }

        /// <summary>
        /// Walks up from the focused element, trying the logical parent first and then the visual
        /// parent, until it reaches this menu or runs out of parents at the root.
        /// </summary>
        bool itemIsChild(DependencyObject dependencyObject)
        {
            if (dependencyObject == null) return false;
            if (dependencyObject == this) return true;

            return itemIsChild(LogicalTreeHelper.GetParent(dependencyObject) ?? VisualTreeHelper.GetParent(dependencyObject));
        }
    }
}
