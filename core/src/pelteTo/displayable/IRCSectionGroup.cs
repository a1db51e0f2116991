/*
 * A displayable group tied to one content section.
 */
using core.pelteTo.sections;

namespace core.pelteTo.displayable
{
    public interface IRCSectionGroup : IRCDisplayableGroup
    {
        IRCContentSection Section { get; }
    }
}
