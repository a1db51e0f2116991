using System;
using core.talleVia.types;
using core.deprecated.dortaRia.common;
using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.prideDexs;

namespace core.talleVia.file
{
    internal class otByteParser : otObject
    {

        //#####################################################
        //#########################FIELDS######################
        // accessed by C++
        /// <summary>Raw data</summary>
        protected byte[] mData;
        /// <summary>Current index into data array</summary>
        protected int mIndex;
        /// <summary>Length of the object</summary>
        protected int mLength;
        /// <summary>Size of the object in bytes</summary>
        protected int mSize;

		public otByteParser() {
			mData = null;
			mSize = 0;
			mIndex = 0;
			mLength = 0;
		}
		
//#####################################################
//#########################COMOP#######################
// accessed by C++

        /** initialize the data and set the index to 0. */
        public virtual void Initialize(byte[] data)
        {
            mData = data;

            //set the offset (cache)
            mIndex = 0;
        }

        public virtual void Initialize(byte[] data, int size)
        {
            mData = data;
            //set the index at 0
            mIndex = (0);
            //set the size
            mSize = size;
        }

        /** reset the byte parser object back to offset 0. */
        public virtual void Reset()
        {
            mIndex = 0;
        }

        public virtual int GetSize()
        {
            return mSize;
        }

		#region CataTAT
		//#################################################################
        //# CataTAT-specific methods
        //#################################################################
		

        /** reads in 16-byte header. true if header was present, false is not. */
        public virtual bool GetBeginSection_FromArm(int id)
        {
            //for now, just check magic number; ignore rest.
            if (NextByteAsInt() != 0xAB)
            {
                return false;
            }

            if (NextByteAsInt() != 0xCD)
            {
                return false;
            }

            if (NextByteAsInt() != 0xAB)
            {
                return false;
            }

            if (NextByteAsInt() != 0xCD)
            {
                return false;
            }

            if (NextInt16_FromArm() != id)
            {
                return false;
            }

            if (NextInt16_FromArm() != 1)
            {
                return false;
            }

            NextInt16_FromArm();
            NextInt16_FromArm();
            NextInt16_FromArm();
            NextInt16_FromArm();

            return true;
        }

        #endregion //CataTAT

		
		public virtual void SkipByte (int numBytes) {
			mIndex += numBytes;
		}
		
		public virtual void SkipWord (int numWords) {
			mIndex += numWords * 2;
		}

//############################################################
        //***********************INDEX*****************************
        /** return the current index. */
        public virtual int Index()
        {
            return mIndex;
        }

            //******** BYTE CONVERSION METHODS ***************************
            /** convert a byte value to an int according to it's signedness. this is to fix
                a problem with the signedness of byte. */
        public virtual int byteToInt(byte b)
        {
            return (0xFF&b);
        }

        /** convert a short value to an int according to it's signedness.
        this is a cludge to convert a short slower into int because object c
        might be using 16-bit shorts and java would be signed unless I did this conversion.
             */
        public virtual int shortToInt(short s)
        {
            return (0xFFFF&s);
        }
 
        public virtual byte NextByte()
        {
            if (mIndex < 0 || mData == null)
            {
                return 0;
            }
            else
            {
                byte ret = mData[mIndex];
                mIndex++;
                return ret;
            }
        }



        /** converts the next byte with special conversion method. negative numbers are now unsigned. */
        public virtual int NextByteAsInt()
        {
            if (mIndex < 0 || mData == null)
            {
                return 0;
            }

            //prematurely convert byte to int very quickly
            int ret = (0xFF&mData[mIndex]);
            mIndex++;
            return ret;
        }


        /** Attempts to read a number from the data. FALSE if 0, TRUE otherwise. */
        public virtual bool NextByteAsBool()
        {
            if (mIndex < 0 || mData == null)
            {
                return false;
            }

            byte b = (mData[mIndex]);
            mIndex++;

            if (b == 0)
            {
                return false;
            }

            return true;
        }

        /** Reads a 16-bit value, but interprets it as if it is big endian
            and not little endian. use this method when dealing with file
            format data. */
        public virtual int NextInt16_From68k()
        {
            if (mIndex < 0 || mData == null)
            {
                return 0;
            }

            int upper = (0xFF & mData[mIndex++]);
            int lower = (0xFF & mData[mIndex++]);

            return (short)(((upper) << 8) | (lower));
        }

