using core.pelteTo.sections;

namespace core.pelteTo.displayable
{
    /// <summary>
    /// The "more" item at the end of a truncated group.
    /// </summary>
    public interface IRCMoreLink : IRCDisplayable
    {
        bool CanQueryForMoreContent();

        void QueryForMoreContentInGroup(IRCDisplayableGroup group); // If user clicks on more link, ctrl for group to requery

        IRCContentSection GetSection();
    }
}
