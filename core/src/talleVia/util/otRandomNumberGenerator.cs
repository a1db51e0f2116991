/*
 * Base for random number generators: subclasses supply seeding, a raw RandomInt and its
 * MaxRandomInt bound, and this class derives ranged integers and doubles by scaling the raw value
 * into a fraction.
 */
using core.talleVia;
using core.talleVia.prideDexs;

namespace core.talleVia.util
{
    internal abstract class otRandomNumberGenerator : otObject
    {
        public static otRandomNumberGenerator CreateInstance()
        {

            return null;
        }

        private static otRandomNumberGenerator mMainThreadInstance = null;
        public static otRandomNumberGenerator MainThreadInstance()
        {
            if (mMainThreadInstance == null)
            {
                mMainThreadInstance = CreateInstance();
            }
            return mMainThreadInstance;
        }

        public abstract void Seed();

        public abstract void Seed(int seed);

        /// <summary>
        /// Both bounds are inclusive and may come in either order. With a raw value from 0 to
        /// MaxRandomInt, the +1.0 keeps the fraction below 1; for bounds 2 and 5 the span is 4, so
        /// the cast gives 0 to 3 and the result 2 to 5.
        /// </summary>
        public virtual int RandomInt(int min, int max)
        {
            if (min > max)
            {
                return (max + (int)((min - max + 1) * (RandomInt() / (MaxRandomInt() + 1.0))));
            }
            else
            {
                return (min + (int)((max - min + 1) * (RandomInt() / (MaxRandomInt() + 1.0))));
            }
        }

        public abstract int RandomInt();

        public virtual double RandomDouble()
        {
            return ((double)RandomInt() / (MaxRandomInt() + 1.0));
        }

        public abstract int MaxRandomInt();
    }
}