        /** Reads a 32-bit value, but it is in big endian rather than little endian
        format (for file data). */
        public virtual int NextInt32_From68k()
        {
            if (mIndex < 0 || mData == null)
            {
                return 0;
            }

            int upper = (0xFF & mData[mIndex++]);
            int lower = (0xFF & mData[mIndex++]);

            int lower2 = (0xFF & mData[mIndex++]);
            int lower3 = (0xFF & mData[mIndex++]);

            return ((upper) << 24) | ((lower) << 16) |
                 ((lower2) << 8) | (lower3);
        }

        /** Reads at a particular index in words, but it is in big endian rather than little
        endian format (for file data). */
        public virtual int Int16AtIndex_From68k(int index)
        {
            if (mIndex + (index * 2) < 0 || mData == null)
            {
                return 0;
            }

            byte b1 = mData[mIndex + (index * 2)];
            byte b2 = mData[mIndex + (index * 2 + 1)];
            int upper = byteToInt(b1);
            int lower = byteToInt(b2);

            return (((upper) << 8) | (lower));
        }

        /** parses the next wchar_length amount on the buffer. */
        public virtual void ParseWcharString_FromArm(char[] buffer, int wchar_length)
        {
            if (mIndex < 0 || mData == null)
            {
                return;
            }
            

            for (int i = 0; i < wchar_length; i++)
            {
                
                buffer[i] = BitConverter.ToChar(mData, mIndex);
                mIndex += 2;
            }
        }

        /* Reads 16-bit values assuming that the given LCData object already
         *  contains its data. The result is the next 16-bit integer.
         */
        public virtual int NextInt16_FromArm()
        {
            int ret = 0;
            if (mIndex < 0 || mData == null)
            {
                return ret;
            }

            if(mIndex >= mData.Length)
            {
                return ret;
            }

            ret = BitConverter.ToUInt16(mData, mIndex);
            mIndex += 2;
            return ret;
        }

        /** peeks at the next Int16 but doesn't increase the index */
        public virtual int ViewNextInt16_FromArm()
        {
            if (mIndex < 0 || mData == null)
            {
                return 0;
            }

            return (int)BitConverter.ToUInt16(mData, mIndex);
        }

        /* Reads two 16-bit values, high word first, assuming that the given LCData object already contains its data.
         * The result is the next 32-bit integer.
         */
        public virtual int NextInt32_HighWordFirst()
        {
            if (mIndex < 0 || mData == null)
            {
                return 0;
            }

            if ((mIndex + 2) >= mData.Length)
            {
                return 0;
            }

            int ret = (BitConverter.ToUInt16(mData, mIndex) << 16) | BitConverter.ToUInt16(mData, mIndex + 2);
            mIndex += 4;
            return ret;
        }

        /* Reads 32-bit values assuming that the given LCData object already contains its data.
         * The result is the next 32-bit integer.
         */
        public virtual int NextInt32_FromArm()
        {
            int ret = 0;
            if (mIndex < 0 || mData == null)
            {
                return ret;
            }

            ret = BitConverter.ToInt32(mData, mIndex);
            mIndex += 4;
            return ret;
        }

        /** sets the index in words (not 32-bits, 16-bits.) */
        public virtual void SetIndexInWords(int offset)
        {
            mIndex = offset * 2; //make it 2.
        }

        public virtual int GetIndexInWords()
        {
            return mIndex / 2;
        }

        /** Get a 16-bit unsigned value from the LC data using Int16AtIndex_FromArm(int index). The index of the value
          * to be retrieved is given in words, so 0 returns the first int, 1 is the second, etc.
          */
        public virtual int Int16AtIndex_FromArm(int index)
        {
            if (index < 0 || mData == null)
            {
                return 0;
            }

            index *= 2;
            return BitConverter.ToUInt16(mData, index);
        }

        /** Get a signed 32-bit value from the LC data using Int32AtIndex_FromArm(int index). The index of the value
          * to be retrieved is given in words, so 0 returns the first int, 1 is the second, etc.
          */
        public virtual int Int32AtIndex_FromArm(int index)
        {
            if (index < 0 || mData == null)
            {
                return 0;
            }

            index *= 2;
            return BitConverter.ToInt32(mData, index);
        }

        /** slower writing methods. */
        public virtual void PutInt16AtIndex_Arm(short w, int index)
        {
            if (index < 0 || mData == null)
            {
                return;
            }

            //lower
            mData[index] = (byte)((w) & 0xFF);
            index++;
            //upper
            mData[index] = (byte)((w & 0xFF00) >> (byte)8);
        }

