/*
 * Base class for a reader pane that shows book content in a web page. Native code keeps the
 * current book, location, loaded block range and selection. It drives the page only through
 * JavaScript strings passed to the subclass's RunJavascriptOnPage. The page answers through
 * HandleJavascriptEventFromPage. Location changes and page events run as tasks on one shared task
 * controller, and each new location request cancels pending work. A full reload clears the page,
 * checks the location against the book's block index and injects a window of blocks around it, and
 * later content requests from the page extend that window in either direction. Annotation,
 * highlighter, settings and sync notifications become small page updates limited to the loaded
 * blocks.
 */
using System;
using core.deprecated.dortaRia;
using core.deprecated.dortaRia.common;
using core.sybeTor.annotations;
using core.sybeTor.bibleInfo;
using core.sybeTor.dailyReading;
using core.sybeTor.ePub;
using core.sybeTor.ePub.contentParsing.util;
using core.sybeTor.ePub.contentParsing.writers;
using core.sybeTor.ePub.index;
using core.sybeTor.ePub.util;
using core.sybeTor.history;
using core.sybeTor.library;
using core.sybeTor.location;
using core.sybeTor.util;
using core.talleVia.application;
using core.talleVia.css;
using core.talleVia.exception;
using core.talleVia.json;
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml.sax2;
using core.talleVia.xml.sax2.nodes;
using core.melreTor.readerSettings;
using core.melreTor.util;
using core.melreTor.webTextView.util;
using core.melreTor.workspaces;
using core.otData.sql;
using core.otData.syncservice;

namespace core.melreTor.webTextView
{    
    /// <summary>
    /// Concrete views come from the IoC container in Create. Subclasses provide the page bridge
    /// (RunJavascriptOnPage) and per-window CSS changes (CustomizeSettingsCSS).
    /// </summary>
    internal abstract class otWebTextView : otObject, core.melreTor.contentSync.IContentSyncListener
    {
        /// <summary>
        /// Identifies this pane to the history manager, which keeps one back/forward stack per
        /// window id. It also appears in log text and in the content-tab data string.
        /// </summary>
        protected long mWindowId;
        /// <summary>
        /// Passed to the settings CSS generator and to the words-per-screen estimates. It is also
        /// compared against the orientation values 1 and 2 and against 3 to decide whether
        /// last-opened and last-read locations are recorded.
        /// </summary>
        protected int mWindowType;
        /// <summary>
        /// The orientation last sent to the page. SetScrollMode can refuse a horizontal request,
        /// and then this keeps its old value.
        /// </summary>
        protected int mScrollMode;
        /// <summary>
        /// The value 0 means no book has been set yet, and SetDocument stores -1 when given null.
        /// Checks in this class use "&gt; 0" or "!= 0", so the two empty values do not always
        /// behave the same.
        /// </summary>
        protected long mProductId;
        /// <summary>
        /// True while HTML from LoadHTMLFromDocument is shown. Location queries, search-hit
        /// commands, content fetching and location updates all return early while it is set.
        /// </summary>
        protected bool mStaticContent;
        /// <summary>
        /// Holds location-change and page-event tasks. CancelAll is called by ChangeLocation and
        /// Unload, and running work checks its cancelation token at set points.
        /// </summary>
        protected otParallelTaskController mTaskManager;
        /// <summary>
        /// Replaced as a whole by each selection event from the page. Readers copy the reference
        /// into a local before use, so one call works on a single snapshot.
        /// </summary>
        protected otSelectionInfo mSelectionInfo;
        /// <summary>
        /// First block id the page reports as loaded. It is reset to 0 on a full reload, and
        /// HandleNotification ignores annotation changes until this is above 0 again.
        /// </summary>
        protected long mStartContentBlockId;
        /// <summary>
        /// Last block id the page reports as loaded. Together with the start id it bounds which
        /// annotation changes reach the page.
        /// </summary>
        protected long mEndContentBlockId;
        /// <summary>
        /// The range the page last reported as visible. It is read and written only under mLock.
        /// </summary>
        protected otLocationRange mLocationRange;
        /// <summary>
        /// Set when a location is requested and cleared when the page next reports its location.
        /// While it is set, GetCurrentLocationRange returns it in place of mLocationRange.
        /// </summary>
        protected otLocationRange mDestinationRange;
        /// <summary>
        /// Guards both location ranges, which page events, task code and callers on other threads
        /// can reach.
        /// </summary>
        protected otThreadMutex mLock;
        
        // these should only be used by web text views - to determine data to send to native objects
        internal const string WEB_TEXT_VIEW_PAGE_LOADED = "WEB_TEXT_VIEW_PAGE_LOADED";
        /// <summary>
        /// The page posts this while it settles on a new location; it is passed on like any other
        /// unhandled event.
        /// </summary>
        internal const string WEB_TEXT_VIEW_STAGE_TWO_LOCATION_CHANGE = "WEB_TEXT_VIEW_STAGE_TWO_LOCATION_CHANGE";
        internal const string WEB_TEXT_VIEW_CHANGE_LOCATION = "WEB_TEXT_VIEW_CHANGE_LOCATION";
        /// <summary>
        /// The event data carries "lastBlockId" and/or "firstBlockId" so _fetchContent can grow the
        /// loaded window.
        /// </summary>
        internal const string WEB_TEXT_VIEW_REQUEST_CONTENT = "WEB_TEXT_VIEW_REQUEST_CONTENT";
        internal const string WEB_TEXT_VIEW_CLEARED_CONTENT = "WEB_TEXT_VIEW_CLEARED_CONTENT";
        internal const string WEB_TEXT_VIEW_HYPERLINK_CLICKED = "WEB_TEXT_VIEW_HYPERLINK_CLICKED";
        internal const string WEB_TEXT_VIEW_HYPERLINK_LONG_PRESS = "WEB_TEXT_VIEW_HYPERLINK_LONG_PRESS";
        internal const string WEB_TEXT_VIEW_LOG = "WEB_TEXT_VIEW_LOG";
        internal const string WEB_TEXT_VIEW_HISTORY_EVENT = "WEB_TEXT_VIEW_HISTORY_EVENT";
        internal const string WEB_TEXT_VIEW_SELECTION_INFO = "WEB_TEXT_VIEW_SELECTION_INFO";
        internal const string WEB_TEXT_VIEW_COPY_SELECTION = "WEB_TEXT_VIEW_COPY_SELECTION";
        /// <summary>
        /// Posted delayed by _handleLocationUpdate whenever the start of the visible range moves.
        /// </summary>
        internal const string WEB_TEXT_VIEW_UPDATE_RIBBON_FOR_TEXT_ENGINE_NOTIFICATION = "WEB_TEXT_VIEW_UPDATE_RIBBON_FOR_TEXT_ENGINE_NOTIFICATION";
        internal const string WEB_TEXT_VIEW_CAN_GO_PREVIOUS_SEARCH_HIT = "WEB_TEXT_VIEW_CAN_GO_PREVIOUS_SEARCH_HIT";
        internal const string WEB_TEXT_VIEW_CAN_GO_NEXT_SEARCH_HIT = "WEB_TEXT_VIEW_CAN_GO_NEXT_SEARCH_HIT";
        /// <summary>
        /// The event data carries "start" and "end" block ids, which become mStartContentBlockId
        /// and mEndContentBlockId.
        /// </summary>
        internal const string WEB_TEXT_VIEW_LOADED_CONTENT_RANGE = "WEB_TEXT_VIEW_LOADED_CONTENT_RANGE";
        /// <summary>
        /// Posted with the product id when the block cache returns no content for a requested
        /// range.
        /// </summary>
        internal const string WEB_TEXT_VIEW_CONTENT_LOAD_ERROR = "WEB_TEXT_VIEW_CONTENT_LOAD_ERROR";
		
		// these can be sent by any object to a javascript webtext view
        internal const string CHANGE_LOCATION_NOTIFICATION = "CHANGE_LOCATION_NOTIFICATION";

        internal const string WEB_TEXT_VIEW_DID_OPEN_DOCUMENT = "WEB_TEXT_VIEW_DID_OPEN_DOCUMENT";
        internal const string WEB_TEXT_VIEW_DID_CHANGE_ORIENTATION = "WEB_TEXT_VIEW_DID_CHANGE_ORIENTATION";
        internal const string WEB_TEXT_VIEW_DID_FORCE_VERTICAL_ORIENTATION = "WEB_TEXT_VIEW_DID_FORCE_VERTICAL_ORIENTATION";
        /// <summary>
        /// Used both as a registered notification name and as a page event name handled by
        /// _handleLocationUpdate.
        /// </summary>
        internal const string WINDOW_LOCATION_UPDATE = "WINDOW_LOCATION_UPDATE";
        internal const string WINDOW_LOCATION_TITLE_UPDATE = "WINDOW_LOCATION_TITLE_UPDATE";
        /// <summary>
        /// Posted when a location change comes from a user action, so listeners can move focus to
        /// this pane.
        /// </summary>
        internal const string WEB_TEXT_VIEW_USER_FOCUS = "WEB_TEXT_VIEW_USER_FOCUS";
        /// <summary>
        /// A page request to run a SQL query; the event data holds "sql", "db", "queryId" and
        /// "resultsCallBack".
        /// </summary>
        internal const string WEB_TEXT_VIEW_QUERY_NOTIFICATION = "WEB_TEXT_VIEW_QUERY_NOTIFICATION";

        // web text view scroll modes
        internal const int WEB_TEXT_VIEW_ORIENTATION_HORIZONTAL = 1;
        /// <summary>
        /// Orientation values stored in mScrollMode and sent to the page. SetDocument and
        /// ChangeLocation also compare mWindowType against these same values.
        /// </summary>
        internal const int WEB_TEXT_VIEW_ORIENTATION_VERTICAL = 2;

        // web text view data string
        internal const string WS_DATA_WINDOW_ID = "WindowId";
        internal const string WS_DATA_WINDOW_TYPE = "WindowType";
        internal const string WS_DATA_PROD_ID = "ProdId";
        internal const string WS_DATA_BLOCK_HASH = "BlockHash";
        internal const string WS_DATA_WORD_INDEX = "WordIndex";


        #region abstract members

        /// <summary>
        /// The only path from native code to the page: every content, CSS, highlight and navigation
        /// change is sent as a script string.
        /// </summary>
        public abstract void RunJavascriptOnPage(otString javascriptStr);
        /// <summary>
        /// Called by LoadSettingsCSS after the settings stylesheet for the window type is built and
        /// before it is turned into text, so a subclass can change rules in place.
        /// </summary>
        public abstract void CustomizeSettingsCSS(otStylesheet stylesheet);

        #endregion
		
		void convHelper() {
			
		}

        #region class static factory methods

