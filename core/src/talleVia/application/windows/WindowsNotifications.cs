/*
 * Collects the string names of the notifications used by the Windows application, grouped loosely
 * by area: notes, text engines, data changes, sync, annotations, search, library, DRM, the web
 * text view and downloads. The sealed class has only const members, so each name is read through
 * the type itself. Each value, not the member name, is the actual notification text, so two
 * members with equal values could not be told apart.
 */
namespace core.talleVia.application.windows
{
	public sealed class WindowsNotifications
	{
		/// <summary>
		/// These two values carry a "Windows_" prefix that the member names leave out.
		/// </summary>
		public const string NoteAdded = "Windows_NoteAdded";
		public const string UnzipOfProductFailed = "Windows_UnzipOfProductFailed";
		
		public const string TextEngineSyncPrefix = "TextEngineSync_"; //use this to create a notification string that is unique to one textengine (appened the unique text engine id to this)
		public const string RepaintEvent_AllTextEnginesWithSetDirty = "RepaintEvent_AllTextEnginesWithSetDirty";

		/// <summary>
		/// The value reads "ChangedManagedDataObject", which differs in order from the member name.
		/// </summary>
		public const string ManagedDataChanged = "ChangedManagedDataObject";
		public const string AnnotationDataChanged = "AnnotationDataChanged";

		public const string SyncManagerFinishedSync = "SyncManagerFinishedSync";
		/// <summary>
		/// The value is an upper-case, underscore-separated string that differs from the member
		/// name, in the same style as the WEB_TEXT_VIEW names further down.
		/// </summary>
		public const string UpdateBookRibbon = "WEB_TEXT_VIEW_UPDATE_RIBBON_FOR_TEXT_ENGINE_NOTIFICATION";

		public const string BookRibbonWasCreated = "BookRibbonWasCreated";
		public const string BookRibbonWasDeleted = "BookRibbonWasDeleted";
		public const string SyncManagerStartedNewSync = "SyncManagerStartedNewSync";
		public const string RelatedContentConfigurationChangedEvent = "RelatedContentConfigurationChangedEvent";

		public const string SyncManagerPercentDone = "SyncManagerPercentDone";

		/// <summary>
		/// These four values share the WindowsAnnotationsUpdate prefix in both member name and
		/// value.
		/// </summary>
		public const string WindowsAnnotationsUpdateStarted = "WindowsAnnotationsUpdateStarted";
		public const string WindowsAnnotationsUpdatePercentDone = "WindowsAnnotationsUpdatePercentDone";
		public const string WindowsAnnotationsUpdateFinished = "WindowsAnnotationsUpdateFinished";
		public const string WindowsAnnotationsUpdateStatusChanged = "WindowsAnnotationsUpdateStatusChanged";

		public const string DownloadFilesCountChanged = "DownloadFilesCountChanged";

		public const string ResourceGuideContentChanged = "ResourceGuideContentChanged";

		public const string SettingsChangeEvent = "SettingsChangeEvent";

		public const string UserNoteHyperlink = "UserNoteHyperlink";
		public const string NavigationControllerContentUpdateData = "NavigationControllerContentUpdateData";

		public const string SearchTermChanged = "SearchTermChanged";
		public const string SearchProgressUpdate = "SearchProgressUpdate";
		public const string SearchRangesChanged = "SearchRangesChanged";
		public const string HistoryEventsChanged = "HistoryEventsChanged";
		public const string MultipleChoiceQuestion = "MultipleChoiceQuestion";
		public const string TextEngineChangedLocationAbsolute = "TextEngineChangedLocationAbsolute";
		public const string DocumentOpenedEvent = "DocumentOpenedEvent";
		public const string TextEngineLocationChangeEvent = "TextEngineLocationChangeEvent";
		public const string LibraryReloadDocumentAfterDownload = "LibraryReloadDocumentAfterDownload";
		public const string LibraryChangedEvent = "LibraryChangedEvent";
		public const string LibraryScanComplete = "LibraryScanComplete";

		public const string TextEngineFinishedScrolling = "TextEngineFinishedScrolling";
		public const string TextEngineFinishedDraw = "TextEngineFinishedDraw";

		/// <summary>
		/// DRM names sit beside the store-page and reopen-document names.
		/// </summary>
		public const string DRMManifestUpdated = "DRMManifestUpdated";
		public const string DRMBlockedDownload = "DRMBlockedDownload";
		public const string DRMBlockedAccess = "DRMBlockedAccess";
		public const string DRMPromptOnAccess = "DRMPromptOnAccess";
		public const string LoadStorePage = "LoadStorePage";
		public const string ReopenDocument = "ReopenDocument";

		public const string ManagedDataCreatedByNewerVersion = "ManagedDataCreatedByNewerVersion";

		public const string DailyReadingAssignmentStatusChanged = "DailyReadingAssignmentStatusChanged";

		/// <summary>
		/// The value spells HTTP in capitals, while the member name uses Http.
		/// </summary>
		public const string HttpAuthenticationFailed = "HTTPAuthenticationFailed";

		/// <summary>
		/// This group keeps the upper-case underscore style in its values, unlike the camel-case
		/// values used elsewhere.
		/// </summary>
		public const string WindowLocationUpdate = "WINDOW_LOCATION_UPDATE";
		public const string WebTextViewSelectionInfo = "WEB_TEXT_VIEW_SELECTION_INFO";
		public const string WebTextViewHyperlinkClicked = "WEB_TEXT_VIEW_HYPERLINK_CLICKED";
		public const string WebTextViewHistoryEvent = "WEB_TEXT_VIEW_HISTORY_EVENT";
		public const string WebTextViewCopySelection = "WEB_TEXT_VIEW_COPY_SELECTION";
		public const string WebTextViewCanGoPreviousSearchHit = "WEB_TEXT_VIEW_CAN_GO_PREVIOUS_SEARCH_HIT";
		public const string WebTextViewCanGoNextSearchHit = "WEB_TEXT_VIEW_CAN_GO_NEXT_SEARCH_HIT";

		public const string RefreshRenderedAnnotation = "RefreshRenderedAnnotation";

		/// <summary>
		/// Download progress and completion names, for both single files and whole products or
		/// documents.
		/// </summary>
		public const string FileDownloadProgress = "FileDownloadProgress";
		public const string FileDownloadComplete = "FileDownloadComplete";
		public const string FileDownloadFailed = "FileDownloadFailed";
		public const string ProductDownloadFinished = "ProductDownloadFinished";
		public const string DocumentDownloadStarted = "DocumentDownloadStarted";
		public const string DocumentDownloadFinished = "DocumentDownloadFinished";
	}
}
