/*
 * Represents one tracked open file, holding its path, a fresh Guid, a per-file state dictionary
 * and the close and reopen callbacks, and passing itself to whichever callback Close or Reopen
 * runs. The owning object is held by a WeakReference, so tracking does not keep it alive, and
 * GetObject returns null once it is collected or is not a T.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using core.pelmeTia;

namespace core.talleVia.file.windows
{
	/// <summary>An open file tracked by <see cref="WindowsFileTracker"/>.</summary>
	[DebuggerDisplay("{FullPath}")]
	internal class FileConnection
	{
		private readonly WeakReference _weakObjectReference;
		private readonly string _fullPath;
		private readonly Action<FileConnection> _closeAction;
		private readonly Action<FileConnection> _reopenAction;
		private readonly IDictionary<string, object> _state;
		private readonly Guid _fileId = Guid.NewGuid();

		internal FileConnection(object @object, string fullPath, Action<FileConnection> closeAction, Action<FileConnection> reopenAction)
		{
			if (@object == null)		{ throw new ArgumentNullException("object"); }
			if (fullPath == null)		{ throw new ArgumentNullException("fullPath"); }
			if (closeAction == null)	{ throw new ArgumentNullException("closeAction"); }
			if (reopenAction == null)	{ throw new ArgumentNullException("reopenAction"); }
			// Runs after the null checks, so a null path throws ArgumentNullException and only
			// empty or whitespace paths reach this ArgumentException.
			if (otExtensionMethods.IsNullOrWhiteSpace(fullPath)) { throw new ArgumentException("fullPath cannot be null"); }

			_fullPath = fullPath;
			_closeAction = closeAction;
			_reopenAction = reopenAction;
			_state = new Dictionary<string, object>();
			_weakObjectReference = new WeakReference(@object);
		}

		public Guid FileID
		{
			get { return _fileId; }
		}

		public string FullPath
		{
			get { return _fullPath; }
		}

		public IDictionary<string, object> State
		{
			get { return _state; }
		}

		public void Close()
		{
			_closeAction(this);
		}

		public void Reopen()
		{
			_reopenAction(this);
		}

		public T GetObject<T>() where T : class
		{
			if (_weakObjectReference.IsAlive)
			{
				return _weakObjectReference.Target as T;
			}

			return null;
		}

		/// <summary>Whether the path names this file; a trailing '*' matches every file whose path starts with the rest.</summary>
		public bool IsMatch(string path)
		{
			if (otExtensionMethods.IsNullOrWhiteSpace(path)) { return false; }

			// The wildcard branch uses StartsWith's default case-sensitive culture comparison,
			// while an exact path is compared ordinally ignoring case; for example "C:\Data\*"
			// matches "C:\Data\a.db" but not "c:\data\a.db".
			if (path.EndsWith("*"))
			{
				return _fullPath.StartsWith(path.TrimEnd('*'));
			}

			return path.Equals(_fullPath, StringComparison.OrdinalIgnoreCase);
		}
	}
}
