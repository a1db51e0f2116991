/*
 * Exposes one packaged book resource: its metadata, spine and manifest lookups, cover images,
 * combined CSS, table of contents and a set of lazily opened index databases. Most getters go
 * through GetContentData, which creates a single SQL-backed content object under mLock; when that
 * object is absent, the getters return null, 0, false or -1 instead. Every file lookup, including
 * covers, index databases and manifest files, ends in the subclass's GetFileAtPath or
 * GetFileAtPathForItem. Index and navigation objects are cached in fields under mLock;
 * CloseIndexes drops the index fields so the next getter opens them again. Cover images and search
 * and word-id data are read through otCryptoReadStream or constructors that take the DRM key
 * derived from the product id.
 */
using System;
using System.Threading.Tasks;
using core.talleVia.file;
using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.image;
using core.talleVia.thread;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.storage;
using core.sybeTor.library;
using core.sybeTor.library.drm;
using core.sybeTor.location;
using core.sybeTor.bibleInfo;
using core.sybeTor.navigation;
using core.sybeTor.ePub.index;
using core.sybeTor.ePub.util;

namespace core.sybeTor.ePub
{
  internal abstract class otEPubResource : otObject, IEPubResource
  {
    protected bool mBasicAttributesParsed;
    /// <summary>
    /// Created once by GetContentData and kept for the object's lifetime; CloseIndexes does not
    /// clear it.
    /// </summary>
    protected IEPubResourceContent mContentData;
    /// <summary>
    /// Cached full cover image; GetCoverImage returns it without searching again once it is set.
    /// </summary>
    protected otImage mCoverImage;
    /// <summary>
    /// Last small cover found; GetSmallCoverImage overwrites it on each call.
    /// </summary>
    protected otImage mSmallCoverImage;
    /// <summary>
    /// Filled by GetTOCNavigation under mLock; it stays null, and is looked up again on the next
    /// call, when no navigation source yields a node.
    /// </summary>
    protected IDocumentNavigationNode mRootNavigation;
    /// <summary>
    /// Concatenation of the document's CSS files, built once by GetDocumentCSS and not reset by
    /// CloseIndexes.
    /// </summary>
    protected otMutableString mDocumentCSS;
    /// <summary>
    /// Storage root that the subclass resolves paths against; GetFileName and GetPathToRoot read it
    /// directly.
    /// </summary>
    protected IStorageItem mRootStorageItem;

    /// <summary>
    /// Index objects opened on first request from their databases and cached; CloseIndexes sets
    /// each of these back to null.
    /// </summary>
    protected otEPubBlockIndex mBlockIndex;
    protected otEPubAnchorIndex mAnchorIndex;
    protected otEPubBibleInfo mVerseData;
    protected otEPubDictionaryData mDictionaryIndex;
    protected otEPubSearchIndex mMainSearchIndex;
    protected otEPubDRMWordIdIndex mDRMWordIdIndex;
    protected otEPubTocIndex mTocData;
    protected otEPubParsingsIndex mParsingIndex;
    protected otEPubLexemesIndex mLexemesIndex;
    
    /// <summary>
    /// Guards every lazy creation of the cached fields, so two threads asking at once open one
    /// instance rather than two.
    /// </summary>
    protected otThreadMutex mLock;


    // % % % % % % % % % % % % % % % % % % % % % % % % % 
    //  IEPubResource API METHODS
    // % % % % % % % % % % % % % % % % % % % % % % % % % 
    public abstract IStorageFile GetFileAtPathForItem(otString path, otEPubManifestItem item);

    public abstract IStorageFile GetFileAtPath(otString path);

    /// <summary>
    /// The null-conditional yields null when no root storage item was set.
    /// </summary>
    string IEPubResource.GetPath() { return mRootStorageItem?.GetPath(); }

    Task<IDocument> IEPubResource.GetDefaultDictionaryAsync()
    {
      // Runs on the thread pool. A zero default id falls back to the Strongs id, and
      // GetStrongsDictionaryId itself falls back to the default id, so the result is null only
      // when both ids are 0.
      return Task.Run<IDocument>(() => {
        var docId = GetDefaultDictionaryId();
        if (docId == 0) { docId = GetStrongsDictionaryId(); }
        if (docId != 0) { return otLibrary.Instance().GetDocumentFromProductId(docId); }
        return null;
      });
    }

    bool IEPubResource.ContainsVerse(IVerseLocation verseLocation)
    {
      // GetVerseData returns null both when there is no verse database and when its first book is
      // below 1, and either case makes the answer false.
      var vd = GetVerseData();
      return vd != null && vd.IsValid(verseLocation.GetBook(), verseLocation.GetChapter(), verseLocation.GetVerse());
    }

    public Task<IEPubBibleInfo> GetVerseDataAsync()
    {
      return Task.Run<IEPubBibleInfo>(() => GetVerseData());
    }
    
    Task<IDocumentLocation> IEPubResource.GetLocationForAnchorAsync(string anchor)
    {
      // A missing anchor index gives a null location rather than an exception.
      return Task.Run<IDocumentLocation>(() => { var ai = GetAnchorIndex(); if (ai == null) return null; return ai.GetDocumentLocationForAnchor((otString)anchor); });
    }

    Task<IDocumentLocation> IEPubResource.GetLocationForDictionaryWordAsync(string word)
    {
      // A missing dictionary index gives a null location rather than an exception.
      return Task.Run<IDocumentLocation>(() => { var di = GetDictionaryData(); if (di == null) return null; return di.GetLocationForWord((otString)word); });
    }


    void convHelper()
    {
    }

    // % % % % % % % % % % % % % % % % % % % % % % % % % 
    //  PUBLIC METHODS
    // % % % % % % % % % % % % % % % % % % % % % % % % % 

