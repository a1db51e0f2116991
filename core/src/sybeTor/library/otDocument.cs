using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

using JetBrains.Annotations;

using System.Threading.Tasks;
using core.sybeTor.ePub;
using core.sybeTor.library.drm;
using core.sybeTor.library.file;
using core.sybeTor.library.store;
using core.sybeTor.library.util;
using core.sybeTor.location;
using core.otData.managedData;
using core.pelmeTia;
using core.talleVia.application;
using core.talleVia.device;
using core.talleVia.exception;
using core.talleVia.file;
using core.talleVia.image;
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.prideDexs.windows;
using IObject = core.talleVia.prideDexs.windows.IObject;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.util;
using core.melreTor.readerSettings;
using core.sybeTor.navigation;


namespace core.sybeTor.library
{
	/// <summary>
	/// Dot Net implementation of otDocument class
	/// </summary>
	[DebuggerDisplay("otDocument: {GetTitle()}")]
	internal class otDocument : otManagedData, IDocument, IManagedData, IObject, INotifyPropertyChanged
	{
        /// <summary>
        /// Book groups of a document's user categories (the otLibraryCategory.Usage_* bits).
        /// </summary>
        internal enum sybeTorGroupCategory : long
        {
            /// <summary>
            /// Each member takes its value straight from an otLibraryCategory Usage_* constant, so
            /// a member can be compared directly with those usage values; the enum adds names only
            /// and defines no values of its own.
            /// </summary>
            SYBETOR_GROUP_CATEGORY_NONE = otLibraryCategory.Usage_Unknown,
            FAVORITE_BIBLES = otLibraryCategory.Usage_Bible,
            COMMENTARY = otLibraryCategory.Usage_Commentary,
            COMMENTARY_ONLINE = otLibraryCategory.Usage_StudyBible,
            DOCTRINES = otLibraryCategory.Usage_TranslatorNotes,
            DICTIONARIES = otLibraryCategory.Usage_Dictionary,
            ORIGINAL_LANGUAGE = otLibraryCategory.Usage_OriginalLanguages,
            DEVOTIONAL = otLibraryCategory.Usage_DailyDevotional,
            DEVOTIONAL_ONLINE = otLibraryCategory.Usage_DailyReading,
            STUDY_AIDS = otLibraryCategory.Usage_BibleStudyTools,
            ADVANCED = otLibraryCategory.Usage_Academic,
            EBOOKS = otLibraryCategory.Usage_eBook,
            MAPS = otLibraryCategory.Usage_MapAtlas,
            PICTURE = otLibraryCategory.Usage_Images,
            VIDEO = otLibraryCategory.Usage_Video,
        }

        /// <summary>
        /// Schema shared by every instance and built lazily by TableModel(). GetTableName reads
        /// this field directly, which works because the constructor's base call runs TableName()
        /// and so builds the model before any instance exists.
        /// </summary>
        internal static otTableModel mTableModel = null;
        /// <summary>
        /// Column and table names used both by the schema in TableModel() and by the column
        /// accessors. Changing one of these strings changes the schema and the stored data it
        /// addresses at the same time.
        /// </summary>
        internal static String TABLE_NAME_WCHAR = "documents_as_products";
        internal static String TITLE_COL_WCHAR = "title";
        internal static String ABBREVIATED_TITLE_COL_WCHAR = "abbreviated_title";
        internal static String VISIBILITY_COL_WCHAR = "visibility";
        internal static String CAN_DELETE_COL_WCHAR = "can_delete";
        internal static String ENCRYPTION_FLAGS_COL_WCHAR = "encryption_flags";
        internal static String CAN_AUTODOWNLOAD_PRODUCT_COL_WCHAR = "can_auto_download";
        internal static String DOWNLOADABLE_PRODUCT_ID_COL_WCHAR = "downloadable_product_id";
        internal static String STORE_INFO_SET_ID_COL_WCHAR = "store_info_set";
        internal static String LOCAL_FILE_INFO_SET_ID_COL_WCHAR = "local_file_info_set";
        /// <summary>
        /// Default value of the title column. IsVisible treats a document whose store info is set
        /// but whose title still equals this text as not ready and reports it as not visible.
        /// </summary>
        internal static String PRODUCT_DEFAULT_TITLE = "Fetching info...";
        /// <summary>
        /// Besides null, this is the only attribute name CanCompare accepts. The comparison uses
        /// string ==, which compares string contents.
        /// </summary>
        internal static String COMPARABLE_ATTRIBUTE_TITLE = ("TITLE");

        /// <summary>
        /// Separate lock used only while building the chooser list, so GetDocumentChoosers does not
        /// contend with the base mLock that guards the other caches.
        /// </summary>
        private readonly object _chooserSyncLock = new object();

        /// <summary>
        /// Created on the first read of DownloadStatusProxy and returned on every later read.
        /// </summary>
        private DocumentDownloadStatusProxy _downloadStatusProxy;
        private IChooserRoot _verseChooser;
        private IChooserRoot _tocChooser;
        private IChooserRoot _dictChooser;
        /// <summary>
        /// Built once under _chooserSyncLock; the three chooser fields above are filled only while
        /// this list is being built.
        /// </summary>
        private IList<IChooserRoot> _choosers;
        /// <summary>
        /// Last-read record for this document on this device. Filled by
        /// SetLastReadLocationForThisDevice or GetLastReadLocationForThisDevice and not reset by
        /// ClearCachedData or by library notifications.
        /// </summary>
        private otLastReadLocation mLastReadLocationCache;
        /// <summary>
        /// Set the first time SetLastReadLocationForThisDevice saves a verse location, and kept
        /// after that.
        /// </summary>
        private otLastReadLocation mLastReadBibleLocationCache;
        /// <summary>
        /// Library that created this document; it supplies the data context, the associations
        /// between rows and the library-changed events.
        /// </summary>
        private otLibrary mLibraryManager;
        private otString mCopyright;
        /// <summary>
        /// Non-null only after SetPlainTextDocumentText has run. Its presence alone makes
        /// IsPlainTextDocument true and so makes IsDownloaded true.
        /// </summary>
        private otString mDocumentPlainText;
        private otArray<otLibraryFile> mFiles;
        private otCoverImage mCoverImage;
        private otCoverImage mSmallCoverImage;
        private otUserDocumentDetail mUserInfo;
        private otMutableArray<otString> mAuthorNames;
        private otMutableArray<otAuthor> mAuthors;
        private otString mPublisherName;
        /// <summary>
        /// init sets this to -1, and nothing else in this class changes it, so
        /// GetPrimaryDisplayFontGroup returns -1.
        /// </summary>
        private int mPrimaryDisplayFontGroup;
        /// <summary>
        /// The main ePub file and its resource are found through GetFiles.
        /// DropFileInfoAndDeleteFiles clears both together; ClearCachedData and HandleNotification
        /// leave them in place.
        /// </summary>
        private otLibraryEPubFile mCachedMainEPubFile;
        private otEPubResource mCachedMainEPubResource;
        /// <summary>
        /// Cached title, cleared by SetTitle, ClearCachedData and some library notifications so
        /// that the next GetTitle rereads the column.
        /// </summary>
        private otString mTitle;

        #region Values



	    ///<summary>
        ///An IDocumentStatusProxy for the Document
		///</summary>
        public IDocumentStatusProxy DownloadStatusProxy {
			// Resolves the proxy from the container on first use and binds it to this document
			// with SetContext before caching it. Binding first is needed because the proxy's
			// HandleNotification reads the product id from that context.
			get
            {
                if (_downloadStatusProxy != null)
                    return _downloadStatusProxy;

                var proxy = IoC.Get<DocumentDownloadStatusProxy>();
                proxy.SetContext(this);

                return (_downloadStatusProxy = proxy);
            }
		}

        /// <summary>
        /// Runs on a thread-pool task. It asks the main ePub resource for its default dictionary id
        /// and falls back to the resource's Strongs dictionary id when that is 0. The id is then
        /// resolved through the library instance; for example, a default of 0 and a Strongs id of 5
        /// looks up product 5.
        /// </summary>
        Task<IDocument> IDocument.GetDefaultDictionaryAsync()
        {
            return Task.Run<IDocument>(() =>
                {
                    var mep = GetMainEPubResource();
                    var dictionaryId = mep.GetDefaultDictionaryId();
                    if (dictionaryId == 0)
                        dictionaryId = mep.GetStrongsDictionaryId();

                    return otLibrary.Instance().GetDocumentFromProductId(dictionaryId);
                });
        }


        /// <summary>
        /// Author names in the form built by GetAuthorString, such as "by A, and B"; null when the
        /// document has no author names.
        /// </summary>
        public string Author
        {
            get
            {
                return GetAuthorString(true);
            }
        }

        public string Publisher
        {
            get
            {
                return GetPublisherName();
            }
        }

        /// <summary>
        /// Title of the first category from GetCategories in its ascending sort. Falls back to the
        /// primary category word when no title is found, which covers both the case with no
        /// categories and the case where the first title is null.
        /// </summary>
        public string Category
        {
            get
            {
                return (GetCategories().SafeToList<otLibraryCategory, ILibraryCategory>(false).Select((c) => c.Title).FirstOrDefault()) ?? PrimaryCategoryString;
            }
        }

        /// <summary>
        /// Product id taken from the main ePub resource and formatted with the invariant culture,
        /// so the text does not depend on the device locale. Returns an empty string when no main
        /// ePub resource exists.
        /// </summary>
        public string DocId
        {
        	get 
        	{
        	    otEPubResource resource = GetMainEPubResource();
                if (resource == null)
                    return String.Empty;
                return resource.GetProductId().ToString(CultureInfo.InvariantCulture); 
        	}
        }

        /// <summary>
        /// The product id is the row id of this managed-data object, so both ids are always the
        /// same number.
        /// </summary>
        long IDocument.GetProductId()
        {
            return GetObjectId();
        }

        public long ProductId
        {
            get
            {
                return ((IDocument) this).GetProductId();
            }
        }

        /// <summary>
        /// The setter adds to or removes from favorites through the library and then raises
        /// PropertyChanged. It raises the event even when the value did not change.
        /// </summary>
        public bool Favorite
        {
            get
            {
                return IsFavorite();
            }
            set
            {
                if (value)
                    AddToFavorites();
                else
                    RemoveFromFavorites();

                this.RaisePropertyChanged(() => Favorite);
            }
        }

        public string Title
        {
            get
            {
                return GetTitle() ?? string.Empty;
            }
        }

        /// <summary>
        /// Returns Title, which is an empty string rather than null when no title is stored.
        /// </summary>
        public override string ToString()
        {
            return Title;
        }

        /// <summary>
        /// The explicit IDocument members below forward to the virtual methods of the same name.
        /// Overrides in subclasses therefore also take effect when the document is used through the
        /// interface.
        /// </summary>
        string IDocument.GetAbbreviatedTitle()
        {
            return GetAbbreviatedTitle();
        }

