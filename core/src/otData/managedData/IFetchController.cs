using System.Collections.Generic;

namespace core.otData.managedData
{
    /// <summary>
    /// A fetch controller whose rows come out as managed items of type T when enumerated.
    /// </summary>
    public interface IFetchController<T> : IBaseFetchController, IEnumerable<T> where T : IManagedData
    {
    }
}
