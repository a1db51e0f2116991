/*
 * Boxes a double read through GetValue, with property-change notifications.
 */
using core.talleVia.prideDexs.windows;
using System.ComponentModel;

namespace core.talleVia.types
{
    public interface IDouble : IObject, INotifyPropertyChanged
    {
        double GetValue ();
    }
}