        string IDocument.GetPublisherName()
        {
            return GetPublisherName();
        }

        IEPubResource IDocument.GetMainEPubResource()
        {
            return GetMainEPubResource();
        }

        bool IDocument.CanDelete()
        {
            return IsCanDelete();
        }

        string IDocument.GetAuthorString(bool properFormat)
        {
            return GetAuthorString(properFormat);
        }

        string IDocument.GetCopyright()
        {
            return GetCopyright();
        }

        /// <summary>
        /// Passes false, so a category word is produced even for a document that is not downloaded
        /// instead of the word "missing".
        /// </summary>
        public string PrimaryCategoryString
        {
            get
            {
                return GetStringForPrimaryCategory(false);
            }
        }

        public string AbbreviatedTitle
        {
            get
            {
                return GetAbbreviatedTitle() ?? string.Empty;
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Builds the base from this table's name and the library's data context, passing a null
        /// context when library is null. It then resets the caches and subscribes to library
        /// changes. The user document detail is not loaded here; the factories load or create it
        /// right after construction.
        /// </summary>
        protected otDocument(long iuid, otLibrary library)
			: base(iuid, TableName(), (library != null) ? library.GetManagedDataContext() : null)
        {
            init(library);
		}

        /// <summary>
        /// Clears every cache and subscribes to Core_LibraryChangedEvent. HandleNotification relies
        /// on that subscription to drop stale caches when other code changes the library.
        /// </summary>
        private void init(otLibrary library)
        {
            mCachedMainEPubFile = null;
            mCachedMainEPubResource = null;
            mCopyright = null;
            mDocumentPlainText = null;
            mFiles = null;
            mCoverImage = null;
            mSmallCoverImage = null;
            mUserInfo = null;
            mLibraryManager = library;
            mAuthors = null;
            mAuthorNames = null;
            mPublisherName = null;
            mLastReadLocationCache = null;
            mLastReadBibleLocationCache = null;
            mPrimaryDisplayFontGroup = -1;
            mTitle = null;

            otNotificationCenter.Instance().RegisterObjectForNotification(this, "Core_LibraryChangedEvent");
        }

        /// <summary>
        /// A detail id of -1 means the id is derived from the product id through
        /// LibraryIdentifierConverter; any other value is used as given. The detail is then created
        /// or reused and associated with this product id.
        /// </summary>
        private void _initializeNewUserDocumentDetail( long userDocumentDetailId)
        {
			if (userDocumentDetailId == -1)
				userDocumentDetailId =  LibraryIdentifierConverter.Get_DeprecatedDocIdFromProductId(GetObjectId());

			mUserInfo = null;
			mUserInfo =  otUserDocumentDetail.CreateExistingOrNewUserDocumentDetailWithIdAndAssociateWithProductId(userDocumentDetailId, GetObjectId(), mLibraryManager);
		}
		
		/// <summary>
		/// Looks up the detail already associated with this product id. If there is none, it
		/// creates one with the derived id and logs that at debug level, so mUserInfo is set
		/// afterwards unless the creation itself returns null.
		/// </summary>
		private void _initializeExistingUserDocumentDetail() 
		{
			mUserInfo = null;
			mUserInfo =  otUserDocumentDetail.CreateExistingUserDocumentDetailWithProductId(GetObjectId(), mLibraryManager);
			if (mUserInfo == null) {
				_initializeNewUserDocumentDetail( -1);
				otLogger.Instance().LogDebug(otString.StringWithFormat(
                    "Existing Document did not have an associated user document detail so we created it. ProductId:%1$lld", 
                    GetObjectId()));
			}
		}		
        #endregion

        #region Column Accessors

        /// <summary>
        /// Each accessor below reads or writes one column of this row through the base class.
        /// Boolean columns are stored as int64 values: any nonzero value reads as true, and writes
        /// store 1 or 0. None of the setters saves the row.
        /// </summary>
        internal virtual otString Get_Title()
        {
            return getStringAtColumnNamed(TITLE_COL_WCHAR);
        }

        internal virtual void Set_Title(otString _Title)
        {
            putStringAtColumnNamed(TITLE_COL_WCHAR, _Title);
        }

        /// <summary>
        /// Wraps the platform string in an otString and stores it through the otString overload.
        /// </summary>
        internal virtual void Set_Title(String _Title)
        {
            var title = otString.CreateString(_Title);
            Set_Title(title);
            title = null;
        }

        internal virtual otString GetAbbreviatedTitle()
        {
            return getStringAtColumnNamed(ABBREVIATED_TITLE_COL_WCHAR);
        }

        internal virtual void SetAbbreviatedTitle(otString AbbreviatedTitle)
        {
            putStringAtColumnNamed(ABBREVIATED_TITLE_COL_WCHAR, AbbreviatedTitle);
        }

        internal virtual void SetAbbreviatedTitle(String AbbreviatedTitle)
        {
            var title = otString.CreateString(AbbreviatedTitle);
            SetAbbreviatedTitle(title);
            title = null;
        }

        internal virtual long GetVisibility()
        {
            return getInt64AtColumnNamed(VISIBILITY_COL_WCHAR);
        }

        internal virtual void SetVisibility(long Visibility)
        {
            putInt64AtColumnNamed(VISIBILITY_COL_WCHAR, Visibility);
        }

        internal virtual bool IsCanDelete()
        {
            return getInt64AtColumnNamed(CAN_DELETE_COL_WCHAR) != 0;
        }

        internal virtual void SetCanDelete(bool CanDelete)
        {
            putInt64AtColumnNamed(CAN_DELETE_COL_WCHAR, CanDelete ? 1L : 0L);
        }

        internal virtual long GetEncryptionFlags()
        {
            return getInt64AtColumnNamed(ENCRYPTION_FLAGS_COL_WCHAR);
        }

        internal virtual void SetEncryptionFlags(long EncryptionFlags)
        {
            putInt64AtColumnNamed(ENCRYPTION_FLAGS_COL_WCHAR, EncryptionFlags);
        }

        internal virtual bool IsAutoDownloadableProduct()
        {
            return getInt64AtColumnNamed(CAN_AUTODOWNLOAD_PRODUCT_COL_WCHAR) != 0;
        }

        internal virtual void SetAutoDownloadableProduct(bool AutoDownloadableProduct)
        {
            putInt64AtColumnNamed(CAN_AUTODOWNLOAD_PRODUCT_COL_WCHAR, AutoDownloadableProduct ? 1L : 0L);
        }

        internal virtual long GetDownloadableProductId()
        {
            return getInt64AtColumnNamed(DOWNLOADABLE_PRODUCT_ID_COL_WCHAR);
        }

        internal virtual void SetDownloadableProductId(long DownloadableProductId)
        {
            putInt64AtColumnNamed(DOWNLOADABLE_PRODUCT_ID_COL_WCHAR, DownloadableProductId);
        }

        internal virtual bool IsStoreInfoSet()
        {
            return getInt64AtColumnNamed(STORE_INFO_SET_ID_COL_WCHAR) != 0;
        }

        internal virtual void SetStoreInfoSet(bool StoreInfoSet)
        {
            putInt64AtColumnNamed(STORE_INFO_SET_ID_COL_WCHAR, StoreInfoSet ? 1L : 0L);
        }

        internal virtual bool IsLocalFileInfoSet()
        {
            return getInt64AtColumnNamed(LOCAL_FILE_INFO_SET_ID_COL_WCHAR) != 0;
        }

        internal virtual void SetLocalFileInfoSet(bool LocalFileInfoSet)
        {
            putInt64AtColumnNamed(LOCAL_FILE_INFO_SET_ID_COL_WCHAR, LocalFileInfoSet ? 1L : 0L);
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Creates the row keyed by the product id, then the document object and its user detail,
        /// and announces LibraryChangeDocumentAdded. Returns null when library is null, when the
        /// library has no context, or when the context does not create the row.
        /// </summary>
        public static otDocument GetNewDocumentWithProductIdWithManager(otLibrary library, long productId, long userDocumentDetailId)
        {
            otDocument newDocument = null;
            if (library != null)
            {
                var context = library.GetManagedDataContext();
                if (context != null && context.CreateNewManagedDataWithIdInTable(productId, TableName()))
                {
                    newDocument = new otDocument(productId, library);
                    newDocument._initializeNewUserDocumentDetail(userDocumentDetailId);
                    library.FireLibraryChangedEvent("LibraryChangeDocumentAdded", productId);
                }
            }
            return newDocument;
        }

        /// <summary>
        /// Applies a store definition to a document. It finds or creates the document and copies
        /// the title, a non-empty abbreviated title and the visibility. It marks store info as set,
        /// saves, and fires LibraryChangeDocumentAdded. It then links publishers, authors and
        /// categories, creating any that do not exist yet. The event fires before these links are
        /// made.
        /// </summary>
        public static void UpdateDocumentFromDefinitionWithManager(DocumentDefinition docDef, otLibrary manager)
        {
            long productId = docDef.GetProductId();
            // The lookup uses the shared library instance, while creation below uses the manager
            // passed in.
            var document = GetExistingDocumentFromProductId(productId);
            if (document == null)
            {
                var context = manager.GetManagedDataContext();
                if (context != null && context.CreateNewManagedDataWithIdInTable(productId, TableName()))
                {
                    document = new otDocument(docDef.GetProductId(), manager);
                    // The detail id comes from the product id, the same id the -1 path would
                    // derive. Creation here fires no event of its own; the single event after Save
                    // covers both new and updated documents.
                    document._initializeNewUserDocumentDetail(LibraryIdentifierConverter.Get_DeprecatedDocIdFromProductId(productId));
                }
            }

            if (document == null)
                return;

            // A null title leaves the stored title as it was. A null or empty abbreviated title is
            // skipped as well, so an existing abbreviated title survives.
            if (docDef.GetTitle() != null)
                document.SetTitle(docDef.GetTitle());
            if (docDef.GetAbbreviatedTitle() != null && docDef.GetAbbreviatedTitle().Length() > 0)
                document.SetAbbreviatedTitle(docDef.GetAbbreviatedTitle());
            document.SetStoreInfoSet(true);

            // Visibility 0 hides the document from the library and 1 shows it. Any other value,
            // for example 2, leaves the display flag unchanged.
            if (docDef.LibraryVisibility() == 0)
                document.SetDisplayInLibrary(false);
            else if (docDef.LibraryVisibility() == 1)
                document.SetDisplayInLibrary(true);

            document.Save();
            manager.FireLibraryChangedEvent("LibraryChangeDocumentAdded", productId);

            var publishers = docDef.GetPublishers();
            if (publishers != null)
            {
                // Entries that are not otPublisher are skipped. A publisher already stored under
                // the same id is reused as it is, so its stored name is not updated. Otherwise a
                // new one is created with the definition's id and name.
                for (int i = 0, max = publishers.Length(); i < max; i++)
                {
                    var definedPublisher = publishers.GetAt(i) as otPublisher;
                    if (definedPublisher != null)
                    {
                        var publisher = otPublisher.GetExistingPublisherWithManager(manager, definedPublisher.GetObjectId())
                            ?? otPublisher.GetNewPublisherWithIdAndNameWithManager(manager, definedPublisher.GetObjectId(), definedPublisher.GetName());
                        if (publisher != null)
                            document.AddPublisher(publisher);
                    }
                }
            }

            var authors = docDef.GetAuthors();
            if (authors != null)
            {
                for (int i = 0, max = authors.Length(); i < max; i++)
                {
                    var definedAuthor = authors.GetAt(i) as otAuthor;
                    if (definedAuthor != null)
                    {
                        // Uses the same find-or-create rule as publishers, keyed by author id. A
                        // new author takes the definition's first and last names.
                        var author = otAuthor.GetExistingAuthorWithManager(manager, definedAuthor.GetObjectId())
                            ?? otAuthor.GetNewAuthorWithIdAndNameWithManager(manager, definedAuthor.GetObjectId(), definedAuthor.GetFirstName(), definedAuthor.GetLastName());
                        if (author != null)
                            document.AddAuthor(author);
                    }
                }
            }

            var categories = docDef.GetCategories();
            if (categories != null)
            {
                for (int i = 0, max = categories.Length(); i < max; i++)
                {
                    var definedCategory = categories.GetAt(i) as otLibraryCategory;
                    if (definedCategory != null)
                    {
                        // Categories are linked from the category side through AddDocument. A new
                        // category takes the definition's title converted to a platform string.
                        var category = otLibraryCategory.GetExistingCategoryWithIdWithManager(manager, definedCategory.GetObjectId())
                            ?? otLibraryCategory.GetNewCategoryWithCategoryIdAndTitleWithManager(manager, definedCategory.GetObjectId(), definedCategory.GetTitle().ToPlatformString());
                        if (category != null)
                            category.AddDocument(document);
                    }
                }
            }
        }

        /// <summary>
        /// The overloads below fill in the shared library instance and, when no detail id is given,
        /// the id that LibraryIdentifierConverter derives from the product id.
        /// </summary>
        public static otDocument GetNewDocumentWithProductId(long productId, long userDocumentDetailId)
        {
            return GetNewDocumentWithProductIdWithManager(otLibrary.Instance(), productId, userDocumentDetailId);
        }

        public static otDocument GetNewDocumentWithProductIdWithManager(otLibrary library, long productId)
        {
            return GetNewDocumentWithProductIdWithManager(library, productId, LibraryIdentifierConverter.Get_DeprecatedDocIdFromProductId(productId));
        }

        public static otDocument GetNewDocumentWithProductId(long productId)
        {
            return GetNewDocumentWithProductIdWithManager(otLibrary.Instance(), productId);
        }

        /// <summary>
        /// Returns a document only when the row already exists in the library's context. The
        /// document's detail is loaded, or created if missing. Each call builds a new object, so
        /// two calls for the same id return separate instances with separate caches.
        /// </summary>
        public static otDocument GetExistingDocumentFromProductIdWithManager(otLibrary library, long productId)
        {
            otDocument existingDocument = null;
            if (library != null)
            {
                var context = library.GetManagedDataContext();
                if (context != null && context.ObjectExistsWithIdInTable(productId, TableName()))
                {
                    existingDocument = new otDocument(productId, library);
                    existingDocument._initializeExistingUserDocumentDetail();
                }
            }
            return existingDocument;
        }

        public static otDocument GetExistingDocumentFromProductId(long productId)
        {
            return GetExistingDocumentFromProductIdWithManager(otLibrary.Instance(), productId);
        }

        /// <summary>
        /// Tries the lookup first and creates the document only when the lookup returns null. Only
        /// a newly created document with product id 21698 is also set not to display in the library
        /// and then saved; an existing one is left as it is.
        /// </summary>
        public static otDocument GetExistingOrCreateNewDocumentFromProductIdWithManager(otLibrary library, long productId, long userDocumentDetailId)
        {
            otDocument document = null;
            if (library != null)
            {
                document = GetExistingDocumentFromProductIdWithManager(library, productId);
                if (document == null)
                {
                    document = GetNewDocumentWithProductIdWithManager(library, productId, userDocumentDetailId);
                    if (productId == 21698)
                    {
                        document.SetDisplayInLibrary(false);
                        document.Save();
                    }
                }
            }
            return document;
        }

        public static otDocument GetExistingOrCreateNewDocumentFromProductId(long productsId)
        {
            return GetExistingOrCreateNewDocumentFromProductIdWithManager(otLibrary.Instance(), productsId);
        }

        public static otDocument GetExistingOrCreateNewDocumentFromProductIdWithManager(otLibrary library, long productsId)
        {
            return GetExistingOrCreateNewDocumentFromProductIdWithManager(library, productsId, LibraryIdentifierConverter.Get_DeprecatedDocIdFromProductId(productsId));
        }

        public static otDocument GetExistingOrCreateNewDocumentFromProductId(long productsId, long userDocumentDetailId)
        {
            return GetExistingOrCreateNewDocumentFromProductIdWithManager(otLibrary.Instance(), productsId, userDocumentDetailId);
        }

        public static otDocument GetExistingDocumentFromUserDocumentDetailId(long userDocumentDetailId)
        {
            return GetExistingDocumentFromUserDocumentDetailIdWithManager(otLibrary.Instance(), userDocumentDetailId);
        }

        /// <summary>
        /// Maps a detail id back to its product id through the stored detail, then looks up that
        /// document. Returns null when either step finds nothing.
        /// </summary>
        public static otDocument GetExistingDocumentFromUserDocumentDetailIdWithManager(otLibrary library, long userDocumentDetailId)
        {
            otDocument document = null;
            if (library != null)
            {
                var userDetail = otUserDocumentDetail.CreateExistingUserDocumentDetailHavingId(userDocumentDetailId, library);
                if (userDetail != null)
                    document = GetExistingDocumentFromProductIdWithManager(library, userDetail.GetProductId());
                userDetail = null;
            }
            return document;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Asks the shared library instance rather than mLibraryManager whether this product is
        /// hidden on this device.
        /// </summary>
        public virtual bool IsHiddenOnThisDevice()
        {
            return otLibrary.Instance().IsDocumentHiddenOnThisDevice(GetProductId());
        }

        public virtual bool HasUpdateAvailable()
        {
            return otLibrary.Instance().DoesDocumentHaveUpdateAvailable(GetProductId());
        }

        /// <summary>
        /// Returns early unless the library reports this document as hidden on this device. Inside
        /// one context transaction it walks the archived-attribute rows linked to the user detail.
        /// It removes each row whose installed status is archived and whose device id matches this
        /// device. After each removal it clears the library's hidden-documents cache and fires
        /// LibraryChangeDocumentUnhidden.
        /// </summary>
        public virtual void Unhide()
        {
            if (!otLibrary.Instance().IsDocumentHiddenOnThisDevice(GetProductId()))
                return;

            mLibraryManager.GetManagedDataContext().BeginContextTransaction();
            otArray<otInt64> attributeIds = mLibraryManager.GetAssociatedObjectIds(mUserInfo, otDocumentArchivedAttribute.TableName(), otManagedDataManager.MANAGED_DATA_IGNORE_SORT);
            if (attributeIds != null)
            {
                for (int i = 0, max = attributeIds.Length(); i < max; i++)
                {
                    otInt64 anId = attributeIds.GetAt(i);
                    if (anId != null)
                    {
                        var archivedAttribute = new otDocumentArchivedAttribute(anId.GetValue(), mLibraryManager);
                        string thisDeviceId = otDevice.Instance().GetDeviceId();
                        otString deviceId = archivedAttribute.GetDeviceId();
                        otString installedStatus = archivedAttribute.GetInstalledStatus();
                        // A null installed status or a null device id never matches, so such
                        // attributes are kept.
                        bool isArchived = installedStatus != null && installedStatus.Equals(otDocumentArchivedAttribute.INSTALLED_STATUS_ARCHIVED, true);
                        bool isThisDevice = deviceId != null && deviceId.Equals(thisDeviceId, true);
                        if (isArchived && isThisDevice)
                        {
                            otLibrary.Instance().GetManagedDataContext().RemoveExistingManagedData(archivedAttribute);
                            otLibrary.Instance().ClearHiddenDocumentsCache();
                            otLibrary.Instance().FireLibraryChangedEvent("LibraryChangeDocumentUnhidden", GetProductId());
                        }
                        archivedAttribute = null;
                    }
                }
            }
            mLibraryManager.GetManagedDataContext().EndContextTransaction();
        }

        /// <summary>
        /// Reads mTitle once without locking. On a miss it computes the title outside the lock and
        /// stores it only if no other thread stored one first, returning the stored value so that
        /// all callers share one object. The fixed ids listed below get localized titles instead of
        /// the stored column; for example, 21050 lies in 21049 to 21051 and gets the
        /// library_search_results text.
        /// </summary>
        public virtual otString GetTitle()
        {
            otString resultTitle = mTitle;

            if (resultTitle == null)
            {
                long productId = GetObjectId();
                if (productId == 21698)
                    resultTitle = otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("library_system_dictionary"));
                else if (productId == 21699)
                    resultTitle = otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("library_morphology"));
                else if (productId == 21047 || (productId >= 21049 && productId <= 21051))
                    resultTitle = otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("library_search_results"));
                else if (productId == 21048 || (productId >= 21052 && productId <= 21054))
                    resultTitle = otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("library_morphology"));
                else
                    resultTitle = Get_Title();

                // The check under the lock keeps whichever title was stored first, even if two
                // threads computed one at the same time.
                lock (mLock)
                {
                    if (mTitle == null)
                        mTitle = resultTitle;
                    else
                        resultTitle = mTitle;
                }
            }

            return resultTitle;
        }

