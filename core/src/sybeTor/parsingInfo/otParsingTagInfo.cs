/*
 * Holds one parsing tag's data as numeric id fields alongside nine mutable string fields whose
 * names match them. The constructor fills each string field through the mutable string factory,
 * and the numeric fields keep their default of zero.
 */
using core.talleVia.types;

namespace core.sybeTor.parsingInfo
{
    class otParsingTagInfo : core.talleVia.prideDexs.otObject
    {
        public int strongsId;          /// 1
        public int lemmaId;            /// 2
        public int lemmaTransId;       /// 3
        public int inflectedId;        /// 4
        public int inflectedTransId;   /// 5
        public int parsingId;          /// 6
        public int glossId;            /// 7
        public int gkId;               /// 8
        /// <summary>
        /// This is the only long field, so it can hold values beyond the range of the neighbouring
        /// int ids.
        /// </summary>
        public long display_DeprecatedDocId;    /// 9
        public int displayAnchorId;            

        public otMutableString strongs;
        public otMutableString lemma;
        public otMutableString lemmaTrans;
        public otMutableString inflected;
        public otMutableString inflectedTrans;
        public otMutableString parsing;
        public otMutableString gloss;
        public otMutableString gk;
        public otMutableString displayAnchor;

        private void convHelper()
        {
        }

        /// <summary>
        /// Each string field gets its own factory call, so no string field starts out null after
        /// construction.
        /// </summary>
        public otParsingTagInfo()
        {
            strongs = otMutableString.CreateMutableString();
            lemma = otMutableString.CreateMutableString();
            lemmaTrans = otMutableString.CreateMutableString();
            inflected = otMutableString.CreateMutableString();
            inflectedTrans = otMutableString.CreateMutableString();
            parsing = otMutableString.CreateMutableString();
            gloss = otMutableString.CreateMutableString();
            gk = otMutableString.CreateMutableString();
            displayAnchor = otMutableString.CreateMutableString();
        }
    }
}
