/*
 * Writes binary records into a caller-supplied byte array at a running index. Most values are
 * little-endian 16-, 32- and 64-bit (the _Arm methods), and big-endian 16- and 32-bit writers (the
 * _68k methods) sit alongside. Section headers, tag-length-value records, fixed-width UTF-16
 * strings and byte strings are all built from PutNextInt16_Arm word writes plus PutNextByte. A
 * caller calls Initialize with the target buffer, writes fields in order, and can then call
 * Extract to get the bytes written so far as an uppercase hex string. Every write shares the one
 * index, and Instance hands all callers the same object.
 */
using System;
using core.talleVia.@file;
using core.talleVia.prideDexs;
using core.talleVia.types;

namespace core.talleVia.@file
{
    class otByteBuilder : otObject
    {
        /// <summary>
        /// Target buffer owned by the caller; no bounds check is made, so a write past its end
        /// throws IndexOutOfRangeException from the array access.
        /// </summary>
        protected byte[] mData;
        /// <summary>
        /// Next write position, which is also the count of bytes Extract converts; skips advance it
        /// without touching the bytes in between.
        /// </summary>
        protected int mIndex;

        /// <summary>
        /// Lazily created shared builder; every user of Instance writes through the same buffer and
        /// index, so an Initialize by one caller replaces the buffer for all of them.
        /// </summary>
        static private otByteBuilder mInstance = null;

        public static otByteBuilder Instance()
        {
            if (mInstance == null)
            {
                mInstance = new otByteBuilder();
            }

            return mInstance;
        }

        /// <summary>
        /// Must be called before any write, since mData starts null and a write without it fails;
        /// restarts at offset 0 without clearing the array.
        /// </summary>
        public virtual void Initialize(byte[] data)
        {
            mData = data;
            mIndex = 0;
        }

        /// <summary>
        /// Rewinds to offset 0 so later writes overwrite earlier bytes in the same buffer; the old
        /// bytes stay in place until overwritten.
        /// </summary>
        public virtual void Reset()
        {
            mIndex = 0;
        }

        public virtual void SkipByte(int numBytes)
        {
            mIndex = mIndex + numBytes;
        }

        /// <summary>
        /// Advances by two bytes per word, e.g. SkipWord(3) moves the index by 6.
        /// </summary>
        public virtual void SkipWord(int numWords)
        {
            mIndex = mIndex + (numWords * 2);
        }

        public virtual int Index()
        {
            return mIndex;
        }

        /// <summary>
        /// Writes a 16-byte section header: four fixed marker bytes, then six little-endian words
        /// for the section id, the version and four zeroed fields.
        /// </summary>
        public virtual void PutBeginSection_Arm(int IdSection)
        {
            PutNextByte(0xAB); PutNextByte(0xCD); PutNextByte(0xAB); PutNextByte(0xCD);
            PutNextInt16_Arm(IdSection);
            PutNextInt16_Arm(1);    // version number is 1

            PutNextInt16_Arm(0);    // Number of table entries
            PutNextInt16_Arm(0);    // flags
            PutNextInt16_Arm(0);    // Reserved 1
            PutNextInt16_Arm(0);    // Reserved 2
        }

        /// <summary>
        /// Post-increment stores at the current index, then moves it on by one.
        /// </summary>
        public virtual void PutNextByte(byte b)
        {
            mData[mIndex++] = b;
        }

        public virtual void PutNextByteAsBool(bool b)
        {
            //NOTE that "True" is 1, and "False" is 0, this is Hypertalk rules, but has the 
            // possibility of inadvanently winding up as non-standard.  Testing with ARM
            // platforms should show whether ARM is doing this properly or if we need to 
            // always explicity set "1" and "0".

            if (b) { mData[mIndex++] = 1; }
            else { mData[mIndex++] = 0; }
        }

