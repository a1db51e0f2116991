/*
 * Loads a compressed word list from a file, then answers lookups of whole words, prefixes,
 * suffixes or substrings against it. The constructor calls read, which decodes per-word counts,
 * front-coded UTF-8 words with an offset indexer, and two fixed-width streams describing a sorted
 * list of rotations of each word. The query path builds one or two search keys, binary-searches
 * that rotation list for a range, optionally filters the range by word length, and maps each entry
 * back to a word ID. A single mutex guards the shared decoders and is taken in nested fashion by
 * the lookup helpers.
 */
using System;
using System.Linq;

using core.otData.sql;
using core.talleVia.@file;
using core.talleVia.device;
using core.talleVia.exception;
using core.talleVia.math;
using core.talleVia.storage;
using core.talleVia.text;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;

namespace core.sybeTor.search
{
    /// <summary>
    /// Read-only after construction; every lookup relies on the state that read fills in.
    /// </summary>
    internal class Lexicon : talleVia.prideDexs.otObject
    {
        private IStorageFile mMemoryData = null;

        /// <summary>
        /// Count of distinct words; valid word IDs run from 0 to this value minus one.
        /// </summary>
        private int numEntriesInLexicon;
        /// <summary>
        /// One count per word ID, delta-decoded in read and then replaced by a memory-mapped copy.
        /// </summary>
        private IArray<int> numOccurrences;

        /// <summary>
        /// Concatenated UTF-8 bytes of all words with no separators; word boundaries come only from
        /// dictionaryWordsIndexer.
        /// </summary>
        private IArray<byte> dictionaryWords;
        /// <summary>
        /// Holds numEntriesInLexicon + 1 offsets, so word i spans from offset i up to offset i + 1.
        /// </summary>
        private util.ArrayIndexer dictionaryWordsIndexer;

        /// <summary>
        /// Count of rotation entries, which is at least one per word and is the range searched by
        /// binarySearchForWordInExpandedLexicon.
        /// </summary>
        private int numEntriesInExpandedLexicon;
        /// <summary>
        /// For each rotation entry, the word ID it was made from, stored in
        /// ceil(log2(numEntriesInLexicon)) bits.
        /// </summary>
        private util.FixedBitWidthCompressor dictionaryWordIDsCompressed;
        /// <summary>
        /// For each rotation entry, how many leading characters were moved behind the end marker.
        /// </summary>
        private util.FixedBitWidthCompressor numRotationsCompressed;

        /// <summary>
        /// Used through C# lock, which re-enters on the same thread, so the nested locking in
        /// binary search, getDictionaryWord and the length filter does not deadlock.
        /// </summary>
        private otThreadMutex mLock;

        /// <summary>
        /// Separates a word's end from its start inside a rotation; exact and suffix queries place
        /// it right after the sequence, prefix queries right before it.
        /// </summary>
        internal const char EndOfWordMarker = '$';

        /// <summary>
        /// All decoding happens eagerly here, so a truncated or malformed file surfaces during
        /// construction rather than on later lookups.
        /// </summary>
        public Lexicon(otFile ds)
        {
            mLock = new otThreadMutex();

            numEntriesInLexicon = 0;
            numEntriesInExpandedLexicon = 0;
            numOccurrences = null;

            dictionaryWords = null;
            dictionaryWordIDsCompressed = null;
            dictionaryWordsIndexer = null;
            numRotationsCompressed = null;

            read(ds);
        }


        public virtual int getNumEntriesInLexicon()
        {
            return numEntriesInLexicon;
        }


        // index is based on the reduced lexicon, not all rotations
        public virtual string getDictionaryWord(int index)
        {
            int startIndex, endIndex;

            // Reading offset index + 1 means index must lie between 0 and numEntriesInLexicon - 1;
            // the sentinel slot written in read makes the last word work.
            lock (mLock)
            {
                startIndex = dictionaryWordsIndexer.getIndexValue(index);
                endIndex = dictionaryWordsIndexer.getIndexValue(index + 1);
            }

            int length = endIndex - startIndex;
            IArray<byte> utf8EncodedWord = otObjectFactory.CreateArray<byte>(length);
            for (int i = 0; i < length; i++)
            {
                utf8EncodedWord.SetAt(i, dictionaryWords.GetAt(startIndex + i));
            }

            string word = otEncoding.Utf8().GetString(utf8EncodedWord);

            utf8EncodedWord = null;

            return word;
        }


