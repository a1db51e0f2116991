/*
 * Carries one build message: its type, text, source line, book/chapter/verse position and context.
 * The constructor sets every field to zero or null.
 */
using core.talleVia.prideDexs;
using core.talleVia.types;

namespace core.evdaTix.docBuilder
{
    internal class MessageLogEntry : otObject
    {
        public string context;
        public int lineNum;
        public int mBook;
        public int mChapter;
        public otMutableString msg;
        public short msgType;
        public int mVerse;

        public MessageLogEntry()
        {
            msgType = 0;
            lineNum = 0;
            mBook = 0;
            mChapter = 0;
            mVerse = 0;
            msg = null;
            context = null;
        }
    }
}