        /// <summary>
        /// The type registered for IWebTextView must be an otWebTextView, because the cast result
        /// is used without a null check.
        /// </summary>
        public static otWebTextView Create(long windowId, int windowType)
        {
			otWebTextView wv = IoC.Get<IWebTextView>() as otWebTextView;
			wv.mWindowId = windowId;
            wv.mWindowType = windowType;
            // Registration happens here and not in the constructors, so a view built only through
            // a constructor gets no notifications until RegisterForNotifications is called.
            wv.RegisterForNotifications();
            return wv;
        }

        #endregion

        #region constructors + destructors
		
        /// <summary>
        /// Chaining to the parameterless constructor sets up the task controller and lock first;
        /// the window id and type are then written over the defaults.
        /// </summary>
        protected otWebTextView(long windowId, int windowType)
			: this() {
            mWindowId = windowId;
            mWindowType = windowType;
            // make sure to call the default (empty) constructor - it sets up member variables
        }

        protected otWebTextView()
        {
            // this is the default constructor, so only include things which need to be done
            // regardless of which constructor is used
            mSelectionInfo = null;
            // The task controller and mutex are created here for every instance. ChangeLocation
            // and the lock blocks depend on them being non-null.
            mTaskManager = new otParallelTaskController();
            mProductId = 0;
            mStaticContent = false;
            mStartContentBlockId = 0;
            mEndContentBlockId = 0;
            mScrollMode = 0;
            mLocationRange = null;
            mDestinationRange = null;
            mLock = new otThreadMutex();
        }


        #endregion

        #region inherited members

        protected virtual void RegisterForNotifications()
        {
            // Each name registered here is later routed to HandleNotification. Besides plain event
            // names, this includes the highlighter mapping column name and five highlighter column
            // names, which are used directly as notification names.
            otNotificationCenter.Instance().RegisterObjectForNotification(this, "RefreshRenderedAnnotation");
            otNotificationCenter.Instance().RegisterObjectForNotification(this, "SettingsChangeEvent");
            otNotificationCenter.Instance().RegisterObjectForNotification(this, WINDOW_LOCATION_UPDATE);
            otNotificationCenter.Instance().RegisterObjectForNotification(this, "AddedAnnotationData");
            otNotificationCenter.Instance().RegisterObjectForNotification(this, "DeletedAnnotationData");
            otNotificationCenter.Instance().RegisterObjectForNotification(this, otAnnotation.GetHighlighterMappingColumnName().ToPlatformString());
            otNotificationCenter.Instance().RegisterObjectForNotification(this, otAnnotationHighlighter.ANNOTATION_HIGHLIGHTER_RED_COL_WCHAR);
            otNotificationCenter.Instance().RegisterObjectForNotification(this, otAnnotationHighlighter.ANNOTATION_HIGHLIGHTER_GREEN_COL_WCHAR);
            otNotificationCenter.Instance().RegisterObjectForNotification(this, otAnnotationHighlighter.ANNOTATION_HIGHLIGHTER_BLUE_COL_WCHAR);
            otNotificationCenter.Instance().RegisterObjectForNotification(this, otAnnotationHighlighter.ANNOTATION_HIGHLIGHTER_BRUSH_ID_COL_WCHAR);
            otNotificationCenter.Instance().RegisterObjectForNotification(this, otAnnotationHighlighter.ANNOTATION_HIGHLIGHTER_INTENSITY_COL_WCHAR);
            otNotificationCenter.Instance().RegisterObjectForNotification(this, WEB_TEXT_VIEW_CAN_GO_NEXT_SEARCH_HIT);
            otNotificationCenter.Instance().RegisterObjectForNotification(this, WEB_TEXT_VIEW_CAN_GO_PREVIOUS_SEARCH_HIT);
            otNotificationCenter.Instance().RegisterObjectForNotification(this, "ChangedManagedDataObject");
            otNotificationCenter.Instance().RegisterObjectForNotification(this, "SyncDidFinishOnOtherThread");
        }
        
        public virtual long GetProductID()
        {
			return mProductId;
        }
        
        /// <summary>
        /// The document is looked up from the library on every call and never cached. It tracks
        /// mProductId and returns null when no book is set.
        /// </summary>
        public virtual otDocument GetDocument()
        {
            return otLibrary.Instance().GetDocumentFromProductId(mProductId);
        }

        /// <summary>
        /// Switches the pane to another book. Passing the same product id again does nothing: no
        /// clear and no CSS reload. Passing null counts as a change to -1, which clears the page
        /// and re-initializes it without loading book CSS. A blocked book leaves mProductId
        /// unchanged, which is how _doFullLocationChange learns the open failed.
        /// </summary>
        public virtual void SetDocument(otDocument doc)
        {
            var pid = (doc == null) ? -1 : doc.GetProductId();
            // The rights check runs only when the product actually changes, so reopening the
            // current book is not checked again.
            if (mProductId != pid && doc != null && doc.ShouldBlockAccess()) {
                // A book without rights stays closed; the app shows its DRM screen for the attempt.
                core.sybeTor.library.drm.DRMManager.Instance().BlockOpenOfDocumentInWebTextView(doc, this);
                return;
            }
            if (mProductId != pid) {
                // A prompt-on-access book still opens; the prompt is posted delayed so it follows
                // the switch.
                if (doc != null && doc.ShouldPromptOnAccess())
                    otNotificationCenter.Instance().PostNotificationDelayed(this, "DRMPromptOnAccess", doc);
                mProductId = pid;
                // The old book's text is cleared before the new book's CSS and page state are
                // sent.
                ClearPageContent();
                
				// record last book opened
				if (doc != null) {
					var wt = GetWindowType();
					// Only window types equal to 1 or 2 record the last opened Bible; every
					// non-null document is still marked recently opened.
					if (wt == WEB_TEXT_VIEW_ORIENTATION_HORIZONTAL || wt == WEB_TEXT_VIEW_ORIENTATION_VERTICAL) {
						if (doc.IsBible()) 
							otLibrary.Instance().SetLastOpenedBibleProductId(doc.GetProductId());
					}
					otLibrary.Instance().MarkDocumentRecentlyOpened(doc);
				}
				
                // Both empty values, 0 and -1, skip loading book and settings CSS.
                if (mProductId > 0) {
                    EnsureDocumentCSSAndJavascriptIsLoaded();
					
					// opportunity to allow child classes to define their own styling rules
					LoadSettingsCSS();
                }
				// The page is re-initialized after every product change, including a change to no
				// book.
				RunJavascriptOnPage(otJavascriptManager.InitializeWebTextView(this));

                RaisePropertyChanged("Book");
                // Reconciles scroll mode with the new book. Example: mode 1 (horizontal) with a
                // book that forces vertical scrolling switches to 2 and posts
                // DID_FORCE_VERTICAL_ORIENTATION. Mode 2 with setting 145 on, window type 1 or 2,
                // and a book that does not force vertical switches back to 1. In every other case
                // the mode is left as it is.
                int mode = GetScrollMode();
                otEPubResource product = otLibrary.Instance().GetMainEPubFromProductId(mProductId);
                bool forceVertical = (product != null) ? product.ShouldForceVerticalScroll() : false;
                // Setting 145 is the same flag ToJsonValue reports to the page as "horizontal".
                bool useSetting = core.melreTor.readerSettings.melreTorSettings.Instance().GetBoolForId(145);
				useSetting &= ((mWindowType == WEB_TEXT_VIEW_ORIENTATION_HORIZONTAL) || (mWindowType == WEB_TEXT_VIEW_ORIENTATION_VERTICAL));
                if (mode == WEB_TEXT_VIEW_ORIENTATION_HORIZONTAL && forceVertical) {
                    SetScrollMode(WEB_TEXT_VIEW_ORIENTATION_VERTICAL);
                    otNotificationCenter.Instance().PostNotification(this, WEB_TEXT_VIEW_DID_FORCE_VERTICAL_ORIENTATION, otInt64.Int64WithValue(mProductId));
                } else if (mode == WEB_TEXT_VIEW_ORIENTATION_VERTICAL && useSetting && !forceVertical) {
                    SetScrollMode(WEB_TEXT_VIEW_ORIENTATION_HORIZONTAL);
                }
            }
        }
        
        public virtual otEPubResource GetEPubResource()
        {
            return otLibrary.Instance().GetMainEPubFromProductId(mProductId);
        }

        public virtual int GetWindowType()
        {
            return mWindowType;
        }

        public virtual long GetWindowId()
        {
            return mWindowId;
        }

        /// <summary>
        /// Search hits are not sent while static HTML is shown, since that content has no document
        /// locations.
        /// </summary>
        public virtual void SetSearchHitsToHighlight(otArray<otEPubSearchResultLocation> words, otEPubSearchResultLocation activeLocation)
        {
            if (mStaticContent)
                return;
            
            RunJavascriptOnPage(otJavascriptManager.SetSearchHits(words, activeLocation));
        }

        /// <summary>
        /// Passing no active hit leaves the choice of the current hit to the page.
        /// </summary>
        public virtual void SetSearchHitsToHighlight(otArray<otEPubSearchResultLocation> words)
        {
            SetSearchHitsToHighlight(words, null);
        }

        public virtual void MoveToPreviousSearchHit()
        {
            if (mStaticContent)
                return;
            
            RunJavascriptOnPage(otJavascriptManager.PreviousSearchHit());            
        }

        public virtual void MoveToNextSearchHit()
        {
            if (mStaticContent)
                return;
            
            RunJavascriptOnPage(otJavascriptManager.NextSearchHit());
        }

        /// <summary>
        /// Cancels queued tasks only; the notification registrations made in Create stay in place.
        /// </summary>
        public virtual void Unload()
        {
            mTaskManager.CancelAll();
        }
        
        /// <summary>
        /// Default form used by InitFromDataString: not a user action, and a history entry is
        /// saved.
        /// </summary>
        public virtual void ChangeLocation(otDocumentLocation loc)
        {
            ChangeLocation(loc, false, true);
        }
        
