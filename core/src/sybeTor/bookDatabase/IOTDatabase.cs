/*
 * Plain data holders for dictionary header fields: a word-number range, record and jump-table
 * indexes, and an offset and length within a file.
 */
namespace core.sybeTor.bookDatabase;

internal class DictionaryHeaderInfo
{
    internal int startingWordNumber = 0;
    internal int endingWordNumber = 0;
    internal int recordNumber = 0;
    internal int jumpTableIndex = 0;
    internal int fileOffsetInOTDFile = 0;
    internal int dictionaryLenInOTDFile = 0;
}

internal class DictionaryHeader
{
    internal short version;
    internal short numDictionaries;
    internal short[]? spares;
}
