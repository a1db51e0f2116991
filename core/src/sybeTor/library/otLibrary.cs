using System;
using System.Linq;
using core.talleVia.datasource;
using core.talleVia.prideDexs;
using core.talleVia.util;
using core.otData.managedData;
using core.talleVia.@file;
using core.talleVia.storage;
using core.talleVia.network;
using core.otData.sql;
using core.sybeTor.ePub;
using core.sybeTor.library.@file;
using core.talleVia.zip;
using core.deprecated.dortaRia.common;
using core.melreTor.readerSettings;
using core.talleVia.device;
using core.sybeTor.library.drm;
using core.sybeTor.location;
using core.talleVia.exception;
using core.talleVia.logging;
using core.pelteTo.sections;
using core.sybeTor.library.util;
using core.melreTor.buildIdDiviner;
using core.otData.syncservice;
using core.talleVia.thread;
using core.talleVia.types;
using core.sybeTor.library.store;
using core.melreTor;
using core.melreTor.util;
using core.pelmeTia;


namespace core.sybeTor.library
{
	internal class otLibrary : otManagedDataManager, ILibrary, core.talleVia.@file.otIDataSourceIteratorListener
	{
		/// <summary>
		/// Runs store-info download tasks one after another; it is cancelled when the sync database
		/// handle changes and by StopStoreInfoDownloadAndWait, and fed by
		/// _queueDocumentsForStoreInfoDownload.
		/// </summary>
		protected core.talleVia.thread.otSerialTaskController mStoreInfoTaskController;
		/// <summary>
		/// Held in memory only and never persisted; 0 means no bible recorded, and the
		/// default-bible lookups fall back to it when the reader setting gives no usable document.
		/// </summary>
		protected long mLastOpenedBibleProductId;
		/// <summary>
		/// Cache of every document in the user detail sort-order column; null means the next
		/// GetAllDocuments(true) rebuilds it from the database.
		/// </summary>
		protected core.talleVia.util.otMutableArray<otDocument> mAllDocumentsUserSorted;
		/// <summary>
		/// Cache of every document in case-insensitive title order; unlike the other document
		/// caches it is patched in place by ClearCachedData for added and removed documents instead
		/// of being dropped.
		/// </summary>
		protected core.talleVia.util.otMutableArray<otDocument> mAllDocumentsTitleSorted;
		/// <summary>
		/// Subset of the all-documents caches holding only documents with IsVisible(false); a call
		/// that includes downloading documents neither reads nor fills these two fields.
		/// </summary>
		protected core.talleVia.util.otMutableArray<otDocument> mVisibleDocumentsUserSorted;
		protected core.talleVia.util.otMutableArray<otDocument> mVisibleDocumentsTitleSorted;
		/// <summary>
		/// Categories other than favorites that are not empty when undownloaded documents are
		/// ignored, sorted by title.
		/// </summary>
		protected core.talleVia.util.otMutableArray<core.talleVia.prideDexs.otObject> mCategories;
		/// <summary>
		/// The same category list, but a category counts as non-empty when it holds undownloaded
		/// documents too.
		/// </summary>
		protected core.talleVia.util.otMutableArray<core.talleVia.prideDexs.otObject> mCategoriesIncludingUndownloaded;
		/// <summary>
		/// Combined list for the library view: the all-books collection, the favorites category,
		/// then the categories from GetCategories().
		/// </summary>
		protected core.talleVia.util.otMutableArray<core.talleVia.prideDexs.otObject> mCategoriesWithAllBooksAndFavorites;
		/// <summary>
		/// Documents with IsVisible(true) that are not hidden on this device, in title order; field
		/// 48 holds the same set in user sort order.
		/// </summary>
		protected core.talleVia.util.otMutableArray<otDocument> mAllAccountDocuments;
		protected core.talleVia.util.otMutableArray<otDocument> mAllAccountDocumentsSorted;
		/// <summary>
		/// Maps a product id to its otDocument so repeated lookups share one object; entries are
		/// removed when a file for that product is found or the document is removed.
		/// </summary>
		protected core.talleVia.util.otDictionary mDocuments;
		protected core.talleVia.util.otDictionary mResources;
		/// <summary>
		/// Authors with at least one document, sorted by last name; read without the lock and
		/// rebuilt after ClearCachedData.
		/// </summary>
		protected core.talleVia.util.otMutableArray<otAuthor> mAuthors;
		protected core.talleVia.util.otMutableArray<otPublisher> mPublishers;
		protected core.talleVia.util.otDictionary mLibraryThreadInstances;
		/// <summary>
		/// Cached favorites category; category methods compare against it by reference to decide
		/// whether to fire a category event.
		/// </summary>
		protected otLibraryCategory mFavoriteCategory;
		/// <summary>
		/// Product ids the store reports as updatable, replaced as a whole on each
		/// ProductDataUpdated notification; read and written without mCacheLock.
		/// </summary>
		protected core.talleVia.util.otMutableArray<core.talleVia.types.otInt64> mAvailableUpdates;
		protected core.talleVia.util.otMutableArray<core.talleVia.types.otInt64> mAllInstalledProductIds;
		/// <summary>
		/// Set while processing synced inserts of user detail rows when both reader settings 1279
		/// and 1285 are false, and consumed on the next SyncManagerFinishedSync.
		/// </summary>
		protected bool mShouldPromptToEnableAutoDownloads;
		/// <summary>
		/// The last synced read location written by another device during the current sync; posted
		/// and cleared on SyncManagerFinishedSync.
		/// </summary>
		protected core.sybeTor.library.util.otLastReadLocation mUpdatedLastReadLocation;
		/// <summary>
		/// Product ids archived on this device, stored with each id as both key and value; null
		/// means rebuild on next query.
		/// </summary>
		protected core.talleVia.util.otDictionary mHiddenProductIds;
		/// <summary>
		/// Guards every cache field above; the builders hold it only to read or publish a cache,
		/// never while running a database fetch.
		/// </summary>
		protected core.talleVia.thread.otThreadMutex mCacheLock;
		/// <summary>
		/// Rows read from the zz_documents table before the old tables are dropped in
		/// performUpgradePreDataManager; consumed and cleared by performUpgradePostDataManager.
		/// </summary>
		protected core.talleVia.util.otArray<core.otData.sql.otSQLRow> mMigratedZZDocuments;
		/// <summary>
		/// UTC seconds when the last purchase scan was started by this process; starting at 0 lets
		/// the first eligible sync start a scan.
		/// </summary>
		private long mPurchaseScanTimestamp;
		/// <summary>
		/// Internal data set name and display name passed to the base manager constructor.
		/// </summary>
		private static string MANAGED_DATA_SET_NAME_WCHAR = "managed_library";
		private static string MANAGED_DATA_SET_NAME_FOR_UI_WCHAR = "Library";
		/// <summary>
		/// Single shared instance, created lazily by Instance() under mLock.
		/// </summary>
		private static otLibrary mInstance = null;
		private static core.talleVia.thread.otThreadMutex mLock = new core.talleVia.thread.otThreadMutex();
		/// <summary>
		/// Lazily built map from user document detail id to product id, shared by all instances and
		/// reset when a document is added; guarded by the lock on the next line.
		/// </summary>
		private static core.talleVia.util.otDictionary m_DeprecatedDocIdToProductIdMappings = null;
		private static core.talleVia.thread.otThreadMutex m_DeprecatedDocIdToProductIdMappingsLock = new core.talleVia.thread.otThreadMutex();
		/// <summary>
		/// Built on the first DataModel() call and reused for the life of the process.
		/// </summary>
		private static core.otData.managedData.otDataModel mDataModel = null;
		internal const string LIBRARY_CHANGE_KEY_NAME = "LibraryChangeKeyName";
		internal const string LIBRARY_CHANGE_KEY_DATA_ID = "LibraryChangeKeyDataId";
		/// <summary>
		/// Data id sent with all-books reorder events; ClearCachedData matches it to drop the
		/// user-sorted caches, and category ids created through AddNewCategory are always positive.
		/// </summary>
		internal const long LIBRARY_ALL_BOOKS_CATEGORY_ID = -10;
		internal const long LIBRARY_CHANGE_UNKNOWN_DATA_ID = -1;
		/// <summary>
		/// Change type names carried in otLibraryChangedEventArgs; ClearCachedData compares the
		/// received name with these to decide which caches to drop.
		/// </summary>
		internal const string LIBRARY_CHANGE_CATEGORY_ADDED = "LibraryChangeCategoryAdded";
		internal const string LIBRARY_CHANGE_DOCUMENT_ADDED = "LibraryChangeDocumentAdded";
		internal const string LIBRARY_CHANGE_DOCUMENT_ADD_FILE = "LibraryChangeDocumentAddFile";
		internal const string LIBRARY_CHANGE_RECENTLY_OPENED = "LibraryChangedRecentlyOpened";
		internal const string LIBRARY_CHANGE_ADD_FAVORITE = "LibraryChangeAddFavorite";
		internal const string LIBRARY_CHANGE_REMOVE_FAVORITE = "LibraryChangeRemoveFavorite";
		internal const string LIBRARY_CHANGE_CATEGORY_REORDER = "LibraryChangeCategoryReorder";
		internal const string LIBRARY_CHANGE_DOCUMENT_ADD_AUTHOR = "LibraryChangeDocumentAddAuthor";
		internal const string LIBRARY_CHANGE_DOCUMENT_REMOVE_AUTHOR = "LibraryChangeDocumentRemoveAuthor";
		internal const string LIBRARY_CHANGE_INITIALIZE = "LibraryChangeInitialize";
		internal const string LIBRARY_CHANGE_ON_OTHER_THREAD = "LibraryChangeOnOtherThread";
		internal const string LIBRARY_CHANGE_MIGRATE_OLD_DATA = "LibraryChangeMigrateOldData";
		internal const string LIBRARY_CHANGE_FILE_ADDED = "LibraryChangeFileAdded";
		internal const string LIBRARY_CHANGE_DOCUMENT_REMOVED = "LibraryChangeDocumentRemoved";
		internal const string LIBRARY_CHANGE_DOCUMENT_FILES_DELETED = "LibraryChangeDocumentFilesDeleted";
		internal const string LIBRARY_CHANGE_CATEGORY_ADD_DOCUMENT = "LibraryChangeCategoryAddDocument";
		internal const string LIBRARY_CHANGE_CATEGORY_REMOVE_DOCUMENT = "LibraryChangeCategoryRemoveDocument";
		internal const string LIBRARY_CHANGE_DOCUMENT_HIDDEN = "LibraryChangeDocumentHidden";
		internal const string LIBRARY_CHANGE_DOCUMENT_UNHIDDEN = "LibraryChangeDocumentUnhidden";
		internal const string LIBRARY_CHANGE_DOCUMENT_INSTALLED = "LibraryChangeDocumentInstalled";
		internal const string LIBRARY_CHANGE_SYNC_FINISHED = "LibraryChangedSyncFinished";
		internal const string LIBRARY_CHANGE_PUBLISHER_ADDED = "LibraryChangePublisherAdded";
		/// <summary>
		/// Notification names posted by this class to listeners, the first with the replaced
		/// product id as data.
		/// </summary>
		internal const string ProductReplacedInLibraryNotification = "ProductReplacedInLibrary";
		internal const string LibraryUpdatesAvailableNotification = "LibraryUpdatesAvailable";

		/// <summary>
		/// GetAllInstalledProductIds returns null when nothing is downloaded, so the null case
		/// becomes an empty array; each otInt64 is turned into a long through a nullable cast.
		/// </summary>
		System.Threading.Tasks.Task<long[]> ILibrary.GetAllInstalledProductIdsAsync ()
		{
			return System.Threading.Tasks.Task.Run<long[]> (() => {
				var ids = GetAllInstalledProductIds ();
				return ids?.Select (i => ((long?)i).Value).ToArray () ?? new long[0];
			});
		}

		/// <summary>
		/// The underlying list holds at most 12 visible documents, newest first; Distinct removes
		/// repeated document objects while keeping the first occurrence.
		/// </summary>
		System.Threading.Tasks.Task<System.Collections.Generic.IList<IDocument>> ILibrary.GetRecentDocumentsAsync ()
		{
			return System.Threading.Tasks.Task.Run<System.Collections.Generic.IList<IDocument>> (() => {
				return GetRecentlyOpenedDocuments ().Distinct ().ToList<IDocument> ();
			});
		}

		/// <summary>
		/// Returns null when no document row exists for the product id.
		/// </summary>
		System.Threading.Tasks.Task<IDocument> ILibrary.GetDocumentFromProductIdAsync (long productId)
		{
			return System.Threading.Tasks.Task.Run<IDocument> (() => {
				return GetDocumentFromProductId (productId);
			});
		}

		/// <summary>
		/// Returns a document only when it exists, is visible on this device and is downloaded, so
		/// callers get null for archived or cloud-only books.
		/// </summary>
		System.Threading.Tasks.Task<IDocument> ILibrary.GetLocalDocumentFromProductIdAsync (long productId)
		{
			return System.Threading.Tasks.Task.Run<IDocument> (() => {
				otDocument doc = GetDocumentFromProductId (productId);

				if (doc == null || !doc.IsVisible(false) || !doc.IsDownloaded())
					return null;

				return doc;
			});
		}

		/// <summary>
		/// Falls back to the first visible document in title order when no default is found, and
		/// yields null only for an empty library.
		/// </summary>
		public System.Threading.Tasks.Task<IDocument> GetDefaultDocumentAsync (core.melreTor.webTextView.WindowType forWindow)
		{
			return System.Threading.Tasks.Task.Run<IDocument> (() => {
				return GetDefaultInitialDocumentForWindow ((int)forWindow) ?? GetAllVisibleDocuments(false, false).FirstOrDefault();
			});
		}

		/// <summary>
		/// ToList copies the cached title-sorted visible list, so callers cannot change the cache
		/// through the returned list.
		/// </summary>
		System.Threading.Tasks.Task<System.Collections.Generic.IList<IDocument>> ILibrary.GetAllDocumentsAsync ()
		{
			return System.Threading.Tasks.Task.Run<System.Collections.Generic.IList<IDocument>> (() => {
				return GetAllVisibleDocuments(false, false).ToList<IDocument> ();
			});
		}

		/// <summary>
		/// Produces one item per document and category pair; a document whose category list is null
		/// yields one item without a category, while an empty non-null list yields none.
		/// includeFavorites is not consulted.
		/// </summary>
		System.Threading.Tasks.Task<System.Collections.Generic.IList<ILibraryItem>> ILibrary.GetVisibleBooksAsync (bool includeFavorites)
		{
			return System.Threading.Tasks.Task.Run<System.Collections.Generic.IList<ILibraryItem>> (() => {
				return Instance().GetAllVisibleDocuments(false,false).SelectMany(doc => {
					var categories = doc.GetCategories();
					if (categories != null)
						return categories.Select(c => new BookCategoryPair() { Document = doc, Category = c});

					return new BookCategoryPair[] { new BookCategoryPair() { Document = doc } };
				}).ToList<ILibraryItem>();
			});
		}

		/// <summary>
		/// GetFavoriteCategory creates the favorites category when it is missing, so this normally
		/// returns a category.
		/// </summary>
		System.Threading.Tasks.Task<ILibraryCategory> ILibrary.GetFavoritesCategoryAsync ()
		{
			return System.Threading.Tasks.Task.Run<ILibraryCategory> (() => {
				return GetFavoriteCategory();
			});
		}

		/// <summary>
		/// Indices are positions within the favorites category in its user sort order; out-of-range
		/// indices leave the order unchanged.
		/// </summary>
		public System.Threading.Tasks.Task MoveFavoriteFromIndexToIndexAsync (long startIndex, long endIndex)
		{
			return System.Threading.Tasks.Task.Run (() => {
				MoveFavoriteFromIndexToIndex(startIndex, endIndex);
			});
		}

		/// <summary>
		/// The default false includes categories whose only documents are undownloaded; the
		/// favorites category is never in this list.
		/// </summary>
		public System.Threading.Tasks.Task<System.Collections.Generic.IList<ILibraryCategory>> GetAllCategoriesAsync (bool ignoreUndownloaded = false)
		{
			return System.Threading.Tasks.Task.Run<System.Collections.Generic.IList<ILibraryCategory>> (() => {
				return GetCategories(ignoreUndownloaded).Cast<ILibraryCategory>().ToList<ILibraryCategory> ();
			});
		}

		/// <summary>
		/// Tries the bible chosen for verse hyperlinks, which already ranks visible downloaded
		/// documents, then the last-opened bible, then the first bible in user sort order.
		/// </summary>
		public System.Threading.Tasks.Task<IDocument> GetDefaultBibleAsync ()
		{
			return System.Threading.Tasks.Task.Run<IDocument> (() => {
				IDocument verseHyperlinkDoc = GetDefaultBibleForVerseHyperlinks();
				return verseHyperlinkDoc ?? GetLastOpenedBible() ?? GetFirstBible();
			});
		}

		/// <summary>
		/// Waits on GetDefaultBibleAsync inside this worker task. A blank reference returns the
		/// default; a reference that does not parse to a document location returns null; otherwise
		/// the default is kept when it contains the verse, else the first downloaded bible in title
		/// order with valid verse data for it is returned, or null.
		/// </summary>
		System.Threading.Tasks.Task<IDocument> ILibrary.GetDefaultBibleForReferenceAsync (string reference)
		{
			return System.Threading.Tasks.Task.Run<IDocument> (() => {
				
				// in case we can't use the reference...
				var defaultBible = GetDefaultBibleAsync().Result;
				if (string.IsNullOrWhiteSpace (reference))
					return defaultBible;

				// make sure we have something useful
				var docLoc = Location.GetLocationFromObject(reference) as otDocumentLocation;
				if (docLoc != null) {
					var verseLoc = docLoc.GetVerseLocation ();
					// A null default bible skips straight to the search of all documents.
					if (defaultBible != null && defaultBible.GetMainEPubResource ().ContainsVerse (verseLoc))
						return defaultBible;

					return GetAllDocuments (true).FirstOrDefault(
						book => book.IsDownloaded () && book.IsBible () && book.HasVerseData () && book.GetMainEPubResource ().GetVerseData ().IsValid (verseLoc));
				}
				
				return null;
			});
		}

		/// <summary>
		/// Bibles here come from all documents in title order, including ones not visible or not
		/// downloaded.
		/// </summary>
		System.Threading.Tasks.Task<System.Collections.Generic.IList<IDocument>> ILibrary.GetAllBiblesAsync ()
		{
			return System.Threading.Tasks.Task.Run<System.Collections.Generic.IList<IDocument>> (() => {
				return getAllBibles(false);
			});
		}

		/// <summary>
		/// An id with no document gives null here, and the removal loop skips it.
		/// isProductIds is not consulted.
		/// </summary>
		System.Threading.Tasks.Task ILibrary.RemoveDocumentsFromProductOrDocIdsAsync (System.Collections.Generic.IEnumerable<long> productOrDocIds, bool isProductIds)
		{
			return System.Threading.Tasks.Task.Run (() => {
				// resolve the products first
				var docs = productOrDocIds.Select(id => GetDocumentFromProductId(id)).ToArray();

				// then remove them
				foreach (var doc in docs)
					if (doc != null)
						doc.DeleteFilesAndHideFromDevice ();
			});
		}

		/// <summary>
		/// Falls back to the first bible in the recently opened list, which is ordered newest
		/// first, when the remembered product id has no document.
		/// </summary>
		private IDocument GetLastOpenedBible() {
			var lastOpenedProductId = GetLastOpenedBibleProductId();
			var lastOpenedDoc = GetDocumentFromProductId(lastOpenedProductId);
			if (lastOpenedDoc != null)
				return lastOpenedDoc;
			
			return GetRecentlyOpenedDocuments().Where(book => book.IsBible()).FirstOrDefault();
		}

		/// <summary>
		/// Uses user sort order, so the first bible is the one the user placed highest.
		/// </summary>
		private IDocument GetFirstBible() {
			var allVersions = getAllBibles (true);
			if (allVersions == null)
				return null;
			return allVersions.FirstOrDefault ();
		}

		private System.Collections.Generic.IList<IDocument> getAllBibles(bool userSortIndexed = true) {
			return GetAllBibles (userSortIndexed).SafeToList<otDocument, IDocument> (false);
		}
		
		public bool HasBible() {
			return false;
		}
		
		private void convHelper() {
		}
		
		
		/// <summary>
		/// Creates the instance once under mLock. The context gets a private cache of 512 and the
		/// integrity flag is stored as done when the flag was already set or the database integrity
		/// check passes; sync registration at low priority also needs reader setting 1310. If
		/// neither check holds, the instance is returned without those steps.
		/// </summary>
		public static otLibrary Instance()
		{
			lock (mLock) {
				if (mInstance == null) {

					// IoC supplies the object, so the constructor runs there and registers
					// notifications only when this happens on the main thread.
					mInstance = IoC.Get <otLibrary>();
					mInstance.InitContextManager(false, false);

					otReaderSettings readerSettings = otReaderSettings.Instance ();

					bool isSyncableIntegCheckDone = mInstance.IsSyncableLibraryIntegrityScanComplete ();

					// Once the flag is stored, later launches skip PerformDatabaseIntegrityCheck
					// but still apply the cache settings.
					if (isSyncableIntegCheckDone || (mInstance.GetManagedDataContext () != null &&
					mInstance.GetManagedDataContext ().PerformDatabaseIntegrityCheck ())) {
						mInstance.GetManagedDataContext ().SetCacheType (otManagedDataContext.CACHE_TYPE_PRIVATE);
						mInstance.GetManagedDataContext ().SetPrivateCacheSize (512);

						mInstance.MarkSyncableLibraryIntegrityScanCompleted (true);

						if (readerSettings.GetBoolForId (1310, false))
						{
							mInstance.RegisterAsSyncable(otManagedDataManager.SYNC_PRIORITY_LOW);
						}
					}
				}
			}
			return mInstance;
		}
		
