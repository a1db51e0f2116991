/*
 * Base of the displayable items: a title, subtitle and group title, plus a parent group that is
 * read by property or getter and set with SetParentGroup.
 */
using core.talleVia.prideDexs.windows;

namespace core.pelteTo.displayable
{
    public interface IRCDisplayable : IObject
    {
        string Title { get; }

        string Subtitle { get; }

        string GroupTitle { get; }

        IRCDisplayableGroup ParentGroup { get; }

        void SetParentGroup(IRCDisplayableGroup group);

        IRCDisplayableGroup GetParentGroup();
    }
}
