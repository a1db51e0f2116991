/*
 * Contracts for e-book resources and their parsing, search hits, history, the document library,
 * DRM, downloads and store updates, locations, navigation choosers, search, verse utilities and
 * fetch controllers. Many concepts appear twice: an internal interface built on ot-prefixed types,
 * and a public one using strings, lists and tasks, often with the same method names. Public
 * interfaces mostly add INotifyPropertyChanged and read-only properties that views can bind to,
 * and slower lookups return Tasks. Content parsing runs as callbacks, and each callback receives
 * the reader, so a handler can cancel the parse.
 */
namespace core.sybeTor.ePub {
/// <summary>
/// Lookups by anchor or dictionary word, the default dictionary and the verse data are
/// asynchronous. The path, IsBible and ContainsVerse answer synchronously.
/// </summary>
public interface IEPubResource : core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	string GetPath();

	bool IsBible();

	System.Threading.Tasks.Task<core.sybeTor.location.IDocumentLocation> GetLocationForAnchorAsync(string anchor);

	System.Threading.Tasks.Task<core.sybeTor.location.IDocumentLocation> GetLocationForDictionaryWordAsync(string word);

	System.Threading.Tasks.Task<core.sybeTor.library.IDocument> GetDefaultDictionaryAsync();

	bool ContainsVerse(core.sybeTor.location.IVerseLocation verseLocation);

	System.Threading.Tasks.Task<core.sybeTor.bibleInfo.IEPubBibleInfo> GetVerseDataAsync();

}
}
namespace core.sybeTor.ePub.contentParsing.filters {
/// <summary>
/// Callback sink for a content parse. Every event except ParserError receives the reader, whose
/// only member is CancelParsing, so a filter can stop the parse from inside a callback. ParserError
/// gets only the message and has no reader to cancel through.
/// </summary>
internal interface IContentFilter : core.talleVia.prideDexs.IObject
{
	void DidStartDocument(core.sybeTor.ePub.contentParsing.readers.IContentReader parser);

	void DidEndDocument(core.sybeTor.ePub.contentParsing.readers.IContentReader parser);

	void ParserError(string errorMessage);

	void DidStartTag(core.sybeTor.ePub.contentParsing.readers.IContentReader parser, core.talleVia.xml.sax2.nodes.otXmlElement tag);

	void DidEndTag(core.sybeTor.ePub.contentParsing.readers.IContentReader parser, core.talleVia.xml.sax2.nodes.otXmlElement tag);

	void DidFindWhitespace(core.sybeTor.ePub.contentParsing.readers.IContentReader parser, string text);

	void DidFindPunctuation(core.sybeTor.ePub.contentParsing.readers.IContentReader parser, string text);

	/// <summary>
	/// The word events bracket a word's text, which is reported through DidFindTextInWord between
	/// DidStartWord and DidEndWord. Whitespace and punctuation have their own calls.
	/// </summary>
	void DidStartWord(core.sybeTor.ePub.contentParsing.readers.IContentReader parser);

	void DidFindTextInWord(core.sybeTor.ePub.contentParsing.readers.IContentReader parser, string text);

	void DidEndWord(core.sybeTor.ePub.contentParsing.readers.IContentReader parser);
}
}
namespace core.sybeTor.ePub.contentParsing.readers {
/// <summary>
/// The reader exposes only cancellation to its callbacks. Handlers cannot read parser state through
/// it and see only the tag or text arguments they are given.
/// </summary>
internal interface IContentReader : core.talleVia.prideDexs.IObject
{
	void CancelParsing();
}
}
namespace core.sybeTor.ePub.contentParsing.util {
/// <summary>
/// Copy settings held as Get/Set method pairs rather than properties. Verse references and titles
/// can each be prepended, appended or both, and each kind has its own separator string and fallback
/// string. EncloseWithQuotes is one more flag.
/// </summary>
public interface ICopyOptions
{
	bool GetIncludeHeadings();

	void SetIncludeHeadings(bool value);

	bool GetIncludeVerseNumbers();

	void SetIncludeVerseNumbers(bool value);

	bool GetPrependVerseReference();

	void SetPrependVerseReference(bool value);

	bool GetAppendVerseReference();

	void SetAppendVerseReference(bool value);

	string GetVerseReferenceSeparator();

	void SetVerseReferenceSeparator(string value);

	string GetFallbackVerseReference();

	void SetFallbackVerseReference(string value);

	bool GetPrependTitle();

	void SetPrependTitle(bool value);

	bool GetAppendTitle();

	void SetAppendTitle(bool value);

	bool GetEncloseWithQuotes();

	void SetEncloseWithQuotes(bool value);

	string GetTitleSeparator();

	void SetTitleSeparator(string value);

	string GetFallbackTitle();

	void SetFallbackTitle(string value);

}
}
namespace core.sybeTor.ePub.contentParsing.writers {
/// <summary>
/// Mirrors the filter's tag, whitespace, punctuation, text and word callbacks under Handle names.
/// It has no document start, end or error hooks, and word text arrives through HandleText.
/// </summary>
internal interface IContentWriter : core.talleVia.prideDexs.IObject
{
	void HandleStartTag(core.sybeTor.ePub.contentParsing.readers.IContentReader parser, core.talleVia.xml.sax2.nodes.otXmlElement tag);