		/// <summary>
		/// All caches start null and are built on demand. Notifications are registered only when
		/// constructed on the main thread; an instance made on another thread receives none of
		/// them, so nothing clears its caches through the change-event path.
		/// </summary>
		public otLibrary ()
			: base(MANAGED_DATA_SET_NAME_WCHAR, MANAGED_DATA_SET_NAME_FOR_UI_WCHAR)
		{
			mLastOpenedBibleProductId = 0;
			mCategories = null;
			mCategoriesIncludingUndownloaded = null;
			mCategoriesWithAllBooksAndFavorites = null;
			mVisibleDocumentsUserSorted = null;
			mVisibleDocumentsTitleSorted = null;
			mAllDocumentsUserSorted = null;
			mAllDocumentsTitleSorted = null;
			mDocuments = null;
			mFavoriteCategory = null;
			mAuthors = null;
			mPublishers = null;
			mAllAccountDocuments = null;
			mAllAccountDocumentsSorted = null;
			mAvailableUpdates = null;
			mShouldPromptToEnableAutoDownloads = false;
			mUpdatedLastReadLocation = null;
			mHiddenProductIds = null;
			mPurchaseScanTimestamp = 0;
			mCacheLock = new core.talleVia.thread.otThreadMutex ();
			mMigratedZZDocuments = null;

			mStoreInfoTaskController = new core.talleVia.thread.otSerialTaskController ();

			if (core.talleVia.thread.otThread.IsMainThread ()) {
				core.talleVia.application.otNotificationCenter.Instance ().RegisterObjectForNotification (this, "ManagedDataUpdatedOnOtherThread");
				core.talleVia.application.otNotificationCenter.Instance ().RegisterObjectForNotification (this, "SyncDidFinishOnOtherThread");
				core.talleVia.application.otNotificationCenter.Instance ().RegisterObjectForNotification (this, "DocumentDownloadFinished");
				core.talleVia.application.otNotificationCenter.Instance ().RegisterObjectForNotification (this, "FileDownloadFailed");
				core.talleVia.application.otNotificationCenter.Instance ().RegisterObjectForNotification (this, "ProductDownloadFinished");
				core.talleVia.application.otNotificationCenter.Instance ().RegisterObjectForNotification (this, "Core_LibraryChangedEvent");
				core.talleVia.application.otNotificationCenter.Instance ().RegisterObjectForNotification (this, "FireCore_LibraryChangedEvent");
				core.talleVia.application.otNotificationCenter.Instance ().RegisterObjectForNotification (this, "TextEngineFinishedDraw");
				core.talleVia.application.otNotificationCenter.Instance ().RegisterObjectForNotification (this, "TextEngineLocationChangeEvent");
				core.talleVia.application.otNotificationCenter.Instance ().RegisterObjectForNotification (this, "TextEngineFinishedScrolling");
				core.talleVia.application.otNotificationCenter.Instance ().RegisterObjectForNotification (this, otStore.ProductDataUpdated);
				core.talleVia.application.otNotificationCenter.Instance ().RegisterObjectForNotification (this, "SyncManagerFinishedSync");
			}
		}		
		
		/// <summary>
		/// Runs before the data manager sets up tables. It acts only on a database that already has
		/// the metadata table and whose stored library version is below 6; GetLibraryVersion gives
		/// 0 when no version row exists, which also triggers the migration.
		/// </summary>
		protected override bool performUpgradePreDataManager ()
		{
			if (GetManagedDataContext().GetAccessor().TableExists(otLibraryMetaData.TableName())) {
				int lastVersion = GetLibraryVersion();
				// The zz_documents rows are read into memory first because the same table is
				// dropped a few lines below; performUpgradePostDataManager uses them once the new
				// tables exist.
				if (lastVersion < 6) {
					// we want to migrate docs that only exist app 1.0			
					mMigratedZZDocuments = mManagedDataContext.GetAccessor().CreateRowsArrayFromQueryNonVirtualized("SELECT * FROM zz_documents", null);
					
					// Each drop uses IF EXISTS so a partly migrated database does not fail on a
					// missing table.
					mManagedDataContext.GetAccessor().ExecuteSQLStatement("DROP TABLE IF EXISTS zz_author_zz_documents");
					mManagedDataContext.GetAccessor().ExecuteSQLStatement("DROP TABLE IF EXISTS zz_authors");
					mManagedDataContext.GetAccessor().ExecuteSQLStatement("DROP TABLE IF EXISTS zz_document_zz_publishers");
					mManagedDataContext.GetAccessor().ExecuteSQLStatement("DROP TABLE IF EXISTS zz_documents");
					mManagedDataContext.GetAccessor().ExecuteSQLStatement("DROP TABLE IF EXISTS zz_ignored_last_read_locations");
					mManagedDataContext.GetAccessor().ExecuteSQLStatement("DROP TABLE IF EXISTS zz_library_files");
					mManagedDataContext.GetAccessor().ExecuteSQLStatement("DROP TABLE IF EXISTS zz_library_meta_data");
					mManagedDataContext.GetAccessor().ExecuteSQLStatement("DROP TABLE IF EXISTS zz_publishers");
					mManagedDataContext.GetAccessor().ExecuteSQLStatement("DROP TABLE IF EXISTS zz_queued_downloads");
					
					mManagedDataContext.GetAccessor().ExecuteSQLStatement("DROP TABLE IF EXISTS zz_documents_as_products");
					
					mManagedDataContext.GetAccessor().ExecuteSQLStatement("DROP TABLE IF EXISTS zz_product_files");
					// Tells the accessor to forget its list of known tables, since several were
					// just dropped.
					mManagedDataContext.GetAccessor().ResetKnownTables();
				}
			}
			return base.performUpgradePreDataManager();
		}
		
		/// <summary>
		/// Finishes the migration started before the data manager ran, then removes duplicate
		/// recently-opened rows for this device and stores library version 6.
		/// </summary>
		protected override bool performUpgradePostDataManager ()
		{
			
			if (mMigratedZZDocuments != null)
			{
				// One SQL transaction wraps all migrated rows. Only rows with can_delete above 0
				// and a legacy id that converts to a positive product id are used: the product id
				// is written into the matching user_document_details row, and a
				// zz_documents_as_products row is inserted with that product id.
				mManagedDataContext.GetAccessor().BeginSQLTransaction();
				for (int i = 0; i < mMigratedZZDocuments.Length(); i++) 
				{
					var aSQLRow = mMigratedZZDocuments.GetAt(i);
					if (aSQLRow != null && aSQLRow.GetValueAsIntegerForColumnNamed("can_delete") > 0) {
						long migDocId = aSQLRow.GetValueAsIntegerForColumnNamed("id");
						long migProductId = GetProductIdFrom_DeprecatedDocId(migDocId);
						if (migProductId > 0) {
							otSQLContentValues cv = new otSQLContentValues();
							cv.AppendInt64Value("product_id", migProductId);
							otSQLArgs args = new otSQLArgs();
							args.AddInt64(migDocId);
							mManagedDataContext.GetAccessor().Update("user_document_details", cv, " WHERE id == ? ", args);
							
							// for annoying pre-2.0 corrupt apps we reset the attributes based on the zz_documents table in those conditions
							//  otherwise it would require special syncPass during upgrade
							
							otSQLContentValues vals = new otSQLContentValues();
							otString title = aSQLRow.GetValueAsStringForColumnNamed("title");
							vals.AppendInt64Value("id",  migProductId);
							// Empty titles are left out so the inserted row keeps the column
							// default rather than an empty string.
							if (title != null && title.Length() > 0)
								vals.AppendStringValue("title",  title); 
							otString abbreviated_title = aSQLRow.GetValueAsStringForColumnNamed("abbreviated_title");
							if (abbreviated_title != null && abbreviated_title.Length() > 0)
								vals.AppendStringValue("abbreviated_title",  abbreviated_title);
							long file_info_set = aSQLRow.GetValueAsIntegerForColumnNamed("local_file_info_set");
							// Only a value of exactly 1 is copied; any other value leaves the
							// column unset.
							if (file_info_set == 1)
								vals.AppendInt64Value("local_file_info_set",  file_info_set);
							vals.AppendInt64Value("can_delete",  1);
							mManagedDataContext.GetAccessor().Insert("zz_documents_as_products", vals); 
						}
					}
				}
				mManagedDataContext.GetAccessor().EndSQLTransaction();
			}
			// Cleared even when nothing was migrated, so a later upgrade pass does not repeat the
			// inserts.
			mMigratedZZDocuments = null;
	
			// Fetches this device's recently-opened attribute rows and keeps the first row found
			// for each user detail id, removing the rest. Example: rows A for detail 5, B for
			// detail 7 and C for detail 5 in fetch order leave A and B and remove C.
			otFetchRequest req = new otFetchRequest ();
			req.SetTableName(otDocumentRecentlyOpenedAttribute.TableName());
			otSQLArgs args1 = new otSQLArgs ();
			otMutableString mstr = otMutableString.CreateMutableString(otDocumentRecentlyOpenedAttribute.DEVICE_ID_COL_WCHAR);
			mstr.Append(" = ?");
			args1.AddString(otDevice.Instance().GetDeviceId());
			otFetchPredicate pred = new otFetchPredicate(mstr, args1);
			req.SetPredicate(pred);
			
			otMutableArray<otInt64> zDocIds = new otMutableArray<otInt64>();
			otMutableArray<otInt64> zCopyIds = new otMutableArray<otInt64>();
			otArray<otInt64> arr = mManagedDataContext.PerformFetchRequest(req);
			if (arr != null) 
			{
				for (int i = 0; i < arr.Length(); i++) {
					otDocumentRecentlyOpenedAttribute zDoc = new otDocumentRecentlyOpenedAttribute(arr.GetAt(i).GetValue(), this);
					otInt64 docId = new otInt64(zDoc.GetUserDocumentDetailId());
					if (zDocIds.ContainsObject(docId)) {
						zCopyIds.Append(new otInt64(zDoc.GetObjectId()));
					} else {
						zDocIds.Append(docId);
					}
				}
			}
			for (int i = 0; i < zCopyIds.Length(); i++) {
				otDocumentRecentlyOpenedAttribute zDoc = new otDocumentRecentlyOpenedAttribute(zCopyIds.GetAt(i).GetValue(), this);
				GetManagedDataContext().RemoveExistingManagedData(zDoc);
			}
			
			
			// Writes library metadata version 6, which is separate from the value returned by
			// GetExpectedVersion.
			SetLibraryVersionToCurrentValue();

			return base.performUpgradePostDataManager ();
		}
	
		/// <summary>
		/// Converts a legacy document id with LibraryIdentifierConverter only, without consulting
		/// the database mapping.
		/// </summary>
		public static long GetProductIdFrom_DeprecatedDocId (long _deprecatedDocId) {
			return LibraryIdentifierConverter.GetProductIdFrom_DeprecatedDocId (_deprecatedDocId);
		}

		/// <summary>
		/// On the first call the map is filled from every user detail row with a positive, non-null
		/// product id, and later calls read it. Unmapped ids, or ids mapped to 0 or less, fall back
		/// to the converter, whose result is returned even when it is not positive. The mapping
		/// lock is held during the query, so concurrent callers wait for it.
		/// </summary>
		public virtual long GetProductIdFromUserDocumentDetailId (long userDocumentDetailId)
		{
			long productId = -1;
			
			lock (m_DeprecatedDocIdToProductIdMappingsLock) {
				if (m_DeprecatedDocIdToProductIdMappings == null) {
					m_DeprecatedDocIdToProductIdMappings = new otDictionary ();
					
					// Selects column 0 as the detail row id and column 1 as its product id,
					// matching the cursor reads below.
					otString zDocIdQuery = otString.StringWithFormat ("SELECT id,%1$@ FROM %2$@ WHERE %3$@ > 0 AND %4$@ IS NOT NULL", otUserDocumentDetail.PRODUCT_ID_COL_WCHAR, otUserDocumentDetail.TableName ().ToPlatformString(), otUserDocumentDetail.PRODUCT_ID_COL_WCHAR, otUserDocumentDetail.PRODUCT_ID_COL_WCHAR);
					ISQLCursor zCursor = mManagedDataContext.GetAccessor ().CreateCursorFromQuery (zDocIdQuery);
					if (zCursor != null) {
						while (zCursor.Next ()) {
							otInt64 deprecatedIdObj = new otInt64 (zCursor.GetInt64AtCol (0));
							otInt64 productIdObj = new otInt64 (zCursor.GetInt64AtCol (1));
							
							m_DeprecatedDocIdToProductIdMappings.SetValueForKey (deprecatedIdObj, productIdObj);
							
							deprecatedIdObj = null;
							productIdObj = null;
						}
					}
					zCursor = null;
				}
				
				otInt64 obj = m_DeprecatedDocIdToProductIdMappings.GetValueForKey (userDocumentDetailId) as otInt64;
				if (obj != null) {
					productId = obj.GetValue ();
				}
				
				if (productId <= 0) {
					productId = GetProductIdFrom_DeprecatedDocId (userDocumentDetailId);
				}
			}
			
			return productId;
		}

		/// <summary>
		/// Store-info tasks are cancelled first so none keep running against the previous database
		/// handle; caches are cleared only when PrepareDatabaseForFirstUse reports true, and the
		/// base handler runs last.
		/// </summary>
		public override void SyncClientDatabaseHandleChanged ()
		{	
			mStoreInfoTaskController.CancelAll ();
			if (PrepareDatabaseForFirstUse())
			{
				ClearCachedData();
			}

			base.SyncClientDatabaseHandleChanged ();
		}

		public override core.otData.managedData.otDataModel GetDataModel ()
		{
			return DataModel ();
		}
		
		/// <summary>
		/// Declares 13 tables and six two-sided relationships on the first call and returns the
		/// same model afterwards. Each relationship object is built with one table and then given
		/// the other as its destination, and each side names the other as its inverse.
		/// </summary>
		public static core.otData.managedData.otDataModel DataModel ()
		{
			if (mDataModel == null) {
				mDataModel = new core.otData.managedData.otDataModel ();
				
				otTableModel	documentModel = core.sybeTor.library.otDocument.TableModel();
				otTableModel	categoryModel = core.sybeTor.library.otLibraryCategory.TableModel();
				otTableModel	authorModel = core.sybeTor.library.otAuthor.TableModel();
				otTableModel	fileModel = otLibraryFile.TableModel();
				otTableModel	mappingModel = otUserDocumentDetail.TableModel();
				otTableModel	archiveAttributeModel = core.sybeTor.library.util.otDocumentArchivedAttribute.TableModel ();
				otTableModel	recentlyOpenedAttr = core.sybeTor.library.util.otDocumentRecentlyOpenedAttribute.TableModel();
				otTableModel	publisherModel = core.sybeTor.library.otPublisher.TableModel();
				otTableModel	queuedDownloadModel = otQueuedDownload.TableModel();
				otTableModel	lastReadLocModel = otLastReadLocation.TableModel();
				otTableModel	libMetaDataModel = otLibraryMetaData.TableModel();
				otTableModel	ignoredLastReadLocModel = otIgnoredLastReadLocation.TableModel();
				otTableModel	sharedMetaDataModel = otLibrarySharedMetadata.TableModel();
				
				mDataModel.AddTable (documentModel);
				mDataModel.AddTable (categoryModel);
				mDataModel.AddTable (authorModel);
				mDataModel.AddTable (publisherModel);
				mDataModel.AddTable (fileModel);
				mDataModel.AddTable (mappingModel);
				mDataModel.AddTable (archiveAttributeModel);
				mDataModel.AddTable (recentlyOpenedAttr);
				mDataModel.AddTable (queuedDownloadModel);
				mDataModel.AddTable (lastReadLocModel);
				mDataModel.AddTable (libMetaDataModel);
				mDataModel.AddTable (ignoredLastReadLocModel);
				mDataModel.AddTable(sharedMetaDataModel);
				
				// otDocument/userDocumentDetail
				otTableModelRelationship docMR = new otTableModelRelationship (mappingModel);
				otTableModelRelationship userDetailMR = new otTableModelRelationship (categoryModel);
				
				docMR.SetToMany (true);
				userDetailMR.SetToMany (true);
				// User detail rows and categories are many-to-many, and the category side is
				// sortable, which MoveBookInCategoryFromIndexToIndex relies on to store
				// per-category positions.
				userDetailMR.SetDestinationSortable();
				docMR.SetInverseRelationship (userDetailMR);
				userDetailMR.SetInverseRelationship (docMR);
				docMR.SetDestinationTable (categoryModel);
				userDetailMR.SetDestinationTable (mappingModel);
				// Deleting either side only clears links, so removing a category leaves its
				// documents and removing a document leaves its categories.
				docMR.SetDeleteRule (otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_NILLIFY);
				userDetailMR.SetDeleteRule (otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_NILLIFY);
				
				mappingModel.AddRelationship (docMR);
				categoryModel.AddRelationship (userDetailMR);
				docMR = null;
				userDetailMR = null;
				
				// A user detail row owns many archive attribute rows; deleting the detail row
				// cascades to them, while deleting an archive row only clears its link.
				otTableModelRelationship docArchiveMR = new otTableModelRelationship (mappingModel);
				otTableModelRelationship archiveMR = new otTableModelRelationship (archiveAttributeModel);
				
				docArchiveMR.SetToMany (true);
				archiveMR.SetToMany (false);
				archiveMR.SetDestinationSortable();
				docArchiveMR.SetInverseRelationship (archiveMR);
				archiveMR.SetInverseRelationship (docArchiveMR);
				docArchiveMR.SetDestinationTable (archiveAttributeModel);
				archiveMR.SetDestinationTable (mappingModel);
				// Cascade here means RemoveDocumentFromLibrary, which removes the user detail row,
				// also removes that document's archive rows.
				docArchiveMR.SetDeleteRule (otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_CASCADE);
				archiveMR.SetDeleteRule (otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_NILLIFY);
				
				mappingModel.AddRelationship (docArchiveMR);
				archiveAttributeModel.AddRelationship (archiveMR);
				docArchiveMR = null;
				archiveMR = null;
				
				// user author/authors
				otTableModelRelationship userAuthorMR = new otTableModelRelationship (documentModel);
				// Documents and authors are many-to-many with link-clearing deletes, so an author
				// row remains after its last document is removed; GetAuthors filters such authors
				// out.
				otTableModelRelationship authorUserMR = new otTableModelRelationship (authorModel);
				
				userAuthorMR.SetToMany (true);
				authorUserMR.SetToMany (true);
				userAuthorMR.SetInverseRelationship (authorUserMR);
				authorUserMR.SetInverseRelationship (userAuthorMR);
				userAuthorMR.SetDestinationTable (authorModel);
				authorUserMR.SetDestinationTable (documentModel);
				userAuthorMR.SetDeleteRule (otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_NILLIFY);
				authorUserMR.SetDeleteRule (otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_NILLIFY);
				
				authorModel.AddRelationship (authorUserMR);
				documentModel.AddRelationship (userAuthorMR);
				userAuthorMR = null;
				authorUserMR = null;
				
				// timestamped relationship
				otTableModelRelationship docTimestampedMR = new otTableModelRelationship (mappingModel);
				// Recently-opened rows belong to one user detail row and are removed with it
				// through the cascade rule.
				otTableModelRelationship timestampedMR = new otTableModelRelationship (recentlyOpenedAttr);
				
				docTimestampedMR.SetToMany (true);
				timestampedMR.SetToMany (false);
				docTimestampedMR.SetInverseRelationship (timestampedMR);
				timestampedMR.SetInverseRelationship (docTimestampedMR);
				docTimestampedMR.SetDestinationTable (recentlyOpenedAttr);
				timestampedMR.SetDestinationTable (mappingModel);
				docTimestampedMR.SetDeleteRule (otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_CASCADE);
				timestampedMR.SetDeleteRule (otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_NILLIFY);
				
				mappingModel.AddRelationship (docTimestampedMR);
				recentlyOpenedAttr.AddRelationship (timestampedMR);
				docTimestampedMR = null;
				timestampedMR = null;
				
				// user publisher/publishers
				otTableModelRelationship userPublisherMR = new otTableModelRelationship (documentModel);
				// Documents and publishers are many-to-many; GetPublishers lists only publishers
				// that still have documents.
				otTableModelRelationship publisherUserMR = new otTableModelRelationship (publisherModel);
				
				userPublisherMR.SetToMany (true);
				publisherUserMR.SetToMany (true);
				userPublisherMR.SetInverseRelationship (publisherUserMR);
				publisherUserMR.SetInverseRelationship (userPublisherMR);
				userPublisherMR.SetDestinationTable (publisherModel);
				publisherUserMR.SetDestinationTable (documentModel);
				userPublisherMR.SetDeleteRule (otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_NILLIFY);
				publisherUserMR.SetDeleteRule (otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_NILLIFY);
				
				publisherModel.AddRelationship (publisherUserMR);
				documentModel.AddRelationship (userPublisherMR);
				userPublisherMR = null;
				publisherUserMR = null;
				
				// last read location relationship
				otTableModelRelationship docLastReadLocMR = new otTableModelRelationship (mappingModel);
				// Last-read locations belong to one user detail row and are removed with it
				// through the cascade rule.
				otTableModelRelationship userLastReadLocMR = new otTableModelRelationship (lastReadLocModel);
				
				docLastReadLocMR.SetToMany (true);
				userLastReadLocMR.SetToMany (false);
				docLastReadLocMR.SetInverseRelationship (userLastReadLocMR);
				userLastReadLocMR.SetInverseRelationship (docLastReadLocMR);
				docLastReadLocMR.SetDestinationTable (lastReadLocModel);
				userLastReadLocMR.SetDestinationTable (mappingModel);
				docLastReadLocMR.SetDeleteRule (otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_CASCADE);
				userLastReadLocMR.SetDeleteRule (otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_NILLIFY);
				
				mappingModel.AddRelationship (docLastReadLocMR);
				lastReadLocModel.AddRelationship (userLastReadLocMR);
				docLastReadLocMR = null;
				userLastReadLocMR = null;
			}
			return mDataModel;
		}
		
