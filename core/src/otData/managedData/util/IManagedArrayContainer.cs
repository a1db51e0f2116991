/*
 * Callbacks for a container of otManagedMutableArray instances. Each callback is given the array
 * involved. It fires when an iterable item is added or removed, or when the array's contents
 * change as a whole.
 */
using core.talleVia.util;

namespace core.otData.managedData.util
{
    internal interface IManagedArrayContainer
    {
        void ManagedIterableObjectAddedToArray (IManagedIterableData _object, otManagedMutableArray array);

        void ManagedIterableObjectRemovedFromArray (IManagedIterableData _object, otManagedMutableArray array);

        void ManagedArrayContentsChanged (otManagedMutableArray array);
    }
}
