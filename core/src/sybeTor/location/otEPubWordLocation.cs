/*
 * Points to a word in an EPUB by block, given either as a block id or as a block hash, plus the
 * word's count within that block. The block, the verse and the physical location are looked up
 * lazily through the main EPUB of the product in otLibrary and then cached. Locations restored
 * from a hash fill in the block id from the resolved block when it is asked for. Setters that
 * change the block or the word clear the caches, so later calls look them up again. The class also
 * provides ordering, equality with an optional word margin, inclusive word spans and a packed long
 * form.
 */
using core.sybeTor.bibleInfo;
using core.sybeTor.ePub;
using core.sybeTor.ePub.index;
using core.sybeTor.ePub.util;
using core.sybeTor.library;
using core.sybeTor.util;
using core.talleVia.exception;
using core.talleVia.json;
using core.talleVia.math;
using core.talleVia.prideDexs;
using core.talleVia.util;
using core.talleVia.types;

namespace core.sybeTor.location
{
	/// <summary>
	/// The debugger view shows the block id, the word count and the cached verse.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("({mBlockId}, {mWordCountInBlock}) {mVerseLocation}")]
	/// <summary>
	/// Implementation of a DocumentLocation that indicates logical location within a document i.e., verse location, word location
	/// NOTE: this class is used for search results AND also for persisting search results. Therefore, the logic in the 
	/// setters must allow for either the block ID or the block hash to be set. This is not ideal, but saves us the trouble
	/// of having separate classes for search results and persisted search results.
	/// </summary>
	internal class otEPubWordLocation : otLogicalLocation, IEPubWordLocation
	{
		/// <summary>
		/// -1 until set; while it is negative, GetEnclosingBlock falls back to mBlockHash.
		/// </summary>
		private long mBlockId;
		private long mWordCountInBlock;
		/// <summary>
		/// Identifies the block in place of an id; CreateWithBlockHashAndWordCount sets only this.
		/// </summary>
		private otString mBlockHash;

		/// <summary>
		/// Cache for GetEnclosingBlock; a failed lookup is not cached, so the next call tries
		/// again.
		/// </summary>
		private otEPubBlockElement mBlock;
		/// <summary>
		/// Cache for CreateVerseLocation; it is cleared whenever the block or the word changes.
		/// </summary>
		private otVerseLocation mVerseLocation;
		private otPhysicalLocation mPhysicalLocation;

		private void convHelper()
		{}

		/// <summary>
		/// Inverse of GetPackedBlockIdAndWordCountInBlock: the low 28 bits give the word count and
		/// bits 32 to 62 give the block id. For example, 21474836483 unpacks to block 5, word 3.
		/// </summary>
		public static otEPubWordLocation CreateWithPackedBlockIdAndWordCount(long productId, long packedBlockIdAndWordCountInBlock)
		{
			long wordCountInBlock = 268435455L & packedBlockIdAndWordCountInBlock;
			long blockId = 2147483647L & (9223372032559808512L & packedBlockIdAndWordCountInBlock) >> 32;
			return otEPubWordLocation.CreateWithBlockIdAndWordCount (productId, (int)blockId, (int)wordCountInBlock);
		}

		public static otEPubWordLocation CreateWithBlockIdAndWordCount(long productId, long blockId, long wordCountInBlock)
		{
			return new otEPubWordLocation (productId){ mBlockId = blockId, mWordCountInBlock = wordCountInBlock };
		}

		public static otEPubWordLocation CreateWithBlockHashAndWordCount(long productId, otString blockHash, long wordCountInBlock)
		{
			return new otEPubWordLocation (productId){ mWordCountInBlock = wordCountInBlock, mBlockHash = blockHash };
		}

		/// <summary>
		/// A hash is copied in preference to an id, so a copy made from a hash starts with block id
		/// -1. The cached verse is copied; the cached block and the physical location are looked up
		/// again later.
		/// </summary>
		public static otEPubWordLocation CreateFromCopy (otEPubWordLocation original)
		{
			otEPubWordLocation ret = null;
			if (original != null)
			{
				if (original.mBlockHash != null)
				{
					ret = otEPubWordLocation.CreateWithBlockHashAndWordCount (original.GetProductId (), original.mBlockHash, original.mWordCountInBlock);
				}
				else
				{
					ret = otEPubWordLocation.CreateWithBlockIdAndWordCount (original.GetProductId (), original.mBlockId, original.mWordCountInBlock);
				}
				if (original.mVerseLocation!=null)
				{
					ret.mVerseLocation = otVerseLocation.CreateFromCopy (original.mVerseLocation);
				}
			}
			return ret;
		}

