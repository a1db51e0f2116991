/*
 * Holds one cyclic rotation of a lexicon word, together with its rotation count and the index of
 * its source word, and orders rotations by their text for sorting. Two rotations compare by
 * InvertedIndex.CompareWords on their strings. Comparison is defined only with a null attribute
 * name. A null argument throws otIncomparableException, and any other non-RotatedWordInfo object
 * yields -1.
 */
using core.sybeTor.search;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;

namespace core.evdaTix.docBuilder
{
    internal class RotatedWordInfo : otObject
    {
        private otMutableString rotatedWord;
        private int numRotations;
        private int lexiconWordID;

        public RotatedWordInfo()
        {
            rotatedWord = null;
        }

        public virtual otMutableString getRotatedWord()
        {
            return rotatedWord;
        }

        public virtual void setRotatedWord(otMutableString Word)
        {
            // Stores the reference it is given, so later changes to that mutable string show
            // through here.
            if ((object)rotatedWord != (object)Word)
            {
                rotatedWord = null;
                rotatedWord = Word;
            }
        }

        public virtual int getNumRotations()
        {
            return numRotations;
        }

        public virtual void setNumRotations(int num)
        {
            numRotations = num;
        }

        public virtual int getLexiconWordID()
        {
            return lexiconWordID;
        }

        public virtual void setLexiconWordID(int WordID)
        {
            lexiconWordID = WordID;
        }

        public override bool CanCompare(otSortable toObject, string attributeNameRef)
        {
            return toObject is RotatedWordInfo && attributeNameRef == null;
        }

        public override long CompareToObject(otSortable other)
        {
            return CompareToObject(other, null);
        }

        public override long CompareToObject(otSortable other, string attributeNameRef)
        {
            if (other == null)
                throw new otIncomparableException(GetType().Name, null, null, attributeNameRef);
            RotatedWordInfo compareObj = other as RotatedWordInfo;
            // Assumes both rotated words are set, since each is converted to a platform string
            // before comparing.
            return compareObj != null ? (long)InvertedIndex.CompareWords(rotatedWord.ToPlatformString(), compareObj.getRotatedWord().ToPlatformString()) : -1L;
        }
    }
}