	void HandleEndTag(core.sybeTor.ePub.contentParsing.readers.IContentReader parser, core.talleVia.xml.sax2.nodes.otXmlElement tag);

	void HandleWhitespace(core.sybeTor.ePub.contentParsing.readers.IContentReader parser, string text);

	void HandlePunctuation(core.sybeTor.ePub.contentParsing.readers.IContentReader parser, string text);

	void HandleText(core.sybeTor.ePub.contentParsing.readers.IContentReader parser, string text);

	void HandleStartWord(core.sybeTor.ePub.contentParsing.readers.IContentReader parser);

	void HandleEndWord(core.sybeTor.ePub.contentParsing.readers.IContentReader parser);
}
}
namespace core.sybeTor.ePub.index {
/// <summary>
/// FlagsAttribute with power-of-two values lets groups combine by bitwise OR and be tested with
/// AND. For example, OldTestament | Law is 1 + 8 = 9, and (9 &amp; Law) != 0. Unknown is 0, so it
/// can never be detected as a set bit.
/// </summary>
[System.FlagsAttribute]
public enum BibleCanonicalGroup : int {
	Unknown = 0,

	OldTestament = 1,

	NewTestament = 2,

	Deuterocanonical = 4,

	Law = 8,

	History = 16,

	Psalms = 32,

	Wisdom = 64,

	Prophets = 128,

	Gospels = 256,

	Acts = 512,

	AllEpistles = 1024,

	PaulineEpistles = 2048,

	Revelation = 4096,

	/// <summary>
	/// EntireBible is its own bit, 8192, not the union of the bits above it, which would be 8191. A
	/// value with every other group bit set still does not include EntireBible.
	/// </summary>
	EntireBible = 8192,
}
/// <summary>
/// Only GroupTitle and VerseLocationHit can be set; the rest are read-only. INotifyPropertyChanged
/// gives bound views a way to learn of changes.
/// </summary>
public interface IEPubSearchHit : core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	int BookNumber
	{
		get;
	}

	string ChapterVerse
	{
		get;
	}

	string GroupTitle
	{
		get;
		set;
	}

	string HTMLFragment
	{
		get;
	}

	core.sybeTor.location.IVerseLocation VerseLocationHit
	{
		get;
		set;
	}

	bool IsBibleHit
	{
		get;
	}

	bool HasLocation
	{
		get;
	}

	/// <summary>
	/// This is the flags enum above, so one hit can carry several groups at once, such as a
	/// testament bit together with a section bit.
	/// </summary>
	BibleCanonicalGroup CanonicalGroup
	{
		get;
	}
}

}
namespace core.sybeTor.ePub.util {
/// <summary>
/// Internal view of an e-book package's metadata and structure, returning ot-prefixed strings and
/// arrays. Metadata getters come first, then spine traversal, manifest lookups and index-based
/// spine access.
/// </summary>
internal interface IEPubResourceContent : core.talleVia.prideDexs.IObject
{
	core.talleVia.types.otString GetRootOPFPath();

	core.talleVia.types.otString GetTitle();

	core.talleVia.types.otString GetAbbreviatedTitle();

	core.talleVia.util.otArray<core.talleVia.types.otString> GetCreators();

	core.talleVia.util.otArray<core.talleVia.types.otString> GetCategories();

	core.talleVia.util.otArray<core.talleVia.types.otString> GetResourceTypes();

	core.talleVia.types.otString GetPublisherName();

	core.talleVia.types.otString GetCopyright();

	int GetLanguage();

	long GetProductId();

	bool IsApp();

	bool IsForceVerseCanonical();

	bool ShouldDisableBlockCache();

	bool ShouldForceVerticalScroll();

	long GetStrongsDictionaryId();

	long GetDefaultDictionaryId();

	int GetMinApiLevel();

	// Time the book was built.
	long GetBuildTimeStamp();

	core.talleVia.types.otString GetTOCItemID();

	/// <summary>
	/// The spine is the reading order. GetFirstItemInSpine, GetNextFileInSpine and
	/// GetPreviousFileInSpine walk it one item at a time, and IndexOfFileItem with SpineItemAtIndex
	/// give access by position.
	/// </summary>
	core.talleVia.util.otArray<otEPubSpineItem> GetSpineItems();

	/// <summary>
	/// The manifest is offered as a dictionary, as an array, and filtered to CSS items. Single
	/// items come from an id, a path or an href suffix match.
	/// </summary>
	core.talleVia.util.otDictionary GetManifest();

	core.talleVia.util.otArray<otEPubManifestItem> GetManifestAsArray();

	core.talleVia.util.otArray<otEPubManifestItem> GetCSSManifestItems();

	/// <summary>
	/// Guide items come back as plain otObject values, while GuideItemForType returns a manifest
	/// item for one guide type.
	/// </summary>
	core.talleVia.util.otArray<core.talleVia.prideDexs.otObject> GetGuideItems();