        // index is based on all rotations
        private string getDictionaryWordExpanded(int expandedIndex)
        {
            // Yields null until read has built the indexer.
            if (dictionaryWordsIndexer == null)
            {
                return null;
            }

            int wordID = dictionaryWordIDsCompressed.readValue(expandedIndex);
            int numRotations = numRotationsCompressed.readValue(expandedIndex);

            string word = getDictionaryWord(wordID);
            int wordLength = word.Length;

            int j = 0;
            
            // The extra slot holds the end marker, so every rotation is one character longer than
            // its word.
            char[] wordplus = new char[wordLength + 1];
            
            // Builds tail, marker, head; for example "cat" with numRotations 1 gives "at$c", 0
            // gives "cat$" and 3 gives "$cat".
            for (int i = numRotations; i < wordLength; i++)
            {
                wordplus[j++] = word[i];
            }
            
            wordplus[j++] = EndOfWordMarker;

            for (int i = 0; i < numRotations; i++)
            {
                wordplus[j++] = word[i];
            }

            return otString.CreateString(wordplus, wordLength + 1, true).ToPlatformString();
        }


        // index is based on all rotations
        private int getDictionaryWordCharacterLength(int expandedIndex)
        {
            util.ArrayIndexer indexer = dictionaryWordsIndexer;
            if (indexer == null)
            {
                return 0;
            }

            int wordID = dictionaryWordIDsCompressed.readValue(expandedIndex);
            
            int from = indexer.getIndexValue(wordID);
            int to = indexer.getIndexValue(wordID + 1);

            // Counts characters rather than bytes, so "é" stored as two UTF-8 bytes counts as
            // length 1, matching how minLength and maxLength are applied.
            var arr = Enumerable.Range(from, to - from).Select(i=>dictionaryWords.GetAt(i)).ToArray();
            return System.Text.Encoding.UTF8.GetCharCount(arr);
        }


        public virtual int getNumOccurrences(int index)
        {
            return numOccurrences.GetAt(index);
        }




        public virtual IArray<int> CreateDictionaryWordIndicesForSequence(string sequence, bool allowPrefixes, bool allowSuffixes, bool imposeLengthRestrictions, int minLength, int maxLength)
        {
            // The returned positions are rotation-list indices, which the loop below overwrites in
            // place with word IDs; with substring matching one word can match through several
            // rotations, as "ana" does in "banana", and so appear more than once.
            IArray<int> expandedIndices = CreateExpandedIndicesForSequence(sequence, allowPrefixes, allowSuffixes, imposeLengthRestrictions, minLength, maxLength);
            if (expandedIndices == null)
            {
                return null;
            }

            lock (mLock)
            {
                for (int i = 0, size = expandedIndices.Length(); i < size; i++)
                {
                    int dictionaryWordIndex = dictionaryWordIDsCompressed.readValue(expandedIndices.GetAt(i));
                    expandedIndices.SetAt(i, dictionaryWordIndex);
                }
            }

            return expandedIndices;
        }

