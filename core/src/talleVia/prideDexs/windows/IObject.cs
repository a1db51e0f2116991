/*
 * The windows-side object contract: a string form plus property-change notifications.
 */
using System.ComponentModel;

namespace core.talleVia.prideDexs.windows
{
    public interface IObject : INotifyPropertyChanged
    {
        string ToOTString ();
    }
}
