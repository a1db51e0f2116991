// Stand-in for System.Windows.Interactivity.Behavior<T> (Blend SDK, not served by any registry).
// A behaviour is attached to one element with Attach and taken off with Detach. Behaviours are
// Freezables, as in the Blend SDK, so bindings on them see the element's DataContext.
using System;
using System.Windows;

namespace System.Windows.Interactivity
{
    public abstract class Behavior : Freezable
    {
        public abstract void Attach(DependencyObject dependencyObject);

        public abstract void Detach();

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public override void Attach(DependencyObject dependencyObject)
        {
            if (!(dependencyObject is T associatedObject))
                throw new InvalidOperationException($"{GetType().Name} can only be attached to {typeof(T).Name}");
            AssociatedObject = associatedObject;
            OnAttached();
        }

        public override void Detach()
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
