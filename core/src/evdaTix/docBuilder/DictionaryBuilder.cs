/*
 * Every virtual member of this class returns a fixed default: zero, an empty byte array or null.
 * The constructor ignores all four of its arguments. A caller therefore gets placeholder values
 * unless an override supplies real ones. Note that the defaults differ by member: GetDictionary
 * and GetDictionaryHeaderInfoAtIndex return null, but GetDictionaryJumpTable and
 * GetDictHeaderAndFirstJumpTable return empty arrays. Callers must handle both.
 */
using core.sybeTor.bookDatabase;
using core.talleVia.file;
using core.talleVia.math;
using core.talleVia.prideDexs;
using core.talleVia.text;
using core.talleVia.types;

namespace core.evdaTix.docBuilder
{
    internal class DictionaryBuilder : otObject
    {
        /// <summary>
        /// No member of this class writes these counters or position fields, so they stay zero
        /// unless set from outside.
        /// </summary>
        public int count_TotalWords;
        public int count_UniqueWords;
        public int mBook;
        public int mChapter;
        protected int mCountJumpTableEntries;
        public int mDebugLevel;
        public int mLineNumber;
        public int mVerse;
        public bool bIgnoreWarningsOnPunctuationInWords;

        public int count_PotentialUniqueWordsButErrors;

        protected BuildMessageLog mMsgLog;

        /// <summary>
        /// The body is empty, so the log, the dictionary limit, the dynamic flag and the starting
        /// word number are all discarded and mMsgLog stays null.
        /// </summary>
        public DictionaryBuilder(
            BuildMessageLog msgLog,
            int MaxNumberDict_Input,
            bool bDynamicCapable,
            int startingWordNumber
            )
        {
        }

        public virtual void BuildDictionaryHeader(int dictionaryRecordStartNum, string strUsage)
        {
        }

        public virtual int GetNumberOfDictionaryJumpTableRecords()
        {
            return 0;
        }

        public virtual int GetNumberDictionaries()
        {
            return 0;
        }

        public virtual byte[] GetDictHeaderAndFirstJumpTable(bool forCreatingOTDFileInfo)
        {
            return new byte[0];
        }

        public virtual int GetDictHeaderAndFirstJumpTableSize(bool forCreatingOTDFileInfo)
        {
            return 0;
        }

        public virtual int GetDictionaryJumpTableLength(int index)
        {
            return 0;
        }

        public virtual DictionaryHeaderInfo GetDictionaryHeaderInfoAtIndex(int index)
        {
            return null;
        }

        public virtual int GetDictionaryLength_WORD(int index)
        {
            return 0;
        }

        public virtual byte[] GetDictionaryJumpTable(int index)
        {
            return new byte[0];
        }

        public virtual byte[] GetDictionary(int index)
        {
            return null;
        }

        public virtual otMutableString GetInt16ForId(int wordId)
        {
            return null;
        }

        /// <summary>
        /// Returns 0 and leaves the WordIsNew array untouched.
        /// </summary>
        public virtual int AddWord(string word, int len, bool[] WordIsNew)
        {
            return 0;
        }
    }
}