        /// <summary>
        /// Always writes exactly wchar_length little-endian UTF-16 units (2 bytes each, for a
        /// non-negative length): the characters up to the limit, then zero padding. A zero
        /// character inside the string is written and ends the copy. Example: "AB" with
        /// wchar_length 4 writes 41 00 42 00 00 00 00 00. A string as long as the limit or longer
        /// gets no terminating zero.
        /// </summary>
        public virtual void PutWcharString_Arm(String buffer, int wchar_length)
        {
            int len = otStringUtilities.StrLength(buffer);
            if (len > wchar_length) { len = wchar_length; }

            int i = 0;
            for (; i < len; i++)
            {
                int Char = buffer[i];
                PutNextInt16_Arm(Char);
                // i is incremented here because break skips the loop's own i++, so the zero just
                // written is counted and the padding loop does not write one unit too many.
                if (Char == 0) { i++; break; }
            }

            for (; i < wchar_length; )
            {
                PutNextInt16_Arm(0);
                i++;
            }
        }
        /// <summary>
        /// Same layout as the string overload, but it reads the array directly, so it needs at
        /// least wchar_length elements unless a zero char comes earlier.
        /// </summary>
        public virtual void PutWcharString_Arm(char[] buffer, int wchar_length)
        {
            int i = 0;
            for (; i < wchar_length; i++)
            {
                int Char = buffer[i];
                PutNextInt16_Arm(Char);
                if (Char == 0) { i++; break; }
            }

            for (; i < wchar_length; i++)
            {
                PutNextInt16_Arm(0);
            }
        }

        /// <summary>
        /// Low byte first, then high byte; bits above 16 are dropped. Example: 0x1234 writes 34 12.
        /// </summary>
        public virtual void PutNextInt16_Arm(int w)
        {
            PutNextByte((byte)((w & 0x00FF)));
            PutNextByte((byte)((w & 0xFF00) >> 8));
        }

        public virtual void PutNextUWord_Arm(int w)
        {
            PutNextInt16_Arm(w);
        }

        /// <summary>
        /// Low word then high word, giving full little-endian order: 0x12345678 writes 78 56 34 12.
        /// The mask against 0xFFFF0000 is done in long arithmetic, so a negative w still yields its
        /// top 16 bits after the shift.
        /// </summary>
        public virtual void PutNextInt32_Arm(int w)
        {
            PutNextInt16_Arm((w & 0x0000FFFF));
            PutNextInt16_Arm((int)((w & 0xFFFF0000) >> 16));
        }

        /// <summary>
        /// Writes four words from least to most significant, eight bytes in all. The top word is
        /// shifted before masking, so the sign bits that the arithmetic shift brings in are cut
        /// off.
        /// </summary>
        public virtual void PutNextInt64_Arm(long w)
        {
            PutNextInt16_Arm((int)((w & 0x000000000000FFFF)));
            PutNextInt16_Arm((int)((w & 0x00000000FFFF0000) >> 16));
            PutNextInt16_Arm((int)((w & 0x0000FFFF00000000) >> 32));
            PutNextInt16_Arm((int)((w >> 48) & 0x000000000000FFFF));
        }

        /// <summary>
        /// Big-endian counterpart: high byte first, so 0x1234 writes 12 34.
        /// </summary>
        public virtual void PutNextInt16_68k(int w)
        {
            PutNextByte((byte)((w & 0xFF00) >> 8));
            PutNextByte((byte)((w & 0x00FF)));
        }

        /// <summary>
        /// High word then low word, so 0x12345678 writes 12 34 56 78.
        /// </summary>
        public virtual void PutNextInt32_68k(int w)
        {
            PutNextInt16_68k((int)((w & 0xFFFF0000) >> 16));
            PutNextInt16_68k((w & 0x0000FFFF));
        }

        /// <summary>
        /// Tag-length-value record: a tag word, the byte length of the value, then the value; here
        /// the length is 1 and the value is one byte, 1 or 0.
        /// </summary>
        public virtual void EncodeData_BoolAsByteData_Arm(int tag, bool value)
        {
            PutNextInt16_Arm(tag);
            PutNextInt16_Arm(1);
            PutNextByteAsBool(value);
        }

        public virtual void EncodeData_WordData_Arm(int tag, int value)
        {
            PutNextInt16_Arm(tag);
            PutNextInt16_Arm(2);
            PutNextInt16_Arm(value);
        }

        /// <summary>
        /// Length word 4 matches the four bytes PutNextInt32_Arm writes.
        /// </summary>
        public virtual void EncodeData_Int32Data_Arm(int tag, int value)
        {
            PutNextInt16_Arm(tag);
            PutNextInt16_Arm(4);
            PutNextInt32_Arm(value);
        }

        public virtual void EncodeData_WcharString_Arm(int tag, string str, int wchar_length)
        {
            PutNextInt16_Arm(tag);
            // The length is in bytes, two per UTF-16 unit, matching the exactly wchar_length units
            // that PutWcharString_Arm writes.
            PutNextInt16_Arm(wchar_length * 2);
            PutWcharString_Arm(str, wchar_length);
        }

