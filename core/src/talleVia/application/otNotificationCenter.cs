/*
 * Keeps, for each notification name, an array of tokens that weakly hold listeners, in one
 * dictionary guarded by one mutex that registration, unregistration, the low-memory sweep and
 * delivery all share. Registering adds a token unless an equal one is already there, and
 * unregistering removes every token for that listener. A post looks up the name's array under the
 * lock, then reads each token under the lock and calls it outside, dropping any token that reports
 * itself dead. The Async and Delayed forms run that same walk on a thread-pool task, and the plain
 * form runs it on the caller's thread.
 */
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using System.Threading.Tasks;

namespace core.talleVia.application
{
	/// <summary>
	/// Holds, for each notification name, a list of tokens that weakly reference listeners, and
	/// delivers posts to them either at once or on a background task.
	/// </summary>
	class otNotificationCenter : otObject
	{
		/// <summary>
		/// Maps a notification name to an otMutableArray of tokens. A key is added on the first
		/// registration for that name and is not removed here, so a name whose listeners have all
		/// gone keeps an empty array.
		/// </summary>
		protected otDictionary mTokenDictionary;
		/// <summary>
		/// Used only as the target of C# lock statements. It guards the dictionary and the contents
		/// of every token array.
		/// </summary>
		protected otThreadMutex mMutex;

		/// <summary>
		/// The constructor is public, so other instances, each with its own dictionary, can exist
		/// beside this shared one.
		/// </summary>
		private static otNotificationCenter mInstance;

		public otNotificationCenter()
		{
			// Both fields must be set before the registration below, because that call locks
			// mMutex and writes into the dictionary.
			mTokenDictionary = new otDictionary();
			mMutex = new otThreadMutex();

			// The center listens for LowMemory itself, and on that notification prunes tokens
			// whose listeners have been collected.
			RegisterObjectForNotification(this, LowMemory);
		}

		public static otNotificationCenter Instance()
		{
			// Lazy creation without a lock, so concurrent first calls can each create a center
			// with its own registrations.
			if (mInstance == null) { mInstance = new otNotificationCenter(); }

			return mInstance;
		}

		#region Loop back protocol notification methods

