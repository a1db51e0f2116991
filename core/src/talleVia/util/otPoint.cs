/*
 * A mutable 2D coordinate with public x and y fields, built at the origin by the parameterless
 * constructor or at given values by the other constructor and MakePoint.
 */
using core.talleVia;
using core.talleVia.prideDexs;

namespace core.talleVia.util
{
    internal class otPoint : otObject
    {
        public double x;
        public double y;

        public otPoint()
        {
            x = 0;
            y = 0;
        }

        public otPoint(double _x, double _y)
        {
            x = _x;
            y = _y;
        }

        public static otPoint MakePoint(double _x, double _y)
        {
            return new otPoint(_x, _y);
        }
    }
}
