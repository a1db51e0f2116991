using System;
using System.Collections.Generic;
using System.Linq;
using core.talleVia.logging;

namespace core.talleVia.file.windows
{
	public static class WindowsFileTracker
	{
		/// <summary>
		/// Both dictionaries are static and shared. Access is guarded by locking _openFiles;
		/// RegisterType writes _actionsByType without that lock.
		/// </summary>
		private static readonly IDictionary<Guid, FileConnection> _openFiles = new Dictionary<Guid, FileConnection>();
		private static readonly IDictionary<Type, Tuple<Action<FileConnection>, Action<FileConnection>>> _actionsByType = new Dictionary<Type, Tuple<Action<FileConnection>, Action<FileConnection>>>();
		/// <summary>
		/// Holds the id of the file being closed inside Close, so that its own FileClosed callback
		/// does not remove it. The entry stays tracked and can still be reopened.
		/// </summary>
		private static Guid _blockRemovalId = Guid.Empty;

		/// <summary>Registers a set of actions to take when a file is closed or reopened.</summary>
		/// <param name="closeAction">Called to close file handles.</param>
		/// <param name="reopenAction">Called to reopen a file handle.</param>
		internal static void RegisterType<T>(Action<FileConnection> closeAction, Action<FileConnection> reopenAction)
		{
			if (closeAction == null) { throw new ArgumentNullException("closeAction"); }
			if (reopenAction == null) { throw new ArgumentNullException("reopenAction"); }

			// Registering the same T again replaces the earlier pair of actions.
			_actionsByType[typeof(T)] = Tuple.Create(closeAction, reopenAction);
		}

		/// <summary>Log that a file was opened.</summary>
		/// <param name="object">The object that maintains access to the file connection.</param>
		/// <param name="filePath">The path of the opened file</param>
		/// <param name="state">Additional state to propagate to the reopen function.</param>
		/// <returns>An identifier for the file that can subsequently be used to track file closes.</returns>
		public static Guid FileOpened(object @object, string filePath, IEnumerable<KeyValuePair<string, object>> state = null)
		{
			if (@object == null)	{ throw new ArgumentNullException("object"); }
			if (filePath == null)	{ throw new ArgumentNullException("filePath"); }

			lock (_openFiles)
			{
				// The object's exact runtime type must have been registered, because the indexer
				// throws KeyNotFoundException otherwise. Base types are not looked up.
				var actions = _actionsByType[@object.GetType()];
				var file = new FileConnection(@object, filePath, actions.Item1, actions.Item2);

				if (state != null)
				{
					foreach (var item in state)
					{
						file.State.Add(item);
					}
				}

				// Each call creates a new Guid, so opening the same path twice makes two entries.
				_openFiles[file.FileID] = file;

				return file.FileID;
			}
		}

		/// <summary>Log that a file was closed.</summary>
		/// <param name="fileId">The id returned by <see cref="FileOpened"/></param>
		public static void FileClosed(Guid fileId)
		{
			// Guid.Empty stands for "never tracked" and is ignored.
			if (fileId == Guid.Empty) { return; }

			lock (_openFiles)
			{
				if (fileId != _blockRemovalId)
				{
					_openFiles.Remove(fileId);
				}
			}
		}

		public static void Close(params string[] filePaths)
		{
			if (!filePaths.Any()) { return; }

			lock (_openFiles)
			{
				// Matches are copied with ToArray first, so close actions that call FileClosed do
				// not modify the dictionary during enumeration.
				foreach (var pair in _openFiles.Where(
					pair => filePaths.Any(
						fp => pair.Value.IsMatch(fp))).ToArray())
				{
					_blockRemovalId = pair.Key;

					try
					{
						pair.Value.Close();
					}
					catch (Exception ex)
					{
						otLogger.Instance().LogError(ex.ToString(), "WindowsFileTracker");
					}

					_blockRemovalId = Guid.Empty;
				}
			} 
		}

		public static void Reopen(string filePath)
		{
			lock (_openFiles)
			{
				// Reopen accepts the same '*' prefix patterns as Close.
				foreach (var file in _openFiles.Where(pair => pair.Value.IsMatch(filePath)).Select(x => x.Value).ToArray())
				{
					try
					{
						file.Reopen();
					}
					catch (Exception ex)
					{
						otLogger.Instance().LogError(ex.ToString(), "WindowsFileTracker");
					}
				}
			}
		}
	}
}