        public virtual void SetTitle(otString title)
        {
            // Clears the cache before writing, so the next GetTitle rereads the column. The row is
            // not saved here; UpdateDocumentFromDefinitionWithManager, for example, calls Save
            // afterwards.
            lock (mLock)
                mTitle = null;
            Set_Title(title);
        }

        public virtual void SetTitle(String title)
        {
            lock(mLock)
                mTitle = null;
            Set_Title(title);
        }

        public override otString GetTableName()
        {
            return mTableModel.GetTableName();
        }

        public static otString TableName()
        {
            return TableModel().GetTableName(); 
        }

        /// <summary>
        /// Builds the schema once, on the first call. It has nine optional, non-unique columns,
        /// each typed string or int64. The defaults make a fresh row read as: title "Fetching
        /// info...", visibility 0, can_delete 1, encryption flags 0, can_auto_download 1,
        /// downloadable product id 0, and both info-set flags 0. The abbreviated title has no
        /// default.
        /// </summary>
        public static otTableModel TableModel()
        {
             if (mTableModel == null)
             {
                 mTableModel = new otTableModel(TABLE_NAME_WCHAR, false);      

                otTableModelAttribute attribute = new otTableModelAttribute();
             	attribute.SetName(TITLE_COL_WCHAR);
				attribute.SetType(otDataModel.MODEL_TYPE_STRING);
				attribute.SetOptional(true);
				attribute.SetUnique(false);
				var defaultTitle = otString.CreateString(PRODUCT_DEFAULT_TITLE);
				attribute.SetDefaultValue(defaultTitle);
				defaultTitle = null;
                mTableModel.AddAttribute(attribute);
                attribute = null;
           
				attribute = new otTableModelAttribute();
				attribute.SetName(ABBREVIATED_TITLE_COL_WCHAR);
				attribute.SetType(otDataModel.MODEL_TYPE_STRING);
				attribute.SetOptional(true);
				attribute.SetUnique(false);
                mTableModel.AddAttribute(attribute);
                attribute = null;
           
				attribute = new otTableModelAttribute();
				attribute.SetName(VISIBILITY_COL_WCHAR);
				attribute.SetType(otDataModel.MODEL_TYPE_INT64);
				attribute.SetOptional(true);
				attribute.SetUnique(false);
				attribute.SetDefaultValue(0L);
                mTableModel.AddAttribute(attribute);
                attribute = null;

				attribute = new otTableModelAttribute();
				attribute.SetName(CAN_DELETE_COL_WCHAR);
				attribute.SetType(otDataModel.MODEL_TYPE_INT64);
				attribute.SetOptional(true);
				attribute.SetUnique(false);
				attribute.SetDefaultValue(1L);
                mTableModel.AddAttribute(attribute);
                attribute = null;

				attribute = new otTableModelAttribute();
				attribute.SetName(ENCRYPTION_FLAGS_COL_WCHAR);
				attribute.SetType(otDataModel.MODEL_TYPE_INT64);
				attribute.SetOptional(true);
				attribute.SetUnique(false);
				attribute.SetDefaultValue(0L);
                mTableModel.AddAttribute(attribute);
                attribute = null;

				attribute = new otTableModelAttribute();
				attribute.SetName(CAN_AUTODOWNLOAD_PRODUCT_COL_WCHAR);
				attribute.SetType(otDataModel.MODEL_TYPE_INT64);
				attribute.SetOptional(true);
				attribute.SetUnique(false);
				attribute.SetDefaultValue(1L);
				mTableModel.AddAttribute(attribute);
                attribute = null;

				attribute = new otTableModelAttribute();
				attribute.SetName(DOWNLOADABLE_PRODUCT_ID_COL_WCHAR);
				attribute.SetType(otDataModel.MODEL_TYPE_INT64);
				attribute.SetOptional(true);
				attribute.SetUnique(false);
				attribute.SetDefaultValue(0L);
				mTableModel.AddAttribute(attribute);
                attribute = null;
				
				attribute = new otTableModelAttribute();
				attribute.SetName(STORE_INFO_SET_ID_COL_WCHAR);
				attribute.SetType(otDataModel.MODEL_TYPE_INT64);
				attribute.SetOptional(true);
				attribute.SetUnique(false);
				attribute.SetDefaultValue(0L);
				mTableModel.AddAttribute(attribute);
                attribute = null;

				attribute = new otTableModelAttribute();
				attribute.SetName(LOCAL_FILE_INFO_SET_ID_COL_WCHAR);
				attribute.SetType(otDataModel.MODEL_TYPE_INT64);
				attribute.SetOptional(true);
				attribute.SetUnique(false);
				attribute.SetDefaultValue(0L);
				mTableModel.AddAttribute(attribute);
                attribute = null;
            }
            return mTableModel;
        }

