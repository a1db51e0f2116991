/*
 * Holds one payload object and a link to the next node, forming the singly linked chain that
 * otQueue builds; a new node has no successor until setNextQueueItem links one.
 */
using core.talleVia;
using core.talleVia.prideDexs;

namespace core.talleVia.util
{
    internal class otLinkedObjectListItem : otObject
    {
        protected otObject mItemData;
        protected otLinkedObjectListItem mNextQueueItem;

        public otLinkedObjectListItem(otObject data)
        {

            mItemData = data;
            mNextQueueItem = null;
        }
        public virtual otObject getItemData()
        {
            return mItemData;
        }
        public virtual otLinkedObjectListItem getNextQueueItem()
        {
            return mNextQueueItem;
        }
        /// <summary>
        /// Replaces any existing link; the node that was linked before is left as it was.
        /// </summary>
        public virtual void setNextQueueItem(otLinkedObjectListItem next)
        {
            mNextQueueItem = null;
            mNextQueueItem = next;
        }
    }
}
