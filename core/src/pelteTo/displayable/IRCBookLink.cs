/*
 * A displayable link to a library document, with a content count, book classes, a grouping value
 * and a flag for opening at the first location.
 */
using System.Collections.Generic;
using core.sybeTor.library;
using core.talleVia.prideDexs.windows;

namespace core.pelteTo.displayable
{
    public interface IRCBookLink : IRCDisplayable
    {
        int ContentCount { get; }

        IDocument Document { get; }

        bool GetOpenBookToFirstLocation();

        IList<IObject> GetBookClasses();

        int GroupBy();
    }
}
