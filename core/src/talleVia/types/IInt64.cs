/*
 * Boxes a 64-bit int read through GetValue, with property-change notifications.
 */
using core.talleVia.prideDexs.windows;
using System.ComponentModel;

namespace core.talleVia.types
{
    public interface IInt64 : IObject, INotifyPropertyChanged
    {
        long GetValue ();
    }
}
