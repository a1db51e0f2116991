/*
 * Hands out shared lock objects per path, so that code working on a folder and code working on
 * anything inside it lock the same object. Live paths are tracked through weak references, and
 * entries whose string has been collected are pruned on each call. All list access happens under
 * one static lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using core.pelmeTia;
using core.talleVia.logging;

namespace core.talleVia.file.windows
{
	public static class FileSystemLocker
	{
		private static readonly object _syncLock = new object();

		private static readonly IList<WeakReference<string>> _workingPaths = new List<WeakReference<string>>();

		private static readonly Lazy<string[]> _pathPrefixes = new Lazy<string[]>(() => new string[]
			{
			});


		[ContractAnnotation("path:null => halt")]
		public static object GetFileSystemLock(string path)
		{
			// With the prefix list empty, Aggregate returns the seed unchanged. The backslash trim
			// runs only once per prefix, so the path is used as given, with null becoming empty.
			path = _pathPrefixes.Value.Aggregate(path ?? String.Empty, (current, s) => current.Replace(s, String.Empty).Trim(new[]
				{'\\',})
			);

			// A blank path gets a fresh object on every call, so such callers never exclude one
			// another.
			if(path.IsNullOrWhiteSpace())
			{
				return new object();
			}

			lock(_syncLock)
			{
				List<string> list = new List<string>(_workingPaths.Count);
				List<WeakReference<string>> refsToRemove = new List<WeakReference<string>>();

				// Collects the live paths and marks entries whose string has been garbage
				// collected. An entry disappears once no caller still holds the lock string
				// returned for it.
				foreach(WeakReference<string> reference in _workingPaths)
				{
					string p;

					if(reference.TryGetTarget(out p))
					{
						list.Add(p);
					}
					else
					{
						refsToRemove.Add(reference);
					}
				}

				foreach(WeakReference<string> reference in refsToRemove)
				{
					_workingPaths.Remove(reference);
				}

				// Matching is a case-insensitive prefix test in either direction. A request for
				// C:\data\a.txt while C:\data is held returns the C:\data string. Because there is
				// no separator check, C:\log and C:\logs also share a lock.
				string match = list.FirstOrDefault(p => p.StartsWith(path, StringComparison.OrdinalIgnoreCase) || path.StartsWith(p, StringComparison.OrdinalIgnoreCase));

				if(match != null)
				{
					return match;
				}

				// A new string is created so the lock is an object owned by this list and is not
				// shared with the caller's string instance.
				string workingCopy = new string(path.ToCharArray());

				_workingPaths.Add(new WeakReference<string>(workingCopy));

				return workingCopy;
			}
		}
	}
}