		/// <summary>
		/// Returns the data manager schema version, which is unrelated to the library metadata
		/// version written by SetLibraryVersionToCurrentValue.
		/// </summary>
		public override int GetExpectedVersion ()
		{
			return CURRENT_VERSION;
		}
		
		private static int CURRENT_VERSION = 1;

		/// <summary>
		/// True only when the stored scan flag is above 0 and the stored build hash equals the hash
		/// of the current full build id. A new build therefore makes this false, and
		/// InitializeLibrary rescans once after each app update.
		/// </summary>
		public virtual bool LocalLibraryScanComplete ()
		{
			otLibraryMetaData zLibScanCompleteMeta = null;
			otLibraryMetaData zLibScanCompleteMetaSv;
			bool localScanCompleteMeta = (zLibScanCompleteMeta = otLibraryMetaData.GetMetadataForKey (otLibraryMetaData.LOCAL_SCAN_COMPLETE_META_DATA_TITLE_WCHAR)) != null && (zLibScanCompleteMetaSv = zLibScanCompleteMeta).GetMetaDataValueAsInt () > 0;

			// GetPersistentHash is used so the same build id gives the same number on every run;
			// the same expression is stored by markLocalLibraryScanCompleted.
			long libScannedByAppVersion = (long)GeneralHashFunctions.GetPersistentHash (new BuildId ().GetFullBuildIdString ());
			otLibraryMetaData zAppVersionScanCompleteMeta = null;
			otLibraryMetaData zAppVersionScanCompleteMetaSv;
			bool appVersionScanCompleteMeta = (zAppVersionScanCompleteMeta = otLibraryMetaData.GetMetadataForKey (otLibraryMetaData.LIBRARY_SCAN_APP_VERSION_META_DATA_TITLE_WCHAR)) != null && (zAppVersionScanCompleteMetaSv = zAppVersionScanCompleteMeta).GetMetaDataValueAsInt () == libScannedByAppVersion;

			return localScanCompleteMeta && appVersionScanCompleteMeta;
		}
		
		/// <summary>
		/// Reads shared metadata for any device, so a scan finished on one device counts for all;
		/// false when no row exists.
		/// </summary>
		public virtual bool IsPurchaseScanComplete ()
		{
			bool result = false;
			otLibrarySharedMetadata v = otLibrarySharedMetadata.GetMetadataForKeyForAnyDevice (otLibrarySharedMetadata.PURCHASE_SCAN_COMPLETE_KEY);
			if (v != null) {
				result =  v.IsMetaDataValueAsBool ();
			}
			return result;
		}
		
		/// <summary>
		/// Any non-zero stored value counts as done; no row means not done.
		/// </summary>
		public virtual bool IsSyncableLibraryIntegrityScanComplete ()
		{
			otLibraryMetaData zSyncableIntegrityCheckMeta = null;
			if ((zSyncableIntegrityCheckMeta = otLibraryMetaData.GetMetadataForKey (otLibraryMetaData.SYNCABLE_LIBRARY_INTEGRITY_CHECK_COMPLETE_WCHAR)) != null) {
				otLibraryMetaData zSyncIntegCheckMeta = zSyncableIntegrityCheckMeta;
				return zSyncIntegCheckMeta.GetMetaDataValueAsInt () != 0;
			}
			return false;
		}

		/// <summary>
		/// Creates the metadata row on first use and stores 1 or 0.
		/// </summary>
		public virtual void MarkSyncableLibraryIntegrityScanCompleted (bool completed)
		{
			otLibraryMetaData zSyncableIntegrityCheckMeta = otLibraryMetaData.GetMetadataForKey (otLibraryMetaData.SYNCABLE_LIBRARY_INTEGRITY_CHECK_COMPLETE_WCHAR);
			
			if (zSyncableIntegrityCheckMeta == null) {
				zSyncableIntegrityCheckMeta = otLibraryMetaData.CreateNewMetadataWithGeneratedID ();
				if (zSyncableIntegrityCheckMeta != null) {
					zSyncableIntegrityCheckMeta.SetMetaDataTitle (otLibraryMetaData.SYNCABLE_LIBRARY_INTEGRITY_CHECK_COMPLETE_WCHAR);
				}
			}
			
			if (zSyncableIntegrityCheckMeta != null) {
				zSyncableIntegrityCheckMeta.SetMetaDataValueAsInt (completed ? 1 : 0);
				zSyncableIntegrityCheckMeta.Save ();
			}
		}
		
		/// <summary>
		/// Takes a snapshot of the cache under the lock, and when it is null builds the set outside
		/// the lock from archive rows for this device with the archived status. Only detail ids
		/// from 1 to 65535 are converted, and only positive product ids are kept. If another thread
		/// published a set meanwhile, that set is returned instead.
		/// </summary>
		protected virtual core.talleVia.util.otDictionary _getDictionaryOfProductIdsHiddenOnThisDevice ()
		{
			core.talleVia.util.otDictionary hiddenProductIds = null;
			
			lock (mCacheLock) {
				hiddenProductIds = mHiddenProductIds;
			}
			
			if (hiddenProductIds == null) {
				
				hiddenProductIds = new core.talleVia.util.otDictionary ();
				
				otFetchRequest fetchRequest = new otFetchRequest ();
				fetchRequest.SetTableName (otDocumentArchivedAttribute.TableName ());
				
				// The left mapping column of the archive-to-detail mapping holds the user detail
				// id, and result column index 1 below selects it.
				otManagedDataMappingTableStrings tables = GetMappingTableStringsForTables (otDocumentArchivedAttribute.TableName (), otUserDocumentDetail.TableName ());
				
				core.talleVia.types.otMutableString selectSQL = core.talleVia.types.otMutableString.CreateMutableString ("SELECT ");
				selectSQL.Append ("id");
				selectSQL.Append (", ");
				selectSQL.Append ((string)tables.GetLeftMappingColName ());
				selectSQL.Append (" FROM ");
				selectSQL.Append ((string)otDocumentArchivedAttribute.TableName ());
				fetchRequest.SetSelectStatement (selectSQL.ToOTString (), null);
				
				core.talleVia.types.otMutableString predicateString = core.talleVia.types.otMutableString.CreateMutableString ();
				predicateString.Append (otDocumentArchivedAttribute.DEVICE_ID_COL_WCHAR);
				predicateString.Append (" = ? AND ");
				predicateString.Append (otDocumentArchivedAttribute.INSTALLED_STATUS_COL_WCHAR);
				predicateString.Append (" = '");
				predicateString.Append (otDocumentArchivedAttribute.INSTALLED_STATUS_ARCHIVED);
				predicateString.Append ("'");
				
				core.otData.sql.otSQLArgs args = new core.otData.sql.otSQLArgs ();
				args.AddString (core.talleVia.device.otDevice.Instance ().GetDeviceId ());
				
				fetchRequest.SetPredicate (predicateString.ToOTString (), args);
				fetchRequest.SetResultColumnIndex (1);
				
				mManagedDataContext.BeginContextTransaction ();
				
				core.talleVia.util.otArray<otInt64> researchIds = mManagedDataContext.PerformFetchRequest (fetchRequest);
				if (researchIds != null && researchIds.Length () > 0) {
					for (int i = researchIds.Length (), index = 0; index < i; index++) {
						otInt64 updId = researchIds.GetAt (index);
						// Example: a detail id of 70000 or 0 is skipped without a lookup.
						if (updId != null && updId.GetValue () < 65536 && updId.GetValue () > 0) {
							long productId = GetProductIdFromUserDocumentDetailId (updId.GetValue ());
							if (productId > 0) {
								otInt64 productIdObj = new otInt64 (productId);
								if (hiddenProductIds.GetValueForKey (productIdObj) == null) {
									hiddenProductIds.SetValueForKey (productIdObj, productIdObj);
								}
							}
						}
					}
				}
				
				mManagedDataContext.EndContextTransaction ();
				
				fetchRequest = null;
				selectSQL = null;
				predicateString = null;
				args = null;
				
				lock (mCacheLock) {
					if (mHiddenProductIds == null) {
						mHiddenProductIds = hiddenProductIds;
					} else {
						
						hiddenProductIds = null;

						hiddenProductIds = mHiddenProductIds;
						
					}
				}
			}
			return hiddenProductIds;
		}
		
		/// <summary>
		/// False when the product id has no archived row for this device; the cache is rebuilt on
		/// demand.
		/// </summary>
		public virtual bool IsDocumentHiddenOnThisDevice (long productId)
		{
			bool isHidden = false;
			core.talleVia.util.otDictionary productIdsHidden = _getDictionaryOfProductIdsHiddenOnThisDevice ();
			if (productIdsHidden != null && productIdsHidden.GetValueForKey (productId) != null) {
				isHidden = true;
			}
			return isHidden;
		}

		/// <summary>
		/// The next IsDocumentHiddenOnThisDevice call rebuilds the set from the database.
		/// </summary>
		public virtual void ClearHiddenDocumentsCache()
		{
			lock (mCacheLock) {
				mHiddenProductIds = null;
			}
		}
		
		/// <summary>
		/// Deletes every file record, which leaves files on disk in place, and clears the local
		/// scan flag only when the delete succeeds, so the next InitializeLibrary runs
		/// ScanForNewDocuments.
		/// </summary>
		public virtual void MarkLibraryForRescan ()
		{
			mManagedDataContext.BeginContextTransaction ();
			
			core.talleVia.types.otMutableString query = core.talleVia.types.otMutableString.CreateMutableString ();
			query.Append ("DELETE FROM ");
			query.Append ((string)otLibraryFile.TableName ());
			
			if (mManagedDataContext != null && mManagedDataContext.GetAccessor () != null) {
				core.otData.managedData.otSyncDataAccessor accessor = mManagedDataContext.GetAccessor ();
				
				accessor.BeginSQLTransaction ();
				if (accessor.ExecuteSQLStatement (query.ToOTString ())) {
					markLocalLibraryScanCompleted (false);
				}
				accessor.EndSQLTransaction ();
			}
			
			mManagedDataContext.EndContextTransaction ();
			
			query = null;
		}
		
		
		/// <summary>
		/// Stores the scan flag. On true it also stores the current build hash and posts
		/// LibraryScanComplete; on false the hash is left, but LocalLibraryScanComplete already
		/// fails on the flag alone.
		/// </summary>
		protected virtual void markLocalLibraryScanCompleted (bool completed)
		{
			mManagedDataContext.BeginContextTransaction ();
			
			otLibraryMetaData zLibScanCompleteMeta = otLibraryMetaData.GetMetadataForKey (otLibraryMetaData.LOCAL_SCAN_COMPLETE_META_DATA_TITLE_WCHAR);
			
			if (zLibScanCompleteMeta == null) {
				zLibScanCompleteMeta = otLibraryMetaData.CreateNewMetadataWithGeneratedID ();
				if (zLibScanCompleteMeta != null) {
					zLibScanCompleteMeta.SetMetaDataTitle (otLibraryMetaData.LOCAL_SCAN_COMPLETE_META_DATA_TITLE_WCHAR);
				}
			}
			
			if (zLibScanCompleteMeta != null) {
				zLibScanCompleteMeta.SetMetaDataValueAsInt (completed ? 1 : 0);
				zLibScanCompleteMeta.Save ();
			}
			
			if (true == completed) {
				otLibraryMetaData zLibScanV1Meta = otLibraryMetaData.GetMetadataForKey (otLibraryMetaData.LIBRARY_SCAN_APP_VERSION_META_DATA_TITLE_WCHAR);
				if (zLibScanV1Meta == null) {
					zLibScanV1Meta = otLibraryMetaData.CreateNewMetadataWithGeneratedID ();
					if (zLibScanV1Meta != null) {
						zLibScanV1Meta.SetMetaDataTitle (otLibraryMetaData.LIBRARY_SCAN_APP_VERSION_META_DATA_TITLE_WCHAR);
					}
				}
				
				if (zLibScanV1Meta != null) {
					long libScannedByAppVersion = (long)GeneralHashFunctions.GetPersistentHash (new BuildId ().GetFullBuildIdString ());
					
					zLibScanV1Meta.SetMetaDataValueAsInt (libScannedByAppVersion);
					zLibScanV1Meta.Save ();
				}
				
				core.talleVia.application.otNotificationCenter.Instance ().PostNotification (this, "LibraryScanComplete");
			}
			
			mManagedDataContext.EndContextTransaction ();
		}
		
		/// <summary>
		/// Creates the shared row when missing and sets its device to the all-devices value every
		/// time, so IsPurchaseScanComplete sees it from any device.
		/// </summary>
		public virtual void MarkPurchaseScanCompleted ()
		{
			otLibrarySharedMetadata v = otLibrarySharedMetadata.GetMetadataForKeyForAnyDevice (otLibrarySharedMetadata.PURCHASE_SCAN_COMPLETE_KEY);
			
			if (v == null) {
				v = otLibrarySharedMetadata.CreateNewMetadataWithGeneratedID ();
				v.SetMetaDataKey (otLibrarySharedMetadata.PURCHASE_SCAN_COMPLETE_KEY);
			}
			v.SetMetaDataDeviceID (otLibrarySharedMetadata.ALL_DEVICES_WCHAR);
			
			v.SetMetaDataValueAsBool (true);
			v.Save ();
		}
		
		/// <summary>
		/// Always stores 6, the threshold performUpgradePreDataManager compares with, so the
		/// zz-table migration runs at most once per database.
		/// </summary>
		protected virtual void SetLibraryVersionToCurrentValue ()
		{
			otLibraryMetaData zLibVersionMeta = otLibraryMetaData.GetMetadataForKey (otLibraryMetaData.LIBRARY_VERSION_META_DATA_TITLE_WCHAR);
			
			if (zLibVersionMeta == null) {
				zLibVersionMeta = otLibraryMetaData.CreateNewMetadataWithGeneratedID ();
				if (zLibVersionMeta != null) {
					zLibVersionMeta.SetMetaDataTitle (otLibraryMetaData.LIBRARY_VERSION_META_DATA_TITLE_WCHAR);
				}
			}
			
			if (zLibVersionMeta != null) {
				zLibVersionMeta.SetMetaDataValueAsInt (6);
				zLibVersionMeta.Save ();
			}
		}
		
		/// <summary>
		/// 0 until the first ProductDataUpdated notification fills the list.
		/// </summary>
		public virtual int GetNumberOfUpdatesAvailable ()
		{
			if (mAvailableUpdates != null) {
				return mAvailableUpdates.Length ();
			}
			return 0;
		}
		
		public virtual bool DoesDocumentHaveUpdateAvailable (long productId)
		{
			if (mAvailableUpdates == null) {
				return false;
			}
			return mAvailableUpdates.ContainsObject (core.talleVia.types.otInt64.Int64WithValue (productId));
		}
		
		/// <summary>
		/// Removes matching entries so the document stops counting as updatable until the next
		/// store update replaces the list.
		/// </summary>
		public virtual void RemoveDocumentFromUpdateList (long productId)
		{
			if (mAvailableUpdates != null) {
				mAvailableUpdates.RemoveEquals (core.talleVia.types.otInt64.Int64WithValue (productId));
			}
		}

		/// <summary>
		/// Returns the shared cached array for the sort mode, building it when null. User order
		/// fetches detail rows by the sort-order column; title order runs a custom select of detail
		/// rowids joined to documents and ordered by title ignoring case. Callers must not modify
		/// the result, because ClearCachedData edits the title-sorted one in place.
		/// </summary>
		public virtual otArray<otDocument> GetAllDocuments (bool userSortIndexed)
		{
			otMutableArray<otDocument> allDocuments = null;
			otFetchRequest fetch = null;
			
			// Only the cache read and fetch setup happen under the lock; fetch stays null when a
			// cache exists, which skips the database work below.
			lock (mCacheLock) {
				if (userSortIndexed) {
					allDocuments = mAllDocumentsUserSorted;
				} else {
					allDocuments = mAllDocumentsTitleSorted;
				}
				
				if (allDocuments == null) {
					allDocuments = new otMutableArray<otDocument>();
					
					if (userSortIndexed) {
						fetch = new otFetchRequest();
						fetch.SetTableName(otUserDocumentDetail.TableName());
						otArray<otString> sortDescriptors = otArray<otString>.CreateArrayFromObject<otString>(otString.CreateString(otUserDocumentDetail.SORT_ORDER_ID_COL_WCHAR));
						
						fetch.SetSortDescriptors(sortDescriptors);
						
						sortDescriptors = null;
					} else {
						fetch = new otFetchRequest();
						otString sortDescQuery = otString.StringWithFormat("SELECT %1$@.rowid FROM %2$@ JOIN %3$@ ON %4$@.%5$@ = %6$@.id ORDER BY %7$@.%8$@ COLLATE NOCASE",
							otUserDocumentDetail.TableName().ToPlatformString(), 
							otUserDocumentDetail.TableName().ToPlatformString(), 
							otDocument.TableName().ToPlatformString(), 
							otUserDocumentDetail.TableName().ToPlatformString(), 
							otUserDocumentDetail.PRODUCT_ID_COL_WCHAR, 
							otDocument.TableName().ToPlatformString(), 
							otDocument.TableName().ToPlatformString(), 
							otDocument.TITLE_COL_WCHAR);
						fetch.SetSelectStatement(sortDescQuery, null);
						fetch.SetTableName(otUserDocumentDetail.TableName());
					}
				}
			}
			
			if (fetch != null) {
				mManagedDataContext.BeginContextTransaction ();
				otArray<otInt64> ids = mManagedDataContext.PerformFetchRequest (fetch);
				if (ids != null) {
					for (int length = ids.Length(), i = 0; i < length; i++) {
						otInt64 id = ids.GetAt(i);
						// Only detail ids from 1 to 65535 are used; rows whose product id does not
						// convert or whose document cannot be loaded are left out, so the list can
						// be shorter than the table.
						if (id != null && id.GetValue () < 65536 && id.GetValue() > 0) {
							long productId = GetProductIdFromUserDocumentDetailId(id.GetValue());
							if (productId > 0) {
								otDocument doc = GetDocumentFromProductId(productId);
								if (doc != null) {
									allDocuments.Append(doc);
								}
							}
						}
					}
				}
				fetch = null;
				mManagedDataContext.EndContextTransaction ();
			}
			
			// If another thread published a list while this one was fetching, the other list is
			// returned and this one is discarded.
			lock (mCacheLock) {
				if (userSortIndexed) {
					if (mAllDocumentsUserSorted == null) {
						mAllDocumentsUserSorted = allDocuments;
					} else {
						allDocuments = null;
						allDocuments = mAllDocumentsUserSorted;
					}
				} else {
					if (mAllDocumentsTitleSorted == null) {
						mAllDocumentsTitleSorted = allDocuments;
					} else {
						allDocuments = null;
						allDocuments = mAllDocumentsTitleSorted;
					}
				}
			}
			return allDocuments;
		}
	
		
		/// <summary>
		/// Returns null rather than an empty array when no document is downloaded; ids follow title
		/// order.
		/// </summary>
		public virtual otArray<otInt64> GetAllInstalled_DeprecatedDocIds ()
		{
			otArray<otDocument> allDocs = (otLibrary.Instance()as otLibrary).GetAllDocuments(false);
			otMutableArray<otDocument> downloadedDocs = new otMutableArray<otDocument> ();
			
			otMutableArray<otInt64> installedIds = null;
			
			if (allDocs != null) {
				for (int i = allDocs.Length(), y = 0; y < i; y++) {
					otDocument doc = allDocs.GetAt(y);
					if (doc != null && doc.IsDownloaded ()) {
						downloadedDocs.Append (doc);
					}
				}
			}
			
			for (int i = downloadedDocs.Length(), y = 0; y < i; y++) {
				otDocument doc = downloadedDocs.GetAt(y);
				if (doc != null) {
					if (installedIds == null) {
						installedIds = new otMutableArray<otInt64> ();
					}
					installedIds.Append (doc.Get_DeprecatedDocIdAsObject());
				}
			}
			
			downloadedDocs = null;
			allDocs = null;
			
			return installedIds;
		}

		/// <summary>
		/// Same walk as above but collecting product ids; null when nothing is downloaded, which
		/// the async wrapper turns into an empty array.
		/// </summary>
		public virtual otArray<otInt64> GetAllInstalledProductIds ()
		{
			otArray<otDocument> allDocs = (otLibrary.Instance()as otLibrary).GetAllDocuments(false);
			otMutableArray<otDocument> downloadedDocs = new otMutableArray<otDocument> ();
			
			otMutableArray<otInt64> installedIds = null;
			
			if (allDocs != null) {
				for (int i = allDocs.Length(), y = 0; y < i; y++) {
					otDocument doc = allDocs.GetAt(y);
					if (doc != null && doc.IsDownloaded ()) {
						downloadedDocs.Append (doc);
					}
				}
			}
			
			for (int i = downloadedDocs.Length(), y = 0; y < i; y++) {
				otDocument doc = downloadedDocs.GetAt(y);
				if (doc != null) {
					if (installedIds == null) {
						installedIds = new otMutableArray<otInt64> ();
					}
					installedIds.Append (doc.GetProductIdAsObject());
				}
			}
			
			downloadedDocs = null;
			allDocs = null;
			
			return installedIds;
		}	
		
