/*
 * Holds a Golomb-coded list of word occurrence numbers for every lexicon entry and turns search
 * words, including * and ? wildcards, into occurrence arrays. The constructor reads the whole
 * index from the file in a fixed order: a per-word bit offset table, a Golomb parameter per word,
 * then the compressed occurrences. CreateOccurrences chains two steps. CreateWordIDs normalizes
 * the word, counts its wildcards and picks a lexicon lookup strategy.
 * CreateOccurrencesOfDictionaryWordIDs then decodes each ID's gaps from the one shared decoder
 * under a lock.
 */
using System;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.types.comparers;
using core.talleVia.@file;
using core.talleVia.thread;
using core.sybeTor.search.util;

namespace core.sybeTor.search
{
    class InvertedIndex : otObject
    {
        Lexicon lexicon;
        IComparer<int> mIntComparer;
        /// <summary>
        /// Bit offset, indexed by word ID, at which that word's gaps start in
        /// compressedOccurrences.
        /// </summary>
        IArray<int> bitArrayIndices;// byte index into bitset
        /// <summary>
        /// Golomb parameter for each word ID's gaps, loaded into the decoder before that word is
        /// read.
        /// </summary>
        IArray<int> bValues;// b value for the specific arithmetic encoder space
        /// <summary>
        /// One decoder with its own read position, shared by every caller; mLock guards each
        /// seek-and-read sequence.
        /// </summary>
        Golomb compressedOccurrences; // bitset
        PatternMatcher patternMatcher;
        otThreadMutex mLock; // for thread-safety

        public InvertedIndex(otFile ds) : this(ds, null)
        {

        }

        /// <summary>
        /// Reads the index at once, so the file must be positioned at the index data. When lex is
        /// null, a Lexicon is built from the same file before Read runs.
        /// </summary>
        public InvertedIndex(otFile ds, Lexicon lex)
        {
            lexicon = lex ?? new Lexicon(ds);
            mIntComparer = new SimpleIntComparer();
            patternMatcher = new PatternMatcher();
            mLock = new otThreadMutex();
            bitArrayIndices = null;
            bValues = null;
            compressedOccurrences = null;

            Read(ds);
        }

        public virtual Lexicon getLexicon()
        {
            return lexicon;
        }

        /// <summary>
        /// Decodes and concatenates the occurrences of each distinct non-negative ID in two passes:
        /// the first sums the lexicon counts to size the result and the second fills it. Duplicates
        /// are skipped only when adjacent, which sortWordIDs ensures. Without sortOccurrences the
        /// output stays grouped per word in the order the IDs are read.
        /// </summary>
        public virtual IArray<int> CreateOccurrencesOfDictionaryWordIDs(IArray<int> dictionaryWordIDs, bool sortWordIDs, bool sortOccurrences)
        {
            int numWordIDs = dictionaryWordIDs.Length();
            int[] wordIDArray = dictionaryWordIDs.RawData();

            if (sortWordIDs)
            {
                otArrayUtilities.Sort(dictionaryWordIDs, mIntComparer);
            }

            int nOccurrences = 0;
            for (int i = 0; i < numWordIDs; i++)
            {
                int dictID = wordIDArray[i];
                // Must match the test in the fill loop, or j would overrun or underfill the array
                // sized from this count.
                if (dictID >= 0 && (i <= 0 || dictID != wordIDArray[i - 1]))//don't count duplicates
                {
                    nOccurrences += lexicon.getNumOccurrences(dictID);
                }
            }

            IArray<int> resOccurrences = otObjectFactory.CreateArray<int>(nOccurrences);

            int[] occurrencesArray = resOccurrences.RawData();

            int j = 0;
            for (int i = 0; i < numWordIDs; i++)
            {
                int dictID = wordIDArray[i];
                if (dictID >= 0 && (i <= 0 || dictID != wordIDArray[i - 1]))//don't count duplicates
                {
                    int nOccurrencesToRetrieve = lexicon.getNumOccurrences(dictID);

                    //decompress bitarray containing this word
                    //compute necessary offsets
                    lock (mLock)
                    {
                        // Seeking, setting the parameter and the sequential reads all stay inside
                        // the lock, because a thread seeking in between would corrupt both
                        // decodes.
                        compressedOccurrences.setCurrentBitsetIndexRelativeToOffset(bitArrayIndices.GetAt(dictID));
                        compressedOccurrences.setB(bValues.GetAt(dictID));
                        // Gaps are decoded relative to -1, so gaps 3,2,5 yield occurrences 2,4,9.
                        int curOccurrence = -1;
                        for (int k = 0; k < nOccurrencesToRetrieve; k++)
                        {
                            //note: this is convertingbits to integers with previous integer being sent as the index;
                            occurrencesArray[j + k] = curOccurrence = compressedOccurrences.readNextBits() + curOccurrence;
                        }
                    }
                    j += nOccurrencesToRetrieve;
                }
            }

            if (sortOccurrences)
            {
                otArrayUtilities.Sort(resOccurrences, mIntComparer);
            }

            return resOccurrences;
        }

