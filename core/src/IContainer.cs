/*
 * Declares a disposable StructureMap-backed container contract for resolving instances by type,
 * creating child containers and changing registrations.
 */
using System;

using StructureMap;

namespace core
{
    public interface IContainer : IDisposable
    {
        T Get<T>() where T : class;
        object Get(Type objectType);
        IContainer CreateChildContainer();
        void EjectAllInstancesOf<T>();
        void Inject(Type pluginType, object @object);
        void Configure(Action<ConfigurationExpression> configure);
    }
}
