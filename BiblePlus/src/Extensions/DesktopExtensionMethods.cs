/*
 * Adds a TryGetValue lookup to WPF resource dictionaries, giving false and a null value when
 * Contains does not find the key.
 */
namespace BiblePlus.Extensions
{
	using System.Windows;

	using JetBrains.Annotations;

	public static class DesktopExtensionMethods
	{
		public static bool TryGetValue([NotNull] this ResourceDictionary dictionary, [NotNull] object key, out object value)
		{
			value = null;

			if (!dictionary.Contains(key))
			{
				return false;
			}

			value = dictionary[key];
			return true;
		}
	}
}
