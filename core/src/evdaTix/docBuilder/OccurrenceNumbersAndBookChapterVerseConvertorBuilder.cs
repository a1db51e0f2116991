/*
 * Accumulates word locations in the order added and tracks the largest book, chapter, verse,
 * record and offset seen. writeToFile then writes them as one binary block. The block holds a
 * header, then each location's word-index-in-verse values as a Golomb-coded stream of gaps, then
 * five fixed-width columns. Each column holds one location field and is sized from that field's
 * maximum. setMaxWordOccurrenceNumber only supplies a header value; writeToFile returns a running
 * byte tally built alongside the writes.
 */
using core.sybeTor.search.util;
using core.sybeTor.util;
using core.talleVia.file;
using core.talleVia.math;
using core.talleVia.prideDexs;
using core.talleVia.util;
using System;
using System.Linq;

namespace core.evdaTix.docBuilder
{
    internal class OccurrenceNumbersAndBookChapterVerseConvertorBuilder : otObject
    {
        private int maxBook;
        private int maxChapter;
        private int maxOffset;
        private int maxRecord;
        private int maxVerse;
        private int maxWordOccurrenceNumber;
        private otMutableArray<otObject> collection;

        private BuildMessageLog buildMessageLog;

        public OccurrenceNumbersAndBookChapterVerseConvertorBuilder()
        {
            maxBook = 0;
            maxChapter = 0;
            maxVerse = 0;
            maxWordOccurrenceNumber = 0;
            this.collection = new otMutableArray<otObject>(10000, 20000);
        }

        /// <summary>
        /// Maxima only grow. Since they start at zero, negative field values never raise them.
        /// </summary>
        public virtual void add(ot_DeprecatedBookLocation logicalLocation)
        {
            collection.Append(logicalLocation);
            if (logicalLocation.GetBook() > maxBook)
                maxBook = logicalLocation.GetBook();
            if (logicalLocation.GetChapter() > maxChapter)
                maxChapter = logicalLocation.GetChapter();
            if (logicalLocation.GetVerse() > maxVerse)
                maxVerse = logicalLocation.GetVerse();
            if (logicalLocation.GetAbsoluteRecord() > maxRecord)
                maxRecord = logicalLocation.GetAbsoluteRecord();
            if (logicalLocation.GetAbsoluteOffset() > maxOffset)
                maxOffset = logicalLocation.GetAbsoluteOffset();
        }

        public virtual void setMaxWordOccurrenceNumber(int maxWordOccurrenceNumber)
        {
            this.maxWordOccurrenceNumber = maxWordOccurrenceNumber;
        }

