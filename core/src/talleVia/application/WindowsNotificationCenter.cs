/*
 * Bridges platform listeners to the core otNotificationCenter. Register keeps weak references to
 * listeners for each notification name, and the first listener for a name subscribes this object
 * with the core center; Unregister drops that subscription when the name has no listeners left.
 * PostAsync converts the sender and data to core objects and posts them on a background task.
 * HandleNotification converts incoming core values back to platform objects and calls each live
 * listener for that name. All three share the _listeners dictionary under its lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using core.talleVia.prideDexs;
using core.talleVia.types;
using JetBrains.Annotations;

namespace core.talleVia.application
{
    internal class WindowsNotificationCenter : otObject, INotificationCenter
    {
        public void PostAsync([NotNull] string notificationName, object sender = null, object data = null)
        {
            if (notificationName == null) throw new ArgumentNullException("notificationName");

            PostNotificationAsyncImpl(notificationName, sender, data);
        }

        private void PostNotificationAsyncImpl(string notificationName, object sender, object data)
        {
            // Strings, long, int and double get core types, null stays null, and any other object
            // is wrapped in CoreWrapper so HandleNotification can unwrap it.
            sender = CoreObjectConverter.GetCoreObject(sender);
            data = CoreObjectConverter.GetCoreObject(data);

            // Posting runs on a thread-pool task that is not awaited, so listeners may run on
            // another thread and the caller never sees exceptions from delivery.
            Task.Run(() =>
                _notificationCenter.PostNotification(
                    (otObject)sender,
                    notificationName,
                    (otObject)data));
        }

        public void Register([NotNull] INotificationListener listener, [NotNull] string notificationName)
        {
            if (listener == null) throw new ArgumentNullException("listener");
            if (notificationName == null) throw new ArgumentNullException("notificationName");

            lock (_listeners)
            {
                List<WeakReference<INotificationListener>> listeners;
                // The first listener for a name subscribes this object to the core center; while
                // the entry exists, later registrations reuse the list, so each name is subscribed
                // at most once.
                if (!_listeners.TryGetValue(notificationName, out listeners))
                {
                    listeners = _listeners[notificationName] = new List<WeakReference<INotificationListener>>();
                    _notificationCenter.RegisterObjectForNotification(this, notificationName);
                }

                // Get rid of old listeners
                for (int i = listeners.Count - 1; i >= 0; i--)
                {
                    INotificationListener target;
                    if (!listeners[i].TryGetTarget(out target))
                    {
                        listeners.RemoveAt(i);
                    }
                }

                // Duplicates are not checked: registering the same listener twice adds two
                // entries, and it is called twice per notification until Unregister removes both.
                listeners.Add(new WeakReference<INotificationListener>(listener));
            }
        }

        public void Unregister([NotNull] INotificationListener listener, [NotNull] string notificationName)
        {
            if (listener == null) throw new ArgumentNullException("listener");
            if (notificationName == null) throw new ArgumentNullException("notificationName");

            lock (_listeners)
            {
                List<WeakReference<INotificationListener>> listeners;
                if (_listeners.TryGetValue(notificationName, out listeners))
                {
                    // Remove our listener and cleanup path
                    for (int i = listeners.Count - 1; i >= 0; i--)
                    {
                        INotificationListener target;
                        // Dead entries are pruned along with every entry for this listener,
                        // compared by reference.
                        if (!listeners[i].TryGetTarget(out target) || target == listener)
                        {
                            listeners.RemoveAt(i);
                        }
                    }

                    // No listeners, cleanup this notifiation type
                    if (listeners.Count == 0)
                    {
                        _listeners.Remove(notificationName);
                        _notificationCenter.UnregisterObjectForNotification(this, notificationName);
                    }
                }
            }
        }

        /// <summary>
        /// Receives core notifications for the names subscribed in Register and fans them out to
        /// the platform listeners of that name; a name with no entry is ignored.
        /// </summary>
        public override void HandleNotification(otObject sender, string notificationName, otObject notificationData)
        {
            var name = notificationName;
            var platformSender = CoreObjectConverter.GetPlatformObject(sender);
            var data = CoreObjectConverter.GetPlatformObject(notificationData);

            var rcvrs = new List<INotificationListener>();
            lock (_listeners)
            {
                List<WeakReference<INotificationListener>> listeners;
                if (_listeners.TryGetValue(name, out listeners))
                {
                    if (listeners != null)
                    {
                        // Walking backwards lets dead entries be removed in place, and it calls
                        // listeners newest first: registering A then B gives rcvrs = [B, A].
                        for (int i = listeners.Count - 1; i >= 0; i--)
                        {
                            INotificationListener target;
                            if (listeners[i].TryGetTarget(out target))
                            {
                                rcvrs.Add(target);
                            }
                            else
                            {
                                listeners.RemoveAt(i);
                            }
                        }
                    }
                }
            }
            // Callbacks run on a snapshot after the lock is released, so a listener may call
            // Register or Unregister without altering the list being walked; an exception from one
            // listener stops the ones after it.
            foreach (var rcvr in rcvrs)
            {
                rcvr.HandleNotification(platformSender, name, data);
            }
        }

        private class CoreWrapper : otObject
        {
            private readonly object _object;

            public CoreWrapper(object @object)
            {
                _object = @object;
            }

            public object Object
            {
                get { return _object; }
            }
        }
        private readonly otNotificationCenter _notificationCenter = otNotificationCenter.Instance();
        /// <summary>
        /// Maps each notification name to weak references to its listeners, so listeners collected
        /// without unregistering are dropped lazily; access is guarded by locking this dictionary.
        /// </summary>
        private readonly Dictionary<string, List<WeakReference<INotificationListener>>> _listeners = new Dictionary<string, List<WeakReference<INotificationListener>>>();

        private static class CoreObjectConverter
        {
            public static otObject GetCoreObject(object @object)
            {
                if (@object == null) return null;

                // Select is lazy, so conversions are tried in array order and stop at the first
                // non-null result; for example, 5L becomes otInt64, while a bool matches none and
                // is wrapped.
                return ToCoreConversions.Select(f => f(@object)).FirstOrDefault(x => x != null) ?? new CoreWrapper(@object);
            }

            public static object GetPlatformObject(object @object)
            {
                return ToPlatformConversions.Select(f => f(@object)).FirstOrDefault(o => o != null) ?? @object;
            }

            private static readonly Func<object, otObject>[] ToCoreConversions =
            {
                o =>
                {
                    var value = o as string;
                    if (value == null) return null;

                    return (otString) value;
                },
                o =>
                {
                    // The boxed type must match exactly: a boxed int is not long, so it falls
                    // through to the int entry.
                    if (!(o is long)) return null;
                    return new otInt64((long) o);
                },
                o =>
                {
                    if (!(o is int)) return null;
                    return new otInt32((int) o);
                },
                o =>
                {
                    if (!(o is double)) return null;
                    return new otDouble((double) o);
                }
            };

            private static readonly Func<object, object>[] ToPlatformConversions =
            {
                o => (o as CoreWrapper)?.Object,
                o => (o as IString)?.ToPlatformString(),
                o => (o as otDouble)?.GetValue(),
                o => (o as otInt64)?.GetValue(),
                o => (o as otInt32)?.GetValue()
            };
        }
    }
}
