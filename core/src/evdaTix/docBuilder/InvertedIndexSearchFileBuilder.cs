/*
 * Builds a word search file for a book in two phases: setNextSearchWord is called once per word in
 * reading order, and then writeSearchFile turns the gathered words into a file. Each call records
 * the normalized word with its book, chapter, verse, record, offset and a running occurrence
 * number. writeSearchFile first feeds each distinct consecutive location to an occurrence-to-verse
 * convertor, then sorts the words, groups equal ones into lexicon entries and writes a 40-byte
 * header, the lexicon with its inverted index, and the convertor. The output file and message log
 * must be set before writeSearchFile is called.
 */
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.storage;
using core.talleVia.file;
using core.sybeTor.util;
using core.sybeTor.search;
using core.talleVia.@file;

namespace core.evdaTix.docBuilder
{
	using System;
    using talleVia.prideDexs;

	internal class InvertedIndexSearchFileBuilder : core.talleVia.prideDexs.otObject
	{
		IStorageFile outputFile;
		int lastBook;
		int lastChapter;
		int lastVerse;
		/// <summary>
		/// Running occurrence number: each setNextSearchWord call stamps the current value on its
		/// word and then adds one. Numbers start at 0 and advance even for words that are dropped
		/// as empty.
		/// </summary>
		int lastWordNumber;
		/// <summary>
		/// Words are held in call order until writeSearchFile sorts them by word in place.
		/// </summary>
		otMutableArray<WordAndLogicalLocation> collection;
		BuildMessageLog buildMessageLog;
		bool hasWrittenSearchFile;
        bool hasGottenNumSearchFileBytes;
		int numSearchFileBytes;
		/// <summary>
		/// Scratch buffers reused on every call; temp_str holds the extra-info suffix and
		/// stringToInsert the word being built.
		/// </summary>
		otMutableString temp_str;
		otMutableString stringToInsert;
		
		void convHelper()
		{
		}
		
		public InvertedIndexSearchFileBuilder()
		{
			initialize();
		}
		
		public InvertedIndexSearchFileBuilder(IStorageFile outputFile)
		{
            this.initialize();
            this.setOutputFile(outputFile);
		}
		
		private void initialize()
		{			
			temp_str = otMutableString.CreateMutableString();
			stringToInsert = otMutableString.CreateMutableString();
			lastBook = -1;
			lastChapter = -1;
			lastVerse = -1;
			lastWordNumber = 0;
			collection = new otMutableArray<WordAndLogicalLocation>(10000, 10000);
			hasWrittenSearchFile = false;
			outputFile = null;
            hasGottenNumSearchFileBytes = false;
            numSearchFileBytes = 0;
		}
		
		public virtual void setOutputFile(IStorageFile outputFile)
		{
			this.outputFile = null;
            this.outputFile = (IStorageFile) outputFile;
		}

        public virtual IStorageFile getOutputFile()
		{
			return outputFile;
		}

		/// <summary>
		/// Splits off any extra-info suffix, trims and optionally lowercases the word, and appends
		/// it with its location; the occurrence counter advances whether or not the word is kept.
		/// </summary>
		public virtual void setNextSearchWord(otMutableString nextWord, bool containExtraInfo, int book, int chapter, int verse, long record, int offset, bool preserveCase)
		{
			temp_str.Clear();
			stringToInsert.Clear();
			stringToInsert.Append((string) nextWord);
			
			if(containExtraInfo)
			{
				// The suffix starts at the first '['; '%' is checked only when there is no '['.
				// For example, "word[1]" becomes the word "word" with the suffix "[1]".
				int pos = nextWord.IndexOf(0, '[');
				if(pos != -1)
				{
					stringToInsert.SetToSubstring(0, pos);
					temp_str.Append((string) nextWord);
					temp_str.SetToSubstring(pos, temp_str.Length() - pos);
				} else {
					pos = nextWord.IndexOf(0, '%');
                    if (pos != -1)
					{
						stringToInsert.SetToSubstring(0, pos);
						temp_str.Append((string) nextWord);
						temp_str.SetToSubstring(pos, temp_str.Length() - pos);
					}
				}
			}
			
			// Trimming applies to the word part only, so punctuation inside the suffix is kept.
			stringToInsert.TrimPunctuation();
			
			// A word that trims to nothing is not stored, but it still uses up an occurrence
			// number below.
			if(stringToInsert.Length() > 0)
			{				
				// The suffix is joined back on after trimming, and lowercasing then covers both
				// the word and the suffix.
				stringToInsert.Append((string)temp_str);
				
				if(!preserveCase)
				{
                    stringToInsert.ToLowerCase();
				}
				WordAndLogicalLocation nextWordAndInfo = new WordAndLogicalLocation(stringToInsert);
				nextWordAndInfo.SetLocation(book, chapter, verse, lastWordNumber, (int) record, offset);
				collection.Append(nextWordAndInfo);
				
				nextWordAndInfo = null;
			}

            lastWordNumber++;
			lastBook = book;
			lastChapter = chapter;
			lastVerse = verse;
		}

