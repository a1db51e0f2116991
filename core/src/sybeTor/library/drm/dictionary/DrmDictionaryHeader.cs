/*
 * Holds the fixed fields at the top of a DRM dictionary header: version 1 and 200 spare shorts,
 * all zero, which BuildHeader writes after the version and dictionary count.
 */
using core.talleVia.file;
using core.talleVia.util;
using core.talleVia.prideDexs;
using core.talleVia.types;

namespace core.sybeTor.library.drm.dictionary
{
    internal class DRMDictionaryHeaderInfo: otObject {
        protected int startingWordNumber;
        protected int endingWordNumber;
        protected int recordNumber;
        protected int jumpTableIndex;

        public DRMDictionaryHeaderInfo(int start, int end, int record, int jumpTableIndex) {}
    }
    
    internal class DRMDictionaryHeader: otObject 
    {
        public short version;
        public short numDictionaries;
        public short[] spares;

        public DRMDictionaryHeader() {
            numDictionaries = 0;			
			version	= 1;
			// The 200 entries match the 200 spares BuildHeader writes and the 404-byte fixed part
			// counted in GetDictHeaderAndFirstJumpTableSize.
			spares	= new short[200/*kDictionaryHeader_maxNumberRecords*/];
			for( int i = 0; i < 200; i++ ) {
				spares[i] = 0;
			}
        }

        /*!
          @brief Sets number of sub-dictionaries in this dictionary section
         */
        public virtual void SetNumberDictionaries(short number)
        {
            numDictionaries = number;
        }
    }

}