		/// <summary>
		/// Only LowMemory is acted on here; any other name delivered to the center is ignored. The
		/// center gets this call like any other listener, through its own token in the LowMemory
		/// array.
		/// </summary>
		public override void HandleNotification(otObject sender, string notificationName, otObject notificationData)
		{
			if (notificationName == LowMemory)
			{
				// The whole sweep holds the mutex, so registrations, unregistrations and
				// delivery's per-token reads wait until every array has been pruned.
				lock (mMutex)
				{
					// The name count is read once, which holds because the sweep removes tokens
					// but never adds or removes keys.
					var values = mTokenDictionary.GetValues();
					var count = values.Length();
					for (var i = 0; i < count; ++i)
					{
                        // Every value is stored by RegisterObjectForNotification as an array of
                        // this type.
                        var array = values.GetAt(i) as otMutableArray<otNotificationToken>;
						// After a removal, j is stepped back so the entry that shifts into slot j
						// is still checked.
						for (var j = 0; j < array.Length(); ++j)
						{
							var token = array.GetAt(j);
							// A token is dead when its listener has been collected, or when it has
							// a sender filter whose sender has been collected.
							if (!token.IsAlive())
							{
								// Under IsEqual a dead token matches only itself, so no live entry
								// is removed with it.
								array.Remove(token);
								j--;
							}
						}
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Returns the stored token so the caller can narrow it with FromSender. Because a repeat
		/// registration returns the earlier token, calling FromSender on it changes the filter for
		/// the existing registration as well.
		/// </summary>
		virtual public otNotificationToken RegisterObjectForNotification(otObject listener, string notificationName)
		{
			otNotificationToken token = null;

			lock (mMutex)
			{
                // The lookup and the possible creation share one lock, so two first registrations
                // for the same name cannot each store a separate array.
                var notificationArray = mTokenDictionary.GetValueForKey(notificationName) as otMutableArray<otNotificationToken>;
				if (notificationArray == null)
				{
                    notificationArray = new otMutableArray<otNotificationToken>();
					mTokenDictionary.SetValueForKey(notificationName, notificationArray);
				}

				// Tokens compare by their listener, so registering the same listener twice returns
				// the existing token and does not add a second entry.
				token = new otNotificationToken(listener);

				int indexOfItem = notificationArray.GetIndexOfObject(token);
				if (indexOfItem >= 0)
				{
					// The new token is discarded, and the returned one keeps any sender filter set
					// on it earlier.
					token = notificationArray.GetAt(indexOfItem);
				}
				else
				{
					// New tokens go to the end, and delivery walks from index 0, so listeners are
					// called in registration order.
					notificationArray.Append(token);
				}
			}
			return token;
		}

		/// <summary>
		/// Sender filters play no part here: all tokens for the listener under this name are
		/// removed, whatever sender they were narrowed to. An unknown name does nothing.
		/// </summary>
		virtual public void UnregisterObjectForNotification(otObject listener, string notificationName)
		{
			// A null listener is logged as a warning and ignored rather than thrown on.
			if (listener == null)
			{
				otLogger.Instance().LogWarning(otStringExtensions.PrintF("Unregistering null listener for %1$@", new object[] { notificationName }));
				return;
			}

			lock (mMutex)
			{
                var array = mTokenDictionary.GetValueForKey(notificationName) as otMutableArray<otNotificationToken>;
				if (array != null)
				{
					var token = new otNotificationToken(listener);

					// A temporary token with the same listener matches the stored one through
					// IsEqual, so every entry for this listener is removed.
					array.RemoveEquals(token);
					token = null;
				}
			}
		}

		/// <summary>
		/// Counts every entry, including dead tokens not yet pruned, so it can report listeners for
		/// a name whose listeners have all been collected. The lock is released before the result
		/// is logged.
		/// </summary>
		virtual protected bool NotificationHasListeners(string notificationName)
		{
			bool hasListeners = false;
			lock (mMutex)
			{
                var array = mTokenDictionary.GetValueForKey(notificationName) as otMutableArray<otNotificationToken>;
				hasListeners = array != null && array.Length() > 0;
			}

			if (hasListeners)
			{
				otLogger.Instance().LogInfo(otStringExtensions.PrintF("%1$@ has listeners", new object[] { notificationName }), "NOTIFICATIONS");
			}
			else
			{
				otLogger.Instance().LogInfo(otStringExtensions.PrintF("%1$@ has no listeners", new object[] { notificationName }), "NOTIFICATIONS");
			}
			return hasListeners;
		}

		/// <summary>
		/// Delivers synchronously on whatever thread calls it and returns after every token has
		/// been visited.
		/// </summary>
		virtual protected void _postNotification(otObject sender, string notificationName, otObject notificationData)
		{
            otMutableArray<otNotificationToken> listeners = null;

			lock (mMutex)
			{
                // Only the lookup is locked; the array is then walked without the lock, so
                // registrations during delivery can change its length.
                listeners = mTokenDictionary.GetValueForKey(notificationName) as otMutableArray<otNotificationToken>;
			}

			// A name never registered and a name whose array has been emptied are handled alike: a
			// log line and no delivery.
			if (listeners == null || listeners.Length() == 0)
			{
				otLogger.Instance().LogInfo(otStringExtensions.PrintF("%1$@ has no listeners", new object[] { notificationName }), "NOTIFICATIONS");
				return;
			}

			otLogger.Instance().LogInfo(otStringExtensions.PrintF("%1$@ has listeners", new object[] { notificationName }), "NOTIFICATIONS");

			// Length is read again on each pass, so a token appended by a handler during this post
			// is also visited in the same post.
			for (var tokenIndex = 0; tokenIndex < listeners.Length(); ++tokenIndex)
			{
				otNotificationToken token = null;
				lock (mMutex)
				{
					// The length is checked again under the lock because the array may have shrunk
					// since the loop condition was evaluated.
					if (tokenIndex < listeners.Length())
					{
						token = listeners.GetAt(tokenIndex);
					}
				}

				// A null token means the array shrank between the loop check and the locked read,
				// and the pass is skipped.
				if (token != null)
				{
					// Handlers run outside the mutex, so a handler may post, register or
					// unregister without deadlocking.
					if (token.PostNotification(sender, notificationName, notificationData) == false)
					{
						// Example with tokens A, B, C where B's listener was collected: at index 1
						// B returns false and is removed, leaving A, C; the index drops to 0 and
						// the loop increment brings it back to 1, so C is delivered next.
						lock (mMutex)
						{
							listeners.Remove(token);
						}
						// A dead token is removed and the index is stepped back, so the entry that
						// moves into its slot is not skipped.
						tokenIndex--;
					}
				}
				token = null;
			}

		}

		#region Post notification methods

        /// <summary>
        /// Posts with null data.
        /// </summary>
        virtual public void PostNotificationAsync(otObject sender, string notificationName)
        {
            this.PostNotificationAsync(sender, notificationName, null);
        }

        /// <summary>
        /// The task is not kept, so an exception thrown by a handler stays with that task and does
        /// not reach the caller. Two async posts have no fixed order between them.
        /// </summary>
        virtual public void PostNotificationAsync(otObject sender, string notificationName, otObject notificationData)
        {
            var localSender = sender;
            var localName = notificationName;
            var localData = notificationData;

            // The arguments are copied into locals first so the task captures values that the
            // caller cannot reassign.
            Task.Run(() => 
			{
				this._postNotification(localSender, localName, localData);
			});
        }

        /// <summary>
        /// Posts with null data on the caller's thread.
        /// </summary>
        virtual public void PostNotification(otObject sender, string notificationName)
		{
			this.PostNotification(sender, notificationName, null);
		}

        /// <summary>
        /// Handlers run before this returns. There is no catch, so a handler that throws passes the
        /// exception to the poster, and tokens after it are not called for this post.
        /// </summary>
        virtual public void PostNotification(otObject sender, string notificationName, otObject notificationData)
		{
			_postNotification(sender, notificationName, notificationData);
		}

        /// <summary>
        /// Posts with null data, in the same way as PostNotificationAsync.
        /// </summary>
        virtual public void PostNotificationDelayed(otObject sender, string notificationName)
		{
			PostNotificationDelayed(sender, notificationName, null);
		}

        virtual public void PostNotificationDelayed(otObject sender, string notificationName, otObject notificationData)
		{
            // Delayed posting has no timer; it is the same as posting on a background task.
            PostNotificationAsync(sender, notificationName, notificationData);
		}

		#endregion


		/// Notification Name Constants
		internal const string RepaintEvent = "RepaintEvent";
		/// <summary>
		/// Each constant's value matches its identifier, so a post made with the literal string
		/// reaches listeners registered with the constant.
		/// </summary>
		internal const string RepaintEvent_Win1 = "RepaintEvent_Win1";
		internal const string RepaintEvent_Win2 = "RepaintEvent_Win2";
		internal const string RepaintEvent_Popup = "RepaintEvent_Popup";
		internal const string RepaintEvent_RelatedContent = "RepaintEvent_RelatedContent";
		internal const string RepaintEvent_TextEngine = "RepaintEvent_TextEngine";
		internal const string RepaintEvent_AllTextEnginesWithSetDirty = "RepaintEvent_AllTextEnginesWithSetDirty";
		internal const string TextEngineFinishedDraw = "TextEngineFinishedDraw";
		internal const string DisplayOneTimeCopyrightPopup = "DisplayOneTimeCopyrightPopup";
		internal const string DocumentOpenedEvent = "DocumentOpenedEvent";

		internal const string TextEngineFinishedScrolling = "TextEngineFinishedScrolling";

		internal const string TextEngineFinishedOpening = "TextEngineFinishedOpening";
		internal const string TextEngineLocationChangeEvent = "TextEngineLocationChangeEvent";
		internal const string TextEngineRecordOffsetLocationChangeEvent = "TextEngineRecordOffsetLocationChangeEvent";
		internal const string TextEngineSyncGroupChangedEvent = "TextEngineSyncGroupChangedEvent";


		internal const string ChangeLocationEvent = "ChangeLocationEvent";

		internal const string TextEngineWillToJumpToNewLocationEvent = "TextEngineWillToJumpToNewLocationEvent";
		internal const string UpdateRelatedContentEvent = "UpdateRelatedContentEvent";
		internal const string RelatedContentConfigurationChangedEvent = "RelatedContentConfigurationChangedEvent";
		internal const string LibraryChangedEvent = "LibraryChangedEvent";

		internal const string Core_LibraryChangedEvent = "Core_LibraryChangedEvent";
		internal const string LibraryScanComplete = "LibraryScanComplete";
		internal const string FireCore_LibraryChangedEvent = "FireCore_LibraryChangedEvent";
		internal const string LibraryReloadDocumentAfterDownload = "LibraryReloadDocumentAfterDownload";
		internal const string RepaintTitleBarEvent = "RepaintTitleBarEvent";
		internal const string iPhoneUpdateTitleBar = "iPhoneUpdateTitleBar";
		internal const string UpdateMainscreenTitle = "UpdateMainscreenTitle";
		internal const string ShowBusyIndicator = "ShowBusyIndicator";
		internal const string HideBusyIndicator = "HideBusyIndicator";
		internal const string ShowUpdateList = "ShowUpdateList";
		internal const string VerseNumberHyperlink = "VerseNumberHyperlink";
		internal const string UserNoteHyperlink = "UserNoteHyperlink";

		internal const string RunUpdateAnnotationsWithUI = "RunUpdateAnnotationsWithUI";
		internal const string DocBuilderStatusMessage = "DocBuilderStatusMessage";
		internal const string DocBuilderFinished = "DocBuilderFinished";
		internal const string DocBuilderLogMessage = "DocBuilderLogMessage";
		internal const string DocBuilderError = "DocBuilderError";
		internal const string DocBuilderWarning = "DocBuilderWarning";

		internal const string DocBuilderInfo = "DocBuilderInfo";
		internal const string DocBuilderUpdateParseProgress = "DocBuilderUpdateParseProgress";
		internal const string YesNoQuestion = "YesNoQuestion";
		internal const string TextQuestion = "TextQuestion";
		internal const string MultipleChoiceQuestion = "MultipleChoiceQuestion";
		/// <summary>
		/// otErrorManager.ShowErrorMsg posts under this name with the message text as data, sending
		/// it through PostNotificationDelayed.
		/// </summary>
		internal const string Error = "Error";
		internal const string Error_With_Rescan_Library_Option = "Error_With_Rescan_Library_Option";
		/// <summary>
		/// Posting this name with PostNotification runs the dead-token sweep on the caller's
		/// thread, and the Async or Delayed forms run it on a task.
		/// </summary>
		internal const string LowMemory = "LowMemory";

		internal const string AppInitializationCompleteEvent = "AppInitializationCompleteEvent";
		internal const string DatasourceCloseEvent = "DatasourceCloseEvent";
		internal const string HyperlinkDeleteEvent = "HyperlinkDeleteEvent";
		internal const string ShowSingleStrongsNumber = "ShowSingleStrongsNumber";

		/// Storefront Notifications
		internal const string StoreThreadFinishedEvent = "StoreThreadFinishedEvent";
		internal const string WorkspaceWillClose = "WorkspaceWillClose";
		internal const string LoginSuccess = "LoginSuccess";
		internal const string ReopenDocument = "ReopenDocument";


		internal const string LoadStorePage = "LoadStorePage";

		internal const string ReloadStorePage = "ReloadStorePage";

		/// AudioSync
		internal const string AudioSyncStopped = "AudioSyncStopped";
		internal const string AudioSyncBackgroundDownloadBuffering = "AudioSyncBackgroundDownloadBuffering";
		internal const string AudioSyncBackgroundDownloadFinished = "AudioSyncBackgroundDownloadFinished";
		internal const string AudioSyncBackgroundDownloadFailed = "AudioSyncBackgroundDownloadFailed";
		internal const string PlayBackComplete = "PlayBackComplete";

		internal const string DownloadDocument = "DownloadDocument";



		internal const string VerseChooserTitleUpdateEvent = "VerseChooserTitleUpdateEvent";

		internal const string ToggleFullScreenEvent = "ToggleFullScreenEvent";

		internal const string PCReaderDiagnostics = "PCReaderDiagnostics";

		internal const string RunCommandFile_NextCommand = "RunCommandFile_NextCommand";
		internal const string RunCommandFile_NextTest01Command = "RunCommandFile_NextTest01Command";
		internal const string RunCommandFile_NextTest01SubCommand = "RunCommandFile_NextTest01SubCommand";

		internal const string SimpleToolbarBackButtonEvent = "SimpleToolbarBackButtonEvent";

		internal const string TableDataChangedEvent = "TableDataChangedEvent";

		internal const string WebStoreHomeButton = "WebStoreHomeButton";
		internal const string ExpandToolbarButtonEvent = "ExpandToolbarButtonEvent";

		internal const string ViewIsScrolling = "ViewIsScrolling";
		internal const string ScrollTestEvent = "ScrollTestEvent";

		internal const string AutoScrollDown = "AutoScrollDown";
		internal const string FingerScrollingTimerEvent = "FingerScrollingTimerEvent";
		internal const string FlickScrollDown = "FlickScrollDown";
		internal const string FlickScrollUp = "FlickScrollUp";

		internal const string TextEngineChangedLocationAbsolute = "TextEngineChangedLocationAbsolute";


		internal const string SettingsChangeEvent = "SettingsChangeEvent";

		/// <summary>
		/// A prefix, not a complete name; callers append to it to form per-sync notification names.
		/// </summary>
		internal const string TextEngineSyncPrefix = "TextEngineSync_";


		/// Search Notifications
		internal const string SearchTermChanged = "SearchTermChanged";
		internal const string SearchProgressUpdate = "SearchProgressUpdate";
		internal const string SearchRangesChanged = "SearchRangesChanged";


		internal const string AnnotationDataChanged = "AnnotationDataChanged";


		internal const string BookRibbonWasCreated = "BookRibbonWasCreated";
		internal const string BookRibbonWasDeleted = "BookRibbonWasDeleted";
		internal const string RefreshRenderedAnnotation = "RefreshRenderedAnnotation";
		internal const string ResourceGuideContentChanged = "ResourceGuideContentChanged";


		/// DocumentControlApi Notifications
		internal const string DRMBlockedAccess = "DRMBlockedAccess";
		internal const string DRMPromptOnAccess = "DRMPromptOnAccess";
		internal const string DRMBlockedDownload = "DRMBlockedDownload";
		internal const string DRMManifestUpdated = "DRMManifestUpdated";

		internal const string FileDownloadStarted = "FileDownloadStarted";
		internal const string FileDownloadFailed = "FileDownloadFailed";
		internal const string FileDownloadComplete = "FileDownloadComplete";
		internal const string FileDownloadProgress = "FileDownloadProgress";

		internal const string DocumentsDoneDownloading = "DocumentsDoneDownloading";
		internal const string CloseDownloadScreen = "CloseDownloadScreen";
		internal const string DownloadFilesCountChanged = "DownloadFilesCountChanged";

		internal const string ProductDownloadFinished = "ProductDownloadFinished";
		internal const string ProductInstallComplete = "ProductInstallComplete";

		internal const string DocumentDownloadStarted = "DocumentDownloadStarted";
		internal const string DocumentDownloadFinished = "DocumentDownloadFinished";
		internal const string DocumentDownloadQueued = "DocumentDownloadQueued";
		internal const string DocumentDownloadCancelled = "DocumentDownloadCancelled";

		internal const string CoverImageUpdated = "CoverImageUpdated";

		internal const string DocumentDefinitionDownloadFailed = "DocumentDefinitionDownloadFailed";

		internal const string DocumentDefinitionDownloadStarted = "DocumentDefinitionDownloadStarted";

		// Application Notifications
		internal const string HTTPAuthenticationFailed = "HTTPAuthenticationFailed";
        /// <summary>
        /// Names from here on differ from earlier ones only in their strings, and delivery treats
        /// every name the same way.
        /// </summary>
        internal const string DailyReadingAssignmentStatusChanged = "DailyReadingAssignmentStatusChanged";
		internal const string NavigationControllerContentUpdateData = "NavigationControllerContentUpdateData";

		internal const string HistoryEventsChanged = "HistoryEventsChanged";


        // ManagedData Notifications

        internal const string SyncDidFinishOnOtherThread = "SyncDidFinishOnOtherThread";
        internal const string ManagedDataUpdatedOnOtherThread = "ManagedDataUpdatedOnOtherThread";
        internal const string SyncManagerStartedNewSync = "SyncManagerStartedNewSync";
        internal const string SyncManagerPercentDone = "SyncManagerPercentDone";
        internal const string SyncManagerFinishedSync = "SyncManagerFinishedSync";
        internal const string ManagedDataSyncClientStartedNewSync = "ManagedDataSyncClientStartedNewSync";
        internal const string ManagedDataSyncClientFinishedSync = "ManagedDataSyncClientFinishedSync";
        internal const string ManagedDataSyncClientStartedNewSyncItemCount = "ManagedDataSyncClientStartedNewSyncItemCount";
        internal const string SyncQueueFinishedSyncForManagedDataSet = "SyncQueueFinishedSyncForManagedDataSet";
        internal const string AnnotationContextManagerChangedDatabaseHandle = "AnnotationContextManagerChangedDatabaseHandle";
        internal const string ManagedDataStoreChangedSuccessfully = "ManagedDataStoreChangedSuccessfully";
        internal const string RestartRequested = "RestartRequested";
        internal const string SyncServerStatusUpdate = "SyncServerStatusUpdate";
        internal const string DocumentInfoUpdated = "DocumentInfoUpdated";
        internal const string DocumentInfoFetchedTaskDone = "DocumentInfoFetchedTaskDone";
        internal const string BibleReaderMainWindowContentChanged = "BibleReaderMainWindowContentChanged";
        internal const string LastReadLocationUpdatedOnAnotherDevice = "LastReadLocationUpdatedOnAnotherDevice";
        internal const string PromptUserForPossibleLastReadLocationChange = "PromptUserForPossibleLastReadLocationChange";
        internal const string PromptUserToTurnOnAutomaticDownloads = "PromptUserToTurnOnAutomaticDownloads";
        internal const string ManagedDataCreatedByNewerVersion = "ManagedDataCreatedByNewerVersion";

        /// <summary>
        /// These are declared public, but the class has no access modifier and so is internal,
        /// which keeps them reachable only within the assembly, like the internal constants above.
        /// </summary>
        public const string WindowsAnnotationsUpdateStarted = "WindowsAnnotationsUpdateStarted";
        public const string WindowsAnnotationsUpdateFinished = "WindowsAnnotationsUpdateFinished";
        public const string WindowsAnnotationsUpdatePercentDone = "WindowsAnnotationsUpdatePercentDone";
        public const string WindowsAnnotationsUpdateStatusChanged = "WindowsAnnotationsUpdateStatusChanged";


	}
}
