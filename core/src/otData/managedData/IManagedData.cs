/*
 * A persisted record identified by a numeric object id within a named table. Its columns can be
 * read by name as 64-bit integers or strings, and it saves itself asynchronously. It also raises
 * property-change notifications.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using core.talleVia.prideDexs.windows;

namespace core.otData.managedData
{
    public interface IManagedData : IObject, INotifyPropertyChanged
    {
        long GetObjectId ();

        long ObjectId
        {
            get;
        }

        string GetTableName ();

        long GetInt64AtColumnNamed (string columnName);

        string GetStringAtColumnNamed (string columnName);

        /// <summary>
        /// The timeout defaults to 0 when omitted; the save result comes back as a Task of bool.
        /// </summary>
        Task<bool> SaveAsync (int timeout = 0);

        bool Equals (IManagedData obj);
    }
}
