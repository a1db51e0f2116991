/*
 * Asks the store download task for the document definition of a product ID and returns it, or
 * throws an evdaTixException naming the input path and product ID when the store returns null.
 */
using core.sybeTor.library.util;
using core.talleVia.network;
using core.talleVia.prideDexs;
using core.talleVia.types;
using System.Linq;

namespace core.evdaTix.builder
{
    class BuilderDefinitionFetcher : IBuilderDefinitionFetcher
    {
        public DocumentDefinition GetFromStore(string inputEpubPath, long productId)
        {
            // The input path is not used for the lookup. It only appears in the error message.
            DocumentDefinition docDef = otStoreInfoDownloadTask.GetDocumentDefinitionForProductIdFromStore(productId);

            if (null != docDef)
            {
                return docDef;
            }
            else
            {
                throw new evdaTixException(string.Format("ERROR: Could not get any document information from the server! \"{0}\"  - ProductId: {1}", inputEpubPath, productId));
            }
        }
    }
}