	bool GetCreateTocFromVerseData();

	bool ShouldForceSingleColumn();

	bool HasContentIndexFile();

	/// <summary>
	/// The three DRM getters return plain ints: an action for violations, a trial period and a
	/// device limit.
	/// </summary>
	int GetDRMViolationAction();

	int GetDRMTrialPeriod();

	int GetDRMMaxDevices();

	core.talleVia.util.otArray<core.talleVia.types.otString> GetSpineIDs();

	// Page traversal
	otEPubSpineItem GetFirstItemInSpine();

	otEPubSpineItem GetNextFileInSpine(otEPubSpineItem item);

	otEPubSpineItem GetPreviousFileInSpine(otEPubSpineItem item);

	otEPubSpineItem GetSpineItemForIdRef(core.talleVia.types.otString idref);

	/// <summary>
	/// Tests a manifest item against the spine, since a package manifest can list files, such as
	/// stylesheets, that are not in the reading order.
	/// </summary>
	bool IsItemInSpine(otEPubManifestItem item);

	// Manifest accessors
	otEPubManifestItem GetManifestItemForId(core.talleVia.types.otString _id);

	otEPubManifestItem GetManifestItemForPath(core.talleVia.types.otString path);

	core.talleVia.util.otArray<otEPubManifestItem> GetManifestItemsWithHrefSuffix(core.talleVia.types.otString suffix);

	// Find the index of a spine file item by the item's idref
	int IndexOfFileItem(core.talleVia.types.otString idRef);

	otEPubSpineItem SpineItemAtIndex(int index);

	otEPubManifestItem GuideItemForType(string type);

}
}
namespace core.sybeTor.history {
/// <summary>
/// CreateHistoryData produces the public history data object for this content.
/// </summary>
public interface IHistoryContent
{
	core.sybeTor.history.windows.IHistoryData CreateHistoryData();

}
/// <summary>
/// Adds internal operations to the public history data contract: serialising to JSON, reporting the
/// product id and loading into a web text view. Because it inherits the public interface, an
/// instance can be passed wherever the public type is expected.
/// </summary>
internal interface IHistoryData : core.sybeTor.history.windows.IHistoryData, core.talleVia.prideDexs.IObject
{
	core.talleVia.json.IJsonObject ToJsonObject();

	long GetProductId();

	void LoadIntoWebView(core.melreTor.webTextView.otWebTextView targetWebView);

}
/// <summary>
/// A stored history entry. Its payload is reached by calling GetAuxiliaryContent, then
/// CreateHistoryData on that content.
/// </summary>
public interface IHistoryEvent : core.otData.managedData.IManagedData, core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	string Name
	{
		get;
	}

	long DocId
	{
		get;
	}

	core.sybeTor.location.IDocumentLocation GetLocation();

	IHistoryContent GetAuxiliaryContent();

}
/// <summary>
/// History is scoped by window. The current event and recent events are fetched asynchronously per
/// window, while LastLocationForWindow answers synchronously. ClearAllAsync is keyed by an engine
/// id rather than a window id.
/// </summary>
public interface IHistoryManager : core.otData.managedData.IManagedDataManager, core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	System.Threading.Tasks.Task ClearAllAsync(long forEngineId);

	System.Threading.Tasks.Task<IHistoryEvent> GetCurrentEventAsync(long windowId);

	core.sybeTor.location.IDocumentLocation LastLocationForWindow(long windowId);

	/// <summary>
	/// windowId is an int here, while the other members take long window ids.
	/// </summary>
	System.Threading.Tasks.Task<System.Collections.Generic.IList<IHistoryEvent>> GetRecentHistoryEventsAsync(int windowId, int daysCount);

}
}
namespace core.sybeTor.library {
/// <summary>
/// Public face of a library document. Several values exist both as a bindable property and as a
/// method, such as ProductId and GetProductId, or AbbreviatedTitle and GetAbbreviatedTitle.
/// Favorite is the only settable property.
/// </summary>
public interface IDocument : core.otData.managedData.IManagedData, core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	string Title
	{
		get;
	}

	string AbbreviatedTitle
	{
		get;
	}

	string Author
	{
		get;
	}

	string Publisher
	{
		get;
	}

	string Category
	{
		get;
	}

	bool Favorite
	{
		get;
		set;
	}

	bool IsLocal
	{
		get;
	}

	bool IsDownloaded();

	string PrimaryCategoryString
	{
		get;
	}

	long GetProductId();

	long ProductId
	{
		get;
	}

	System.Threading.Tasks.Task<core.sybeTor.library.IDocument> GetDefaultDictionaryAsync();

	bool HasNavigation
	{
		get;
	}

	bool IsBible();

	bool HasVerseData();

	bool HasTOCData();

	bool UseVerseForTOC();

	bool HasDictionaryData();

	System.Threading.Tasks.Task<System.Collections.Generic.IList<core.sybeTor.navigation.IChooserRoot>> GetDocumentChoosersAsync();

	bool ShouldBlockAccess();

