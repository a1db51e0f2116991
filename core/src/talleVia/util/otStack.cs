/*
 * A last-in first-out stack over an otMutableArray whose last element is the top. Pop and Peek
 * return null when the stack is empty and Push ignores null, so a null result means the stack is
 * empty.
 */
using core.talleVia.prideDexs;

namespace core.talleVia.util
{
    internal class otStack<T> : otObject where T : class, IObject
    {

        protected otMutableArray<T> mStack;

        public otStack()
        {

            mStack = new otMutableArray<T>();
        }

        public virtual int Length()
        {
            return mStack.Length();
        }

        public virtual void Clear()
        {
            mStack.Clear();
        }

        public virtual T Pop()
        {
            T value = null;
            if (mStack.Length() > 0)
            {
                value = mStack.GetLast();
                mStack.RemoveLast();
            }
            return value;
        }

        public virtual T Peek()
        {
            T value = null;
            if (mStack.Length() > 0)
            {
                value = mStack.GetLast();
            }
            return value;
        }

        public virtual void Push(T obj)
        {
            if (obj != null)
            {
                mStack.Append(obj);
            }
        }

        /// <summary>
        /// Index 0 is the top; with five items, index 1 reads array position 3. An index at or past
        /// Length gives null.
        /// </summary>
        public virtual T ElementAtIndexFromTop(int index)
        {
            if (index < Length())
            {
                return mStack.GetAt(Length() - index - 1);
            }
            return null;
        }

        public virtual otArray<T> ToArray()
        {
            // An empty stack yields null rather than an empty array.
            if (Length() == 0)
            {
                return null;
            }
            else
            {
                return mStack.CopyToArray<T>();
            }

        }
    }
}
