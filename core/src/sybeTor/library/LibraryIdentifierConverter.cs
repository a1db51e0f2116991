/*
 * Adds a private helper method to the partial LibraryIdentifierConverter class, which derives from
 * otObject.
 */
using core.talleVia.prideDexs;

namespace core.sybeTor.library
{
    partial class LibraryIdentifierConverter : otObject
    {
        void convHelper() {}
    }
}
