/*
 * Maps numeric word ids to their text by reading a dictionary file whose header describes up to 20
 * jump tables and a list of dictionaries, each covering a range of word numbers. The constructor
 * opens the file directly, or through a decrypting stream when a key is given, and
 * InitializeHeaderInfo parses the header and loads every jump table into memory. CreateWordFromId
 * picks the dictionary whose range holds the id and looks up the word's offset in that
 * dictionary's jump table. It then reads a length-prefixed UTF-16 string from the shared stream
 * under a mutex. GetWordFromId and _createWordFromId only wrap that string in an otString.
 */
using System;
using core.talleVia.@file;
using core.talleVia.exception;
using core.talleVia.thread;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.prideDexs;
using core.sybeTor.bookDatabase;
using core.deprecated.dortaRia.common;

using System.Text;

namespace core.sybeTor.ePub.index
{
    internal class otEPubDRMWordIdIndex : otObject
    {
        protected long mProductId;
        protected DictionaryHeader mDictionaryHeader;
        protected IReadStream mStream;
        /// <summary>
        /// Guards the seek-then-read pair on mStream in CreateWordFromId.
        /// </summary>
        protected otThreadMutex mLock;
        /// <summary>
        /// One entry per jump table, indexed by the jumpTableIndex in each dictionary record. Slot
        /// 0 holds the table stored at the tail of the dictionary block, and slots 1 onward hold
        /// tables read from their own offsets. Entries are offsets in 16-bit units.
        /// </summary>
        private IArray<IArray<int>> mDictionaryJumpTable;
        private IArray<DictionaryHeaderInfo> mDictionaryHeaderInfo;
        /// <summary>
        /// Entry counts for each loaded table, used as bounds in CreateWordFromId; slots never
        /// loaded stay 0, so any lookup through them is rejected.
        /// </summary>
        private int[] mDictionaryJumpTableLengths;

        private void convHelper()
        {
        }

        public static otEPubDRMWordIdIndex CreateotEPubDRMWordIdIndex(IStorageFile file, long productId)
        {
            return CreateotEPubDRMWordIdIndex(file, productId, null);
        }

        public static otEPubDRMWordIdIndex CreateotEPubDRMWordIdIndex(IStorageFile file, long productId, otByteArray encryptionKey)
        {
            return new otEPubDRMWordIdIndex(file, productId, encryptionKey);
        }

        protected otEPubDRMWordIdIndex(IStorageFile file, long productId, otByteArray encryptionKey)
        {
            mProductId = productId;
            mLock = new otThreadMutex();
            mDictionaryHeader = new DictionaryHeader();
            // Capacity 20 caps the number of jump tables; InitializeHeaderInfo rejects headers
            // declaring more than mDictionaryJumpTableLengths.Length.
            mDictionaryJumpTable = otObjectFactory.CreateArray<IArray<int>>(20);
            mDictionaryJumpTableLengths = new int[20];
            mDictionaryHeaderInfo = null;

            otFile otfile = otFile.CreateInstance();
            otfile.SetFileReference(file);

            mStream = otfile;

            // With a key, reads go through otCryptoReadStream wrapping the file, and the plain
            // file is neither opened nor positioned here, so InitializeHeaderInfo reads from the
            // crypto stream's current position.
            if (encryptionKey != null)
            {
                mStream = new otCryptoReadStream(otfile, encryptionKey);
                otfile = null;
            }
            else
            {
                otfile.OpenReadonly();
                // Without a key, the stream starts right after the binary header so
                // InitializeHeaderInfo's first read lands on the dictionary header.
                otfile.SeekToEndOfRalvoLiaBinaryHeader();
            }

            // Must run after mStream is assigned: it reads sequentially from the stream's current
            // position, then seeks absolutely for each extra jump table.
            InitializeHeaderInfo();
        }

        protected otEPubDRMWordIdIndex(IStorageFile file, long productId):this(file, productId, null)
        {
        }

