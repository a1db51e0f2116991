/*
 * Holds a search hit as a product id, a block id and a word count, counted either from the start
 * of the block or from the start of a verse. Block ids and counts are normalized lazily: the first
 * getter call runs CheckForBlockBoundaryInVerse, which carries a count that overruns its block
 * into the following blocks of the same spine item. The word location is converted on demand
 * through otSearchLocationConverter and cached, while the verse location is set from outside; both
 * are handed out as copies. IsEqual and CompareToObject read the raw fields, so they compare
 * whatever state the boundary check has or has not reached.
 */
using core.sybeTor.ePub;
using core.sybeTor.ePub.contentParsing.writers;
using core.sybeTor.ePub.index;
using core.sybeTor.ePub.util;
using core.sybeTor.library;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using System;
using System.Diagnostics;

namespace core.sybeTor.location
{
    /// <summary>
    /// A verse-relative hit has mSearchResultsWordCountInVerse &gt;= 0. A block-relative hit keeps
    /// that field at -1 and uses mSearchResultsWordCountInBlock instead.
    /// </summary>
    [DebuggerDisplay("({mBlockId}, ~{mApproximateWordCountInBlock}) {mVerseLocation}")]
    class otEPubSearchResultLocation : otLogicalLocation, IEPubSearchResultLocation
    {
        /// <summary>
        /// The block id and all counts use -1 as "not set", and IsEmpty relies on these values.
        /// </summary>
        protected long mBlockId; 
        protected long mApproximateWordCountInBlock;
        protected long mSearchResultsWordCountInBlock;
        protected long mSearchResultsWordCountInVerse;

        /// <summary>
        /// Cache for the block found by GetEnclosingBlock.
        /// </summary>
        protected otEPubBlockElement mBlock;
        /// <summary>
        /// Set once the boundary walk has run, so later getter calls do not repeat it.
        /// </summary>
        protected bool mDoneBlockBoundaryInVerseCheck;
        protected bool mIgnoreBlockBoundayCheck;
        protected otVerseLocation mVerseLocation;
        protected otEPubWordLocation mWordLocation;

        protected int mSearchHitId;

        private void convHelper() // Helper method to assist in conversion from C++. This method does nothing.
        {
        }

        /// <summary>
        /// The approximate count starts equal to the block count, which gives the boundary check a
        /// count to walk across blocks. The verse count stays -1, which marks the hit as
        /// block-relative.
        /// </summary>
        public static otEPubSearchResultLocation CreateWithBlockIdAndSearchWordCountFromStartOfBlock(long productId, long blockId, long searchWordCountInBlock, int searchHitId)
        {
            return new otEPubSearchResultLocation(productId, searchHitId) { mBlockId = blockId, mSearchResultsWordCountInBlock = searchWordCountInBlock, mApproximateWordCountInBlock = searchWordCountInBlock };
        }

        /// <summary>
        /// Leaves the block count at -1. The hit stays verse-relative until the boundary check
        /// moves it into a later block, which resets the verse count to -1.
        /// </summary>
        public static otEPubSearchResultLocation CreateWithBlockIdAndSearchWordCountFromStartOfVerse(long productId, long blockId, long approximateWordCountInBlock, long searchWordCountInVerse, int searchHitId)
        {
            return new otEPubSearchResultLocation(productId, searchHitId) { mBlockId = blockId, mSearchResultsWordCountInVerse = searchWordCountInVerse, mApproximateWordCountInBlock = approximateWordCountInBlock };
        }