        private IArray<int> CreateExpandedIndicesForSequence(string sequence, bool allowPrefixes, bool allowSuffixes, bool imposeLengthRestrictions, int minLength, int maxLength)
        {
            int sequenceLength = sequence.Length;

            // Exact match: "seq$" equals only the zero-rotation entry of the word seq, so at most
            // one index comes back.
            if (!allowPrefixes && !allowSuffixes)
            {
                string wordplus = otObjectFactory.CreateFormatString("%1$@%2$c", sequence, EndOfWordMarker);
                int index = binarySearchForWordInExpandedLexicon(wordplus);
                wordplus = null;

                if (index < 0)
                {
                    return null;
                }

                // This check uses the sequence's own UTF-16 length, which for an exact match is
                // the length of the found word.
                if (imposeLengthRestrictions && (sequenceLength < minLength || sequenceLength > maxLength))
                {
                    return null;
                }

                IArray<int> values = otObjectFactory.CreateArray<int>(1);
                values.SetAt(0L, index);
                return values;
            }

            int startIndex = -1, endIndex = -1;

            string query1 = null;
            string query2 = null;

            // Words ending in seq have a rotation beginning "seq$"; these all sort from "seq$" up
            // to, but not including, "seq%".
            if (!allowSuffixes)
            {
                query1 = otObjectFactory.CreateFormatString("%1$@%2$c", sequence, EndOfWordMarker);
            }
            else if (!allowPrefixes)
            {
                // Words starting with seq have their full rotation "$seq..." , so a "$seq" prefix
                // selects them.
                query1 = otObjectFactory.CreateFormatString("%2$c%1$@", sequence, EndOfWordMarker);
            }
            else
            {
                // With both ends open, any rotation that begins with seq marks seq occurring
                // somewhere in the word.
                query1 = sequence;
            }

            if (!allowSuffixes)
            {
                query2 = otObjectFactory.CreateFormatString("%1$@%2$c", sequence, '%');
            }
            else
            {
                // Forms an exclusive upper key by bumping the last character that can still be
                // increased, e.g. "ab" becomes "ac", so every entry starting with "ab" falls below
                // it.
                int j = query1.Length - 1;
                while (j >= 0 && query1[j] == 65535)
                {
                    j--;
                }

                // When there is no such character (an empty sequence, or one made only of U+FFFF),
                // the range runs to the end of the rotation list.
                if (j < 0)
                {
                    query2 = null;
                    endIndex = numEntriesInExpandedLexicon - 1;
                }
                else
                {
                    otMutableString mutableString = otMutableString.CreateMutableString(query1);
                    mutableString.ReplaceCharAt((char)(mutableString.CharAt(j) + 1), j);
                    query2 = mutableString.ToPlatformString();
                }
            }

            int num = binarySearchForWordInExpandedLexicon(query1);
            // A miss returns -(insertion point + 1), so -num - 1 recovers the first entry not
            // below query1.
            startIndex = num >= 0 ? num : -num - 1;
            if (query2 != null)
            {
                num = binarySearchForWordInExpandedLexicon(query2);
                // query2 is an exclusive bound, hence one less than its position: a hit at 7 gives
                // 6, and a miss encoded as -8 (insertion point 7) also gives 6.
                endIndex = num >= 0 ? num - 1 : -num - 2;
            }

            query1 = null;
            query2 = null;

            // An empty range, where no entry lies between the two keys, gives null rather than an
            // empty array.
            if (endIndex < startIndex)
            {
                return null;
            }

            IArray<int> values2 = null;
            if (!imposeLengthRestrictions)
            {
                int num2 = endIndex - startIndex + 1;
                values2 = otObjectFactory.CreateArray<int>(num2);
                for (int k = 0; k < num2; k++)
                {
                    values2.SetAt(k, startIndex + k);
                }

                return values2;
            }

            // First pass marks and counts the entries whose word length is inside [minLength,
            // maxLength] so the result array can be sized exactly in the second pass.
            bool[] array = new bool[endIndex - startIndex + 1];
            int num3 = 0;
            for (int l = startIndex; l <= endIndex; l++)
            {
                lock (mLock)
                {
                    int dictionaryWordCharacterLength = getDictionaryWordCharacterLength(l);
                    if (dictionaryWordCharacterLength >= minLength && dictionaryWordCharacterLength <= maxLength)
                    {
                        array[l - startIndex] = true;
                        num3++;
                    }
                    else
                    {
                        array[l - startIndex] = false;
                    }
                }
            }

            values2 = otObjectFactory.CreateArray<int>(num3);
            int num5 = 0;
            for (int m = 0; m < endIndex - startIndex + 1; m++)
            {
                if (array[m])
                {
                    values2.SetAt(num5++, startIndex + m);
                }
            }

            array = null;
            array = null;

            return values2;
        }



        private int binarySearchForWordInExpandedLexicon(string sequence)
        {
            int result = 0;
            lock (mLock)
            {
                int num = 0;
                int num2 = numEntriesInExpandedLexicon - 1;
                bool flag = false;
                while (num <= num2 && !flag)
                {
                    // Unsigned shift keeps the midpoint non-negative even if num + num2 exceeds
                    // int.MaxValue.
                    int num3 = (int)((uint)(num + num2) >> 1);
                    // Each probe decodes and rebuilds one rotation string, so a search costs about
                    // log2(numEntriesInExpandedLexicon) word decodes.
                    long num4 = InvertedIndex.CompareWords(getDictionaryWordExpanded(num3), sequence);
                    if (num4 < 0L)
                    {
                        num = num3 + 1;
                    }
                    else if (num4 > 0L)
                    {
                        num2 = num3 - 1;
                    }
                    else
                    {
                        result = num3;
                        flag = true;
                    }
                }

                if (!flag)
                {
                    // Same encoding as Array.BinarySearch: the insertion point num becomes -(num +
                    // 1), always negative.
                    result = -(num + 1);
                }
            }

            return result;
        }

