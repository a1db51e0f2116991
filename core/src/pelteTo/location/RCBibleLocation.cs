/*
 * Wraps a Bible content location that is backed either by a verse range (mLocation) or by a
 * document location (mDocumentLocation). Every range constructor builds a new range and leaves the
 * document location null, while the document constructor leaves the range null and turns off
 * mIsIconACoverImg. Title, the verse getters, CompareToObject and SetLocation all work from the
 * range, so a document-backed instance has an empty title, no verses and sorts below range-backed
 * ones. SetLocation copies into the existing range and retitles from the start verse. The icon
 * never depends on the instance's location.
 */
using core.sybeTor.util;
using core.sybeTor.location;
using core.talleVia.prideDexs;
using core.talleVia.prideDexs.windows;
using IObject = core.talleVia.prideDexs.IObject;
using core.sybeTor.library;
using core.talleVia.image;

namespace core.pelteTo.location
{
    internal class RCBibleLocation : RCContentLocation, IRCBibleLocation
    {
        /// <summary>
        /// Null only when built from an otDocumentLocation; every other constructor fills it.
        /// </summary>
        protected otLocationRange mLocation;
        protected otDocumentLocation mDocumentLocation;
        public override string Title
        {
            get
            {
                // Empty title is what a document-backed instance shows, since its range is null.
                if (mLocation == null)
                {

                    return "";
                }
                else
                {
                    return (string)mLocation.GetFormattedVerseString();
                }
            }
        }

        /// <summary>
        /// Explicit interface member that forwards to the virtual GetLocation, so a subclass
        /// override also applies through IRCBibleLocation.
        /// </summary>
        ILocationRange IRCBibleLocation.GetLocation()
        {
            return GetLocation();
        }

        public RCBibleLocation()
        {
            // Default range built from six zero arguments, so mLocation is not null and
            // SetLocation has a range object to copy into.
            mLocation = new otLocationRange(0, 0, 0, 0, 0, 0);
            mIsIconACoverImg = true;
            mDocumentLocation = null;
        }

        public RCBibleLocation(otLocationRange range)
        {
            // A new range object is built from the argument's endpoints instead of keeping the
            // caller's range, so SetLocation's Copy writes into this instance's own range object.
            mLocation = new otLocationRange(range.GetStartLocation(), range.GetEndLocation());
            mIsIconACoverImg = true;
            mDocumentLocation = null;
        }

        public RCBibleLocation(otVerseLocation location)
        {
            // A single verse becomes a range whose start and end are the same location.
            mLocation = new otLocationRange(location, location);
            mIsIconACoverImg = true;
            mDocumentLocation = null;
        }

        public RCBibleLocation(otVerseLocation start, otVerseLocation end)
        {
            mLocation = new otLocationRange(start, end);
            mIsIconACoverImg = true;
            mDocumentLocation = null;
        }

        /// <summary>
        /// Document-backed form: with no range, Title returns "", both verse getters return null
        /// and CompareToObject ranks this below any instance that has a range.
        /// </summary>
        public RCBibleLocation(otDocumentLocation loc)
        {
            mLocation = null;
            mIsIconACoverImg = false;
            mDocumentLocation = loc;
        }

        /// <summary>
        /// Orders only by start verse, and a missing value at any level (range, start location,
        /// verse) ranks lower: e.g. this has a start verse and the other has none, giving 1. A
        /// non-RCBibleLocation argument always yields 1.
        /// </summary>
        public override long CompareToObject(IObject obj)
        {
            RCBibleLocation other = obj as RCBibleLocation;
            
            if (other != null)
            {
                otLocationRange thisLoc = GetLocation();
                otLocationRange otherLoc = other.GetLocation();

                if (thisLoc != null && otherLoc != null)
                {
                    // Only start locations are compared; end locations play no part in ordering.
                    otDocumentLocation otherDoc = otherLoc.GetStartLocation();
                    otDocumentLocation thisDoc = thisLoc.GetStartLocation();

                    if (otherDoc != null && thisDoc != null)
                    {
                        otVerseLocation otherVerse = otherDoc.GetVerseLocation();
                        otVerseLocation thisVerse = thisDoc.GetVerseLocation();

                        if (otherVerse != null && thisVerse != null)
                        {
                            return thisVerse.CompareToVerseLocation(otherVerse);
                        }
                        else if (thisVerse != null && otherVerse == null)
                        {
                            return 1;
                        }
                        else if (thisVerse == null && otherVerse != null)
                        {
                            return -1;
                        }
                        else
                        { return 0; }
                    }
                    else if (thisDoc != null && otherDoc == null)
                    {   return 1;
                    }
                    else if (thisDoc == null && otherDoc != null)
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else if (thisLoc != null && otherLoc == null)
                {   return 1;
                }
                else if (thisLoc == null && otherLoc != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }

            //We can't compare different type objects so assume this is greater
            return 1;
        }

        /// <summary>
        /// Returns null when the range or its start location is missing, so callers must handle
        /// null for document-backed instances.
        /// </summary>
        public virtual otVerseLocation GetStartVerseLocation()
        {
            if (mLocation != null)
            {
                if (mLocation.GetStartLocation() != null)
                {
                    return mLocation.GetStartLocation().GetVerseLocation();
                }
                else
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Mirrors GetStartVerseLocation for the end of the range, with the same null cases.
        /// </summary>
        public virtual otVerseLocation GetEndVerseLocation()
        {
            if (mLocation != null)
            {
                if (mLocation.GetEndLocation() != null)
                {
                    return mLocation.GetEndLocation().GetVerseLocation();
                }
                else
                {
                    return null;
                }
            }
            return null;
        }

        public virtual otLocationRange GetLocation()
        {
            return mLocation;
        }

        public virtual otDocumentLocation GetDocumentLocation()
        {
            return mDocumentLocation;
        }

        /// <summary>
        /// Hides the base SetLocation with new, so a call made through a base-class reference does
        /// not reach this method. The title is changed only when the start location is an
        /// otVerseLocation; otherwise the old title stays.
        /// </summary>
        public virtual new void SetLocation(otLocationRange location)
        {
            mLocation.Copy(location);

            otDocumentLocation thisLoc = location.GetStartLocation();

            if (thisLoc is otVerseLocation)
            {
                otVerseLocation verseLoc = thisLoc as otVerseLocation;
                SetTitle(verseLoc.GetFormattedString(true).ToPlatformString());
            }
        }

        /// <summary>
        /// Always returns the cover of the library's default Bible for verse hyperlinks, whatever
        /// range or document this instance holds.
        /// </summary>
        public override otImage GetIcon()
        {
            return otLibrary.Instance().GetDefaultBibleForVerseHyperlinks().GetCoverImage();
        }
    }
}
