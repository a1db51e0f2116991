/*
 * Wraps another store update listener so that it can be used as the core IStoreUpdateListener,
 * passing each callback through. The wrapped listener is required at construction and kept for the
 * adapter's lifetime. Progress values are turned from otInt64 into a plain long before they are
 * passed on.
 */
#region CommonUsings

using System;
using JetBrains.Annotations;
using core.talleVia.types;
#endregion

namespace core.sybeTor.library.store.windows
{
    internal sealed class StoreUpdateListener : core.sybeTor.library.store.IStoreUpdateListener
    {
        private readonly IStoreUpdateListener _listener;

        public StoreUpdateListener([NotNull] IStoreUpdateListener listener)
        {
            if (listener == null) throw new ArgumentNullException("listener");

            _listener = listener;
        }

        #region Implementation of IStoreUpdateListener

        /// <summary>
        /// Respond to the store updated...
        /// </summary>
        public void UpdateableProductsUpdate(otStoreUpdateTask task)
        {
            _listener.UpdateableProductsUpdate(task);
        }

        public void UpdateableProductsProgressUpdate(otInt64 percentComplete)
        {
            // The explicit cast uses otInt64's conversion to long?; when that conversion yields no
            // value, the listener gets 0 as the percentage.
            long? nullablePercent = (long?)percentComplete;
            long value = (nullablePercent.HasValue ? nullablePercent.GetValueOrDefault() : 0);

            _listener.UpdateableProductsProgressUpdate(value);
        }

        #endregion
    }
}
