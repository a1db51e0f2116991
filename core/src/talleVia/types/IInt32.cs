/*
 * Boxes a 32-bit int read through GetValue, with property-change notifications.
 */
using core.talleVia.prideDexs.windows;
using System.ComponentModel;

namespace core.talleVia.types
{
    public interface IInt32 : IObject, INotifyPropertyChanged
    {
        int GetValue ();
    }
}