		/// <summary>
		/// Counts words inclusively. Within one block, words 3 to 7 give 5. Across blocks, each
		/// end's words-before-block total plus its word count is compared. Both enclosing blocks
		/// must resolve.
		/// </summary>
		public static long GetWordSpan(otEPubWordLocation start, otEPubWordLocation end)
		{
			if (start == null)
			{
				throw new otArgumentNullException ("start");
			}
			if (end == null)
			{
				throw new otArgumentNullException ("end");
			}
			if (start.GetBlockId () == end.GetBlockId ())
			{
				return end.GetWordCountInBlock () - start.GetWordCountInBlock () + 1L;
			}
			else
			{
				long numWordsInSpanningBlocks = end.GetEnclosingBlock ().GetNumWordsBeforeBlock () + end.GetWordCountInBlock ();
				long numWordsInStartBlock = start.GetEnclosingBlock ().GetNumWordsBeforeBlock () + start.GetWordCountInBlock ();
				return  numWordsInSpanningBlocks - numWordsInStartBlock + 1L;
			}
		}

		/// <summary>
		/// -1 and null mark an unset location; IsEmpty tests for exactly this state.
		/// </summary>
		public otEPubWordLocation (long productId) : base (productId)
		{
			this.mBlock = null;
			this.mBlockId = -1L;
			this.mWordCountInBlock = -1L;
			this.mBlockHash = null;

			this.mVerseLocation = null;
			this.mPhysicalLocation = null;
		}

		public override otEPubWordLocation CreateWordLocation ()
		{
			return otEPubWordLocation.CreateFromCopy (this);
		}

		/// <summary>
		/// A null argument is ignored. Otherwise the id, word count and hash are copied and all
		/// three caches are cleared, because they belonged to the previous word.
		/// </summary>
		public override void SetWordLocation(otEPubWordLocation wordLocation)
		{
			if (wordLocation != null)
			{
				this.mBlockId = wordLocation.mBlockId;
				this.mWordCountInBlock = wordLocation.mWordCountInBlock;
				this.mBlockHash = null;
				if (wordLocation.mBlockHash!=null)
				{
					this.mBlockHash = wordLocation.mBlockHash;
				}
				this.mBlock = null;
				this.mVerseLocation = null;
				this.mPhysicalLocation = null;
			}
		}

		/// <summary>
		/// The first call derives the physical location from the enclosing block's EPUB location,
		/// passed through its packed index/offset form, and caches it. Callers receive the result
		/// of a CreateFromCopy of the cache rather than the cached object. If the block does not
		/// resolve, the result is null and the next call tries again.
		/// </summary>
		public override otPhysicalLocation CreatePhysicalLocation ()
		{
			otPhysicalLocation ret = null;
			if (this.mPhysicalLocation == null)
			{
				otEPubBlockElement block = this.GetEnclosingBlock ();
				otEPubLocation epubLoc = null;
				if (block != null)
				{
					epubLoc = block.GetLocation ();
				}
				if (epubLoc != null)
				{
					long index_offset_packed = epubLoc.GetPackedFileIndexOffsetLocation ();
					this.mPhysicalLocation = otEPubLocation.CreateFromPackedFileIndexOffsetLocation (this.mProductId, index_offset_packed);
				}
			}
			otDocumentLocation temp = otDocumentLocation.CreateFromCopy (this.mPhysicalLocation);
			if (temp != null)
			{
				ret = temp.CreatePhysicalLocation ();
			}
			temp = null;
			return ret;
		}

		public override void SetPhysicalLocation(otPhysicalLocation physicalLocation)
		{
			if ((object)this.mPhysicalLocation != (object)physicalLocation)
			{
				this.mPhysicalLocation = null;
				this.mPhysicalLocation = physicalLocation;
			}
		}
		
		/// <summary>
		/// The verse is looked up only while the product id is above zero and none is cached; the
		/// value returned is a CreateFromCopy of the cache, not the cached object.
		/// </summary>
		public override otVerseLocation CreateVerseLocation ()
		{
			if (this.mVerseLocation == null && this.mProductId>0L)
			{
				otEPubResource resource = otLibrary.Instance().GetMainEPubFromProductId(this.mProductId);
				if (resource != null)
				{
					otEPubBibleInfo bibleInfo = resource.GetVerseData ();
					if (bibleInfo!=null)
					{
						this.mVerseLocation = bibleInfo.GetVerseAtWordLocation (this);
					}
				}
			}
			return otVerseLocation.CreateFromCopy(this.mVerseLocation);
		}

		public override void SetVerseLocation(otVerseLocation verseLocation)
		{
			if ((object)this.mVerseLocation != (object)verseLocation)
			{
				this.mVerseLocation = null;
				this.mVerseLocation = verseLocation;
			}
		}