    internal static int OT_PUB_MIN_API_INITIAL = 1;
    /// <summary>
    /// Static initializers run in textual order, so OT_PUB_MIN_API_INITIAL already holds 1 here and
    /// this field also starts at 1.
    /// </summary>
    internal static int OT_PUB_MIN_API_CURRENT = OT_PUB_MIN_API_INITIAL;



    // % % % % % % % % % % % % % % % % % % % % % % % % % 
    //  CONSTRUCTOR
    // % % % % % % % % % % % % % % % % % % % % % % % % % 

    public static otEPubResource CreateInstance(IStorageItem item)
    {
      // The container builds the concrete subclass; the root item is then assigned afterwards and
      // replaces whatever the constructor was given.
      var tmp = IoC.Get<otEPubResource>();
      tmp.mRootStorageItem = item;
      return tmp;
    }

    /// <summary>
    /// Starts every cache empty; each one is filled on demand by its getter.
    /// </summary>
    protected otEPubResource(IStorageItem storageItem)
    {
      mRootStorageItem    = storageItem;
        
      mContentData        = null;
      mAnchorIndex        = null;
      mBlockIndex         = null;
      mDocumentCSS        = null;
      mBasicAttributesParsed          = false;
      mMainSearchIndex    = null;
      mVerseData          = null;
      mDictionaryIndex    = null;
      mDRMWordIdIndex     = null;
      mTocData            = null;
      mLexemesIndex       = null;
      mParsingIndex       = null;
      
      mCoverImage         = null;
      mSmallCoverImage    = null;

      mRootNavigation     = null;

      mLock               = new otThreadMutex();
    }




    public virtual otString GetTitle()
    {
      // Pattern repeated by the simple metadata getters below: fetch the content object and
      // forward the call, returning a neutral value when there is none.
      var cdata = GetContentData();
      if (cdata == null) return null;
      return cdata.GetTitle();
    }

    public virtual bool ShouldDisableBlockCache()
    {
      var cdata = GetContentData();
      // Unlike the other flags, the fallback here is true, so the block cache is disabled when
      // content data is missing.
      if (cdata == null) return true;
      return cdata.ShouldDisableBlockCache();
    }

    public virtual bool ShouldForceVerticalScroll()
    {
      var cdata = GetContentData();
      if (cdata == null) return false;
      return cdata.ShouldForceVerticalScroll();
    }


    public virtual otString GetAbbreviatedTitle()
    {
      var cdata = GetContentData();
      if (cdata == null) return null;
      return cdata.GetAbbreviatedTitle();
    }

    public virtual otArray<otString> GetCreators()
    {
      var cdata = GetContentData();
      if (cdata == null) return null;
      return cdata.GetCreators();
    }

    public virtual otArray<otString> GetCategories()
    {
      var cdata = GetContentData();
      if (cdata == null) return null;
      return cdata.GetCategories();
    }

    public virtual otArray<otString> GetResourceTypes()
    {
      var cdata = GetContentData();
      if (cdata == null) return null;
      return cdata.GetResourceTypes();
    }

    public virtual int GetUserCategoryId()
    {
      // Category ids from each name are OR-ed together, so names mapping to 1 and 4 give 5, and a
      // repeated name changes nothing. An empty array gives 0, while a null array gives 8.
      var category = 0;
      var categories = GetCategories();
      if (categories != null)
      {
        for (var i = 0; i < categories.Length(); i++)
        {
          var tmp = otLibraryCategory.UserCategoryIdFromCategoryName(categories.GetAt(i));
          category |= tmp;
        }
      }
      else
      {
        category = 8;
      }
      return category;
    }
     
    public virtual bool IsBible()
    {
      var resTypes = GetResourceTypes();
      if (resTypes != null && resTypes.Length() > 0)
      {
        for (var i = 0; i < resTypes.Length(); i++)
        {
          // Each resource type must equal "bible" as a whole string for this to match.
          if (resTypes.GetAt(i).Equals("bible", false)) return true;
        }
      }
      return false;
    }

    public virtual bool IsCommentary()
    {
      var resTypes = GetResourceTypes();
      if (resTypes != null && resTypes.Length() > 0)
      {
        for (var i = 0; i < resTypes.Length(); i++)
        {
          if (resTypes.GetAt(i).Equals("commentary", false)) return true;
        }
      }
      return false;
    }

    public virtual bool IsStrongs()
    {
      var resTypes = GetResourceTypes();
      if (resTypes != null && resTypes.Length() > 0)
      {
        for (var i = 0; i < resTypes.Length(); i++)
        {
          if (resTypes.GetAt(i).Equals("strongs", false)) return true;
        }
      }
      return false;
    }

    public virtual bool IsDictionary()
    {
      var resTypes = GetResourceTypes();
      if (resTypes != null && resTypes.Length() > 0)
      {
        for (var i = 0; i < resTypes.Length(); i++)
        {
          if (resTypes.GetAt(i).Equals("dictionary", false)) return true;
        }
      }
      return false;
    }

    public virtual bool IsEbook()
    {
      var resTypes = GetResourceTypes();
      if (resTypes != null && resTypes.Length() > 0)
      {
        for (var i = 0; i < resTypes.Length(); i++)
        {
          // Substring search rather than equality, so any type containing "ebook" anywhere in it
          // counts.
          if (resTypes.GetAt(i).IndexOfSubstring(0, "ebook", false) != -1) return true;
        }
      }
      return false;
    }

    public virtual otString GetPublisherName()
    {
      var cdata = GetContentData();
      if (cdata == null) return null;
      return cdata.GetPublisherName();
    }

    public virtual otString GetCopyright()
    {
      var cdata = GetContentData();
      if (cdata == null) return null;
      return cdata.GetCopyright();
    }

