/*
 * Keeps one process-wide container in a static field. Start builds a StructureMap container from
 * PlatformRegistry and then the host registries, wraps it in StructureMapContainer and publishes
 * it. Get and Container read that field and throw until Start has run. StructureMapContainer
 * passes each call straight to the StructureMap container it wraps.
 */
using System;

using StructureMap;

namespace core
{
    /// <summary>
    /// The program's container. The host starts it once from PlatformRegistry plus its own
    /// registries; everything else resolves through Get.
    /// </summary>
    public static class IoC
    {
        /// <summary>
        /// Null until the first Start; after that it always holds the latest container.
        /// </summary>
        private static IContainer _container;

        public static IContainer Container
        {
            get
            {
                if (_container == null)
                {
                    throw new InvalidOperationException("IoC.Start has not been called");
                }
                return _container;
            }
        }

        /// <summary>
        /// Builds the container from PlatformRegistry and the host's registries, replacing any earlier one.
        /// </summary>
        public static IContainer Start(params Registry[] hostRegistries)
        {
            // Host registries are added after PlatformRegistry, so for a type both register,
            // StructureMap's default becomes the host's later registration. Calling Start() with
            // no arguments builds from PlatformRegistry alone.
            var container = new StructureMapContainer(new Container(x =>
            {
                x.AddRegistry(new PlatformRegistry());
                foreach (var registry in hostRegistries)
                {
                    x.AddRegistry(registry);
                }
            }));
            // The new container is published before the old one is disposed, so Container never
            // hands out the disposed instance once the swap on the next line is done.
            var previous = _container;
            _container = container;
            previous?.Dispose();
            return container;
        }

        public static T Get<T>() where T : class
        {
            return Container.Get<T>();
        }

        public static object Get(Type objectType)
        {
            return Container.Get(objectType);
        }
    }

    /// <summary>
    /// IContainer over a StructureMap container.
    /// </summary>
    internal class StructureMapContainer : IContainer
    {
        private readonly StructureMap.IContainer _container;

        public StructureMapContainer(StructureMap.IContainer container)
        {
            _container = container;
        }

        public T Get<T>() where T : class
        {
            return _container.GetInstance<T>();
        }

        public object Get(Type objectType)
        {
            return _container.GetInstance(objectType);
        }

        /// <summary>
        /// The child comes back wrapped in its own StructureMapContainer, so it can be passed
        /// anywhere an IContainer is expected.
        /// </summary>
        public IContainer CreateChildContainer()
        {
            return new StructureMapContainer(_container.CreateChildContainer());
        }

        public void EjectAllInstancesOf<T>()
        {
            _container.EjectAllInstancesOf<T>();
        }

        public void Inject(Type pluginType, object @object)
        {
            _container.Inject(pluginType, @object);
        }

        public void Configure(Action<ConfigurationExpression> configure)
        {
            _container.Configure(configure);
        }

        public void Dispose()
        {
            _container.Dispose();
        }
    }
}
