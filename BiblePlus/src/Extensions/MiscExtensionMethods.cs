/*
 * Extension methods for loose value conversion and for tying a Prism command's CanExecute state to
 * a property of an object that raises PropertyChanged.
 */
namespace BiblePlus.Extensions
{
	using System;
	using System.ComponentModel;
	using System.Linq.Expressions;
	using System.Reflection;
	using System.Diagnostics;
	using Microsoft.Practices.Prism.Commands;

	using JetBrains.Annotations;

	[DebuggerStepThrough]
	public static class MiscExtensionMethods
	{
		/// <summary>
		/// Tries a direct cast, then the TypeDescriptor converter for T on the object itself, else
		/// on its ToString text. Null input or any exception during conversion returns
		/// defaultValue.
		/// </summary>
		public static T TryConvert<T>(this object obj, T defaultValue = default(T))
		{
			if (obj == null)
			{
				return defaultValue;
			}

			if (obj is T)
			{
				return (T)obj;
			}

			var converter = TypeDescriptor.GetConverter(typeof(T));

			try
			{
				return converter.CanConvertFrom(obj.GetType()) ? (T)converter.ConvertFrom(obj) : (T)converter.ConvertFrom(obj.ToString());
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		[NotNull]
		public static TCommand DependsOn<TCommand, TProperty>([NotNull] this TCommand command, [NotNull] Expression<Func<TProperty>> propertyExpression)
			where TCommand : DelegateCommandBase
		{
			if (command == null)
			{
				throw new ArgumentNullException(nameof(command));
			}

			if (propertyExpression == null)
			{
				throw new ArgumentNullException(nameof(propertyExpression));
			}

			// The lambda must read a property directly from a constant object, as with () => Prop
			// inside a class, where this becomes the constant, and that object must implement
			// INotifyPropertyChanged.
			if (!(propertyExpression.Body is MemberExpression memberExpression))
			{
				throw new ArgumentException("Must be a member access expression", nameof(propertyExpression));
			}

			if (!(memberExpression.Member is PropertyInfo propertyInfo))
			{
				throw new ArgumentException("Must be a property expression", nameof(propertyExpression));
			}

			if (!(memberExpression.Expression is ConstantExpression constantExpression))
			{
				throw new ArgumentException("Must be a constant expression", nameof(propertyExpression));
			}

			if (!(constantExpression.Value is INotifyPropertyChanged propertyChanged))
			{
				throw new ArgumentException($"{constantExpression.Type.Name} must implement {nameof(INotifyPropertyChanged)}");
			}

			var propertyName = propertyInfo.Name;
			// Property names are compared ignoring case. The handler is not removed, so the source
			// object keeps a reference to the command through it.
			propertyChanged.PropertyChanged += (sender, args) =>
			{
				if (string.Equals(args.PropertyName, propertyName, StringComparison.OrdinalIgnoreCase))
				{
					command.RaiseCanExecuteChanged();
				}
			};

			return command;
		}
	}
}