        /// <summary>
        /// Requests a move to loc. If loc is in another book, a task opens that book and loads the
        /// location. If it is in the current book, the location is validated now, which throws for
        /// an invalid one, and then a task loads it. The destination range is set right away so
        /// GetCurrentLocationRange reports the target before the page has moved. Null loc throws.
        /// </summary>
        public virtual void ChangeLocation(otDocumentLocation loc, bool changeFromUserAction, bool saveHistoryEvent)
        {
			
            if (loc == null)
                throw new otArgumentNullException("loc");
			
            // assign product id if necessary (i.e. if the supplied location was generated by another text engine
            if (mProductId != 0 && loc.GetProductId() == 0 && loc.GetVerseLocation() != null && GetEPubResource() != null && GetEPubResource().HasVerseData()) {
                loc.SetProductId(mProductId);
            }
            
            // Pending loads and page events for the previous target are cancelled before the new
            // destination is recorded.
            mTaskManager.CancelAll();
            
            lock (mLock) {
                mDestinationRange = null;
                // The destination is stored as a single-point range under the lock, which matches
                // how GetCurrentLocationRange reads it.
                mDestinationRange = new otLocationRange(loc, loc);
            }
            
            otVerseLocation verseLoc = loc as otVerseLocation;
            // Verse locations are normalized against their own product's verse data before any
            // history entry or task uses them.
            if (verseLoc != null && verseLoc.GetProductId() > 0) {
                otEPubResource epub = otLibrary.Instance().GetMainEPubFromProductId(verseLoc.GetProductId());
                otEPubBibleInfo verseData = epub == null ? null : epub.GetVerseData();
                if (verseData != null) {
                    verseData.SetChapterAndVerseIfNecessary(verseLoc);
                }
            }
            
            // we want to push a history event onto the stack because the current book is not in sync with the history database
            // the history database was updated by the external app due to a sync event, so we want to keep it consistent
            // for possible book switching.
            if (loc.GetProductId() != mProductId) {
                // In the cross-book case the raw location is pushed, because validation needs the
                // new book's resource, which is not open yet.
                if (saveHistoryEvent)
                    otHistoryManager.Instance().PushLocationForWindow(loc, GetWindowId());

                // kick off the master staging task which handles requesting the new book's resource directory, then
                // jumps directly to the new location (marked by mDestinationRange) - this isn't quite correct, but the
                // logic should work out that approximately what the index says is the appropriate data should be injected
                // into the web text view
                otChangeLocationTask task = new otChangeLocationTask(this, loc);
                mTaskManager.AddTask(task);
                task = null;
                
                // if we jumped to a new book, make sure we record that as the lastOpenedBibleProdId
                long bsProductId = loc.GetProductId();
                // The last-opened bookkeeping runs on a thread-pool task. It captures the product
                // id in a local so later changes to loc do not affect it.
                System.Threading.Tasks.Task.Run(delegate {
                    otDocument doc = otLibrary.Instance().GetDocumentFromProductId(bsProductId);
						if (doc != null) {
							var wt = GetWindowType();
							if (wt == WEB_TEXT_VIEW_ORIENTATION_HORIZONTAL || wt == WEB_TEXT_VIEW_ORIENTATION_VERTICAL) {
								if (doc.IsBible()) 
									otLibrary.Instance().SetLastOpenedBibleProductId(doc.GetProductId());
							}
							otLibrary.Instance().MarkDocumentRecentlyOpened(doc);
						}
                    });
            } else {
                
                // With no document or no ePub resource, nothing is queued here, although earlier
                // tasks were already cancelled and the destination range was already set.
                if (GetDocument() != null && GetEPubResource() != null) {
                    otDocumentLocation myLoc = _validateLocation(loc);
                    if (myLoc == null)
                        throw new otException("Invalid location for otWebTextView");
                    
                    if (saveHistoryEvent)
                        otHistoryManager.Instance().PushLocationForWindow(myLoc, GetWindowId());
                    
                    if (changeFromUserAction)
                        otNotificationCenter.Instance().PostNotification(this, WEB_TEXT_VIEW_USER_FOCUS);
                    
                    // The validated copy is queued, not the caller's loc, so the task works on a
                    // location checked against the current book.
                    otChangeLocationTask task = new otChangeLocationTask(this, myLoc);
                    mTaskManager.AddTask(task);

                    task = null;
                }
            }
        }

        /// <summary>
        /// Variant for history content that is not a plain location. The history data object loads
        /// itself into this view after the optional history push and focus notification.
        /// </summary>
        public virtual void ChangeLocation(IHistoryData data, bool changeFromUserAction, bool saveHistoryEvent)
        {
            if (saveHistoryEvent) {
                otHistoryManager.Instance().PushHistoryContentForWindow(data, GetWindowId());
            }
            
            if (changeFromUserAction) {
                otNotificationCenter.Instance().PostNotification(this, WEB_TEXT_VIEW_USER_FOCUS);
            }
            
            data.LoadIntoWebView(this);
        }

        /// <summary>
        /// Full reload for loc. It opens the book or clears the page, resets the loaded block range
        /// and reported range, and validates loc. It then finds the enclosing block, sends the
        /// spine's block range, and injects a window of blocks around loc. It returns quietly if
        /// the book could not be opened or the token is cancelled, and throws if the location is
        /// invalid or the book has no block index.
        /// </summary>
        public virtual void _doFullLocationChange(otDocumentLocation loc, otCancelationToken token)
        {
            // Leaving static mode first re-initializes the page only if static content was
            // showing.
            SetStaticContent(false);
            
            long productID = loc.GetProductId();
            // Both branches leave the page empty: SetDocument clears on a product change, and the
            // same book is cleared here.
            if (mProductId != productID) {
                otDocument doc = otLibrary.Instance().GetDocumentFromProductId(productID);
                SetDocument(doc);
                // mProductId is unchanged when SetDocument blocked or could not find the book, so
                // the load stops here.
                if (mProductId != productID)
                    return; // the book was not opened (no rights, or not in the library)
            } else {
                ClearPageContent();
            }
            
            // reset the webtextview - any queued content, etc will no longer be useful
            mStartContentBlockId = 0;
            mEndContentBlockId = 0;

            // Only the reported range is cleared; the destination set by ChangeLocation survives,
            // so the current location still reads as the target during the load.
            _setLocationRange(null);
            
            // we should do as much as we can to ensure the location is valid, so that we don't have to waste
            // time awaiting a bad load asynchronously
            otDocumentLocation validLoc = _validateLocation(loc);
            if (validLoc == null)
                throw new otException("Bad data passed for new text location.");
            
            otEPubBlockIndex blockIndex = GetEPubResource().GetBlockIndex();
            if (blockIndex == null)
                throw new otException("The book doesn't have a block index.");
            
            otEPubLocation physicalLocation = validLoc.GetPhysicalLocationAsEPubLocation();
            
            // When loc has no physical ePub location or no enclosing block is found, nothing is
            // injected and the page stays empty.
            otEPubBlockElement block = physicalLocation == null ? null : blockIndex.GetEnclosingBlockForEPubLocation(physicalLocation); // this code
                                                                                                                                        // essentially gets the full content in a block / spine / chapter block for the
                                                                                                                                        // desired location
            if (block != null) {
                // The page is told the full block range of the target's spine before any content
                // arrives.
                otExtendedRange apiBlockRange = blockIndex.GetBlockRange(block.GetSpineId().ToPlatformString());
                RunJavascriptOnPage(otJavascriptManager.SetBlockRange(apiBlockRange.GetRangeStart(), apiBlockRange.GetRangeEnd()));

                long fromBlock = -1;
                
                // Cancellation is checked after the block range is sent and before the costly
                // section lookup and fetch.
                if (token.CancelRequested())
                    return;
                
                // The word budgets come from the measured words-per-screen for this window type.
                // Example: 300 words per screen asks for a section end within 1500 words (5
                // screens) after the target and a start within 1200 words (4 screens) before it.
                long wordsPerScreen = otWebTextViewManager.Instance().GetApproximateWordsPerScreen(mWindowType);
                // The section end is computed from the original enclosing block, before the next
                // line replaces block with the section start.
                otEPubBlockElement toBlock = blockIndex.GetSectionEndFromBlock(block, wordsPerScreen * 5);
                block = blockIndex.GetSectionStartFromBlock(block, wordsPerScreen * 4);
                fromBlock = block.GetBlockId();
                // A missing section end becomes -1, which is below any real start id, so
                // _injectContent only logs a warning.
                long toBlockId = (toBlock != null) ? toBlock.GetBlockId() : -1;
                _injectContent(productID, fromBlock, toBlockId, token);
            }

        }
        
        /// <summary>
        /// Fetches the HTML fragment for blocks fromBlock through toBlock from the block cache and
        /// sends it to the page with annotation and reading-button extras. An inverted range is
        /// logged and skipped. A cancelled token after the fetch stops before the page is changed.
        /// </summary>
        void _injectContent(long productID, long fromBlock, long toBlock, otCancelationToken token)
        {
            if (toBlock < fromBlock) {
                otLogger.Instance().LogWarning(otStringExtensions.PrintF("Tried to load content from block %1$lli to %2$lli in product %3$lli", fromBlock, toBlock, productID));
                return;
            }
            
            string fragment = otBlockCacheManager.Instance().ContentFragmentForBlocks(productID, fromBlock, toBlock, token);
            
            if (token.CancelRequested())
                return;
            
            // An empty or null fragment posts CONTENT_LOAD_ERROR and logs an error; the AddText
            // call below still runs with the same fragment.
            if (fragment == null || fragment.Length == 0) {
                otNotificationCenter.Instance().PostNotification(this, WEB_TEXT_VIEW_CONTENT_LOAD_ERROR, otInt64.Int64WithValue(productID));
                otString str = otString.CreateStringWithFormat("Failed to load content for blocks %1$lli through %2$lli for product %3$lli in window %4$lli", fromBlock, toBlock, productID, mWindowId);
                otLogger.Instance().LogError(str);
                str = null;
            }
            
            // generate any extra highlighting or html data
            IJsonObject textExtras = _createTextExtras(fromBlock, toBlock);
            
			RunJavascriptOnPage(otJavascriptManager.AddText(fragment, fromBlock, toBlock, textExtras));
            
            textExtras = null;

        }
        
