// Stand-in for System.Windows.Interactivity.Behavior<T> (Blend SDK, not served by any registry).
// A behaviour is attached to one element with Attach and taken off with Detach.
using System;
using System.Windows;

namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (!(dependencyObject is T associatedObject))
                throw new InvalidOperationException($"{GetType().Name} can only be attached to {typeof(T).Name}");
            AssociatedObject = associatedObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
