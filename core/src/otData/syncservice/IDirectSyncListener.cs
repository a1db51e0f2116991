/*
 * Receives a dictionary of sync changes to handle directly.
 */
using core.talleVia.util;

namespace core.otData.syncservice
{
    internal interface IDirectSyncListener
    {
        void HandleSyncChangesDictionary (otDictionary changesDict);
    }
}