    public virtual int GetLanguage()
    {
      var cdata = GetContentData();
      if (cdata == null) return 0;
      return cdata.GetLanguage();
    }

    public virtual long GetProductId()
    {
      var cdata = GetContentData();
      if (cdata == null) return 0;
      return cdata.GetProductId();
    }

    public virtual bool IsApp()
    {
      var cdata = GetContentData();
      if (cdata == null) return false;
      return cdata.IsApp();
    }

    public virtual bool GetCreateTocFromVerseData()
    {
      var cdata = GetContentData();
      if (cdata == null) return false;
      return cdata.GetCreateTocFromVerseData();
    }

    public virtual bool IsForceVerseCanonical()
    {
      var cdata = GetContentData();
      if (cdata == null) return false;
      return cdata.IsForceVerseCanonical();
    }

    public virtual bool ShouldForceSingleColumn()
    {
      var cdata = GetContentData();
      if (cdata == null) return false;
      return cdata.ShouldForceSingleColumn();
    }


    public virtual long GetStrongsDictionaryId()
    {
      var cdata = GetContentData();
      long sdi = 0;
      if (cdata != null)
      {
        // A Strongs id of 0 falls back to the default dictionary id; for example Strongs 0 and
        // default 42 returns 42, and 0 is returned only when both are 0.
        sdi = cdata.GetStrongsDictionaryId();
        if (sdi == 0)
        {
          sdi = cdata.GetDefaultDictionaryId();
        }
      }
      return sdi;
    }

    public virtual long GetDefaultDictionaryId()
    {
      var cdata = GetContentData();
      if (cdata == null) return 0;
      return cdata.GetDefaultDictionaryId();
    }

    public virtual int GetMinApiLevel()
    {
      var cdata = GetContentData();
      if (cdata == null) return 0;
      return cdata.GetMinApiLevel();
    }



    public virtual otDocumentLocation GetLocationForAnchorFromDefaultDictionary(otString anchor, otMutableString errorMessage)
    {
      // errorMessage is always overwritten with this buffer. It stays empty on success, and also
      // when the document exists but has no main resource or anchor index.
      var errString = otMutableString.CreateMutableString();
      otDocumentLocation loc = null;
      // Same fallback order as GetDefaultDictionaryAsync; if both ids are 0, the library is
      // queried with 0.
      var dictId = GetDefaultDictionaryId();
      if (dictId == 0)
      {
        dictId = GetStrongsDictionaryId();
      }
      var doc = otLibrary.Instance().GetDocumentFromProductId(dictId);
      if (doc != null)
      {
        var res = doc.GetMainEPubResource();
        if (res != null)
        {
          var index = res.GetAnchorIndex();
          if (index != null)
          {
            loc = index.GetDocumentLocationForAnchor(anchor);
            if (loc == null)
            {
              errString.Append("Could not find anchor in lexicon.");
            }
          }
        }
      }
      else
      {
        errString.Append("Could not find lexicon, try downloading it again from your library.");
      }
      errorMessage.Strcpy(errString);
      errString = null;
      return loc;
    }

    public virtual otImage GetSmallCoverImage()
    {
      // Tries the three small-cover names in order and returns the first that decodes to an image.
      // An otException from one candidate is swallowed, so the next name is still tried.
      var covers = new otMutableArray<otString>();
      var tmp = otString.CreateString("ot_cover_image_small.jpg");
      covers.Append(tmp);

      tmp = otString.CreateString("ot_cover_image_small.jpeg");
      covers.Append(tmp);

      tmp = otString.CreateString("ot_cover_image_small.png");
      covers.Append(tmp);

      for (long i = 0; i < covers.Length(); i++){
        try{
          var path = covers.GetAt((int)i);
          var coverFile = GetFileAtPath(path);
          if (coverFile != null)
          {
            var fp = otFile.CreateInstance();
            fp.SetFileReference(coverFile);
            // Cover files are read through the crypto stream keyed by GetDRMEncryptionKey, which
            // is null for a product id of 0 or less.
            IReadStream cdfp = new otCryptoReadStream(fp, GetDRMEncryptionKey());
            mSmallCoverImage = otImage.CreateImageFromFile(cdfp);
          }
        } catch (otException ex) {}
        if (mSmallCoverImage != null) return (mSmallCoverImage);
      }
    
      // With no small cover file present, the full-size cover search supplies the image.
      mSmallCoverImage = GetCoverImage();

      return (mSmallCoverImage);
    }


