// Stand-in for Prism 5's Microsoft.Practices.Prism.Commands.DelegateCommand and DelegateCommand<T> (not served by any registry).
// Both run their delegates for real.
using System;
using System.Threading.Tasks;

namespace Microsoft.Practices.Prism.Commands
{
    public class DelegateCommand : DelegateCommandBase
    {
        public DelegateCommand(Action executeMethod)
            : this(executeMethod, () => true)
        {
        }

        /// <summary>A null canExecuteMethod means the command can always run.</summary>
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
            : base(o => executeMethod(), canExecuteMethod == null ? (Func<object, bool>)null : o => canExecuteMethod())
        {
            if (executeMethod == null)
                throw new ArgumentNullException(nameof(executeMethod));
        }

        public virtual async Task Execute()
        {
            await Execute(null);
        }

        public virtual bool CanExecute()
        {
            return CanExecute(null);
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, o => true)
        {
        }

        /// <summary>A null canExecuteMethod means the command can always run.</summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
            : base(o => executeMethod(Cast(o)), canExecuteMethod == null ? (Func<object, bool>)null : o => canExecuteMethod(Cast(o)))
        {
            if (executeMethod == null)
                throw new ArgumentNullException(nameof(executeMethod));
        }

        private static T Cast(object o)
        {
            return o == null ? default(T) : (T)o;
        }

        public virtual async Task Execute(T parameter)
        {
            await base.Execute(parameter);
        }

        public virtual bool CanExecute(T parameter)
        {
            return base.CanExecute(parameter);
        }
    }
}
