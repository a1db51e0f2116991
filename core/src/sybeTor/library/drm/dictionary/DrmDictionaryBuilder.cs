/*
 * Builds a DRM word dictionary and serializes it into one byte block for an OTD file. AddWord
 * gives each distinct string an integer id, records the mapping both ways, and packs the word into
 * the last dictionary array. It also appends the word's starting offset to the current jump table,
 * opening a new array or table when size limits are reached. BuildDataForOTDFile then lays out, in
 * order, a table header, the main header with per-dictionary slots and the first jump table, any
 * further jump tables, and the concatenated word data. A mutable offset threads through those
 * steps so each header records absolute file offsets of what follows.
 */
using System;
using System.Collections.Generic;
using System.Text;

using core.talleVia.file;
using core.talleVia.util;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.evdaTix.docBuilder;

namespace core.sybeTor.library.drm.dictionary

{

    internal class DRMDictionaryBuilder: otObject {

        protected BuildMessageLog mMsgLog;
        protected int MaxNumberDictionaries_BeforeDynamic;
        protected int MaxNumberDictionaries_Allocated;
        protected int DictionaryHeaderArray_SIZE;
        protected int DictionaryHeader_MaxNumberJumpTableEntriesPerRecord;

        /// <summary>
        /// Stays false until word id 58990 is issued; after that, AddWord hands out ids from
        /// 0x70000001 upward.
        /// </summary>
        protected bool bUseFourByteWordIds;

        protected DRMDictionaryHeader mHeader;
        protected otDictionary mWords;
        protected otDictionary mWordIds;
        /// <summary>
        /// mDictionaries and mJumpTable grow as AddWord runs, and the last element of each is the
        /// one being filled; entry k of a jump table is the offset inside its dictionary where a
        /// word starts.
        /// </summary>
        protected otMutableArray<DRMDictionaryArray> mDictionaries;     //DRMDictionary
        protected otMutableArray<otMutableArray<otInt32>> mJumpTable;
        protected int mCurrentWordId;
        private ushort[][] mDictionaryJumpTableArray = new ushort[20][];

        public DRMDictionaryBuilder(BuildMessageLog msgLog) {
            MaxNumberDictionaries_BeforeDynamic = 20;
            MaxNumberDictionaries_Allocated = MaxNumberDictionaries_BeforeDynamic * 6;

            DictionaryHeaderArray_SIZE = 16 * MaxNumberDictionaries_Allocated;
            // With 20 base dictionaries, 120 allocated and a 1920-byte header array, this comes to
            // 30000 - (404 + 1920 + 16) / 2 = 30000 - 1170 = 28830 entries per jump table.
            DictionaryHeader_MaxNumberJumpTableEntriesPerRecord =
                                30000 - (404 + DictionaryHeaderArray_SIZE
                                            + 16/*sizeof DictionaryHeaderInfo*/) / 2;

            mWords = new otDictionary();
            mWordIds = new otDictionary();

            mDictionaries = new otMutableArray<DRMDictionaryArray>();
            // The builder starts with one empty dictionary array and one empty jump table, so
            // AddWord can take the last of each without a length check.
            NextDictionary();

            mJumpTable = new otMutableArray<otMutableArray<otInt32>>();
            otMutableArray<otInt32> newJumpTable = new otMutableArray<otInt32>();
            mJumpTable.Append(newJumpTable);
            newJumpTable = null;

            mMsgLog = msgLog;
            bUseFourByteWordIds = false;
            mHeader = new DRMDictionaryHeader();
            mCurrentWordId = 0;
        }


        protected virtual DRMDictionaryArray NextDictionary()
        {
            // Throws once 119 arrays exist (119 + 1 >= 120), so no more than 119 dictionary arrays
            // are ever created.
            if (mDictionaries.Length() + 1 >= MaxNumberDictionaries_Allocated)
            {
                throw new talleVia.exception.otException("Too many dictionaries. MaxNumberDictionaries too small -- TODO: add support for dictionary sections");
            }

            DRMDictionaryArray dict = new DRMDictionaryArray();
            mDictionaries.Append(dict);
            return dict;
        }


        public virtual otString GetWordFromId(int wordId)
        {
            // The key is built as an otInt64, the same key type AddWord stores ids under in
            // mWordIds.
            return mWordIds.GetValueForKey(otInt64.Int64WithValue(wordId)) as otString;
        }