    public virtual otImage GetCoverImage()
    {
      // Search order: six fixed paths, then the manifest items "cover-image" and "cover", then a
      // file named by product id in the downloads folder. The first image found is cached and
      // returned.
      if (mCoverImage != null) return (mCoverImage);

      var covers = new otMutableArray<otString>();
      var tmp = otString.CreateString("ot_cover_image.jpg");
      covers.Append(tmp);

      tmp = otString.CreateString("ot_cover_image.jpeg");
      covers.Append(tmp);

      tmp = otString.CreateString("ot_cover_image.png");
      covers.Append(tmp);

      tmp = otString.CreateString("cover.jpg");
      covers.Append(tmp);

      tmp = otString.CreateString("cover.png");
      covers.Append(tmp);

      tmp = otString.CreateString("OEBPS/Images/cover-image.jpg");
      covers.Append(tmp);

      for (var i = 0; i < covers.Length(); i++){
        try{
          var path = covers.GetAt(i);
          var coverFile = GetFileAtPath(path);
          var fp = otFile.CreateInstance();
          if (coverFile != null)
          {
            fp.SetFileReference(coverFile);
            IReadStream cdfp = new otCryptoReadStream(fp, GetDRMEncryptionKey());
            mCoverImage = otImage.CreateImageFromFile(cdfp);
          }
        } catch (otException ex) {}
  
        if (mCoverImage != null)  return (mCoverImage);
      }
      
      if (mCoverImage == null)
      {
        var cdata = GetContentData();
        var manifest = (cdata != null) ? cdata.GetManifest() : null;
        otEPubManifestItem coverItem = null;
        if (manifest != null)
        {
          coverItem = manifest.GetValueForKey("cover-image") as otEPubManifestItem;
        }
        // "cover-image" is kept only when its media type starts with "image"; otherwise "cover" is
        // tried, and that item's media type is not checked.
        if (coverItem == null || !coverItem.GetMediaType().StartsWith("image", false))
        {          
          if (manifest != null)
          {
            coverItem = manifest.GetValueForKey("cover") as otEPubManifestItem;
          }
        }

        if (coverItem != null)
        {
          try
          {
            otFile fp = GetFileForManifestItem(coverItem);
            if (fp != null)
            {
              IReadStream cdfp = new otCryptoReadStream(fp, GetDRMEncryptionKey());
              mCoverImage = otImage.CreateImageFromFile(cdfp);
            }
          }
          catch (otException ex)
          {
          }
        }
      }

      // Japanese book has cover in downloaded files
      if (mCoverImage != null)
      {
        return (mCoverImage);
      }

      try
      {
        // The name is the product id formatted as a long followed by ".jpg", so product id 12345
        // looks for "12345.jpg".
        var coverFile = otApplicationData.DownloadsFolder().GetFile(otString.StringWithFormat("%1$lli.jpg", GetProductId()).ToPlatformString());
        if (coverFile != null)
        {
          var fp = otFile.CreateInstance();
          fp.Open(coverFile, otFile.RDONLY);
          IReadStream cdfp = new otCryptoReadStream(fp, GetDRMEncryptionKey());
          mCoverImage = otImage.CreateImageFromFile(cdfp);
        }
      }
      catch (otException ex)
      {
        // NOTE: failed to open, no cover image
      }     

      return (mCoverImage);
    }



    /// <summary>
    /// The  timestamp of when the book that was built was created. THis is set in the root generator section of the Properties file 
    /// when the book was built.
    /// </summary>
    public virtual long GetBuildTimeStamp()
    {
      var cdata = GetContentData();
      if (cdata == null) return 0;
      return cdata.GetBuildTimeStamp();
    }

    public virtual int GetDRMViolationAction()
    {
      IEPubResourceContent content = null;
      try
      {
        // Creating the content object may throw here; this getter logs the failure and reports 0
        // instead of passing the exception on.
        content = GetContentData();
      }
      catch (otException ex)
      {
        otLogger.Instance().LogError("Failed to get DRM Violation Action");
        content = null;
      }
      if (content == null) return 0;
      return content.GetDRMViolationAction();
    }

    public virtual int GetDRMTrialPeriod()
    {
      var cdata = GetContentData();
      if (cdata == null) return 0;
      return cdata.GetDRMTrialPeriod();
    }

    public virtual int GetDRMMaxDevices()
    {
      var cdata = GetContentData();
      if (cdata == null) return 0;
      return cdata.GetDRMMaxDevices();
    }

    public virtual bool ShouldBlockAccess()
    {
      // The decision rests entirely with DRMManager, keyed by product id; a missing content object
      // makes that id 0.
      return DRMManager.Instance().ShouldBlockAccessToDocumentWithProductId(GetProductId());
    }

    public virtual otByteArray GetDRMEncryptionKey()
    {
      // Only positive product ids have a key. Otherwise null is returned and handed as-is to the
      // crypto streams and index constructors.
      if (GetProductId() > 0)
      {
        return DRMManager.Instance().GetEncryptionKeyForDocumentWithProductId(GetProductId());
      }
      return null;
    }

    /// <summary>
    /// Process the various ways that a document could have a TOC
    /// </summary>
    public virtual bool HasTOCNavigation()
    {
      // GetTOCNavigation runs first and fills mRootNavigation, and the && stops before the row
      // count when it is null. A tree with zero rows counts as no TOC.
      return (GetTOCNavigation() != null && mRootNavigation.GetNumberOfRows() > 0);
    }

    public virtual IDocumentNavigationNode GetTOCNavigation()
    {
      lock (mLock)
      {
        // Sources are tried in order, built-in SQL TOC, then the EPUB 3 nav file, then the OPF
        // TOC, and the first non-null node is cached.
        if (mRootNavigation == null)
        {
          // get the toc from the version built into the Generator
          IDocumentNavigationNode node = otEPubSqlTOCNavigation.CreateEPubSqlTOCNavigation(this);

          // get the toc from nav file
          if (node == null)
          {
            node = otEPub3TOCNavigation.CreateEPub3TOCNavigation(this);
          }

          // get the toc from the OPF file
          if (node == null)
          {
            node = otEPubTOCNavigation.CreateEPubTOCNavigation(this);
          }

          mRootNavigation = node;
        }
      }  // lock

      return mRootNavigation;
    }

    public virtual otArray<otString> GetSpineIDs()
    {
      var cdata = GetContentData();
      if (cdata == null) return null;
      return cdata.GetSpineIDs();
    }

    public virtual otEPubSpineItem GetFirstItemInSpine()
    {
      var cdata = GetContentData();
      if (cdata == null) return null;
      return cdata.GetFirstItemInSpine();
    }

    public virtual otEPubSpineItem GetNextFileInSpine(otEPubSpineItem item)
    {
      var cdata = GetContentData();
      if (cdata == null) return null;
      return cdata.GetNextFileInSpine(item);
    }