        /// <summary>
        /// Builds a location for the current book from the parts of loc that apply to it: a
        /// physical location, a word location or search-hit position, and a normalized verse. Later
        /// parts are attached to the first one chosen, and loc's anchor is copied onto the result.
        /// Returns null when no ePub is open or no part matches; ChangeLocation and
        /// _doFullLocationChange treat null as invalid. Example: a bare verse reference becomes a
        /// new verse location carrying the current product id.
        /// </summary>
        private otDocumentLocation _validateLocation(otDocumentLocation loc)
        {
            otDocumentLocation retLoc = null;
            
            if (loc == null)
                throw new otArgumentNullException("loc");
            
            otString anchor = loc.GetAnchor();
            
            // we need to figure out what location data is available, and determine if it's enough information to
            // display the destination location, or retrieve the destination location.
            // i.e. if we have only verse data, our index should contain the corresponding block data.  If we have
            // the corresponding block data, we are set, if not we need to request the appropriate data.
            otEPubResource epub = GetEPubResource();
            if (epub != null) {
                long productId = epub.GetProductId();
                
                // A physical location is kept only when it belongs to the open book; one from
                // another book is dropped.
                otPhysicalLocation ploc = loc.CreatePhysicalLocation();
                if (ploc != null && ploc.GetProductId() == productId) {
                    retLoc = ploc;
                } else {
                    ploc = null;
                }
                
                // A search hit whose word count is not verse-relative, or whose verse is empty, is
                // replaced by a word location built from its block id and approximate word count.
                // This discards any physical location chosen above.
                if (loc is otEPubSearchResultLocation) {
                    otEPubSearchResultLocation resultLoc = loc as otEPubSearchResultLocation;
                    otDocument doc = otLibrary.Instance().GetDocumentFromProductId(resultLoc.GetProductId());
                    
                    otVerseLocation verseLoc = loc.CreateVerseLocation();
                    if (doc != null && resultLoc != null) {
                        if (!resultLoc.IsWordCountForVerse() || (verseLoc != null && verseLoc.IsEmpty())) {
                            retLoc = null;
                            retLoc = otEPubWordLocation.CreateWithBlockIdAndWordCount(resultLoc.GetProductId(), resultLoc.GetBlockId(), resultLoc.GetApproximateWordCountInBlock());
                        }
                    }
                } else {
                    otEPubWordLocation wloc = loc.CreateWordLocation();
                    // A word location needs the open product, a positive block id and a word count
                    // of 0 or more. It then either becomes the result or is attached to the
                    // physical location.
                    if (wloc != null && wloc.GetProductId() == productId && wloc.GetBlockId() > 0 
                        && wloc.GetWordCountInBlock() >= 0) {
                        
                        if (retLoc == null) {
                            retLoc = wloc;
                        } else {
                            retLoc.SetWordLocation(wloc);
                            wloc = null;
                        }
                    } else {
                        wloc = null;
                    }
                }
                
                // The copy is normalized by the book's verse data and rebuilt with the open
                // product id, so a verse from another engine or book maps into this one.
                otVerseLocation vloc = loc.CreateVerseLocation(); // contains a copy of the verse information in loc
                if (vloc != null && !vloc.IsEmpty()) {
                    otEPubBibleInfo bibleData = epub.GetVerseData();
                    if (bibleData != null) {
                        bibleData.SetChapterAndVerseIfNecessary(vloc); // this will cause a switch to a new chapter if it is needed.
                        
                        otVerseLocation calcLoc = new otVerseLocation(productId, vloc.GetBook(), vloc.GetChapter(), vloc.GetVerse(), vloc.GetVersisficationScheme());
                        
                        if (retLoc == null) {
                            retLoc = calcLoc;
                        } else {
                            retLoc.SetVerseLocation(calcLoc);
                            calcLoc = null;
                        }
                    }
                }
                vloc = null;
                
                // The anchor is applied last, so it ends up on whichever object the result turned
                // out to be.
                if (retLoc != null && anchor != null)
                    retLoc.SetAnchor(anchor);
            }
            
            return retLoc;
        }
        
        /// <summary>
        /// Shows arbitrary HTML tied to a document without document locations. Static mode is set
        /// first, so location, search and content-fetch paths stop. The explicit clear covers the
        /// same-document case, where SetDocument does nothing. The HTML is added as block range 0
        /// to 1 with no extras.
        /// </summary>
        public virtual void LoadHTMLFromDocument(otDocument doc, otString html)
        {
            SetStaticContent(true);
            
            this.SetDocument(doc);
            this.ClearPageContent();
            RunJavascriptOnPage(otJavascriptManager.AddText(html.ToPlatformString(), 0, 1, null));
        }
        
        public virtual void ClearPageContent()
        {
            RunJavascriptOnPage(otJavascriptManager.ClearTextContent());
        }
        
        /// <summary>
        /// A horizontal request for a book that forces vertical scrolling is refused: mScrollMode
        /// and the page stay unchanged, and only DID_FORCE_VERTICAL_ORIENTATION is posted.
        /// SetDocument calls this after storing the new product id, so the check uses the new book.
        /// </summary>
        public virtual void SetScrollMode(int mode)
        {
            otEPubResource product = otLibrary.Instance().GetMainEPubFromProductId(mProductId);
            if (product != null && product.ShouldForceVerticalScroll() && mode == WEB_TEXT_VIEW_ORIENTATION_HORIZONTAL) {
                otNotificationCenter.Instance().PostNotification(this, WEB_TEXT_VIEW_DID_FORCE_VERTICAL_ORIENTATION, otInt64.Int64WithValue(mProductId));
            } else {
                mScrollMode = mode;
                RunJavascriptOnPage(otJavascriptManager.SetOrientation(mode));
                otNotificationCenter.Instance().PostNotification(this, WEB_TEXT_VIEW_DID_CHANGE_ORIENTATION);
            }
        }

        public virtual int GetScrollMode()
        {
            return mScrollMode;
        }

        /// <summary>
        /// Returns the pending destination if one exists, otherwise the last range reported by the
        /// page, and null for static content. The shared range object itself is returned; the start
        /// and end getters below return copies through CreateFromCopy.
        /// </summary>
        public virtual otLocationRange GetCurrentLocationRange()
        {
            if (mStaticContent)
                return null;
            
            otLocationRange retObj = null;
            lock (mLock) {
                if (mDestinationRange != null) {
                    retObj = mDestinationRange;
                } else {
                    retObj = mLocationRange;
                }
            }
            
            return retObj;
        }

        protected virtual void _setLocationRange(otLocationRange range)
        {
            // _handleLocationUpdate calls this while already holding mLock; C# lock uses Monitor,
            // which is re-entrant on the same thread, so this does not deadlock.
            lock (mLock) {
                mLocationRange = null;
                mLocationRange = range;
            }
        }

        public virtual otDocumentLocation GetCurrentStartLocation()
        {
            if (mStaticContent)
                return null;
            
            otLocationRange rng = GetCurrentLocationRange();
            otDocumentLocation currLoc = null;
            if (rng != null) {
                currLoc = otDocumentLocation.CreateFromCopy(rng.GetStartLocation());
            }
            
            return currLoc;
        }

        public virtual otDocumentLocation GetCurrentEndLocation()
        {
            if (mStaticContent)
                return null;
            
            otLocationRange rng = GetCurrentLocationRange();
            otDocumentLocation currLoc = null;
            if (rng != null) {
                currLoc = otDocumentLocation.CreateFromCopy(rng.GetEndLocation());
            }
            
            return currLoc;
        }

        /// <summary>
        /// Both block ids are as last reported by the page, and 0 after a full reload until the
        /// next report.
        /// </summary>
        public virtual long GetCurrentFirstBlockID()
        {
            return mStartContentBlockId;
        }

        public virtual long GetCurrentLastBlockID()
        {
            return mEndContentBlockId;
        }


        /// <summary>
        /// Gets a value indicating whether the current loaded content is static content.
        /// When displaying static content, location information is not of differential value -
        /// only the document is associated with it.  Any content may be displayed, since
        /// it is not considered document text.
        /// </summary>
        /// <returns>The static content.</returns>
        public virtual bool IsStaticContent()
        {
            return mStaticContent;
        }


        /// <summary>
        /// The page is re-initialized only on an actual change, so repeated calls with the same
        /// value send no script.
        /// </summary>
        public virtual void SetStaticContent(bool value)
        {
            if (mStaticContent != value) {
                mStaticContent = value;
                RunJavascriptOnPage(otJavascriptManager.InitializeWebTextView(this));
            }
        }


        public virtual bool CanGoBack()
        {
            return otHistoryManager.Instance().CanGoBack(GetWindowId());
        }
        /// <summary>
        /// The history manager moves its cursor for this window and returns the event, which is
        /// then applied without adding a new entry.
        /// </summary>
        public virtual void GoBack()
        {
            otHistoryEvent evt = otHistoryManager.Instance().GoBack(GetWindowId());
            ChangeLocationFromHistory(evt);
        }
        
        public virtual bool CanGoForward()
        {
            return otHistoryManager.Instance().CanGoForward(GetWindowId());
        }
        public virtual void GoForward()
        {
            otHistoryEvent evt = otHistoryManager.Instance().GoForward(GetWindowId());
            ChangeLocationFromHistory(evt);
        }

        /// <summary>
        /// History entries are replayed as user actions with saveHistoryEvent false, so going back
        /// or forward does not push onto the stack being walked. An entry without a location falls
        /// back to its auxiliary content; a null event does nothing.
        /// </summary>
        protected virtual void ChangeLocationFromHistory(otHistoryEvent evt)
        {
            if (evt == null)
                return;
            
            // if there is a location, change to it, otherwise check if there is more data
            otDocumentLocation loc = evt.GetLocation();
            if (loc != null) {
                this.ChangeLocation(loc, true, false);
            } else {
                otHistoryContent content = evt.GetAuxiliaryContent();
                if (content != null) {
                    IHistoryData data = content.CreateHistoryData();
                    if (data != null)
                        this.ChangeLocation(data, true, false);
                }
            }
        }
        
        /// <summary>
        /// The book's stylesheet is sent under "book_style", apart from the "user_settings" sheet
        /// sent by LoadSettingsCSS.
        /// </summary>
        public virtual void EnsureDocumentCSSAndJavascriptIsLoaded()
        {
            otEPubResource epub = GetEPubResource();
            if (epub != null) {
                otString styleString = epub.GetDocumentCSS();
                otString key = otString.CreateString("book_style");
                RunJavascriptOnPage(otJavascriptManager.CssReady(styleString, key));
                key = null;
            }
        }

        /// <summary>
        /// Sends every highlighter brush together with the annotation-visibility flag from
        /// ShouldDisplayAnnotations.
        /// </summary>
        public virtual void LoadHighlighters()
        {
            bool showAnnotations = ShouldDisplayAnnotations();
            otString key = otJavascriptManager.LoadBrushes(otAnnotationManager.Instance().GetHighlighters(), showAnnotations);
            RunJavascriptOnPage(key);
        }
        
        /// <summary>
        /// Reloads brushes, then builds the settings stylesheet for this window type, lets the
        /// subclass adjust it, and sends it as "user_settings". SettingsChangeEvent and page loads
        /// come through here.
        /// </summary>
        public virtual void LoadSettingsCSS()
        {
            LoadHighlighters();
            
            otStylesheet stylesheet = melreTorSettings.Instance().GenerateCSSForWindowType(mWindowType);
            CustomizeSettingsCSS(stylesheet);
            otString styleString = stylesheet.ToOTString();
            otString key = otString.CreateString("user_settings");
            RunJavascriptOnPage(otJavascriptManager.CssReady(styleString, key));
            key = null;
        }
        
        /// <summary>
        /// Page events are not handled on the caller's thread. They are queued as tasks, so they
        /// get a cancelation token and are dropped by the next CancelAll.
        /// </summary>
        public virtual void HandleJavascriptEventFromPage(otString jsonStr)
        {
            otJavaScriptEventTask task = new otJavaScriptEventTask(this, jsonStr.ToOTString());
            mTaskManager.AddTask(task);
            task = null;
        }

