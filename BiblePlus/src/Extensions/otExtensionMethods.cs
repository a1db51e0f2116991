/*
 * Normalizes path strings to backslashes and reads weak references as typed targets.
 */
namespace BiblePlus.Extensions
{
	using System;
	using System.Diagnostics;

	using JetBrains.Annotations;

	[DebuggerStepThrough]
	internal static class otExtensionMethods
	{
		[NotNull]
		internal static string GetValidPath([NotNull] this string path)
		{
			var rv = path.Trim('\\', '/');
			var index = rv.IndexOf(":///", StringComparison.Ordinal);
			if (index >= 0)
			{
				index += 4;
			}
			else
			{
				index = 0;
			}

			return rv.Substring(0, index) + rv.Substring(index).Replace('/', '\\');
		}

		/// <summary>
		/// Target is read before IsAlive is checked. If the object is alive but is not a T, the
		/// result is true with a null target.
		/// </summary>
		public static bool TryGetTarget<T>([NotNull] this WeakReference weakReference, out T target)
			where T : class
		{
			target = weakReference.Target as T;

			if (!weakReference.IsAlive)
			{
				target = null;
				return false;
			}

			return true;
		}
	}
}
