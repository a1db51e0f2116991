/*
 * A Prism command over object parameters that converts each parameter to the value type T before
 * calling the typed delegates. Null becomes default(T), and with T as int the string "3" becomes 3
 * through Convert.ChangeType.
 */
using System;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.ViewModels.Commands
{
	public class otDelegateCommand<T> : DelegateCommand<object> where T : struct
	{
		public otDelegateCommand(Action<T> executeMethod) : base(obj => executeMethod(DoConversion(obj))) { }

		public otDelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod) : base(obj => executeMethod(DoConversion(obj)), (obj => canExecuteMethod(DoConversion(obj)))) { }

		private static T DoConversion(object value) { return value == null ? default(T) : (T)Convert.ChangeType(value, typeof(T)); }
	}
}