    public virtual otEPubSpineItem GetPreviousFileInSpine(otEPubSpineItem item)
    {
      var cdata = GetContentData();
      if (cdata == null) return null;
      return cdata.GetPreviousFileInSpine(item);
    }

    public virtual int GetNumberOfSpineItems()
    {
      var cdata = GetContentData();
      if (cdata == null) return 0;
      // Counts the content object's spine items; NumberOfFilesInSpine gives the same count and
      // also returns 0 when that spine array is null.
      return cdata.GetSpineItems().Length();
    }

    public virtual otEPubSpineItem GetSpineItemForIdRef(otString idref)
    {
      var cdata = GetContentData();
      if (cdata == null) return null;
      return cdata.GetSpineItemForIdRef(idref);
    }

    public virtual otEPubManifestItem GetManifestItemForId(otString _id)
    {
      var cdata = GetContentData();
      if (cdata == null) return null;
      return cdata.GetManifestItemForId(_id);
    }

    public virtual bool IsItemInSpine(otEPubManifestItem item)
    {
      var cdata = GetContentData();
      if (cdata == null) return false;
      return cdata.IsItemInSpine(item);
    }

    public virtual otEPubManifestItem GuideItemForType(string type)
    {
      var cdata = GetContentData();
      if (cdata == null) return null;
      return cdata.GuideItemForType(type);
    }

    public virtual int NumberOfFilesInSpine()
    {
      var cdata = GetContentData();
      var spineItems = (cdata != null) ? cdata.GetSpineItems() : null;
      if (spineItems == null) return 0;

      return spineItems.Length();
    }

    public virtual int IndexOfFileItem(otEPubManifestItem manifestItem)
    {
      var cdata = GetContentData();
      if (cdata == null) return -1;
      // Returns -1 without content data; manifestItem must be non-null because its ID is read.
      return cdata.IndexOfFileItem(manifestItem.GetID());
    }

    public virtual otEPubSpineItem SpineItemAtIndex(int fileIndex)
    {
      var cdata = GetContentData();
      if (cdata == null) return null;
      return cdata.SpineItemAtIndex(fileIndex);
    }

    public virtual otEPubManifestItem ManifestItemForSpineIndex(int fileIndex)
    {
      var cdata = GetContentData();
      if (cdata != null)
      {
        // Maps a spine position to its idref and then to the manifest item with that id; an
        // out-of-range index yields null through SpineItemAtIndex.
        var spineItem = cdata.SpineItemAtIndex(fileIndex);
        if (spineItem != null)
        {
          return cdata.GetManifestItemForId(spineItem.GetIdRef());
        }
        else
        {
          return null;
        }
      }
      return null;
    }
    
    public virtual otFile GetFileForManifestItem(otEPubManifestItem item)
    {
      if (item == null) return null;
      // The href is first made absolute from the root and URL entities are unescaped before the
      // subclass resolves it. A file the subclass cannot find gives null rather than an empty
      // otFile.
      var path = otStringUtilities.CreateStringByUnescapingEntitiesForURL(GetPathFromRootForItem(item));
      var file = GetFileAtPathForItem(path.ToOTString(), item);
      path = null;
      if (file == null) return null;
      var fp = otFile.CreateInstance();
      fp.SetFileReference(file);
      return (fp);
    }

    public virtual otFile GetFileForLocation(otEPubLocation loc)
    {
      // The location's spine index selects the manifest item, which is then resolved to a file.
      var item = FileItemAtLocation(loc);
      return GetFileForManifestItem(item);
    }

    public virtual otEPubManifestItem ManifestItemForPathFromRoot(otString href)
    {
      // Drops any "#fragment", so "/OEBPS/text/ch1.xhtml#p3" is compared as
      // "/OEBPS/text/ch1.xhtml".
      var subPath = href;
      if (subPath.IndexOf(0, '#') >= 0){
        subPath = subPath.Substring(0, href.IndexOf(0, '#'));
      }
      var cdata = GetContentData();

      var rootOPFPath = cdata.GetRootOPFPath().ToPlatformString();
      var rootUri = new otUri(otString.StringWithFormat("/%1$@", rootOPFPath).ToPlatformString());
      var newUri = new otUri(href.ToPlatformString());
      // The href is made relative to "/" plus the root OPF path to get the key the manifest
      // stores. A hit is kept only if its rebuilt root path equals subPath exactly.
      var relativeUri = rootUri.MakeRelativeUri(newUri);
      var foundItem = cdata.GetManifestItemForPath(otString.StringWithWChars(relativeUri.GetOriginalString()));
      if (foundItem != null)
      {
        var path = GetPathFromRootForItem(foundItem);
        if (!subPath.Equals(path, false)){
          foundItem = null;
        }
      }
      if (foundItem == null)
      {
        var manifest = (cdata != null) ? cdata.GetManifest() : null;
        if (manifest != null)
        {
          var values = manifest.GetValues();
          var numManifestItems = values.Length();
          // Fallback: a linear scan of all manifest items comparing each root path with subPath;
          // the loop stops at the first match.
          for (var j = 0; (foundItem == null) && (j < (numManifestItems)); j++)
          {
            var item = values.GetAt(j) as otEPubManifestItem;
            var path = GetPathFromRootForItem(item);
            if (subPath.Equals(path, false)){
              foundItem = item;
            }
          }
        }
      }

      return (foundItem);
    }