        /// <summary>
        /// Handles a javascript-from-page event.
        /// 
        /// For now, this is mostly just serving as a way to call code from javascript.
        /// We could possibly pass data to trigger more complex changes, but the idea of
        /// the javascript on page is to keep as much work there, and only use the native
        /// app to render text blocks.
        /// </summary>
        /// <param name="eventName">Event name.</param>
        /// <param name="eventData">Event data.</param>
        public virtual void HandleJavascriptEvent(string eventName, IJsonValue eventData, otCancelationToken token)
        {
            // eventObj is null when the event data is not a JSON object; the fetch,
            // location-update and query handlers check for that.
            IJsonObject eventObj = eventData as IJsonObject;
            
            // A reloaded page has lost all state, so initialization, settings CSS and, when a book
            // is set, book CSS are sent again before the event is broadcast.
            if (eventName == WEB_TEXT_VIEW_PAGE_LOADED) {
                // make sure the page has all of the information about this webview object
                RunJavascriptOnPage(otJavascriptManager.InitializeWebTextView(this));
                LoadSettingsCSS();
                
                if (mProductId != 0) {
                    EnsureDocumentCSSAndJavascriptIsLoaded();
                }
				
				talleVia.application.otNotificationCenter.Instance().PostNotification(this, eventName);
                
            } else if (eventName == WEB_TEXT_VIEW_CHANGE_LOCATION) {
                
                // Location requests from the page count as user actions and are saved to history.
                otDocumentLocation tmpLoc = otDocumentLocation.TryCreateFromJson(eventObj);
                if (tmpLoc != null) {
                    ChangeLocation(tmpLoc, true, true);
                }
                tmpLoc = null;
                
            } else if (eventName == WEB_TEXT_VIEW_REQUEST_CONTENT) {
                
				// The page's doneFetchingContent callback runs after a fetch, even one that throws
				// otException, so the page can ask again. It is skipped when the token was
				// cancelled. Static content gets no fetch and no callback.
				if (!mStaticContent) {
					otString onComplete = otString.StringWithWChars("webTextView.doneFetchingContent();");
					try {
						if (token.CancelRequested())
							return;

						_fetchContent(eventObj, token);

						RunJavascriptOnPage(onComplete);
					} catch (otException) {
						if (token.CancelRequested())
							return;

						RunJavascriptOnPage(onComplete);
					}
				}
				
            } else if (eventName == WINDOW_LOCATION_UPDATE || eventName == WINDOW_LOCATION_TITLE_UPDATE) {
                
                if (!mStaticContent)
                    _handleLocationUpdate(eventObj, token, eventName);
                
            } else if (eventName == WEB_TEXT_VIEW_QUERY_NOTIFICATION) {
                
                _handleQuery(eventObj, token);
                
            } else if (eventName == WEB_TEXT_VIEW_LOADED_CONTENT_RANGE) {
                
                // The page reports which blocks it holds; these bounds limit annotation updates in
                // HandleNotification.
                mStartContentBlockId = eventObj.GetAsInt64("start");
                mEndContentBlockId = eventObj.GetAsInt64("end");
                
            } else if (eventName == WEB_TEXT_VIEW_SELECTION_INFO) {
                
                mSelectionInfo = null;
                // The notification is posted even when parsing fails, with null data, which clears
                // the selection for listeners.
                mSelectionInfo = otSelectionInfo.TryCreateFromJson(eventObj);
                
                otNotificationCenter.Instance().PostNotification(this, eventName, mSelectionInfo);
                
            } else if (eventName == WEB_TEXT_VIEW_HYPERLINK_CLICKED) {
                
                otHyperlinkContext context = otHyperlinkContext.TryCreateFromJson(eventObj);
                if (context != null) {
                    otNotificationCenter.Instance().PostNotification(this, eventName, context);
                }
                context = null;
                
            } else if (eventName == WEB_TEXT_VIEW_HYPERLINK_LONG_PRESS) {
                
                otHyperlinkContext context = otHyperlinkContext.TryCreateFromJson(eventObj);
                if (context != null) {
                    otNotificationCenter.Instance().PostNotification(this, eventName, context);
                }
                context = null;
                
            } else {
                // call an osx/android hook for extensibility
                otNotificationCenter.Instance().PostNotification(this, eventName, (eventData != null ? eventData.ToOtObject() : null));
            }
        }
        
        /// <summary>
        /// Extends the loaded window for the page. It first tries forward: from the block after
        /// "lastBlockId" to a section end about one screen of words away, injecting once and
        /// returning. Only when there is no next block does it go backward: from a section start
        /// about one screen before the block preceding "firstBlockId" up to that block. Example:
        /// last 40, next 41, section end 44 gives blocks 41 to 44; first 10, previous 9, section
        /// start 6 gives 6 to 9.
        /// </summary>
        private void _fetchContent(IJsonObject eventObj, otCancelationToken token)
        {
            if (mStaticContent || eventObj == null)
                return;
            
            // if there are ~four screens worth of text on either side of the requested data, we should
            // grab more text.  To do so, hop up a page to the next blockId, checking things at two key screens
            otEPubResource epub = GetEPubResource();
            otEPubBlockIndex blockIndex = (epub != null ? epub.GetBlockIndex() : null);
            
            IJsonPrimitive lastBlockId = eventObj.GetValue("lastBlockId") as IJsonPrimitive;
            if (lastBlockId != null && epub != null && blockIndex != null) {
                
                otEPubBlockElement lastBlock = blockIndex.GetBlockWithBlockId(lastBlockId.GetAsInt64());
                otEPubBlockElement nextBlock = blockIndex.GetNextBlock(lastBlock);
                
                if (nextBlock != null) {
                    long fromBlock = -1;
                    
                    if (token.CancelRequested())
                        return;
                    
                    long wordsPerScreen = otWebTextViewManager.Instance().GetApproximateWordsPerScreen(mWindowType);
                    
                    // The budget here is a single screen, against four to five screens on a full
                    // reload, so each request adds a smaller piece.
                    otEPubBlockElement toBlock = blockIndex.GetSectionEndFromBlock(nextBlock, wordsPerScreen);
                    fromBlock = nextBlock.GetBlockId();
                    
                    // A missing section end becomes -1, which makes _injectContent log a warning
                    // and inject nothing.
                    long toBlockId = (toBlock != null) ? toBlock.GetBlockId() : -1;
                    
                    _injectContent(epub.GetProductId(), fromBlock, toBlockId, token);
                    
                    // regular case - inject one new piece of text
                    return;
                }
                
            }
            
            IJsonPrimitive firstBlockId = eventObj.GetValue("firstBlockId") as IJsonPrimitive;
            if (firstBlockId != null && epub != null && blockIndex != null) {
                
                otEPubBlockElement firstBlock = blockIndex.GetBlockWithBlockId(firstBlockId.GetAsInt64());
                otEPubBlockElement prevBlock = (firstBlock == null ? null : blockIndex.GetPreviousBlock(firstBlock));
                
                if (prevBlock != null) {
                    long fromBlock = -1;
                    
                    if (token.CancelRequested())
                        return;
                    
                    long wordsPerScreen = otWebTextViewManager.Instance().GetApproximateWordsPerScreen(mWindowType);
                    
                    fromBlock = blockIndex.GetSectionStartFromBlock(prevBlock, wordsPerScreen).GetBlockId();
                    
                    // The backward range ends at the block just before the page's first block, so
                    // nothing already loaded is sent again.
                    long toBlock = prevBlock.GetBlockId();
                    
                    _injectContent(epub.GetProductId(), fromBlock, toBlock, token);
                    
                }
            }
        }
        
        /// <summary>
        /// Applies a location report from the page. Under the lock it keeps the old range, clears
        /// the destination because the page has arrived, and stores the parsed range. Outside the
        /// lock it updates last-read state and history, broadcasts the range, and refreshes the
        /// words-per-screen estimate on a background task.
        /// </summary>
        private void _handleLocationUpdate(IJsonObject eventObject, otCancelationToken token, string eventName)
        {
            if (mStaticContent || eventObject == null)
                return;
            
            otLocationRange oldRange = null;
            lock (mLock) {
                oldRange = mLocationRange;
                mDestinationRange = null;
                
                // An unparsable report stores null; with the destination also cleared,
                // GetCurrentLocationRange then returns null and the rest of the method is skipped.
                otLocationRange newRange = otLocationRange.TryCreateFromJson(eventObject);
                _setLocationRange(newRange);
                newRange = null;
            }
            
            otDocumentLocation oldLoc = oldRange != null ? oldRange.GetStartLocation() : null;
            
            otLocationRange locRange = GetCurrentLocationRange();
            if (locRange != null) {
                
                // Window type 3 never records a last-read location or posts the ribbon update.
                if (GetWindowType() != 3) {
                    otDocumentLocation startLoc = locRange.GetStartLocation();
                    // Last-read location and ribbon are updated only when the start actually
                    // moved, so repeated reports of the same start cost nothing.
                    if (oldLoc == null || !oldLoc.IsEqual(startLoc)) {
                        otDocument doc = this.GetDocument();
                        if (startLoc != null && doc != null) {
                            doc.SetLastReadLocationForThisDevice(startLoc);
                        }
                        
                        otNotificationCenter.Instance().PostNotificationDelayed(this, WEB_TEXT_VIEW_UPDATE_RIBBON_FOR_TEXT_ENGINE_NOTIFICATION, this);
                    }
                }
                
                otNotificationCenter.Instance().PostNotification(this, eventName, locRange);
                
                otDocumentLocation start = locRange.GetStartLocation();
                // The current history entry for this window is updated in place, not pushed, so
                // scrolling does not grow the back stack.
                otHistoryManager.Instance().UpdateLocationForWindow(start, GetWindowId());
                
                otEPubWordLocation startWord = start == null ? null : start.GetWordLocation();
                
                otDocumentLocation end = locRange.GetEndLocation();
                otEPubWordLocation endWord = end == null ? null : end.GetWordLocation();
                
                if (startWord != null && endWord != null) {
                    
                    // The number of words between the visible start and end becomes this window
                    // type's words-per-screen estimate, which sizes the blocks fetched by
                    // _doFullLocationChange and _fetchContent. mProductId is read when the task
                    // runs, not when the report arrived.
                    System.Threading.Tasks.Task.Run(delegate {
                        otEPubResource epub = otLibrary.Instance().GetMainEPubFromProductId(mProductId);
                        otEPubBlockIndex bi = epub == null ? null : epub.GetBlockIndex();
                        if (bi != null) {
                            long approxWordsPerScreen = bi.GetNumWordsBetweenWordLocations(startWord, endWord);
                            otWebTextViewManager.Instance().NotifyApproximateWordsPerScreen(mWindowType, approxWordsPerScreen);
                        }
                        startWord = null;
                        endWord = null;
                    });
                }
            }
            
            oldLoc = null;
        }
        