        public virtual int AddWord(String word)
        {
            int nextWordId = 0;

            // A word already seen returns its earlier id, so repeated calls add no duplicate
            // entries or jump offsets.
            otInt32 oiNextWordId = mWords.GetValueForKey(word) as otInt32;
            if (oiNextWordId != null)
            {
                return (oiNextWordId.GetValue());
            }

            // Ids run 0, 1, 2 and so on until the four-byte switch further down moves the counter.
            nextWordId = mCurrentWordId++;
            int wordLength = word.Length;

            mWords.SetValueForKey(word, otInt32.otInt32WithInt32(nextWordId));
            mWordIds.SetValueForKey(otInt64.Int64WithValue(nextWordId), otString.StringWithWChars(word));


            // Determine if we need a new dictionary to put this word in.
            DRMDictionaryArray pWorkingDictionary = mDictionaries.GetAt(mDictionaries.Length() - 1);
            // kDictionaryHeader_MaxJumpsPerRecord = 30000
            if (pWorkingDictionary.TotalWordLength() + wordLength + 1 >= 30000)
            {
                // Capacity is counted in TotalWordLength units plus one per word. For example, a
                // dictionary at 29990 units cannot take a 9-character word (29990 + 9 + 1 =
                // 30000), so the word goes to a new array.
                pWorkingDictionary = NextDictionary();
            }

            // Get on the right jump table
            otMutableArray<otInt32> pJumpTable = mJumpTable.GetAt(mJumpTable.Length() - 1);
            otInt32 oiOffset;

            // A jump table holding 28830 entries forces a new table; this path refuses to add one
            // once 19 tables exist.
            if (pJumpTable.Length() >= DictionaryHeader_MaxNumberJumpTableEntriesPerRecord)
            {
                // Need another Dictionary Array and another Jump Table, if we have room
                if (mJumpTable.Length() + 1 >= 20)  // kMaxNumberDictionaries_BeforeDynamic = 20
                {
                    mMsgLog.AddErrorMsg("The dictionary jump table is too big. 8 is the limit right now!", 0, null);
                    // The problem goes to the message log instead of throwing, and the caller
                    // receives 0.
                    return 0;
                }


                otMutableArray<otInt32> newJumpTable = new otMutableArray<otInt32>();
                mJumpTable.Append(newJumpTable);
                pJumpTable = newJumpTable;

                // make sure you're in a new dictionary
                if (pWorkingDictionary.TotalWordLength() > 0)
                {
                    // Offsets in a new jump table must start at 0, so it needs a fresh dictionary;
                    // an empty working dictionary is reused so no empty array is left behind.
                    pWorkingDictionary = NextDictionary();
                }
            }

            // Jump Table offset
            oiOffset = new otInt32(pWorkingDictionary.TotalWordLength());
            // The recorded offset is the dictionary's length before this word is added, i.e. where
            // the word starts; the first word of a dictionary gets 0.
            pJumpTable.Append(oiOffset);
            oiOffset = null;

            // The dictionary remembers which jump table is in effect, and BuildHeader later writes
            // that index into the dictionary's slot.
            pWorkingDictionary.AddWord(nextWordId, word, mJumpTable.Length() - 1);


            if (bUseFourByteWordIds == false)
            {
                // Once id 58990 has been issued, later ids get their own jump table and
                // dictionary, so two-byte and four-byte ids never share an array; the flag makes
                // this happen only once.
                if (nextWordId >= 58990)    // more than 2 byte id
                {
                    bUseFourByteWordIds = true;
                    // make a new starting 4-byte WordId jump table
                    otMutableArray<otInt32> newJumpTable = new otMutableArray<otInt32>();
                    mJumpTable.Append(newJumpTable);
                    newJumpTable = null;

                    NextDictionary();

                    mCurrentWordId = 0x70000000;
                    // The increment makes the next issued id 0x70000001 rather than 0x70000000.
                    mCurrentWordId++;
                }
            }


            return (nextWordId);
        }


        public virtual otByteArray BuildDataForOTDFile(int fromFileOffset)
        {
            int totalSize = 0;
            // outFileOffset is a mutable box shared by the builders below. BuildOTDHeaderData
            // advances it past both headers and the extra jump tables, and BuildHeader reads that
            // value as the offset of the first dictionary's word data, so these calls must stay in
            // this order.
            otInt32 outFileOffset = otInt32.otInt32WithInt32(fromFileOffset);

            // global header
            otByteArray OTD_header = BuildOTDHeaderData(outFileOffset);
            totalSize += OTD_header.Size();

            // main DRM dictionary header
            otByteArray DRM_header = BuildHeader(outFileOffset);
            totalSize += DRM_header.Size();

            // additional jump tables if needed
            otByteArray jumpTable = BuildAdditionalJumpTables();
            // A null result means only the first jump table exists, and that table is already
            // inside the main header.
            totalSize += (jumpTable != null ? jumpTable.Size() : 0);

            // the dictionary itself
            otByteArray dictionary = BuildDictionary();
            totalSize += dictionary.Size();

            // Compose and return result
            byte[] buf = new byte[totalSize];
            int destIndex = 0;

            // Parts are copied back to back in the same order their sizes were summed, which
            // matches the offsets the headers recorded.
            Array.Copy(OTD_header.GetBytes(),       0, buf, destIndex, OTD_header.Size());
            destIndex += OTD_header.Size();

            Array.Copy(DRM_header.GetBytes(),       0, buf, destIndex, DRM_header.Size());
            destIndex += DRM_header.Size();

            if (jumpTable != null)
            {
                Array.Copy(jumpTable.GetBytes(),    0, buf, destIndex, jumpTable.Size());
                destIndex += jumpTable.Size();
            }

            Array.Copy(dictionary.GetBytes(),       0, buf, destIndex, dictionary.Size());
            destIndex += dictionary.Size();

            return new otByteArray(buf, totalSize, true);
        }

