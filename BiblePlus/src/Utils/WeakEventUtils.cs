using System;
using System.Diagnostics;
using System.Reflection;

namespace BiblePlus.Utils
{
	public static class WeakEventUtils
	{
		/// <summary>
		/// Makes a weak reference to an event handler so that its target object can be reclaimed if needed.
		/// </summary>
		/// <typeparam name="T"> The type of arguments the event handler takes. </typeparam>
		/// <param name="autoUnregister"> A method to unregister the event when the target object has been reclaimed. If this parameter is not provided, then the event will accumulate weak event handlers with dead targets. </param>
		/// <returns> A weak event handler. </returns>
		public static EventHandler<T> MakeWeakReference<T>(this EventHandler<T> eventHandler, Action<EventHandler<T>> autoUnregister = null) where T : EventArgs
		{
			if(eventHandler == null)
				throw new ArgumentNullException("eventHandler");

			// The handler's target is held only through a WeakReference and called through an open
			// delegate, so static methods and delegates without a target are refused.
			if(eventHandler.Method.IsStatic || eventHandler.Target == null)
				throw new ArgumentException("Only instance methods are supported.", "eventHandler");

			// Closes the generic handler type over the declaring type of the method, so the open
			// delegate can be built for that exact instance type.
			var weakHandler = typeof(WeakEventHandler<,>).MakeGenericType(eventHandler.Method.DeclaringType, typeof(T)).GetConstructor(new[] { typeof(EventHandler<T>), typeof(Action<EventHandler<T>>) }).Invoke(new object[] { eventHandler, autoUnregister }) as IGetHandler<T>;

			Debug.Assert(weakHandler != null, "weakHandler != null");
			return weakHandler.GetHandler();
		}

		private class WeakEventHandler<T, TArgs> : IGetHandler<TArgs> where T : class where TArgs : EventArgs
		{
			private readonly WeakReference _target;
			private readonly OpenEventHandler _openHandler;
			private readonly EventHandler<TArgs> _handler;
			private Action<EventHandler<TArgs>> _autoUnregister;

			public WeakEventHandler(EventHandler<TArgs> eventHandler, Action<EventHandler<TArgs>> autoUnregister = null)
			{
				_target = new WeakReference(eventHandler.Target);
				// The open delegate takes the instance as its first argument, so this object holds
				// no strong reference to the subscriber.
				_openHandler = (OpenEventHandler)Delegate.CreateDelegate(typeof(OpenEventHandler), null, eventHandler.Method);
				// The same delegate instance is kept so that autoUnregister can remove exactly the
				// handler that was added.
				_handler = Invoke;
				_autoUnregister = autoUnregister;
			}

			private void Invoke(object sender, TArgs e)
			{
				var target = (T)_target.Target;
				if(target != null)
				{
					_openHandler(target, sender, e);
				}
				else if(_autoUnregister != null)
				{
					// The target has been collected, so the handler removes itself once and clears
					// the callback so it never runs again.
					_autoUnregister(_handler);
					_autoUnregister = null;
				}
			}

			public EventHandler<TArgs> GetHandler() { return _handler; }

			private delegate void OpenEventHandler(T @this, object sender, TArgs e);
		}

		private interface IGetHandler<T> where T : EventArgs { EventHandler<T> GetHandler(); }
	}
}
