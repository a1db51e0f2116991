/*
 * A mutable color made of alpha, red, green and blue bytes, each from 0 to 255.
 */
namespace core.talleVia.graphics
{
    public interface IColor
    {
        byte A { get; set; }

        byte R { get; set; }

        byte G { get; set; }

        byte B { get; set; }
    }
}
