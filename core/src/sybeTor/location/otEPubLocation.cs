/*
 * Represents a position in an EPUB as a product id, a file index in the manifest and a byte offset
 * within that file, and converts it to and from one packed 64-bit value. Ordering goes by product,
 * then file index, then offset. The enclosing block and verse location are looked up lazily
 * through the library's main EPUB for the product and cached on the instance, and changing the
 * position clears the cached block. The static EPubLocation class exposes creation through
 * interface types.
 */
using System;
using core.talleVia.prideDexs;
using core.talleVia.file;
using core.talleVia.util;
using core.talleVia.types;
using Int64 = System.Int64;
using core.sybeTor.library;
using core.sybeTor.ePub;
using core.sybeTor.ePub.index;
using core.sybeTor.ePub.util;
using core.sybeTor.bibleInfo;

namespace core.sybeTor.location
{
    class otEPubLocation: otPhysicalLocation, IEPubLocation
    {
        protected Int64 mFileIndexInManifest;
        protected Int64 mFileByteOffset;

        protected otEPubBlockElement mEnclosingBlock;

        // to fill these to speed up things
        protected otVerseLocation mVerseLocation;
        protected otEPubWordLocation mWordLocation;

        //CreateFromPhysicalLocation
        public static otEPubLocation CreateFromPhysicalLocation(Int64 productId, Int64 fileIndex, Int64 fileOffset)
        {
            return new otEPubLocation(productId, fileIndex, fileOffset);
        }

        //CreateFromPackedFileIndexOffsetLocation
        public static otEPubLocation CreateFromPackedFileIndexOffsetLocation(Int64 productId, Int64 packFio)
        {
            // Reverses GetPackedFileIndexOffsetLocation: the offset comes from the low 28 bits and
            // the index from bits 32 to 62. For example, 0x0000000300001234 gives index 3 and
            // offset 0x1234; the shift binds tighter than &, so the outer mask applies after
            // shifting.
            Int64 offset = 0x0fffffff & packFio;
            Int64 index = 0x7fffffff & (packFio & 0x7fffffff00000000) >> 32;
            return CreateFromPhysicalLocation(productId, index, offset);
        }

        public static otEPubLocation CreateFromCopy(otEPubLocation original)
        {
            // Copies the position and anchor, and makes separate copies of any cached word and
            // verse locations; the enclosing block is not copied and is looked up again on demand.
            otEPubLocation newLocation = new otEPubLocation(original.GetProductId(), original.mFileIndexInManifest, original.mFileByteOffset);
            newLocation.SetAnchor(original.GetAnchor());

            otEPubWordLocation wl = original.mWordLocation;
            if (wl != null)
            {
                otEPubWordLocation newWordLocation = otEPubWordLocation.CreateFromCopy(wl);
                newLocation.SetWordLocation(newWordLocation);
                newWordLocation = null;
            }

            otVerseLocation verseLocation = original.mVerseLocation;
            if (verseLocation != null)
            {
                otVerseLocation newVerseLocation = otVerseLocation.CreateFromCopy(verseLocation);
                newLocation.SetVerseLocation(newVerseLocation);
                newVerseLocation = null;
            }

            return newLocation;
        }

        // constructor
        public otEPubLocation(Int64 productId, Int64 fileIndexInManifest, Int64 fileOffset) 
            : base(productId) 
        {
            mFileIndexInManifest = fileIndexInManifest;
            mFileByteOffset = fileOffset;

            mEnclosingBlock = null;

            mVerseLocation = null;
            mWordLocation = null;
        }


        public virtual Int64 GetFileIndexInSpine()
	    {
            return mFileIndexInManifest;
	    }
	
	    public virtual Int64 GetFileOffset()
	    {
            return mFileByteOffset;
	    }
	
        public virtual Int64 GetPackedFileIndexOffsetLocation()
	    {
            // Puts the index in the high half and the offset in the low half, with the sign bit
            // cleared; a round trip through the unpacking methods needs offsets below 2^28, since
            // unpacking keeps only 28 offset bits.
            return (long.MaxValue & ((mFileIndexInManifest << 32) | mFileByteOffset));
	    }
	
        public virtual void SetFileIndexOffset(Int64 fileIndex, Int64 fileOffset)
	    {
            mFileIndexInManifest = fileIndex;
            mFileByteOffset = fileOffset;
            // The cached block belongs to the old position, so it is cleared here and recomputed
            // by GetEnclosingBlock.
            mEnclosingBlock = null;
	    }

        public virtual void SetPackedFileIndexOffset(Int64 packedFio)
        {
            mFileByteOffset = 0x0fffffff & packedFio;
            mFileIndexInManifest = 0x7fffffff & (packedFio & 0x7fffffff00000000) >> 32;
            mEnclosingBlock = null;
        }


