/*
 * Holds a word, its occurrence count and its array of occurrence positions. It orders such entries
 * by descending count, with ties broken by InvertedIndex.CompareWords on the word text. The count
 * is a separate field from the array. A caller must keep the two consistent, because serialisation
 * reads that many entries from the array.
 */
using core.sybeTor.search;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;

namespace core.evdaTix.docBuilder
{
    internal class WordAndOccurrences : otObject
    {
        private otString word;
        private int numOccurrences;
        private int[] occurrences;

        public WordAndOccurrences()
        {
            // Starts with an empty word and no array, so getOccurrences returns null until
            // setOccurrences is called.
            word = otString.CreateString("");
            occurrences = null;
        }

        public virtual otString getWord()
        {
            return word;
        }

        public virtual void setWord(otString the_word)
        {
            if ((object)word != (object)the_word)
            {
                word = null;
                word = the_word;
            }
        }

        public virtual int getNumOccurrences()
        {
            return numOccurrences;
        }

        public virtual void setNumOccurrences(int num)
        {
            numOccurrences = num;
        }

        public virtual int[] getOccurrences()
        {
            return occurrences;
        }

        /// <summary>
        /// Keeps the caller's array by reference. Changes made through getOccurrences, such as the
        /// in-place gap encoding in LexiconAndInvertedIndexBuilder, alter it for everyone holding
        /// it.
        /// </summary>
        public virtual void setOccurrences(int[] occ)
        {
            occurrences = occ;
        }

        public override bool CanCompare(otSortable toObject, string attributeNameRef)
        {
            return toObject is WordAndOccurrences && attributeNameRef == null;
        }

        public override long CompareToObject(otSortable other)
        {
            return CompareToObject(other, null);
        }

        public override long CompareToObject(otSortable other, string attributeNameRef)
        {
            if (other is WordAndOccurrences)
            {
                WordAndOccurrences otherWord = other as WordAndOccurrences;
                // The other entry's count minus this one's puts higher counts first, e.g. counts 9
                // and 4 give 5 when this is the 4, so this sorts after.
                long num = otherWord.getNumOccurrences() - getNumOccurrences();
                return num != 0L ? num : InvertedIndex.CompareWords(word.ToPlatformString(), otherWord.word.ToPlatformString());
            }
            // Any object that is not a WordAndOccurrences, including null, compares as -1 instead
            // of throwing.
            return -1L;
        }
    }
}