        /// <summary>
        /// Normalizes wildcards. '*?' becomes '?*' and runs of stars collapse, so any adjacent run
        /// seen later is '?'s optionally ending in one '*'. For CONVERTED_BIBLE_DATABASE it also
        /// adds marker text by position, treating characters above 255 as double-byte. A word
        /// starting with a single-byte non-wildcard, or '?' followed by one, gets "*[" in front.
        /// Otherwise a double-byte final character, or a final '?' after one, gets "]*" appended. A
        /// one-character word gets "*[" appended if single-byte and not a star, or "]*" if
        /// double-byte.
        /// </summary>
        private static string modifySearchWordToConformToStandards(string word, int searchDatabaseType)
        {
            otMutableString promotedToStar = otMutableString.CreateMutableString(word);

            //get rid of q*? to convert it to q?*.  This is because its meaning as q?* isn't changable to q* and q? separately (with no boolean operator), and so we make it consistent.
            while (promotedToStar.Replace("*?", "?*", false)) ;

            // if there are multiple stars in a row, get rid of extra ones so that they match the right amount of characters
            while (promotedToStar.Replace("**", "*", false)) ;

            // fix wildcard
            if (searchDatabaseType == (int)SearchManager.DatabaseType.CONVERTED_BIBLE_DATABASE)
            {
                string star = "*[";
                string star2 = "]*";
                if (promotedToStar.Length() >= 2)
                {
                    bool starApplied = false;
                    if (promotedToStar.CharAt(0) <= 255)//not double-byte character (>255)
                    {
                        // For example "?a" becomes "*[?a", while "??" and "?*" are left alone.
                        if (promotedToStar.CharAt(0) == '?' && promotedToStar.CharAt(1) <= 255 && promotedToStar.CharAt(1) != '?' && promotedToStar.CharAt(1) != '*')
                        {
                            starApplied = true;
                            promotedToStar.Prepend(star);
                        }
                        else if (promotedToStar.CharAt(0) != '?' && promotedToStar.CharAt(0) != '*')//we know it's not a letter from the above
                        {
                            starApplied = true;
                            promotedToStar.Prepend(star);
                        }
                    }
                    if (!starApplied && promotedToStar.CharAt(promotedToStar.Length() - 1) > 255)
                    {
                        promotedToStar.Append(star2);
                    }
                    else if (!starApplied && promotedToStar.CharAt(promotedToStar.Length() - 1) == '?' && promotedToStar.CharAt(promotedToStar.Length() - 2) > 255)
                    {
                        promotedToStar.Append(star2);
                    }

                }
                else if (promotedToStar.Length() == 1)
                {
                    if (promotedToStar.CharAt(0) <= 255 && promotedToStar.CharAt(0) != '*')//not double-byte character (>255)
                    {
                        promotedToStar.Append(star);
                    }
                    else if (promotedToStar.CharAt(0) > 255)
                    {
                        promotedToStar.Append(star2);
                    }
                }
            }

            return promotedToStar.ToPlatformString();
        }

        /// <summary>
        /// Records wildcard positions in ascending order and stops after 100. The adjacency tests
        /// in the word-ID helpers depend on that order.
        /// </summary>
        private static IArrayList<int> BuildWildcardIndices(string modifiedWord)
        {
            int numWildcards = 0;
            int wordLen = modifiedWord.Length;
            const int WILDCARD_LIMIT = 100;
            IArrayList<int> wildcardIndices = otObjectFactory.CreateList<int>();

            for (int i = 0; i < wordLen && numWildcards < WILDCARD_LIMIT; i++)
            {
                char c = modifiedWord[i];
                if (c == '*' || c == '?')
                {
                    numWildcards++;
                    wildcardIndices.Append(i);
                }
            }
            return wildcardIndices;
        }