        public virtual void SetAttributesFromStore()
        {
            // Dot Net does not use the storeinfo cxml approach.
        }

        public virtual int GetPrimaryDisplayFontGroup()
        {
            return mPrimaryDisplayFontGroup;
        }


        /// <summary>
        /// Only links the two rows through the library. mPublisherName is not cleared, so a
        /// publisher name that is already cached stays until ClearCachedData or an other-thread
        /// notification resets it.
        /// </summary>
        public virtual void AddPublisher(otPublisher publisher)
        {
            mLibraryManager.AssociateManagedDataObjects(this, publisher);
        }

        /// <summary>
        /// Returns -1 when no detail is loaded. Unlike GetUserDocumentDetail, this method does not
        /// try to load one.
        /// </summary>
        public virtual long GetUserDocumentDetailId()
        {
            long retVal = -1;
            if (mUserInfo != null)
                retVal = mUserInfo.GetObjectId();
            return retVal;
        }

        public virtual otInt64 GetUserDocumentDetailIdAsObject()
        {
            return otInt64.Int64WithValue(GetUserDocumentDetailId());
        }

        /// <summary>
        /// This deprecated method is being temporarily restored until the native HTML Reader.aspx is updated. Then it can be removed.
        /// </summary>
		public virtual long Get_DeprecatedDocId()
		{
			// Returns the user document detail id itself, so the result is -1 when no detail is
			// loaded.
			return GetUserDocumentDetailId();
		}

        /// <summary>
        /// This deprecated method is being temporarily restored until the native HTML Reader.aspx is updated. Then it can be removed.
        /// </summary>
		public virtual otInt64 Get_DeprecatedDocIdAsObject()
		{
			return otInt64.Int64WithValue(Get_DeprecatedDocId());
		}

        public virtual long GetProductId()
        {
            return GetObjectId();
        }

        public virtual otInt64 GetProductIdAsObject()
        {
            return otInt64.Int64WithValue(GetProductId());
        }

        /// <summary>
        /// Saves a location in two parts. When the main ePub has verse data and the location gives
        /// a non-empty verse in book 1 to 199, the bible location record is updated in its own
        /// transaction. Then book, chapter, verse, block id and word count go to this document's
        /// last-read record. Book, chapter and verse stay -1 only when there is no verse data or no
        /// verse location. Block id and word count stay -1 when there is no word location.
        /// </summary>
        public virtual void SetLastReadLocationForThisDevice(otDocumentLocation location)
        {
            int book = -1, chapter = -1, verse = -1;
            long absRecord = -1, absOffset = -1;
            
            if (GetMainEPubResource() != null && GetMainEPubResource().HasVerseData())
            {
                var verseLocation = location.CreateVerseLocation();
                if (verseLocation != null)
                {
                    book = verseLocation.GetBook();
                    chapter = verseLocation.GetChapter();
                    verse = verseLocation.GetVerse();
                    if (!verseLocation.IsEmpty())
                    {
                        // Book numbers outside 1 to 199 skip the bible record but are still
                        // written to the per-document record below; for example, book 200 is
                        // stored there as 200.
                        if ((book > 0) && (book < 200))
                        {
                            otLibrary.Instance().GetManagedDataContext().BeginContextTransaction();
                            var bibleLoc = otLastReadLocation.GetLastReadBibleLocationOnThisDevice();
                            if (bibleLoc != null)
                            {
                                // Each field is set only when it differs, and one Save writes all
                                // changes.
                                if (bibleLoc.GetBook() != book)
                                    bibleLoc.SetBook(book);
                                if (bibleLoc.GetChapter() != chapter)
                                    bibleLoc.SetChapter(chapter);
                                if (bibleLoc.GetVerse() != verse)
                                    bibleLoc.SetVerse(verse);
                                bibleLoc.Save();
                            }
                            otLibrary.Instance().GetManagedDataContext().EndContextTransaction();
                            // The cache keeps the first bible record seen. Later saves update
                            // whatever record GetLastReadBibleLocationOnThisDevice returns.
                            if (bibleLoc != null)
                            {
                                lock (mLock)
                                {
                                    if (mLastReadBibleLocationCache == null)
                                    {
                                        mLastReadBibleLocationCache = bibleLoc;
                                    }
                                }
                            }
                            else
                            {
                                otLogger.Instance().LogWarning("Failed to set last read bible location on this device");
                            }
                        }
                    }
                }
            }

            // Now we record the word Location
            var wordLocation = location.CreateWordLocation();
            if (wordLocation != null)
            {
                absRecord = wordLocation.GetBlockId();
                absOffset = wordLocation.GetWordCountInBlock();
            }
            // Finds or creates the record. The cache takes it only if the cache is still empty,
            // and the write below goes to the cached record, which may be a different object from
            // lastReadLoc when another call filled the cache first.
            otLastReadLocation lastReadLoc = otLastReadLocation.GetExistingLastReadLocationForDocumentOnThisDevice(this);
            if (lastReadLoc == null)
                lastReadLoc = otLastReadLocation.GetNewLastReadLocationForDocumentOnThisDevice(this);

            lock (mLock)
                if (mLastReadLocationCache == null)
                    mLastReadLocationCache = lastReadLoc;

            var locCache = mLastReadLocationCache;
            if (locCache != null)
            {
                otLibrary.Instance().GetManagedDataContext().BeginContextTransaction();
                if (locCache.GetBook() != book)
                    locCache.SetBook(book);
                if (locCache.GetChapter() != chapter)
                    locCache.SetChapter(chapter);
                if (locCache.GetVerse() != verse)
                    locCache.SetVerse(verse);
                if (locCache.GetAbsoluteRecord() != absRecord)
                    locCache.SetAbsoluteRecord(absRecord);
                if (locCache.GetAbsoluteOffset() != absOffset)
                    locCache.SetAbsoluteOffset(absOffset);
                locCache.Save();
                otLibrary.Instance().GetManagedDataContext().EndContextTransaction();
            }
        }

        /// <summary>
        /// Loads the record on first use, then builds a location only when the record's detail id
        /// matches this document's. A block id above 0 yields a word location, and a book above 0
        /// yields a verse location that carries that word location, so the verse form is returned
        /// when both exist. Examples: book 2, chapter 3, verse 4 with block 0 gives a verse
        /// location with no word part; book 0 with block 120 gives the word location alone; book
        /// and block both 0 or below give null.
        /// </summary>
        public virtual otDocumentLocation GetLastReadLocationForThisDevice()
        {
            // A missing record is cached as null, so the lookup runs again on every call until a
            // record exists.
            if (mLastReadLocationCache == null)
            {
                lock(mLock)
                    mLastReadLocationCache = otLastReadLocation.GetExistingLastReadLocationForDocumentOnThisDevice(this);
            }

            otDocumentLocation resultLocation = null;

            // Test to make sure this Location belongs to this document
            if (mLastReadLocationCache != null && mLastReadLocationCache.GetUserDocumentDetailId() == GetUserDocumentDetailId())
            {
                var book = (int) mLastReadLocationCache.GetBook();
                var chapter = (int) mLastReadLocationCache.GetChapter();
                var verse = (int) mLastReadLocationCache.GetVerse();

                var absRecord = mLastReadLocationCache.GetAbsoluteRecord();
                var absOffset = mLastReadLocationCache.GetAbsoluteOffset();
                otEPubWordLocation wordLocation = null;

                if (absRecord > 0)
                {
                    wordLocation = otEPubWordLocation.CreateWithBlockIdAndWordCount(GetProductId(), absRecord, absOffset);
					resultLocation = wordLocation;
                }
                if (book > 0)
                {
                    var verseLocation = new otVerseLocation(GetProductId(), book, chapter, verse, 0);
                    if (wordLocation != null)
                        verseLocation.SetWordLocation(wordLocation);
                    resultLocation = verseLocation;
                }
            }

            return resultLocation;
        }

