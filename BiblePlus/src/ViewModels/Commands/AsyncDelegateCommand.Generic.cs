/*
 * A Prism command whose can-execute check is asynchronous. CanExecute answers at once from the
 * last known result, which starts as false, and starts a new check. When that check finishes with
 * a different answer, the cache is updated and CanExecuteChanged fires so bound controls ask
 * again. Execute awaits a fresh check before running the action.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using JetBrains.Annotations;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.ViewModels.Commands
{
	internal class AsyncDelegateCommand<T> : DelegateCommand<T>, ICommand
	{
		private readonly Func<T, Task<bool>> _canExecuteMethod;
		private bool _canExecute;

		public AsyncDelegateCommand([NotNull] Action<T> executeMethod) : base(executeMethod) { }

		public AsyncDelegateCommand([NotNull] Action<T> executeMethod, Func<T, Task<bool>> canExecuteMethod) : this(executeMethod) { _canExecuteMethod = canExecuteMethod; }

		/// <summary>
		/// A null parameter from WPF becomes default(T), while a non-null value of another type
		/// fails the cast.
		/// </summary>
		bool ICommand.CanExecute(object obj) { return CanExecute(obj == null ? default(T) : (T)obj); }
		async void ICommand.Execute(object obj) { await Execute(obj == null ? default(T) : (T)obj); }

		public override bool CanExecute(T parameter)
		{
			if(_canExecuteMethod == null)
			{
				return true;
			}

			// This continuation runs on the default task scheduler, not necessarily the UI thread.
			_canExecuteMethod(parameter)
				.ContinueWith(t =>
				{
					if(_canExecute != t.Result)
					{
						_canExecute = t.Result;
						RaiseCanExecuteChanged();
					}
				});

			return _canExecute;
		}

		public override async Task Execute(T parameter)
		{
			// With no can-execute delegate the action always runs; otherwise the async check
			// must pass first.
			if(_canExecuteMethod == null || await _canExecuteMethod(parameter))
			{
				await _executeMethod(parameter);
			}
		}
	}
}