    public virtual otEPubManifestItem FileItemForHref(otString href)
    {
      var cdata = GetContentData();
      var manifest = (cdata != null) ? cdata.GetManifest() : null;
      otEPubManifestItem foundItem = null;
      if (manifest != null)
      {
        var subPath = href;
        if (subPath.IndexOf(0, '#') >= 0){
          subPath = subPath.Substring(0, href.IndexOf(0, '#'));
        }
        var values = manifest.GetValues();
        var numManifestItems = values.Length();
        // First manifest item whose locating href equals the href minus its fragment wins; null
        // when none match or there is no manifest.
        for (var j = 0; (foundItem == null) && (j < (numManifestItems)); j++)
        {
          var item = (otEPubManifestItem)values.GetAt(j);
          if (subPath.Equals(item.GetHrefWithFormatForLocating().ToPlatformString(), false)){
            foundItem = item;
          }
        }
      }
      return (foundItem);
    }

    public virtual otEPubManifestItem FileItemAtLocation(otEPubLocation loc)
    {
      if (loc == null) return null;
      // The spine index is cast to int before the lookup.
      var indexOfFileItem = (int)loc.GetFileIndexInSpine();
      var cdata = GetContentData();

      if (cdata != null)
      {
        var spineItem = cdata.SpineItemAtIndex(indexOfFileItem);
        if (spineItem != null)
        {
          return cdata.GetManifestItemForId(spineItem.GetIdRef());
        }
      }
      return null;
    }


    public virtual otString GetPathFromRootForRelativePath(otString path, otEPubManifestItem relativeTo)
    {
      var subPath = otStringUtilities.CreateStringByUnescapingEntitiesForURL(path);
      otString newPath = null;

      // A path starting with "/" is already from the root and is returned as unescaped.
      if (subPath.StartsWith("/", false))
      {
        newPath = subPath.ToOTString();
      }
      else{
        // we are following a URL, it is possibly relative to what we were looking at, we need to normalize it
        var paths = GetPathFromRootForItem(relativeTo).ToOTMutableString();
        // Keeps the directory part of relativeTo. For "/OEBPS/text/ch1.xhtml" the last slash is at
        // 11, so the string is cut to "/OEBPS/text/"; with no slash, LastIndexOf gives -1, the
        // increment makes 0 and the base is cleared.
        var lastSlash = paths.LastIndexOf('/');
        lastSlash++;
        if (lastSlash > 0)
        {
          paths.RemoveSubstring(lastSlash, paths.Length() - lastSlash);
        }
        else
        {
          paths.Clear();
        }

        // Each leading "../" is removed from the link and one directory from the base. Searching
        // from Length-2 skips the trailing slash: "/OEBPS/text/" finds "/" at 6 and becomes
        // "/OEBPS/", so "../images/a.png" resolves to "/OEBPS/images/a.png".
        while (subPath.StartsWith("../", false))
        {
          subPath.RemoveSubstring(0, 3);

          var lastSlash2 = paths.LastIndexOf(paths.Length() - 2, '/') + 1;
          paths.SetToSubstring(0, lastSlash2);
        }

        paths.Append(subPath);
        newPath = paths.ToOTString();

      }
      subPath = null;

      return newPath;
    }

    public virtual otString GetPathFromRootForItem(otEPubManifestItem item)
    {
      otString path = null;
      if (item != null)
      {
        var itemPath = item.GetHref();
        // Absolute hrefs are used as they are; relative hrefs are placed under the root OPF's
        // directory with a leading "/".
        if (itemPath.CharAt(0) == '/')
        {
          path = itemPath;
        }
        else
        {
          var retVal = otMutableString.CreateMutableString("/");
          var rootOPFPath = GetContentData().GetRootOPFPath();
          // For OPF "OEBPS/content.opf" and href "text/ch1.xhtml" this builds
          // "/OEBPS/text/ch1.xhtml"; an OPF path with no slash makes the substring empty and gives
          // "/text/ch1.xhtml".
          retVal.Append(rootOPFPath.Substring(0, rootOPFPath.LastIndexOf('/') + 1));
          retVal.Append(itemPath);
          path = retVal.ToOTString();
        }
      }

      return path;
    }

    public virtual otFile GetManifestFile()
    {
      var cdata = GetContentData();
      if (cdata == null) return null;
      // The root OPF path from the content data is resolved by the subclass like any other file.
      var manifestFile = GetFileAtPath(cdata.GetRootOPFPath());

      var fp = otFile.CreateInstance();
      fp.SetFileReference(manifestFile);
      return fp;
    }


    public virtual otEPubManifestItem GetMainCSSFileItem()
    {
      var cdata = GetContentData();
      var cssItems = (cdata != null) ? cdata.GetCSSManifestItems() : null;
      if (cssItems != null && cssItems.Length() > 0)
      {
        // The first CSS manifest item is taken as the main one.
        return (cssItems.GetAt(0));
      }
      return null;
    }

    public virtual otArray<otEPubManifestItem> GetDocumentCSSItems()
    {
      var cdata = GetContentData();
      var allCSSItems = (cdata != null) ? cdata.GetCSSManifestItems() : null;
      var returnArray = new otMutableArray<otEPubManifestItem>();
      // Returns an empty array, not null, when there are no CSS items; every item whose href
      // contains "default.css" is left out.
      var numberOfItems = allCSSItems != null ? allCSSItems.Length() : 0;
      for (var i = 0; i < numberOfItems; i++)
      {
        var item = allCSSItems.GetAt(i);
        if (item.GetHref().IndexOfSubstring(0, "default.css", false) < 0)
        {
          returnArray.Append(item);
        }
      }
      return returnArray;
    }

    public virtual otString GetDocumentCSS()
    {
      lock (mLock)
      {
        // Built once under the lock; each file's contents is followed by a blank line. With no
        // items, the cached value is an empty string.
        if (mDocumentCSS == null)
        {
          var items = GetDocumentCSSItems();
          mDocumentCSS = otMutableString.CreateMutableString();
          int c = items.Length();
          for (int i = 0; i < c; i++)
          {
            otString itemCSS = items.GetAt(i).GetFileContents();
            mDocumentCSS.Append(itemCSS);
            mDocumentCSS.Append("\n\n");
          }
        }
      }  // lock

      return (mDocumentCSS.ToOTString());
    }