        /// <summary>
        /// Returns the EPUB block element in which this WordLocation's word occurs.
        /// </summary>
        /// <returns>Block element</returns>
        public virtual otEPubBlockElement GetEnclosingBlock()
		{
			if (this.mBlock == null)
			{
				otEPubResource epubResource = otLibrary.Instance().GetMainEPubFromProductId(this.mProductId);
				if (epubResource == null)
				{
					return null;
				}
				otEPubBlockIndex index = epubResource.GetBlockIndex();
				if (index == null)
				{
					return null;
				}
				if (this.mBlockId >= 0L)
				{
					this.mBlock = index.GetBlockWithBlockId(this.mBlockId);
				}
				else if (this.mBlockHash != null)
				{
					this.mBlock = index.GetBlockWithHash(this.mBlockHash.ToOTString());
				}
			}
			return this.mBlock;
		}
		/// <summary>
		/// Gets the block id.
		/// When only the block hash is known, the id is looked up from the enclosing block;
		/// returns a negative value if it cannot be found.
		/// </summary>
		/// <returns>The block identifier.</returns>
		public virtual long GetBlockId()
		{
			// A block id found this way is cached in mBlockId, so later packing, comparison and
			// GetSelector calls see it.
			if (this.mBlockId < 0L && this.mBlockHash != null)
			{
				otEPubBlockElement block = this.GetEnclosingBlock ();
				if (block != null)
				{
					this.mBlockId = block.GetBlockId ();
				}
			}
			return this.mBlockId ;
		}

		public virtual long GetWordCountInBlock ()
		{
			return this.mWordCountInBlock;
		}

		/// <summary>
		/// Gets the hash for the selected block.
		/// Can return a null hash, if the block hash has not yet been found.
		/// </summary>
		/// <returns>The block hash.</returns>
		public virtual otString GetBlockHash ()
		{
			if (this.mBlockHash == null)
			{
				otEPubBlockElement block = this.GetEnclosingBlock ();
				if (block != null)
				{
					this.mBlockHash = block.GetWordHash ();
				}
				else
				{
					this.mBlockHash = null;
				}
			}
			return this.mBlockHash;
		}

		public virtual long GetPackedBlockIdAndWordCountInBlock ()
		{
			long blockId = this.GetBlockId ();
			// The block id goes in the high half and the word count in the low half; the mask
			// clears the sign bit. For example, block 5, word 3 gives 21474836483.
			return long.MaxValue & (blockId << 32 | this.mWordCountInBlock);
		}

		/// <summary>
		/// The hash and the cached block are dropped only when the block id changes. The verse and
		/// physical caches are always cleared, because the word itself may have moved.
		/// </summary>
		public virtual void SetBlockIdAndWordCountInBlock (long blockId, long wordCountInBlock)
		{
			if (mBlockId != blockId)
			{
				mBlockId = blockId;
				mBlockHash = null;
				mBlock = null;
			}
			mWordCountInBlock = wordCountInBlock;
			mVerseLocation = null;
			mPhysicalLocation = null;
		}

		/// <summary>
		/// Other document locations are first converted with CreateWordLocation. Locations are
		/// ordered by block id, then by word count, and the result is -1, 0 or 1. A null argument
		/// throws otIncomparableException.
		/// </summary>
		public override long CompareToObject(otSortable other)
		{
			if (other == null)
			{
				throw new otIncomparableException (this.GetType ().Name);
			}
			otEPubWordLocation loc = other as otEPubWordLocation;
			if (loc == null)
			{
				otDocumentLocation docLoc = other as otDocumentLocation;
				if (docLoc != null)
				{
					loc = docLoc.CreateWordLocation ();
				}
			}
			long result;
			if (this.GetBlockId () < loc.GetBlockId () || (this.GetBlockId () == loc.GetBlockId () && this.GetWordCountInBlock () < loc.GetWordCountInBlock ()))
			{
				result = -1L;
			}
			else if (this.GetBlockId () == loc.GetBlockId () && this.GetWordCountInBlock () == loc.GetWordCountInBlock ())
			{
				result = 0L;
			}
			else
			{
				result = 1L;
			}
			return result;
		}

		public override bool IsEmpty()
		{
			// Empty only when neither the id, the word count, the cached block nor a non-empty
			// hash identifies anything.
			return (this.mBlockId < 0L && this.mWordCountInBlock < 0L && (this.mBlock == null || this.mBlock.GetBlockId () < 0L)) && (this.mBlockHash == null || this.mBlockHash.Length () == 0);
		}