        /// <summary>
        /// Every field starts at its "not set" value. The factories then assign the counts through
        /// object initializers, which run after this body.
        /// </summary>
        protected otEPubSearchResultLocation(long productId, int searchHitId)
            : base(productId)
        {
            mDoneBlockBoundaryInVerseCheck = false;
            mBlockId = -1L;
            mVerseLocation = null;
            mBlock = null;
            mApproximateWordCountInBlock = -1L;
            mSearchResultsWordCountInBlock = -1L;
            mSearchResultsWordCountInVerse = -1L;
            mWordLocation = null;
            mIgnoreBlockBoundayCheck = false;
            mSearchHitId = searchHitId;
        }
        /// <summary>
        /// Walks forward while the approximate count reaches or passes the current block's
        /// search-word total. Example: block 10 holds 50 search words and block 11 holds 30, both
        /// in the same spine item. A count of 65 becomes 15 in block 11, and the loop stops because
        /// 15 &lt; 30. Any step clears the verse count, so the hit becomes block-relative, with the
        /// block count equal to the remaining approximate count.
        /// </summary>
        protected virtual void CheckForBlockBoundaryInVerse()
        {
            // When ignoring is on, the done flag is never set, so every getter comes back here and
            // returns without touching the fields.
            if (mIgnoreBlockBoundayCheck)
            {
                return;
            }
            if ((!mDoneBlockBoundaryInVerseCheck))
            {
                otEPubBlockIndex blockIndex = otLibrary.Instance().GetMainEPubFromProductId(mProductId).GetBlockIndex();
                otEPubBlockElement blockWithBlockID = blockIndex.GetBlockWithBlockId(mBlockId);
                while (((blockWithBlockID != null) && (mApproximateWordCountInBlock >= blockWithBlockID.GetNumSearchWordsInBlock())))
                {
                    mSearchResultsWordCountInVerse = -1;
                    mApproximateWordCountInBlock -= (int)blockWithBlockID.GetNumSearchWordsInBlock();
                    mSearchResultsWordCountInBlock = mApproximateWordCountInBlock;
                    mBlockId++;
                    otString spineId = blockWithBlockID.GetSpineId();
                    blockWithBlockID = blockIndex.GetBlockWithBlockId(mBlockId);
                    // The walk may not leave the spine item. If the next block is missing or has
                    // another spine id, the block id steps back and the loop ends, keeping the
                    // count already reduced.
                    if (((blockWithBlockID == null) || (!blockWithBlockID.GetSpineId().Equals((string)spineId, false))))
                    {
                        mBlockId--;
                        blockWithBlockID = null;
                    } 
                     
                } 
                mDoneBlockBoundaryInVerseCheck = true;
            } 
             
        } 

        public virtual void SetIgnoreCheckingBlockBoundaries(bool ignoreBlockBoundaryCheck)
        {
            mIgnoreBlockBoundayCheck = ignoreBlockBoundaryCheck;
        }

        /// <summary>
        /// True when the hit is still counted from a verse start after normalization; crossing a
        /// block boundary turns it false.
        /// </summary>
        public virtual bool IsWordCountForVerse()
        {
            if ((!mDoneBlockBoundaryInVerseCheck))
            {
                this.CheckForBlockBoundaryInVerse();
            } 
             
            return (mSearchResultsWordCountInVerse >= 0);
        } 

        public virtual long GetBlockId()
        {
            if ((!mDoneBlockBoundaryInVerseCheck))
            {
                this.CheckForBlockBoundaryInVerse();
            } 
             
            return mBlockId;
        } 

        public virtual long GetApproximateWordCountInBlock()
        {
            if ((!mDoneBlockBoundaryInVerseCheck))
            {
                this.CheckForBlockBoundaryInVerse();
            } 
             
            return mApproximateWordCountInBlock;
        } 

        public virtual long GetSearchResultsWordCountInBlock()
        {
            if ((!mDoneBlockBoundaryInVerseCheck))
            {
                this.CheckForBlockBoundaryInVerse();
            } 
             
            return mSearchResultsWordCountInBlock;
        } 

        public virtual long GetSearchResultsWordCountInVerse()
        {
            if ((!mDoneBlockBoundaryInVerseCheck))
            {
                this.CheckForBlockBoundaryInVerse();
            } 
             
            return mSearchResultsWordCountInVerse;
        } 

        /// <summary>
        /// Returns a copy, so callers cannot alter the stored verse location; SetVerseLocation
        /// likewise stores a copy.
        /// </summary>
        public override otVerseLocation CreateVerseLocation()
        {
            return
                otVerseLocation.CreateFromCopy(mVerseLocation);
        }

