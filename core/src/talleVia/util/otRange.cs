/*
 * Describes a span by start location and length. Location -1 with length 0 is the empty state, set
 * by the default constructor and by Clear.
 */
using core.talleVia;
using core.talleVia.prideDexs;

namespace core.talleVia.util
{
    internal class otRange : otObject
    {

        protected int mLocation;
        protected int mLength;

        public otRange()
        {

            mLocation = -1;
            mLength = 0;
        }

        public otRange(int location, int length)
        {

            mLocation = location;
            mLength = length;

        }

        public virtual void SetLocation(int location)
        {

            mLocation = location;
        }

        public virtual void SetLength(int length)
        {

            mLength = length;

        }

        /// <summary>
        /// Lengthen and Shorten change the length by one with no bounds check, so shortening a
        /// zero-length range makes it invalid.
        /// </summary>
        public virtual void Lengthen()
        {

            mLength++;
        }

        public virtual void Shorten()
        {

            mLength--;
        }

        public virtual void Copy(otRange range)
        {

            mLocation = range.Location();
            mLength = range.Length();

        }

        public virtual void Clear()
        {

            mLocation = -1;
            mLength = 0;
        }

        /// <summary>
        /// Both parts must be non-negative, so a zero-length range at location 0 still counts as
        /// valid.
        /// </summary>
        public virtual bool IsValid()
        {

            return (mLocation >= 0 && mLength >= 0);
        }

        public virtual int Location()
        {

            return mLocation;
        }

        public virtual int Length()
        {

            return mLength;
        }
    }
}