    protected virtual otString ChangeCSSWebFontsToAbsolutePath(otString css, otEPubManifestItem cssFile)
    {
      // Returns the CSS unchanged; subclasses can override it to rewrite font URLs.
      return css;
    }

    public virtual long GetFileOffsetForFirstBlockInItem(otEPubManifestItem item)
    {
      // 0 is returned when there is no block index, no item, no first block or no block location.
      long fileOffset = 0;
      var index = GetBlockIndex();
      if (index != null && item != null)
      {
        // The item's spine index (-1 without content data) selects the file in the block index.
        otEPubBlockElement block = index.GetFirstBlockInFileIndex(IndexOfFileItem(item));
        if (block != null && block.GetLocation() != null)
        {
          fileOffset = block.GetLocation().GetFileOffset();
        }

      }
      return fileOffset;
    }

    public virtual otEPubBlockElement GetFirstBlockInItem(otEPubManifestItem item)
    {
      var index = GetBlockIndex();
      if (index != null && item != null)
      {          
        return index.GetFirstBlockInFileIndex(IndexOfFileItem(item));
      }
      else
      {
        return null;
      }
    }

    public virtual otEPubManifestItem GetFileForApp()
    {
      // Spine position 0 is treated as the app's file.
      return ManifestItemForSpineIndex(0);
    }

    /// <summary>
    /// Index databases open lazily under mLock. If the file is absent, the field stays null and
    /// every call looks for it again. Each getter returns its field under the lock, so a
    /// CloseIndexes on another thread can't make it return null just after opening it.
    /// </summary>
    public virtual otEPubBlockIndex GetBlockIndex()
    {
      lock (mLock)
      {
        if (mBlockIndex == null)
        {
          // Index databases are found by FindIndexDatabase, which checks the fixed indexes folder
          // and then manifest entries.
          var dbFile = FindIndexDatabase("BlocksIndex.sqlite");
          if (dbFile != null)
          {
            mBlockIndex = new otEPubBlockIndex(dbFile, GetProductId());
          }
        }
        return mBlockIndex;
      }
    }


    public virtual bool HasDictionaryData()
    {
      // The && short-circuit keeps a missing index from being dereferenced.
      var dictionaryData = GetDictionaryData();
      return (dictionaryData != null && dictionaryData.HasDictionaryData());
    }
    
    public virtual otEPubDictionaryData GetDictionaryData()
    {
      lock (mLock)
      {
        if (mDictionaryIndex == null)
        {
          var dbFile = FindIndexDatabase("DictionaryIndex.sqlite");
          if (dbFile != null)
          {
            mDictionaryIndex = new otEPubDictionaryData(dbFile, this);
          }
        }
        return mDictionaryIndex;
      }
    }

    public virtual bool HasVerseData()
    {
      // GetVerseData returns null when there is no valid first book.
      var verseData = GetVerseData();
      return (verseData != null && verseData.GetAllBookNumbers().Length() > 0);
    }

    public virtual otEPubBibleInfo GetVerseData()
    {
      otEPubBibleInfo verseData;
      // The field is copied to a local under the lock, and the first-book check then runs outside
      // it. An object failing the check stays cached but is reported as null.
      lock (mLock)
      {
        if (mVerseData == null)
        {
          var dbFile = FindIndexDatabase("VerseIndex.sqlite");
          if (dbFile != null)
          {
            mVerseData = new otEPubBibleInfo(dbFile, GetProductId());
          }
        }
        verseData = mVerseData;
      }

      if (verseData == null || verseData.GetFirstBookInBible() < 1) return null;

      return verseData;
    }
    
    public virtual otEPubAnchorIndex GetAnchorIndex()
    {
      lock (mLock)
      {
        if ((mAnchorIndex == null))
        {
          var dbFile = FindIndexDatabase("AnchorIndex.sqlite");
          if (dbFile != null)
          {
            mAnchorIndex = new otEPubAnchorIndex(dbFile, GetProductId());
          }
        }
        return mAnchorIndex;
      }
    }

    public virtual otEPubTocIndex GetTocIndex()
    {
      lock (mLock)
      {
        if (mTocData == null)
        {
          var dbFile = FindIndexDatabase("TocIndex.sqlite");
          if (dbFile != null)
          {
            // A constructor failure leaves the field null, so the next call tries to open the
            // database again.
            try
            {
              mTocData = new otEPubTocIndex(dbFile, GetProductId());
            }
            catch (otException ex)
            {
              mTocData = null;
            }
          }

        }
        return mTocData;
      }
    }

    public virtual otEPubParsingsIndex GetParsingsIndex()
    {
      lock (mLock)
      {
        if (mParsingIndex == null)
        {
          // Same lazy pattern as the TOC index, with a failed open also retried on the next call.
          var dbFile = FindIndexDatabase("parsings.sqlite");
          if (dbFile != null)
          {
            try
            {
              mParsingIndex = new otEPubParsingsIndex(dbFile, GetProductId());
            }
            catch (otException ex)
            {
              mParsingIndex = null;
            }
          }
        }
        return mParsingIndex;
      }
    }


    public virtual otEPubLexemesIndex GetLexemesIndex()
    {
      lock (mLock)
      {
        if (mLexemesIndex == null)
        {
          // Same lazy pattern; an otException from the constructor leaves the field null.
          var dbFile = FindIndexDatabase("lexemes.sqlite");
          if (dbFile != null)
          {
            try
            {
              mLexemesIndex = new otEPubLexemesIndex(dbFile, GetProductId());
            }
            catch (otException ex)
            {
              mLexemesIndex = null;
            }
          }
        }
        return mLexemesIndex;
      }
    }