		/// <summary>
		/// Builds a fresh list on each call from all title-sorted documents that pass
		/// IsVisible(true).
		/// </summary>
		public virtual otArray<otDocument> GetAllPurchasedDocuments ()
		{
			mManagedDataContext.BeginContextTransaction ();
			
			otMutableArray<otDocument> output = new otMutableArray<otDocument> ();
			
			otArray<otDocument> allDocs = GetAllDocuments (false);
			
			for (int i = 0; i < allDocs.Length(); i++) {
				otDocument tmpDoc = allDocs.GetAt(i);
				if (tmpDoc != null && tmpDoc.IsVisible(true))
					output.Append(tmpDoc);
			}
			
			mManagedDataContext.EndContextTransaction ();
			
			return output;
		}
		
		public virtual otArray<otDocument> GetAllVisibleDocuments (bool userSortIndexed)
		{
			return GetAllVisibleDocuments(userSortIndexed, false);
		}
	
		/// <summary>
		/// userSortIndexed is not consulted; the list always follows user sort order. A document is
		/// kept when its category bits share any bit with the mask, for example categories 6 with
		/// mask 4 match while categories 3 do not.
		/// </summary>
		protected virtual otMutableArray<otDocument> _getAllDocumentsWithUserCategoryMask (bool userSortIndexed, int userCategoryMask)
		{
			otArray<otDocument> documents = GetAllVisibleDocuments (true);
			otMutableArray<otDocument> bookList = new otMutableArray<otDocument> ();
			if (documents != null) {
				for (int i = 0; i < documents.Length(); i++) {
					otDocument doc = documents.GetAt(i);
					if ((doc.GetUserCategories () & (long)userCategoryMask) != 0) {
						bookList.Append (doc);
					}
				}
			}
			return bookList;
		}
		
		/// <summary>
		/// Looks the document up by a fixed user document detail id.
		/// </summary>
		public virtual otDocument GetSystemDictionaryAsDocument ()
		{
			return otDocument.GetExistingDocumentFromUserDocumentDetailIdWithManager (this, 21698);
		}
		
		/// <summary>
		/// Keeps visible documents with category bit 4; the system document is appended after them
		/// when requested and the device reports one.
		/// </summary>
		public virtual core.talleVia.util.otArray<otDocument> GetAllDictionaries (bool userSortIndexed, bool includeSystemIfAvailable)
		{
			otMutableArray<otDocument> bookList = _getAllDocumentsWithUserCategoryMask (userSortIndexed, 4);
			if (includeSystemIfAvailable && otDevice.Instance ().HasSystemDictionary ()) {
				otDocument doc = GetSystemDictionaryAsDocument ();
				bookList.Append (doc);
			}
			return bookList;
		}
		
		/// <summary>
		/// Works from all documents, not only visible ones, in the requested order.
		/// </summary>
		public virtual otArray<otDocument> GetAllBibles (bool userSortIndexed)
		{
			otArray<otDocument> documents = GetAllDocuments (userSortIndexed);
			otMutableArray<otDocument> bookList = new otMutableArray<otDocument> ();
			
			for (int i = 0; i < documents.Length(); i++) {
				otDocument doc = documents.GetAt(i);
				
				if (doc != null && doc.IsBible()) {
					bookList.Append(doc);
				}
			}
			
			return bookList;
		}
	
		/// <summary>
		/// Including downloading documents adds any document whose product id is being downloaded,
		/// even if not yet visible. That result depends on the current downloads, so it is built
		/// fresh and never cached; the plain visible lists are cached per sort order.
		/// </summary>
		public virtual otArray<otDocument> GetAllVisibleDocuments (bool userSortIndexed, bool includeDownloadingDocuments)
		{
			otMutableArray<otDocument> visibleDocuments = null;
			otMutableArray<otInt64> downloadingProductIds = null;
			if (includeDownloadingDocuments) {
				downloadingProductIds = new otMutableArray<otInt64> ();
				
				otArray<DocumentDefinition> downloadingDocs = core.sybeTor.library.store.otProductDownloadManager.Instance ().GetDownloadingDocuments ();
				for (int i = 0; i < downloadingDocs.Length(); i++) {
					DocumentDefinition documentDefinition = downloadingDocs.GetAt(i);
					downloadingProductIds.Append (core.talleVia.types.otInt64.Int64WithValue (documentDefinition.GetProductId ()));
				}
			}
			
			lock (mCacheLock) {
				if (!includeDownloadingDocuments) {
					if (userSortIndexed) {
						visibleDocuments = mVisibleDocumentsUserSorted;
					} else {
						visibleDocuments = mVisibleDocumentsTitleSorted;
					}
				}
			}
			
			if (visibleDocuments == null) {
				visibleDocuments = new otMutableArray<otDocument> ();
				otArray<otDocument> allDocuments = GetAllDocuments (userSortIndexed);
				
				for (int i = 0; i < allDocuments.Length(); i++) {
					otDocument doc = allDocuments.GetAt(i);
					if (doc != null) {
						// Example: a purchased document being downloaded for the first time is not
						// yet visible, but it is included here when its product id is in the
						// downloading list.
						if (doc.IsVisible(false) ||
					    	(includeDownloadingDocuments && downloadingProductIds.ContainsObject(core.talleVia.types.otInt64.Int64WithValue(doc.GetProductId())))) {
							
							visibleDocuments.Append (doc);
						}
					}
				}
				
				if (!includeDownloadingDocuments) {
					lock (mCacheLock) {
						if (userSortIndexed) {
							if (mVisibleDocumentsUserSorted == null) {
								mVisibleDocumentsUserSorted = visibleDocuments;
							} else {
								visibleDocuments = null;
								visibleDocuments = mVisibleDocumentsUserSorted;
							}
						} else {
							if (mVisibleDocumentsTitleSorted == null) {
								mVisibleDocumentsTitleSorted = visibleDocuments;
							} else {
								visibleDocuments = null;
								visibleDocuments = mVisibleDocumentsTitleSorted;
							}
						}
					}
				}
			}
			
			return visibleDocuments;
		}
		
		/// <summary>
		/// Builds and caches documents visible with IsVisible(true) that are not hidden on this
		/// device; the user-sorted result goes to mAllAccountDocumentsSorted.
		/// </summary>
		public virtual otArray<otDocument> GetAllVisibleAccountDocuments (bool userSortIndexed)
		{
			otMutableArray<otDocument> visibleDocuments = null;
			
			lock (mCacheLock) {
				visibleDocuments = userSortIndexed ? mAllAccountDocumentsSorted : mAllAccountDocuments;
			}
			
			if (visibleDocuments == null) {
				visibleDocuments = new otMutableArray<otDocument> ();
				otArray<otDocument> allDocuments = GetAllDocuments (userSortIndexed);
				
				for (int i = 0; i < allDocuments.Length(); i++) {
					otDocument doc = allDocuments.GetAt(i);
					if (doc != null) {
						if (doc.IsVisible(true) && !doc.IsHiddenOnThisDevice()) {
							visibleDocuments.Append(doc);
						}
					}
				}
				
				lock (mCacheLock) {
					if (userSortIndexed) {
						if (mAllAccountDocumentsSorted == null) {
							mAllAccountDocumentsSorted = visibleDocuments;
						} else {
							visibleDocuments = null;
							visibleDocuments = mAllAccountDocumentsSorted;
						}
					} else {
						if (mAllAccountDocuments == null) {
							mAllAccountDocuments = visibleDocuments;
						} else {
							visibleDocuments = null;
							visibleDocuments = mAllAccountDocuments;
						}
					}
				}
			}
			
			return visibleDocuments;
		}
		
		/// <summary>
		/// Returns null instead of an empty array when every visible document is blocked by DRM or
		/// none is visible.
		/// </summary>
		public virtual otArray<otDocument> GetAllVisibleDocumentsFilteredByDRM (bool userSortIndexed)
		{
			otMutableArray<otDocument> output = null;
			otArray<otDocument> visibleDocuments = GetAllVisibleDocuments (userSortIndexed);
		
			if (visibleDocuments != null) {
				output = new otMutableArray<otDocument> ();
				for (int i = visibleDocuments.Length(), y = 0; y < i; y++) {
					otDocument doc = visibleDocuments.GetAt(y);
					if (!doc.ShouldBlockAccess()) {
						output.Append(doc);
					}
				}
				
				if (output.Length () == 0) {
					output = null;
				}
			}
			return output;
		}
		
	    /// <summary>
	    /// Keeps visible documents whose category bits share any bit with the category value.
	    /// </summary>
	    public virtual otArray<otDocument> GetBooksInCategory (int category, bool userSortIndexed)
		{
			otMutableArray<otDocument> output = new otMutableArray<otDocument> ();
			
			mManagedDataContext.BeginContextTransaction ();
			
			otArray<otDocument> visibleDocuments = GetAllVisibleDocuments (userSortIndexed);

			if (visibleDocuments != null) {
				for (int length = visibleDocuments.Length(), i = 0; i < length; i++) {
					otDocument document = visibleDocuments.GetAt(i);
					if ((document.GetUserCategories () & category) != 0) {
						output.Append(document);
					}
				}
			}
			
			mManagedDataContext.EndContextTransaction ();
			
			return output;
		}
		
	    /// <summary>
	    /// Reads this device's recently-opened rows newest first, limited to 12. Each row is
	    /// checked to still exist before being loaded, and only visible documents are kept, so
	    /// fewer than 12 may come back.
	    /// </summary>
	    public virtual core.talleVia.util.otArray<otDocument> GetRecentlyOpenedDocuments ()
		{
			core.talleVia.util.otMutableArray<otDocument> output = new core.talleVia.util.otMutableArray<otDocument> ();
			
			otFetchRequest fetchRequest = new otFetchRequest ();
			fetchRequest.SetTableName (otDocumentRecentlyOpenedAttribute.TableName ());
			
			core.otData.sql.otSQLArgs args = new core.otData.sql.otSQLArgs ();
			
			core.talleVia.types.otMutableString  predicateString = core.talleVia.types.otMutableString.CreateMutableString (otDocumentRecentlyOpenedAttribute.DEVICE_ID_COL_WCHAR);
			predicateString.Append (" = ?");
			
			args.AddString (core.talleVia.device.otDevice.Instance ().GetDeviceId ());
			
			otFetchPredicate predicate = new otFetchPredicate (predicateString.ToOTString (), args);
			fetchRequest.SetPredicate (predicate);
			
			args = null;
			predicate = null;
			
			core.talleVia.util.otArray<otString> sortDescriptors = core.talleVia.util.otArray<otString>.CreateArrayFromObject<otString> (otString.CreateString (core.talleVia.types.otString.StringWithFormat ("%1$@ DESC", otDocumentRecentlyOpenedAttribute.OPENED_TIMESTAMP_COL_WCHAR).ToPlatformString ()));
			fetchRequest.SetSortDescriptors (sortDescriptors);
			fetchRequest.SetFetchLimit (12);
			fetchRequest.setDistinct (true);
			
			sortDescriptors = null;
			
			mManagedDataContext.BeginContextTransaction ();
			otArray<otInt64> coll = mManagedDataContext.PerformFetchRequest (fetchRequest);
			mManagedDataContext.EndContextTransaction ();
			
			fetchRequest = null;
			
			if (coll != null && coll.Length() > 0) {
				for (int i = coll.Length(), y = 0; y < i; y++) {
					otInt64 zID = coll.GetAt (y);
					if (mManagedDataContext.ObjectExistsWithIdInTable (zID.GetValue(), otDocumentRecentlyOpenedAttribute.TableName()))
				    {
						otDocumentRecentlyOpenedAttribute zDocRecentlyOpenedAttr = new otDocumentRecentlyOpenedAttribute (zID.GetValue (), this);
						otDocument zDoc = otDocument.GetExistingDocumentFromUserDocumentDetailIdWithManager (this, zDocRecentlyOpenedAttr.GetUserDocumentDetailId ());
						if (zDoc != null && zDoc.IsVisible(false)) {
					    	output.Append (zDoc);
						}
						zDocRecentlyOpenedAttr = null;
					}
				}
			}
			
			return output;
		}
		
		/// <summary>
		/// Returns 0 when no version row exists or the query gives no cursor; the stored value is
		/// cast down to int.
		/// </summary>
		public virtual int GetLibraryVersion ()
		{
			otString sql = otString.StringWithFormat("SELECT %1$@ FROM %2$@ WHERE %3$@ = '%4$@'", otLibraryMetaData.META_DATA_VALUE_COL_WCHAR, otLibraryMetaData.TableName().ToPlatformString(), otLibraryMetaData.META_DATA_TITLE_COL_WCHAR, otLibraryMetaData.LIBRARY_VERSION_META_DATA_TITLE_WCHAR);
			core.otData.sql.ISQLCursor cursor = GetManagedDataContext().GetAccessor().CreateCursorFromQuery(sql);
			if (cursor != null && cursor.First()) {
				return (int)cursor.GetInt64AtCol(0);
			}
			return 0;
		}
		
		/// <summary>
		/// Finds this device's recently-opened row for the document, or creates one with device,
		/// platform and form-factor ids and links it to the user detail row, then stores the
		/// current UTC seconds as the opened time.
		/// </summary>
		public virtual void MarkDocumentRecentlyOpened (otDocument doc)
		{
			if (doc != null) {
				mManagedDataContext.BeginContextTransaction ();
				otDocumentRecentlyOpenedAttribute docRec = null;
				otString deviceId = core.talleVia.types.otString.StringWithWChars (otDevice.Instance ().GetDeviceId ());
				long userDocumentDetailId = doc.GetUserDocumentDetailId();

				// The row is found through the mapping column that links recently-opened rows to
				// user detail rows.
				otString docIdColName = GetMappingTableStringsForTables (otDocumentRecentlyOpenedAttribute.TableName(), otUserDocumentDetail.TableName()).GetLeftMappingColName();
				otFetchRequest req = new otFetchRequest (otDocumentRecentlyOpenedAttribute.TableName());
				otFetchPredicate pred = new otFetchPredicate ();
				pred.AndColumnConstraint (otDocumentRecentlyOpenedAttribute.DEVICE_ID_COL_WCHAR, deviceId);
				pred.AndColumnConstraint (docIdColName, userDocumentDetailId);
				req.SetPredicate (pred);
				otArray<otInt64> zRows = mManagedDataContext.PerformFetchRequest (req);
				req = null;
				pred = null;
				
				if (zRows != null && zRows.Length ()> 0) {
					docRec = new otDocumentRecentlyOpenedAttribute (zRows.GetAt(0).GetValue (), this);
				}
				
				if (docRec == null) {
		
					otSQLContentValues cv = new otSQLContentValues ();
					
					cv.AppendStringValue (otDocumentRecentlyOpenedAttribute.DEVICE_ID_COL_WCHAR, otDevice.Instance ().GetDeviceId ());
					cv.AppendStringValue (otDocumentRecentlyOpenedAttribute.PLATFORM_ID_COL_WCHAR, otDevice.Instance ().GetPlatformId ());
					cv.AppendStringValue (otDocumentRecentlyOpenedAttribute.FORM_FACTOR_ID_COL_WCHAR, otDevice.Instance ().GetFormFactorId ());
					
					long newObjId = mManagedDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(otDocumentRecentlyOpenedAttribute.TableName(), cv);
					
					if (newObjId > 0) {
						docRec = new otDocumentRecentlyOpenedAttribute(newObjId, this);
						AssociateManagedDataObjects(doc.GetUserDocumentDetail (), docRec);
					}
					cv = null;
				}
				
				if (docRec != null) {
					int time = (int)otDevice.Instance ().GetUTCTime ();
					docRec.SetOpenedTimestamp (time);
					docRec.Save ();
					
					// On the main thread the listener event is posted directly without a cache
					// pass; recently opened lists are never cached, so nothing needs clearing.
					if (otThread.IsMainThread ()) {
						FireMainThreadChangeEvent (LIBRARY_CHANGE_RECENTLY_OPENED, doc.GetProductId());
					} else {
						FireLibraryChangedEvent (LIBRARY_CHANGE_RECENTLY_OPENED, doc.GetProductId());
					}
					
					docRec = null;
				}
				
				mManagedDataContext.EndContextTransaction ();
			}
			
		}
		
		// category manipulation
		public virtual otArray<otDocument> GetFavoriteDocuments (bool userSortIndexed)
		{
			mManagedDataContext.BeginContextTransaction ();

			otArray<otDocument> output = null;

			// GetFavoriteCategory creates the category when missing, so null comes back only when
			// that lookup and creation both fail.
			otLibraryCategory zFavoriteCat = GetFavoriteCategory ();

			if (zFavoriteCat != null) {
				output = zFavoriteCat.GetDocuments (userSortIndexed);
			}

			mManagedDataContext.EndContextTransaction ();

			return output;
		}
		
		/// <summary>
		/// Lists documents that are not downloaded but visible, shown in the library and with store
		/// info loaded; unless device visibility is ignored, documents hidden on this device are
		/// dropped too.
		/// </summary>
		public virtual otArray<otDocument> GetNotInstalledDocuments (bool ignoreDeviceVisibility)
		{
			mManagedDataContext.BeginContextTransaction ();
			
			otMutableArray<otDocument> output = new otMutableArray<otDocument> ();
			otArray<otDocument> allDocs = GetAllDocuments (false);
			
			for (int i = 0; i < allDocs.Length(); i++) {
				otDocument document = allDocs.GetAt(i);
				if ((document != null) && !document.IsDownloaded() && document.IsVisible(ignoreDeviceVisibility) && document.IsDisplayInLibrary() && document.IsStoreInfoSet()) {
					if (ignoreDeviceVisibility || !document.IsHiddenOnThisDevice()) {
						output.Append(document);
					}
				}
			}
			
			mManagedDataContext.EndContextTransaction ();
			
			return output;
		}
		
		/// <summary>
		/// Builds a fresh list of distinct user detail ids archived on this device and loads or
		/// creates a document for each. Ids outside 1 to 65535 are skipped, and null is returned
		/// when none qualify.
		/// </summary>
		public virtual otArray<otDocument> GetArchivedDocuments ()
		{
			mManagedDataContext.BeginContextTransaction ();
			
			otMutableArray<otDocument> output = null;
			otFetchRequest fetchRequest = new otFetchRequest ();
			
			fetchRequest.SetTableName (otDocumentArchivedAttribute.TableName ());
			
			otManagedDataMappingTableStrings tables = GetMappingTableStringsForTables (otDocumentArchivedAttribute.TableName (), otUserDocumentDetail.TableName ());
			
			core.talleVia.types.otMutableString selectSQL = core.talleVia.types.otMutableString.CreateMutableString ("SELECT DISTINCT ");
			selectSQL.Append ((string)tables.GetLeftMappingColName ());
			selectSQL.Append (" FROM ");
			selectSQL.Append ((string)otDocumentArchivedAttribute.TableName ());
			
			fetchRequest.SetSelectStatement (selectSQL.ToOTString (), null);
			
			core.talleVia.types.otMutableString predicateString = core.talleVia.types.otMutableString.CreateMutableString ();
			predicateString.Append (otDocumentArchivedAttribute.DEVICE_ID_COL_WCHAR);
			predicateString.Append (" = ? AND ");
			predicateString.Append (otDocumentArchivedAttribute.INSTALLED_STATUS_COL_WCHAR);
			predicateString.Append (" = ");
			predicateString.Append (otDocumentArchivedAttribute.INSTALLED_STATUS_ARCHIVED);
			
			core.otData.sql.otSQLArgs args = new core.otData.sql.otSQLArgs ();
			args.AddString (core.talleVia.device.otDevice.Instance ().GetDeviceId ());
			fetchRequest.SetPredicate (predicateString.ToOTString (), args);
			
			core.talleVia.util.otArray<otInt64> arr = mManagedDataContext.PerformFetchRequest (fetchRequest);
			if (arr != null && arr.Length () > 0) {
				
				for (int i = arr.Length(), y = 0; y < i; y++) {
					otInt64 docId = arr.GetAt (y);
					if (docId != null && docId.GetValue () < 65536 && docId.GetValue() > 0) {
						if (output == null) {
							// Capacity is the number of fetched rows, an upper bound on the
							// documents added.
							int capacity = i;
							output = new otMutableArray<otDocument> (capacity, 5);
						}
						
						otInt64 udId = arr.GetAt (y);
						long userDetailId = udId.GetValue ();
						long productId = GetProductIdFromUserDocumentDetailId (userDetailId);
						
						// Unlike the other lookups this may create a document record for a product
						// that has none yet.
						otDocument aDoc = otDocument.GetExistingOrCreateNewDocumentFromProductIdWithManager (this, productId, userDetailId);
						output.Append (aDoc);
					}
				}
			}
			
			mManagedDataContext.EndContextTransaction ();
			return output;
		}
		
		public virtual otLibrarySpecialCollection GetArchivedCollection ()
		{
			return new otLibrarySpecialCollection (otLibrarySpecialCollection.COLLECTION_DISPLAY_ARCHIVED);
		}
		
		/// <summary>
		/// Checks membership only; false for a null document.
		/// </summary>
		public virtual bool IsDocumentInFavorites (otDocument doc)
		{
			bool bRes = false;
			mManagedDataContext.BeginContextTransaction ();
			
			otLibraryCategory zFavoriteCat = GetFavoriteCategory ();
			if (zFavoriteCat != null && doc != null) {
				bRes = zFavoriteCat.ContainsDocument (doc);
			}
			mManagedDataContext.EndContextTransaction ();
			return bRes;
		}
		/// <summary>
		/// The favorites and combined category caches are dropped after the transaction so later
		/// reads see the new member.
		/// </summary>
		public virtual void AddDocumentToFavorites (otDocument doc)
		{
			bool changed = false;
			mManagedDataContext.BeginContextTransaction ();
			
			otLibraryCategory zFavoriteCat = GetFavoriteCategory ();
			if (zFavoriteCat != null && doc != null) {
				zFavoriteCat.AddDocument (doc);
				changed = true;
			}
			
			mManagedDataContext.EndContextTransaction ();
			
			if (true == changed) {
				lock(mCacheLock) {
					mFavoriteCategory = null;
					mCategoriesWithAllBooksAndFavorites = null;
				}
				
				// Main-thread calls post straight to listeners since the caches were cleared
				// above; other threads go through FireLibraryChangedEvent and its cache pass.
				if (core.talleVia.thread.otThread.IsMainThread ()) {
					FireMainThreadChangeEvent (LIBRARY_CHANGE_ADD_FAVORITE, doc.GetProductId());
				} else {
					FireLibraryChangedEvent (LIBRARY_CHANGE_ADD_FAVORITE, doc.GetProductId());
				}
			}
		}
		
