/*
 * A displayable link for search hits in one document: the hit count and the document.
 */
using core.sybeTor.library;

namespace core.pelteTo.displayable
{
    public interface IRCSearchHitsInDocumentLink : IRCDisplayable
    {
        int HitCount { get; }

        IDocument Document { get; }
    }
}
