/*
 * Extension method that walks up the WPF visual tree recursively, returning the nearest ancestor
 * of type T, or null on reaching the root.
 */
using System.Windows;

namespace BiblePlus.Views.Windows
{
    public static class WindowBehaviors
	{
		public static T FindVisualParent<T>(this DependencyObject child) where T : DependencyObject
		{
			DependencyObject parentObject = System.Windows.Media.VisualTreeHelper.GetParent(child);
			if (parentObject == null) return null;

			T parent = parentObject as T;
			if (parent == null)
				parent = FindVisualParent<T>(parentObject);
			return parent;
		}
	}
}
