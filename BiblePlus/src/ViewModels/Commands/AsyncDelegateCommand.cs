/*
 * A command whose can-execute test is an asynchronous predicate. CanExecute returns the last
 * cached answer at once and starts the predicate again. When that run finishes with a different
 * value, the cache is updated and CanExecuteChanged is raised, so the next query reads the new
 * value. Execute awaits the predicate afresh before running the action. Without a predicate, the
 * command can always execute.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.ViewModels.Commands
{
    class AsyncDelegateCommand : DelegateCommand, System.Windows.Input.ICommand
    {
        private readonly Func<Task<bool>> _canExecuteMethod;
        /// <summary>
        /// Holds the result of the last finished predicate run. It starts false, so a command with
        /// a predicate reports disabled until the first run completes.
        /// </summary>
        private bool _canExecute;

        public AsyncDelegateCommand([NotNull] Action executeMethod)
            : base(executeMethod)
        {
        }

        public AsyncDelegateCommand([NotNull] Action executeMethod, Func<Task<bool>> canExecuteMethod)
            : this(executeMethod)
        {
            _canExecuteMethod = canExecuteMethod;
        }

        bool System.Windows.Input.ICommand.CanExecute(object obj)
        {
            return CanExecute();
        }

        async void System.Windows.Input.ICommand.Execute(object obj)
        {
            await Execute();
        }

        public override bool CanExecute()
        {
            if (_canExecuteMethod == null)
            {
                return true;
            }

            _canExecuteMethod()
                .ContinueWith(t =>
                {
                    if (_canExecute == t.Result)
                    {
                        return;
                    }

                    _canExecute = t.Result;
                    RaiseCanExecuteChanged();
                });

            // Returns the cached value, not the result of the run just started.
            return _canExecute;
        }

        public override async Task Execute()
        {
            // Awaits the predicate again here rather than trusting the cached value.
            if (_canExecuteMethod == null || await _canExecuteMethod())
            {
                await _executeMethod(null);
            }
        }
    }
}
