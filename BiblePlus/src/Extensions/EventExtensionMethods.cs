namespace BiblePlus.Extensions
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Linq.Expressions;

	using JetBrains.Annotations;

	using core.pelmeTia;

	using ViewModels;

	/// <summary>
	/// Each helper takes the handler as a parameter, so a null check and an invoke see the same
	/// delegate even if subscribers change in between.
	/// </summary>
	[DebuggerStepThrough]
	internal static class EventExtensionMethods
	{
		/// <summary>Raises the specified event</summary>
		/// <param name="eventHandler"> The event handler. </param>
		/// <param name="sender">       The object raising the event; this is usually the view model. </param>
		/// <param name="eventArgs">    Arguments for the event. </param>
		public static void Raise([CanBeNull] this EventHandler eventHandler, [NotNull] object sender, [NotNull] EventArgs eventArgs)
		{
			// Raising with no subscribers does nothing.
			eventHandler?.Invoke(sender, eventArgs);
		}

		/// <summary>Raises the specified event</summary>
		/// <param name="eventHandler"> The event handler. </param>
		/// <param name="sender">       The object raising the event; this is usually the view model. </param>
		/// <param name="eventArgs">    Arguments for the event. </param>
		public static void Raise<T>([CanBeNull] this EventHandler<T> eventHandler, [NotNull] object sender, [NotNull] T eventArgs)
			where T : EventArgs
		{
			eventHandler?.Invoke(sender, eventArgs);
		}

		/// <summary>Raises the specified event</summary>
		/// <param name="eventHandler"> The event handler. </param>
		/// <param name="sender">       The object raising the event; this is usually the view model. </param>
		/// <param name="value">        The value of the event argument. </param>
		public static void Raise<T>([CanBeNull] this EventHandler<EventArgs<T>> eventHandler, [NotNull] object sender, [CanBeNull] T value)
		{
			// Wraps the raw value in a new EventArgs<T> for each raise.
			eventHandler?.Invoke(sender, new EventArgs<T>(value));
		}

		/// <summary>Raises the specified event</summary>
		/// <param name="eventHandler"> The event handler. </param>
		/// <param name="sender">       The object raising the event; this is usually the view model. </param>
		/// <param name="eventArgs">    Arguments for the event. </param>
		public static void Raise([CanBeNull] this PropertyChangedEventHandler eventHandler, [NotNull] object sender, [NotNull] PropertyChangedEventArgs eventArgs)
		{
			eventHandler?.Invoke(sender, eventArgs);
		}

		/// <summary>Raises the <see cref="INotifyPropertyChanged.PropertyChanged" /> event</summary>
		/// <param name="eventHandler">       The event handler. </param>
		/// <param name="sender">             The object raising the event; this is usually the view model. </param>
		/// <param name="propertyExpression"> The property which has changed. </param>
		/// <example>
		///   <para>This:</para>
		///   <code>handler.Raise(this, () => PropertyName);</code>
		///   <para>Is equivalent to:</para>
		///   <code>if (handler != null)
		/// {
		///   handler(this, new PropertyChangedEventArgs(nameof(PropertyName)));
		/// }</code>
		/// </example>
		[PublicAPI]
		public static void Raise<T>([CanBeNull] this PropertyChangedEventHandler eventHandler, [NotNull] object sender, [NotNull] Expression<Func<T>> propertyExpression)
		{
			// The property name comes from the expression tree, so renaming the property keeps the
			// event in step.
			eventHandler?.Invoke(sender, new PropertyChangedEventArgs(propertyExpression.GetPropertyName()));
		}

		/// <summary>
		///   Invokes the delegate if it's not <c>null</c>
		/// </summary>
		/// <typeparam name="T"> The generic type of the parameter </typeparam>
		/// <param name="action">    The delegate </param>
		/// <param name="parameter"> The parameter </param>
		public static void Raise<T>([CanBeNull] this Action<T> action, [CanBeNull] T parameter)
		{
			// A null action does nothing.
			action?.Invoke(parameter);
		}
	}
}