	bool IsDisplayInLibrary();

	bool IsVisible(bool ignoreDeviceVisibility);

	long GetUserCategories();

	string GetAbbreviatedTitle();

	string GetPublisherName();

	string GetAuthorString(bool properFormat);

	string GetCopyright();

	core.sybeTor.ePub.IEPubResource GetMainEPubResource();

	long GetTimeStamp();

	/// <summary>
	/// DeleteFilesAndHideFromDevice returns void and gives callers no success result, so CanDelete
	/// is the query available before calling it.
	/// </summary>
	bool CanDelete();

	void DeleteFilesAndHideFromDevice();

	core.talleVia.image.IImage CoverImage
	{
		get;
	}

	/// <summary>
	/// The status proxy reports IsDownloading and a double Progress separately from the document,
	/// so a view can bind to download state on its own.
	/// </summary>
	core.sybeTor.library.IDocumentStatusProxy DownloadStatusProxy
	{
		get;
	}

}
public interface IDocumentStatusProxy
{
	bool IsDownloading
	{
		get;
	}

	double Progress
	{
		get;
	}

}
/// <summary>
/// Entry point to installed documents. Product ids resolve through GetDocumentFromProductIdAsync or
/// GetLocalDocumentFromProductIdAsync. Defaults can be requested per window type, for Bibles in
/// general, or for a given reference.
/// </summary>
public interface ILibrary : core.otData.managedData.IManagedDataManager, core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	System.Threading.Tasks.Task<long[]> GetAllInstalledProductIdsAsync();

	System.Threading.Tasks.Task<core.sybeTor.library.IDocument> GetDocumentFromProductIdAsync(long productId);

	System.Threading.Tasks.Task<core.sybeTor.library.IDocument> GetLocalDocumentFromProductIdAsync(long productId);

	System.Threading.Tasks.Task<core.sybeTor.library.IDocument> GetDefaultDocumentAsync(core.melreTor.webTextView.WindowType forWindow);

	System.Threading.Tasks.Task<core.sybeTor.library.IDocument> GetDefaultBibleAsync();

	System.Threading.Tasks.Task<core.sybeTor.library.IDocument> GetDefaultBibleForReferenceAsync(string reference);

	System.Threading.Tasks.Task<core.sybeTor.library.ILibraryCategory> GetFavoritesCategoryAsync();

	System.Threading.Tasks.Task MoveFavoriteFromIndexToIndexAsync(long startIndex, long endIndex);

	/// <summary>
	/// ignoreUndownloaded defaults to false, so omitting it is the same as passing false.
	/// </summary>
	System.Threading.Tasks.Task<System.Collections.Generic.IList<core.sybeTor.library.ILibraryCategory>> GetAllCategoriesAsync(bool ignoreUndownloaded = false);

	System.Threading.Tasks.Task<System.Collections.Generic.IList<core.sybeTor.library.IDocument>> GetAllDocumentsAsync();

	System.Threading.Tasks.Task<System.Collections.Generic.IList<core.sybeTor.library.IDocument>> GetRecentDocumentsAsync();

	System.Threading.Tasks.Task<System.Collections.Generic.IList<core.sybeTor.library.ILibraryItem>> GetVisibleBooksAsync(bool includeFavorites);

	System.Threading.Tasks.Task<System.Collections.Generic.IList<core.sybeTor.library.IDocument>> GetAllBiblesAsync();

	/// <summary>
	/// One flag governs the whole sequence: every id is read as a product id when isProductIds is
	/// true and as a document id otherwise. Mixed ids need separate calls.
	/// </summary>
	System.Threading.Tasks.Task RemoveDocumentsFromProductOrDocIdsAsync(System.Collections.Generic.IEnumerable<long> productOrDocIds, bool isProductIds);

	bool HasBible();

	void InitializeLibrary();

}
/// <summary>
/// A category is also a public document collection. Its documents are available through the
/// Documents property, GetAllDocumentsAsync, and the inherited GetDocuments.
/// </summary>
public interface ILibraryCategory : core.otData.managedData.IManagedData, core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged, core.sybeTor.library.windows.ILibraryDocumentsCollection
{
	string Title
	{
		get;
	}

	bool IsFavorites
	{
		get;
	}

	System.Threading.Tasks.Task<System.Collections.Generic.IList<core.sybeTor.library.IDocument>> GetAllDocumentsAsync();

	System.Collections.Generic.IList<core.sybeTor.library.IDocument> Documents
	{
		get;
	}

}
/// <summary>
/// Internal twin of the public collection contract with the same method names. It returns an
/// otArray of otDocument and an otString title instead of a list and a string.
/// </summary>
internal interface ILibraryDocumentsCollection : core.talleVia.prideDexs.IObject
{
	core.talleVia.util.otArray<otDocument> GetDocuments(bool userSortIndexed);

	core.talleVia.types.otString GetCollectionTitle();

	bool IsAllDocumentsCollection();

	bool IsArchivedCollection();

	bool IsFavoritesCollection();