        // extract and return the current built message.

        public virtual otMutableString Extract()
        {
            // Capacity of two characters per byte, one hex digit per nibble.
            otMutableString newStr = otMutableString.CreateMutableString(mIndex * 2);

            // convert the bytes to ASCII characters
            for (int i = 0; i < mIndex; i++)
            {
                // High nibble first, so byte 0x3C becomes "3C"; only bytes before mIndex are
                // included.
                ValueToChar(newStr, (byte)((mData[i] & 0xF0) >> 4));
                ValueToChar(newStr, (byte)((mData[i] & 0x0F)));
            }

            return newStr;
        }

        /// <summary>
        /// Writes nothing at all, not even the id, for a null or empty string. Otherwise it writes
        /// the id, a word count of max(minSizeWords, length), the characters as 16-bit units, then
        /// zero words up to that count. Example: "Hi" with minSizeWords 4 writes id, 4, 'H', 'i',
        /// 0, 0.
        /// </summary>
        public virtual void PutStringWord_Arm(int id, int minSizeWords, otMutableString str)
        {

            if (str == null)
            {
                return;
            }

            if (str.Length() == 0)
            {
                return;
            }
            PutNextInt16_Arm(id);

            int v = minSizeWords;
            if (str.Length() > v)
            {
                v = str.Length();
            }
            PutNextInt16_Arm(v);
            int s = str.Length();
            for (int i = 0; i < s; i++)
            {
                PutNextInt16_Arm(str.CharAt(i));
            }

            for (int i = 0; i < v - s; i++)
            {
                PutNextInt16_Arm(0);
            }
        }

        /// <summary>
        /// Like PutStringWord_Arm but with one byte per character. After the id comes
        /// maxSizeBytes/2 by integer division, then at most maxSizeBytes characters cut to their
        /// low 8 bits, padded with zero bytes to exactly maxSizeBytes. Example: "abc" with
        /// maxSizeBytes 6 writes id, 3, then 61 62 63 00 00 00.
        /// </summary>
        public virtual void PutStringByte(int id, int maxSizeBytes, otMutableString str)
        {
            // don't bother encoding anything that is null.
            if (str == null)
            {
                return;
            }

            if (str.Length() == 0)
            {
                return;
            }

            PutNextInt16_Arm(id);
            PutNextInt16_Arm(maxSizeBytes / 2);
            int strlen = str.Length();
            int i = 0;
            for (; i < strlen && i < maxSizeBytes; i++)
            {
                PutNextByte((byte)str.CharAt(i));
            }

            if (strlen < maxSizeBytes)
            {
                // Runs only when the string is shorter than the limit; a longer string was already
                // cut off by the loop above.
                for (int j = 0; j < maxSizeBytes - strlen; j++)
                {
                    PutNextByte(0);
                }
            }
        }

        /// <summary>
        /// Appends the uppercase hex digit for the low nibble of value.
        /// </summary>
        private void ValueToChar(otMutableString str, byte value)
        {
            switch (value & 0x0F)
            {
                case 0: str.Append("0"); break;
                case 1: str.Append("1"); break;
                case 2: str.Append("2"); break;
                case 3: str.Append("3"); break;
                case 4: str.Append("4"); break;
                case 5: str.Append("5"); break;
                case 6: str.Append("6"); break;
                case 7: str.Append("7"); break;
                case 8: str.Append("8"); break;
                case 9: str.Append("9"); break;
                case 10: str.Append("A"); break;
                case 11: str.Append("B"); break;
                case 12: str.Append("C"); break;
                case 13: str.Append("D"); break;
                case 14: str.Append("E"); break;
                case 15: str.Append("F"); break;
                default: str.Append("!"); break;
            }
        }
        /// <summary>
        /// Static helper that ignores the builder's buffer and index. It writes value most
        /// significant byte first at offset, so 0x01020304 becomes 01 02 03 04, and offset+3 must
        /// lie within the array.
        /// </summary>
        public static void writeIntBigEndian(byte[] byteArray, int offset, int value)
        {
            byteArray[offset] = (byte)(((value) >> 24)&0xFF);
            byteArray[offset + 1] = (byte)(((value) >> 16)&0xFF);
            byteArray[offset + 2] = (byte)(((value) >> 8)&0xFF);
            byteArray[offset + 3] = (byte)(((value))&0xFF);
        }
    }
}
