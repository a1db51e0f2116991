/*
 * Declares two parameterless static methods on the partial converter class; neither returns a
 * value.
 */
using core.talleVia.prideDexs;

namespace core.sybeTor.library
{
    internal partial class LibraryIdentifierConverter : otObject
    {
        public static void ExportToCSVDocIdToProductId()
        {
        }

        public static void ExportToCSVProductToDocId()
        {
        }
    }
}