        /// <summary>
        /// Runs a SQL query from the page against a database file at path "db" inside the open
        /// ePub. Each row becomes a dictionary of column name to string value, and the list is
        /// passed back by calling the page's function, for example onRows([...], "select ...",
        /// "data.db", "7");. It needs sql, db, resultsCallBack and a document; queryId may be
        /// absent. Without an ePub resource the callback still gets an empty array.
        /// </summary>
        private void _handleQuery(IJsonObject eventObject, otCancelationToken token)
        {
            if (eventObject == null)
                return;
            
            otDocument doc = GetDocument();
            
            string sql = eventObject.GetAsString("sql");
            string db = eventObject.GetAsString("db");
            string queryId = eventObject.GetAsString("queryId");
            string resultsCallBack = eventObject.GetAsString("resultsCallBack");
            otMutableArray<otDictionary> results = new otMutableArray<otDictionary>();
            
            if (sql != null && db != null && resultsCallBack != null && doc != null) {
                
                otEPubResource epub = GetEPubResource();
                if (epub != null) {
                    IStorageFile file = epub.GetFileAtPath(otString.StringWithWChars(db));
                    otSQLDatabase database = otSQLDatabase.Create(core.deprecated.dortaRia.common.otEnum.TextEncodingType.Encoding_UTF_8);
                    database.Open(file, 1);
                    
                    ISQLCursor cursor = database.CreateCursorFromQuery(otString.StringWithWChars(sql));
                    while (cursor != null && cursor.Next()) {
                        otDictionary dict = new otDictionary();
                        results.Append(dict);
                        
                        int count = cursor.GetColumnCount();
                        for (int i = 0; i < count; i++) {
                            otString colName = cursor.GetColumnName(i);
                            otString value = cursor.GetStringAtCol(i);
                            dict.SetValueForKey(colName, value);
                        }
                        dict = null;
                    }
                    cursor = null;
                }
                
                otString str = results.ToJsonValue().Stringify();
                RunJavascriptOnPage(otString.StringWithFormat("%1$@(%2$@, \"%3$@\", \"%4$@\", \"%5$@\");", resultsCallBack, str.ToPlatformString(), sql, db, queryId));
            }
            
            results = null;
        }
        
        
        /// <summary>
        /// Determines whether this instance should display annotations.
        /// </summary>
        /// <returns><c>true</c> if this instance should display annotations; otherwise, <c>false</c>.</returns>
        protected virtual bool ShouldDisplayAnnotations()
        {
            return true;
        }
        
        /// <summary>
        /// Builds the JSON extras sent with each injected block range: an optional "drButton" entry
        /// and, when annotations are shown, "highlights" and "notes" arrays. Without a document or
        /// ePub the object is returned empty.
        /// </summary>
        private IJsonObject _createTextExtras(long startBlockId, long endBlockId)
        {
            IJsonObject extras = otJsonUtility.CreateObject();
            
            otDocument doc = GetDocument();
            if (doc == null)
                return extras;
            
            otEPubResource epub = doc.GetMainEPubResource();
            if (epub == null)
                return extras;
            
			// The daily-reading button's verse is stepped back until this book's verse data
			// accepts it, mapped to a block id, and included only when that block lies inside the
			// injected range.
			if (otDailyReadingManager.Instance().HasDRButton()) {
				otDRButton drButton = otDailyReadingManager.Instance().GetDRButton();
				otVerseLocation loc = drButton.GetLocation();
                
				long blockId = -1;
                
				otEPubResource ept = otLibrary.Instance().GetMainEPubFromProductId(mProductId);
				otEPubBibleInfo verseInfo = ept == null ? null : ept.GetVerseData();

                if (verseInfo != null) {
                    // The loop has no body: the condition tests validity, and the step calls
                    // PrevLocation, which ends the loop when it returns false. Example: if 3:17 is
                    // not valid here but 3:16 is, the loop stops at 3:16.
                    for (bool loopFlag = true; !verseInfo.IsValid(loc) && loopFlag; loopFlag = loc.PrevLocation())
                    {
                    }
					blockId = verseInfo.GetBlockIDFromVerseLocation(loc);
                }
                
				// Without verse data blockId stays -1, which falls outside any range starting at 0
				// or above.
				if (blockId >= startBlockId && blockId <= endBlockId) {
					string str = otXmlElement.OuterXml(drButton.GetButtonElement());
					IJsonObject drButtonObj = otJsonUtility.CreateObject();
					drButtonObj.AddString("html", str);
                    
					drButtonObj.AddValue("location", drButton.GetLocation().ToJsonValue());
                    
					extras.AddObject("drButton", drButtonObj);
					drButtonObj = null;
				}
			}
            
            if (ShouldDisplayAnnotations()) {
                
                // The word range runs from word 0 of the first block to the last word of the end
                // block. Example: an end block of 120 words gives word index 119, and an empty
                // block gives 0.
                otEPubWordLocation startLoc = otEPubWordLocation.CreateWithBlockIdAndWordCount(doc.GetProductId(), startBlockId, 0);
                otEPubBlockElement endBlock = epub.GetBlockIndex().GetBlockWithBlockId(endBlockId);
                long wc = endBlock.GetNumWordsInBlock() > 0 ? endBlock.GetNumWordsInBlock() - 1 : 0;
                otEPubWordLocation endLoc = otEPubWordLocation.CreateWithBlockIdAndWordCount(doc.GetProductId(), endBlockId, wc);
                otVerseLocation startVerseLoc = startLoc.CreateVerseLocation();
                otVerseLocation endVerseLoc = endLoc.CreateVerseLocation();
                
                otMutableArray<otAnnotation> annotations = new otMutableArray<otAnnotation>();
                
                otArray<otAnnotation> ann = otAnnotationManager.Instance().
                    GetAnnotationsForWordLocations(otAnnotation.ANNOTATIONS_ALL_TYPE_ID, 
                                                  startLoc, endLoc);
                
                // Word-anchored annotations come first; for Bibles whose start maps to a verse,
                // verse-anchored annotations in the same verse span are appended.
                annotations.AppendArrayContents(ann);
                
                if (startVerseLoc != null && doc.IsBible()) {
                    otArray<otAnnotation> verseAnns = otAnnotationManager.Instance().
                        GetAnnotationsForBCVLocations(otAnnotation.ANNOTATIONS_ALL_TYPE_ID, 
                                                  startVerseLoc, endVerseLoc);
                    annotations.AppendArrayContents(verseAnns);
                }
                
                IJsonArray highlights = otJsonUtility.CreateArray();
                otMutableArray<otAnnotation> notes = new otMutableArray<otAnnotation>();
                
                int len = annotations.Length();
                // Only type ids 16 and 1 reach the page: 16 goes into "highlights" as JSON and 1
                // into "notes" through CreateNotesArray. Every other type is dropped.
                for (int i = 0; i < len; i++) {
                    otAnnotation ann2 = annotations.GetAt(i);
                    long type = ann2.GetAnnotationTypeId();
                    if (type == 16) {
                        highlights.AddValue(ann2.ToJsonValue());
                    }
                    if (type == 1) {
                        notes.Append(ann2);
                    }
                }
                
                extras.AddArray("highlights", highlights);
                
                IJsonArray notesArray = otJavascriptManager.CreateNotesArray(notes);
                extras.AddArray("notes", notesArray);
                notesArray = null;
                
                notes = null;
                highlights = null;
                
                annotations = null;

                startVerseLoc = null;
                endVerseLoc = null;

                startLoc = null;
                endLoc = null;
            }
            
            return extras;
        }
        