	bool IsUserGeneratedCollection();
}
/// <summary>
/// Pairs a document with a category. Both are settable, so one item object can be repointed.
/// </summary>
public interface ILibraryItem : core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	core.sybeTor.library.IDocument Document
	{
		get;
		set;
	}

	core.sybeTor.library.ILibraryCategory Category
	{
		get;
		set;
	}

}
/// <summary>
/// These are const strings, so their values are copied into each user when that user is built.
/// Changing one requires rebuilding every user, and the same names must be used wherever the
/// notification is posted and observed.
/// </summary>
public static class Library
{
	public const string LibraryChangeNotification = "Core_LibraryChangedEvent";

	public const string LibraryChangeKeyName = "LibraryChangeKeyName";

	public const string LibraryChangeKeyDataId = "LibraryChangeKeyDataId";

	public const string LibraryChangeDocumentAdded = "LibraryChangeDocumentAdded";

	public const string LibraryChangeDocumentHidden = "LibraryChangeDocumentHidden";
}
}
namespace core.sybeTor.library.drm {
/// <summary>
/// SetFileOpenAttemptOnSuccess takes a file-open attempt, and SendSuccessNotificationIfSet acts
/// only if one has been set. The setter therefore has to run first for anything to be sent.
/// </summary>
public interface IDRMInteraction : core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	void SetFileOpenAttemptOnSuccess(core.melreTor.util.IFileOpenAttempt attempt);

	core.talleVia.network.IHTTPURL GetURLForBasePage();

	void SendSuccessNotificationIfSet();

	void ReloadData();

	void RegistrationAttempted();

}
/// <summary>
/// Per-document DRM queries: the best matching policy, returned as a document definition; whether
/// to block access; and a registration attempt that runs asynchronously and returns nothing.
/// </summary>
public interface IDRMManager : core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	core.sybeTor.library.util.IDocumentDefinition GetBestMatchDRMPolicyForDocument(long docId);

	bool ShouldBlockAccessToDocumentWithProductId(long docId);

	void AttemptToRegisterDocumentAsynchronouslyWithProductId(long docId);

	void DownloadManifestRegisterDocIds(bool forceAnonymous, System.Collections.Generic.IList<long> docIds);

}
}
namespace core.sybeTor.library.store {
/// <summary>
/// Downloads are queued by product id. A batch can be moved to the front of the queue and can
/// include an update check, and GetDocumentsInDownloadQueue lists what is queued.
/// </summary>
public interface IProductDownloadManager : core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	void StartDownloadOfDocumentFromProductIds(System.Collections.Generic.IEnumerable<long> productIds, bool checkForUpdates, bool shouldMoveToFrontOfQueue);

	System.Collections.Generic.IList<core.sybeTor.library.util.IDocumentDefinition> GetDocumentsInDownloadQueue();

	/// <summary>
	/// Follows the Try pattern. Out parameters must be assigned even when the method returns false,
	/// so read docDef only after a true result.
	/// </summary>
	bool TryGetDownloadingDocument(long productId, out core.sybeTor.library.util.IDocumentDefinition docDef);

}
/// <summary>
/// CheckUpdateDataForProducts takes product ids as strings, unlike the long ids used elsewhere. It
/// reports through the public listener instead of returning a result.
/// </summary>
public interface IStore
{
	void CheckAndRegisterBundledProducts();

	void CheckUpdateDataForProducts(System.Collections.Generic.IEnumerable<string> productIds, bool forceAccountUpdate, core.sybeTor.library.store.windows.IStoreUpdateListener listener);

}
/// <summary>
/// Has the same method names as the public listener, but takes ot-prefixed arguments: a concrete
/// otStoreUpdateTask and an otInt64 percentage.
/// </summary>
internal interface IStoreUpdateListener
{
	void UpdateableProductsUpdate(otStoreUpdateTask task);

	void UpdateableProductsProgressUpdate(core.talleVia.types.otInt64 percentComplete);
}
/// <summary>
/// Progress is an int percentage. GetUpdateableProductIds gives the product ids as longs.
/// </summary>
public interface IStoreUpdateTask : core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	bool IsFinished();

	int GetPercentComplete();

	System.Collections.Generic.IList<long> GetUpdateableProductIds();

}
}
namespace core.sybeTor.library.store.windows {
/// <summary>
/// The progress callback receives the percentage as a long, while the task's own GetPercentComplete
/// returns an int.
/// </summary>
public interface IStoreUpdateListener
{
	void UpdateableProductsUpdate(core.sybeTor.library.store.IStoreUpdateTask task);

	void UpdateableProductsProgressUpdate(long percentComplete);

}
}
namespace core.sybeTor.library.util {
/// <summary>
/// Explicit numbers keep each member's int value fixed even if members are reordered. None is 0,
/// the value a default-initialised DownloadStatus holds.
/// </summary>
public enum DownloadStatus : int {
	None = 0,

	DownloadPending = 1,

	InProgress = 2,

	Success = 3,

	Failed = 4,

