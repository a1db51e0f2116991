/*
 * A rectangle made of an otPoint origin and an otSize, both created fresh in each constructor, so
 * a new rect shares neither with another rect.
 */
using core.talleVia;
using core.talleVia.prideDexs;
using core.talleVia.thread;

namespace core.talleVia.util
{
    internal class otRect : otObject
    {


        public otPoint origin;
        public otSize size;

        public otRect()
        {
            origin = new otPoint();

            size = new otSize();
        }

        public otRect(double _x, double _y, double _w, double _h)
        {
            origin = new otPoint(_x, _y);
            size = new otSize(_w, _h);

        }

        /// <summary>
        /// Uses exact double equality, so values that differ only by rounding compare unequal.
        /// </summary>
        public virtual bool CompareRectVals(double x, double y, double width, double height)
        {
            if (x == origin.x && y == origin.y && width == size.width && height == size.height)
            {
                return true;
            }
            return false;
        }

        public static otRect MakeRect(double _x, double _y, double _w, double _h) { return new otRect(_x, _y, _w, _h); }



    }
}
