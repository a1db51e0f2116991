/*
 * Identifies the device and the platform as strings and raises property-change notifications.
 */
using System.ComponentModel;
using core.talleVia.prideDexs.windows;

namespace core.talleVia.device
{
    public interface IDevice : IObject, INotifyPropertyChanged
    {
        string GetDeviceId ();

        string GetPlatformId ();
    }
}
