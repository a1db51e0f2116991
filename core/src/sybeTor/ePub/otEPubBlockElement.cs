/*
 * Holds the stored facts about one block of an ePub document: its word counts, block id, DOM path,
 * word hash, spine id, column-break flag and a location. The location is built either from a file
 * index and offset or from one packed value. The static lookup and the lazy search-word count both
 * reach the product's main ePub through the library singleton and ask its block index. The array
 * index starts unset and is filled in later by the caller through SetBlockArrayIndex.
 */
namespace core.sybeTor.ePub
{
	using core.talleVia.types;
	using core.talleVia.prideDexs;
	using core.talleVia.util;
    using core.sybeTor.library;
	using core.sybeTor.location;
    using core.sybeTor.ePub.index;
	
	// MARK: otEPubBlockElement Class
	class otEPubBlockElement : otObject
	{
        protected long mNumWordsBeforeBlock;
		protected long mNumWordsInBlock;
        protected long mNumSearchWordsInBlock;
        protected long mBlockId;
        protected otString mDOMPath;
        protected otString mWordHash;
        protected otEPubLocation mLocation;
        /// <summary>
        /// Starts at -1 in both constructors, meaning no array position has been assigned yet, and
        /// stays so until SetBlockArrayIndex is called.
        /// </summary>
        protected int mBlockArrayIndex;
        protected bool mOkForColumnBreak;
        protected otString mSpineId;
        private void convHelper()
		{
		}


        /// <summary>
        /// Returns null when the library has no main ePub for the product; otherwise the block
        /// index decides the result for the given block id.
        /// </summary>
        public static otEPubBlockElement GetBlockForDoc(long productId, long blockId)
        {
			otEPubResource ePub = otLibrary.Instance().GetMainEPubFromProductId(productId);
			if (ePub == null)
				{
				return null;
				}
			return ePub.GetBlockIndex().GetBlockWithBlockId(blockId);
        }


       	/// <summary>
       	/// The location comes from a separate file index and file offset for the product.
       	/// </summary>
       	public otEPubBlockElement(long blockId, otString wordHash, otString domPath, long productId, long fileIndex, long fileOffset, long numWordsInBlock, long numWordsBeforeBlock, long numSearchWordsInBlock, bool okForColumnBreak, otString spineId)
         {
            mNumWordsInBlock = numWordsInBlock;
            mNumSearchWordsInBlock = numSearchWordsInBlock;
            mNumWordsBeforeBlock = numWordsBeforeBlock;
            mBlockArrayIndex = -1;
            mBlockId = blockId;
            mDOMPath = domPath;
            mWordHash = wordHash;
            mOkForColumnBreak = okForColumnBreak;
            mLocation = otEPubLocation.CreateFromPhysicalLocation(productId, fileIndex, fileOffset);
            mSpineId = spineId;
         }


        /// <summary>
        /// Same fields as the other constructor, but the location is decoded from a single packed
        /// file-index-and-offset value.
        /// </summary>
        public otEPubBlockElement(long blockId, otString wordHash, otString domPath, long productId, long packedFileIndexOffset, long numWordsInBlock, long numWordsBeforeBlock, long numSearchWordsInBlock, bool okForColumnBreak, otString spineId)
        {
            mNumWordsInBlock = numWordsInBlock;
            mNumWordsBeforeBlock = numWordsBeforeBlock;
            mNumSearchWordsInBlock = numSearchWordsInBlock;
            mBlockArrayIndex = -1;
            mBlockId = blockId;
            mDOMPath = domPath;
            mWordHash = wordHash;
            mOkForColumnBreak = okForColumnBreak;
            mLocation = otEPubLocation.CreateFromPackedFileIndexOffsetLocation(productId, packedFileIndexOffset);
            mSpineId = spineId;
        }


        public virtual bool IsOkForColumnBreak()
        {
            return mOkForColumnBreak;
        }


		public virtual otString GetDomPathAsString()
		{
            return mDOMPath;
        }


		public virtual long GetBlockId()
		{
            return mBlockId;
        }


		public virtual otString GetWordHash()
		{
			return mWordHash;
        }


		public virtual otEPubLocation GetLocation()
		{
			return mLocation;
        }


		public virtual int GetBlockArrayIndex()
		{
            return mBlockArrayIndex;
		}
		

		public virtual void SetBlockArrayIndex(int index)
		{
			mBlockArrayIndex = index;
		}


		public virtual long GetNumWordsBeforeBlock()
		{
            return mNumWordsBeforeBlock;
		}


        public virtual long GetNumSearchWordsInBlock()
		{
            // A negative count means the value is not yet known, so it is worked out on first use
            // and then cached in the field. For example, with the field at -1, 40 words in the
            // block and no ePub or no index found, the method stores and returns 40, and later
            // calls skip the lookup. If the index also reports a negative value, the same fallback
            // to the plain word count applies.
            if (mNumSearchWordsInBlock < 0)
			{
				otEPubResource ePub = otLibrary.Instance().GetMainEPubFromProductId(mLocation.GetProductId());
				if (ePub != null)
				{
					otEPubBlockIndex index = ePub.GetBlockIndex();
					if (index != null)
					{
						mNumSearchWordsInBlock = index.GetNumSearchWordsInBlock(this);
					}
				}
				if (mNumSearchWordsInBlock < 0)
				{
					mNumSearchWordsInBlock = mNumWordsInBlock;
				}
			}
			return mNumSearchWordsInBlock;
        }


		public virtual long GetNumWordsInBlock()
		{
			return mNumWordsInBlock;
        }


		public virtual otString GetSpineId()
		{
			return mSpineId;
		}
	}
}
