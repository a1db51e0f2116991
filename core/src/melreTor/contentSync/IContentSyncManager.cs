/*
 * Manages which sync group each content-sync listener from the windows namespace belongs to. A
 * listener can be wrapped, which hands back a listener to use in its place. It can also be moved
 * into a SyncGroup or asked for its current group.
 */
using core.talleVia.prideDexs.windows;
using core.melreTor.contentSync.windows;

namespace core.melreTor.contentSync
{
    public interface IContentSyncManager : IObject
    {
        windows.IContentSyncListener WrapListener (windows.IContentSyncListener listener);

        void MoveListenerIntoGroup (windows.IContentSyncListener listener, SyncGroup toGroup);

        SyncGroup GetCurrentSyncGroup (windows.IContentSyncListener listener);
    }
}