        /// <summary>
        /// The wildcard count picks the lookup: none means an exact lexicon match, and one wildcard
        /// or one adjacent run means a single sequence lookup. Scattered wildcards fall back to
        /// PatternMatchWordIds. A null from either path is passed on.
        /// </summary>
        public virtual IArray<int> CreateWordIDs(otString word, int searchDatabaseType)
        {
            string modifiedWord = modifySearchWordToConformToStandards(word.ToPlatformString(), searchDatabaseType);
            IArrayList<int> wildcardIndices = BuildWildcardIndices(modifiedWord);

            switch (wildcardIndices.Length())
            {
                case 0:
                    return ZeroWildcardWordIds(modifiedWord);
                case 1:
                    return OneWildcardWordIds(modifiedWord, wildcardIndices.GetAt(0));
                case 2:
                    return TwoWildcardWordIds(modifiedWord, wildcardIndices);
                default:
                    return ManyWildcardWordIds(modifiedWord, wildcardIndices);
            }
        }

        private IArray<int> ZeroWildcardWordIds(string modifiedWord)
        {
            return lexicon.CreateDictionaryWordIndicesForSequence(modifiedWord, false, false, false, 0, 0);//request exact match (in case there's more than one) in the range [0,0]
        }

        /// <summary>
        /// The literal text is passed rotated so the wildcard falls at its ends. A leading or
        /// trailing wildcard is dropped and one flag cleared. A middle wildcard yields the tail,
        /// '$', then the head, so "ab*cd" becomes "cd$ab". A '?' also fixes the word length to the
        /// pattern's length, as "a?c" requires length 3, while a '*' leaves the length open.
        /// </summary>
        private IArray<int> OneWildcardWordIds(string modifiedWord, int wildcardIndex)
        {
            otMutableString sequenceToMatch = otMutableString.CreateMutableString(modifiedWord);
            int wordLen = modifiedWord.Length;
            bool sequenceIsInitial = true;
            bool sequenceIsEnd = true;

            //getting rid of wildcard character
            if (wildcardIndex == 0)
            {
                sequenceToMatch.SetToSubstring(1, sequenceToMatch.Length() - 1);
                sequenceIsEnd = false;
            }
            else if (wildcardIndex == wordLen - 1)
            {
                sequenceToMatch.SetToSubstring(0, sequenceToMatch.Length() - 1);
                sequenceIsInitial = false;
            }
            else
            {
                sequenceToMatch.SetToSubstring(wildcardIndex + 1, wordLen - (wildcardIndex + 1));
                sequenceToMatch.Append('$');
                sequenceToMatch.Append(modifiedWord, 0, wildcardIndex);
            }

            string withoutWildCard = sequenceToMatch.ToPlatformString();
            sequenceToMatch = null;

            bool useCharSeqLenRange = modifiedWord[wildcardIndex] == '?';
            int numQuestionMarks = useCharSeqLenRange ? wordLen : 0;

            return lexicon.CreateDictionaryWordIndicesForSequence(withoutWildCard, sequenceIsInitial, sequenceIsEnd, useCharSeqLenRange, numQuestionMarks, numQuestionMarks);
        }

        /// <summary>
        /// Treats "*x*" as a plain sequence lookup with both flags set, and an adjacent pair like
        /// the single-wildcard case with two characters stripped. Any other two-wildcard layout
        /// goes to pattern matching.
        /// </summary>
        private IArray<int> TwoWildcardWordIds(string modifiedWord, IArrayList<int> wildcardIndices)
        {
            int wordLen = modifiedWord.Length;

            if (wildcardIndices.GetAt(0) == 0 && wildcardIndices.GetAt(1) == wordLen - 1 && modifiedWord[wildcardIndices.GetAt(0)] == '*' && modifiedWord[wildcardIndices.GetAt(1)] == '*')
            {
                otMutableString withoutWildCards = otMutableString.CreateMutableString(modifiedWord);
                withoutWildCards.SetToSubstring(1, wordLen - 2);
                string withoutWildCards2 = withoutWildCards.ToPlatformString();
                return lexicon.CreateDictionaryWordIndicesForSequence(withoutWildCards2, true, true, false, 0, 0);
            }
            else if (wildcardIndices.GetAt(1) == wildcardIndices.GetAt(0) + 1)
            {
                otMutableString sequenceToMatch = otMutableString.CreateMutableString(modifiedWord);
                bool sequenceIsInitial = true;
                bool sequenceIsEnd = true;
                int range_min;
                int range_max;

                // After normalization an adjacent pair is "??" or "?*". The first needs words of
                // exactly the pattern's length; the second allows one shorter or more, so "ab?*"
                // (length 4) allows 3 and up.
                if (modifiedWord[wildcardIndices.GetAt(1)] == '?')
                {
                    range_min = wordLen;
                    range_max = wordLen;
                }
                else
                {
                    range_min = wordLen - 1;
                    range_max = int.MaxValue;
                }

                //getting rid of wildcard character
                if (wildcardIndices.GetAt(0) == 0)
                {
                    sequenceToMatch.SetToSubstring(2, sequenceToMatch.Length() - 2);
                    sequenceIsEnd = false;
                }
                else if (wildcardIndices.GetAt(0) == wordLen - 2)
                {
                    sequenceToMatch.SetToSubstring(0, sequenceToMatch.Length() - 2);
                    sequenceIsInitial = false;
                }
                else
                {
                    sequenceToMatch.SetToSubstring(wildcardIndices.GetAt(0) + 2, wordLen - (wildcardIndices.GetAt(0) + 2));
                    sequenceToMatch.Append('$');
                    sequenceToMatch.Append(modifiedWord, 0, wildcardIndices.GetAt(0));
                }

                string withoutWildCard = sequenceToMatch.ToPlatformString();
                sequenceToMatch = null;

                return lexicon.CreateDictionaryWordIndicesForSequence(withoutWildCard, sequenceIsInitial, sequenceIsEnd, true, range_min, range_max);
            }
            else
            {
                return PatternMatchWordIds(modifiedWord, wildcardIndices);
            }
        }

