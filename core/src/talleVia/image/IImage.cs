/*
 * An image whose content is read through a stream that it opens.
 */
using System.ComponentModel;
using core.talleVia.prideDexs.windows;

namespace core.talleVia.image
{
    public interface IImage : IObject, INotifyPropertyChanged
    {
        System.IO.Stream OpenStream ();
    }
}