	Canceled = 5,
}
/// <summary>
/// A document downloaded as a set of files. Files lists them and TotalFiles counts them, while
/// FileIndexCurrentlyDownloading and CurrentlyDownloadingFile point at the active one. Update takes
/// a single file definition.
/// </summary>
public interface IDocumentDefinition : core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	void CancelDownload();

	string Title
	{
		get;
	}

	System.Collections.Generic.IList<core.sybeTor.library.util.IFileDefinition> Files
	{
		get;
	}

	bool IsCurrentlyDownloading
	{
		get;
	}

	int FileIndexCurrentlyDownloading
	{
		get;
	}

	int TotalFiles
	{
		get;
	}

	core.sybeTor.library.util.IFileDefinition CurrentlyDownloadingFile
	{
		get;
	}

	void Update(core.sybeTor.library.util.IFileDefinition file);

	long ProductId
	{
		get;
	}

	core.sybeTor.library.drm.IDRMDocumentTimer GetDocumentTimer();

	/// <summary>
	/// Progress comes both as a double and as raw byte counts from GetDownloadSize and
	/// GetDownloadedBytes.
	/// </summary>
	double DownloadedProgress
	{
		get;
	}

	long GetDownloadSize();

	long GetDownloadedBytes();

}
/// <summary>
/// One file of a download. Its ProductId is a string, whereas document product ids are longs.
/// Progress comes both as a double Progress and as an int GetProgressPercent.
/// </summary>
public interface IFileDefinition : core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	string Title
	{
		get;
	}

	DownloadStatus DownloadStatus
	{
		get;
	}

	string DownloadStatusString
	{
		get;
	}

	double Progress
	{
		get;
	}

	string ProductId
	{
		get;
	}

	long DownloadedBytes
	{
		get;
	}

	long DownloadSize
	{
		get;
	}

	long GetPlanTemplateId();

	int GetProgressPercent();

	string GetFileType();

}
}
namespace core.sybeTor.library.windows {
/// <summary>
/// Public collection contract. GetDocuments takes a flag for user sort order, and the Is queries
/// identify the kind: all documents, archived, favorites or user-generated.
/// </summary>
public interface ILibraryDocumentsCollection : core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	System.Collections.Generic.IList<core.sybeTor.library.IDocument> GetDocuments(bool userSortIndexed);

	string GetCollectionTitle();

	bool IsAllDocumentsCollection();

	bool IsArchivedCollection();

	bool IsFavoritesCollection();

	bool IsUserGeneratedCollection();

}
}
namespace core.sybeTor.location {
/// <summary>
/// Titles come both as async methods, with options for full book names and whole-verse precision,
/// and as Title and ShortTitle properties. GetVerseLocation and GetWordLocation give the
/// verse-based and word-based views.
/// </summary>
public interface IDocumentLocation : core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	System.Threading.Tasks.Task<string> GetShortTitleAsync();

	System.Threading.Tasks.Task<string> GetTitleForLocationAsync(bool useFullBookName, bool atWholeVerse);

	System.Threading.Tasks.Task<string> GetLocationForShareAsync();

	core.sybeTor.location.IVerseLocation GetVerseLocation();

	core.sybeTor.location.IEPubWordLocation GetWordLocation();

	/// <summary>
	/// ProductID is settable, so an existing location object can be pointed at another product.
	/// </summary>
	long ProductID
	{
		get;
		set;
	}

	string Title
	{
		get;
	}

	string ShortTitle
	{
		get;
	}

	string GetSpineId();

}
/// <summary>
/// Identifies a point by a block id and a word count within that block.
/// </summary>
public interface IEPubWordLocation : ILogicalLocation, IDocumentLocation, core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	long GetBlockId();

	long GetWordCountInBlock();

}
/// <summary>
/// SetVerse assigns document id, book, chapter, verse and versification scheme in one call, so the
/// numbers are always set together with the scheme they belong to.
/// </summary>
public interface IVerseLocation : ILogicalLocation, IDocumentLocation, core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	int GetBook();

	int GetChapter();

	int GetVerse();

	void SetVerse(long docId, int book, int chapter, int verse, long versificationScheme);

	bool IsEmpty();

	bool IsSpecialChapterMapping();

	bool IsSpecialLocation();

	/// <summary>
	/// The attribute has no error flag, so calls still build and only draw a warning. The copy is
	/// handed back through the out parameter.
	/// </summary>
	[System.ObsoleteAttribute("This is wrapping a static call on otVerseLocation")]
	void CopyTo(out core.sybeTor.location.IVerseLocation copiedLoc);

}
}
namespace core.sybeTor.navigation {
/// <summary>
/// Explicit values fix each kind's number. Unknown is 0, the default value of the type.
/// </summary>
public enum ChooserType : int {
	Unknown = 0,

	Verse = 1,

	Contents = 2,

	Dictionary = 3,

	Citation = 4,
}
/// <summary>
/// A node in a navigation tree. Children is the bindable list and GetChildrenDataAsync loads it
/// asynchronously. ShouldNavigate and GetLocation say whether choosing the item moves to a document
/// location, and where.
/// </summary>
public interface IChooserItem : core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	string Title
	{
		get;
	}

