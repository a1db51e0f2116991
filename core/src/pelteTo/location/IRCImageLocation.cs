/*
 * A content location holding an image and the document location it comes from.
 */
using core.sybeTor.location;
using core.talleVia.image;

namespace core.pelteTo.location
{
    public interface IRCImageLocation : IRCContentLocation
    {
        IDocumentLocation GetSourceLocation();

        IImage Image { get; }
    }
}
