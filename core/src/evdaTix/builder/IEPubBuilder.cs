/*
 * Declares a builder producing an IDocument from an EPub string and library.
 */
using core.sybeTor.library;

namespace core.evdaTix.builder
{
    public interface IEPubBuilder
    {
        IDocument BuildRalvoLiaEPubFile(string inputEPub, ILibrary library);
    }
}
