using core.talleVia.types;
using core.talleVia.util;
using core.sybeTor.ePub.index;

namespace core.sybeTor.ePub.contentParsing.readers
{
    /// <summary>
    /// Reader for books whose words are stored as word ids: the tagger asks for each id's text,
    /// which comes from the book's DRM word id index.
    /// </summary>
    internal class otPubDRMContentReader : otPubContentReader
    {
        protected otEPubDRMWordIdIndex mDRMWordIdIndex;

        public otPubDRMContentReader(long productId, otEPubDRMWordIdIndex drmWordIdIndex)
            : base(productId)
        {
            this.mDRMWordIdIndex = drmWordIdIndex;
        }

        public override otString TextForDecryptWordId(otLinguisticTagger tagger, int wordId, otString str, otDictionary userInfo)
        {
            return this.mDRMWordIdIndex.GetWordFromId(wordId);
        }
    }
}