		/// <summary>
		/// Cached verses are compared only when both sides have one. Two locations with an
		/// unresolved block id of -1 are unequal if only one of them has a cached verse.
		/// </summary>
		public override bool IsEqual(otObject _object)
		{
			bool ret = false;
			otEPubWordLocation loc = _object as otEPubWordLocation;
			if (loc != null)
			{
				ret = (this.GetBlockId () == loc.GetBlockId () && this.GetWordCountInBlock () == loc.GetWordCountInBlock ());
				if (ret && this.mVerseLocation!=null && loc.mVerseLocation != null)
				{
					ret = mVerseLocation.IsEqual (loc.mVerseLocation);
				}
				else if (ret && this.GetBlockId() == -1L)
				{
					if ((this.mVerseLocation == null && loc.mVerseLocation != null) || 
						(this.mVerseLocation != null && loc.mVerseLocation == null))
					{
						ret = false;
					}
				}
			}
			return ret;
		}

		public virtual bool IsEqual(otEPubWordLocation loc, int errorMargin)
		{
			bool ret = false;
			if (loc != null)
			{
				// For example, words 10 and 12 in the same block match with errorMargin 2, but not
				// with 1.
				ret = (this.GetBlockId () == loc.GetBlockId () && otMath.abs ((int)this.GetWordCountInBlock () - (int)loc.GetWordCountInBlock ()) <= errorMargin);
				if (ret && this.mVerseLocation != null && loc.mVerseLocation != null)
				{
					ret = mVerseLocation.IsEqual (loc.mVerseLocation);
				}
				else if (ret && this.GetBlockId () == -1L)
				{ 
					if ((this.mVerseLocation == null && loc.mVerseLocation != null) || 
						(this.mVerseLocation != null && loc.mVerseLocation == null))
					{
						ret = false;
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Moves within the block while the word count is above zero. At word 0 it moves to the
		/// last search word of block id minus one: from block 4, word 0, with block 3 holding 12
		/// search words, it lands on block 3, word 11. It returns false at block 0, or when the
		/// previous block is missing or has no search words.
		/// </summary>
		public virtual bool GoBackOneWord ()
		{
			bool ret = false;
			if (this.GetWordCountInBlock() > 0L)
			{
				this.SetBlockIdAndWordCountInBlock (this.GetBlockId (), this.GetWordCountInBlock () - 1L);
				ret = true;
			}
			else if (this.GetBlockId() > 0L)
			{
				otEPubResource resource = otLibrary.Instance().GetMainEPubFromProductId(this.GetProductId());
				if (resource!=null)
				{
					otEPubBlockIndex index = resource.GetBlockIndex();
					if (index!=null)
					{
						otEPubBlockElement block = index.GetBlockWithBlockId(this.GetBlockId() - 1L);
						if (block!=null && block.GetNumSearchWordsInBlock() > 0L)
						{
							this.SetBlockIdAndWordCountInBlock(block.GetBlockId(),block.GetNumSearchWordsInBlock() - 1L);
							ret = true;
						}
					}
				}
			}	
			return ret;
		}

		/// <summary>
		/// Determines whether this instance is before the specified location.
		/// </summary>
		/// <returns><c>true</c> if this instance is before the specified location; otherwise, <c>false</c>.</returns>
		/// <param name="location">Other location.</param>
		public virtual bool IsBefore (otEPubWordLocation location)
		{
			if (location == null)
			{
				throw new otArgumentNullException ("location");
			}
			bool ret;
			if (this.GetBlockId() == location.GetBlockId())
			{
				// Within one block an equal word count also counts as before.
				ret = (this.GetWordCountInBlock() <= location.GetWordCountInBlock());
			}
			else
			{
				otEPubBlockElement block = this.GetEnclosingBlock ();
				long otherNumWordsTotal = block == null ? -1L : block.GetNumWordsBeforeBlock ();
				otEPubBlockElement locBlock = location.GetEnclosingBlock ();
				long locationNumWordsTotal = locBlock == null ? -1L : locBlock.GetNumWordsBeforeBlock ();
				// An enclosing block that cannot be resolved makes the result false rather than
				// throwing.
				if (otherNumWordsTotal == -1L || locationNumWordsTotal == -1L)
				{
					ret = false;
				}
				else
				{
					ret = (otherNumWordsTotal < locationNumWordsTotal);
				}
			}
			return ret;
		}

		/// <summary>
		/// Always true: this overrides the base rule that depends on the anchor.
		/// </summary>
		public override bool IsSelectable()
		{
			return true;
		}

		/// <summary>
		/// Reads mBlockId directly rather than GetBlockId, so a hash-only location whose id has not
		/// been resolved yields -1. Block 42 gives [data-block_id="42"].
		/// </summary>
		public override otString GetSelector()
		{
			return otString.StringWithFormat ("[data-block_id=\"%1$lli\"]", new object[]{this.mBlockId});
		}
	}
}