	string ShortTitle
	{
		get;
	}

	string Group
	{
		get;
	}

	ChooserType ChooserType
	{
		get;
	}

	bool IsLeaf
	{
		get;
	}

	bool ShouldNavigate();

	core.sybeTor.location.IDocumentLocation GetLocation();

	System.Threading.Tasks.Task<System.Collections.Generic.IList<core.sybeTor.navigation.IChooserItem>> GetChildrenDataAsync();

	System.Collections.Generic.IList<core.sybeTor.navigation.IChooserItem> Children
	{
		get;
	}

}
/// <summary>
/// Adds a lookup that returns child items for a given word.
/// </summary>
public interface IDictionaryChooserRoot : IChooserRoot, IChooserItem, core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	System.Threading.Tasks.Task<System.Collections.Generic.IList<core.sybeTor.navigation.IChooserItem>> GetDictionaryChildrenDataAsync(string lookupWord);

}
/// <summary>
/// Internal chooser tree with mutable titles. Its children come grouped, each otGroup holding
/// further chooser nodes.
/// </summary>
internal interface IDocumentChooser : core.talleVia.prideDexs.IObject
{
	core.talleVia.types.otMutableString GetTitle();

	void SetTitle(core.talleVia.types.otMutableString title);

	core.talleVia.types.otMutableString GetShortTitle();

	void SetShortTitle(core.talleVia.types.otMutableString title);

	core.talleVia.util.otArray<core.talleVia.util.otGroup<core.sybeTor.navigation.IDocumentChooser>> GetChildren();

	bool ShouldNavigate();

	core.sybeTor.location.otDocumentLocation GetLocation();
}
/// <summary>
/// Row-indexed navigation table. Rows are counted with an int but addressed with long indexes.
/// HasNodeForRow tells whether GetNodeForRow has a child node for that row, which lets tables nest.
/// GetRowForLocation and GetTitleForLocation map a location back to a row or title.
/// </summary>
internal interface IDocumentNavigationNode : core.talleVia.prideDexs.IObject
{
	int GetNumberOfRows();

	core.talleVia.types.otMutableString GetTitleForRow(long index);

	core.talleVia.types.otString GetAnchorForRow(long index);

	long GetWordCountForRow(long index);

	core.sybeTor.location.otDocumentLocation GetLocationForRow(long index);

	core.sybeTor.location.otDocumentLocation GetLocationForRow(long index, core.sybeTor.ePub.index.otEPubAnchorIndex anchorIndex);

	bool HasNodeForRow(long index);

	IDocumentNavigationNode GetNodeForRow(long index);

	core.talleVia.types.otMutableString GetTitleForLocation(core.sybeTor.location.otEPubLocation location);

	int GetRowForLocation(core.sybeTor.location.otEPubLocation location);
}
/// <summary>
/// CanonicalGroup is a string here, not the BibleCanonicalGroup flags used on search hits.
/// </summary>
public interface IVerseChooserItem : IChooserItem, core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	core.sybeTor.location.IVerseLocation GetVerseLocation();

	string CanonicalGroup
	{
		get;
	}

}
}
namespace core.sybeTor.parsingInfo {
public interface ILemmaLookup
{
	System.Collections.Generic.IList<string> GetLemmasForWord(string word);

}
/// <summary>
/// parse returns one mutable string and takes a second mutable string, englishParsingOut, that it
/// can write into, so one call can yield two results.
/// </summary>
internal interface Parsing
{
	core.talleVia.types.otMutableString parse(core.talleVia.types.otMutableString toParse, core.talleVia.types.otMutableString englishParsingOut);
}
}
namespace core.sybeTor.search {
public interface IManagedSearchFilter : core.otData.managedData.IManagedData, core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	System.Threading.Tasks.Task<string> GetTitleAsync();

}
/// <summary>
/// SearchAll and the web text view search return groups synchronously. The per-document and
/// autocomplete searches return tasks.
/// </summary>
public interface ISearchAllEngine
{
	float SearchProgress();

	System.Collections.Generic.IList<core.pelteTo.displayable.IRCDisplayableGroup> SearchAll(string searchString, core.sybeTor.search.IManagedSearchFilter filter);

	System.Collections.Generic.IList<core.pelteTo.displayable.IRCDisplayableGroup> SearchResultsForStringInWebTextView(string searchString, core.melreTor.webTextView.IWebTextView webTextView, core.sybeTor.search.IManagedSearchFilter filter);

	System.Threading.Tasks.Task<System.Collections.Generic.IList<core.pelteTo.displayable.IRCDisplayableGroup>> SearchResultsForDocumentAsync(string searchString, core.sybeTor.library.IDocument document, core.sybeTor.search.IManagedSearchFilter filter);

	System.Collections.Generic.IList<core.pelteTo.displayable.IRCDisplayableGroup> GetSearchHits(core.pelteTo.displayable.IRCSearchHitsInDocumentLink documentHitCount);

	core.pelteTo.displayable.IRCDisplayableGroup SearchForBookTitleHitsInLibrary(string searchString);