        /// <summary>
        /// Turns data and settings notifications into page updates. The visible range is taken from
        /// the loaded block ids, from word 0 of the first block to the word count of the last
        /// block. Most branches act only when the view is "eligible": not static, annotations
        /// shown, a real product, and a loaded start block above 0. Example: before the page's
        /// first LOADED_CONTENT_RANGE report the start id is 0, so annotation changes are ignored
        /// because the next content load brings them through text extras.
        /// </summary>
        public override void HandleNotification(otObject sender, string notificationName, otObject notificationData)
        {
            bool showAnnotations = ShouldDisplayAnnotations();
            otEPubWordLocation startLoc = otEPubWordLocation.CreateWithBlockIdAndWordCount(mProductId, mStartContentBlockId, 0);
            otEPubWordLocation endLoc = otEPubWordLocation.CreateWithBlockIdAndWordCount(mProductId, mEndContentBlockId, 0);
            otEPubBlockElement endBlock = endLoc.GetEnclosingBlock();
            if (endBlock != null) {
                endLoc = otEPubWordLocation.CreateWithBlockIdAndWordCount(mProductId, mEndContentBlockId, endBlock.GetNumWordsInBlock());
            }
            
            var eligibleForProcessing = !(mStaticContent || !showAnnotations || mProductId <= 0 || !(mStartContentBlockId > 0));
            
            // Additions and refreshes are checked against the visible range first. Type 16 is
            // redrawn as a highlight in both cases; type 1 is inserted on an add and only has its
            // icon updated on a refresh.
            if (notificationName == "RefreshRenderedAnnotation" || notificationName == "AddedAnnotationData") {
                
                if (!eligibleForProcessing)
                    return;
                
                otAnnotation ann = notificationData as otAnnotation;
                if (ann != null) {
                    if (!ann.OccursInLocationRange(startLoc, endLoc))
                        return;
                    
                    if (ann.GetAnnotationTypeId() == 16) {
                        otString key = otJavascriptManager.AddHighlight(ann);
                        RunJavascriptOnPage(key);
                    } else if (ann.GetAnnotationTypeId() == 1) {
                        otString key = null;
                        if (notificationName == "AddedAnnotationData")
                            key = otJavascriptManager.InsertNote(ann);
                        else if (notificationName == "RefreshRenderedAnnotation")
                            key = otJavascriptManager.UpdateNoteIcon(ann);
                        
                        if (key != null)
                            RunJavascriptOnPage(key);
                    }
                }
                
            } else if (notificationName == "DeletedAnnotationData") {
                
                if (!eligibleForProcessing)
                    return;
                
                // Unlike the other branches, a deletion carries the annotation as the sender and
                // its type id as otInt64 data. No range check is made, so the page removes the
                // item if present.
                otAnnotation ann = sender as otAnnotation;
                otInt64 annTypeInt = notificationData as otInt64;
                if (ann != null && annTypeInt != null && annTypeInt.GetValue() == 1) {
                    
                    RunJavascriptOnPage(otJavascriptManager.RemoveNote(ann));
                    
                } else if (ann != null && annTypeInt != null && annTypeInt.GetValue() == 16) {
                    
                    RunJavascriptOnPage(otJavascriptManager.RemoveHighlight(ann));
                }
                
            } else if (notificationName == otAnnotation.GetHighlighterMappingColumnName().ToPlatformString()) {
                
                if (!eligibleForProcessing)
                    return;
                
                // A change to an annotation's highlighter mapping redraws it as a highlight if it
                // lies within the visible range, whatever its type.
                otAnnotation ann = notificationData as otAnnotation;
                if (ann != null) {
                    if (!ann.OccursInLocationRange(startLoc, endLoc))
                        return;
                    RunJavascriptOnPage(otJavascriptManager.AddHighlight(ann));
                }
            } else if (notificationName == otAnnotationHighlighter.ANNOTATION_HIGHLIGHTER_RED_COL_WCHAR
                       || notificationName == otAnnotationHighlighter.ANNOTATION_HIGHLIGHTER_GREEN_COL_WCHAR
                       || notificationName == otAnnotationHighlighter.ANNOTATION_HIGHLIGHTER_BLUE_COL_WCHAR
                       || notificationName == otAnnotationHighlighter.ANNOTATION_HIGHLIGHTER_BRUSH_ID_COL_WCHAR
                       || notificationName == otAnnotationHighlighter.ANNOTATION_HIGHLIGHTER_INTENSITY_COL_WCHAR
                       ) {
                
                // Brush changes ignore static mode and the loaded range; they need only a real
                // product with annotations shown.
                if (!showAnnotations || mProductId <= 0)
                    return;
                
                otAnnotationHighlighter ann = notificationData as otAnnotationHighlighter;
                if (ann != null) {
                    
                    // The local read from setting 1233, default false, is inverted before being
                    // passed to LoadBrush.
                    bool splitViewEnabled = melreTorSettings.Instance().GetBoolForId(1233, false);
                    RunJavascriptOnPage(otJavascriptManager.LoadBrush(ann, !splitViewEnabled));
                }
            } else if (notificationName == "ChangedManagedDataObject") {
                
                if (!eligibleForProcessing)
                    return;
                
                // The changed object may be an annotation or a highlighter, and both casts are
                // tried. The annotation path here makes no range check.
                otAnnotation ann = notificationData as otAnnotation;
                if (ann != null) {
                    if (ann.GetAnnotationTypeId() == 16) {
                        RunJavascriptOnPage(otJavascriptManager.AddHighlight(ann));
                    } else if (ann.GetAnnotationTypeId() == 1) {
                        RunJavascriptOnPage(otJavascriptManager.UpdateNoteIcon(ann));
                    }
                }
                otAnnotationHighlighter h = notificationData as otAnnotationHighlighter;
                if (h != null) {
                    bool splitViewEnabled = melreTorSettings.Instance().GetBoolForId(1233, false);
                    RunJavascriptOnPage(otJavascriptManager.LoadBrush(h, !splitViewEnabled));
                }
            } else if (notificationName == "SyncDidFinishOnOtherThread") {
                
                if (!eligibleForProcessing)
                    return;
                
                // The range is captured now and used inside the task, so later changes to the
                // loaded ids do not move its boundaries.
                otDictionary changesDict = notificationData as otDictionary;
                otEPubWordLocation blockStartWord = startLoc;
                otEPubWordLocation blockEndWord = endLoc;

                // The sync work runs on a thread-pool task. It reloads brushes, then collects
                // every annotation-table change into one script. Deletions are removed by id for
                // types 16 and 1. Inserted and updated rows are re-read by id and kept if inside
                // the captured range; AddUniqueObject drops repeats, and all are added in one
                // batch. The combined script is sent in a single call.
                System.Threading.Tasks.Task.Run(delegate {
                    otEPubResource epub = GetEPubResource();
                    if (epub == null)
                        return;
                    
                    bool isBible = epub.IsBible();
                    LoadHighlighters();
                    
                    if (changesDict != null) {
                        otArray<otObject> results = changesDict.GetValueForKey(otAnnotationManager.Instance().GetManagedDataSetName()) as otArray<otObject>;
                        if (results != null && results.Length() > 0) {
                            
                            otMutableString str = otMutableString.CreateMutableString();
                            
                            otMutableArray<otAnnotation> newHighlights = new otMutableArray<otAnnotation>();
                            otMutableArray<otAnnotation> newNotes = new otMutableArray<otAnnotation>();
                            
                            otEPubWordLocation startDocLoc = otEPubWordLocation.CreateWithBlockIdAndWordCount(mProductId, mStartContentBlockId, 0);
                            otEPubWordLocation endDocLoc = otEPubWordLocation.CreateWithBlockIdAndWordCount(mProductId, mEndContentBlockId, 0);
                            startDocLoc.GetVerseLocation();
                            endDocLoc.GetVerseLocation();
                            
                            // go through each item learned about.
                            for(int i = 0; i < results.Length(); i++) {
                                otSyncChangeEvent changeEvent = results.GetAt(i) as otSyncChangeEvent;
                                if (changeEvent != null) {
                                    otSyncRow row = changeEvent.GetSyncRow();
                                    if (row != null && row.GetTableName().Equals(otAnnotation.TableName(), true)) {
                                        long ann_id = row.GetItemUniqueId();
                                        
                                        // The type id is read from the synced row, so deleted rows
                                        // can be removed without loading the annotation.
                                        long annotationTypeId = row.GetColumnNamed("annotation_type_id").GetValueAsInteger();
                                        
                                        int type = changeEvent.GetSyncChangeEventType();
                                        if (type == otGenericSyncClient.SYNC_DELETED_ROW_TYPE) {
                                            
                                            if (annotationTypeId == 16) {
                                                str.Append(otJavascriptManager.RemoveHighlight(ann_id));
                                            } else if (annotationTypeId == 1) {
                                                str.Append(otJavascriptManager.RemoveNote(ann_id));
                                            }
                                        } else if (type == otGenericSyncClient.SYNC_INSERTED_ROW_TYPE || type == otGenericSyncClient.SYNC_UPDATED_ORIG_ROW_TYPE || type == otGenericSyncClient.SYNC_UPDATED_ROW_TYPE) {
                                            
                                            otAnnotation ann = otAnnotationManager.Instance().CreateExistingManagedAnnotationHavingId(ann_id);
                                            if (ann.OccursInLocationRange(blockStartWord, blockEndWord)) {
                                                if (annotationTypeId == 16) {
                                                    newHighlights.AddUniqueObject(ann);
                                                } else if (annotationTypeId == 1) {
                                                    newNotes.AddUniqueObject(ann);
                                                }
                                            }
                                            ann = null;
                                        }
                                    }
                                }
                                
                            }
                            
                            if (newHighlights.Length() > 0)
                                str.Append(otJavascriptManager.AddHighlights(newHighlights));
                            
                            if (newNotes.Length() > 0)
                                str.Append(otJavascriptManager.InsertNotes(newNotes));
                            
                            RunJavascriptOnPage(str.ToOTString());
                            
                            str = null;
                            newNotes = null;
                            newHighlights = null;
                            
                            startDocLoc = null;
                            endDocLoc = null;
                        }
                    }
                    blockStartWord = null;
                    blockEndWord = null;
                });
                
            } else if (notificationName == "SettingsChangeEvent") {
                // Settings changes reload highlighters and the settings stylesheet but not the
                // book's own CSS.
                LoadSettingsCSS();
            }
            
        }

        public virtual otString GetSelectedText(otCopyOptions options)
        {
            otCopyFragment fragment = GetSelectedFragment(options);
            if (fragment == null)
                return null;

            return fragment.GetTextFragment();
        }

        /// <summary>
        /// Uses null copy options, which GetSelectedFragment passes through unchanged.
        /// </summary>
        public virtual otString GetSelectedText()
        {
            return GetSelectedText(null);
        }

        /// <summary>
        /// Builds a copy fragment from the last selection report. Static content gets product id -1
        /// and may lack start and end locations. Document content needs an ePub and both endpoints.
        /// Any missing piece, or no selected text, returns null.
        /// </summary>
        public virtual otCopyFragment GetSelectedFragment (otCopyOptions options)
        {
            otSelectionInfo info = mSelectionInfo;
            otEPubResource epub = GetEPubResource();
            long productId = (epub == null || IsStaticContent()) ? -1 : epub.GetProductId();
            
            if (info == null || (epub == null && !IsStaticContent()))
                return null;
            
            otString str = info.GetSelectedText();
            if (str == null)
                return null;
            
            otDocumentLocation startLoc = info.GetStartLocation();
            otDocumentLocation endLoc = info.GetEndLocation();
            if (!IsStaticContent()) {
                if (startLoc == null || endLoc == null)
                    return null;
            }
            
            return new otCopyFragment(productId, str, startLoc, endLoc, options);
        }

        public virtual otString GetSelectedParsedText()
        {
			// The selection endpoints may be null; the range is built from them as they are and
			// resolved against the current document's product.
			otLocationRange range = new otLocationRange( GetSelectedStartPosition(), GetSelectedEndPosition() );
			otString str = new otParsedFragment( GetDocument().GetProductId(), range).GetLemmaString();
			range = null;
			return str;
        }

        public virtual otDocumentLocation GetSelectedStartPosition()
        {
            otSelectionInfo info = mSelectionInfo;
            if (info == null)
                return null;
            
            return info.GetStartLocation();
        }
        
        public virtual otDocumentLocation GetSelectedEndPosition()
        {
            otSelectionInfo info = mSelectionInfo;
            if (info == null)
                return null;
            
            return info.GetEndLocation();
        }
        
        public virtual otRect GetSelectedClientPosition()
        {
            otSelectionInfo info = mSelectionInfo;
            if (info == null)
                return null;
            
            return info.GetClientPosition();
        }
        
        public virtual otSelectionInfo GetCurrentSelectionInfo()
        {
            return mSelectionInfo;
        }
        
        /// <summary>
        /// Copies the verse at the end of the visible range and steps forward until book or chapter
        /// differs, then moves there as a user action without history. Example: ending on the last
        /// verse of chapter 3 moves to 4:1. If NextLocation fails first (end of the text), found
        /// becomes true, nothing moves and null is returned.
        /// </summary>
        public virtual otVerseLocation ScrollToNextChapter()
        {
            otVerseLocation vc = null;
            otDocument doc = GetDocument();
            if (doc != null && doc.GetMainEPubResource() != null && doc.GetMainEPubResource().HasVerseData()) {
                otVerseLocation cloc = otVerseLocation.CreateFromCopy(GetCurrentLocationRange().GetEndLocation().GetVerseLocation());
				int orig_book = cloc.GetBook();
                int orig_chapter = cloc.GetChapter();
                bool found = false;
                
                while (!found && cloc.IsValid() && cloc.GetBook() == orig_book && cloc.GetChapter() == orig_chapter) {
                    found = !cloc.NextLocation();
                }
            
                if (!found && cloc.IsValid()) {
                    ChangeLocation(cloc, true, false);
                    vc = otVerseLocation.CreateFromCopy(cloc);
                }
				cloc = null;
            }
            return vc;
        }
        
