/*
 * Abstract text encoding whose subclasses supply four primitives on raw char and byte arrays: byte
 * count, encode, char count and decode. The other overloads accept strings or IArray wrappers,
 * unwrap them with RawData and forward to those primitives. Where they return a new array, they
 * first size it with the matching count method. Utf8 and Utf16 hand out shared instances that are
 * created lazily under one lock.
 */
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.types;

namespace core.talleVia.text
{

    internal abstract class otEncoding : otObject
    {
        /// <summary>
        /// One lock guards the creation of both shared instances.
        /// </summary>
        private static otThreadMutex s_lock = new otThreadMutex();

        /// <summary>
        /// Null until the first Utf8 or Utf16 call creates it; after that it is read without
        /// locking.
        /// </summary>
        private static otUtf8Encoding s_utf8 = null;
        private static otUtf16Encoding s_utf16 = null;


        /// <summary>
        /// These are the primitives every encoding implements. Index and count select the input
        /// range, and the atByteIndex or atCharIndex argument gives where writing starts in the
        /// output.
        /// </summary>
        public abstract int GetByteCount(char[] chars, int index, int count);

        public abstract int GetBytes(char[] chars, int charIndex, int charCount, byte[] intoBytes, int atByteIndex);

        public abstract int GetCharCount(byte[] bytes, int index, int count);

        public abstract int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] intoChars, int atCharIndex);



        void convHelper()
        {
        }





        protected otEncoding() : base()
        {
        }

        /// <summary>
        /// Checks the field without the lock first so that calls after creation skip locking. The
        /// second check inside the lock keeps two racing callers from creating two instances.
        /// </summary>
        public static otUtf8Encoding Utf8()
        {
            otUtf8Encoding locReturnValue = s_utf8;

            if (locReturnValue != null)
            {
                return locReturnValue;
            }

            lock (s_lock)
            {
                if (s_utf8 == null)
                {
                    s_utf8 = new otUtf8Encoding();
                }
                locReturnValue = s_utf8;
            }

            // If another thread won the race, this returns the existing s_utf8.
            return locReturnValue;
        }

        public static otUtf16Encoding Utf16()
        {
            otUtf16Encoding locReturnValue = s_utf16;

            if (locReturnValue != null)
            {
                return locReturnValue;
            }

            lock (s_lock)
            {
                if (s_utf16 == null)
                {
                    s_utf16 = new otUtf16Encoding();
                }
                locReturnValue = s_utf16;
            }

            // As in Utf8, a caller that loses the creation race gets the shared instance here.
            return locReturnValue;
        }


        /// <summary>
        /// The string is first copied into a char array by GetChars, then counted.
        /// </summary>
        public virtual int GetByteCount(string str)
        {
            return GetByteCount(GetChars(str));
        }

        public virtual int GetByteCount(IArray<char> chars)
        {
            return this.GetByteCount(chars, 0, chars.Length());
        }

        public virtual int GetByteCount(IArray<char> chars, int index, int count)
        {
            return this.GetByteCount(chars.RawData(), index, count);
        }

        public virtual IArray<byte> GetBytes(string str)
        {
            return GetBytes(GetChars(str));
        }

        public virtual IArray<byte> GetBytes(IArray<char> chars)
        {
            return this.GetBytes(chars, 0, chars.Length());
        }

        /// <summary>
        /// Allocates exactly GetByteCount bytes for the range, then encodes into them starting at
        /// index 0.
        /// </summary>
        public virtual IArray<byte> GetBytes(IArray<char> chars, int index, int count)
        {
            IArray<byte> locReturnValue = otObjectFactory.CreateArray<byte>(this.GetByteCount(chars, index, count));

            this.GetBytes(chars, index, count, locReturnValue, 0);

            return locReturnValue;
        }

        public virtual int GetBytes(string chars, int charIndex, int charCount, IArray<byte> intoBytes, int atByteIndex)
        {
            return GetBytes(GetChars(chars), charIndex, charCount, intoBytes, atByteIndex);
        }


        public virtual int GetBytes(IArray<char> chars, int charIndex, int charCount, IArray<byte> intoBytes, int atByteIndex)
        {
            return this.GetBytes(chars.RawData(), charIndex, charCount, intoBytes.RawData(), atByteIndex);
        }

        public virtual int GetCharCount(IArray<byte> bytes)
        {
            return this.GetCharCount(bytes, 0, bytes.Length());
        }

        public virtual int GetCharCount(IArray<byte> bytes, int index, int count)
        {
            return this.GetCharCount(bytes.RawData(), index, count);
        }

        /// <summary>
        /// Static helper that copies the string's characters into a new IArray; the string
        /// overloads use it before encoding or counting.
        /// </summary>
        public static IArray<char> GetChars(string str)
        {
            char[] rawData = str.ToCharArray();
            return otObjectFactory.CreateArray<char>(rawData, rawData.Length, false);
        }

        public virtual IArray<char> GetChars(IArray<byte> bytes)
        {
            return this.GetChars(bytes, 0, bytes.Length());
        }

        /// <summary>
        /// Follows the same pattern as GetBytes: the array is sized by GetCharCount, then decoded
        /// into starting at index 0.
        /// </summary>
        public virtual IArray<char> GetChars(IArray<byte> bytes, int index, int count)
        {
            IArray<char> locReturnValue = otObjectFactory.CreateArray<char>(this.GetCharCount(bytes, index, count));

            this.GetChars(bytes, index, count, locReturnValue, 0);

            return locReturnValue;
        }

        public virtual int GetChars(IArray<byte> bytes, int byteIndex, int byteCount, IArray<char> intoChars, int atCharIndex)
        {
            return this.GetChars(bytes.RawData(), byteIndex, byteCount, intoChars.RawData(), atCharIndex);
        }

        public virtual string GetString(IArray<byte> bytes)
        {
            return this.GetString(bytes, 0, bytes.Length());
        }

        /// <summary>
        /// Decodes the byte range to chars and builds a string from the resulting raw array.
        /// </summary>
        public virtual string GetString(IArray<byte> bytes, int index, int count)
        {
            return new string(this.GetChars(bytes, index, count).RawData());
        }
    }
}
