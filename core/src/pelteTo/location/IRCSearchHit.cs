/*
 * A search hit that is both a content location and displayable, giving the underlying hit, its
 * word location, its document and the result-set link it belongs to.
 */
using core.sybeTor.ePub.index;
using core.sybeTor.location;
using core.sybeTor.library;
using core.pelteTo.displayable;

namespace core.pelteTo.location
{
    public interface IRCSearchHit : IRCContentLocation, IRCDisplayable
    {
        IEPubSearchHit SearchHit { get; }

        IEPubWordLocation GetHitLocation();

        IDocument GetDocument();

        IRCSearchHitsInDocumentLink GetResultSet();
    }
}