        public virtual otEPubBlockElement GetEnclosingBlock()
	    {
            // The lookup runs only for a positive product id and while nothing is cached; if the
            // EPUB or its block index is missing, null is returned and the lookup is tried again
            // on the next call.
            if ((mEnclosingBlock == null) && mProductId > 0)
            {
                otEPubResource epub = otLibrary.Instance().GetMainEPubFromProductId(mProductId);
                if (epub != null && epub.GetBlockIndex() != null)
                {
                    otEPubBlockIndex bi = epub.GetBlockIndex();
                    mEnclosingBlock = bi.GetEnclosingBlockForEPubLocation(this);
                }
		    }
            return mEnclosingBlock;
	    }

        public override long CompareToObject(otSortable other)
        {
            return base.CompareToObject(other);
        }

        public override long CompareToObject(otSortable other, string attributeNameRef)
        {
            // Objects that are not otEPubLocation become null here and so throw
            // otIncomparableException; the attribute name is ignored.
            return CompareToEPubLocation(other as otEPubLocation);
        }


        public virtual long CompareToEPubLocation(otEPubLocation otherLoc)
        {
            if (otherLoc == null)
            {
                throw new otIncomparableException(this.GetType().Name, null, this.GetType().Name, null);
            }

            // Returns a signed difference rather than -1, 0 or 1, so only its sign matters. For
            // example, the same product and file with offsets 100 and 40 gives 60.
            Int64 result = mProductId - otherLoc.GetProductId();
            if (result == 0)
            {
		        result = mFileIndexInManifest - otherLoc.mFileIndexInManifest;
            }
            if (result == 0)
            {
                result = mFileByteOffset - otherLoc.mFileByteOffset;
            }
            return result;
        }

        public override otPhysicalLocation CreatePhysicalLocation()
	    {
            return CreateFromCopy(this);
	    }

	    public override void SetPhysicalLocation(otPhysicalLocation physicalLocation)
	    {
            otEPubLocation otplocation = physicalLocation as otEPubLocation;
            if (otplocation != null)
            {
                mProductId = otplocation.mProductId;
                mFileIndexInManifest = otplocation.mFileIndexInManifest;
                mFileByteOffset = otplocation.mFileByteOffset;
                // Word and verse locations are not taken from the source; an argument that is not
                // an otEPubLocation leaves this instance unchanged.
                this.SetAnchor(otplocation.GetAnchor());
                mEnclosingBlock = null;
            }
        }

        public override otVerseLocation CreateVerseLocation()
        {
            // The verse is computed once per instance and cached; callers get a copy made by
            // otVerseLocation.CreateFromCopy.
            if (mVerseLocation == null && mProductId > 0) {
                otEPubResource epub = otLibrary.Instance().GetMainEPubFromProductId( mProductId );
                if( epub != null ) {
                    otEPubBibleInfo bi = epub.GetVerseData();
                    if( bi != null ) {
                        mVerseLocation = bi.GetVerseAtEPubLocation(this);
                    }
                }
            }
            return otVerseLocation.CreateFromCopy(mVerseLocation);
	    }

	    public override void SetVerseLocation(otVerseLocation verseLocation)
	    {
            // Stores the given object itself, not a copy, so later changes to it show through this
            // location.
            if (verseLocation != mVerseLocation)
            {
                mVerseLocation = null;
                mVerseLocation = verseLocation;
            }
	    }

        public override otEPubWordLocation CreateWordLocation()
	    {
            return otEPubWordLocation.CreateFromCopy(mWordLocation);
	    }
	
	    public override void SetWordLocation(otEPubWordLocation wordLocation)
	    {
            if (mWordLocation != wordLocation)
            {
                mWordLocation = null;
                mWordLocation = wordLocation;
            }
	    }



        public override bool IsEmpty()
	    {
            // A location is empty when either the file index or the byte offset is negative.
            return !(mFileIndexInManifest >= 0 && (mFileByteOffset >= 0));
	    }
	
	    public override bool IsEqual(otObject obj)
	    {
            bool isEqual = true;

            otEPubLocation other = obj as otEPubLocation;
            if (other != null)
            {
                // Only file index and byte offset are compared; product id and anchor do not
                // affect equality, unlike CompareToEPubLocation, which orders by product first.
                if (mFileByteOffset != other.mFileByteOffset || mFileIndexInManifest != other.mFileIndexInManifest)
                {
                    isEqual = false;
                }
            }
            else
            {
                isEqual = false;
            }
            return isEqual;
	    }

    }


    public static class EPubLocation 
    {
        /// <summary>
        /// Returns the concrete location through the IEPubLocation interface.
        /// </summary>
        public static IEPubLocation CreateFromPhysicalLocation(Int64 docId, Int64 fileIndex, Int64 fileOffset)
        {
            return otEPubLocation.CreateFromPhysicalLocation(docId, fileIndex, fileOffset);
        }

        public static IDocumentLocation GetBeginningOfDocument(IDocument book)
        {
            // a little bit of explanation here...
            // we use word count 1, perhaps better, "before any words", so we use block id 1.
            // (block 0 may mean hyphen...)
            return otEPubWordLocation.CreateWithBlockIdAndWordCount(book.GetProductId(), 1, 1);
        }

    }

}
