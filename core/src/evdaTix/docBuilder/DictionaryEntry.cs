/*
 * Holds a word paired with its number; the constructor starts them as null and zero.
 */
using core.talleVia.prideDexs;

namespace core.evdaTix.docBuilder
{
    internal class DictionaryEntry : otObject
    {
        public string word;
        public int wordNumber;

        public DictionaryEntry()
        {
            word = null;
            wordNumber = 0;
        }
    }
}
