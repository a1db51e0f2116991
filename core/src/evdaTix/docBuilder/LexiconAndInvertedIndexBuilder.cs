/*
 * Collects words with their occurrence positions, builds a rotated lexicon and serialises both
 * into one big-endian binary stream. Callers first add WordAndOccurrences entries, then call
 * expandLexicon and finally writeToFile. expandLexicon must run first because the constructor
 * leaves the expanded collection null and writeToFile reads its length. The two collections are
 * linked by position: each rotation stores the index of its source word. The word collection must
 * therefore keep its order between expandLexicon and writeToFile. writeToFile writes, in turn,
 * occurrence counts, rotation word IDs, front-coded words and Golomb-coded posting gaps.
 */
using core.sybeTor.search;
using core.sybeTor.search.util;
using core.talleVia.file;
using core.talleVia.math;
using core.talleVia.prideDexs;
using core.talleVia.text;
using core.talleVia.types;
using core.talleVia.util;
using System;
using System.Linq;
using System.Text;

namespace core.evdaTix.docBuilder
{
    internal class LexiconAndInvertedIndexBuilder : otObject
    {
        /// <summary>
        /// Placed between the tail and the head of each rotation, so every rotation can be split
        /// back into its word.
        /// </summary>
        private const char endOfWordMarker = '$';
        private otMutableArray<otObject> wordAndOccurrencesCollection;
        private otMutableArray<otObject> expandedLexiconCollection;

        private BuildMessageLog buildMessageLog;

        public LexiconAndInvertedIndexBuilder()
        {
            wordAndOccurrencesCollection = new otMutableArray<otObject>(10000, 20000);
            this.expandedLexiconCollection = null;
        }

        public virtual void add(WordAndOccurrences wordAndOccurrences)
        {
            wordAndOccurrencesCollection.Append(wordAndOccurrences);
        }

        public virtual otMutableArray<otObject> getWordAndOccurrencesCollection()
        {
            return wordAndOccurrencesCollection;
        }

        /// <summary>
        /// Replaces any earlier expansion, so calling it again after adding words rebuilds the
        /// whole set from scratch.
        /// </summary>
        public virtual void expandLexicon()
        {
            expandedLexiconCollection = null;
            expandedLexiconCollection = new otMutableArray<otObject>(wordAndOccurrencesCollection.Length() * 10, wordAndOccurrencesCollection.Length() * 5);
            for (long i = 0L; i < wordAndOccurrencesCollection.Length(); ++i)
            {
                otString theWord = ((WordAndOccurrences)wordAndOccurrencesCollection.GetAt(i)).getWord();
                // The bound is inclusive, so a word of n characters yields n+1 rotations,
                // including the one that starts with the marker.
                for (int j = 0; j <= theWord.Length(); ++j)
                {
                    // For "cat": j=0 gives "cat$", j=1 "at$c", j=2 "t$ca", j=3 "$cat". In each
                    // case j is stored as the rotation count.
                    otMutableString rotation = otMutableString.CreateMutableString(theWord.Length() + 1);
                    rotation.Append(theWord.ToPlatformString(), j, theWord.Length() - j);
                    rotation.Append(endOfWordMarker);
                    rotation.Append(theWord.ToPlatformString(), 0, j);
                    RotatedWordInfo word = new RotatedWordInfo();
                    word.setRotatedWord(rotation);
                    // The ID is the word's position in the word collection, not a value taken from
                    // the word itself.
                    word.setLexiconWordID((int)i);
                    word.setNumRotations(j);
                    expandedLexiconCollection.Append(word);
                    word = null;
                    rotation = null;
                }
            }
            // Sorting uses RotatedWordInfo.CompareToObject, so rotations end up ordered by
            // InvertedIndex.CompareWords on their text.
            expandedLexiconCollection.Sort();
        }