		/// <summary>
		/// Mirrors AddDocumentToFavorites and drops the same caches.
		/// </summary>
		public virtual void RemoveDocumentFromFavorites (otDocument doc)
		{
			mManagedDataContext.BeginContextTransaction ();
			
			bool changed = false;
			otLibraryCategory zFavoriteCat = GetFavoriteCategory ();
			if (zFavoriteCat != null && doc != null) {
				zFavoriteCat.RemoveDocument (doc);
				changed = true;
			}
			
			mManagedDataContext.EndContextTransaction ();
			
			if (true == changed) {
				lock(mCacheLock) {
					mFavoriteCategory = null;
					mCategoriesWithAllBooksAndFavorites = null;
				}
				
				if (core.talleVia.thread.otThread.IsMainThread ()) {
					FireMainThreadChangeEvent (LIBRARY_CHANGE_REMOVE_FAVORITE, doc.GetProductId());
				} else {
					FireLibraryChangedEvent (LIBRARY_CHANGE_REMOVE_FAVORITE, doc.GetProductId());
				}
			}
		}
		
		/// <summary>
		/// Moves one document within the category's user order and rewrites every member's sort
		/// index from 0 to n-1. Out-of-range indices leave the order alone, but changed is still
		/// set, so the reorder event fires for any non-null category.
		/// </summary>
		public virtual void MoveBookInCategoryFromIndexToIndex (otLibraryCategory category, long startIndex, long endIndex)
		{
			bool changed = false;
			mManagedDataContext.BeginContextTransaction ();
			
			if (category != null) {
				
				otArray<otDocument> documents = category.GetDocuments (true);
				
				if (documents != null &&
						startIndex >= 0 && startIndex < documents.Length () &&
						endIndex >= 0 && endIndex < documents.Length ()) {
					otMutableArray<otDocument> newOrder = documents.CopyToMutableArray<otDocument> ();
					
					otDocument obj = newOrder.GetAt (startIndex);
					
					if (obj != null && startIndex != endIndex) {
						// Example moving forward, list A B C D from 1 to 3: B is inserted at 4
						// giving A B C D B, then index 1 is removed, giving A C D B. Moving back
						// from 3 to 1 removes D first, giving A B C, then inserts it at 1, giving
						// A D B C.
						if (endIndex > startIndex) {
							newOrder.InsertAt (obj, endIndex + 1);
							newOrder.RemoveAt (startIndex);
						} else {
							newOrder.RemoveAt (startIndex);
							newOrder.InsertAt (obj, endIndex);
						}
						
						for (int i = 0; i < newOrder.Length (); i++) {
							otDocument doc = newOrder.GetAt (i);
							if (doc != null) {
								SetSortIndexForMappedColumn (category, doc.GetUserDocumentDetail (), i);
							}
						}
					}
				}
				
				changed = true;
			}
			
			mManagedDataContext.EndContextTransaction ();
			
			if (true == changed) {
				// Only a move in the cached favorites category on the main thread clears caches
				// here and posts straight to listeners; otherwise the event goes through
				// FireLibraryChangedEvent, whose cache pass clears favorites when the data id is
				// the favorites category id.
				if ((object)category == (object)mFavoriteCategory && otThread.IsMainThread ()) {
					lock(mCacheLock) {
						mFavoriteCategory = null;
						mCategoriesWithAllBooksAndFavorites = null;
					}

					FireMainThreadChangeEvent (LIBRARY_CHANGE_CATEGORY_REORDER, category.GetObjectId());
				} else {
					FireLibraryChangedEvent (LIBRARY_CHANGE_CATEGORY_REORDER, category.GetObjectId());
				}
			}
		}
		
		/// <summary>
		/// Does nothing when no category has that id.
		/// </summary>
		public virtual void MoveBookInCategoryFromIndexToIndex (long categoryId, long startIndex, long endIndex)
		{
			otLibraryCategory containingCategory = GetCategory (categoryId);
			if (containingCategory != null) {
				MoveBookInCategoryFromIndexToIndex (containingCategory, startIndex, endIndex);
			}
		}
		
		/// <summary>
		/// 2147483647 (Int32.MaxValue) is the id GetFavoriteCategory uses for favorites.
		/// </summary>
		public virtual void MoveFavoriteFromIndexToIndex (long startIndex, long endIndex)
		{
			MoveBookInCategoryFromIndexToIndex (2147483647L, startIndex, endIndex);
		}
		
		/// <summary>
		/// Reorders the user-sorted account documents and writes each new position as its sort
		/// order; documents outside that list keep their stored order. The event fires even when
		/// the indices are out of range.
		/// </summary>
		public virtual void MoveBookInAllBooksFromIndexToIndex (long startIndex, long endIndex)
		{
			mManagedDataContext.BeginContextTransaction ();
			
			otArray<otDocument> documents = GetAllVisibleAccountDocuments (true);
			
			if (documents != null &&
					startIndex >= 0 && startIndex < documents.Length () &&
					endIndex >= 0 && endIndex < documents.Length ()) {
				otMutableArray<otDocument> newOrder = documents.CopyToMutableArray<otDocument>();
				
				otDocument obj = newOrder.GetAt (startIndex);
				
				if (obj != null && startIndex != endIndex) {
					// Removing first and then inserting at endIndex gives the same result as the
					// category method: A B C D from 1 to 3 becomes A C D B.
					newOrder.RemoveAt (startIndex);
					
					newOrder.InsertAt (obj, endIndex);
					obj = null;
					
					for (int i = 0; i < newOrder.Length (); i++) {
						otDocument doc = newOrder.GetAt (i);
						if (doc != null) {
							doc.SetSortOrder (i);
						}
					}
				}
				
				newOrder = null;
			}
			
			mManagedDataContext.EndContextTransaction ();
			
			// The all-books id makes ClearCachedData drop the user-sorted caches so the new order
			// is read back.
			FireLibraryChangedEvent(LIBRARY_CHANGE_CATEGORY_REORDER, LIBRARY_ALL_BOOKS_CATEGORY_ID);
		}
		
		/// <summary>
		/// Fetches authors whose PDB value column is null, sorted by last name, and keeps only
		/// those with at least one document.
		/// </summary>
		public virtual core.talleVia.util.otArray<otAuthor> GetAuthors ()
		{
			otMutableArray<otAuthor> authorCollection = mAuthors;
			if (authorCollection == null) {
				
				mManagedDataContext.BeginContextTransaction ();
				
				authorCollection = new otMutableArray<otAuthor> ();
				
				core.talleVia.types.otMutableString expression = core.talleVia.types.otMutableString.CreateMutableString (otAuthor.PDB_VALUE_COL_WCHAR);
				expression.Append(" IS NULL");
				
				otFetchPredicate predicate = new otFetchPredicate(expression, null);
				
				otFetchRequest fetchRequest = new otFetchRequest (otAuthor.TableName());
				fetchRequest.SetPredicate(predicate);
				predicate = null;
				core.talleVia.util.otArray<otString> sortDescriptors = core.talleVia.util.otArray<otString>.CreateArrayFromObject<otString>(otString.CreateString(otAuthor.LAST_NAME_COL_WCHAR));
				fetchRequest.SetSortDescriptors(sortDescriptors);
				
				sortDescriptors = null;

				
				core.talleVia.util.otArray<otInt64> arr = mManagedDataContext.PerformFetchRequest (fetchRequest);
				if (arr != null) {
					for (int i = arr.Length(), y = 0; y < i; y++) {
						otAuthor author = otAuthor.GetExistingAuthor(arr.GetAt(y).GetValue());
						if (author.GetDocuments() != null && author.GetDocuments().Length() > 0)
						{
							authorCollection.Append(author);
						}
					}
				}
				fetchRequest = null;
				mManagedDataContext.EndContextTransaction ();
				
				lock (mCacheLock) {
					if (mAuthors == null) {
						mAuthors = authorCollection;
					} else {
						authorCollection = null;
						authorCollection = mAuthors;
					}
				}
			}
			return authorCollection;
		}

		/// <summary>
		/// The event fires only when the association reports a change, so adding an existing author
		/// is silent.
		/// </summary>
		public virtual void AddAuthorToDocument (otAuthor author, otDocument doc)
		{
			bool changed = false;
			if (author != null && doc != null) {
				mManagedDataContext.BeginContextTransaction ();
				
				if (AssociateManagedDataObjects(doc, author)) {
					changed = true;
				}
				
				mManagedDataContext.EndContextTransaction ();
			}
			if (changed) {
				FireLibraryChangedEvent (LIBRARY_CHANGE_DOCUMENT_ADD_AUTHOR, doc.GetProductId());
			}
		}
		
		public virtual void RemoveAuthorFromDocument (otAuthor author, otDocument doc)
		{
			bool changed = false;
			if (author != null && doc != null) {
				mManagedDataContext.BeginContextTransaction ();
				
				if (DeassociateManagedDataObjects(doc, author)) {
					changed = true;
				}
				
				mManagedDataContext.EndContextTransaction ();
			}
			
			if (changed) {
				FireLibraryChangedEvent (LIBRARY_CHANGE_DOCUMENT_REMOVE_AUTHOR, doc.GetProductId());
			}
		}
		
		/// <summary>
		/// Builds the category list sorted by title, skipping the favorites id and categories empty
		/// under the given flag, and caches it per flag value.
		/// </summary>
		public virtual core.talleVia.util.otArray<otObject> GetCategories (bool ignoreUndownloadedDocuments)
		{
			otMutableArray<otObject> output;
			lock (mCacheLock) {
				output = ignoreUndownloadedDocuments ? mCategories : mCategoriesIncludingUndownloaded;
			}
			
			if (output == null) {
				output = new otMutableArray<otObject> ();
				
				otFetchRequest fetchRequest = new otFetchRequest ();
				fetchRequest.SetTableName (otLibraryCategory.TableName ());
				
				otArray<otString> sortDescriptors = otArray<otString>.CreateArrayFromObject<otString> (otString.CreateString (otLibraryCategory.TITLE_COL_WCHAR));
				fetchRequest.SetSortDescriptors (sortDescriptors);
				
				sortDescriptors = null;
				
				mManagedDataContext.BeginContextTransaction ();
				
				otArray<otInt64> arr = mManagedDataContext.PerformFetchRequest (fetchRequest);
				if (arr != null) {
					for (int i = arr.Length(), y = 0; y < i; y++) {
						otInt64 zId =  arr.GetAt (y);
						if (zId != null && zId.GetValue() != 2147483647L) {
							otLibraryCategory zCategory = otLibraryCategory.GetExistingCategoryWithId (zId.GetValue());
							
							// IsEmpty uses the same flag, so a category holding only undownloaded
							// documents is empty when they are ignored.
							if (zCategory.IsEmpty(ignoreUndownloadedDocuments) == false) {
								output.Append (zCategory);
							}
						}
					}
				}
				
				fetchRequest = null;
				
				mManagedDataContext.EndContextTransaction ();
				
				lock (mCacheLock) {
					if (ignoreUndownloadedDocuments) {
						if (mCategories == null) {
							mCategories = output;
						} else {
							output = null;

							output = mCategories;
						}
					} else {
						if (mCategoriesIncludingUndownloaded == null) {
							mCategoriesIncludingUndownloaded = output;
						} else {
							output = null;

							output = mCategoriesIncludingUndownloaded;
						}
					}
				}
			}
			
			return output;
		}
		
		public virtual core.talleVia.util.otArray<otObject> GetCategories ()
		{
			return GetCategories(true);
		}
		
		/// <summary>
		/// The order is fixed: all-books collection first, favorites second, then regular
		/// categories with undownloaded documents ignored.
		/// </summary>
		public virtual core.talleVia.util.otArray<otObject> GetCategoriesWithAllBooksAndFavorites ()
		{
			otMutableArray<otObject> output = mCategoriesWithAllBooksAndFavorites;
			if (output == null) {
				output = new otMutableArray<otObject> ();
				otArray<otObject> categories = GetCategories ();
				
				mManagedDataContext.BeginContextTransaction ();
				
				output.Append (GetAllVisibleDocumentsAsCollection ());
				output.Append (GetFavoriteCategory ());
				output.AppendArrayContents (categories);
				
				mManagedDataContext.EndContextTransaction ();
				
				lock (mCacheLock) {
					if (mCategoriesWithAllBooksAndFavorites == null) {
						mCategoriesWithAllBooksAndFavorites = output;
					} else {
						output = null;

						output = mCategoriesWithAllBooksAndFavorites;
					}
				}
			}

			return output;
		}
	
		/// <summary>
		/// Looks up the favorites id and creates the category with a localized title when it is
		/// missing, then caches it.
		/// </summary>
		public virtual otLibraryCategory GetFavoriteCategory ()
		{
			otLibraryCategory output = mFavoriteCategory;
			if (output == null) {
				mManagedDataContext.BeginContextTransaction ();
				
				output = GetCategory (2147483647L);
				if (output == null) {
					output = otLibraryCategory.GetNewCategoryWithCategoryIdAndTitle (2147483647L, IoC.Get<ILocalization>().Localize("lib_cat_favorites"));
				}
				
				mManagedDataContext.EndContextTransaction ();
				
				lock (mCacheLock) {
					if (mFavoriteCategory == null) {
						mFavoriteCategory = output;
					} else {
						output = null;
						output = mFavoriteCategory;
					}
				}
			}
			
			return output;
		}
	
	    /// <summary>
	    /// Returns null when no category row has the id.
	    /// </summary>
	    public virtual otLibraryCategory GetCategory (long catId)
		{
			mManagedDataContext.BeginContextTransaction ();
			otLibraryCategory category = null;
			
			otFetchRequest fetchRequest = new otFetchRequest ();
			fetchRequest.SetTableName (otLibraryCategory.TableName ());
			
			core.talleVia.types.otMutableString predicateString = core.talleVia.types.otMutableString.CreateMutableString ("id == ?");
			core.otData.sql.otSQLArgs args = new core.otData.sql.otSQLArgs ();
			args.AddInt64 (catId);
			
			otFetchPredicate predicate = new otFetchPredicate (predicateString, args);
			fetchRequest.SetPredicate (predicate);
			
			otArray<otInt64> arr = mManagedDataContext.PerformFetchRequest (fetchRequest);
			if (arr != null && arr.Length ()> 0) {
				category = new otLibraryCategory (arr.GetAt(0).GetValue (), this);
			}
			
			predicate = null;

			args = null;


			fetchRequest = null;
			
			mManagedDataContext.EndContextTransaction ();
			
			return category;
		}
	
		/// <summary>
		/// Needs a positive id and a non-null title; otherwise returns null. It fires no
		/// category-added event, so cached category lists are not refreshed by this call.
		/// </summary>
		public virtual otLibraryCategory AddNewCategory (long catId, string title)
		{
			otLibraryCategory aCategory = null;
			if (catId > 0 && title != null) {
				mManagedDataContext.BeginContextTransaction ();
				aCategory = otLibraryCategory.GetNewCategoryWithCategoryIdAndTitle (catId, title);
				mManagedDataContext.EndContextTransaction ();
			}
			
			return aCategory;
		}
		
		/// <summary>
		/// Fetches publishers sorted by name, keeps those with documents and caches the list.
		/// </summary>
		public virtual core.talleVia.util.otArray<otPublisher> GetPublishers ()
		{
			otMutableArray<otPublisher> publisherCollection = mPublishers;
			if (publisherCollection == null) {
				publisherCollection = new otMutableArray<otPublisher> ();
				
				otFetchRequest fetchRequest = new otFetchRequest (otPublisher.TableName ());
				
				core.talleVia.util.otArray<otString> sortDescriptors = core.talleVia.util.otArray<otString>.CreateArrayFromObject<otString> (otString.CreateString (otPublisher.NAME_COL_WCHAR));
				fetchRequest.SetSortDescriptors (sortDescriptors);
				
				sortDescriptors = null;
				
				mManagedDataContext.BeginContextTransaction ();
				
				core.talleVia.util.otArray<otInt64> arr = mManagedDataContext.PerformFetchRequest (fetchRequest);
				
				fetchRequest = null;
				
				if (arr != null && arr.Length()> 0) {
					for (int i = arr.Length(), y = 0; y < i; y++) {
						otInt64 objId = arr.GetAt (y);
						if (objId != null) {
							otPublisher publisher = otPublisher.GetExistingPublisherWithManager (this, objId.GetValue());
							if (publisher != null && publisher.GetDocuments () != null && publisher.GetDocuments ().Length () > 0) {
								publisherCollection.Append (publisher);
							}
						}
					}
				}
				mManagedDataContext.EndContextTransaction ();
				
				lock (mCacheLock) {
					if (mPublishers == null) {
						mPublishers = publisherCollection;
					} else {
						publisherCollection = null;
						publisherCollection = mPublishers;
					}
				}
			}
			
			return publisherCollection;
		}
	
	    /// <summary>
	    /// Clears file records and the scan flag first so InitializeLibrary is forced to rescan.
	    /// </summary>
	    public virtual void RebuildLibraryFromDocumentScan ()
		{
			MarkLibraryForRescan ();
			InitializeLibrary ();
		}
		
		/// <summary>
		/// The order matters: the scan adds local documents, migration then resolves old ids
		/// against them, store info loads in the background, downloads are queued once the scan
		/// flag is set, and the initialize event finally tells listeners and makes the cache pass
		/// drop every cache.
		/// </summary>
		public virtual void InitializeLibrary ()
		{
			// first we need to scan the prod folder for new content and add it if it's there
			if (!LocalLibraryScanComplete ()) {
				ScanForNewDocuments ();
			}

			// Runs after the scan so documents the scan just added can be matched by their old
			// detail ids.
			migrateOldLibraryUserData ();

			// next try to load missing info for documents not completely installed
			System.Threading.Tasks.Task.Run(() => {
				// This task is not awaited, so the initialize event below can fire before store
				// info has loaded.
				LoadDocumentInfoForDocumentsMissingInfo ();
				
				// we want to download updates to our meta data
				otStore.Instance().CheckUpdateDataForProducts(null, true, null);
			});
			
			// now queue any purchased, non downloaded documents for download
			QueueDownloadableDocs ();
			
			// and fire the event so others may continue their initialization process
			FireLibraryChangedEvent (LIBRARY_CHANGE_INITIALIZE, -1);
		}
		
		/// <summary>
		/// Clears caches, lets the file iterator call SearchPath and FileFound for each file in the
		/// known paths, then resets stale install states, marks the scan done and registers
		/// installed documents with DRM.
		/// </summary>
		public virtual void ScanForNewDocuments ()
		{
			ClearCachedData ();

			otIDataSourceIterator scanner = otIDataSourceIterator.CreateInstance ();
			if (scanner != null) {
				scanner.AddListener (this);
				scanner.FindFilesInKnownPaths ();
				scanner.RemoveListener(this);
			}
			scanner = null;

			if (mManagedDataContext != null) {
				otFetchRequest archFetch = new otFetchRequest (otDocumentArchivedAttribute.TableName());
				core.talleVia.types.otMutableString predicateString = core.talleVia.types.otMutableString.CreateMutableString ();
				otSQLArgs args = new otSQLArgs ();
				
				predicateString.Append(otDocumentArchivedAttribute.INSTALLED_STATUS_COL_WCHAR);
				predicateString.Append(" != ? AND ");
				predicateString.Append(otDocumentArchivedAttribute.DEVICE_ID_COL_WCHAR);
				predicateString.Append(" == ? ");

				args.AddString(otDocumentArchivedAttribute.INSTALLED_STATUS_UNKNOWN);
				args.AddString(otDevice.Instance().GetDeviceId());
				
				archFetch.SetPredicate(predicateString.ToOTString (), args);
				
				otArray<otInt64> udIds = mManagedDataContext.PerformFetchRequest (archFetch);
				if (udIds != null) {
					for (int i = 0; i < udIds.Length (); i++) {
						otInt64 udId = udIds.GetAt (i);
						if (udId != null) {
							otDocumentArchivedAttribute userDocumentReference = new otDocumentArchivedAttribute (udId.GetValue (), Instance ());
							otDocument udDoc = Instance().GetDocumentFromProductId(userDocumentReference.GetProductId());
							
							// A row whose document is missing or not downloaded and whose status
							// is null or installed is reset to unknown, so a deleted book no
							// longer shows as installed here.
							if (udDoc == null || !udDoc.IsDownloaded()) {
								core.talleVia.types.otString zInstallStatus = userDocumentReference.GetInstalledStatus();
								if (zInstallStatus == null || zInstallStatus.Equals (otDocumentArchivedAttribute.INSTALLED_STATUS_INSTALLED, true)) {
									userDocumentReference.SetInstalledStatus(otDocumentArchivedAttribute.INSTALLED_STATUS_UNKNOWN);
									userDocumentReference.Save();
								}
							}
							userDocumentReference = null;
						}
					}
				}
				archFetch = null;
				args = null;
				predicateString = null;
			}
			
			// Written only after the walk and reset finish, so an interrupted scan leaves the flag
			// clear and runs again next launch.
			markLocalLibraryScanCompleted (true);

			RegisterInstalledDocuments ();
		}
		