	core.pelteTo.displayable.IRCDisplayableGroup SearchForAuthorHitsInLibrary(string searchString);

	/// <summary>
	/// The JetBrains NotNull annotations are hints for static analysis, not runtime checks. They
	/// state that null must not be passed in and will not come back.
	/// </summary>
	[JetBrains.Annotations.NotNull]
	string SanitizeStringForSearch([JetBrains.Annotations.NotNull] string searchString);

	/// <summary>
	/// Here NotNull sits on the returned Task, so the task object is annotated as non-null even
	/// when there are no suggestions. maxHits is the requested cap on results.
	/// </summary>
	[JetBrains.Annotations.NotNull]
	System.Threading.Tasks.Task<System.Collections.Generic.IList<core.sybeTor.search.ISearchAutocompleteHit>> GetAutoCompleteSuggestionsAsync(string searchString, core.sybeTor.library.IDocument document, int maxHits);

}
public interface ISearchAutocompleteHit
{
	string Title
	{
		get;
	}

	int HitCount
	{
		get;
	}

}
}
namespace core.sybeTor.util {
/// <summary>
/// Book, chapter and verse as ints, with GetLocation giving the matching verse location.
/// </summary>
public interface IBCV : core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	core.sybeTor.location.IVerseLocation GetLocation();

	int GetBook();

	int GetChapter();

	int GetVerse();

}
/// <summary>
/// Holds a position both as book, chapter and verse and as record and offset, absolute or relative.
/// HasBcv and HasRecordOffset report which of these is present.
/// </summary>
public interface IBookLocation : core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	string VerseNumberToSpecialTextMapping_Full(int number);

	string GetFormattedString(bool useFullBookName);

	bool HasRecordOffset();

	int GetBook();

	int GetChapter();

	int GetVerse();

	void Parse(string str);

	bool HasBcv();

	long Get_DeprecatedDocId();

	int GetAbsoluteRecord();

	int GetAbsoluteOffset();

	int GetRelativeOffset();

	/// <summary>
	/// Sets the relative record and offset together with a document id, so the position and its
	/// document change in one call.
	/// </summary>
	void SetRelativeRecordOffset(int relRecord, int relOffset, long docId);

	bool IsEmpty();

	void CopyTo(out core.sybeTor.util.IBookLocation location);

	void Set_DeprecatedDocId(long docId);

	void SetTimestamp(int timeStamp);

	void SetUserCategory(int userCategory);

	int GetUserCategory();

}
/// <summary>
/// GetTitleFromRange is annotated non-null, so callers can use its result without a null check.
/// </summary>
public interface ILocationRange : core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	core.sybeTor.location.IDocumentLocation GetStartLocation();

	core.sybeTor.location.IDocumentLocation GetEndLocation();

	[JetBrains.Annotations.NotNull]
	string GetTitleFromRange();

}
public interface ISearchParam : core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	void SetSearchText(string text);

}
/// <summary>
/// First and Last bound the range as book, chapter, verse triples. AsString formats the range,
/// abbreviated or not.
/// </summary>
public interface IVerseRange : core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	string AsString(bool abbrev);

	core.sybeTor.util.IBCV First
	{
		get;
	}

	core.sybeTor.util.IBCV Last
	{
		get;
	}

}
/// <summary>
/// Parse returns nothing; each reference found is reported through the delegate, and scanning
/// begins at startIndex. The @ prefixes let the keywords string and delegate serve as parameter
/// names.
/// </summary>
public interface IVerseReferenceParser : core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	void Parse(string @string, int startIndex, core.sybeTor.util.Windows.IVerseReferenceParserDelegate @delegate);

}
/// <summary>
/// Same signature as the public delegate: start and end book, chapter and verse, followed by the
/// reference's start and end offsets in the parsed string.
/// </summary>
internal interface otVerseReferenceParserDelegate
{
	void DidFindVerseReference(int startBook, int startChapter, int startVerse, int endBook, int endChapter, int endVerse, int startOffsetInString, int endOffsetInString);
}
}
namespace core.sybeTor.util.Windows {
public interface IVerseReferenceParserDelegate
{
	void DidFindVerseReference(int startBook, int startChapter, int startVerse, int endBook, int endChapter, int endVerse, int startOffsetInString, int endOffsetInString);

}
}
namespace core.otData.managedData {
/// <summary>
/// Query settings for managed data are a select statement, sort descriptors and a predicate with
/// arguments. GetResultIdsForSection returns result ids for one section, and ReloadData is the
/// refresh call.
/// </summary>
public interface IBaseFetchController
{
	void ReloadData();

	void SetSelectStatement(string selectStatement);

	System.Collections.Generic.IList<long> GetResultIdsForSection(int section);

	void SetSortDescriptors(params string[] sortDescriptors);

	/// <summary>
	/// The two SetPredicate overloads take their arguments either all as strings or all as longs. A
	/// predicate that needs both kinds fits neither overload.
	/// </summary>
	void SetPredicate(string predicateString, params string[] predicateArgs);

	void SetPredicate(string predicateString, params long[] predicateArgs);
}
}
