/*
 * Holds the width and height half of a rectangle; otRect builds one in each of its constructors
 * and reads width and height from it in CompareRectVals.
 */
using core.talleVia;
using core.talleVia.prideDexs;

namespace core.talleVia.util
{
    /// <summary>
    /// Mutable width and height. The default constructor gives zero by zero.
    /// </summary>
    internal class otSize : otObject
    {
        public double width;
        public double height;

        public otSize()
        {
            width = 0.0;
            height = 0.0;
        }

        public otSize(double _w, double _h)
        {
            width = _w;
            height = _h;

        }

        /// <summary>
        /// Each call allocates a new object, so two sizes made here never alias.
        /// </summary>
        public static otSize MakeSize(double _w, double _h) { return new otSize(_w, _h); }


        public virtual double Width()
        {
            return width;
        }

        public virtual double Height()
        {
            return height;
        }


    }

}