        /// <summary>
        /// The fields are read in a fixed stream order: two counts, the delta-coded counts, word
        /// IDs, two per-word width streams, rotation counts, then the word bytes.
        /// </summary>
        private void read(otFile ds)
        {
            byte[] buffer = new byte[4];

            // number of entries in occurrences list
            numEntriesInLexicon = otByteParser.readIntBigEndian(ds, buffer, 0);

            // number of entries in expanded word list
            numEntriesInExpandedLexicon = otByteParser.readIntBigEndian(ds, buffer, 0);

            // create memory for occurrences list
            numOccurrences = otObjectFactory.CreateArray<int>(numEntriesInLexicon);
            var numBytes = otByteParser.readIntBigEndian(ds, buffer, 0);
            var occ = otObjectFactory.CreateArray<byte>(numBytes);
            ds.Read(occ.RawData(), numBytes);
            var dc = new util.DeltaCode();
            dc.setBytesForBits(occ, numBytes);
            dc.readNextBits(numOccurrences.RawData(), numOccurrences.Length());

            var mmT1 = otObjectFactory.CreateMemoryMappedArray(numOccurrences);
            numOccurrences = mmT1;

            // read dictionaryWordIDs
            int numBitsPerValue = otMath.logBase2Ceiling(numEntriesInLexicon);
            // For example 1000 words need 10 bits per ID, and 5000 rotations then take ceil(50000
            // / 8) = 6250 bytes.
            int requiredNumBytes = otMath.ceiling((numBitsPerValue * numEntriesInExpandedLexicon) / 8.0);

            dictionaryWordIDsCompressed = util.FixedBitWidthCompressor.CreateFixedBitWidthCompressor(ds, requiredNumBytes, numBitsPerValue);

            // Each per-word stream is preceded by its own bit width read from the file.
            numBitsPerValue = otByteParser.readIntBigEndian(ds, buffer, 0);
            requiredNumBytes = otMath.ceiling((numEntriesInLexicon * numBitsPerValue) / 8.0);

            IArray<byte> nextBits = otObjectFactory.CreateArray<byte>(requiredNumBytes);
            ds.Read(nextBits.RawData(), requiredNumBytes);
            util.FixedBitWidthCompressor fbwc1 = new util.FixedBitWidthCompressor(numBitsPerValue);
            fbwc1.setBytesForBits(nextBits, requiredNumBytes);

            numBitsPerValue = otByteParser.readIntBigEndian(ds, buffer, 0);
            requiredNumBytes = otMath.ceiling((numEntriesInLexicon * numBitsPerValue) / 8.0);

            IArray<byte> nextBits2 = otObjectFactory.CreateArray<byte>(requiredNumBytes);
            ds.Read(nextBits2.RawData(), requiredNumBytes);
            util.FixedBitWidthCompressor fbwc2 = new util.FixedBitWidthCompressor(numBitsPerValue);
            fbwc2.setBytesForBits(nextBits2, requiredNumBytes);

            // read numRotationsCompressed
            numBitsPerValue = otByteParser.readIntBigEndian(ds, buffer, 0);
            requiredNumBytes = otMath.ceiling((numEntriesInExpandedLexicon * numBitsPerValue) / 8.0);

            numRotationsCompressed = util.FixedBitWidthCompressor.CreateFixedBitWidthCompressor(ds, requiredNumBytes, numBitsPerValue);

            int byteCountOfData = otByteParser.readIntBigEndian(ds, buffer, 0);

            dictionaryWords = otObjectFactory.CreateArray<byte>(byteCountOfData);
            // The first word has no predecessor, so its first value from fbwc1 is read and
            // discarded, while the first value from fbwc2 gives the first word's full byte length.
            fbwc1.readNextBits();
            int len = fbwc2.readNextBits();
            ds.Read(dictionaryWords.RawData(), len);

            int numBits = 4;
            dictionaryWordsIndexer = new util.ArrayIndexer(numEntriesInLexicon + 1, numBits, numBitsPerValue + numBits);

            int lastNumOccs = 0;
            int num = len;

            dictionaryWordsIndexer.addArrayIndex(0, 0);
            dictionaryWordsIndexer.addArrayIndex(1, num);
            // Front decoding: word i copies numOccs bytes from the start of word i - 1, then reads
            // len new bytes; e.g. "apple" at 0..5 with 3 shared and 2 new ("ly") gives "apply" at
            // 5..10 and offset 10.
            for (int i = 1; i < numEntriesInLexicon; i++)
            {
                int numOccs = fbwc1.readNextBits();

                len = fbwc2.readNextBits();
                for (int j = 0; j < numOccs; j++)
                {
                    // Copying from lastNumOccs, the previous word's start, relies on the shared
                    // bytes never exceeding that word's length.
                    byte value = dictionaryWords.GetAt(lastNumOccs + j);
                    dictionaryWords.SetAt(num + j, value);
                }

                int index = num + numOccs;
                
                ds.Read(dictionaryWords.RawData(), index, len);
                lastNumOccs = num;
                num += numOccs + len;
                dictionaryWordsIndexer.addArrayIndex(i + 1, num);
            }

            // Called only after all numEntriesInLexicon + 1 offsets are added, since lookups read
            // offset i + 1.
            dictionaryWordsIndexer.MapDataToFile();

            var mmT = otObjectFactory.CreateMemoryMappedArray(dictionaryWords);
            dictionaryWords = mmT;

            fbwc1 = null;
            fbwc1 = null;
            fbwc2 = null;
            fbwc2 = null;
            buffer = null;
        }
    }
}