        /// <summary>
        /// Closes whichever stream mStream holds, the plain file or the crypto wrapper.
        /// </summary>
        ~otEPubDRMWordIdIndex()
        {
            mStream.Close();
        }

        public virtual otString GetWordFromId(int wordID)
        {
            return _createWordFromId(wordID);
        }

        protected virtual otString _createWordFromId(int wordId)
        {
            return otString.CreateString(CreateWordFromId(wordId));
        }

        /// <summary>
        /// Returns null when no dictionary's range covers the id, when the table index or relative
        /// word number is out of bounds, when the stored offset is negative, or when the two-byte
        /// length cannot be read.
        /// </summary>
        public virtual string CreateWordFromId(int wordID)
        {
            short numDictionaries = mDictionaryHeader.numDictionaries;

            // The first dictionary in header order whose endingWordNumber is at least wordID wins,
            // so records need ascending ranges. An id below the first starting number matches the
            // first dictionary, goes negative after subtraction and returns null.
            for (int i = 0; i < numDictionaries; i++)
            {
                DictionaryHeaderInfo dHeaderInfo = mDictionaryHeaderInfo.GetAt(i);
                if (wordID <= dHeaderInfo.endingWordNumber)
                {
                    int jumpTableIndex = dHeaderInfo.jumpTableIndex;
                    int wordNumberInJumpTable = wordID;
                    // Word numbers are made relative to the first dictionary sharing the same jump
                    // table, not necessarily the matched one. Example: A covers 0–999 and B covers
                    // 1000–1999, both on table 1; id 1500 matches B but subtracts A's start 0,
                    // giving entry 1500. If B had table 2 to itself, the entry would be 500.
                    for (short j = 0; j < numDictionaries; j++)
                    {
                        DictionaryHeaderInfo dHeaderInfoJ = mDictionaryHeaderInfo.GetAt(j);
                        if (dHeaderInfoJ.jumpTableIndex == jumpTableIndex)
                        {
                            wordNumberInJumpTable -= dHeaderInfoJ.startingWordNumber;
                            break;
                        }
                    }

                    if (jumpTableIndex < 0 || jumpTableIndex >= mDictionaryJumpTableLengths.Length ||
                        wordNumberInJumpTable < 0 || wordNumberInJumpTable >= mDictionaryJumpTableLengths[jumpTableIndex])
                    {
                        return null;
                    }

                    // Table entries count 16-bit units, so doubling gives a byte offset from the
                    // dictionary's fileOffsetInOTDFile; an entry of 300 becomes byte 600.
                    int offsetWithinDict = mDictionaryJumpTable.GetAt(jumpTableIndex).GetAt(wordNumberInJumpTable) * 2;
                    if (offsetWithinDict < 0)
                    {
                        return null;
                    }

                    //read from stream
                    byte[] utf16LEBytes = null;
                    int length = 0;

                    // The seek and both reads share one stream position, so they must happen
                    // together under the mutex or concurrent lookups would read at each other's
                    // positions.
                    lock (mLock)
                    {
                        byte[] lengthBytes = new byte[2];

                        mStream.Seek(dHeaderInfo.fileOffsetInOTDFile + offsetWithinDict, deprecated.dortaRia.common.otEnum.SeekDir.Seek_Set);
                        int readBytes = mStream.Read(lengthBytes, 2);
                        if (readBytes == 2)
                        {
                            // The prefix counts UTF-16 code units, and BitConverter reads it in
                            // the machine's byte order.
                            UInt16 encodedLength = BitConverter.ToUInt16(lengthBytes, 0);
                            // A stored length of 300 reads only 253 units, so at most 506 bytes
                            // are read for one word.
                            if (encodedLength >= 253)
                            {
                                encodedLength = 253;
                            }
                            length = encodedLength * 2; // make length in bytes
                            utf16LEBytes = new byte[length];
                            mStream.Read(utf16LEBytes, length);
                        }
                    }

                    if (utf16LEBytes == null)
                    {
                        return null;
                    }

                    string word = null;
                    // convert data to string
                    word = Encoding.Unicode.GetString(utf16LEBytes, 0, length);
                    // The decoder's result replaces the word only when it differs; otherwise the
                    // raw UTF-16 text is returned.
                    string decodedWord = otHtmlDecoder.GetDecodedStringOrOriginal(word);
                    if (decodedWord != word)
                    {
                        word = null;
                        word = decodedWord;
                    }

                    return word;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads a 4-byte prefix (version, total header length), then the rest of that header: a
        /// skipped value, the byte size of the dictionary block, the jump table count and entries
        /// for tables 1 onward. Next comes the dictionary block, whose tail is jump table 0.
        /// Everything is read sequentially until the extra tables are fetched by absolute seeks.
        /// </summary>
        protected virtual void InitializeHeaderInfo()
        {
            otByteParser parser = new otByteParser();

            byte[] headerBytes = new byte[4];
            mStream.Read(headerBytes, 4);

            parser.Initialize(headerBytes);

            int version = parser.NextInt16_FromArm();
            int headerLength = parser.NextInt16_FromArm();

            headerBytes = null;

            // An out-of-range prefix returns without throwing, leaving mDictionaryHeaderInfo null;
            // the checks below throw otException instead.
            if (version < 1 || version > 2 || headerLength < 10 || headerLength >= 1000)
            {
                return;
            }

            // headerLength includes the 4 prefix bytes, so only the remainder is read; a length of
            // 10 leaves 6 bytes, exactly the three 16-bit fields read next.
            byte[] headerArrayData = new byte[headerLength - 4];
            mStream.Read(headerArrayData, headerLength - 4);

            parser.Initialize(headerArrayData);

            parser.NextInt16_FromArm();
            int hType = parser.NextInt16_FromArm();
            int hNumJT = parser.NextInt16_FromArm();

            // Version 1 stores table offsets as 16-bit values and allows at most 2 tables.
            if (version == 1 && hNumJT > 2)
            {
                throw new otException("Invalid OT Dictionary Header. This otPub needs to be rebuilt.  Version 1 of the header only supports 2 jump tables.");
            }

            // hType is the byte size of the dictionary block read below, and hNumJT must fit the
            // 20 table slots.
            if (hType <= 0 || hNumJT < 1 || hNumJT > mDictionaryJumpTableLengths.Length)
            {
                throw new otException("Invalid OT Dictionary Header.");
            }

            int[] jumpTableOffset = new int[hNumJT];
            int[] jumpTableLength = new int[hNumJT];

            //not used in this scheme
            jumpTableOffset[0] = -1;
            // Table 0 has no offset or length entry because it lives inside the dictionary block;
            // -1 marks the slot.
            jumpTableLength[0] = -1;

            int i;
            // Each entry is a 16-bit length after a 16-bit offset in version 1 or a 32-bit offset
            // in version 2. With hNumJT of 3 in version 2 that is 12 bytes after the three fields,
            // so a headerLength of 22 covers them.
            for (i = 1; i < hNumJT; i++)
            {
                if (version == 1)
                {
                    jumpTableOffset[i] = parser.NextInt16_FromArm();
                }
                else
                {
                    jumpTableOffset[i] = parser.NextInt32_FromArm();
                }
                jumpTableLength[i] = parser.NextInt16_FromArm();
            }

            headerArrayData = null;

            byte[] header1ArrayData = new byte[hType];
            mStream.Read(header1ArrayData, hType);

            parser.Initialize(header1ArrayData);

            mDictionaryHeader.version = (short)parser.NextInt16_FromArm(); // local header version
            mDictionaryHeader.numDictionaries = (short)parser.NextInt16_FromArm(); // number of dictionaries in this file
            // Only 1 to 100 dictionaries are accepted.
            if (mDictionaryHeader.numDictionaries > 100 || mDictionaryHeader.numDictionaries < 1)
            {
                throw new otException("Error: Invalid number of dictionaries!");
            }
            parser.SkipWord(200); // dictionary list

            mDictionaryHeaderInfo = otObjectFactory.CreateArray<DictionaryHeaderInfo>(mDictionaryHeader.numDictionaries);

            // Each dictionary record is six 32-bit values, 24 bytes.
            for (i = 0; i < mDictionaryHeader.numDictionaries; i++)
            {
                DictionaryHeaderInfo info = new DictionaryHeaderInfo();
                info.startingWordNumber = parser.NextInt32_FromArm();
                info.endingWordNumber = parser.NextInt32_FromArm();
                info.recordNumber = parser.NextInt32_FromArm();
                info.jumpTableIndex = parser.NextInt32_FromArm();
                info.fileOffsetInOTDFile = parser.NextInt32_FromArm();
                info.dictionaryLenInOTDFile = parser.NextInt32_FromArm();

                // The index must name a declared table, from 0 to hNumJT - 1.
                if (info.jumpTableIndex < 0 || info.jumpTableIndex >= hNumJT)
                {
                    throw new otException("Error: Invalid dictionary jump table index!");
                }

                mDictionaryHeaderInfo.SetAt(i, info);
                info = null;
            }

            // The block reserves 20 record slots; unused ones are skipped so the parser lands on
            // jump table 0. When more than 20 dictionaries are declared nothing is skipped.
            for (i = mDictionaryHeader.numDictionaries; i < 20; i++)
            {
                parser.SkipByte(24);
            }

            // Whatever is left of the hType block after the records is jump table 0, counted in
            // 16-bit entries despite the variable name: 120 leftover bytes give 60 entries, and an
            // odd trailing byte is dropped.
            int numBytesInHeader0 = (hType - parser.Index()) / 2;
            if (numBytesInHeader0 < 0)
            {
                throw new otException("Invalid OT Dictionary Header.");
            }
            IArray<int> firstJumpTable = otObjectFactory.CreateArray<int>((int)numBytesInHeader0);
            mDictionaryJumpTable.SetAt(0, firstJumpTable);
            mDictionaryJumpTableLengths[0] = numBytesInHeader0;

            int numWordsInFirstTable = 0;
            for (int x = 0; x < numBytesInHeader0; x++)
            {
                firstJumpTable.SetAt(numWordsInFirstTable++, parser.NextInt16_FromArm());
            }
            firstJumpTable = null;

            header1ArrayData = null;

            header1ArrayData = null;

            int numJumpTables = (int)hNumJT;
            // Tables 1 onward are read from their absolute offsets; a zero or negative length
            // throws rather than leaving an empty table.
            for (i = 1; i < numJumpTables; i++)
            {
                int bytesToRead = jumpTableLength[i];
                if (bytesToRead <= 0)
                {
                    throw new otException("Error reading dictionary jump table.  The table has a zero size!");
                }

                byte[] djtData = new byte[bytesToRead];
                mStream.Seek(jumpTableOffset[i], deprecated.dortaRia.common.otEnum.SeekDir.Seek_Set);
                mStream.Read(djtData, bytesToRead);

                parser.Initialize(djtData);
                // The length is in bytes, so 400 bytes give 200 entries.
                int jtSize = bytesToRead / 2;
                IArray<int> jt = otObjectFactory.CreateArray<int>((int)jtSize);
                mDictionaryJumpTable.SetAt(i, jt);
                mDictionaryJumpTableLengths[i] = jtSize;

                int jumpWordIndx = 0;
                for (int x = 0; x < jtSize; x++) //read every byte in the stream, not from 1 to 19
                {
                    jt.SetAt(jumpWordIndx++, parser.NextInt16_FromArm());
                }
                jt = null;
                djtData = null;
            }

            jumpTableOffset = null;
            jumpTableLength = null;
        }
    }
}