		/// <summary>
		/// Moves two old reader-setting collections of user detail ids, 122 for favorites and 1201
		/// for recently opened, into the managed tables, then empties the collections.
		/// </summary>
		protected virtual void migrateOldLibraryUserData ()
		{
			mManagedDataContext.BeginContextTransaction ();
			
			otMutableArray<otInt32> favIds = otReaderSettings.Instance().GetInt32CollectionForId (122);
			if (favIds != null) {
				for (int i = 0, length = favIds.Length(); i < length; i++) {
					otInt32 userDocumentDetailId = favIds.GetAt (i);
					if (userDocumentDetailId != null) {
						otDocument doc = otDocument.GetExistingDocumentFromUserDocumentDetailIdWithManager(this, userDocumentDetailId.GetValue());
						if (doc != null) {
							AddDocumentToFavorites(doc);
						}
					}
				}
				
				favIds.Clear();
			}
			
			otMutableArray<otInt32> recentlyOpened = otReaderSettings.Instance ().GetInt32CollectionForId (1201);
			if (recentlyOpened != null) {
				// Walked from the end so the first entry is marked last and gets the newest opened
				// timestamp.
				for (int i = recentlyOpened.Length() - 1; i >= 0; i--) {
					otInt32 i32 = recentlyOpened.GetAt(i);
					if (i32 != null) {
						otDocument doc = otDocument.GetExistingDocumentFromUserDocumentDetailIdWithManager(this, i32.GetValue());
						if (doc != null) {
							MarkDocumentRecentlyOpened(doc);
						}
					}
				}
				
				recentlyOpened.Clear();
			}
			
			mManagedDataContext.EndContextTransaction ();
		}
	
		public virtual void RegisterInstalledDocuments ()
		{		
			otArray<otInt64> allDocIds = GetAllInstalledProductIds ();
			
			DRMManager.Instance().AttemptToRegisterDocumentsAsynchronouslyHavingProductIds(allDocIds);
		}
		
		/// <summary>
		/// Accepts every path the iterator offers.
		/// </summary>
		public virtual bool SearchPath (core.talleVia.types.otMutableString path)
		{
			return true;
		}
		
		/// <summary>
		/// Handles one file from the scan by its name: packed or unpacked books are added, leftover
		/// temporary folders are deleted, and a manifest file is saved. An otException is logged
		/// and not rethrown, so one bad file does not stop the scan.
		/// </summary>
		public virtual void FileFound (IStorageItem file, bool forceReplace)
		{
			core.talleVia.types.otString fileName = core.talleVia.types.otString.StringWithWChars (file.GetName ());
			long productId = 0;
			try {
				if (fileName.EndsWith (".otpub", false) || fileName.EndsWith ("_otPub", false)) {
					otDocument anEPub = AddOTPubURL (file, forceReplace);
					if (anEPub != null) {
						productId = anEPub.GetProductId();
						RCUserSectionConfiguration.Instance().CheckDocumentShouldBeAddedToSection(anEPub);
					}
				} else if (fileName.EndsWith ("_otPub_tmp", false)) {
					// A folder with this suffix is what AddOTPubURL unpacks into before renaming,
					// so one found here was left by an interrupted unpack.
					file.Delete ();
					otLogger.Instance ().LogWarning ((string)core.talleVia.types.otString.StringWithFormat ("Found unfinished otPub folder: %1$@", fileName.ToPlatformString ()));
				} else if (fileName.Equals ("manifest.xml", true)) {
					DRMManifest.SaveCustomerManifestFile (file as IStorageFile, -1);
				}
			} catch (otException e) {
				otLogger.Instance ().LogException ("otLibrary::FileFound", e);
				otLogger.Instance ().LogInfo (core.talleVia.types.otStringExtensions.PrintF ("%1$@", e.GetErrorMessage ().ToPlatformString ()));
			}
			
			// The cached document for the product is dropped so the next lookup loads it with the
			// new data before listeners hear of the addition.
			if (productId > 0) {
				lock (mCacheLock) {
					if (mDocuments != null) {
						mDocuments.RemoveValueForKey (productId);
					}
				}
				
				FireLibraryChangedEvent (LIBRARY_CHANGE_DOCUMENT_ADDED, productId);
			}
		}
	
		/// <summary>
		/// For a packed .otpub file, unzips it into a temporary sibling folder, decides whether it
		/// replaces an existing unpacked folder, and deletes the archive. It then reads the
		/// unpacked book and creates or updates its document, files, categories and authors,
		/// returning null when the book has product id 0.
		/// </summary>
		public virtual otDocument AddOTPubURL (IStorageItem file, bool forceReplace)
		{
			core.talleVia.types.otString fileName = core.talleVia.types.otString.StringWithWChars (file.GetName ());
			IStorageItem epub_path = file;
			otLogger.Instance ().LogInfo (core.talleVia.types.otStringExtensions.PrintF ("%1$@", epub_path.GetName ()));
			bool changed = false;
			if (fileName.EndsWith (".otpub", false)) {
				core.talleVia.types.otMutableString newName = fileName.ToOTMutableString ();
				newName.Replace(".otpub", "_otPub", false);
				
				IStorageFolder tempParent = epub_path.GetParent ();
				core.talleVia.types.otMutableString tempName = fileName.ToOTMutableString();
				tempName.Replace (".otpub", "_otPub_tmp", false);
				
				// The lock key is the target folder path with a wildcard, so other users of the
				// same lock wait while the folder is replaced; the tracker is closed here and
				// reopened in finally even when unpacking throws.
				string key = 	
					tempParent.GetPath () + "\\" +
						System.IO.Path.GetFileNameWithoutExtension ((string)fileName) +
						"_otPub" + "\\*";
				lock(core.talleVia.@file.windows.FileSystemLocker.GetFileSystemLock(key)) {
					try
					{
						core.talleVia.@file.windows.WindowsFileTracker.Close(key);
						// Example: book.otpub unpacks into book_otPub_tmp, which replaces any
						// leftover of that name, and is later renamed to book_otPub.
						IStorageFolder newPath = tempParent.CreateFolder(tempName.ToPlatformString(), core.deprecated.dortaRia.common.otEnum.CreationOptions.CreationOptionReplaceExisting);
						otZipArchive archive = core.talleVia.zip.otZipArchive.CreateInstance(epub_path as IStorageFile);
						archive.UnzipContentsToFolder(newPath);
						IStorageFolder zCollidingPath = tempParent.GetFolder(newName.ToPlatformString ());
						bool moveIt = true;
						// Without forceReplace the new copy wins only when its build timestamp is
						// strictly newer than the existing folder's; equal timestamps keep the
						// existing folder.
						if (zCollidingPath != null && !forceReplace) {
							otEPubResource zResource = otEPubResource.CreateInstance (newPath);
							otEPubResource zCollidingResource = otEPubResource.CreateInstance (zCollidingPath);
							moveIt = zResource.GetBuildTimeStamp () > zCollidingResource.GetBuildTimeStamp ();
							zCollidingResource = null;
						}
						if (moveIt) {
							((IStorageItem)newPath).Rename (newName.ToPlatformString (), true);
						} else {
							// The existing folder stays and becomes the path read below.
							newPath.Delete ();
							newPath = tempParent.GetFolder(newName.ToPlatformString ());
							otLogger.Instance ().LogInfo (core.talleVia.types.otStringExtensions.PrintF("%1$@ is already up to date in the library", newName.ToPlatformString()));
						}
						// remove the old file
						epub_path.Delete ();
						epub_path = newPath;
						fileName = core.talleVia.types.otString.StringWithWChars (newPath.GetName ());
					} finally {
						core.talleVia.@file.windows.WindowsFileTracker.Reopen(key);
					}
				}
				
				// Unpacking always counts as a change, so metadata is rewritten even when the
				// timestamps match.
				changed = true;
			}
			
			otDocument anEPub = null;
			
			otEPubResource resource = otEPubResource.CreateInstance(epub_path);
			otString title = resource.GetTitle ();
			long productId = resource.GetProductId ();
			long timestamp = resource.GetBuildTimeStamp();
			// Product id 0 writes nothing and returns null.
			if (productId != 0) {
				mManagedDataContext.BeginContextTransaction ();
				
				anEPub = GetDocumentFromProductId (productId);
				
				if (anEPub != null) {
					otLibraryEPubFile currentEpubFile = anEPub.GetMainEPubFile();
					
					// An existing document is updated only when it is not downloaded or its main
					// file's build timestamp differs from the book's.
					if (!anEPub.IsDownloaded () || (currentEpubFile != null && currentEpubFile.GetBuildTimestamp() != timestamp))
						changed = true;
				} else {
					changed = true;
					
					long productIdObj = resource.GetProductId();
					if (productIdObj > 0)
						anEPub = otDocument.GetNewDocumentWithProductIdWithManager(this, productIdObj);
					else {
						mManagedDataContext.EndContextTransaction ();
						// The transaction is ended before throwing so the context is not left
						// open; FileFound catches this exception type.
						throw new core.talleVia.exception.otException("ePub has a bad Product Id!");
					}
				}
				
				if (changed == true && anEPub != null) {
					anEPub.SetTitle (title);

					otString abbrevTitle = resource.GetAbbreviatedTitle();
					
					// The file-added event fires only when the book has an abbreviated title.
					if (abbrevTitle != null) 
					{
						anEPub.SetAbbreviatedTitle(abbrevTitle);
						FireLibraryChangedEvent(LIBRARY_CHANGE_FILE_ADDED, anEPub.GetProductId());
					}
					
					// The category value is a bit set; AddCategoriesForDocument adds the document
					// to each category it names.
					int userCategories = resource.GetUserCategoryId();
					anEPub.SetUserCategories(userCategories);
					AddCategoriesForDocument(userCategories, anEPub);
					
					otArray<otString> authors = resource.GetCreators();
					AddAuthorsForDocument(authors, anEPub);
					
					// Records the file before the document is saved with local file info set, and
					// cached document data is cleared so it is reread.
					addFileAtURLForEPubDocument(epub_path, anEPub);
					anEPub.ClearCachedData ();
					anEPub.SetLocalFileInfoSet (true);
					anEPub.Save ();
				}
				
				mManagedDataContext.EndContextTransaction ();
				resource = null;
				return anEPub;
			}
			resource = null;
			return null;
		}
		
		/// <summary>
		/// Reuses the document's file record when one has the same product id, the same name and
		/// the ePub type, else creates one, then stores the document's timestamp on it.
		/// </summary>
		protected virtual otLibraryFile addFileAtURLForEPubDocument (IStorageItem ePubFile, otDocument doc)
		{
			otLibraryFile desiredEPubFile = null;
			
			if (ePubFile != null && doc != null) {
				otArray<otLibraryFile> zFiles = GetFilesForDocument (doc);
				if (zFiles != null) {
					for (int i = 0; i < zFiles.Length(); i++) {
						desiredEPubFile = zFiles.GetAt(i);
						if (desiredEPubFile != null) {
							if (desiredEPubFile.GetProductId () == doc.GetProductId ()
							&&(desiredEPubFile.Get_URLString() != null && desiredEPubFile.Get_URLString().Equals(ePubFile.GetName(), true))
							&&(desiredEPubFile.GetFileType () == otLibraryFile.EPUB_FILE_TYPE)) {
								break;
							}
							desiredEPubFile = null;
						}
					}
				}
				
				if (desiredEPubFile == null) {
					desiredEPubFile = otLibraryFile.Create ();
					desiredEPubFile.SetProductId(doc.GetProductId());
					desiredEPubFile.Set_URLString(ePubFile.GetName ());
					desiredEPubFile.SetFileType(otLibraryFile.EPUB_FILE_TYPE);
				}
				
				desiredEPubFile.SetBuildTimestamp(doc.GetTimeStamp());
				desiredEPubFile.Save ();
			}
			
			return desiredEPubFile;
		}
		
