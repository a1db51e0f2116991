/*
 * Runs work on the WPF application's UI thread, or directly when there is no application
 * dispatcher. The dispatcher is looked up once, on first use, and shared by every instance.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using core.talleVia.application;
using JetBrains.Annotations;

namespace BiblePlus.Utils
{
	public class Dispatcher : IDispatcher, ICoreDispatcher
	{
		/// <summary>
		/// Lazy also caches a null result, so if first use comes before Application.Current exists,
		/// every later call runs without marshalling.
		/// </summary>
		private static readonly Lazy<System.Windows.Threading.Dispatcher> _dispatcher = new Lazy<System.Windows.Threading.Dispatcher>(() => Application.Current?.Dispatcher);
#region Implementation of IDispatcher

		public void ThreadSafe([NotNull] Action action)
		{
			if(action == null)
				throw new ArgumentNullException(nameof(action));

			var context = _dispatcher.Value;
			// On the UI thread the action runs inline. Otherwise Invoke blocks until the UI thread
			// has run it.
			if(context == null || context.CheckAccess())
			{
				action();
			}
			else
			{
				context.Invoke(action);
			}
		}

		public T Invoke<T>([NotNull] Func<T> callback)
		{
			if(callback == null)
				throw new ArgumentNullException(nameof(callback));

			var context = _dispatcher.Value;
			return context == null ? callback() : context.Invoke(callback);
		}

		public void InvokeAsync([NotNull] Action action)
		{
			if(action == null)
				throw new ArgumentNullException(nameof(action));

			var context = _dispatcher.Value;
			if(context == null)
			{
				// With no dispatcher the action goes to the thread pool, and any exception stays
				// in the returned task, which nothing observes.
				System.Threading.Tasks.Task.Run(action);
			}
			else
			{
				context.InvokeAsync(action);
			}
		}

		public bool HasAccess { get { return _dispatcher.Value.CheckAccess(); } }

		public Task RunAsync(Action action)
		{
			var dispatcher = _dispatcher.Value;
			if(dispatcher != null && !dispatcher.CheckAccess())
			{
				// From a background thread, the blocking Invoke is wrapped in a task the caller
				// can await. On the UI thread or with no dispatcher, the action runs inline and an
				// already completed task is returned.
				return System.Threading.Tasks.Task.Run(() => dispatcher.Invoke(action));
			}

			action();
			return System.Threading.Tasks.Task.FromResult<Int32>(0);
		}

		#endregion
	}
}