        public virtual void PutInt32AtIndex_Arm(int w, int index)
        {
            if (index < 0 || mData == null)
            {
                return;
            }

            //lower
            mData[index] = (byte)((w) & 0xFF);
            index++;

            //second
            mData[index] = (byte)((w & 0xFF00) >> (byte)8);
            index++;

            //third
            mData[index] = (byte)((w & 0xFF0000) >> (byte)16);
            index++;

            //upper
            mData[index] = (byte)((w & 0xFF000000) >> (byte)24);
        }
		
        //#########################################################
        //**************************UTIL**********************************

        /** given a string, read it as hexadecimal and store it in the object. */
        public virtual void Infuse(otMutableString data)
        {
            byte left, right;
            right = 0;
            left = 0;
            int size = data.Length();

            

            for (int i = 0; i < (size / 2); i++)
            {
                left = CharToValue(data.CharAt(i * 2)); //equivalent to data[i*2]
                
                right = CharToValue(data.CharAt((i * 2) + 1));

                byte converted = (byte)(left << 4 & 0xF0);
                right  &= (0xF);
                byte c = (byte)(converted  + right);

                mData[i] = c;
            }

        }

        /** Attempts to parse the number as a fixed length string. */
        public virtual otMutableString GetStringAsWords(int lenInWords)
        {
            //If length is 0 or unknown, no more strings
            if (lenInWords == 0)
            {
                return null;
            }
            else
            {
                //Get string
                otMutableString ret = otMutableString.CreateMutableString(lenInWords * 2);

                for (int i = 0; i < lenInWords; i++)
                {
                    int temp = NextInt16_FromArm();

                    if (temp != 0)
                    {
                        char tempChar = (char)temp;
                        ret.Append(tempChar);
                    }
                   
                }

                return ret;
            }

        }

        public virtual otMutableString GetStringAsBytes(int lenInWords)
        {
            //If length is 0 or unknown, no more strings
            if (lenInWords == 0)
            {
                return null;
            }
            else
            {
                //Get string
                otMutableString ret = otMutableString.CreateMutableString(lenInWords*2);

                int sizeInBytes = lenInWords*2;

                for (int i = 0; i < sizeInBytes; i++)
                {
                    int temp = NextByte();

                    if (temp != 0)
                    {
                        char tempChar = (char)temp;
                        ret.Append(tempChar);
                    }

                }

                return ret;
            }

        }


        private byte CharToValue(char c)
        {
            byte val = 0;
            switch ((byte)(c & 0xFF))
            {
                case (byte)'0':
                    val = 0;
                    break;
                case (byte)'1':
                     val = 1;
                    break;
                case (byte)'2':
                    val = 2;
                    break;
                case (byte)'3':
                    val = 3;
                    break;
                case (byte)'4':
                    val = 4;
                    break;
                case (byte)'5':
                    val = 5;
                    break;
                case (byte)'6':
                    val = 6;
                    break;
                case (byte)'7':
                    val = 7;
                    break;
                case (byte)'8':
                    val = 8;
                    break;
                case (byte)'9':
                    val = 9;
                    break;
                case (byte)'A':
                case (byte)'a':
                    val = 10;
                    break;
                case (byte)'B':
                case (byte)'b':
                    val = 11;
                    break;
                case (byte)'C':
                case (byte)'c':
                    val = 12;
                    break;
                case (byte)'D':
                case (byte)'d':
                    val = 13;
                    break;
                case (byte)'E':
                case (byte)'e':
                    val = 14;
                    break;
                case (byte)'F':
                case (byte)'f':
                    val = 15;
                    break;
            }

            return val;
        }



        /** reads a binary integer saved in our file format (big endian, but *unsigned* (no zigzagging)) */
        public static int readIntBigEndian(byte[] byteArray, int offset)
        {
            int b0 = byteArray[offset];
            int b1 = byteArray[offset + 1];
            int b2 = byteArray[offset + 2];
            int b3 = byteArray[offset + 3];

            if (b0 < 0)
                b0 += 256;
            if (b1 < 0)
                b1 += 256;
            if (b2 < 0)
                b2 += 256;
            if (b3 < 0)
                b3 += 256;

            return ((b0 << 24) | (b1 << 16) | (b2 << 8) | (b3));
        }

        public static int readIntBigEndian(IReadStream ds, byte[] byteArray, int offset)
        {
            int value = 0;

            if (ds.Read(byteArray, offset, 4) == 4)
			{
                value = otByteParser.readIntBigEndian(byteArray, offset);
			}

            return value;
        }
    }
}
