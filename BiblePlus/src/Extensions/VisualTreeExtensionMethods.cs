using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using BiblePlus.ViewModels.Commands;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.Extensions
{
	/// <summary>
	/// Walks of the element tree. Going up follows the visual parent and, where there is none (a
	/// popup's content, a content element), the logical parent, so a walk leaves popups.
	/// </summary>
	public static class VisualTreeExtensionMethods
	{
		private static DependencyObject GetParent(DependencyObject element)
		{
			DependencyObject parent = null;
			if (element is Visual || element is Visual3D)
				parent = VisualTreeHelper.GetParent(element);
			return parent ?? LogicalTreeHelper.GetParent(element);
		}

		/// <summary>
		/// The nearest ancestor (not the element itself) that matches, or null.
		/// </summary>
		public static DependencyObject FindParent(this DependencyObject element, Func<DependencyObject, bool> predicate)
		{
			for (var parent = GetParent(element); parent != null; parent = GetParent(parent))
			{
				if (predicate(parent))
					return parent;
			}
			return null;
		}

		public static T FindParentOfType<T>(this DependencyObject element) where T : DependencyObject
		{
			return (T)element.FindParent(d => d is T);
		}

		/// <summary>
		/// The nearest ancestor that is a <paramref name="type"/> (or derives from it), or null.
		/// </summary>
		public static DependencyObject FindParentOfType(this DependencyObject element, Type type)
		{
			return element.FindParent(type.IsInstanceOfType);
		}

		/// <summary>
		/// The first descendant of type T, breadth first, or null.
		/// </summary>
		public static T FindChildOfType<T>(this DependencyObject element) where T : DependencyObject
		{
			var queue = new System.Collections.Generic.Queue<DependencyObject>();
			queue.Enqueue(element);
			while (queue.Count > 0)
			{
				var current = queue.Dequeue();
				var count = current is Visual || current is Visual3D ? VisualTreeHelper.GetChildrenCount(current) : 0;
				for (var i = 0; i < count; i++)
				{
					var child = VisualTreeHelper.GetChild(current, i);
					if (child is T found)
						return found;
					queue.Enqueue(child);
				}
			}
			return null;
		}

		/// <summary>
		/// True when both elements sit in the same tree (they share the same top ancestor).
		/// </summary>
		public static bool HasCommonParent(this DependencyObject element, DependencyObject other)
		{
			return GetRoot(element) == GetRoot(other);
		}

		private static DependencyObject GetRoot(DependencyObject element)
		{
			var root = element;
			for (var parent = GetParent(element); parent != null; parent = GetParent(parent))
				root = parent;
			return root;
		}

		/// <summary>
		/// Makes every command of the menu (and its submenus) ask CanExecute again, for example
		/// after the menu's DataContext changed.
		/// </summary>
		public static void UpdateCommandsOnMenu(this ItemsControl menu)
		{
			foreach (var item in menu.Items)
			{
				if (!(item is MenuItem menuItem))
					continue;
				if (menuItem.Command is DelegateCommandBase delegateCommand)
					delegateCommand.RaiseCanExecuteChanged();
				if (menuItem.Command is ICanExecuteChanged canExecuteChanged)
					canExecuteChanged.RaiseCanExecuteChanged();
				menuItem.UpdateCommandsOnMenu();
			}
		}
	}
}
