/*
 * A content location that resolves to a location range.
 */
using core.sybeTor.util;

namespace core.pelteTo.location
{
    public interface IRCBibleLocation : IRCContentLocation
    {
        ILocationRange GetLocation();
    }
}