		protected virtual void AddAuthorsForDocument (core.talleVia.util.otArray<core.talleVia.types.otString> authorNames, otDocument doc)
		{
			if (authorNames != null) {
				
				for (int i = 0; i < authorNames.Length (); i++) {
					core.talleVia.types.otString authorName = authorNames.GetAt (i);
					// Empty names and the placeholder "--" are skipped; other names reuse an
					// existing author before a new one is created.
					if (authorName != null && authorName.Length () > 0 && !authorName.Equals ("--", true)) {
						otAuthor author = otAuthor.GetExistingAuthorWithNameFromDocument (authorName);

						if (author == null) {
							author = otAuthor.GetNewAuthorWithNameFromDocument (authorName);
						}

						if (author != null) {
							AddAuthorToDocument (author, doc);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// On the main thread it posts Core_LibraryChangedEvent, which HandleNotification answers
		/// by clearing caches and reposting to listeners. Other threads post
		/// FireCore_LibraryChangedEvent instead, and HandleNotification calls this method again for
		/// it, taking the first branch when that call runs on the main thread.
		/// </summary>
		public virtual void FireLibraryChangedEvent (string name, long dataID)
		{
			otLibraryChangedEventArgs eventArgs = new otLibraryChangedEventArgs ((string)core.talleVia.types.otString.CreateString (name), dataID);
			
			if (otThread.IsMainThread ()) {
				core.talleVia.application.otNotificationCenter.Instance ().PostNotificationDelayed (this, "Core_LibraryChangedEvent", eventArgs);
			} else {
				core.talleVia.application.otNotificationCenter.Instance ().PostNotificationDelayed (this, "FireCore_LibraryChangedEvent", eventArgs);
			}
			eventArgs = null;
		}
		
		/// <summary>
		/// Posts the listener-facing event directly, with no ClearCachedData pass, so callers must
		/// drop any affected caches themselves first.
		/// </summary>
		public virtual void FireMainThreadChangeEvent (string changeName, long dataID)
		{
			otLibraryChangedEventArgs eventArgs = new otLibraryChangedEventArgs ((string)core.talleVia.types.otString.CreateString (changeName), dataID);
			
			core.talleVia.application.otNotificationCenter.Instance ().PostNotificationDelayed (this, "LibraryChangedEvent", eventArgs);
			
			eventArgs = null;
		}
		
		/// <summary>
		/// Expands the category bits into category objects and adds the document to each one.
		/// </summary>
		protected virtual void AddCategoriesForDocument (long userCategoryId, otDocument doc)
		{
			otArray<otObject> categories = otLibraryCategory.GetManagedCategoriesFromUserCategoriesId (userCategoryId);
			
			for (int i = 0; i < categories.Length(); i++) {
				otLibraryCategory category = (otLibraryCategory)categories.GetAt(i);
				category.AddDocument (doc);
			}
		}
		
		/// <summary>
		/// Both branches post the same delayed notification with the product id boxed as otInt64.
		/// </summary>
		public virtual void FireProductReplacedEvent (long productId)
		{
			core.talleVia.types.otInt64 prodId = core.talleVia.types.otInt64.Int64WithValue (productId);
			
			if (otThread.IsMainThread ()) {
				core.talleVia.application.otNotificationCenter.Instance ().PostNotificationDelayed (this, ProductReplacedInLibraryNotification, prodId);
			} else {
				core.talleVia.application.otNotificationCenter.Instance ().PostNotificationDelayed (this, ProductReplacedInLibraryNotification, prodId);
			}
		}

		/// <summary>
		/// Returns null when the document is missing or reading its resource throws an otException.
		/// </summary>
		public virtual otEPubResource GetMainEPubFromProductId(long productId)
		{
			otEPubResource resource = null;
			try {
				otDocument doc = GetDocumentFromProductId(productId);
				if (doc != null)
					resource = doc.GetMainEPubResource();
			} catch (otException) {
				resource = null;
			}
			return resource;
		}
		
		/// <summary>
		/// forceReplace is true, so an added archive replaces an existing unpacked copy regardless
		/// of build timestamps; the result is always 0.
		/// </summary>
		public virtual int AddFileToLibrary (IStorageItem item)
		{
			FileFound (item, true);
			return 0;
		}
		
		/// <summary>
		/// Checks the cache under the lock, loads outside it and publishes unless another thread
		/// cached the product first, then returns the cached object. Missing products are not
		/// cached, so each lookup of an unknown id reaches the database again.
		/// </summary>
		public virtual otDocument GetDocumentFromProductId (long productId)
		{
			otDocument document = null;
			
			lock (mCacheLock) {
				if (mDocuments != null) {
					document = mDocuments.GetValueForKey (productId) as otDocument;
				}
			}
			
			if (document == null) {
				document = otDocument.GetExistingDocumentFromProductId (productId);
				
				lock (mCacheLock) {
					if (mDocuments == null) {
						mDocuments = new core.talleVia.util.otDictionary ();
					}
					
					// When the load returned null, cached is null too, so null is returned and
					// nothing is stored.
					otDocument cached = mDocuments.GetValueForKey (productId) as otDocument;
					if (document != null && cached == null) {
						mDocuments.SetValueForKey (productId, (core.talleVia.prideDexs.otObject)document);
					} else {
						document = cached;
					}
				}
			}
			
			return document;
		}
		
		/// <summary>
		/// Finds the document owning a file whose stored URL ends with the given name, compared in
		/// lower case after one leading slash or backslash is dropped.
		/// </summary>
		public virtual otDocument GetDocumentFromFileName (core.talleVia.types.otMutableString fileName)
		{
			mManagedDataContext.BeginContextTransaction ();
			otDocument result = null;
			
			core.talleVia.types.otMutableString name = core.talleVia.types.otMutableString.CreateMutableString (fileName);
			name.ToLowerCase ();
			if (core.talleVia.types.otStringExtensions.StartsWith (name, "/", false) ||
					core.talleVia.types.otStringExtensions.StartsWith (name, "\\", false)) {
				name.SetToSubstring (1, name.Length () - 1);
			}
			
			otFetchRequest fetchRequest = new otFetchRequest ();
			fetchRequest.SetTableName (otLibraryFile.TableName ());
			
			core.talleVia.types.otMutableString selectSQL = core.talleVia.types.otMutableString.CreateMutableString ("lower(");
			selectSQL.Append (otLibraryFile.URL_COL_WCHAR);
			selectSQL.Append (") LIKE lower(?)");
			
			core.otData.sql.otSQLArgs likeArgs = new core.otData.sql.otSQLArgs ();
			// The leading percent makes LIKE match any URL ending with the name; an underscore in
			// the name is also a LIKE wildcard matching any single character.
			likeArgs.AddString ("%" + (string)name);
			
			otFetchPredicate fp = new otFetchPredicate (selectSQL, likeArgs);
			fetchRequest.SetPredicate (fp);
			fp = null;
			likeArgs = null;
			
			name = null;
			core.talleVia.util.otArray<otInt64> arr = GetManagedDataContext ().PerformFetchRequest (fetchRequest);
			if (arr != null) {
				// Stops at the first matching file that resolves to a document.
				for (int length = arr.Length(), i = 0; (result == null) && (i < length); i++) {
					otLibraryFile file = GetExistingFile(  arr.GetAt (i).GetValue ());
					if (file != null) {
						result = Instance ().GetDocumentFromProductId(file.GetProductId());
					}
				}
			}
			
			fetchRequest = null;
			
			mManagedDataContext.EndContextTransaction ();
			
			return result;
		}

		/// <summary>
		/// Walks all documents in title order and for each compares the abbreviated title before
		/// the full title; the first match wins, and an empty or null name gives null.
		/// </summary>
		public virtual otDocument GetDocumentFromName (core.talleVia.types.otMutableString name)
		{
			mManagedDataContext.BeginContextTransaction ();
			otDocument document = null;
			
			if (name != null && name.Length () > 0) {
				
				otString docName = null;
				
				otArray<otDocument> allDocs = GetAllDocuments (false);
				
				for (int length = allDocs.Length(), i = 0; i < length; i++) {
					otDocument doc = allDocs.GetAt (i);
					
					if (doc != null) {
						docName = doc.GetAbbreviatedTitle ();
						
						if (docName != null && docName.Equals ((string)name, true)) {
							document = doc;
							break;
						}
						
						docName = doc.GetTitle ();
						if (docName != null && docName.Equals ((string)name, true)) {
							document = doc;
							break;
						}
					}
				}
			}
			
			mManagedDataContext.EndContextTransaction ();
			
			return document;
		}
	
		public virtual otDocument GetDefaultInitialDocumentForWindow (long windowType)
		{
			int lastOpenedDocid = 0;
			int userDetailLastOpenedDoc = 0;
			otDocument lastOpenedDoc = null;
			
			mManagedDataContext.BeginContextTransaction ();
			
			if (userDetailLastOpenedDoc != 0 && lastOpenedDocid != 0) {
				lastOpenedDoc = GetDocumentFromProductId (lastOpenedDocid);
			}
			
			// Window type 2 first tries the ranked commentary; otherwise, or when none is found,
			// the hyperlink bible, and finally the first visible document in title order.
			if (lastOpenedDoc == null) {
				if(windowType == 2) {
					lastOpenedDoc = GetDefaultCommentaryForSplitScreen();
				}
				if(lastOpenedDoc == null) {
					lastOpenedDoc = GetDefaultBibleForVerseHyperlinks();
					if(lastOpenedDoc == null) {
						otArray<otDocument> allDocs =GetAllVisibleDocuments(false);
						if(allDocs != null && allDocs.Length() > 0) {
							lastOpenedDoc = allDocs.GetAt(0);
						}
					}
				}
			}
			
			mManagedDataContext.EndContextTransaction ();
			
			return lastOpenedDoc;
		}
		
		/// <summary>
		/// Removes the document from the study guide, deletes its files and hides it, then removes
		/// the document and user detail rows; the data model's cascade rules take the detail row's
		/// archive, recently-opened and last-read rows with it.
		/// </summary>
		public virtual void RemoveDocumentFromLibrary (otDocument doc)
		{
			if (doc != null) {
				mManagedDataContext.BeginContextTransaction ();
				
				otUserDocumentDetail userDetails = doc.GetUserDocumentDetail ();
				
				RCUserSectionConfiguration.Instance().RemoveDocumentFromStudyGuide(doc);
				
				doc.DeleteFilesAndHideFromDevice ();
				
				mManagedDataContext.RemoveExistingManagedData (doc);
				if (userDetails != null) {
					mManagedDataContext.RemoveExistingManagedData (userDetails);
				}
				
				mManagedDataContext.EndContextTransaction ();
				
				// Fired after the transaction ends; the cache pass patches the title-sorted list
				// and drops the product from the document cache.
				FireLibraryChangedEvent (LIBRARY_CHANGE_DOCUMENT_REMOVED, doc.GetProductId());
				
				doc = null;
			}
		}
		
		public virtual void SetLastOpenedBibleProductId (long productId)
		{
			mLastOpenedBibleProductId = productId;
		}
		
		public virtual long GetLastOpenedBibleProductId ()
		{
			return mLastOpenedBibleProductId;
		}
		
		public virtual otDocument GetDefaultBibleForVerseHyperlinks ()
		{
			return GetDefaultBibleForVerseHyperlinks(false);
		}

		/// <summary>
		/// Reads the chosen bible from reader setting 1308 when an alternate is requested, else
		/// from setting 1252, then falls back to the last-opened bible. A missing, undownloaded or
		/// blocked result is replaced by the best-ranked visible document, which can be null.
		/// </summary>
		public virtual otDocument GetDefaultBibleForVerseHyperlinks (bool getAlternateBible)
		{
			otDocument defaultBible = null;
			
			long productId = 0;
			if (getAlternateBible) {
				productId = otReaderSettings.Instance ().GetInt16ForId (1308, (short)0);
			} else {
				productId = otReaderSettings.Instance ().GetInt32ForId (1252, 0);
			}
			
			if (productId != 0)
				defaultBible = GetDocumentFromProductId(productId);
			
			if (defaultBible == null && mLastOpenedBibleProductId != 0) {
				defaultBible = GetDocumentFromProductId (mLastOpenedBibleProductId);
			}
			
			if (defaultBible == null || !defaultBible.IsDownloaded() || defaultBible.ShouldBlockAccess()) {
				otArray<otDocument> allCommentaries = GetAllVisibleDocuments(false);
				otDocument lastOpenedDoc = null;
				otDocument bestBible = null;
				// Visible downloaded unblocked documents are ranked 0 to 7 by a fixed list of
				// product ids and any other bible gets rank 8; a lower rank replaces the current
				// pick, ties keep the earlier document, and rank 0 ends the scan.
				long minRank = 100;
				
				for (int length = allCommentaries.Length(), i = 0; i < length; i++) {
					lastOpenedDoc = allCommentaries.GetAt(i);
					if (lastOpenedDoc != null && lastOpenedDoc.IsDownloaded () && !lastOpenedDoc.ShouldBlockAccess()) {
						switch (lastOpenedDoc.GetProductId ()) {
						case 16583:
							minRank = 0;
							bestBible = lastOpenedDoc;
							break;
						case 16633:
							if (minRank > 1) {
								minRank = 1;
								bestBible = lastOpenedDoc;
							}
							break;
						case 16642:
						case 17562:
							if (minRank > 2) {
								minRank = 2;
								bestBible = lastOpenedDoc;
							}
							break;
						case 16703:
							if (minRank > 3) {
								minRank = 3;
								bestBible = lastOpenedDoc;
							}
							break;
						case 16604:
						case 17422:
							if (minRank > 4) {
								minRank = 4;
								bestBible = lastOpenedDoc;
							}
							break;
						case 16631:
							if (minRank > 5) {
								minRank = 5;
								bestBible = lastOpenedDoc;
							}
							break;
						case 16615:
							if (minRank > 6) {
								minRank = 6;
								bestBible = lastOpenedDoc;
							}
							break;
						case 16554:
							if (minRank > 7) {
								minRank = 7;
								bestBible = lastOpenedDoc;
							}
							break;
						default: // anything else
							if (minRank > 8 && lastOpenedDoc.IsBible()) {
								minRank = 8;
								bestBible = lastOpenedDoc;
							}
							break;
						}
						
						// Example: a rank-4 document then a rank-2 document leaves the rank-2 one
						// as the pick, and a later rank-0 match stops the loop at once.
						if (minRank == 0) {
							break;
						}
					}
				}
				
				defaultBible = bestBible;
								
				
				allCommentaries = null;
			}
			
			return defaultBible;
		}
		
		/// <summary>
		/// Ranks visible documents by abbreviated title in title order: the first title in the list
		/// is taken at once, the others get ranks 10 to 80, and any other document with category
		/// bit 2 gets rank 500. A lower rank replaces the current pick and ties keep the earlier
		/// document.
		/// </summary>
		public virtual otDocument GetDefaultCommentaryForSplitScreen ()
		{
			mManagedDataContext.BeginContextTransaction ();
			otArray<otDocument> allCommentaries = GetAllVisibleDocuments (false);
			otDocument lastOpenedDoc = null;
			long minRank = 1000;
			
			for (int length = allCommentaries.Length(), i = 0; i < length; i++) {
				otDocument doc = allCommentaries.GetAt (i);
				if (doc.GetAbbreviatedTitle () != null) {
					core.talleVia.types.otString abbTitle = doc.GetAbbreviatedTitle ();
					if (abbTitle.Equals ("ESVSB", false)) {
						lastOpenedDoc = doc;
						break;
					} else if (minRank > 10 && abbTitle.Equals ("BKC", false)) {
						minRank = 10;
						lastOpenedDoc = doc;
					} else if (minRank > 20 && abbTitle.Equals ("MNTC", false)) {
						minRank = 20;
						lastOpenedDoc = doc;
					} else  if (minRank > 30 && abbTitle.Equals ("NIVSt", false)) {
						minRank = 30;
						lastOpenedDoc = doc;
					} else if (minRank > 40 && abbTitle.Equals ("NLTSB", false)) {
						minRank = 40;
						lastOpenedDoc = doc;
					} else if (minRank > 50 && abbTitle.Equals ("MHC", false)) {
						minRank = 50;
						lastOpenedDoc = doc;
					} else if (minRank > 60 && abbTitle.Equals ("Ironside", false)) {
						minRank = 60;
						lastOpenedDoc = doc;
					} else if (minRank > 70 && abbTitle.Equals ("JFB", false)) {
						minRank = 70;
						lastOpenedDoc = doc;
					} else if (minRank > 80 && abbTitle.Equals ("Ryrie", false)) {
						minRank = 80;
						lastOpenedDoc = doc;
					}
					else if (minRank > 20 && abbTitle.Equals ("JNTC", false)) {
						minRank = 20;
						lastOpenedDoc = doc;
					
					}
					else if (minRank > 500 && (doc.GetUserCategories () & 2) != 0) {
						minRank = 500;
						lastOpenedDoc = doc;
					}
				}
			}
			mManagedDataContext.EndContextTransaction ();
			
			return lastOpenedDoc;
		}
		
		/// <summary>
		/// Returns the ePub file subtype when the row's file type is ePub, otherwise a plain file
		/// object; null when no row has the id.
		/// </summary>
		public static otLibraryFile GetExistingFileWithManager (otLibrary manager, long rowId)
		{
			otLibraryFile output = null;
			
			otManagedDataContext context = manager.GetManagedDataContext ();
			
			context.BeginContextTransaction ();
			otManagedData data = context.CreateExistingManagedDataHavingIdInTable (rowId, otLibraryFile.TableName (), manager);
			if (data != null) {
				if (data.getInt64AtColumnNamed (otLibraryFile.FILE_TYPE_COL_WCHAR) == otLibraryFile.EPUB_FILE_TYPE) {
					output = new otLibraryEPubFile (data.GetObjectId(), manager);
				} else {
					output = new otLibraryFile (data.GetObjectId(), manager);
				}
			}
			data = null;
			
			context.EndContextTransaction ();
			
			return output;
		}

		public static otLibraryFile GetExistingFile (long rowId)
		{
			return GetExistingFileWithManager (otLibrary.Instance (), rowId);
		}
		
		public virtual otArray<otLibraryFile> GetFilesForDocument (otDocument doc)
		{
			return GetFilesForDocument(doc, false);
		}
		
		/// <summary>
		/// Lists file records for the product id; with includeNotesFiles it also matches the
		/// product id plus 65536, for example 100 and 65636.
		/// </summary>
		public virtual otArray<otLibraryFile> GetFilesForDocument (otDocument doc, bool includeNotesFiles)
		{
			otMutableArray<otLibraryFile> output = new otMutableArray<otLibraryFile> ();
			
			otFetchRequest fetchRequest = new otFetchRequest ();
			fetchRequest.SetTableName (otLibraryFile.TableName ());
			
			otSQLArgs args = new otSQLArgs ();
			
			core.talleVia.types.otMutableString predicateString = core.talleVia.types.otMutableString.CreateMutableString (otLibraryFile.PRODUCT_ID_COL_WCHAR);
			predicateString.Append (" = ?");
			args.AddInt64 (doc.GetProductId());
			
			otFetchPredicate predicate = new otFetchPredicate (predicateString, args);
			if (includeNotesFiles) {
				predicate.OrColumnConstraint(otLibraryFile.PRODUCT_ID_COL_WCHAR, doc.GetProductId () + 65536L);
			}
			
			fetchRequest.SetPredicate (predicate);
			
			args = null;
			predicate = null;
			
			mManagedDataContext.BeginContextTransaction ();
			
			otArray<otInt64> zFiles = mManagedDataContext.PerformFetchRequest (fetchRequest);
			if (zFiles != null && zFiles.Length () > 0) {
				for (int i = zFiles.Length(), y = 0; y < i; y++) {
					otInt64 fileId = zFiles.GetAt (y);
					otLibraryFile file = GetExistingFileWithManager (doc.GetManager(), fileId.GetValue ());
					if (file != null) {
						output.Append (file);
					}
				}
			}
			
			fetchRequest = null;
			
			mManagedDataContext.EndContextTransaction ();
			
			return output;
		}
		
		/// <summary>
		/// Window 1 and window 2 map to fixed user document detail ids; any other window gives
		/// null.
		/// </summary>
		public virtual otDocument GetMorphDocumentForWindow (int windowId)
		{
			otDocument aDoc = null;
			if (windowId == 1) { //left
				aDoc = otDocument.GetExistingDocumentFromUserDocumentDetailIdWithManager(this, 21052);  
			} else if (windowId == 2) { //right
				aDoc = otDocument.GetExistingDocumentFromUserDocumentDetailIdWithManager(this, 21053); 
			}
			return aDoc;
		}
		
		/// <summary>
		/// Drops the product's block cache first, then removes every file record for it including
		/// the offset notes records; files on disk are deleted only when asked, but the records are
		/// removed either way.
		/// </summary>
		public virtual void RemoveFileInfoForDocumentAndDeleteFiles (otDocument doc, bool deleteFiles)
		{
			if (doc != null) {
				otBlockCacheManager.Instance().RemoveCacheForProduct(doc.GetProductId());
				mManagedDataContext.BeginContextTransaction ();
				doc.ClearCachedData ();
				
				otArray<otLibraryFile> files = GetFilesForDocument (doc, true);
				
				for (int i = 0; i < files.Length(); i++) {
					otLibraryFile currFileRef = files.GetAt(i);
					if (currFileRef != null) {
						if (deleteFiles) {
							// Delete the files if they exist.		
							currFileRef.DeleteFile ();
						}
						// Remove record of file and possibly the file
						mManagedDataContext.RemoveExistingManagedData (currFileRef);
					}
				}
				
				mManagedDataContext.EndContextTransaction ();
				
				FireLibraryChangedEvent (LIBRARY_CHANGE_DOCUMENT_FILES_DELETED, doc.GetProductId());
			}
		}
		
		/// <summary>
		/// Collects product ids for user detail rows whose document is missing or lacks store info
		/// and queues them as one store-info task; ids here come from the converter, not the
		/// database mapping. Runs on a background task from InitializeLibrary.
		/// </summary>
		public virtual void LoadDocumentInfoForDocumentsMissingInfo ()
		{
			mManagedDataContext.BeginContextTransaction ();
			
			otFetchRequest req = new otFetchRequest (otUserDocumentDetail.TableName ());
			otArray<otInt64> docIds = mManagedDataContext.PerformFetchRequest (req);
			otMutableArray<otInt64> productIds = null;
			
			if (docIds != null) {
				for (int i = docIds.Length(), y = 0; y < i; y++) {
					otInt64 docId = docIds.GetAt (y);
					otDocument doc = otDocument.GetExistingDocumentFromUserDocumentDetailId(docId.GetValue());
					if (doc == null || !doc.IsStoreInfoSet()) {
						long productId = GetProductIdFrom_DeprecatedDocId (docId.GetValue ());
						if (productId > 0) {
							if (productIds == null) {
								productIds = new otMutableArray<otInt64> (i, 5);
							}
							
							otInt64 productIdObj = new otInt64 (productId);
							productIds.Append (productIdObj);
							productIdObj = null;
						} else {
							otLogger.Instance().LogWarning((string)otString.StringWithFormat("Failed to obtain product id (%1$lld) from deprecated doc id (%2$lld)", productId, (long)docId.GetValue()));
						}
					}
				}
			}
			
			mManagedDataContext.EndContextTransaction ();
			
			if (productIds != null && productIds.Length () > 0) {
				_queueDocumentsForStoreInfoDownload (productIds);
			}
			
			productIds = null;
			req = null;
		}
		
		/// <summary>
		/// Auto-download needs reader setting 1279, and unless setting 1286 is set it also needs a
		/// connection that will not use cellular data.
		/// </summary>
		public virtual void QueueDownloadableDocs ()
		{
			bool shouldAutoDownload = otReaderSettings.Instance ().GetBoolForId (1279, false);
			if (shouldAutoDownload && !otReaderSettings.Instance().GetBoolForId(1286, false)) {
				shouldAutoDownload = !otDevice.Instance().WillDownloadOverCellularNetwork();
			}

			mManagedDataContext.BeginContextTransaction ();
			
			// if the local scan is not done something went wrong, and we don't want to re download everything purchased.
			if (shouldAutoDownload && LocalLibraryScanComplete()) {
				// Candidates are account-visible documents not hidden on this device that are not
				// downloaded and are marked auto-downloadable.
				otArray<otDocument> purchasedDocs = GetAllVisibleAccountDocuments (false);
				
				if (purchasedDocs != null) {
					
					otMutableArray<otInt64> toDownloadProdIds = null;
					for (int i = 0, length = purchasedDocs.Length (); i < length; i++) {
						otDocument doc = purchasedDocs.GetAt(i);
						if (doc != null && !doc.IsDownloaded () && doc.IsAutoDownloadableProduct()) {
							if (toDownloadProdIds == null) {
								toDownloadProdIds = new otMutableArray<otInt64>();
							}
							
							otInt64 productIdObj = new otInt64 (doc.GetProductId());
							toDownloadProdIds.Append (productIdObj);
							productIdObj = null;
						}
					}
					
					// Called even when no document qualifies, in which case the id list is null.
					core.sybeTor.library.store.otProductDownloadManager.Instance().StartDownloadOfDocumentsFromProductIds (toDownloadProdIds);
					
					toDownloadProdIds = null;
				}
			}
			
			mManagedDataContext.EndContextTransaction ();
		}
		
		public virtual otLibrarySpecialCollection GetPurchasedCollection ()
		{
			return new otLibrarySpecialCollection (otLibrarySpecialCollection.COLLECTION_DISPLAY_ALL_PURCHASES);
		}
		
		public virtual otLibrarySpecialCollection GetAllVisibleDocumentsAsCollection ()
		{
			return new otLibrarySpecialCollection (otLibrarySpecialCollection.COLLECTION_DISPLAY_ALL_BOOKS);
		}
		
		public virtual void ValidateAndCleanUp ()
		{	
			// we want to ensure the local library scan is done before we try to do the library cleanup, otherwise we'll get false positives.
			if (LocalLibraryScanComplete()) 
				otLibraryValidator.Instance ().ValidateLibrary ();
		}
		
		/// <summary>
		/// Adds only when the document is not already in the category; adding to the cached
		/// favorites category fires no event.
		/// </summary>
		public virtual void AddDocumentToCategory (otDocument doc, otLibraryCategory category)
		{
			if (doc != null && category != null && !category.ContainsDocument (doc)) {
				AssociateManagedDataObjects (category, doc.GetUserDocumentDetail ());
				if ((object)category != (object)mFavoriteCategory) {
					FireLibraryChangedEvent (LIBRARY_CHANGE_CATEGORY_ADD_DOCUMENT, category.GetObjectId());
				}
			}
		}
		
		public virtual void RemoveDocumentFromCategory (otDocument doc, otLibraryCategory category)
		{
			if (doc != null && category != null && category.ContainsDocument (doc)) {
				DeassociateManagedDataObjects (category, doc.GetUserDocumentDetail ());
				if ((object)category != (object)mFavoriteCategory) {
					FireLibraryChangedEvent (LIBRARY_CHANGE_CATEGORY_REMOVE_DOCUMENT, category.GetObjectId());
				}
			}
		}
		
		/// <summary>
		/// Does nothing for a document already hidden here; otherwise writes the archived status on
		/// this device's row and fires the hidden event, whose cache pass drops the hidden and
		/// visible caches.
		/// </summary>
		public virtual void HideDocumentFromDevice (otDocument doc)
		{
			if (doc != null && !doc.IsHiddenOnThisDevice()) {
				mManagedDataContext.BeginContextTransaction ();
				
				core.talleVia.types.otString deviceId = core.talleVia.types.otString.CreateString (otDevice.Instance ().GetDeviceId ());
				otDocumentArchivedAttribute aDocHiddenRef = otDocumentArchivedAttribute.GetExistingOrCreateNewUserHiddenDocumentMappingForDocumentAndDeviceWithManager(this, doc.GetUserDocumentDetail(), deviceId);
				
				if (aDocHiddenRef != null) {
					core.talleVia.types.otString hiddenStatus = core.talleVia.types.otString.CreateString( otDocumentArchivedAttribute.INSTALLED_STATUS_ARCHIVED);
					
					aDocHiddenRef.SetInstalledStatus (hiddenStatus);
					aDocHiddenRef.Save ();
					
					hiddenStatus = null;
				}
				
				deviceId = null;
				
				mManagedDataContext.EndContextTransaction ();
				
				FireLibraryChangedEvent(LIBRARY_CHANGE_DOCUMENT_HIDDEN, doc.GetProductId());
			}
		}
		
		/// <summary>
		/// Writes the archived status on the row for the all-devices id, and runs even when the
		/// document is already hidden.
		/// </summary>
		public virtual void HideDocumentFromAllDevices (otDocument doc)
		{
			if (doc != null) {
				mManagedDataContext.BeginContextTransaction ();
				
				core.talleVia.types.otString deviceId = core.talleVia.types.otString.CreateString (otDocumentArchivedAttribute.DEVICE_ID_ALL_DEVICES_WCHAR);
				otDocumentArchivedAttribute aDocHiddenRef = otDocumentArchivedAttribute.GetExistingOrCreateNewUserHiddenDocumentMappingForDocumentAndDeviceWithManager(this, doc.GetUserDocumentDetail(), deviceId);
				
				if (aDocHiddenRef != null) {
					core.talleVia.types.otString hiddenStatus = core.talleVia.types.otString.CreateString( otDocumentArchivedAttribute.INSTALLED_STATUS_ARCHIVED);
					
					aDocHiddenRef.SetInstalledStatus (hiddenStatus);
					aDocHiddenRef.Save ();
					
					hiddenStatus = null;
				}
				
				deviceId = null;
				
				mManagedDataContext.EndContextTransaction ();
				
				FireLibraryChangedEvent(LIBRARY_CHANGE_DOCUMENT_HIDDEN, doc.GetProductId());
			}
		}
		
		/// <summary>
		/// The status is saved only when it is not already installed, but the installed event fires
		/// every time.
		/// </summary>
		public virtual void MarkDocumentAsInstalledOnThisDevice (otDocument doc)
		{
			if (doc != null) {
				mManagedDataContext.BeginContextTransaction ();
				
				core.talleVia.types.otString deviceId = core.talleVia.types.otString.CreateString (otDevice.Instance ().GetDeviceId ());
				otDocumentArchivedAttribute aRef = otDocumentArchivedAttribute.GetExistingOrCreateNewUserHiddenDocumentMappingForDocumentAndDeviceWithManager(this, doc.GetUserDocumentDetail(), deviceId);
				
				if (aRef != null) {
					core.talleVia.types.otString docInstallStatus = aRef.GetInstalledStatus();
					if (docInstallStatus == null || !docInstallStatus.Equals(otDocumentArchivedAttribute.INSTALLED_STATUS_INSTALLED, true)) {
						core.talleVia.types.otString hiddenStatus = core.talleVia.types.otString.CreateString( otDocumentArchivedAttribute.INSTALLED_STATUS_INSTALLED);
						aRef.SetInstalledStatus (hiddenStatus);
						aRef.Save ();
						
						hiddenStatus = null;
					}
				}
				
				deviceId = null;
				
				mManagedDataContext.EndContextTransaction ();
				
				FireLibraryChangedEvent(LIBRARY_CHANGE_DOCUMENT_INSTALLED, doc.GetProductId());
			}
		}
		
		/// <summary>
		/// Uses the same settings as QueueDownloadableDocs; a null document is decided by the
		/// settings alone, while a downloaded or non-auto-downloadable one never downloads.
		/// </summary>
		protected virtual bool shouldAutoDownloadDoc(otDocument doc)
		{
			bool shouldDownload = otReaderSettings.Instance().GetBoolForId(1279, false);
			if (shouldDownload && !otReaderSettings.Instance().GetBoolForId(1286, false))
				shouldDownload = !otDevice.Instance().WillDownloadOverCellularNetwork();
			
			if (shouldDownload && doc != null && (doc.IsDownloaded() || !doc.IsAutoDownloadableProduct()))
				shouldDownload = false;
			
			return shouldDownload;
		}
		
		/// <summary>
		/// Drops every cache except the update list and the detail-to-product id map.
		/// </summary>
		public virtual void ClearCachedData ()
		{
			lock (mCacheLock) {
				mCategoriesWithAllBooksAndFavorites = null;
				mCategories = null;
				mCategoriesIncludingUndownloaded = null;
				
				mAllDocumentsUserSorted = null;
				mAllDocumentsTitleSorted = null;
				mVisibleDocumentsUserSorted = null;
				mVisibleDocumentsTitleSorted = null;
				
				mAuthors = null;
				mDocuments = null;
				mPublishers = null;
				mFavoriteCategory = null;
				mAllAccountDocuments = null;
				mAllAccountDocumentsSorted = null;
				mHiddenProductIds = null;
			}
		}
		
		/// <summary>
		/// Chooses which caches to drop from the change type; several branches can apply to one
		/// event, and C# string == compares values, so names built from copies still match.
		/// </summary>
		public virtual void ClearCachedData (string updateType, long dataID)
		{			
			// Initialize and migrate events can change anything, so everything is dropped and no
			// other branch runs.
			if (updateType == LIBRARY_CHANGE_INITIALIZE || updateType == LIBRARY_CHANGE_MIGRATE_OLD_DATA) {
				ClearCachedData ();
				return;
			}
			
			if (updateType == LIBRARY_CHANGE_CATEGORY_ADDED) {
				lock (mCacheLock) {
					mCategories = null;
					mCategoriesIncludingUndownloaded = null;
					mCategoriesWithAllBooksAndFavorites = null;
				}
			}
			
			// Added and removed documents are patched into the title-sorted cache instead of
			// rebuilding it. An added document is inserted before the first title that compares
			// greater, ignoring case, unless another handler of the same addition has put it back
			// already. The user-sorted, visible, account and hidden caches are dropped.
			if (updateType == LIBRARY_CHANGE_DOCUMENT_ADDED || updateType == LIBRARY_CHANGE_DOCUMENT_REMOVED) {
				lock (mCacheLock) {
					// The removal step runs for additions too, so a re-added document is moved to
					// its new title position rather than listed twice.
					if (dataID > 0 && mAllDocumentsTitleSorted != null) {
						for (int i = 0; i < mAllDocumentsTitleSorted.Length (); i++) {
							if (mAllDocumentsTitleSorted.GetAtUnsafe (i).GetProductId () == dataID) {
								mAllDocumentsTitleSorted.RemoveAt (i);
								break;
							}
						}
					}
				}
				
				if (updateType == LIBRARY_CHANGE_DOCUMENT_REMOVED) {
					lock (mCacheLock) {
						if (mDocuments != null) {
							mDocuments.RemoveValueForKey (dataID);
						}
					}
				} else if (updateType == LIBRARY_CHANGE_DOCUMENT_ADDED) {
					
					// The id map is reset so detail rows added with the document are mapped on the
					// next lookup; mCacheLock is taken before the map lock.
					lock (mCacheLock) {
						lock(m_DeprecatedDocIdToProductIdMappingsLock) {
							m_DeprecatedDocIdToProductIdMappings = null;
						}
					}
					
					// The lookup happens outside the lock because GetDocumentFromProductId takes
					// mCacheLock itself.
					otDocument doc = Instance().GetDocumentFromProductId(dataID);
					lock (mCacheLock) {
						if (doc != null && mAllDocumentsTitleSorted != null && !mAllDocumentsTitleSorted.ContainsObject (doc)) {
							
							if (mAllDocumentsTitleSorted.Length () == 0) {
								mAllDocumentsTitleSorted.Append (doc);
							} else {

								otString docTitle = doc.GetTitle ();
								bool inserted = false;
								for (int i = 0; i < mAllDocumentsTitleSorted.Length (); i++) {
									otString titleI  = mAllDocumentsTitleSorted.GetAtUnsafe (i).GetTitle ();
									// Example: titles Acts, Mark, Ruth and a new John; John
									// compares greater than Acts and less than Mark, so it is
									// inserted at index 1, and a title greater than all is
									// appended.
									if (core.talleVia.types.otStringUtilities.Stricmp (docTitle, titleI) < 0) {
										mAllDocumentsTitleSorted.InsertAt (doc, i);
										inserted = true;
										break;
									}
								}
								
								if (!inserted) {
									mAllDocumentsTitleSorted.Append (doc);
								}

							}
						} else {
							if (doc == null && dataID > 0) {
								otLogger.Instance().LogWarning(otStringExtensions.PrintF("Added null document %lli to title sorted", dataID));
							}
						}
					}
				}
				
				// Lists that depend on sort order or visibility are simply dropped, since patching
				// them would need the same search.
				lock (mCacheLock) {
					mAllDocumentsUserSorted = null;
					mAllAccountDocuments = null;
					mAllAccountDocumentsSorted = null;
					mHiddenProductIds = null;
					mVisibleDocumentsUserSorted = null;
					mVisibleDocumentsTitleSorted = null;
				}
			}
			
			// Only the all-books reorder drops the user-sorted lists; a category reorder with
			// another id changes none of these.
			if (updateType == LIBRARY_CHANGE_CATEGORY_REORDER && dataID == LIBRARY_ALL_BOOKS_CATEGORY_ID) {
				lock (mCacheLock) {
					mAllDocumentsUserSorted = null;
					mVisibleDocumentsUserSorted = null;
					mAllAccountDocumentsSorted = null;
				}
			}
			
			// && binds tighter than ||, so a reorder clears favorites only when its id is the
			// favorites category id, while add and remove always do.
			if (updateType == LIBRARY_CHANGE_ADD_FAVORITE || updateType == LIBRARY_CHANGE_REMOVE_FAVORITE ||
					updateType == LIBRARY_CHANGE_CATEGORY_REORDER && dataID == 2147483647L) {
				lock (mCacheLock) {
					mFavoriteCategory = null;
				}
			}
			
			// Hidden state, sync and changes from other threads can alter visibility of any
			// document, so every document list and the hidden set are dropped.
			if (updateType == LIBRARY_CHANGE_DOCUMENT_UNHIDDEN ||
					updateType == LIBRARY_CHANGE_DOCUMENT_HIDDEN ||
				updateType == LIBRARY_CHANGE_SYNC_FINISHED ||
				updateType == LIBRARY_CHANGE_ON_OTHER_THREAD) {
				lock (mCacheLock) {
					mHiddenProductIds = null;
					mVisibleDocumentsTitleSorted = null;
					mVisibleDocumentsUserSorted = null;
					mAllAccountDocuments = null;
					mAllAccountDocumentsSorted = null;
					mAllDocumentsTitleSorted = null;
					mAllDocumentsUserSorted = null;
				}
			}
			
			if (updateType == LIBRARY_CHANGE_PUBLISHER_ADDED) {
				lock (mCacheLock) {
					mPublishers = null;
				}
			}
		}

		/// <summary>
		/// Turns off auto-download for the product so a failing download is not retried on every
		/// sync, and marks any queued download done.
		/// </summary>
		protected virtual void handleDownloadFailedForProduct(long productId)
		{
			otDocument doc = GetDocumentFromProductId(productId);
			if (doc != null) {
				doc.SetAutoDownloadableProduct(false); 			// we don't want to auto download forever on error.
				doc.Save();
			}
			
			otQueuedDownload queuedDocument = otQueuedDownload.GetExistingQueuedDownloadWithManager(this, productId);
			if (queuedDocument != null) {
				queuedDocument.SetDownloadDone(true);
				queuedDocument.Save();
			}
		}
		
		/// <summary>
		/// Dispatches on the notification name and always ends by passing the notification to the
		/// base manager.
		/// </summary>
		public override void HandleNotification (core.talleVia.prideDexs.otObject sender, string notificationName, core.talleVia.prideDexs.otObject notificationData)
		{	
			if (notificationName == "ManagedDataUpdatedOnOtherThread") {
				// Only changes to this manager's own database fire the other-thread event.
				if (notificationData is core.talleVia.types.otString && (notificationData as core.talleVia.types.otString).Equals ((string)GetDatabaseName (), true)) {
					FireLibraryChangedEvent (LIBRARY_CHANGE_ON_OTHER_THREAD, -1);
				}
			} else if (notificationName == "DocumentDownloadFinished" || notificationName == "ProductDownloadFinished") {
				DocumentDefinition doc = notificationData as DocumentDefinition;
				if (doc != null) {
					// A document download is keyed by its own product id, a product download by
					// the containing product id.
					long productId = notificationName == "DocumentDownloadFinished" ? doc.GetProductId() : doc.GetContainingProductId();
					otQueuedDownload queuedDocument = otQueuedDownload.GetExistingQueuedDownloadWithManager(this, productId);
					if (queuedDocument != null) {
						queuedDocument.SetDownloadDone(true);
						queuedDocument.Save();
					}
				}
			} else if (notificationName == "FileDownloadFailed") {
				if (notificationData != null) {
					FileDefinition fileDef = notificationData as FileDefinition;
					if (fileDef != null)
						handleDownloadFailedForProduct(fileDef.GetProductId());
				}
			} else if (notificationName == "SyncDidFinishOnOtherThread") {
				// Walks this data set's sync changes. Inserted detail rows either queue store info
				// or an auto-download, updated rows with product id -1 get a converted id, deleted
				// rows lose their files, archive rows for this device force archive or install,
				// and read locations from other devices are remembered.
				otDictionary dict = (notificationData as otDictionary);
				if (dict != null) {
					otArray<otObject> managedDataSetChanges = ((dict.GetValueForKey(GetManagedDataSetName())) as otArray<otObject>);
					if (managedDataSetChanges != null) {
						otMutableArray<otInt64> shouldDownloadIds = new otMutableArray<otInt64> ();
						otMutableArray<otInt64> toDownloadedDocIds = new otMutableArray<otInt64> ();
						
						for (int i = managedDataSetChanges.Length(), y = 0; y < i; y++) {
							otSyncChangeEvent ev = (managedDataSetChanges.GetAt(y) as otSyncChangeEvent);
							if (ev != null) {
								otSyncRow row = ev.GetSyncRow ();
								if (row != null) {
									otString tableName = row.GetTableName ();
									if (tableName != null && tableName.Equals ((string)otUserDocumentDetail.TableName (), true)) {
										if (ev.GetSyncChangeEventType () == otGenericSyncClient.SYNC_INSERTED_ROW_TYPE) {
											otInt64 docId = new otInt64 (row.GetItemUniqueId ());
											otDocument doc = otDocument.GetExistingDocumentFromUserDocumentDetailId(docId.GetValue());
											// A document without store info is queued for store
											// info rather than download; the product id comes from
											// the converter when no document exists yet.
											if (doc == null || !doc.IsStoreInfoSet()) {
												otInt64 productId = null;
												if (doc == null) {
													productId = otInt64.Int64WithValue(GetProductIdFrom_DeprecatedDocId(docId.GetValue()));
												} else {
													productId = doc.GetProductIdAsObject();
												}
												if (productId.GetValue() > 0) {
													toDownloadedDocIds.Append(productId);
												}
											} else if (shouldAutoDownloadDoc(doc)) {
												shouldDownloadIds.Append(doc.GetProductIdAsObject());
											}
											
											// The prompt flag is set for each inserted detail row
											// while both settings are off, whatever the document's
											// state.
											if(otReaderSettings.Instance().GetBoolForId(1279, false) == false &&
												otReaderSettings.Instance().GetBoolForId(1285, false) == false) {
												
												mShouldPromptToEnableAutoDownloads = true;
											}
											
											docId = null;
										} else if (ev.GetSyncChangeEventType () == otGenericSyncClient.SYNC_UPDATED_ROW_TYPE) {
											// A synced product id of -1 is replaced with the
											// converted id unless the converter reports an unknown
											// conversion.
											otSQLCol productIdCol = row.GetColumnNamed(otUserDocumentDetail.PRODUCT_ID_COL_WCHAR);
											if (productIdCol != null && productIdCol.GetValueAsInteger () == -1) {
												otUserDocumentDetail zDoc = otUserDocumentDetail.CreateExistingUserDocumentDetailHavingId(row.GetItemUniqueId(), this);
												if (zDoc != null) {
													long productId = GetProductIdFrom_DeprecatedDocId (row.GetItemUniqueId ());
													if (productId != LibraryIdentifierConverter.UNKNOWN_CONVERSION) {
														zDoc.SetProductId (productId);
														zDoc.Save ();
													}
												}
											}
										} else if (ev.GetSyncChangeEventType () == otGenericSyncClient.SYNC_DELETED_ROW_TYPE) {
											// The deleted row's product id selects the file
											// records whose files are deleted and whose rows are
											// removed.
											otSyncAttribute productIdAttr = row.GetColumnNamed(otUserDocumentDetail.PRODUCT_ID_COL_WCHAR);
											if (productIdAttr != null) {
												core.talleVia.types.otString expression = core.talleVia.types.otString.CreateStringWithFormat("%1$@ == ?", otLibraryFile.PRODUCT_ID_COL_WCHAR);
												otSQLArgs args = new otSQLArgs ();
												otFetchRequest fetch = new otFetchRequest (otLibraryFile.TableName ());
												
												args.AddInt64 (productIdAttr.GetValueAsInteger ());
												fetch.SetPredicate (expression, args);
												
												otArray<otInt64> ids = mManagedDataContext.PerformFetchRequest (fetch);
												if (ids != null) {
													for (int x = 0; x < ids.Length (); x++) {
														otLibraryFile zFile = new otLibraryFile (ids.GetAt (x).GetValue (), this);
														zFile.DeleteFile ();
														mManagedDataContext.RemoveExistingManagedData (zFile);
													}
												}
												fetch = null;
												args = null;
												expression = null;
											}
										}
									} else if (tableName != null && tableName.Equals ((string)otDocumentArchivedAttribute.TableName (), true)) {
										// Only archive rows for this device are acted on; a
										// force-archive status removes a downloaded document and a
										// force-install status queues an undownloaded one.
										if (ev.GetSyncChangeEventType () == otGenericSyncClient.SYNC_INSERTED_ROW_TYPE || ev.GetSyncChangeEventType () == otGenericSyncClient.SYNC_UPDATED_ROW_TYPE) {
											otDocumentArchivedAttribute aHiddenDocArch = new otDocumentArchivedAttribute (row.GetItemUniqueId (), this);
											core.talleVia.types.otString archDeviceId = aHiddenDocArch.GetDeviceId ();
											if (archDeviceId != null && archDeviceId.Equals(otDevice.Instance().GetDeviceId(), true)) {
												core.talleVia.types.otString installedStatus = aHiddenDocArch.GetInstalledStatus ();
												if (installedStatus != null) {
													if (installedStatus.Equals (otDocumentArchivedAttribute.INSTALLED_STATUS_FORCE_ARCHIVE, true)) {
														otDocument doc = otDocument.GetExistingDocumentFromUserDocumentDetailId(aHiddenDocArch.GetUserDocumentDetailId ());
														if (doc != null && doc.IsDownloaded()) {
															RemoveDocumentFromLibrary (doc);
														}
													} else if (installedStatus.Equals (otDocumentArchivedAttribute.INSTALLED_STATUS_FORCE_INSTALL, true)) {
														otDocument doc = otDocument.GetExistingDocumentFromUserDocumentDetailId(aHiddenDocArch.GetUserDocumentDetailId ());
														if (doc != null && !doc.IsDownloaded ()) {
															shouldDownloadIds.Append (doc.GetProductIdAsObject());
														}
													}
												}
											}
											aHiddenDocArch = null;
										}
									} else if (tableName != null && tableName.Equals ((string)otLastReadLocation.TableName (), true)) {
										// A read location written by another device is kept, and a
										// later one in the same sync replaces it.
										if (ev.GetSyncChangeEventType () == otGenericSyncClient.SYNC_INSERTED_ROW_TYPE || ev.GetSyncChangeEventType () == otGenericSyncClient.SYNC_UPDATED_ROW_TYPE) {
											otLastReadLocation aLocRef = new otLastReadLocation (row.GetItemUniqueId (), this);
											core.talleVia.types.otString locDeviceIdRef = core.talleVia.types.otMutableString.CreateMutableString (otDevice.Instance().GetDeviceId()).ToOTString();
											if (!locDeviceIdRef.Equals((string)aLocRef.GetDeviceId (), true)) {
												mUpdatedLastReadLocation = null;
												mUpdatedLastReadLocation = aLocRef;
											}
											aLocRef = null;
										}
									}
								}
							}
						}
						
						// Both batches run once after the walk, and the sync-finished event then
						// drops visibility caches so synced changes appear.
						if (shouldDownloadIds.Length () > 0) {
							core.sybeTor.library.store.otProductDownloadManager.Instance ().StartDownloadOfDocumentsFromProductIds (shouldDownloadIds, true);
						}
						shouldDownloadIds = null;
						
						if (toDownloadedDocIds.Length () > 0) {
							_queueDocumentsForStoreInfoDownload (toDownloadedDocIds);
						}
						toDownloadedDocIds = null;
						
						FireLibraryChangedEvent (LIBRARY_CHANGE_SYNC_FINISHED, -1);
					}
				}
			} else if (notificationName == "Core_LibraryChangedEvent") {
				// Caches are cleared before reposting so listeners that query the library in
				// response see fresh data.
				otLibraryChangedEventArgs eventArgs = notificationData as otLibraryChangedEventArgs;
				ClearCachedData (eventArgs.GetUpdateType (), eventArgs.GetDataId ());
				core.talleVia.application.otNotificationCenter.Instance ().PostNotificationDelayed (this, "LibraryChangedEvent", notificationData);
			} else if (notificationName == "FireCore_LibraryChangedEvent") {
				// An event fired off the main thread comes back here and is fired again through
				// FireLibraryChangedEvent.
				otLibraryChangedEventArgs eventArgs = notificationData as otLibraryChangedEventArgs;
				FireLibraryChangedEvent (eventArgs.GetUpdateType (), eventArgs.GetDataId ());
			} else if ((notificationName == "TextEngineFinishedDraw" ||
						   notificationName == "TextEngineLocationChangeEvent" ||
						   notificationName == "TextEngineFinishedScrolling") &&
						  notificationData != null) {
				// Too many events are being fired on large documents to clear the cache for each event. Ignore the event
			} else if (notificationName == otStore.ProductDataUpdated) {
				// Only a store update task as sender replaces the update list; listeners are told
				// at once, not delayed.
				otStoreUpdateTask task = sender as otStoreUpdateTask;
				if (task != null) {
					mAvailableUpdates = null;
					
					otArray<core.talleVia.types.otInt64> newUpdatableIds = task.GetUpdateableProductIds();
					mAvailableUpdates = new otMutableArray<core.talleVia.types.otInt64>();
					mAvailableUpdates.AppendArrayContents(newUpdatableIds);
					
					otLogger.Instance().LogInfo(otStringExtensions.PrintF("Got available updates: %@", mAvailableUpdates.ToOTString().ToPlatformString()));
					
					core.talleVia.application.otNotificationCenter.Instance().PostNotification(this, LibraryUpdatesAvailableNotification);
				}
			} else if (notificationName == "SyncManagerFinishedSync") {
				// we want to scan the remote purchase history for new data
				long curTime = otDevice.Instance().GetUTCTime();
				// The value is 24 * 60 * 60 = 86400 seconds, so a purchase scan starts at most
				// once per day in this process.
				int tenPerDayInSeconds = 24 * 60 * 60;
				bool lastSyncWasSuccessful = false;
				if (GetSyncClient() != null)
					lastSyncWasSuccessful = GetSyncClient().WasLastSyncSuccessful();
				else
					lastSyncWasSuccessful = otSyncManager.Instance().WasLastSyncSuccessful();
				// A scan starts only while none has completed, after a successful sync, and once
				// the interval has passed; after launch the timestamp is 0, so the first eligible
				// sync starts one.
				if (IsPurchaseScanComplete() == false && lastSyncWasSuccessful && curTime - mPurchaseScanTimestamp >= tenPerDayInSeconds) {
					otTaskRunner.StartNewAndForget(new LibraryPurchaseScanTask());
					mPurchaseScanTimestamp = curTime;
				}

				// The prompt is posted once and the flag reset, so later syncs do not repeat it
				// unless new inserts set it again.
				if (mShouldPromptToEnableAutoDownloads) {
					core.talleVia.application.otNotificationCenter.Instance().PostNotificationDelayed(this, "PromptUserToTurnOnAutomaticDownloads");
					mShouldPromptToEnableAutoDownloads = false;
				}

				// The location is posted once for the finished sync and then forgotten.
				if (mUpdatedLastReadLocation != null) {
						core.talleVia.application.otNotificationCenter.Instance().PostNotificationDelayed(this, "LastReadLocationUpdatedOnAnotherDevice", mUpdatedLastReadLocation);
					mUpdatedLastReadLocation = null;
				}
			}
			
			base.HandleNotification (sender, notificationName, notificationData);
		}
		
		public virtual void StopStoreInfoDownloadAndWait ()
		{
			mStoreInfoTaskController.CancelAllAndWait (0);
		}
		
		/// <summary>
		/// Each call enqueues one task for the whole id list and starts the controller; the
		/// controller runs queued tasks one after another.
		/// </summary>
		protected virtual void _queueDocumentsForStoreInfoDownload (otArray<otInt64> productIds)
		{
			otStoreInfoDownloadTask task = new otStoreInfoDownloadTask (productIds);
			mStoreInfoTaskController.EnqueueTask (task);
			mStoreInfoTaskController.StartQueuedTasks ();
			task = null;
		}
	}
}
