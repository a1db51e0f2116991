/*
 * A stored annotation position that must be awaited to get its document location.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using core.sybeTor.location;
using core.otData.managedData;
using core.talleVia.prideDexs.windows;

namespace core.sybeTor.annotations {
    public interface IAnnotationLocation : IManagedData, IObject, INotifyPropertyChanged
    {
         Task<IDocumentLocation>GetDocumentLocationAsync();
   }
}
