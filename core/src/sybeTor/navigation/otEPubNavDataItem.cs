/*
 * Holds one row of SQL-backed TOC data: title, location, word count, its own index, its parent
 * index and whether it is a leaf. It also computes how far a word location lies into the section
 * that starts at this item.
 */
using core.sybeTor.ePub;
using core.sybeTor.ePub.index;
using core.sybeTor.library;
using core.sybeTor.location;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;

namespace core.sybeTor.navigation
{
	class otEPubNavDataItem : otObject
	{
		protected otMutableString mTitle;

		protected long mWordCount;

		protected otDocumentLocation mLocation;

		protected long mIndex;

		protected long mParentIndex;

		protected bool mIsTocItem;

		protected bool mIsLeaf;

		public otEPubNavDataItem(otDocumentLocation location, otMutableString title, long index)
		{
			// Non-TOC form: zero word count, parent index -1, and not a leaf.
			Init(location, title, 0L, index, -1L, false, false);
		}

		public otEPubNavDataItem(otDocumentLocation location, otMutableString title, long wordCount, long index, long parent, bool isLeaf)
		{
			Init(location, title, wordCount, index, parent, isLeaf, true);
		}

		public virtual void Init(otDocumentLocation location, otMutableString title, long wordCount, long index, long parent, bool isLeaf, bool isTOC)
		{
			mTitle = title;
			mLocation = location;
			mIndex = index;
			mParentIndex = parent;
			mIsLeaf = isLeaf;
			mIsTocItem = isTOC;
			mWordCount = wordCount;
		}

		public virtual otMutableString getTitle()
		{
			return mTitle;
		}

		public virtual long getWordCount()
		{
			return mWordCount;
		}

		public virtual otDocumentLocation getLocation()
		{
			return mLocation;
		}

		public virtual long getParentIndex()
		{
			return mParentIndex;
		}

		public virtual long getIndex()
		{
			return mIndex;
		}

		public virtual bool isLeaf()
		{
			return mIsLeaf;
		}

		public virtual float getPercentProgressForLocation(otEPubWordLocation wordLoc)
		{
			float wordCount = getWordCount();
			// The EPUB is looked up from the product id of the word location passed in, not from
			// this item's own location.
			otEPubResource epub = otLibrary.Instance().GetMainEPubFromProductId(wordLoc.GetProductId());
			otEPubBlockIndex blockIndex = epub == null ? null : epub.GetBlockIndex();
			otDocumentLocation location = getLocation();
			otEPubWordLocation startLocation = location == null ? null : location.GetWordLocation();
			if (blockIndex != null && startLocation != null && startLocation.IsBefore(wordLoc))
			{
				// Divides the words from this item's start to wordLoc by the item's word count;
				// for example, 250 words into a 1000-word section gives 0.25. A target at or
				// before the start, or a missing EPUB, block index or start location, gives 0.
				return blockIndex.GetNumWordsBetweenWordLocations(startLocation, wordLoc) / wordCount;
			}
			return 0f;
		}
	}

}
