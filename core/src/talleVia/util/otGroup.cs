/*
 * Pairs a title with an item array that it copies on the way in and on the way out.
 */
using core.talleVia.exception;
using core.talleVia.types;
using core.talleVia.prideDexs;

namespace core.talleVia.util
{
    internal class otGroup<T> : otObject
        where T : class
        , IObject
    {
        protected otMutableString mTitle;
        protected otArray<T> mItems;

        private void convHelper()
        {
        }

        /// <summary>
        /// The title is stored as passed; only the items are copied.
        /// </summary>
        public otGroup(otMutableString title, otArray<T> items)
        {
            mTitle = title;
            mItems = items.CopyToArray<T>();
        }

        /// <summary>
        /// Returns a new copy on each call, so callers cannot alter the stored items.
        /// </summary>
        public virtual otArray<T> GetItems()
        {
            if (mItems == null)
            {
                return null;
            }
            return mItems.CopyToArray<T>();
        }
    }
}
