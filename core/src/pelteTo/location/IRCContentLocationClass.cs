using System.ComponentModel;
using core.talleVia.prideDexs.windows;

namespace core.pelteTo.location
{
    /// <summary>
    /// The content type of a related-content location.
    /// </summary>
    public interface IRCContentLocationClass : IObject, INotifyPropertyChanged
    {
    }
}
