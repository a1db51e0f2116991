/*
 * Holds the fixed header of a Palm database file and converts it to and from bytes in 68k byte
 * order. read fills the fields from an otByteParser, and write emits them to an otByteBuilder in
 * the same sequence. DBSize reports the 78 bytes that write produces. SetThePalmHeader fills the
 * fields for a new file, while Clear and Copy reset or duplicate them. The record count is kept in
 * two fields, a 16-bit one and a 32-bit fallback, and SetThePalmHeader, write and read keep these
 * two consistent.
 */
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.@file;


namespace core.sybeTor.bookDatabase
{
    class PalmPilotDb:otObject
    {
        /// <summary>
        /// Fixed 32-slot name; each slot is read and written as one byte, so any character above
        /// 255 loses its high bits on write.
        /// </summary>
        public char[] sPalmName;
        public int attributes;
        public int version;
        public int dwTime1;
        public int dwNumRecs2;    //  used if wNumRec is 0
        public int dwTime3;
        public int dwLastSync;
        public int ofsSort;
        public int ofsCatagories;
        public int dwType;
        public int dwCreator;
        public long ot_DeprecatedDocId;
        public int otCateogory;
        public int otDBVersion;
        public int wNumRecs;

        private void convHelper()
        {

        }

        public PalmPilotDb()
		{
			// Allocated before Clear runs, because Clear writes all 32 slots of this array.
			sPalmName = new char[32];			//  32 [start -> 31]
			Clear();
		}

		public virtual int GetNumRecs()
		{
			return wNumRecs;
		}

		public virtual int GetCreatorId()
		{
			return dwCreator;
		}

		public virtual long Get_DeprecatedDocId()
		{
			return ot_DeprecatedDocId;
		}


		public virtual void  Clear()
		{
            for (int a =0; a < 32; ++a)
				sPalmName[a] = (char)0;
			attributes = 0;					//  2 [32 -> 33]
			version = 0;					//  2 [34 -> 35]
			dwTime1 = 0;					//  4 [36 -> 39]
			dwNumRecs2 = 0;					//  4 [40 -> 43]
			dwTime3 = 0;					//  4 [44 -> 47]
			dwLastSync = 0;					//  4 [48 -> 51]
			ofsSort = 0;					//  4 [52 -> 55]
			ofsCatagories = 0;				//  4 [56 -> 59]
			dwType = 0;						//  4 [60 - > 63]
			dwCreator = 0;					//  4 [64 - > 67]
			ot_DeprecatedDocId = 0;				//  8 [68 -> 75]
			otCateogory = 0;				//  2 [76 -> 77]
			otDBVersion = 0;				//  2 [78 -> 79]
			wNumRecs = 0;					//  2 [80 -> 81]
		}


		public virtual void  Copy(PalmPilotDb src)
		{
			Clear();
			if (src != null)
			{
				for (int a = 0; a < 32; a++)
					sPalmName[a] = src.sPalmName[a];

				attributes = src.attributes;
				version = src.version;
				dwTime1 = src.dwTime1;
				dwNumRecs2 = src.dwNumRecs2;
				dwTime3 = src.dwTime3;
				dwLastSync = src.dwLastSync;
				ofsSort = src.ofsSort;
				ofsCatagories = src.ofsCatagories;
				dwType = src.dwType;
				dwCreator = src.dwCreator;
				ot_DeprecatedDocId = src.ot_DeprecatedDocId;
				otCateogory = src.otCateogory;
				otDBVersion = src.otDBVersion;
				wNumRecs = src.wNumRecs;
			}
		}


		/// <summary>
		/// 78 = 32 name bytes + two 16-bit fields (4) + nine 32-bit fields (36) + three 16-bit
		/// fields (6), which is exactly the count write emits.
		/// </summary>
		public virtual int DBSize()
		{
			return 78;
		}
    