        /// <summary>
        /// One unbroken run is handled like the adjacent-pair case with numWildcards characters
        /// stripped. Any gap between wildcards sends the whole word to pattern matching.
        /// </summary>
        private IArray<int> ManyWildcardWordIds(string modifiedWord, IArrayList<int> wildcardIndices)
        {
            int numWildcards = wildcardIndices.Length();

            for (int i = 1; i < numWildcards; i++)
            {
                if (wildcardIndices.GetAt(i) != wildcardIndices.GetAt(i - 1) + 1)//wildcards not adjacent
                {
                    return PatternMatchWordIds(modifiedWord, wildcardIndices);
                }
            }


            //modifiedWord is a sequence of wildcard characters, practically a char sequence length range search
            int wordLen = modifiedWord.Length;

            otMutableString sequenceToMatch = otMutableString.CreateMutableString(modifiedWord);
            bool sequenceIsInitial = true;
            bool sequenceIsEnd = true;
            int range_min;
            int range_max;

            // Normalization moves any '*' to the end of the run, so the last wildcard decides the
            // range: all '?' fixes the length at wordLen, as "a???" needs length 4.
            if (modifiedWord[wildcardIndices.GetAt(numWildcards - 1)] == '?')
            {
                range_min = wordLen;
                range_max = wordLen;
            }
            else  // last char is '*'
            {
                range_min = wordLen - 1;
                range_max = int.MaxValue;
            }

            //getting rid of wildcard character
            if (wildcardIndices.GetAt(0) == 0)
            {
                sequenceToMatch.SetToSubstring(numWildcards, sequenceToMatch.Length() - numWildcards);
                sequenceIsEnd = false;
            }
            else if (wildcardIndices.GetAt(0) == wordLen - numWildcards)
            {
                sequenceToMatch.SetToSubstring(0, sequenceToMatch.Length() - numWildcards);
                sequenceIsInitial = false;
            }
            else
            {
                sequenceToMatch.SetToSubstring(wildcardIndices.GetAt(0) + numWildcards, wordLen - (wildcardIndices.GetAt(0) + numWildcards));
                sequenceToMatch.Append('$');
                sequenceToMatch.Append(modifiedWord, 0, wildcardIndices.GetAt(0));
            }

            string withoutWildCard = sequenceToMatch.ToPlatformString();
            sequenceToMatch = null;

            return lexicon.CreateDictionaryWordIndicesForSequence(withoutWildCard, sequenceIsInitial, sequenceIsEnd, true, range_min, range_max);
        }

