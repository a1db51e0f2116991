using core.sybeTor.library;
using core.sybeTor.location;

namespace core.pelteTo.location
{
    /// <summary>
    /// A hit inside a book document.
    /// </summary>
    public interface IRCBookLocation : IRCContentLocation
    {
        bool DisplayContentInSummaryView { get; } // uses book title {caption}: {condensed text displayed}

        string HTMLFragment { get; } // this is obsoleted, use GetStartLocation to retrieve start of hit

        IDocument Document { get; } // related book to provide example

        IDocumentLocation GetStartLocation(); // location of hit
    }
}
