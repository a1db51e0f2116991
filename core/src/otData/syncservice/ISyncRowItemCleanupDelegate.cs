/*
 * Receives a sync row item to fix up; the method returns nothing, so any change goes into the item
 * itself.
 */
using core.talleVia.prideDexs;

namespace core.otData.syncservice
{
    internal interface ISyncRowItemCleanupDelegate : IObject
    {
        void FixupSyncRowItem (otSyncRow syncRowItem);
    }
}