        /// <summary>
        /// Narrows candidates by the literal pieces of the pattern, then checks each one with
        /// PatternMatcher. The pieces are the text between neighbouring wildcards. When the word
        /// does not both start and end with a wildcard, the tail, '$' and head are added, joined as
        /// in the single-wildcard case, so "a*b*c" adds "c$a". A null lookup for any piece ends the
        /// search with null.
        /// </summary>
        private IArray<int> PatternMatchWordIds(string modifiedWord, IArrayList<int> wildcardIndices)
        {
            int numWildcards = wildcardIndices.Length();
            int wordLen = modifiedWord.Length;
            IArrayList<string> sortedSequencesToMatch = otObjectFactory.CreateList<string>();
            IArray<int> leastAmbiguousCharcterSequences = null;

            otString ofWord = otString.CreateString(modifiedWord);
            for (int i = 1; i < numWildcards; i++)
            {
                int curBeginIdx = wildcardIndices.GetAt(i - 1) + 1;
                int curEndIdx = wildcardIndices.GetAt(i);
                otString nonWildcardSubsequence = ofWord.CreateSubstring(curBeginIdx, curEndIdx);
                sortedSequencesToMatch.Append(nonWildcardSubsequence.ToPlatformString());
                nonWildcardSubsequence = null;
            }

            if (wildcardIndices.GetAt(0) != 0 || wildcardIndices.GetAt(numWildcards - 1) != wordLen - 1)
            {//we missed parts of the target, 
                otMutableString numWildsWildExprnToRunThrough = otMutableString.CreateMutableString(wordLen);

                if (wildcardIndices.GetAt(numWildcards - 1) != wordLen - 1)
                {
                    numWildsWildExprnToRunThrough.Append(modifiedWord, wildcardIndices.GetAt(numWildcards - 1) + 1, wordLen - (wildcardIndices.GetAt(numWildcards - 1) + 1));
                }

                numWildsWildExprnToRunThrough.Append('$');

                if (wildcardIndices.GetAt(0) != 0)
                {
                    numWildsWildExprnToRunThrough.Append(modifiedWord, 0, wildcardIndices.GetAt(0));
                }

                sortedSequencesToMatch.Append(numWildsWildExprnToRunThrough.ToPlatformString());
                numWildsWildExprnToRunThrough = null;
            }

            leastAmbiguousCharcterSequences = null;


            //navigate the range wise calls for each char sequence to get the IDs and find the minimally ambiguous one
            for (int i=sortedSequencesToMatch.Length(),j=0;j<i;j++)
            {
                IArray<int> withVaryingLengthAndQuestionMarks = lexicon.CreateDictionaryWordIndicesForSequence(sortedSequencesToMatch.GetAt(j), true, true, false, 0, 0);
                if (withVaryingLengthAndQuestionMarks == null)
                {
                    leastAmbiguousCharcterSequences = null;
                    break;//no match for one char sequence means no match for the whole pattern
                }

                // Only the shortest ID list is kept, so the PatternMatcher loop below runs as few
                // times as the lookups allow.
                if (leastAmbiguousCharcterSequences == null || withVaryingLengthAndQuestionMarks.Length() < leastAmbiguousCharcterSequences.Length())
                {
                    leastAmbiguousCharcterSequences = null;
                    leastAmbiguousCharcterSequences = withVaryingLengthAndQuestionMarks;
                }
            }
            sortedSequencesToMatch = null;


            if (leastAmbiguousCharcterSequences == null)
            {
                return null;
            }
            else
            {

                IArrayList<int> res = otObjectFactory.CreateList<int>();
                for (int j = 0; j < leastAmbiguousCharcterSequences.Length(); j++)
                {
                    int res_i = leastAmbiguousCharcterSequences.GetAt(j);
                    string mightMatch = lexicon.getDictionaryWord(res_i);
                    // The full pattern decides; the piece lookups only supply candidates.
                    if (patternMatcher.matches(mightMatch, modifiedWord))
                    {
                        res.Append(res_i);
                    }
                }
                leastAmbiguousCharcterSequences = null;

                IArray<int> toReturn2 = res.CreateArray();
                res = null;

                return toReturn2;
            }
        }


        /// <summary>
        /// Returns null when no word IDs are found. IDs are sorted so adjacent duplicates are
        /// dropped, and sortByLocation decides whether occurrences end in one sorted order or stay
        /// grouped per word.
        /// </summary>
        public virtual IArray<int> CreateOccurrences(otString word, int searchDatabaseType, bool sortByLocation)
        {
            IArray<int> res = CreateWordIDs(word, searchDatabaseType);
            IArray<int> res2 = res == null ? null : CreateOccurrencesOfDictionaryWordIDs(res, true, sortByLocation);
            res = null;
            return res2;
        }

