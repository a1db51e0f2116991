/*
 * Wraps a byte buffer exposed through GetBytes, with change notifications.
 */
using core.talleVia.prideDexs.windows;
using System.ComponentModel;

namespace core.talleVia.types
{
    public interface IByteArray : IObject, INotifyPropertyChanged
    {
        byte[] GetBytes ();
    }
}
