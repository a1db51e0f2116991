/*
 * Builds a book, chapter and verse tree over an ePub bible for a chooser UI, with each node an
 * IVerseChooserItem. The static factories fix a node's level (1 book, 2 chapter, 3 verse) and
 * database row id, and SetLocation stores the verse, word, ePub and spine data. Child nodes come
 * from the document's verse data, found through the library by product id, and are cached after
 * the first fetch. Book nodes are sorted and labelled by canonical section, and in the async child
 * list they get an extra GotoChapterItem. That wrapper copies its target's data but is always a
 * navigable leaf.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using core.sybeTor.location;
using core.sybeTor.ePub;
using core.sybeTor.library;
using core.talleVia.prideDexs;
using core.talleVia.prideDexs.windows;
using core.talleVia.types;
using Int64 = System.Int64;
using core.talleVia.util;
using core.sybeTor.navigation;
using core.melreTor;

namespace core.sybeTor.bibleInfo
{
    /// <summary>
    /// otEPubBibleInfoLocation represents a location within an ePub bible (document).
    /// Also see otEPubBibleInfo.
    /// </summary>
    class otEPubBibleInfoLocation : otObject, IVerseChooserItem
    {
        // special constants used to sort the canonical group (section) nodes in the presented tree
        private const string INTRODUCTION = "norlazo_introduction";
        /// <summary>
        /// Each constant is both the key passed to Localize in Group and the label matched in
        /// _groupSortValue, so editing one changes the shown name and the sort match together.
        /// </summary>
        private const string OLD_TESTAMENT = "norlazo_old_testament";
        private const string NEW_TESTAMENT = "norlazo_new_testament";
        private const string DEUTEROCANONICAL = "bible_apochrypha";
        private const string END_MATTER = "norlazo_end_matter";
        private const string OTHER = "bible_other";

        /// <summary>
        /// Stays -1 until SetLocation runs; GetEPubBibleInfo uses it to find the owning document.
        /// </summary>
        protected Int64 mProductId = -1;
        protected otVerseLocation mVerseLocation = null;
        protected otEPubWordLocation mWordLocation = null;
        protected otEPubLocation mEpubLocation = null;
        protected otString mSpineId = null;
        /// <summary>
        /// Set only by the factories; -1 means no factory assigned a row.
        /// </summary>
        protected Int64 mRowId = -1;
        /// <summary>
        /// 1 = book, 2 = chapter, 3 = verse; the default 0 makes every Is*Level check false, so
        /// ActiveBcvValue returns -1 and ShouldNavigate returns true.
        /// </summary>
        protected int mBCVLevel;
        /// <summary>
        /// Lazy cache filled by the first GetChildrenLocations call and reused afterwards.
        /// </summary>
        protected otArray<otEPubBibleInfoLocation> mChildren = null;

        /// <summary>
        /// The explicit interface member hands back the virtual GetVerseLocation, so subclass
        /// overrides are used through the interface too.
        /// </summary>
        IVerseLocation IVerseChooserItem.GetVerseLocation()
        {
            return this.GetVerseLocation();
        }

        /// <summary>
        /// Uses the book number at every level, unlike Group, which is empty below book level.
        /// </summary>
        public string CanonicalGroup
        {
            get
            {
                return otBibleInfo.CanonicalSectionNameForBookNum(this.GetVerseLocation().GetBook());
            }
        }

        public string Title
        {
            get
            {
                return (string)this.GetFullDisplayName();
            }
        }

        public string ShortTitle
        {
            get
            {
                return (string)this.GetGridVerseChooserDisplayName();
            }
        }

        public ChooserType ChooserType
        {
            get { return ChooserType.Verse; }
        }

        /// <summary>
        /// For example, book 45 maps to NEW_TESTAMENT and sorts as 2; a chapter or verse node has
        /// an empty _group and gets Int32.MaxValue, so it sorts after every section.
        /// </summary>
        internal int _groupSortValue
        {
            get
            {
                switch (_group)
                {
                    case INTRODUCTION:
                        return 0;
                    case OLD_TESTAMENT:
                        return 1;
                    case NEW_TESTAMENT:
                        return 2;
                    case DEUTEROCANONICAL:
                        return 3;
                    case END_MATTER:
                        return 4;
                    case OTHER:
                        return 5;
                    default:
                        return Int32.MaxValue;
                }
            }
        }

        /// <summary>
        /// Returns the localized section name for book nodes and an empty string for all other
        /// nodes.
        /// </summary>
        public string Group
        {
            get
            {
                if (!string.IsNullOrEmpty(_group))
                {
                    return IoC.Get<ILocalization>().Localize(_group);
                }
                else
                    return string.Empty;
            }
        }

        private string _group
        {
            get
            {
                // Only book nodes have a section; at book level ActiveBcvValue returns the book
                // number.
                if (!IsBookLevel()) return string.Empty;
                // Plain book numbers 1-39, 40-66 and 67-93 select the three main sections, and the
                // values 220-223 and 230-232 pick introduction, end matter or New Testament; for
                // example book 19 gives OLD_TESTAMENT.
                switch (this.ActiveBcvValue())
                {
                    // Introduction
                    case 220:
                    case 221:
                    case 222:
                        return INTRODUCTION;

                    //  Old Testament
                    case 1: case 2: case 3: case 4: case 5: case 6: case 7: case 8: case 9: case 10: case 11: case 12:
                    case 13: case 14: case 15: case 16: case 17: case 18: case 19: case 20: case 21: case 22: case 23: case 24:
                    case 25: case 26: case 27: case 28: case 29: case 30: case 31: case 32: case 33: case 34: case 35: case 36:
                    case 37: case 38: case 39:
                        return OLD_TESTAMENT;

                    // New Testament
                    case 40: case 41: case 42: case 43: case 44: case 45: case 46: case 47: case 48: case 49: case 50: case 51: case 52: case 53:
                    case 54: case 55: case 56: case 57: case 58: case 59: case 60: case 61: case 62: case 63: case 64: case 65: case 66:
                    case 230: case 231: case 232:
                        return NEW_TESTAMENT;

                    // Deuterocanonical
                    case 67: case 68: case 69: case 70: case 71: case 72: case 73: case 74: case 75: case 76: case 77: case 78: case 79: case 80:
                    case 81: case 82: case 83: case 84: case 85: case 86: case 87: case 88: case 89: case 90: case 91: case 92: case 93:
                        // Books in this range are reported under the deuterocanonical section and
                        // take its separate sort value.
                        return DEUTEROCANONICAL;

                    // End Matter
                    case 223:
                        return END_MATTER;

                    // Any other number, such as 0, 94-219, 224-229 or anything above 232, falls
                    // into OTHER with sort value 5.
                    default:
                        return OTHER;
                }
            }
        }

        public IChooserItem Parent { get; internal set; }

        /// <summary>
        /// A book or chapter node is a leaf only when its number counts as a special constant;
        /// verse nodes, and nodes with no level, are always leaves.
        /// </summary>
        public bool IsLeaf { get { return ShouldNavigate(); } }

        public bool ShouldNavigate()
        {
            if (IsBookLevel())
            {
                return otBibleInfo.IdentifierIsSpecialConstant(this.mVerseLocation.GetBook());
            }
            else if (IsChapterLevel())
            {
                return otBibleInfo.IdentifierIsSpecialConstant(this.mVerseLocation.GetChapter());
            }

            return true;
        }

        public IDocumentLocation GetLocation()
        {
            return GetVerseLocation();
        }

        /// <summary>
        /// Runs the enumeration, including any library lookup in GetChildrenLocations, on a
        /// thread-pool thread; ToList forces it to finish before the task completes.
        /// </summary>
        public async Task<IList<IChooserItem>> GetChildrenDataAsync()
        {
            return await Task.Run(() => _getChildrenImpl().ToList());
        }

        IEnumerable<IChooserItem> _getChildrenImpl()
        {
            // The iterator is lazy, so this fetch happens when enumeration starts, before the go
            // item is yielded.
            var childrenLocs = GetChildrenLocations();
            if (this.IsBookLevel())
            {
                // Book nodes get an extra first entry that navigates to the book itself instead of
                // expanding it.
                yield return new GotoChapterItem(this);
            }

            foreach (var item in childrenLocs)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Unlike GetChildrenDataAsync, this list has no GotoChapterItem; each read copies the
        /// cached children into a new array.
        /// </summary>
        public IList<IChooserItem> Children
        {
            get { return GetChildrenLocations().ToArray(); }
        }

        private void convHelper()
        {
        }

        #region Static construction methods

        /// <param name="book">book number</param>
        /// <param name="bookRowId">the row id of the verse in db for this entry; this entry is suitable for book level handling as-is</param>
        public static otEPubBibleInfoLocation CreateEPubBibleInfoLocationAtBookLevel(Int64 productId, int book, Int64 bookRowId, otEPubWordLocation wordLoc, otEPubLocation epubLoc, otString spineId)
        {
            // Chapter and verse are passed as 0 for a book node.
            var val = new otEPubBibleInfoLocation();
            val.SetLocation(productId, book, 0, 0, wordLoc, epubLoc, spineId);
            val.mRowId = bookRowId;
            val.mBCVLevel = 1;
            return val;
        }

        /// <param name="book">book number</param>
        /// <param name="chapter">chapter within book</param>
        /// <param name="chapterRowId">the row id of the verse in db for this entry; this entry is suitable for chapter level handling as-is</param>
        public static otEPubBibleInfoLocation CreateEPubBibleInfoLocationAtChapterLevel(Int64 productId, int book, int chapter, Int64 chapterRowId, otEPubWordLocation wordLoc, otEPubLocation epubLoc, otString spineId)
        {
            // Verse is 0 for a chapter node; the level 2 makes ActiveBcvValue return the chapter.
            var val = new otEPubBibleInfoLocation();
            val.SetLocation(productId, book, chapter, 0, wordLoc, epubLoc, spineId);
            val.mRowId = chapterRowId;
            val.mBCVLevel = 2;
            return val;
        }

        /// <param name="book">book number</param>
        /// <param name="chapter">chapter number</param>
        /// <param name="verse">verse within chapter within book</param>
        /// <param name="verseRowId">the row id of the verse in db for this entry; this entry is suitable for verse level handling (i.e. leaf node) as-is</param>
        public static otEPubBibleInfoLocation CreateEPubBibleInfoLocationAtVerseLevel(Int64 productId, int book, int chapter, int verse, Int64 verseRowId, otEPubWordLocation wordLoc, otEPubLocation epubLoc, otString spineId)
        {
            // Level 3 makes this node a leaf through ShouldNavigate.
            var val = new otEPubBibleInfoLocation();
            val.SetLocation(productId, book, chapter, verse, wordLoc, epubLoc, spineId);
            val.mRowId = verseRowId;
            val.mBCVLevel = 3;
            return val;
        }
        
        /// <summary>
        /// Instances come only from the factories or subclasses, which must call SetLocation and
        /// set the row id and level.
        /// </summary>
        protected otEPubBibleInfoLocation()
        {
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Sets only location data and product id; the row id and level are left to the caller. The
        /// verse location is built with a final argument of 0.
        /// </summary>
        protected virtual void SetLocation(Int64 productId, int book, int chapter, int verse, otEPubWordLocation wordLoc, otEPubLocation epubLoc, otString spineId)
        {
            mVerseLocation = null;
            mEpubLocation = null;
            mWordLocation = null;
            mSpineId = null;
            mVerseLocation = new otVerseLocation(productId, book, chapter, verse, 0);
            mEpubLocation = epubLoc;
            mWordLocation = wordLoc;
            mSpineId = spineId;
            mProductId = productId;
        }

        public virtual otVerseLocation GetVerseLocation()
        {
            return mVerseLocation;
        }

        public virtual otEPubLocation GetEPubLocation()
        {
            return mEpubLocation;
        }

        public virtual otEPubWordLocation GetWordLocation()
        {
            return mWordLocation;
        }

        public virtual Int64 GetRowId()
        {
            return mRowId;
        }
		
        public virtual bool IsBookLevel()
        {
            return mBCVLevel == 1;
        }
		
        public virtual bool IsChapterLevel()
        {
            return mBCVLevel == 2;
        }
		
        public virtual bool IsVerseLevel()
        {
            return mBCVLevel == 3;
        }

        /// <summary>
        /// For example, a chapter node for book 1, chapter 3 returns 3, and a book node for book 19
        /// returns 19.
        /// </summary>
        public virtual int ActiveBcvValue()
        {
            if (this.IsBookLevel())
            {
                return this.mVerseLocation.GetBook();
            }
            else if (this.IsChapterLevel())
            {
                return this.mVerseLocation.GetChapter();
            }
            else if (this.IsVerseLevel())
            {
                return this.mVerseLocation.GetVerse();
            }

            return -1;
        }

        /// <summary>
        /// Numbers of 200 or more are shown through the special short text mapping, and smaller
        /// ones as plain digits, so chapter 12 gives "12"; a node with no level returns null.
        /// </summary>
        public virtual otMutableString GetGridVerseChooserDisplayName()
        {
            otMutableString title = null;

            if (this.IsBookLevel())
            {
                title = otMutableString.CreateMutableString(otBibleInfo.GetShortBookName(this.mVerseLocation.GetBook()));
            }
            else if (this.IsChapterLevel())
            {
                //these chapter numbers are constants
                if (this.mVerseLocation.GetChapter() >= 200)
                {
                    title = otMutableString.CreateMutableString(otBibleInfo.VerseNumberToSpecialTextMapping_Short(this.mVerseLocation.GetChapter()));
                }
                else
                {
                    title = otMutableString.MutableStringWithFormat("%1$d", this.mVerseLocation.GetChapter());
                }
            }
            else if (this.IsVerseLevel())
            {
                if (this.mVerseLocation.GetVerse() >= 200)
                {
                    title = otMutableString.CreateMutableString(otBibleInfo.VerseNumberToSpecialTextMapping_Short(this.mVerseLocation.GetVerse()));
                }
                else
                {
                    title = otMutableString.MutableStringWithFormat("%1$d", this.mVerseLocation.GetVerse());
                }
            }

            return title;
        }

        /// <summary>
        /// Title uses this form, passing true to GetFormattedString, while GetShortDisplayName
        /// passes false.
        /// </summary>
        public virtual otString GetFullDisplayName()
        {
            return this.mVerseLocation.GetFormattedString(true);
        }

        public virtual otString GetShortDisplayName()
        {
            return this.mVerseLocation.GetFormattedString(false);
        }

        /// <summary>
        /// Returns null if the product id matches no document or the document has no main ePub
        /// resource.
        /// </summary>
        protected virtual otEPubBibleInfo GetEPubBibleInfo()
        {
            otDocument doc = otLibrary.Instance().GetDocumentFromProductId(this.mProductId);
            if(doc != null)
            {
                otEPubResource mainResource = doc.GetMainEPubResource();
                if(mainResource != null)
                {
                    return mainResource.GetVerseData();
                }
            }

            return null;
        }
        /// <summary>
        /// The first call asks the verse data for this node's children; later calls return the same
        /// cached array without another library lookup.
        /// </summary>
        public virtual otArray<otEPubBibleInfoLocation> GetChildrenLocations()
        {
            if (this.mChildren == null)
            {
                otEPubBibleInfo verseData = this.GetEPubBibleInfo();
                this.mChildren = verseData.GetChildrenLocations(this);
            }
            
            return this.mChildren;
        }

        #endregion
    }

    /// <summary>
    /// Wraps a chooser item as a leaf that navigates to the wrapped item's location. It takes the
    /// group, type, canonical group and verse location from that item and has its own localized
    /// "go" titles.
    /// </summary>
    class GotoChapterItem : otObject, IVerseChooserItem
    {
        private readonly IVerseChooserItem _wrappedItem;

        public GotoChapterItem(IVerseChooserItem wrappedItem)
        {
            _wrappedItem = wrappedItem;
        }

        public string Group { get { return _wrappedItem.Group; } }
        public ChooserType ChooserType { get { return _wrappedItem.ChooserType; } }
        /// <summary>
        /// The title is the localized "go" text, then " - ", then the wrapped item's title.
        /// </summary>
        public string Title { get { return string.Format("{0} - {1}", IoC.Get<ILocalization>().Localize("go"), _wrappedItem.Title); } }
        public string ShortTitle { get { return IoC.Get<ILocalization>().Localize("go"); } }

        public bool IsLeaf { get { return true; } }
        public bool ShouldNavigate() { return true; }
        public IDocumentLocation GetLocation()
        {
            return _wrappedItem.GetLocation();
        }

        /// <summary>
        /// Returns a completed task holding a null list, not an empty one, matching the null
        /// Children property.
        /// </summary>
        public Task<IList<IChooserItem>> GetChildrenDataAsync()
        {
            return Task.FromResult<IList<IChooserItem>>(null);
        }

        public IList<IChooserItem> Children { get { return null; } }
        public IVerseLocation GetVerseLocation()
        {
            return _wrappedItem.GetVerseLocation();
        }

        public string CanonicalGroup { get { return _wrappedItem.CanonicalGroup; } }
    }
}
