using core.pelteTo.displayable;

namespace core.pelteTo.location
{
    /// <summary>
    /// A related-content location that a resource list opens.
    /// </summary>
    public interface IRCContentLocation : IRCDisplayable
    {
    }
}