        public virtual void writeToFile(IWriteStream file)
        {
            byte[] writedata = new byte[4];
            LexiconAndInvertedIndexBuilder collection = this;
            // Header: word count, then rotation count, each as a 4-byte big-endian int.
            otByteBuilder.writeIntBigEndian(writedata, 0, (int)collection.wordAndOccurrencesCollection.Length());
            file.Write(writedata, 4);
            otByteBuilder.writeIntBigEndian(writedata, 0, (int)collection.expandedLexiconCollection.Length());
            file.Write(writedata, 4);
            DeltaCode numOccurrencesDeltaCode = new DeltaCode(otMath.maximum(1000, collection.wordAndOccurrencesCollection.Length() * 32));
            for (long i = (long)0; i < collection.wordAndOccurrencesCollection.Length(); ++i)
            {
                int numOccurrences = ((WordAndOccurrences)collection.wordAndOccurrencesCollection.GetAt(i)).getNumOccurrences();
                // Occurrence counts are written in word-collection order, one delta code per word.
                numOccurrencesDeltaCode.writeNextBits(numOccurrences, false);
            }
            // Rounds bits up to whole bytes, e.g. 13 bits gives 2 bytes. The same rounding is used
            // for every bit stream below.
            int numOccurrencesDeltaCodeBytes = otMath.ceiling(numOccurrencesDeltaCode.getCurrentBitsetIndex() / 8.0);
            otByteBuilder.writeIntBigEndian(writedata, 0, numOccurrencesDeltaCodeBytes);
            file.Write(writedata, 4);
            byte[] numOccurrencesBits = numOccurrencesDeltaCode.getBytesForBits();
            // Copies just the used bytes so that the write length matches the byte count written
            // in the header.
            byte[] numOccurrencesData = new byte[numOccurrencesDeltaCodeBytes];
            for (int j = 0; j < numOccurrencesDeltaCodeBytes; ++j)
                numOccurrencesData[j] = numOccurrencesBits[j];
            file.Write(numOccurrencesData, numOccurrencesDeltaCodeBytes);
            numOccurrencesData = null;
            numOccurrencesDeltaCode = null;
            // Width needed for word IDs 0..count-1, e.g. 5 words gives ceil(log2 5) = 3 bits.
            int numLexiconWordBits = otMath.logBase2Ceiling(collection.wordAndOccurrencesCollection.Length());
            FixedBitWidthCompressor LexiconRotatedWordLexiconIDs = new FixedBitWidthCompressor(collection.expandedLexiconCollection.Length() * numLexiconWordBits, numLexiconWordBits);
            // IDs are written in sorted-rotation order. No length header is written, so a reader
            // must derive the size from the rotation count and the word-ID width.
            for (long i = (long)0; i < collection.expandedLexiconCollection.Length(); ++i)
                LexiconRotatedWordLexiconIDs.writeNextBits(((RotatedWordInfo)collection.expandedLexiconCollection.GetAt(i)).getLexiconWordID());
            int numLexiconRotatedWordLexiconIDsBytes = otMath.ceiling(LexiconRotatedWordLexiconIDs.getCurrentBitsetIndex() / 8.0);
            file.Write(LexiconRotatedWordLexiconIDs.getBytesForBits(), numLexiconRotatedWordLexiconIDsBytes);
            LexiconRotatedWordLexiconIDs = null;
            // Holds the UTF-8 bytes of each lexicon word, in word-collection order, for front
            // coding against the word before it.
            byte[][] sortedLexiconRotatedWordsUTF8 = new byte[collection.wordAndOccurrencesCollection.Length()][];
            int[] numSharedChars = new int[collection.wordAndOccurrencesCollection.Length()];
            int[] numUniqueChars = new int[collection.wordAndOccurrencesCollection.Length()];
            int maxNumSharedChars = 0;
            int maxNumUniqueChars = 0;
            int prevWordLength = 0;
            int currWordLength = 0;
            for (long i = (long)0; i < collection.wordAndOccurrencesCollection.Length(); ++i)
            {
                string @string = ((WordAndOccurrences)collection.wordAndOccurrencesCollection.GetAt(i)).getWord().ToPlatformString();
                IArray<char> ch = otEncoding.GetChars(@string);
                int numBytesRequired = otEncoding.Utf8().GetByteCount(@string);
                sortedLexiconRotatedWordsUTF8[(int)i] = new byte[numBytesRequired];
                otEncoding.Utf8().GetBytes(ch.RawData(), 0, @string.Length, sortedLexiconRotatedWordsUTF8[(int)i], 0);
                prevWordLength = currWordLength;
                currWordLength = numBytesRequired;
                numSharedChars[(int)i] = 0;
                if (i > (long)0)
                {
                    // Counts common leading bytes with the previous word, stopping at the shorter
                    // length. E.g. previous "cat", current "cattle": 3 shared, 3 unique. The count
                    // is in UTF-8 bytes, not characters.
                    while (numSharedChars[(int)i] < currWordLength && (numSharedChars[(int)i] < prevWordLength && (int)sortedLexiconRotatedWordsUTF8[(int)i][numSharedChars[(int)i]] == (int)sortedLexiconRotatedWordsUTF8[(int)(i - 1L)][numSharedChars[(int)i]]))
                        ++numSharedChars[(int)i];
                    numUniqueChars[(int)i] = currWordLength - numSharedChars[(int)i];
                    if (numSharedChars[(int)i] > maxNumSharedChars)
                        maxNumSharedChars = numSharedChars[(int)i];
                    if (numUniqueChars[(int)i] > maxNumUniqueChars)
                        maxNumUniqueChars = numUniqueChars[(int)i];
                }
                else
                {
                    // The first word shares nothing, so its whole byte length is unique and seeds
                    // the unique maximum.
                    numSharedChars[(int)i] = 0;
                    numUniqueChars[(int)i] = currWordLength;
                    maxNumUniqueChars = numUniqueChars[(int)i];
                }
            }
            // Width holds values up to the maximum, e.g. a maximum of 5 shared bytes gives
            // ceil(log2 6) = 3 bits.
            int numLexiconRotatedWordSharedCharsBits = otMath.logBase2Ceiling(maxNumSharedChars + 1);
            FixedBitWidthCompressor LexiconRotatedWordSharedChars = new FixedBitWidthCompressor(collection.wordAndOccurrencesCollection.Length() * numLexiconRotatedWordSharedCharsBits, numLexiconRotatedWordSharedCharsBits);
            LexiconRotatedWordSharedChars.writeNextBits(numSharedChars, (int)collection.wordAndOccurrencesCollection.Length());
            int numLexiconRotatedWordSharedCharsBytes = otMath.ceiling(LexiconRotatedWordSharedChars.getCurrentBitsetIndex() / 8.0);
            // Only the bit width is written as a header, not the byte count, so a reader derives
            // the length from word count × width.
            otByteBuilder.writeIntBigEndian(writedata, 0, numLexiconRotatedWordSharedCharsBits);
            file.Write(writedata, 4);
            file.Write(LexiconRotatedWordSharedChars.getBytesForBits(), numLexiconRotatedWordSharedCharsBytes);
            LexiconRotatedWordSharedChars = null;
            int numLexiconRotatedWordUniqueCharsBits = otMath.logBase2Ceiling(maxNumUniqueChars + 1);
            FixedBitWidthCompressor LexiconRotatedWordUniqueChars = new FixedBitWidthCompressor(collection.wordAndOccurrencesCollection.Length() * numLexiconRotatedWordUniqueCharsBits, numLexiconRotatedWordUniqueCharsBits);
            LexiconRotatedWordUniqueChars.writeNextBits(numUniqueChars, (int)collection.wordAndOccurrencesCollection.Length());
            int numLexiconRotatedWordUniqueCharsBytes = otMath.ceiling(LexiconRotatedWordUniqueChars.getCurrentBitsetIndex() / 8.0);
            otByteBuilder.writeIntBigEndian(writedata, 0, numLexiconRotatedWordUniqueCharsBits);
            file.Write(writedata, 4);
            file.Write(LexiconRotatedWordUniqueChars.getBytesForBits(), numLexiconRotatedWordUniqueCharsBytes);
            LexiconRotatedWordUniqueChars = null;
            // The largest rotation count equals the longest word's length in characters, since j
            // runs up to that length.
            int maxNumRotations = -1;
            for (long i = (long)0; i < collection.expandedLexiconCollection.Length(); ++i)
            {
                int numRotations = ((RotatedWordInfo)collection.expandedLexiconCollection.GetAt(i)).getNumRotations();
                if (numRotations > maxNumRotations)
                    maxNumRotations = numRotations;
            }
            // One rotation count is written per sorted rotation, in the same order as the word IDs
            // above.
            int numLexiconRotatedWordNumRotationsBits = otMath.logBase2Ceiling(maxNumRotations + 1);
            FixedBitWidthCompressor LexiconRotatedWordNumRotations = new FixedBitWidthCompressor(collection.expandedLexiconCollection.Length() * numLexiconRotatedWordNumRotationsBits, numLexiconRotatedWordNumRotationsBits);
            for (long i = (long)0; i < collection.expandedLexiconCollection.Length(); ++i)
            {
                int numRotations = ((RotatedWordInfo)collection.expandedLexiconCollection.GetAt(i)).getNumRotations();
                LexiconRotatedWordNumRotations.writeNextBits(numRotations);
            }
            int numLexiconRotatedWordNumRotationsBytes = otMath.ceiling(LexiconRotatedWordNumRotations.getCurrentBitsetIndex() / 8.0);
            otByteBuilder.writeIntBigEndian(writedata, 0, numLexiconRotatedWordNumRotationsBits);
            file.Write(writedata, 4);
            file.Write(LexiconRotatedWordNumRotations.getBytesForBits(), numLexiconRotatedWordNumRotationsBytes);
            LexiconRotatedWordNumRotations = null;
            // Shared plus unique is each word's full byte length, so this total is the sum of all
            // word byte lengths.
            int totalUniqueChars = 0;
            for (long i = (long)0; i < collection.wordAndOccurrencesCollection.Length(); ++i)
                totalUniqueChars = totalUniqueChars + numUniqueChars[(int)i] + numSharedChars[(int)i];
            otByteBuilder.writeIntBigEndian(writedata, 0, totalUniqueChars);
            file.Write(writedata, 4);
            int totalWriteLength = 0;
            // Writes only each word's unique suffix bytes. A reader rebuilds a word by taking its
            // shared count of bytes from the previous word and appending this suffix.
            for (long i = (long)0; i < collection.wordAndOccurrencesCollection.Length(); ++i)
            {
                int writelen = numUniqueChars[(int)i];
                byte[] writestring = new byte[writelen];
                for (int j = 0; j < writelen; ++j)
                    writestring[j] = sortedLexiconRotatedWordsUTF8[(int)i][numSharedChars[(int)i] + j];
                file.Write(writestring, writelen);
                totalWriteLength += writelen;
                writestring = null;
            }
            sortedLexiconRotatedWordsUTF8 = null;
            numSharedChars = null;
            numUniqueChars = null;
            int totalOccurrences = 0;
            for (long i = (long)0; i < collection.wordAndOccurrencesCollection.Length(); ++i)
                totalOccurrences += ((WordAndOccurrences)collection.wordAndOccurrencesCollection.GetAt(i)).getNumOccurrences();
            // All posting lists go into one Golomb stream, sized from max(1000, 32 × total
            // occurrences).
            Golomb invertedIndexGolomb = new Golomb(otMath.maximum(totalOccurrences * 32, 1000));
            int[] firstOccurrenceGolombBitsetIndex = new int[collection.wordAndOccurrencesCollection.Length()];
            int[] Bs = new int[collection.wordAndOccurrencesCollection.Length()];
            bool[] BisLarge = new bool[collection.wordAndOccurrencesCollection.Length()];
            int maxBPlusOneTablesize = 50;
            int[] BPlusOneTable = new int[maxBPlusOneTablesize];
            int maxBPlusBLarge = 1;
            for (long i = (long)0; i < collection.wordAndOccurrencesCollection.Length(); ++i)
            {
                // Records the bit position where this word's postings begin, before any of its
                // codes are written.
                firstOccurrenceGolombBitsetIndex[(int)i] = invertedIndexGolomb.getCurrentBitsetIndex();
                WordAndOccurrences word = (WordAndOccurrences)collection.wordAndOccurrencesCollection.GetAt(i);
                // The word's own array is changed in place. After this call, getOccurrences
                // returns gaps instead of positions.
                int[] occ = word.getOccurrences();
                // Runs backwards so each subtraction still sees the original predecessor. E.g.
                // positions [3, 7, 12] become [3, 4, 5], then the first value is raised to give
                // [4, 4, 5].
                for (int j = word.getNumOccurrences() - 1; j >= 1; --j)
                    occ[j] -= occ[j - 1];
                // Shifts the first position up by one, so it is stored as position+1. The
                // first-occurrence index at the end of this method uses the same +1.
                ++occ[0];
                double ratio = (double)word.getNumOccurrences() / (double)totalOccurrences;
                // Golomb parameter from this word's share p of all occurrences. E.g. p = 0.1 gives
                // ceil(-ln 1.9 / ln 0.9) = ceil(6.09) = 7. When p is 1 or more, b is 1.
                Bs[(int)i] = ratio < 1.0 ? (int)Math.Ceiling(-1.0 * Math.Log(2.0 - ratio) / Math.Log(1.0 - ratio)) : 1;
                invertedIndexGolomb.setB(Bs[(int)i]);
                // b depends only on a word's count and the fixed total. Words with equal counts
                // therefore write the same value into the same slot. A count of zero would index
                // -1, so every word needs at least one occurrence.
                if (word.getNumOccurrences() <= maxBPlusOneTablesize)
                {
                    BPlusOneTable[word.getNumOccurrences() - 1] = Bs[(int)i];
                    BisLarge[(int)i] = false;
                }
                else
                {
                    // Counts above 50 have no table slot, so their b is kept per word and written
                    // later in the BLarge stream.
                    BisLarge[(int)i] = true;
                    if (Bs[(int)i] > maxBPlusBLarge)
                        maxBPlusBLarge = Bs[(int)i];
                }
                invertedIndexGolomb.writeNextBits(occ, word.getNumOccurrences());
            }
            Golomb firstOccurrenceGolomb = new Golomb(otMath.maximum(collection.wordAndOccurrencesCollection.Length() * 32, 1000));
            // One b for the start-position gaps, from the ratio of words to total occurrences,
            // using the same formula as above.
            double ratio_1 = (double)collection.wordAndOccurrencesCollection.Length() / (double)totalOccurrences;
            int B2 = ratio_1 < 1.0 ? (int)Math.Ceiling(-1.0 * Math.Log(2.0 - ratio_1) / Math.Log(1.0 - ratio_1)) : 1;
            firstOccurrenceGolomb.setB(B2);
            // The first start position is stored as position+1, and each later one as the
            // difference from the previous word's start.
            firstOccurrenceGolomb.writeNextBits(firstOccurrenceGolombBitsetIndex[0] + 1);
            for (long i = (long)1; i < collection.wordAndOccurrencesCollection.Length(); ++i)
                firstOccurrenceGolomb.writeNextBits(firstOccurrenceGolombBitsetIndex[(int)i] - firstOccurrenceGolombBitsetIndex[(int)i - 1]);
            int firstOccurrenceGolombBytes = otMath.ceiling(firstOccurrenceGolomb.getCurrentBitsetIndex() / 8.0);
            // Writes the b value, the byte count and the bytes of the start-position stream.
            if (firstOccurrenceGolombBytes >= 0)
            {
                otByteBuilder.writeIntBigEndian(writedata, 0, B2);
                file.Write(writedata, 4);
                otByteBuilder.writeIntBigEndian(writedata, 0, firstOccurrenceGolombBytes);
                file.Write(writedata, 4);
                file.Write(firstOccurrenceGolomb.getBytesForBits(), firstOccurrenceGolombBytes);
            }
            // Writes the table size, then all 50 slots as 4-byte ints. Slots for counts that never
            // occur stay 0.
            otByteBuilder.writeIntBigEndian(writedata, 0, maxBPlusOneTablesize);
            file.Write(writedata, 4);
            for (int j = 0; j < maxBPlusOneTablesize; ++j)
            {
                otByteBuilder.writeIntBigEndian(writedata, 0, BPlusOneTable[j]);
                file.Write(writedata, 4);
            }
            // The width has room for the maximum b itself, as with the other widths above.
            int BLargewidth = otMath.logBase2Ceiling(maxBPlusBLarge + 1);
            FixedBitWidthCompressor BLarge = new FixedBitWidthCompressor(BLargewidth * (int)collection.wordAndOccurrencesCollection.Length(), BLargewidth);
            // Only words flagged as large are written, in word order. The stream can therefore be
            // shorter than the space allocated for it.
            for (long i = (long)0; i < collection.wordAndOccurrencesCollection.Length(); ++i)
            {
                if (BisLarge[(int)i])
                    BLarge.writeNextBits(Bs[(int)i]);
            }
            int BLargeBytes = otMath.ceiling(BLarge.getCurrentBitsetIndex() / 8.0);
            otByteBuilder.writeIntBigEndian(writedata, 0, BLargewidth);
            file.Write(writedata, 4);
            otByteBuilder.writeIntBigEndian(writedata, 0, BLargeBytes);
            file.Write(writedata, 4);
            file.Write(BLarge.getBytesForBits(), BLargeBytes);
            BisLarge = null;
            Bs = null;
            BPlusOneTable = null;
            firstOccurrenceGolombBitsetIndex = null;
            // The inverted index comes last: its byte count, then the gap codes for all words in
            // word-collection order.
            int invertedIndexGolombBytes = otMath.ceiling(invertedIndexGolomb.getCurrentBitsetIndex() / 8.0);
            otByteBuilder.writeIntBigEndian(writedata, 0, invertedIndexGolombBytes);
            file.Write(writedata, 4);
            file.Write(invertedIndexGolomb.getBytesForBits(), invertedIndexGolombBytes);
            BLarge = null;
            firstOccurrenceGolomb = null;
            invertedIndexGolomb = null;
            writedata = null;
        }

        public virtual void setBuildMessageLog(BuildMessageLog MessageLog)
        {
            this.buildMessageLog = MessageLog;
        }
    }
}