        /// <summary>
        /// Adds 404 bytes for version, dictionary count and 200 spare shorts, 24 bytes per
        /// dictionary slot (at least 20 slots), and 2 bytes per first-jump-table entry. For
        /// example, 3 dictionaries and a 100-entry table give 404 + 480 + 200 = 1084; the largest
        /// case, 119 slots and 28830 entries, gives 404 + 2856 + 57660 = 60920, within ushort
        /// range.
        /// </summary>
        public virtual ushort GetDictHeaderAndFirstJumpTableSize()
        {
            // What's the largest count of dictionary sections we've encountered?
            // Multiply by fixed DRM section header size.
            int numSections = MaxNumberDictionaries_BeforeDynamic;
            if (mDictionaries.Length() > MaxNumberDictionaries_BeforeDynamic)
                numSections = mDictionaries.Length();
            int numDictHeaderBytes = 24 * numSections; // size of one dict header

            return (ushort)(2 * 202   // 'version' & 'spares'
                            + numDictHeaderBytes    // numDictionaries has been accounted for (2 more bytes)
                            + (mJumpTable.GetAt(0).Length() * 2));
        }



        /// <summary>
        /// Writes five shorts (version, table length twice, main header size, jump table count),
        /// then a 4-byte absolute offset and a 2-byte size for each extra jump table. With one jump
        /// table this is 10 bytes at version 1; with three it is 10 + 2 * 6 = 22 bytes at version
        /// 2.
        /// </summary>
        public virtual otByteArray BuildOTDHeaderData(otInt32 outFileOffset)
        {
            int nJumpTables = mJumpTable.Length();

            int mainHeaderSize = GetDictHeaderAndFirstJumpTableSize();

            int runningOffset = mainHeaderSize + outFileOffset.GetValue();
            int version = 1;
            int tableLen = 10 + (nJumpTables - 1) * 4;

            if (nJumpTables > 1)
            {
                version = 2;
                tableLen = 10 + (nJumpTables - 1) * 6;
            }

            // runningOffset now points just past this table and the main header, where
            // BuildDataForOTDFile places the extra jump tables. For example, starting offset 0, a
            // 1084-byte main header and a 10-byte table give 1094.
            runningOffset += tableLen;

            byte[] tableHeader = new byte[tableLen];
            otByteBuilder builder = new otByteBuilder();
            builder.Initialize(tableHeader);
            builder.PutNextInt16_Arm(version);
            builder.PutNextInt16_Arm(tableLen);
            builder.PutNextInt16_Arm(tableLen);
            builder.PutNextInt16_Arm(mainHeaderSize);
            builder.PutNextInt16_Arm(nJumpTables);
            for (int s = 1; s < nJumpTables; s++)
            {
                otMutableArray<otInt32> jumpTable = mJumpTable.GetAt(s);

                int sectionSize = jumpTable.Length() * 2;

                builder.PutNextInt32_Arm(runningOffset);
                builder.PutNextInt16_Arm(sectionSize);

                runningOffset += sectionSize;
            }
            builder = null;

            otByteArray result = new otByteArray(tableHeader, tableLen, true);
            
            // On return, outFileOffset points at the start of the word data for BuildHeader to
            // use.
            outFileOffset.SetValue(runningOffset);

            return result;
        }