    public virtual IStorageFile FindIndexDatabase(string databaseName)
    {
      // Searching the manifest as well is enabled by default.
      return FindIndexDatabase(databaseName, true);
    }

    public virtual IStorageFile FindIndexDatabase(string databaseName, bool okToUseManifest)
    {
      // The fixed location is tried first, for example "OEBPS/indexes/VerseIndex.sqlite" for the
      // verse database.
      var tmpStr = otString.StringWithFormat("OEBPS/indexes/%1$@", databaseName);
      var infoDb = GetFileAtPath(tmpStr);
      if (infoDb != null)
      {
        return infoDb;
      }

      if (okToUseManifest)
      {
        var cdata = GetContentData();
        var manifestItems = (cdata != null) ? cdata.GetManifestItemsWithHrefSuffix(otString.StringWithWChars(databaseName)) : null;

        if (manifestItems != null)
        {
          // Manifest items whose href ends with the name are checked from last to first, and the
          // first one the subclass can resolve is returned.
          for (var i = manifestItems.Length() - 1; i >= 0; i--)
          {
            var item = manifestItems.GetAt(i);
            var path = GetPathFromRootForItem(item);
            infoDb = GetFileAtPath(path);

            if (infoDb != null)
            {
              return infoDb;
            }
          }
        }
      }

      return null;
    }

    public virtual void CloseIndexes()
    {
      // Clears only the index caches under the lock; content data, TOC navigation, CSS and cover
      // images stay cached. Each getter reopens its index on the next call.
      lock (mLock)
      {
        this.mVerseData = null;
        this.mBlockIndex = null;
        this.mAnchorIndex = null;
        this.mTocData = null;
        this.mDictionaryIndex = null;
        this.mDRMWordIdIndex = null;
        this.mMainSearchIndex = null;
        this.mParsingIndex = null;
        this.mLexemesIndex = null;
      }
    }

    /// <summary>
    /// Get the search index for its default spine id (based on the root file)
    /// </summary>
    public virtual otEPubSearchIndex GetSearchIndex()
    {
      lock (mLock)
      {
        if (mMainSearchIndex == null)
        {
          // The main index uses spine id "main", so CreateSearchIndex looks for manifest hrefs
          // ending in "search_main.otsi".
          var value = otString.CreateString("main");
          mMainSearchIndex = CreateSearchIndex(value);
        }
        return (mMainSearchIndex);
      }  // lock
    }

    public virtual void FreeSearchIndex()
    {
      lock (mLock)
      {
        // Clears only the main search index; the next GetSearchIndex call builds it again.
        mMainSearchIndex = null;
      }  // lock
    }

    public virtual otEPubSearchIndex CreateSearchIndex(otString spineId)
    {
      // File name is "search_" + spineId + ".otsi"; the result is null when no manifest item has
      // that suffix or none resolves to a file.
      var indexPath = otMutableString.CreateMutableString("search_");
      indexPath.Append(spineId);
      indexPath.Append(".otsi");
      otEPubSearchIndex retVal = null;
      var cdata = GetContentData();
      var searchIndexItems = (cdata != null) ? cdata.GetManifestItemsWithHrefSuffix(indexPath.ToOTString()) : null;
      if (searchIndexItems != null)
      {
        for (var i = searchIndexItems.Length() - 1; (mMainSearchIndex == null) && (i >= 0); i--)
        {
          var item = searchIndexItems.GetAt(i);
          var fp = GetFileForManifestItem(item);
          if (fp != null)
          {
            retVal = new otEPubSearchIndex(fp.GetFileReference(), GetProductId(), GetDRMEncryptionKey());
          }
        }
      }
      indexPath = null;
      return retVal;
    }

    public virtual otEPubDRMWordIdIndex GetDRMWordIdIndex()
    {
      lock (mLock)
      {
        if (mDRMWordIdIndex == null)
        {
          var cdata = GetContentData();
          var wordIdItems = (cdata != null) ? cdata.GetManifestItemsWithHrefSuffix(otString.StringWithWChars("dictionary.otd")) : null;
          if (wordIdItems != null)
          {
            // Items ending in "dictionary.otd" are tried from last to first, and the loop ends as
            // soon as one index object is created. It is opened with the product id and the DRM
            // key.
            for (var i = wordIdItems.Length() - 1; (mDRMWordIdIndex == null) && (i >= 0); i--)
            {
              var item = wordIdItems.GetAt(i);
              var fp = GetFileForManifestItem(item);
              if (fp != null)
              {
                mDRMWordIdIndex = otEPubDRMWordIdIndex.CreateotEPubDRMWordIdIndex(fp.GetFileReference(), GetProductId(), GetDRMEncryptionKey());
              }
            }
          }
        }
        return mDRMWordIdIndex;
      }
    }

    public virtual bool HasContentIndexFile()
    {
      var cdata = GetContentData();
      return ((cdata != null && cdata.HasContentIndexFile()));
    }

    public virtual IEPubResourceContent GetContentData()
    {
      lock (mLock)
      {
        // The content object is created on first use and never replaced, so after this call it is
        // non-null.
        if (mContentData == null)
        {
          mContentData = new otEPubResourceSqlContent(this);
        }
      }  // lock

      return mContentData;
    }

    public virtual string GetFileName()
    {
      // Requires a root storage item; it is read here without a null check.
      return mRootStorageItem.GetName();
    }

    public virtual otString GetPathToRoot()
    {
      // Wraps the root storage item's platform path string.
      return otString.StringWithWChars(mRootStorageItem.GetPath());
    }

  }
}
