/*
 * The parameterless counterpart of the generic base. ICommand calls ignore their parameter and go
 * to a Prism DelegateCommand built from OnExecute and OnCanExecute. Here, CanExecuteChanged
 * subscriptions are passed straight to the inner command, so raising goes through that command as
 * well.
 */
using System;
using Microsoft.Practices.Prism.Commands;
using System.Windows.Input;

namespace BiblePlus.ViewModels.Commands
{
    public abstract class ViewModelCommand : ICommand, ICanExecuteChanged
    {
        private readonly DelegateCommand _delegateCommand;

        protected abstract void OnExecute();

        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Relies on the constructor having already created the inner command before anyone
                // subscribes.
                _delegateCommand.CanExecuteChanged += value;
            }
            remove
            {
                _delegateCommand.CanExecuteChanged -= value;
            }
        }

        protected ViewModelCommand()
        {
            _delegateCommand = new DelegateCommand(OnExecute, OnCanExecute);
        }

        protected virtual bool OnCanExecute()
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _delegateCommand.Execute();
        }

        public bool CanExecute(object parameter)
        {
            return _delegateCommand.CanExecute();
        }

        public void RaiseCanExecuteChanged()
        {
            _delegateCommand.RaiseCanExecuteChanged();
        }
    }
}