        /// <summary>
        /// Fills exactly GetDictHeaderAndFirstJumpTableSize bytes, so the slot count and
        /// first-table length used here must match that method.
        /// </summary>
        public virtual otByteArray BuildHeader(otInt32 outFileOffset)
        {
            int currentOffset = outFileOffset.GetValue();
            int headerSize = GetDictHeaderAndFirstJumpTableSize();

            byte[] buf = new byte[headerSize];
            otByteBuilder builder = new otByteBuilder();
            builder.Initialize(buf);

            builder.PutNextInt16_Arm(mHeader.version);
            // The live count of dictionary arrays is written here, not mHeader.numDictionaries.
            builder.PutNextInt16_Arm(mDictionaries.Length());

            for (int s = 0; s < 200; s++)
            {
                builder.PutNextInt16_Arm(mHeader.spares[s]);

            }

            int numDictHeaderSlots = MaxNumberDictionaries_BeforeDynamic;
            if (mDictionaries.Length() > MaxNumberDictionaries_BeforeDynamic)
                numDictHeaderSlots = mDictionaries.Length();

            for (int s = 0; s < numDictHeaderSlots; s++)
            {
                // Slots beyond the real dictionaries, up to the minimum of 20, stay as 24 zero
                // bytes from the fresh buffer.
                if(s >= mDictionaries.Length()) {
                    // skip past the dictionary header info that we won't write here
                    builder.SkipByte(16 + 8);                   // size of one dict header
                    continue;
                }

                DRMDictionaryArray dictionaryArray = mDictionaries.GetAt(s);

                // Each slot holds six 32-bit values: first and last word id, 1-based record
                // number, jump table index, absolute offset of the word data, and its length in
                // bytes (two per TotalWordLength unit).
                builder.PutNextInt32_Arm(dictionaryArray.FirstWordId());
                builder.PutNextInt32_Arm(dictionaryArray.LastWordId());
                builder.PutNextInt32_Arm(1 + s);
                builder.PutNextInt32_Arm(dictionaryArray.JumpTableIndex());
                builder.PutNextInt32_Arm(currentOffset);
                int dictionaryLen = dictionaryArray.TotalWordLength() * 2;
                builder.PutNextInt32_Arm(dictionaryLen);
                // Offsets accumulate in array order, the same order BuildDictionary writes the
                // word data, so each slot points at its own block.
                currentOffset += dictionaryLen;
            }

            // add the first jump table
            
            otArray<otInt32> jumpTable = mJumpTable.GetAt(0);
            {
                for (int j = 0, jMax = jumpTable.Length(); j < jMax; j++)
                {
                    // Entries are written as 16-bit values; each stays below 30000 because
                    // dictionary lengths are kept under that limit.
                    builder.PutNextInt16_Arm(jumpTable.GetAt(j).GetValue());
                }
            }
            builder = null;

            otByteArray result = new otByteArray(buf, headerSize, true);
            // Leaves outFileOffset at the end of the word data.
            outFileOffset.SetValue(currentOffset);

            return result;
        }

        public virtual otByteArray BuildAdditionalJumpTables()
        {
            if( (mJumpTable.Length()) <= 1 )
            {
                // special case - there are no additional jump tables
                return null;
            }

            // How big will our buffer need to be to hold all the entries in the additional
            // jump tables?
            int result_size = 0;
            for( int t = 1; t < mJumpTable.Length(); t++ )
            {
                otArray<otInt32> jumpTable = mJumpTable.GetAt(t);
                result_size += jumpTable.Length();
            }

            int len = result_size * 2;   // * sizeof(unsigned short)

            byte[] buf = new byte[len];
            otByteBuilder builder = new otByteBuilder();
            builder.Initialize(buf);

            for (int t = 1; t < mJumpTable.Length(); t++)
            {
                otArray<otInt32> jumpTable = mJumpTable.GetAt(t);

                for (int j = 0, jMax = jumpTable.Length(); j < jMax; j++)
                {
                    // Tables are concatenated from index 1 in order, matching the offsets and
                    // sizes BuildOTDHeaderData listed for them.
                    builder.PutNextInt16_Arm( (ushort)jumpTable.GetAt(j).GetValue() );
                }
            }
            builder = null;

            return new otByteArray(buf, len, true);
        }


        public virtual otByteArray BuildDictionary()
        {
            int result_size = 0;

            for( int d = 0; d < mDictionaries.Length(); d++)
            {
                // accumulate the guaranteed lengths of each sub-block of memory
                DRMDictionaryArray dictionaryArray = mDictionaries.GetAt(d);
                result_size += dictionaryArray.TotalWordLength();
            }
            // Each dictionary contributes 2 bytes per TotalWordLength unit, and BuildWordData
            // fills that span for each array in turn.
            int len = result_size * 2;

            byte[] buf = new byte[len];
            otByteBuilder builder = new otByteBuilder();
            builder.Initialize(buf);

            for (int d = 0; d < mDictionaries.Length(); d++)
            {
                mDictionaries.GetAt(d).BuildWordData(builder);
            }
            builder = null;

            return new otByteArray(buf, len, true);
        }

    }

}
