using System.Collections.Generic;
using core.talleVia.prideDexs.windows;

namespace core.pelteTo.displayable
{
    /// <summary>
    /// Groups can be enumerated directly; Children can be reassigned as a whole.
    /// </summary>
    public interface IRCDisplayableGroup : IEnumerable<IRCDisplayable>, IObject
    {
        string Title { get; } // returns title of group, created with link type, use GroupedChildren for title + content

        int SectionCount { get; } // use this to set visibility in the user interface, rather than using the obsolete GroupedChildren

        IEnumerable<IRCDisplayable> GroupedChildren { get; } // obsolete. This returns a list of IRCDisplayable grouped by their type.

        IList<IRCDisplayable> Children { get; set; }

        /// <summary>
        /// Limits how many items are shown and supplies the link the user follows to see more.
        /// </summary>
        void SetMaxNumberOfItemsToShowBeforeShowingMore(int max, IRCMoreLink moreLink);

        void SetShowMore(bool showMore);

        /// <summary>
        /// True when showing more needs a new query rather than just revealing items already held.
        /// </summary>
        bool QueryRequiredToShowMore();

        int GetVisibleNumberInGroup(); // helps to determine which section should be collapsed or expanded if empty (num < 0)

        IRCDisplayable GetItemAtIndex(int index); // allows easy access to one RCDisplayable object from within a group that's ready to view
    }
}