        /// <summary>
        /// Reads the index sections in file order, with counts as big-endian 32-bit integers. The
        /// order is: the offset table's Golomb parameter and byte length, its bytes, the per-count
        /// parameter table, the fixed-width parameter stream, then the compressed occurrences.
        /// These reads define the file layout, so their order cannot change on its own.
        /// </summary>
        private void Read(otFile ds)
        {
            if (lexicon == null)
            {
                return;
            }
            int numEntriesInLexicon = lexicon.getNumEntriesInLexicon();

            bitArrayIndices = otObjectFactory.CreateArray<int>(numEntriesInLexicon);
            bValues = otObjectFactory.CreateArray<int>(numEntriesInLexicon);


            byte[] int_buf = new byte[4];

            // Parameter for the offset-table gaps only; each word's occurrence gaps use its own
            // value from bValues.
            int b = otByteParser.readIntBigEndian(ds, int_buf, 0);
            int numBytesForBits = otByteParser.readIntBigEndian(ds, int_buf, 0);


            IArray<byte> bitsetBytes = otObjectFactory.CreateArray<byte>(numBytesForBits);
            ds.Read(bitsetBytes.RawData(), numBytesForBits);

            //make handler for meta data about the bitset and create it
            Golomb arithmeticEncoder = new Golomb();
            arithmeticEncoder.setBytesForBits(bitsetBytes, numBytesForBits);
            arithmeticEncoder.setB(b);


            //find index into encoded bitarray for each word in the lexicon (bitArrayIndices index corresponds to lexicon idx)
            int[] bitarrayIndices = bitArrayIndices.RawData();
            // Offsets are cumulative gaps starting from -1, so decoded gaps 1,40,25 give offsets
            // 0,40,65.
            int readBytes = -1;
            for (int dictWordID = 0; dictWordID < numEntriesInLexicon; dictWordID++)
            {
                readBytes = bitarrayIndices[dictWordID] = arithmeticEncoder.readNextBits() + readBytes;
            }

            //negate memory mapped array effect
            IArray<int> doneWithMemMap = bitArrayIndices;
            bitArrayIndices = otObjectFactory.CreateMemoryMappedArray<int>(doneWithMemMap);
            doneWithMemMap = null;

            //clear up some memory
            arithmeticEncoder = null;

            // Words with 1 up to this many occurrences take their parameter from this table by
            // count.
            int maxAcceptedSizeForTwoByteUnpack = otByteParser.readIntBigEndian(ds, int_buf, 0);
            int[] twoByteUnpackValues = new int[maxAcceptedSizeForTwoByteUnpack];
            for (int i = 0; i < maxAcceptedSizeForTwoByteUnpack; i++)
            {
                twoByteUnpackValues[i] = otByteParser.readIntBigEndian(ds, int_buf, 0);
            }

            int numSingleByteEntries = otByteParser.readIntBigEndian(ds, int_buf, 0);

            int numBytesForSmallNumBits = otByteParser.readIntBigEndian(ds, int_buf, 0);

            FixedBitWidthCompressor convertSmallNum = FixedBitWidthCompressor.CreateFixedBitWidthCompressor(ds, numBytesForSmallNumBits, numSingleByteEntries);


            IArray<int> bvaluestoconvert;
            // find whether we have 2 or 1 bytes encodings and decompress one by one, adding the ability to stick these values into an Array instead
            for (int dictWordID = 0; dictWordID < numEntriesInLexicon; dictWordID++)
            {
                int numOccurrences = lexicon.getNumOccurrences(dictWordID);
                // Values are consumed in ID order, so the fixed-width stream holds one value for
                // each word outside 1..max, zero occurrences included. With max 8, a word with 3
                // occurrences uses twoByteUnpackValues[2].
                int B = numOccurrences <= maxAcceptedSizeForTwoByteUnpack && numOccurrences > 0 ? twoByteUnpackValues[numOccurrences - 1] : convertSmallNum.readNextBits();
                bValues.SetAt(dictWordID, B);
            }

            {
                //negate memory mapped array effect
                bvaluestoconvert = bValues;
                bValues = otObjectFactory.CreateMemoryMappedArray<int>(bvaluestoconvert);
                bvaluestoconvert = null;
            }

            int sizeOfCompressedBytes = otByteParser.readIntBigEndian(ds, int_buf, 0);
            // Final section, the data that bitArrayIndices' offsets point into.
            compressedOccurrences = Golomb.CreateGolomb(ds, sizeOfCompressedBytes);


            convertSmallNum = null;
            twoByteUnpackValues = null;
            int_buf = null;
        }

        /// <summary>
        /// Ordinal comparison by UTF-16 code unit values, independent of culture.
        /// </summary>
        public static int CompareWords(string left, string right)
        {
            return string.CompareOrdinal(left, right);
        }
    }

}
