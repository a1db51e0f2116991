/*
 * A first-in first-out queue of objects built from otLinkedObjectListItem nodes. Push links a new
 * node after mQueueTail, Pop detaches mQueueRoot, and mQueueLength keeps the count alongside. Null
 * pushes are ignored, so a null from Peek or Pop means the queue is empty.
 */
using core.talleVia;
using core.talleVia.prideDexs;

namespace core.talleVia.util
{
    internal class otQueue : otObject
    {
        protected otLinkedObjectListItem mQueueRoot;
        protected otLinkedObjectListItem mQueueTail;

        protected int mQueueLength;

        public otQueue()
        {

            mQueueRoot = null;
            mQueueTail = null;
            mQueueLength = 0;
        }

        public virtual void Clear()
        {
            mQueueTail = null;
            mQueueRoot = null;

            mQueueLength = 0;
        }

        public virtual void Push(otObject obj)
        {
            if (obj != null)
            {
                otLinkedObjectListItem newQueueTailItem = new otLinkedObjectListItem(obj);

                // Emptiness is judged by the root alone. After Pop removes the last node,
                // mQueueTail still points at it, and this branch resets both ends.
                if (mQueueRoot == null)
                {
                    mQueueRoot = newQueueTailItem;
                    mQueueTail = newQueueTailItem;
                }
                else
                {
                    mQueueTail.setNextQueueItem(newQueueTailItem);

                    mQueueTail = newQueueTailItem;

                    newQueueTailItem = null;
                }

                mQueueLength++;
            }
        }

        public virtual otObject Peek()
        {
            if (mQueueRoot != null)
            {
                return mQueueRoot.getItemData();
            }

            return null;
        }

        /// <summary>
        /// On an empty queue this returns null and leaves the count unchanged.
        /// </summary>
        public virtual otObject Pop()
        {
            otObject mQueueData = null;
            otLinkedObjectListItem mNextItem = null;

            if (mQueueRoot != null)
            {

                mQueueData = mQueueRoot.getItemData();

                mNextItem = mQueueRoot.getNextQueueItem();

                mQueueRoot = null;
                mQueueRoot = mNextItem;

                mQueueLength--;

            }

            return mQueueData;
        }

        public virtual int Count()
        {
            return mQueueLength;
        }
    }
}
