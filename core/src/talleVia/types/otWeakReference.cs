/*
 * Holds a weak reference, so the object can still be garbage collected; Get returns the object, or
 * null once it has been collected.
 */
using core.talleVia.prideDexs;
using System;

namespace core.talleVia.types
{
	class otWeakReference<T> : otObject where T : class
	{
		private readonly WeakReference<T> _refObject;

		private void convHelper()
		{
		}
		public otWeakReference(T refObject)
		{
			_refObject = new WeakReference<T>(refObject);
		}

		public virtual T Get()
		{
			if (!_refObject.TryGetTarget(out T refObject))
			{
				refObject = null;
			}
			return refObject;
		}
	}
}