        public override void SetVerseLocation(otVerseLocation verseLocation)
        {
            mVerseLocation = null;
            mVerseLocation = otVerseLocation.CreateFromCopy(verseLocation);
        }

        /// <summary>
        /// This location has no physical form: creation returns null and SetPhysicalLocation
        /// ignores its argument.
        /// </summary>
        public override otPhysicalLocation CreatePhysicalLocation()
        {
            return null;
        }

        /// <summary>
        /// Normalizes first so the converter sees the final block id and counts. It converts only
        /// once and then returns a copy of the cached result.
        /// </summary>
        public override otEPubWordLocation CreateWordLocation()
        {
            if ((!mDoneBlockBoundaryInVerseCheck))
            {
                this.CheckForBlockBoundaryInVerse();
            } 

            if (mWordLocation == null)
            {
                otSearchLocationConverter converter = new otSearchLocationConverter();
                mWordLocation = converter.Convert(this);
                converter = null;
            }

            return otEPubWordLocation.CreateFromCopy(mWordLocation);
        }

        /// <summary>
        /// A null verse gives false. With doNotIncludeSpecialMappingRange set, a book, chapter or
        /// verse of 220 or more gives false; chapter 220, for example, does. Otherwise the answer
        /// is isBible.
        /// </summary>
        protected virtual bool shouldProcessWholeVerse(otVerseLocation verseLoc, bool isBible, bool doNotIncludeSpecialMappingRange)
        {
            if (verseLoc == null)
            {
                return false;
            } 
             
            if (doNotIncludeSpecialMappingRange)
            {
                if ((((verseLoc.GetBook() >= 220) ||
                            (verseLoc.GetChapter() >= 220)) ||
                            (verseLoc.GetVerse() >= 220)))
                {
                    return false;
                } 
                 
            } 
             
            return isBible;
        }

        public override void SetPhysicalLocation(otPhysicalLocation physicalLocation)
        {
        }

        /// <summary>
        /// Stores the given instance itself, not a copy. Later CreateWordLocation calls return
        /// copies of it instead of converting.
        /// </summary>
        public override void SetWordLocation(otEPubWordLocation wordLocation)
        {
            if ((mWordLocation != wordLocation))
            {
                mWordLocation = null;
                mWordLocation = wordLocation;
            } 
             
        }

        /// <summary>
        /// Looks the block up once and caches it. A negative block id, or a missing EPub resource
        /// or block index, leaves the result null, and a later call tries again.
        /// </summary>
        public virtual otEPubBlockElement GetEnclosingBlock()
        {
            if ((!mDoneBlockBoundaryInVerseCheck))
            {
                this.CheckForBlockBoundaryInVerse();
            }

            if (mBlock == null)
            {
                otEPubResource mainEPubResource = otLibrary.Instance().GetMainEPubFromProductId(mProductId);
                if (mainEPubResource != null)
                {
                    otEPubBlockIndex blockIndex = mainEPubResource.GetBlockIndex();
                    if (((blockIndex != null) &&
                                (mBlockId >= 0)))
                    {
                        mBlock = blockIndex.GetBlockWithBlockId(mBlockId);
                    } 
                     
                } 
                 
            } 
             
            return mBlock;
        }

        /// <summary>
        /// Only another otEPubSearchResultLocation with the same product id can be equal. Verse
        /// locations must match or both be null. Block ids must match, and then the verse counts
        /// are compared if both sides have one, else the block counts. With one verse count at 3
        /// and the other at -1, the block counts decide.
        /// </summary>
        public override bool IsEqual(otObject obj)
        {
            bool retVal = true;
            otEPubSearchResultLocation other = obj as otEPubSearchResultLocation;
            if ((((other != null) &&
                        (GetProductId() == other.GetProductId()))))
            {
                if (((mVerseLocation != null) &&
                            (other.mVerseLocation != null)))
                {
                    retVal = mVerseLocation.IsEqual(other.mVerseLocation);
                }
                else
                {
                    if (((mVerseLocation != null) ||
                                (other.mVerseLocation != null)))
                    {
                        retVal = false;
                    } 
                     
                } 

                if (((mSearchResultsWordCountInVerse >= 0) &&
                            (other.mSearchResultsWordCountInVerse >= 0)))
                {
                    retVal =
                        (retVal &&
                            ((mBlockId == other.mBlockId) &&
                                (mSearchResultsWordCountInVerse == other.mSearchResultsWordCountInVerse)));
                }
                else
                {
                    retVal =
                        (retVal &&
                            ((mBlockId == other.mBlockId) &&
                                (mSearchResultsWordCountInBlock == other.mSearchResultsWordCountInBlock)));
                } 
                 
            }
            else
            {
                retVal = false;
            }  

            return retVal;
        }