		public virtual void  SetThePalmHeader(otMutableString filename, int numRecords, long _DeprecatedDocId, int Category, int FileCreationTime)
		{
			filename.GetCharString(sPalmName, 32);
			// The last slot is forced to NUL after the copy, so at most 31 name characters
			// survive.
			sPalmName[32 -1] = '\0';
			attributes = 0;
			version = 1;
			dwTime1 = 0;
			dwNumRecs2 = 0;
			dwTime3 = FileCreationTime;
			dwLastSync = 0;
			ofsSort = 0;
			ofsCatagories = 0;					//  Catagory for HotSync
			dwType = 1145132097;						//  DATA, do not change!
			dwCreator = 1112097347;						//   BIBC, do not change
			ot_DeprecatedDocId = _DeprecatedDocId;
			// Only the low four bits are kept; for example, a Category of 18 is stored as 2.
			otCateogory = (Category & 15);

			otDBVersion = 14;							//  last update bumped to 14, for version 7.5
			// Counts of 65535 or more don't fit the 16-bit slot, so they also go into the 32-bit
			// field. write then emits 0 for the 16-bit count, and read restores the full value.
			// For 70000 records, write puts out 70000 and 0, and read turns that 0 back into
			// 70000.
			if (numRecords >= 0xFFFF)
				dwNumRecs2 = numRecords;
			wNumRecs = numRecords;
		}
    
		public virtual bool read(otByteParser parser)
		{
			for (int a = 0; a < 32; ++a)
			{
				sPalmName[a] = (char)parser.NextByte();
			}
			// These 16-bit values are narrowed to short, so stored values of 0x8000 and above come
			// back negative.
			attributes = (short)parser.NextInt16_From68k();					//  2 [32 -> 33]
			version = (short)parser.NextInt16_From68k();					//  2 [34 -> 35]
			dwTime1 = parser.NextInt32_From68k();								//  4 [36 -> 39]
			dwNumRecs2 = parser.NextInt32_From68k();							//  4 [40 -> 43]
			dwTime3 = parser.NextInt32_From68k();								//  4 [44 -> 47]
			dwLastSync = parser.NextInt32_From68k();							//  4 [48 -> 51]
			ofsSort = parser.NextInt32_From68k();								//  4 [52 -> 55]
			ofsCatagories = parser.NextInt32_From68k();						//  4 [56 -> 59]
			dwType = parser.NextInt32_From68k();								//  4 [60 - > 63]
			dwCreator = parser.NextInt32_From68k();							//  4 [64 - > 67]
			ot_DeprecatedDocId = parser.NextInt32_From68k();						//  8 [68 -> 75]
			otCateogory = parser.NextInt16_From68k();							//  2 [76 -> 77]
			otDBVersion = parser.NextInt16_From68k();							//  2 [78 -> 79]
			wNumRecs = parser.NextInt16_From68k();								//  2 [80 -> 81]
			// A zero 16-bit count means the real count is in the 32-bit field, which is how write
			// stores large counts.
			if (wNumRecs == 0)
			{
				wNumRecs = dwNumRecs2;
			}
			return true;
		}


		public virtual bool write(otByteBuilder byteBuilder)
		{
			for (int a = 0; a < 32; ++a)
			{
				byteBuilder.PutNextByte((byte)sPalmName[a]);
			}
			byteBuilder.PutNextInt16_68k(attributes);					//  2 [32 -> 33]
			byteBuilder.PutNextInt16_68k(version);					//  2 [34 -> 35]
			byteBuilder.PutNextInt32_68k(dwTime1);								//  4 [36 -> 39]
			byteBuilder.PutNextInt32_68k(dwNumRecs2);							//  4 [40 -> 43]
			byteBuilder.PutNextInt32_68k(dwTime3);								//  4 [44 -> 47]
			byteBuilder.PutNextInt32_68k(dwLastSync);							//  4 [48 -> 51]
			byteBuilder.PutNextInt32_68k(ofsSort);								//  4 [52 -> 55]
			byteBuilder.PutNextInt32_68k(ofsCatagories);						//  4 [56 -> 59]
			byteBuilder.PutNextInt32_68k(dwType);								//  4 [60 - > 63]
			byteBuilder.PutNextInt32_68k(dwCreator);							//  4 [64 - > 67]
			byteBuilder.PutNextInt32_68k((int)ot_DeprecatedDocId);						//  8 [68 -> 75]
			byteBuilder.PutNextInt16_68k(otCateogory);							//  2 [76 -> 77]
			byteBuilder.PutNextInt16_68k(otDBVersion);							//  2 [78 -> 79]
			// Any nonzero 32-bit count takes precedence, so the 16-bit slot is written as 0; that
			// makes read fall back to the 32-bit value.
			if (dwNumRecs2 > 0)
				byteBuilder.PutNextInt16_68k(0);
			else
				byteBuilder.PutNextInt16_68k(wNumRecs);							//  2 [80 -> 81]
			return true;
		}
    }
}
