/*
 * A base for typed commands. Subclasses supply OnExecute and may override OnCanExecute, and every
 * ICommand call is forwarded to a Prism DelegateCommand<T> built from them in the constructor. The
 * wrapper re-raises the inner command's CanExecuteChanged with itself as sender, and
 * RaiseCanExecuteChanged raises its own event directly.
 */
using System;
using BiblePlus.Extensions;
using Microsoft.Practices.Prism.Commands;
using System.Windows.Input;

namespace BiblePlus.ViewModels.Commands
{
    public abstract class ViewModelCommand<T> : ICommand, ICanExecuteChanged
    {
        private readonly DelegateCommand<T> _delegateCommand;

        protected abstract void OnExecute(T parameter);

        public event EventHandler CanExecuteChanged;

        protected ViewModelCommand()
        {
            _delegateCommand = new DelegateCommand<T>(OnExecute, OnCanExecute);
            _delegateCommand.CanExecuteChanged += (s, e) => CanExecuteChanged.Raise(this, e);
        }

        protected virtual bool OnCanExecute(T parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // A parameter that is not a T throws InvalidCastException here. Null passes the cast
            // when T is a reference type.
            _delegateCommand.Execute((T)parameter);
        }

        public bool CanExecute(object parameter)
        {
            // Casts the parameter the same way as Execute, so a wrong type fails the same way.
            return _delegateCommand.CanExecute((T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged.Raise(this, EventArgs.Empty);
        }
    }
}