        /// <summary>
        /// 40 bytes: a 4-byte mark, a 4-byte count and eight 4-byte search-file type slots.
        /// </summary>
        public virtual int getHeaderNumBytes()
		{
			return 40;
		}

		/// <summary>
		/// Writes the header big-endian into bytesOut, which must hold at least 40 bytes, and
		/// returns the bytes written, always 40. With one file of type 0, the output is mark 1,
		/// count 1, type 0 and seven zero slots.
		/// </summary>
		public virtual int getHeaderBytes(int numSearchFilesForHeader, int[] searchFileTypes, byte[] bytesOut)
		{
			int index = 0;
			int fileByteOrderMark;

            // The mark is chosen from the count before the cap to 8 is applied.
            if (numSearchFilesForHeader > 1)
                fileByteOrderMark = 2;
            else
                fileByteOrderMark = 1;
			
			//only will have at the most 8 search files
            if (numSearchFilesForHeader > 8)
            {
                numSearchFilesForHeader = 8;
            }

            otByteBuilder.writeIntBigEndian(bytesOut, index, fileByteOrderMark);
			index += 4;
			
			otByteBuilder.writeIntBigEndian(bytesOut, index, numSearchFilesForHeader);
			index += 4;
			
            for (int i = 0; i < numSearchFilesForHeader; i++)
			{
				otByteBuilder.writeIntBigEndian(bytesOut, index, (int) searchFileTypes[i]);
				index += 4;
			}
			
			int zero = 0;
			
            // Pads the unused type slots with zeros so that the header length stays fixed whatever
            // the count.
            int rightSideFill = 8 - numSearchFilesForHeader;
			for (int i2 = 0; i2 < rightSideFill; i2++)
			{
				otByteBuilder.writeIntBigEndian(bytesOut, index, zero);
				index += 4;
			}
			
			return index;
		}