        /// <summary>
        /// A document is local when it is visible with device checks applied, that is, downloaded
        /// and not hidden on this device.
        /// </summary>
        public bool IsLocal
        {
            get
            {
                return IsVisible(false);
            }
        }

        /// <summary>
        /// A document that has store info but still carries the default placeholder title is never
        /// visible. Otherwise the user detail must be loaded with display-in-library set, and store
        /// or local file info must be set. With ignoreDeviceVisibility true that is enough. With
        /// false the files must also be downloaded and the document not hidden on this device. Any
        /// failed condition gives false.
        /// </summary>
        public virtual bool IsVisible(bool ignoreDeviceVisibility)
        {
            bool retVal = false;

            var title = GetTitle();
            if (IsStoreInfoSet() && (title != null && title.Equals(PRODUCT_DEFAULT_TITLE, false)))
                return false;

            if (mUserInfo != null && mUserInfo.IsDisplayInLibrary())
            {
                if (IsStoreInfoSet() || IsLocalFileInfoSet())
                {
                    if (ignoreDeviceVisibility)
                        retVal = true;
                    else
                        retVal = IsDownloaded() && !IsHiddenOnThisDevice();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Clear any cached data Document has, including ePub object.
        /// </summary>
        public virtual void ClearCachedData()
        {
            // Clears text, file and cover caches under mLock. It leaves the main ePub file and
            // resource, the last-read caches and the cached navigation flags in place;
            // DropFileInfoAndDeleteFiles clears the ePub caches.
            lock (mLock)
            {
                mTitle = null;
                mFiles = null;
                mCoverImage = null;
                mSmallCoverImage = null;
                mCopyright = null;
                mAuthorNames = null;
                mAuthors = null;
                mPublisherName = null;
            }
        }

        /// <summary>
        /// Resets both cover caches without taking mLock, so the next GetCoverImage or
        /// GetSmallCoverImage rebuilds them.
        /// </summary>
        public virtual void ClearCachedCover()
        {
            mCoverImage = null;
            mSmallCoverImage = null;
        }

        /// <summary>
        /// Loads the user detail if needed and saves the new order immediately.
        /// </summary>
        public virtual void SetSortOrder(int sortOrder)
        {
            var ud = GetUserDocumentDetail();
            ud.SetSortOrder(sortOrder);
            ud.Save();
        }

        /// <summary>
        /// Returns timestamp of document from build in EPub. Returns 0 if not downloaded, or no ePub, or ePub build timestamp could not be determined.
        /// </summary>
        /// <returns></returns>
        public virtual long GetTimeStamp()
        {
            long retVal = 0;
            var mep = GetMainEPubResource();
            if (mep != null)
            {
                try
                {
                    // An otException from the resource is logged and the default 0 is returned;
                    // exceptions of other types propagate to the caller.
                    retVal = mep.GetBuildTimeStamp();
                }
                catch(otException)
                {
                    otLogger.Instance().LogError("Failed to get Build timestamp");
                }
            }
            return retVal;
        }



		/// <summary>
		/// Returns whether document is valid bible, based on having a canon and verse data.
		/// </summary>
		public virtual bool IsBible()
		{
			var mep = GetMainEPubResource();
			return mep != null && mep.IsBible();
		}

        /// <summary>
        /// Returns whether document is valid app, based on ePub command.
        /// </summary>
        public virtual bool IsApp()
        {
            var mep = GetMainEPubResource();
            return mep != null && mep.IsApp();
        }
		
		/// <summary>
		/// Returns true when there is no main ePub. The neighbouring checks use the opposite
		/// default and return false without an ePub.
		/// </summary>
		public virtual bool ShouldDisableBlockCache()
		{
			var mep = GetMainEPubResource();
			return mep == null || mep.ShouldDisableBlockCache();
		}

        public virtual bool ShouldForceSingleColumn()
        {
            var mep = GetMainEPubResource();
            return mep != null && mep.ShouldForceSingleColumn();
        }

        /// <summary>
        /// Same result as GetDocumentChoosers, computed on a thread-pool task.
        /// </summary>
        public Task<IList<IChooserRoot>> GetDocumentChoosersAsync()
        {
            return Task.Run<IList<IChooserRoot>>(() => GetDocumentChoosers());
        }

        /// <summary>
        /// Builds the list once under _chooserSyncLock and returns the same list to every later
        /// caller. The order is dictionary, then TOC, then verse; the verse chooser moves to the
        /// front when the user categories include the bible bit. For example, a bible with TOC and
        /// verse data gives verse then TOC, while a commentary with the same data gives TOC then
        /// verse. The list is not rebuilt when the document's data changes later.
        /// </summary>
        public IList<IChooserRoot> GetDocumentChoosers()
        {
            lock (_chooserSyncLock)
            {
                if (_choosers == null)
                {
                    _choosers = new List<IChooserRoot>();

                    if (_dictChooser == null && HasDictionaryData())
                    {
                        _dictChooser = new DictionaryChooser(this);
                        _choosers.Add(_dictChooser);
                    }

                    if (_tocChooser == null && HasTOCData())
                    {
                        _tocChooser = new TOCChooserRoot(this);
                        _choosers.Add(_tocChooser);
                    }

                    if (_verseChooser == null && HasVerseData())
                    {
                        _verseChooser = new VerseChooserRoot(this);
                        if ((GetUserCategories() & (long)ot_DocCategoryBitValues.OT_DOC_TYPE_BIBLE) != 0)
                            _choosers.Insert(0, _verseChooser);
                        else
                            _choosers.Add(_verseChooser);
                    }
                }
            }
            return _choosers;
        }

        public IImage CoverImage
        {
            get
            {
                // Prefers a file named after the product id with a .jpg extension in the downloads
                // folder and decodes it into an image; otherwise it falls back to GetCoverImage.
                // An otException from either path is logged and null is returned; other exception
                // types propagate.
                try
                {
                    // Check if there's a Bookshelf image in the Downloads folder
                    var cover = otApplicationData.DownloadsFolder().GetFile(string.Format("{0}.jpg", GetProductId()));
                    if (cover != null)
                    {
                        var instance = otFile.CreateInstance();
                        instance.Open(cover, 0);

                        return otImage.CreateImageFromFile(instance);
                    }

                    var coverImage = GetCoverImage();
                    if (coverImage != null)
                        return coverImage;
                }
                catch (otException ex)
		            {
                    ex.LogException();
                    // Just fall back to returning null.
                }

                return null;
            }
        }

        #region HasVerseData

        // Used for caching full result.
        private bool? _hasVerseData; 
        
        /// <summary>
        /// Returns whether the document has data to be browsed by verse. This includes both locally downloaded documents and virtual documents that can be browsed.
        /// </summary>
		public bool HasVerseData()
        {
            // Caches the answer once it has been computed. Any exception, including the one raised
            // when there is no main ePub, is logged and returns false without caching, so the
            // check runs again on the next call. Verse data counts only when it lists at least one
            // book name.
            try
            {
                if (!_hasVerseData.HasValue)
                {
                    var verseData = GetMainEPubResource().GetVerseData();
                    _hasVerseData = (verseData != null && verseData.GetAllBookNames(false).Length() > 0);
                }
                return _hasVerseData.Value;
            }
            catch (Exception ex)
            {
                otLogger.Instance()
                        .LogError(string.Format("Failure checking HasVerseData for document: {0}", GetProductId()));
                ex.LogException();
                return false;
            }
        }

        #endregion

        #region HasTOCData

        // Used for caching full result.
        private bool? _hasTOCData;

        /// <summary>
        /// Returns whether the document has data to be browsed by TOC. This includes both locally downloaded documents and virtual documents that can be browsed.
        /// </summary>
        public bool HasTOCData()
        {
            try
            {
                if (!_hasTOCData.HasValue)
                {
                    // TOC data counts when the TOC navigation has at least one row. As in
                    // HasVerseData, a failure is logged and returns false without being cached.
                    _hasTOCData = (GetMainEPubResource().GetTOCNavigation().GetNumberOfRows() > 0);
                }
                return _hasTOCData.Value;
            }
            catch (Exception ex)
            {
                otLogger.Instance().LogError(string.Format("Failure checking HasTOCData for document: {0}",
                                                           GetProductId()));
                ex.LogException();
                return false;
            }
        }

        #endregion

        #region UseVerseForTOC

        // Used for caching full result.
        private bool? _useVerseForToc;

        /// <summary>
        /// Returns whether the document uses verse data for TOC navigation rather than specialized TOC navigation data. This includes both locally downloaded documents and virtual documents that can be browsed.
        /// </summary>
        public bool UseVerseForTOC()
        {
            // Caches the resource's create-TOC-from-verse flag. Unlike the Has* checks there is no
            // try block, so an exception from the resource lookup reaches the caller.
            if (!_useVerseForToc.HasValue)
            {
                _useVerseForToc = GetMainEPubResource().GetCreateTocFromVerseData();
            }
            return _useVerseForToc.Value;
        }

        #endregion

        #region HasDictionaryData

        // Used for caching full result.
        private bool? _hasDictionaryData;

        /// <summary>
        /// Returns whether the document has data to be browsed by dictionary.
        /// </summary>
        public bool HasDictionaryData()
        {
            try
            {
                if (!_hasDictionaryData.HasValue)
                {
                    // Looks up the empty string and treats any result as proof that dictionary
                    // entries exist. A failure is logged and returns false without being cached.
                    var dictionaryData = GetMainEPubResource().GetDictionaryData();
                    _hasDictionaryData = (dictionaryData != null && dictionaryData.Lookup("").Length() > 0);
                }
                return _hasDictionaryData.Value;
            }
            catch (Exception ex)
            {
                otLogger.Instance().LogError(string.Format("Failure checking HasDictionaryData for document: {0}", GetProductId()));
                ex.LogException();
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Returns whether the document has data to be browsed by a specific option.
        /// </summary>
        public bool HasNavigation
        {
            get
            {
                // Calls through IDocument so that interface implementations are used; evaluation
                // stops at the first check that returns true.
                var iDoc = ((IDocument)this);
                return iDoc.HasVerseData() || iDoc.HasTOCData() || iDoc.HasDictionaryData();
            }
        }

        /// <summary>
        /// Builds names from GetAuthors(true), sorts them, and caches the array under mLock,
        /// keeping whichever array was stored first. When GetAuthors returns null, null is stored,
        /// which counts as not cached, so the work repeats on the next call.
        /// </summary>
        public virtual otArray<otString> GetAuthorNames()
        {
            var resultAuthorNames = mAuthorNames;

            if (resultAuthorNames == null)
            {
                var authors = GetAuthors(true);
                if (authors != null)
                {
                    resultAuthorNames = new otMutableArray<otString>(authors.Length(), 5);

                    for (int i = 0, max = authors.Length(); i < max; i++)
                    {
                        var author = authors.GetAt(i);
                        if (author != null)
                        {
                            otString name = author.GetName(true);
                            resultAuthorNames.Append(name);
                        }
                    }
                    // Sorting means GetAuthorString lists names in sorted order, whatever order
                    // the links were stored in.
                    resultAuthorNames.Sort();
                }

                lock (mLock)
                    if (mAuthorNames == null)
                        mAuthorNames = resultAuthorNames;
                    else
                        resultAuthorNames = mAuthorNames;
            }

            return resultAuthorNames;
        }

        /// <summary>
        /// Loads every author linked to this document. With the flag true, an author whose first
        /// and last names are both non-empty and not the literal text "null" counts as a store
        /// author. Once any store author is seen, database-valued authors are dropped and only
        /// store authors are returned, and authors without a pdb value are never kept. For example,
        /// A (store) with B (pdb only) gives [A], and B alone gives [B]. With the flag false, every
        /// linked author is returned. The cache ignores the flag, so the flag of the first call
        /// decides what later calls get until the cache is cleared.
        /// </summary>
        public virtual otArray<otAuthor> GetAuthors(bool ignorePdbValuedIfStoreValuedExist)
        {
            var resultAthors = mAuthors;

            if (resultAthors == null)
            {
                otArray<otInt64> authorIds = mLibraryManager.GetAssociatedObjectIds(this, otAuthor.TableName(),otManagedDataManager.MANAGED_DATA_IGNORE_SORT);

                    if (authorIds != null)
                    {
                        otMutableArray<otAuthor> tmpAuthorsArray = new otMutableArray<otAuthor>();
                        otMutableArray<otAuthor> tmpStoreValuedAuthorsArray = new otMutableArray<otAuthor>();
                        for (int i = 0, max = authorIds.Length(); i < max; i++)
                        {
                            otInt64 anId = authorIds.GetAt(i);
                            if (anId != null)
                            {
                                otAuthor tmpAuth = new otAuthor(anId.GetValue(), mLibraryManager);
                                if (ignorePdbValuedIfStoreValuedExist)
                                {
                                    // check if this author has a Store value
                                    otString firstName = tmpAuth.GetFirstName();
                                    otString lastName = tmpAuth.GetLastName();

                                    otString pdbValue = tmpAuth.GetPdbValue();

                                    if (firstName != null && firstName.Length() > 0 && lastName != null && lastName.Length() > 0 && (!(firstName.Equals("null", false))) && (!(lastName.Equals ("null", false))))
                                    {
                                        // found a Store author, add it and discard any pdb ones.
                                        tmpStoreValuedAuthorsArray.Append(tmpAuth);
                                        // Setting the list to null both discards the
                                        // database-valued authors gathered so far and stops any
                                        // later ones from being added.
                                        tmpAuthorsArray = null;
                                    }
                                    else
                                    {
                                        // its a pdb valued author
                                        if (tmpAuthorsArray != null && pdbValue != null)
                                        {
                                            tmpAuthorsArray.Append(tmpAuth);
                                        }
                                    }
                                }
                                else
                                {
                                    tmpAuthorsArray.Append(tmpAuth);
                                }
                            }
                        }

                        if (tmpAuthorsArray != null)
                        {
                            resultAthors = tmpAuthorsArray;
                        }
                        else
                        {
                            resultAthors = tmpStoreValuedAuthorsArray;
                        }

                        lock (mLock)
                            if (mAuthors == null)
                                mAuthors = resultAthors;
                            else
                                resultAthors = mAuthors;
                    }
                
            }

            return resultAthors;
        }

		/// <summary>
		/// Joins the sorted names behind "by ". Each name after the first is preceded by "; "
		/// except the last, which gets ", and ". Two names give "by A, and B", and three give "by
		/// A; B, and C". Null or empty names are skipped. Returns null when there are no names.
		/// </summary>
		public virtual otString GetAuthorString(bool properFormat)
		{
			otString resultAuthorsString = null;
			var authorsNames = GetAuthorNames();
			
			if (authorsNames != null && authorsNames.Length() > 0) 
			{
				otMutableString tmp = otMutableString.CreateMutableString("by ");
				for (int i = 0; i < authorsNames.Length(); i++) 
				{
					otString authorName = authorsNames.GetAt(i);
					if (authorName != null && authorName.Length() > 0) 
					{
						if (i > 0 && i < authorsNames.Length() - 1)
							tmp.Append("; ", -1);
						else if (i > 0)
							tmp.Append(", and ", -1);
							
                        tmp.Append(authorName, -1);
					}
				}
				
				resultAuthorsString = tmp.ToOTString();
				tmp = null;
			}
			
			return resultAuthorsString;
		}
		
        /// <summary>
        /// Delegates the link to the library; the call does nothing when the document has no
        /// library.
        /// </summary>
        public virtual void AddAuthor(otAuthor author)
        {
            if (mLibraryManager != null)
            {
                mLibraryManager.AddAuthorToDocument(author, this);
            }
		}

		public virtual void RemoveAuthor(otAuthor author)
        {
			if (mLibraryManager != null) 
			{
				mLibraryManager.RemoveAuthorFromDocument(author, this);
            }
		}

		public virtual bool IsPlainTextDocument()
		{
			return mDocumentPlainText != null;
		}

		/// <summary>
		/// Marks the document as plain text, which makes IsDownloaded true even when there are no
		/// files.
		/// </summary>
		public virtual void SetPlainTextDocumentText(String text)
		{
			mDocumentPlainText = null;
			mDocumentPlainText = otString.CreateString(text);
		}

		public virtual otString GetPlainText()
		{
			return mDocumentPlainText;
		}
		
		public virtual core.sybeTor.util.ot_DeprecatedBookLocation HasArticleForWord(otString word)
		{
			return null;
        }

        /// <summary>
        ///  Returns a cover image, which will be generic if a generic image is necessary or if a user does not have access to this content.
        /// </summary>
		public virtual otImage GetCoverImage()
		{
			return GetCoverImage(false);
		}

		/// <summary>
		/// With forceGeneric, builds a new generic cover from the primary category and does not
		/// cache it. It passes true, so a document that is not downloaded gets the "missing"
		/// category. Otherwise, under mLock, it tries the ePub's own cover first and then the best
		/// cover otCoverImage picks for this document. The chosen cover object is kept for later
		/// calls.
		/// </summary>
		public virtual otImage GetCoverImage(bool forceGeneric)
		{
            if (forceGeneric)
            {
                var ci = otCoverImage.CreateGenericCoverWithPrimaryCategory(GetProductId(), GetStringForPrimaryCategory(true));
                if (ci != null)
                    return ci.GetImage();
                else
                    return null;
            }

			otImage resultImage = null;
			var mep = GetMainEPubResource();
			
			// Cache the cover image so it doesn't reload every time this function is accessed in a performance critical way.
			lock (mLock)
			{
				// These checks are done under the lock so that concurrent callers share one cover
				// object instead of each building their own.
				if (mCoverImage == null && mep != null && mep.GetCoverImage() != null)
					mCoverImage = new otCoverImage(GetProductId(), mep.GetCoverImage(), false);
				if (mCoverImage == null)
					mCoverImage = otCoverImage.CreateBestCoverForDocument(this, false);
				if (mCoverImage != null)
					resultImage = mCoverImage.GetImage();
			}
			
			return resultImage;
		}

		/// <summary>
		/// Follows the same order as GetCoverImage, but uses the ePub's small cover and the
		/// mSmallCoverImage cache.
		/// </summary>
		public virtual otImage GetSmallCoverImage(bool forceGeneric)
		{
            if (forceGeneric)
            {
                var ci = otCoverImage.CreateGenericCoverWithPrimaryCategory(GetProductId(), GetStringForPrimaryCategory(true));
                if (ci != null)
                    return ci.GetImage();
                else
                    return null;
            }

			otImage resultImage = null;
			var mep = GetMainEPubResource();
			
			// Cache the cover image so it doesn't reload every time this function is accessed in a performance critical way.
			if (mSmallCoverImage == null && mep != null && mep.GetSmallCoverImage() != null)
				mSmallCoverImage = new otCoverImage(GetProductId(), mep.GetSmallCoverImage(), false);
			if (mSmallCoverImage == null)
				mSmallCoverImage = otCoverImage.CreateBestCoverForDocument(this, false);
			if (mSmallCoverImage != null)
				resultImage = mSmallCoverImage.GetImage();
			
			return resultImage;
		}

		/// <summary>
		/// Maps the user category bits to one word. With allowMissingIfNotDownloaded true, a
		/// document that is not downloaded returns "missing" before the bits are read. Otherwise
		/// the bits are checked in a fixed priority: commentary, dictionary, original language,
		/// bible, devotional, cross ref, image, map, video. The first match wins, so a document
		/// flagged as both bible and commentary gives "commentary".
		/// </summary>
		public virtual otString GetStringForPrimaryCategory(bool allowMissingIfNotDownloaded)
		{
            otString resultString = null;
            if (allowMissingIfNotDownloaded && !IsDownloaded())
            {
                resultString = otString.StringWithWChars("missing");
                return resultString;
            }
			long uCat = 0;
			if (mUserInfo != null)
				uCat = mUserInfo.GetUserCategories();

			if (uCat != 0)
            {
                if ((uCat & (long) ot_DocCategoryBitValues.OT_DOC_TYPE_COMMENTARY) != 0 || (uCat & (long) ot_DocCategoryBitValues.OT_DOC_TYPE_COMMENTARY2) != 0 || (uCat & (long) ot_DocCategoryBitValues.OT_DOC_TYPE_COMMENTARY3) != 0)
                    resultString = otString.StringWithWChars("commentary");
                else if ((uCat & (long) ot_DocCategoryBitValues.OT_DOC_TYPE_DICTIONARY) != 0)
                    resultString = otString.StringWithWChars("dictionary");
                else if ((uCat & (long) ot_DocCategoryBitValues.OT_DOC_TYPE_ORIGINAL_LANG) != 0)
                    resultString = otString.StringWithWChars("original language");
                else if ((uCat & (long) ot_DocCategoryBitValues.OT_DOC_TYPE_BIBLE) != 0)
                    resultString = otString.StringWithWChars("bible");
                else if ((uCat & (long) ot_DocCategoryBitValues.OT_DOC_TYPE_DEVOTIONAL) != 0 || (uCat & (long) ot_DocCategoryBitValues.OT_DOC_TYPE_DEVOTIONAL2) != 0)
                    resultString = otString.StringWithWChars("devotional");
                else if ((uCat & (long) ot_DocCategoryBitValues.OT_DOC_TYPE_CROSS_REF) != 0 || (uCat & (long) ot_DocCategoryBitValues.OT_DOC_TYPE_CROSS_REF2) != 0)
                    resultString = otString.StringWithWChars("cross ref");
                else if ((uCat & (long) ot_DocCategoryBitValues.OT_DOC_TYPE_IMAGE) != 0)
                    resultString = otString.StringWithWChars("image");
                else if ((uCat & (long) ot_DocCategoryBitValues.OT_DOC_TYPE_MAP) != 0)
                    resultString = otString.StringWithWChars("map");
                else if ((uCat & (long) ot_DocCategoryBitValues.OT_DOC_TYPE_VIDEO) != 0)
                    resultString = otString.StringWithWChars("video");
            }

            // "ebook" covers the cases of no detail, no bits set, and set bits that match none of
            // the checks.
            if (resultString == null)
                resultString = otString.StringWithWChars("ebook");


			return resultString;
		}

		/// <summary>
		/// The library keeps track of favorites membership; the document stores no favorite flag of
		/// its own.
		/// </summary>
		public virtual bool IsFavorite()
		{
			return mLibraryManager.IsDocumentInFavorites(this);
		}

		public virtual void AddToFavorites()
		{
			mLibraryManager.AddDocumentToFavorites(this);
		}

		public virtual void RemoveFromFavorites()
		{
			mLibraryManager.RemoveDocumentFromFavorites(this);
		}

		/// <summary>
		/// Assigns this product id to the file and announces LibraryChangeDocumentAddFile.
		/// Documents with that id then drop their file list and cover caches in HandleNotification,
		/// but they keep the cached main ePub file. The file is not saved here.
		/// </summary>
		public virtual void AddFile(otLibraryFile file)
		{
			if (file != null) 
			{
				file.SetProductId(GetProductId());
				if (mLibraryManager != null) 
				{
					mLibraryManager.FireLibraryChangedEvent("LibraryChangeDocumentAddFile", GetProductId());
				}
			}
		}

		/// <summary>
		/// Loads or creates the detail on the first call. The other getters that read from the
		/// detail return defaults instead of loading it.
		/// </summary>
		public virtual otUserDocumentDetail GetUserDocumentDetail()
		{
			if (mUserInfo == null) 
				_initializeExistingUserDocumentDetail();

			return mUserInfo;
		}
		
		/// <summary>
		/// Builds a fresh array on every call from the category ids linked to the user detail, in
		/// the library's ascending sort. Returns null when the library returns no id list.
		/// </summary>
		public virtual otArray<otLibraryCategory> GetCategories()
		{
			otMutableArray<otLibraryCategory> resultCategories = null;
			otArray<otInt64> categoryIds = mLibraryManager.GetAssociatedObjectIds(mUserInfo, otLibraryCategory.TableName(), otManagedDataManager.MANAGED_DATA_SORT_ASC);
			
			if (categoryIds != null) 
			{
				resultCategories = new otMutableArray<otLibraryCategory>();
				for (int i = 0, max = categoryIds.Length(); i < max; i++) 
				{
					otInt64 anId = categoryIds.GetAt(i);
					if (anId != null) 
					{
						var tmpCat = new otLibraryCategory(anId.GetValue(), mLibraryManager);
						resultCategories.Append(tmpCat);
						tmpCat = null;
					}
				}
			}
			
			return resultCategories;
		}

		/// <summary>
		/// Files are deleted only for documents that are deletable and downloaded, but the document
		/// is hidden from the device in every case.
		/// </summary>
		public virtual void DeleteFilesAndHideFromDevice()
		{
			if (IsCanDelete() && IsDownloaded())
                DropFileInfoAndDeleteFiles(true);

            HideFromDevice();
        }

        /// <summary>
        /// Simply removes the document from this user's library - corresponds to setting the DISPLAY_IN_LIBRARY flag to false in the underlying user document detail.
        /// It does not delete any local files and does not set the HIDDEN flag, which is only used for documents that shouldn't exist on a particular device.
        /// </summary>
        public virtual void HideFromDevice()
        {
            if (mLibraryManager != null)
                mLibraryManager.HideDocumentFromDevice(this);
        }

        /// <summary>
        /// Sets the DISPLAY_IN_LIBRARY flag to false, and the HIDDEN flag to true - hides the document on all devices.
        /// </summary>
        public virtual void HideFromAllDevices()
        {
            if (mLibraryManager != null)
                mLibraryManager.HideDocumentFromAllDevices(this);
        }

        /// <summary>
        /// Sets the DISPLAY_IN_LIBRARY flag to true and the INSTALLED_STATUS_ARCHIVED flag to false - useful when receiving a new file for a document.
        /// </summary>
        public virtual void MarkAsInstalledOnThisDevice()
        {
            if (mLibraryManager != null)
                mLibraryManager.MarkDocumentAsInstalledOnThisDevice(this);
        }

		/// <summary>
		/// The DRM manager decides access by product id alone; the document's own files are not
		/// consulted.
		/// </summary>
		public virtual bool ShouldBlockAccess()
		{
			return DRMManager.Instance().ShouldBlockAccessToDocumentWithProductId(GetProductId());
		}

		public virtual bool ShouldPromptOnAccess()
		{
			return DRMManager.Instance().ShouldPromptOnAccessToDocumentWithProductId(GetProductId());
		}

		/// <summary>
		/// A document counts as encrypted when its main ePub declares a DRM violation action above
		/// 0. Without an ePub it counts as not encrypted.
		/// </summary>
		public virtual bool IsEncrypted()
		{
			var mepr = GetMainEPubResource();
			return mepr != null && mepr.GetDRMViolationAction() > 0;
        }


        #region canCompare method

        /// <summary>
        /// Only other documents can be compared, and only by title; a null attribute name also
        /// means title.
        /// </summary>
        public override bool CanCompare(otSortable toObject, string attributeNameRef)
		{
			return toObject is otDocument && (attributeNameRef == null || attributeNameRef == COMPARABLE_ATTRIBUTE_TITLE);
        }

        #endregion

        #region compareToObject method

        public override long CompareToObject(otSortable other)
        {
            return CompareToObject(other, null);
        }

        /// <summary>
        /// Throws otIncomparableException when other is null or when either side refuses the
        /// comparison. With this class's CanCompare, passing both checks means other is a document
        /// and the attribute is title, so the result comes from comparing the two titles with
        /// otString ordering.
        /// </summary>
        public override long CompareToObject(otSortable other, string attributeNameRef)
        {
            if (other == null)
            {
                throw new otIncomparableException(GetType().Name, null, null, attributeNameRef);
            }

            if (!CanCompare(other, attributeNameRef) || !other.CanCompare(this, attributeNameRef))
            {
                otObject otherObject = other as otObject;
                throw new otIncomparableException(GetType().Name,
                                                  (otherObject != null) ? otherObject.GetType().Name : null, null,
                                                  attributeNameRef);
            }

			otDocument otDocument = other as otDocument;
			if (otDocument != null)
			{
				if (attributeNameRef == null || attributeNameRef == COMPARABLE_ATTRIBUTE_TITLE)
				{
					otString a = GetTitle();
					otString b = otDocument.GetTitle();
					return a.CompareToObject(b);
				}
			}

			return -1;
        }

        #endregion

        public virtual otLibrary GetManager()
        {
            return mLibraryManager;
        }

        private void convHelper()
        {

        }

		public virtual otString GetCopyright()
		{
			otString resultCopyright = mCopyright;
			
			if (resultCopyright == null && IsDownloaded())
			{
				otEPubResource mep = GetMainEPubResource();
				if (mep != null)
				{
					resultCopyright = mep.GetCopyright();
					lock (mLock)
						if (mCopyright == null)
							mCopyright = resultCopyright;
						else
							resultCopyright = mCopyright;
				}
			}
			
			return resultCopyright;
		}

		/// <summary>
		/// Picks the first otLibraryEPubFile in GetFiles order and caches it. When none is found
		/// nothing is cached, so the search repeats on the next call. DropFileInfoAndDeleteFiles
		/// clears this cache; HandleNotification does not.
		/// </summary>
		public virtual otLibraryEPubFile GetMainEPubFile()
		{
			if (mCachedMainEPubFile == null) 
			{
                otArray<otLibraryFile> files = GetFiles();
				if (files != null) 
				{
                    for (int i = 0; i < files.Length(); i ++)
					{
                        otLibraryFile theFile = files.GetAt(i);
						if (theFile is otLibraryEPubFile)
						{
							mCachedMainEPubFile = (otLibraryEPubFile)theFile;
							break;
						}
					}
				}
			}
			
			return mCachedMainEPubFile;
		}

		/// <summary>
		/// Depends on GetMainEPubFile. A null resource is not cached, so the file lookup runs again
		/// on the next call.
		/// </summary>
		public virtual otEPubResource GetMainEPubResource()
		{
			if (mCachedMainEPubResource == null) 
			{
				var mepf = GetMainEPubFile();
				mCachedMainEPubResource = (mepf != null) ? mepf.GetEPubResource() : null;
			}
			
			return mCachedMainEPubResource;
		}

		/// <summary>
		/// Asks the library for the file list once and caches it under mLock. A null list from the
		/// library is stored as null and fetched again next time. Without a library the method
		/// returns null.
		/// </summary>
		public virtual otArray<otLibraryFile> GetFiles()
		{
			otArray<otLibraryFile> resultFiles = mFiles;

			if (resultFiles == null && mLibraryManager != null) {
				resultFiles = mLibraryManager.GetFilesForDocument(this);
				// Force it to cache
				lock (mLock)
					if (mFiles == null)
						mFiles = resultFiles;
					else
						resultFiles = mFiles;
			}

			return resultFiles;
		}


        /// <summary>
        /// The main file is the main ePub file, so IsDownloaded depends on that ePub lookup.
        /// </summary>
        public virtual otLibraryFile GetMainFile()
        {
            return GetMainEPubFile();
        }

        
		public virtual bool HasContentDatabase()
		{
			return GetContentDatabaseFile() != null;
		}

		/// <summary>
		/// Returns IStorageFile for SQLite Content database if it exists, otherwise null.
		/// </summary>
		/// <returns></returns>
		public virtual IStorageFile GetContentDatabaseFile()
		{
			var mep = GetMainEPubResource();
			if (mep != null)
			{
				try
				{
					return mep.FindIndexDatabase("Content.sqlite");
				}
                catch (otException)
				{
                    var errorMessage = otString.CreateStringWithFormat(
                            "Failed to obtain the Content.sqlite file for %1$6lld - %2$@", GetProductId(), (GetTitle() != null ?GetTitle().ToPlatformString() : "UNK"));
					otLogger.Instance().LogError(errorMessage);			
                    errorMessage = null;			
				}
			}
			return null;
		}

		/// <summary>
		/// Returns 0 when the detail is not loaded; this method does not load it.
		/// </summary>
		public virtual long GetUserCategories()
		{
			long result = 0;
			if (mUserInfo != null)
				result = mUserInfo.GetUserCategories();
			return result;
		}

		public virtual long GetUserCategory02()
		{
			long result = 0;
			if (mUserInfo != null)
				result = mUserInfo.GetUserCategory02();
			return result;			
		}

		/// <summary>
		/// Writes and saves immediately. The call does nothing when no detail is loaded, and
		/// GetUserDocumentDetail loads one.
		/// </summary>
		public virtual void SetUserCategories(long catFlag)
		{
			if (mUserInfo != null) 
			{
				mUserInfo.SetUserCategories(catFlag);
				mUserInfo.Save();
			}
		}

		public virtual void SetUserCategory02(long catFlag)
		{
			if (mUserInfo != null) 
			{
				mUserInfo.SetUserCategory02(catFlag);
				mUserInfo.Save();
			}
		}

		public virtual bool IsDisplayInLibrary()
		{
			bool result = false;
			if (mUserInfo != null)
				result = mUserInfo.IsDisplayInLibrary();
			return result;
		}

		/// <summary>
		/// Saves at once. The factories call this after the detail has been initialized, so
		/// mUserInfo is set by then.
		/// </summary>
		public virtual void SetDisplayInLibrary(bool display)
		{
			if (mUserInfo != null) 
			{
				mUserInfo.SetDisplayInLibrary(display);
                mUserInfo.Save();
			}
		}

		/// <summary>
		/// Reads the publishers linked to this document inside a context transaction and caches the
		/// name of the first one. With several publishers only the first id counts. With none, the
		/// null result is retried on the next call.
		/// </summary>
		public virtual otString GetPublisherName()
		{
			otString resultPublisherName = mPublisherName;
			
			if (resultPublisherName == null) 
			{
				mLibraryManager.GetManagedDataContext().BeginContextTransaction();
				otArray<otInt64> publisherIds = mLibraryManager.GetAssociatedObjectIds(this, otPublisher.TableName(), otManagedDataManager.MANAGED_DATA_IGNORE_SORT);
				if (publisherIds != null && publisherIds.Length() > 0) 
				{
					var pub = new otPublisher((publisherIds.GetAt(0)).GetValue(), mLibraryManager);
                    resultPublisherName = otString.CreateString(pub.GetName());
				}
				mLibraryManager.GetManagedDataContext().EndContextTransaction();
				lock (mLock)
					if (mPublisherName == null)
						mPublisherName = resultPublisherName;
					else
						resultPublisherName = mPublisherName;
			}
			
			return resultPublisherName;
		}

		/// <summary>
		/// Returns IStorageFile for FVI memory index if file exists, otherwise null.
		/// </summary>
		/// <returns></returns>
		public virtual IStorageFile GetContentIndexFile()
		{
			// Returns null unless the main ePub reports a content index file; only then does it
			// look up Content.fvi.
			var mep = GetMainEPubResource();
			if (mep == null || mep.HasContentIndexFile() == false) {
				return null;
			}
			else if (mep != null)
			{
				return mep.FindIndexDatabase("Content.fvi");
			}
			
			return null;
		}

		/// <summary>
		/// deleteFiles is passed on to the library call, which removes the file records and decides
		/// whether files on disk go too. The ePub caches are cleared even without a library, so
		/// GetMainEPubResource searches again. mFiles is cleared only when HandleNotification
		/// receives a files event for this id.
		/// </summary>
		public virtual void DropFileInfoAndDeleteFiles(bool deleteFiles)
		{
			if (mLibraryManager != null) 
			{
				// Tell the library manager to attempt to remove and delete my files
				mLibraryManager.RemoveFileInfoForDocumentAndDeleteFiles(this, deleteFiles);
			}
			// Also delete my own cache info because it isn't true any longer
			mCachedMainEPubResource = null;
			mCachedMainEPubFile = null;
		}
		
		public virtual bool IsCoverImageGenericImage()
		{
			// When reader setting 1237 is true, every cover counts as generic. Otherwise
			// GetCoverImage is called only to fill mCoverImage, and the answer comes from that
			// cached cover.
			if (otReaderSettings.Instance().GetBoolForId(1237))
				return true;
			
            GetCoverImage();
			
			return mCoverImage == null || mCoverImage.IsGeneric();
		}
		
		/// <summary>
		/// Returns whether the document's files have been downloaded locally on the device.
		/// </summary>
		public virtual bool IsDownloaded()
		{
		    // A plain-text document counts as downloaded even when it has no files.
		    return GetMainFile() != null || IsPlainTextDocument();
		}

        /// <summary>
        /// Migration and initialize events clear the cached data and stop there. An event marked as
        /// coming from another thread clears the text and author caches and then still goes on to
        /// the checks for this document's id. For this product id, file and install events drop the
        /// file list and covers and close the ePub indexes while keeping the resource object.
        /// Author add or remove events drop the author caches. Events for other ids change nothing
        /// further.
        /// </summary>
        public override void HandleNotification(otObject sender, string notificationName, otObject notificationData)
        {
            if (notificationName == "Core_LibraryChangedEvent")
            {
                var eventNote = notificationData as otLibraryChangedEventArgs;
                var updateType = eventNote.GetUpdateType();
                var id = eventNote.GetDataId();
                
                if (updateType == "LibraryChangeMigrateOldData" || updateType == "LibraryChangeInitialize")
                {
                    ClearCachedData();
                    return;
                }
                else if (updateType == "LibraryChangeOnOtherThread")
                {
                    lock (mLock)
                    {
                        mTitle = null;
                        mCopyright = null;
                        mAuthorNames = null;
                        mAuthors = null;
                        mPublisherName = null;
                    }
                }

                if (id == GetProductId()) // Note change
                {
                    if (updateType == "LibraryChangeDocumentFilesDeleted" || updateType == "LibraryChangeDocumentAddFile" || updateType == "LibraryChangeDocumentAdded" || updateType == "LibraryChangeDocumentInstalled")
                    {
                        lock (mLock)
                        {
                            mFiles = null;
                            mCoverImage = null;
                            mSmallCoverImage = null;
                        }
                        if (mCachedMainEPubResource != null)
                            mCachedMainEPubResource.CloseIndexes();
                    }
                    else if (updateType == "LibraryChangeDocumentRemoveAuthor" || updateType == "LibraryChangeDocumentAddAuthor")
                    {
                        lock (mLock)
                        {
                            mAuthorNames = null;
                            mAuthors = null;
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Bindable view of one document's download state. It listens for DownloadFilesCountChanged
        /// and CoverImageUpdated, looks the document up among active downloads by product id, and
        /// mirrors IsDownloading and Progress. SetContext must run before any notification arrives,
        /// because the handler reads the product id from the context.
        /// </summary>
        public class DocumentDownloadStatusProxy : BindableBase, INotificationListener, IDocumentStatusProxy
        {
            private readonly IProductDownloadManager _productDownloadManager;
            private otDocument _context;
            private bool _isDownloading;
            private double _progress;

            /// <summary>
            /// Both services are required. The notification center is used only for the two
            /// registrations here and is not kept afterwards.
            /// </summary>
            public DocumentDownloadStatusProxy([NotNull] INotificationCenter notificationCenter, [NotNull] IProductDownloadManager productDownloadManager)
            {
                if (notificationCenter == null)
                    throw new ArgumentNullException("notificationCenter");

                if (productDownloadManager == null)
                    throw new ArgumentNullException("productDownloadManager");

                _productDownloadManager = productDownloadManager;

                notificationCenter.Register(this, "CoverImageUpdated");
                notificationCenter.Register(this, "DownloadFilesCountChanged");
            }

            internal void SetContext(otDocument document)
            {
                _context = document;
            }

            /// <summary>
            /// Each notification first asks the download manager whether this product is
            /// downloading. On a count change for a found download, the progress handler is
            /// detached and then reattached, so repeated notices leave this proxy with one
            /// subscription, and the current state is copied. When no download is found, only
            /// IsDownloading is reset and Progress keeps its last value. A cover update raises a
            /// CoverImage change only while the document is downloading and the data is an
            /// otCoverImage.
            /// </summary>
            public void HandleNotification(object sender, string notificationName, object data)
            {
                IDocumentDefinition docDef;
                var found = _productDownloadManager.TryGetDownloadingDocument(_context.GetProductId(), out docDef);

                switch (notificationName)
                {
                    case "DownloadFilesCountChanged":
                        if (found)
                        {
                            // Since IDownloadManager doesn't seem to have any Descendants knowledge, we unregister
                            // and then register events here. This way if multiple different classes use the same
                            // download definition, only 1 will still actually listen for events though.
                            docDef.PropertyChanged -= docDef_PropertyChanged;
                            docDef.PropertyChanged += docDef_PropertyChanged;

                            IsDownloading = docDef.IsCurrentlyDownloading;
                            Progress = docDef.DownloadedProgress;
                        }
                        else
                        {
                            IsDownloading = false;
                        }

                        break;

                    case "CoverImageUpdated":
                        if ((data is otCoverImage) && found)
                            RaiseChanged(_context, x => x.CoverImage);
                        break;
                }
            }

            /// <summary>
            /// Copies only DownloadedProgress changes. The sender is cast to DocumentDefinition to
            /// read that property's name.
            /// </summary>
            private void docDef_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                var docDef = (DocumentDefinition)sender;

                if (e.PropertyName == docDef.GetPropertyName(d => d.DownloadedProgress))
                {
                    Progress = docDef.DownloadedProgress;
                }
            }

            /// <summary>
            /// Set through SetProperty from BindableBase, which raises PropertyChanged for bound
            /// views.
            /// </summary>
            public bool IsDownloading
            {
                get
                {
                    return _isDownloading;
                }
                set
                {
                    SetProperty(ref _isDownloading, value);
                }
            }

            /// <summary>
            /// Holds the value last copied from DownloadedProgress; it is not reset when a download
            /// ends.
            /// </summary>
            public double Progress
            {
                get
                {
                    return _progress;
                }
                set
                {
                    SetProperty(ref _progress, value);
                }
            }
        }
    }
}
