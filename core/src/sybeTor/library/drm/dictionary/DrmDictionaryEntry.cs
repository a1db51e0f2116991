/*
 * Stores a word and its id as given to the constructor, with no checks, and hands them back
 * through two virtual getters that subclasses may override.
 */
using core.talleVia.file;
using core.talleVia.util;
using core.talleVia.prideDexs;
using core.talleVia.types;

namespace core.sybeTor.library.drm.dictionary
{
    /// <summary>
    /// Pairs one word with its numeric id.
    /// </summary>
    internal class DRMDictionaryEntry : otObject
    {
        protected string mWord;
        protected int mWordId;

        /// <summary>
        /// The id comes before the word, the reverse of the field order.
        /// </summary>
        public DRMDictionaryEntry(int wordId, string word)
        {
            mWordId = wordId;
            mWord = word;
        }

        public virtual string GetWord()
        {
            return mWord;
        }

        public virtual int GetWordId()
        {
            return mWordId;
        }

    }
}