        /// <summary>
        /// Sorts the collection as a side effect, so later calls see it in word order rather than
        /// in call order.
        /// </summary>
        public virtual void writeSearchFile(bool encryptFileForDRM, otByteArray encryptionKey)
		{
			OccurrenceNumbersAndBookChapterVerseConvertorBuilder occNumsAndBCVConvertor = new OccurrenceNumbersAndBookChapterVerseConvertorBuilder();
			occNumsAndBCVConvertor.setBuildMessageLog(buildMessageLog);
			
			int currBook = -1;
			int currChapter = -1;
			int currVerse = -1;
            int currAbsRecord = -1;
			int currOffsetInRecord = -1;
			
			// This pass runs before the sort, while the entries are still in reading order, so
			// each new location is recorded with the occurrence number of its first word.
			for(int index = 0; index < collection.Length(); index++)
			{
				WordAndLogicalLocation loc = collection.GetAt(index);

                // Only a change in any of the five location parts starts a new entry, so
                // consecutive words in the same verse and record offset share one entry.
                if(currBook != loc.GetBook() || currChapter != loc.GetChapter() || currVerse != loc.GetVerse()
				    || currAbsRecord != loc.GetRecord() || currOffsetInRecord != (int) loc.GetOffset())
				{
					currBook = loc.GetBook();
					currChapter = loc.GetChapter();
					currVerse = loc.GetVerse();
					currAbsRecord = loc.GetRecord();
					currOffsetInRecord = (int) loc.GetOffset();
					
					ot_DeprecatedBookLocation verseLoc = new ot_DeprecatedBookLocation();
					verseLoc.SetVerse(currBook, currChapter, currVerse);
					verseLoc.SetAbsoluteAndRelativeRecordOffset(currAbsRecord, currOffsetInRecord, currAbsRecord, currOffsetInRecord, 0);
					verseLoc.SetWordIndexInVerse(loc.GetWordNumber());
					occNumsAndBCVConvertor.add(verseLoc);
					
					verseLoc = null;
				}
			}
            // The last number handed out is one less than the counter.
            occNumsAndBCVConvertor.setMaxWordOccurrenceNumber(lastWordNumber - 1);
				
			// This is a static switch, so it also changes how every other WordAndLogicalLocation
			// list is sorted afterwards.
			WordAndLogicalLocation.setSortBasedOnWordNotLocation(true);
			collection.Sort();
			
			LexiconAndInvertedIndexBuilder invIndAndLexicon = new LexiconAndInvertedIndexBuilder();
			invIndAndLexicon.setBuildMessageLog(buildMessageLog);
			
			otString lastWordAdded = null;
			int numberOfLexiconWords = -1;
			int lastOccurrenceArrayStart = -1;
			
			for (int index = 0; index < collection.Length(); index++)
			{
				otString currWord = collection.GetAt(index).getWord();
				// Equal words are adjacent after the sort. A word that compares differently closes
				// the previous run, and the previous run is emitted, not the current word.
				if (lastWordAdded != null && InvertedIndex.CompareWords((string)(currWord.ToPlatformString()), (string)(lastWordAdded.ToPlatformString())) != 0)
				{
					numberOfLexiconWords++;
					
					WordAndOccurrences wao = new WordAndOccurrences();
					
					wao.setWord(lastWordAdded);
					// The run spans from its start up to but not including this index. For sorted
					// words a, a, b, reaching b at index 2 emits a with the occurrences at indices
					// 0 and 1.
					int numWordOccurances = index - lastOccurrenceArrayStart;
					wao.setNumOccurrences(numWordOccurances);
					
					int[] occurrences = new int[numWordOccurances];
					for (int i = lastOccurrenceArrayStart; i < index; i++)
						occurrences[i - lastOccurrenceArrayStart] = (int) collection.GetAt(i).GetWordNumber();
					
					wao.setOccurrences(occurrences);
		    	    invIndAndLexicon.add(wao);
					
					wao = null;
					
					lastWordAdded = currWord;
					lastOccurrenceArrayStart = index;
				} else if (lastWordAdded == null) {
					lastWordAdded = currWord;
					lastOccurrenceArrayStart = index+0;
				}
			}
			numberOfLexiconWords++; //to get in our last word
			
			WordAndOccurrences lastWao = new WordAndOccurrences();
			lastWao.setWord(lastWordAdded);
			// The final run is not closed inside the loop, so it is emitted here. For a, a, b,
			// this gives b with 3 - 2 = 1 occurrence.
			int lastNumWordOccurances = collection.Length() - lastOccurrenceArrayStart;
            lastWao.setNumOccurrences(lastNumWordOccurances);
			int[] lastOccurrences = new int[lastNumWordOccurances];
            
            // On an empty collection the start stays -1, so no lexicon entry is added and no file
            // is opened or written.
            if(lastOccurrenceArrayStart >= 0)
			{
				for (int i = lastOccurrenceArrayStart; i < collection.Length(); i++)
					lastOccurrences[i - lastOccurrenceArrayStart] = (int) collection.GetAt(i).GetWordNumber();
				
				lastWao.setOccurrences(lastOccurrences);
	    	    invIndAndLexicon.add(lastWao);
                lastWao = null;
				invIndAndLexicon.expandLexicon();
				otFile configFile = otFile.CreateInstance();
				configFile.SetFileReference((IStorageFile)outputFile);
				
				IWriteStream fileToWrite = null;
				if(encryptFileForDRM)
				{
                    // When encryption is requested, the crypto stream wraps the file and the same
                    // writes below go through it.
                    fileToWrite = new otCryptoWriteStream(configFile, encryptionKey, 2);
				}else {
					fileToWrite =  (IWriteStream) configFile;
				}
				fileToWrite.OpenWriteOnly();
				
				//write our header
				int numHeaderBytes = this.getHeaderNumBytes();
				byte[] tempByteOut = new  byte[numHeaderBytes];
				// The header written here always describes a single search file of type 0.
				int numFiles = 1;
				int[] filenums = new  int[numFiles];
				filenums[0] = 0;

                this.getHeaderBytes(numFiles, filenums, tempByteOut);
				fileToWrite.Write(tempByteOut, numHeaderBytes);
				filenums = null;
				tempByteOut = null;
				
				filenums = null;

                // The file is written in fixed order: header, then lexicon and inverted index,
                // then the location convertor.
                invIndAndLexicon.writeToFile(fileToWrite);
				occNumsAndBCVConvertor.writeToFile(fileToWrite);
				
				fileToWrite.Close();
				configFile = null;
                this.hasGottenNumSearchFileBytes = false;
            }
			else
			{
				lastOccurrences = null;
			}
			
			lastWao = null;
			occNumsAndBCVConvertor = null;
			invIndAndLexicon = null;
		}
		
		public virtual void setBuildMessageLog(BuildMessageLog buildMessageLog)
		{
			this.buildMessageLog = buildMessageLog;
		}
	}	
}