        /// <summary>
        /// Needs at least one location, since it reads the first and the last entries of the
        /// collection.
        /// </summary>
        public virtual int writeToFile(IWriteStream file)
        {
            byte[] writedata = new byte[4];

            // Header: location count, then the stored maximum word occurrence number, each as a
            // 4-byte big-endian int.
            otByteBuilder.writeIntBigEndian(writedata, 0, (int)collection.Length());
            file.Write(writedata, 4);
            otByteBuilder.writeIntBigEndian(writedata, 0, maxWordOccurrenceNumber);
            file.Write(writedata, 4);

            int totalWrittenDataBytes = 0;

            Golomb wordLocationInverseLog = new Golomb(otMath.maximum((int)collection.Length() * 4, 1000) * 8);
            // Divides the location count by the last entry's word index in verse. If that index is
            // 0, the result is infinite, and the branch below picks b = 1.
            double mean = (double)collection.Length() / (double)((ot_DeprecatedBookLocation)collection.GetAt(collection.Length() - 1L)).GetWordIndexInVerse();
            // E.g. a mean of 0.1 gives b = ceil(-ln 1.9 / ln 0.9) = 7. A mean of 1 or more gives
            // 1.
            int b = mean < 1.0 ? (int)Math.Ceiling(-1.0 * Math.Log(2.0 - mean) / Math.Log(1.0 - mean)) : 1;
            wordLocationInverseLog.setB(b);
            // The first value is stored as index+1, and each later one as the difference from the
            // entry before it, in insertion order.
            wordLocationInverseLog.writeNextBits(((ot_DeprecatedBookLocation)collection.GetAt(0L)).GetWordIndexInVerse() + 1);
            for (int j = 1; j < collection.Length(); ++j)
            {
                int diff = ((ot_DeprecatedBookLocation)collection.GetAt(j)).GetWordIndexInVerse() - ((ot_DeprecatedBookLocation)collection.GetAt(j - 1)).GetWordIndexInVerse();
                wordLocationInverseLog.writeNextBits(diff);
            }
            // The tally starts at 7 × 4 = 28 bytes, then adds each stream's size as it is
            // computed.
            totalWrittenDataBytes = 7 * 4;
            int wordLocationInverseLogBytes = (int)Math.Ceiling(wordLocationInverseLog.getCurrentBitsetIndex() / 8d);
            totalWrittenDataBytes += wordLocationInverseLogBytes;
            otByteBuilder.writeIntBigEndian(writedata, 0, wordLocationInverseLog.getB());
            file.Write(writedata, 4);
            otByteBuilder.writeIntBigEndian(writedata, 0, wordLocationInverseLogBytes);
            file.Write(writedata, 4);
            file.Write(wordLocationInverseLog.getBytesForBits(), wordLocationInverseLogBytes);

            // Bits needed to hold values 0..max, e.g. maxBook 66 gives ceil(log2 67) = 7 bits. A
            // maximum of 0 gives 0, which is raised to 1.
            int import_bookID_num_bits = (int)Math.Ceiling(Math.Log(this.maxBook + 1.0) / Math.Log(2.0));
            if (import_bookID_num_bits < 1)
                import_bookID_num_bits = 1;
            FixedBitWidthCompressor import_bookID = new FixedBitWidthCompressor((int)(import_bookID_num_bits * collection.Length()), import_bookID_num_bits);
            // The same variable is reused for each column's width. The tally lines after each
            // column use the width just computed, so they count chapter, verse, record and offset
            // here. Book is counted later, at its write.
            import_bookID_num_bits = (int)Math.Ceiling(Math.Log(this.maxChapter + 1.0) / Math.Log(2.0));
            if (import_bookID_num_bits < 1)
                import_bookID_num_bits = 1;
            FixedBitWidthCompressor import_chapterID = new FixedBitWidthCompressor((int)(import_bookID_num_bits * collection.Length()), import_bookID_num_bits);
            totalWrittenDataBytes += (int)Math.Ceiling(import_bookID_num_bits * collection.Length() / 8.0);
            import_bookID_num_bits = (int)Math.Ceiling(Math.Log(this.maxVerse + 1.0) / Math.Log(2.0));
            if (import_bookID_num_bits < 1)
                import_bookID_num_bits = 1;
            FixedBitWidthCompressor import_verse = new FixedBitWidthCompressor((int)(import_bookID_num_bits * collection.Length()), import_bookID_num_bits);
            totalWrittenDataBytes += (int)Math.Ceiling(import_bookID_num_bits * collection.Length() / 8.0);
            import_bookID_num_bits = (int)Math.Ceiling(Math.Log(this.maxRecord + 1.0) / Math.Log(2.0));
            if (import_bookID_num_bits < 1)
                import_bookID_num_bits = 1;
            FixedBitWidthCompressor import_record = new FixedBitWidthCompressor((int)(import_bookID_num_bits * collection.Length()), import_bookID_num_bits);
            totalWrittenDataBytes += (int)Math.Ceiling(import_bookID_num_bits * collection.Length() / 8.0);
            import_bookID_num_bits = (int)Math.Ceiling(Math.Log(this.maxOffset + 1.0) / Math.Log(2.0));
            if (import_bookID_num_bits < 1)
                import_bookID_num_bits = 1;
            FixedBitWidthCompressor import_offset = new FixedBitWidthCompressor((int)(import_bookID_num_bits * collection.Length()), import_bookID_num_bits);
            totalWrittenDataBytes += (int)Math.Ceiling(import_bookID_num_bits * collection.Length() / 8.0);
            // Fills all five columns in one pass, so row i of each column describes the same
            // location.
            for (int i = 0; i < collection.Length(); ++i)
            {
                ot_DeprecatedBookLocation loc = (ot_DeprecatedBookLocation)collection.GetAt(i);
                import_bookID.writeNextBits(loc.GetBook());
                import_chapterID.writeNextBits(loc.GetChapter());
                import_verse.writeNextBits(loc.GetVerse());
                import_record.writeNextBits(loc.GetAbsoluteRecord());
                import_offset.writeNextBits(loc.GetAbsoluteOffset());
            }
            // The variable is reused as the byte count for each column: width × count rounded up
            // to bytes. Each column is written as its width, then its bytes, with no separate
            // byte-count header.
            wordLocationInverseLogBytes = (int)Math.Ceiling(import_bookID.getNumBitsWidth() * collection.Length() / 8.0);
            otByteBuilder.writeIntBigEndian(writedata, 0, import_bookID.getNumBitsWidth());
            file.Write(writedata, 4);
            file.Write(import_bookID.getBytesForBits(), wordLocationInverseLogBytes);
            totalWrittenDataBytes += wordLocationInverseLogBytes;
            wordLocationInverseLogBytes = (int)Math.Ceiling(import_chapterID.getNumBitsWidth() * collection.Length() / 8.0);
            otByteBuilder.writeIntBigEndian(writedata, 0, import_chapterID.getNumBitsWidth());
            file.Write(writedata, 4);
            file.Write(import_chapterID.getBytesForBits(), wordLocationInverseLogBytes);
            wordLocationInverseLogBytes = (int)Math.Ceiling(import_verse.getNumBitsWidth() * collection.Length() / 8.0);
            otByteBuilder.writeIntBigEndian(writedata, 0, import_verse.getNumBitsWidth());
            file.Write(writedata, 4);
            file.Write(import_verse.getBytesForBits(), wordLocationInverseLogBytes);
            wordLocationInverseLogBytes = (int)Math.Ceiling(import_record.getNumBitsWidth() * collection.Length() / 8.0);
            otByteBuilder.writeIntBigEndian(writedata, 0, import_record.getNumBitsWidth());
            file.Write(writedata, 4);
            file.Write(import_record.getBytesForBits(), wordLocationInverseLogBytes);
            wordLocationInverseLogBytes = (int)Math.Ceiling(import_offset.getNumBitsWidth() * collection.Length() / 8.0);
            otByteBuilder.writeIntBigEndian(writedata, 0, import_offset.getNumBitsWidth());
            file.Write(writedata, 4);
            file.Write(import_offset.getBytesForBits(), wordLocationInverseLogBytes);
            wordLocationInverseLog = null;
            import_bookID = null;
            import_chapterID = null;
            import_verse = null;
            import_record = null;
            import_offset = null;
            writedata = null;

            return totalWrittenDataBytes;
        }

        public virtual void setBuildMessageLog(BuildMessageLog buildMessageLog)
        {
            this.buildMessageLog = buildMessageLog;
        }
    }
}
