using System.ComponentModel;
using System.Threading.Tasks;


using JetBrains.Annotations;
using core.otData.managedData;
using core.talleVia.prideDexs.windows;
using core.pelteTo.entity;

namespace core.sybeTor.annotations {
    /// <summary>
    /// A user tag. EntityID links the tag to a zaldazo entity.
    /// </summary>
    public interface IAnnotationUserTag : IManagedData, IObject, INotifyPropertyChanged
    {
        string Title { get; set; }
        string EntityID { get; set; }
        Task< IRCEntity> GetEntityAsync();
    }
}
