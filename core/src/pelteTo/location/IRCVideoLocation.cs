/*
 * A content location that points back to a source document location.
 */
using core.sybeTor.location;

namespace core.pelteTo.location
{
    public interface IRCVideoLocation : IRCContentLocation
    {
        IDocumentLocation GetSourceLocation();
    }
}
