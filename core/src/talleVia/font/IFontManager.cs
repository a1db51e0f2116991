/*
 * Supplies the default font and raises property-change notifications.
 */
using System.ComponentModel;
using core.talleVia.prideDexs.windows;

namespace core.talleVia.font
{
    public interface IFontManager : IObject, INotifyPropertyChanged
    {
        IFont GetDefaultFont ();
    }
}
