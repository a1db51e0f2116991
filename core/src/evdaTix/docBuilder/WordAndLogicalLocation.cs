/*
 * Stores one word occurrence with its location and orders such entries either by word text or by
 * position in the text. Callers fill an entry through a constructor or setWord plus SetLocation,
 * read it back through the getters, and sort through the otSortable comparison methods. Because
 * the mode flag is shared, it should be set once before a sort and left alone until that sort
 * ends; flipping it partway makes earlier and later comparisons disagree.
 */
using core.sybeTor.search;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;

namespace core.evdaTix.docBuilder
{
    /// <summary>
    /// A word occurrence with its book, chapter, verse, word number, record and offset. It sorts
    /// either by word or by location, depending on a static flag.
    /// </summary>
    internal class WordAndLogicalLocation : otObject
    {
        /// <summary>
        /// Static, so the flag changes the ordering for every instance at once; set it before
        /// sorting.
        /// </summary>
        static private bool sortBasedOnWordNotLocation;
        private int book;
        private int chapter;
        private int verse;
        private int record;
        private int offset;
        private int wordNumber;
        /// <summary>
        /// Null after the parameterless constructor, so setWord must run before any word-mode
        /// comparison, which calls ToPlatformString on it.
        /// </summary>
        private otString mWord;

        public WordAndLogicalLocation()
        {
            book = 0;
            chapter = 0;
            verse = 0;
            record = 0;
            offset = 0;
            wordNumber = 0;
            mWord = null;
        }

        public WordAndLogicalLocation(otMutableString the_word)
        {
            // Builds an otString from the mutable argument, so mWord always holds the type that
            // getWord returns.
            mWord = otString.CreateString(the_word);
            book = 0;
            chapter = 0;
            verse = 0;
            record = 0;
            offset = 0;
            wordNumber = 0;
        }

        /// <summary>
        /// The parameter order puts wordNumber fourth, ahead of record and offset, which differs
        /// from the field order; callers must pass arguments in this order.
        /// </summary>
        public virtual void SetLocation(int book, int chapter, int verse, int wordNumber, int record, int offset)
        {
            this.book = book;
            this.chapter = chapter;
            this.verse = verse;
            this.record = record;
            this.offset = offset;
            this.wordNumber = wordNumber;
        }

        public virtual int GetWordNumber()
        {
            return wordNumber;
        }

        public virtual int GetBook()
        {
            return book;
        }

        public virtual int GetChapter()
        {
            return chapter;
        }

        public virtual int GetVerse()
        {
            return verse;
        }

        public virtual int GetRecord()
        {
            return record;
        }

        public virtual int GetOffset()
        {
            return offset;
        }

        public virtual otString getWord()
        {
            return mWord;
        }

        public virtual void setWord(otMutableString word)
        {
            mWord = null;
            mWord = otString.CreateString(word);
        }

        public static void setSortBasedOnWordNotLocation(bool sortBasedOnWordNotLocationLocal)
        {
            sortBasedOnWordNotLocation = sortBasedOnWordNotLocationLocal;
        }

        public override bool CanCompare(otSortable toObject, string attributeNameRef)
        {
            return toObject is WordAndLogicalLocation && attributeNameRef == null;
        }

        public override long CompareToObject(otSortable other)
        {
            return CompareToObject(other, null);
        }

        /// <summary>
        /// In word mode, equal words fall back to wordNumber. In location mode the order is book,
        /// chapter, verse, then wordNumber, while record and offset are ignored. A non-matching
        /// type compares as -1.
        /// </summary>
        public override long CompareToObject(otSortable other, string attributeNameRef)
        {
            // Only a null argument throws; any other non-matching type falls through to the
            // default result below.
            if (other == null)
                throw new otIncomparableException(GetType().Name, null, null, attributeNameRef);
            long num = -1;
            WordAndLogicalLocation otherWALL = other as WordAndLogicalLocation;
            if (otherWALL != null)
            {
                // The flag is read on every comparison, not once per sort.
                if (sortBasedOnWordNotLocation)
                {
                    // CompareWords decides the order whenever the words differ; wordNumber is
                    // consulted only when it reports them equal.
                    num = InvertedIndex.CompareWords(mWord.ToPlatformString(), otherWALL.getWord().ToPlatformString());
                    if (num == 0L)
                    {
                        // For two entries of the same word with wordNumber 3 and 7, the entry with
                        // 3 compares as -1, so equal words line up by word number.
                        if (wordNumber < otherWALL.wordNumber)
                            num = -1L;
                        else if (wordNumber > otherWALL.wordNumber)
                            num = 1L;
                        else
                            num = 0L;
                    }
                }
                else if (book < otherWALL.book)
                    num = -1L;
                else if (book > otherWALL.book)
                    num = 1L;
                else if (chapter < otherWALL.chapter)
                    num = -1L;
                else if (chapter > otherWALL.chapter)
                    num = 1L;
                else if (verse < otherWALL.verse)
                    num = -1L;
                else if (verse > otherWALL.verse)
                    num = 1L;
                else if (wordNumber < otherWALL.wordNumber)
                    num = -1L;
                else if (wordNumber > otherWALL.wordNumber)
                    num = 1L;
                else
                    num = 0L;
            }
            // In location mode a difference at an earlier field decides the order, whatever the
            // later fields hold. For example, book 1, chapter 2, verse 9 against book 1, chapter
            // 3, verse 1 gives -1, because the chapter is checked before the verse.
            return num;
        }
    }
}