        /// <summary>
        /// Steps back one verse from the start of the visible range, so a view already at a
        /// chapter's first verse targets the previous chapter. It then walks back through that
        /// chapter, recording each verse in vc. Example: starting at 5:1 steps to the last verse of
        /// chapter 4 and walks back to 4:1, which becomes the target.
        /// </summary>
        public virtual otVerseLocation ScrollToPreviousChapter()
        {
            otVerseLocation vc = null;
            otDocument doc = GetDocument();
            if (doc != null && doc.GetMainEPubResource() != null && doc.GetMainEPubResource().HasVerseData()) {
                otVerseLocation cloc = otVerseLocation.CreateFromCopy(GetCurrentLocationRange().GetStartLocation().GetVerseLocation());
                cloc.PrevLocation();
                if (cloc.IsValid()) {
                    int orig_book = cloc.GetBook();
                    int orig_chapter = cloc.GetChapter();

                    vc = otVerseLocation.CreateFromCopy(cloc);
                    bool found = false;
                
                    while (!found && cloc.IsValid() && cloc.GetBook() == orig_book && cloc.GetChapter() == orig_chapter) {
                        vc.SetVerse(cloc.GetBook(), cloc.GetChapter(), cloc.GetVerse());
                        found = !cloc.PrevLocation();
                    }
                
                    // Reaching the book's first verse (found) also ends on the chapter's first verse.
                    if (found || cloc.IsValid()) {
                        ChangeLocation(vc, true, false);
                    }
                }
				cloc = null;
            }
            return vc;
        }
        
        /// <summary>
        /// Same walk as ScrollToNextChapter, but only a book change ends it, so the target is the
        /// first verse of the next book.
        /// </summary>
        public virtual otVerseLocation ScrollToNextBook()
        {
            otVerseLocation vc = null;
            otDocument doc = GetDocument();
            if (doc != null && doc.GetMainEPubResource() != null && doc.GetMainEPubResource().HasVerseData()) {
                otVerseLocation cloc = otVerseLocation.CreateFromCopy(GetCurrentLocationRange().GetEndLocation().GetVerseLocation());
                int orig_book = cloc.GetBook();
                bool found = false;
                
                while (!found && cloc.IsValid() && cloc.GetBook() == orig_book) {
                    found = !cloc.NextLocation();
                }
                
                if (!found && cloc.IsValid()) {
                    ChangeLocation(cloc, true, false);
                    vc = otVerseLocation.CreateFromCopy(cloc);
                }
				cloc = null;
            }
            return vc;
        }
        
        /// <summary>
        /// Steps back one verse, then walks to the first verse of that book, recording it in vc.
        /// The view moves only when the walk left the book at a valid location; reaching the very
        /// first verse (found) does not move it.
        /// </summary>
        public virtual otVerseLocation ScrollToPreviousBook()
        {
            otVerseLocation vc = null;
            otDocument doc = GetDocument();
            if (doc != null && doc.GetMainEPubResource() != null && doc.GetMainEPubResource().HasVerseData()) {
                otVerseLocation cloc = otVerseLocation.CreateFromCopy(GetCurrentLocationRange().GetStartLocation().GetVerseLocation());
                cloc.PrevLocation();
                if (cloc.IsValid()) {
                    int orig_book = cloc.GetBook();
                    
                    vc = otVerseLocation.CreateFromCopy(cloc);
                    bool found = false;
                    
                    while (!found && cloc.IsValid() && cloc.GetBook() == orig_book) {
                        vc.SetVerse(cloc.GetBook(), cloc.GetChapter(), cloc.GetVerse());
                        found = !cloc.PrevLocation();
                    }
                    
                    if (!found && cloc.IsValid()) {
                        ChangeLocation(vc, true, false);
                    }
                }
				cloc = null;
            }
            return vc;
        }
        
        /// <summary>
        /// Snapshot of view state: "bookId" is -1 without a document, and "horizontal" is setting
        /// 145 as 1 or 0, not the current scroll mode.
        /// </summary>
        public virtual IJsonValue ToJsonValue()
        {
            IJsonObject obj = otJsonUtility.CreateObject();
            obj.AddInt64("windowId", mWindowId);
            obj.AddInt("windowType", mWindowType);
            otDocument doc = GetDocument();
            obj.AddInt64("bookId", (doc == null ? -1 : doc.GetProductId()));
            obj.AddInt("horizontal", (core.melreTor.readerSettings.melreTorSettings.Instance().GetBoolForId(145) ? 1 : 0));
            obj.AddBoolean("staticContent", mStaticContent);
            return obj;
        }

        public virtual otArray<otString> GetNotificationsWhichUpdateData()
        {
            // The base view names no data-refresh notifications.
            return null;
        }

        public virtual otString GetNameForContentTab()
        {
            otDocument doc = GetDocument();
            if (doc != null) {
                return doc.GetTitle();
            }
            
            // Without a document the tab name falls back to "window_" followed by the window id.
            return otString.StringWithFormat("window_%lli", mWindowId);
        }

        public virtual int GetContentFlags()
        {
            otDocument doc = GetDocument();
            return otWorkspaceContextManager.Instance().GetContentFlagsForDocument(doc);
        }

        /// <summary>
        /// Serializes the pane for a workspace tab, for example
        /// "Class:SomeView|WindowId:7|WindowType:2|ProdId:123|BlockHash:…|WordIndex:85". ProdId is
        /// written only for a real product. The block fields appear only when the current start is
        /// a word location. A block with hash "0" or no words is swapped for the closest block with
        /// a valid hash and count. WordIndex holds that block's word count.
        /// </summary>
        public virtual otString GetDataStringForContentTab()
        {
            
            otMutableString str = otMutableString.CreateMutableStringWithFormat("Class:%1$@", this.GetType().Name);
            str.AppendFormat("|%1$@:%2$lld", WS_DATA_WINDOW_ID, mWindowId);
            str.AppendFormat("|%1$@:%2$d", WS_DATA_WINDOW_TYPE, mWindowType);
            
            if (mProductId > 0) {
                str.AppendFormat("|%1$@:%2$lld", WS_DATA_PROD_ID, mProductId);
            }
            
            otDocumentLocation loc = null;
            otLocationRange range = GetCurrentLocationRange();
            if (range != null) {
                loc = otDocumentLocation.CreateFromCopy(range.GetStartLocation());
            }
            
            otEPubWordLocation wordLoc = null;
            if (loc != null) {
                wordLoc = loc as otEPubWordLocation;
            }
            
            if (wordLoc != null) {
                otEPubBlockElement block = wordLoc.GetEnclosingBlock();
                if (block != null) {
                    if (block.GetWordHash().Equals("0", true) || block.GetNumWordsInBlock() == 0) {
                        block = GetEPubResource().GetBlockIndex().GetClosestBlockElementWithValidWordHashAndCount(block);
                    }
                }
                if (block != null) {
                    str.AppendFormat("|%1$@:%2$@", WS_DATA_BLOCK_HASH, block.GetWordHash().ToPlatformString());
                    str.AppendFormat("|%1$@:%2$lld", WS_DATA_WORD_INDEX, block.GetNumWordsInBlock());
                }
            }
            
            loc = null;
            
            return str.ToOTString();
        }
        
        /// <summary>
        /// Restores a pane from GetDataStringForContentTab output; the Class key is not read.
        /// Window id and type are set when present. A location change is made only when product id,
        /// block hash and word index are all present, with WordIndex used as the word count within
        /// the hashed block.
        /// </summary>
        public virtual void InitFromDataString(otString dataString)
        {
            
            otDictionary dict = new otDictionary();
            dict.AddKeyValuePairsFromDelimitedString(dataString, null, null);
            
            otInt64 wid = dict.GetValueForKey(WS_DATA_WINDOW_ID) as otInt64;
            otInt64 wtype = dict.GetValueForKey(WS_DATA_WINDOW_TYPE) as otInt64;
            otInt64 pid = dict.GetValueForKey(WS_DATA_PROD_ID) as otInt64;
            IString blockHash = dict.GetValueForKey(WS_DATA_BLOCK_HASH) as IString;
            otInt64 wordOffset = dict.GetValueForKey(WS_DATA_WORD_INDEX) as otInt64;
            
            if (wid != null)
                mWindowId = wid.GetValue();
            
            if (wtype != null)
                mWindowType = (int)wtype.GetValue();
            
            if (pid != null && blockHash != null && wordOffset != null) {
                otEPubWordLocation loc = otEPubWordLocation.CreateWithBlockHashAndWordCount(pid.GetValue(), blockHash.ToOTString(), wordOffset.GetValue());
                this.ChangeLocation(loc);
                loc = null;
            }
            
        }

        /// <summary>
        /// Syncs this pane to a verse range from another view. The current spine id comes from the
        /// visible start's block, with "main" as the default. If start is valid in that spine it is
        /// used; otherwise the first valid verse in the ordered start..end locations, read from the
        /// source product's verse data from index 1, is chosen. The verse is mapped to a word
        /// location in that spine and loaded without focus or history.
        /// </summary>
        public virtual void LocationChanged(otVerseLocation start, otVerseLocation end)
        {
            otEPubResource epub = GetEPubResource();
            if (start != null && epub != null && epub.HasVerseData()) {
                
                otVerseLocation destLoc = null;
                
                otDocumentLocation currLoc = GetCurrentStartLocation();
                otEPubWordLocation ewLoc = (currLoc == null ? null : currLoc.GetWordLocation());
                otEPubBlockElement block = (ewLoc == null ? null : ewLoc.GetEnclosingBlock());
                otString currSpineId = (block == null ? null : block.GetSpineId());
                
                if (currSpineId == null) {
                    currSpineId = otString.StringWithWChars("main");
                }
                
                otEPubBibleInfo data = epub.GetVerseData();
                if (data != null) {
                    
                    if (data.IsValid(start.GetBook(), start.GetChapter(), start.GetVerse(), currSpineId)) {
                        
                        destLoc = start;
                        
                    } else {
                        
                        otEPubResource ept = otLibrary.Instance().GetMainEPubFromProductId(start.GetProductId());
                        
                        if (ept != null) {
                            otArray<otVerseLocation> range = ept.GetVerseData().GetOrderedLocationsInRange(start, end);
                            if (range != null && range.Length() > 0) {
                                
                                for (int i = 1; i < range.Length(); i++) {
                                    otVerseLocation loc = range.GetAt(i);
                                    if (data.IsValid(loc.GetBook(), loc.GetChapter(), loc.GetVerse(), currSpineId)) {
                                        destLoc = loc;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    
                    if (destLoc != null) {
                        // The chosen verse is rebuilt with this pane's product id so the lookup
                        // and the move target the open book.
                        otVerseLocation newVerse = new otVerseLocation(mProductId, destLoc.GetBook(), destLoc.GetChapter(), destLoc.GetVerse(), destLoc.GetVersisficationScheme());
                        
                        // translate destination verse to an interlinear location
                        otEPubWordLocation dataLoc = data.GetWordLocationAtVerse(newVerse, currSpineId);
                        
                        // HACK: restores the verse / versification information
                        dataLoc.SetVerseLocation(newVerse);
                        
                        // perform a sync to target
                        ChangeLocation(dataLoc, false, false);

                        newVerse = null;
                    }
                }
            }
        }

        #endregion
    }
}