        /// <summary>
        /// Starts at -1, which is also the result for another type. Different blocks order by block
        /// id. In the same block, two verse-relative hits compare verse locations and then verse
        /// counts; if only one has a verse location, the result is -1. Two block-relative hits
        /// compare block counts, and a verse-relative hit against a block-relative one gives -1.
        /// Only "greater" sets 1, so a smaller value keeps -1: block 5 count 7 against block 5
        /// count 9 gives -1.
        /// </summary>
        public override long CompareToObject(otSortable other)
        {
            long retVal = -1;
            otEPubSearchResultLocation sortable = other as otEPubSearchResultLocation;
            if (sortable != null)
            {
                if ((sortable.mBlockId == mBlockId))
                {
                    if (((sortable.mSearchResultsWordCountInVerse >= 0) &&
                                (mSearchResultsWordCountInVerse >= 0)))
                    {
                        if (((mVerseLocation != null) &&
                                    (sortable.mVerseLocation != null)))
                        {
                            retVal = mVerseLocation.CompareToObject(sortable.mVerseLocation);
                            if ((retVal == 0))
                            {
                                if ((mSearchResultsWordCountInVerse == sortable.mSearchResultsWordCountInVerse))
                                {
                                    retVal = 0;
                                }
                                else
                                {
                                    if ((mSearchResultsWordCountInVerse > sortable.mSearchResultsWordCountInVerse))
                                    {
                                        retVal = 1;
                                    }
                                    else
                                    {
                                        retVal = -1;
                                    } 
                                     
                                } 
                                 
                            } 
                             
                        }
                        else
                        {
                            if (((mVerseLocation != null) ||
                                        (sortable.mVerseLocation != null)))
                            {
                                retVal = -1;
                            }
                            else
                            {
                                if ((mSearchResultsWordCountInVerse == sortable.mSearchResultsWordCountInVerse))
                                {
                                    retVal = 0;
                                }
                                else
                                {
                                    if ((mSearchResultsWordCountInVerse > sortable.mSearchResultsWordCountInVerse))
                                    {
                                        retVal = 1;
                                    } 
                                     
                                } 

                            } 
                             
                        }
                    }
                    else
                    {
                        if (((sortable.mSearchResultsWordCountInVerse < 0) &&
                                    (mSearchResultsWordCountInVerse < 0)))
                        {
                            if ((sortable.mSearchResultsWordCountInBlock == mSearchResultsWordCountInBlock))
                            {
                                retVal = 0;
                            }
                            else
                            {
                                if ((mSearchResultsWordCountInBlock > sortable.mSearchResultsWordCountInBlock))
                                {
                                    retVal = 1;
                                } 
                                 
                            } 
                             
                        } 

                    } 
                     
                }
                else
                {
                    if ((mBlockId > sortable.mBlockId))
                    {
                        retVal = 1;
                    } 
                    
                } 
                 
            } 
                
            return retVal;
        }

        /// <summary>
        /// True only while every field still holds its constructor value; setting a verse location
        /// or looking up a block makes it non-empty.
        /// </summary>
        public override bool IsEmpty()
        {
            return ((((((mBlockId == -1) &&
                        (mVerseLocation == null)) &&
                        (mBlock == null)) &&
                        (mApproximateWordCountInBlock == -1)) &&
                        (mSearchResultsWordCountInBlock == -1)) &&
                        (mSearchResultsWordCountInVerse == -1));
        }
    } 

}
