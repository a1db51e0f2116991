/*
 * Schedules document downloads: each DocumentDefinition becomes an otDocumentDownloadTask that
 * either starts at once on an otTaskRunner or waits in a pending queue until a running download
 * finishes. Definition-fetch tasks run through a separate parallel controller. When a fetch
 * finishes, its definitions are pushed into the library and fed back into
 * StartDownloadOfDocuments. mQueueLock guards the active dictionary, the pending queue and the
 * fetch list. HandleTaskFinished is where a finished download frees its slot, promotes the head of
 * the queue and posts the finished notifications.
 */
using core.talleVia.application;
using core.talleVia.device;
using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.network;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using core.sybeTor.library;
using core.sybeTor.library.store;
using core.sybeTor.library.util;

namespace core.talleVia.network
{
    /// <summary>
    /// Implements ITaskFinishedHandler because it passes itself to task runners and to the fetch
    /// controller, and both kinds of finished task come back through HandleTaskFinished.
    /// </summary>
    internal class otDocumentDownloadManager : otObject,ITaskFinishedHandler
    {
        //queue lock
        protected otThreadMutex mQueueLock;

        //multidownload
        protected int mActiveDownloadLimit;
        /// <summary>
        /// Maps each running otDocumentDownloadTask (key) to the otTaskRunner executing it (value),
        /// so the key count is the number of active downloads.
        /// </summary>
        protected otDictionary mActiveDownloads;
        /// <summary>
        /// Tasks waiting for a free slot. User-initiated requests are prepended so they run next,
        /// and others are appended.
        /// </summary>
        protected otMutableArray<otDocumentDownloadTask> mPendingDownloads;

        //misc
        protected otMutableArray<otFetchDocumentDefinitionTask> mDefinitionFetches; //holds otFetchDocumentDefinitionTasks
        protected otParallelTaskController mFetchesController; //queuing controller for running documentDefinitionDownload tasks

        public otDocumentDownloadManager() : base()
        {
            mQueueLock = new otThreadMutex();

            mActiveDownloadLimit = otApplication.Instance().GetParallelDownloadLimit();
            mActiveDownloads = new otDictionary();

            mPendingDownloads = new otMutableArray<otDocumentDownloadTask>();
            mDefinitionFetches = new otMutableArray<otFetchDocumentDefinitionTask>();

            mFetchesController = new otParallelTaskController();
            // Up to ten definition fetches run at once, independently of the document download
            // limit. Registering this manager as external handler is what brings finished fetches
            // into HandleTaskFinished.
            mFetchesController.SetMaxConcurrent(10);
            mFetchesController.SetExternalHandler(this);
        }

        protected virtual bool _isFetchingDefinition(long productId)
        {
            bool found = false;
            lock (mQueueLock)
            {
                // The loop body is empty. The update clause records whether entry i matches and
                // then advances i, and the condition stops as soon as found is true. For example,
                // a match at index 0 sets found and i=1, and the loop then exits.
                for (int i = 0; !found && i < mDefinitionFetches.Length(); found = mDefinitionFetches.GetAt(i).GetDownloadID() == productId, i++)
                {				
                }
            }
            return found;
        }

        protected virtual bool _isDownloadPending(long productId)
        {
            bool found = false;
            lock (mQueueLock)
            {
                // Same empty-body scan as above, comparing the product IDs of queued download
                // tasks.
                for (int i = 0; !found && i < (mPendingDownloads.Length()); found = mPendingDownloads.GetAt(i).GetProductID() == productId, i++)
                {				
                }
            }
            return found;
        }

        protected virtual bool _isDownloadActive(long productId)
        {
            bool found = false;
            lock (mQueueLock)
            {
                // The keys are the running tasks; the as-cast with its null check skips any key
                // that is not a download task.
                otArray<otObject> activeTasks = mActiveDownloads.GetKeys();
                for (int i = 0; !found && i < activeTasks.Length(); i++)
                {
                    otDocumentDownloadTask task = activeTasks.GetAt(i) as otDocumentDownloadTask;
                    if (task != null)
                    {
                        found = task.GetProductID() == productId;
                    }
                }
            }
            return found;
        }
		
        /// <summary>
        /// Unlike GetDownloadingDocumentsCount, this also counts definition fetches: 2 active, 3
        /// pending and 1 fetch give 6.
        /// </summary>
        public virtual int GetWorkingCount()
        {
            return mActiveDownloads.GetNumberOfKeys() + mPendingDownloads.Length() + mDefinitionFetches.Length();
        }

        /// <summary>
        /// Builds a snapshot under the lock: definitions of running tasks come first, in key order,
        /// then queued ones in queue order. Definition fetches are not included.
        /// </summary>
        public virtual otArray<DocumentDefinition> GetDownloadingDocuments()
        {
            otMutableArray<DocumentDefinition> documentDefinitions = new otMutableArray<DocumentDefinition>();
            lock (mQueueLock)
            {
                otArray<otObject> activeTasks = mActiveDownloads.GetKeys();
                for (int i = 0; i < activeTasks.Length(); i++)
                {
                    otDocumentDownloadTask task = activeTasks.GetAt(i) as otDocumentDownloadTask;
                    if (task != null)
                    {
                        documentDefinitions.Append(task.GetDocumentDefinition());
                    }
                }
                for (int i = 0; i < mPendingDownloads.Length(); i++)
                {
                    otDocumentDownloadTask task = mPendingDownloads.GetAt(i);
                    documentDefinitions.Append(task.GetDocumentDefinition());
                }
            }
            return documentDefinitions;
        }

        /// <summary>
        /// Running downloads are searched before the queue, and both loops stop at the first task
        /// whose product ID matches. Null means the product is neither running nor queued; a
        /// definition fetch in progress is not seen here.
        /// </summary>
        public virtual DocumentDefinition GetDownloadingDocument(long productId)
        {
            DocumentDefinition definition = null;
            lock (mQueueLock)
            {
                otArray<otObject> activeTasks = mActiveDownloads.GetKeys ();
                for (int i = 0; i < activeTasks.Length () && definition == null; i++)
                {
                    otDocumentDownloadTask task = activeTasks.GetAt (i) as otDocumentDownloadTask;
                    if (task != null && task.GetProductID () == productId)
                    {
                        definition = task.GetDocumentDefinition ();
                    }
                }
                for (int i = 0; i < mPendingDownloads.Length () && definition == null; i++)
                {
                    otDocumentDownloadTask task = mPendingDownloads.GetAt (i);
                    if (task.GetProductID () == productId)
                    {
                        definition = task.GetDocumentDefinition ();
                    }
                }
            }
            return definition;
        }

        public virtual int GetDownloadingDocumentsCount() //active + pending. fetches don't count for this call.
        {
            int result = 0;
            lock (mQueueLock)
            {
                result = mActiveDownloads.GetNumberOfKeys() + mPendingDownloads.Length();
            }
            return result;
        }

        public virtual int GetPendingDocDefCount()
        {
            int result = 0;
            lock (mQueueLock)
            {
                result = mDefinitionFetches.Length();
            }
            return result;
        }

        /// <summary>
        /// Counts files across running and queued definitions whose status isn't
        /// FILE_DEF_DOWNLOAD_NONE, on a snapshot taken under the lock. A definition with null files
        /// adds nothing, and two queued documents with 3 and 2 such files give 5.
        /// </summary>
        public virtual int GetTotalFilesInDownloadQueue()
        {
            otArray<DocumentDefinition> docDefs = GetDownloadingDocuments(); //we don't want to count doc defs
            int count = docDefs.Length();
            int totalFiles = 0;
            for (int i = 0; i < count; i++)
            {
                otArray<FileDefinition> files = docDefs.GetAt(i).GetFiles();
                if (files != null)
                {
                    int fileCount = files.Length();
                    for (int j = 0; j < fileCount; j++)
                    {
                        if (files.GetAt(j).GetDownloadStatus() != FileDefinition.FILE_DEF_DOWNLOAD_NONE)
                            totalFiles++;
                    }
                }
            }
            return totalFiles;
        }

        //queues an async fetch for a doc def url
        protected virtual void _queueFetch(otFetchDocumentDefinitionTask fetchTask)
        {
            // ContainsObject detects a repeat of the same task, which is logged and dropped.
            // Otherwise the task is handed to the fetch controller and tracked in the fetch list
            // until HandleTaskFinished removes it.
            lock (mQueueLock)
            {
                if (!mDefinitionFetches.ContainsObject(fetchTask))
                {
                    mFetchesController.AddTask(fetchTask);
                    mDefinitionFetches.Append(fetchTask);
                    otNotificationCenter.Instance().PostNotificationDelayed (this, "DocumentDefinitionDownloadStarted", otInt64.Int64WithValue(fetchTask.GetDownloadID()));
                } else
                {
                    otLogger.Instance().LogWarning("Skipping duplicate doc def fetch for %lli".PrintF(fetchTask.GetDownloadID()));
                }
            }
        }

        //starts an async fetch for  a doc def url or a document download operation
        //returns true if started, false otherwise
        protected virtual bool _startDownload(otDocumentDownloadTask task)
        {
            // Returns false when a positive limit is already reached, leaving the queuing to the
            // caller; a limit of zero or less never refuses. Both callers in this class call it
            // inside their locked blocks, which keeps the limit check and the insert together.
            if (mActiveDownloadLimit > 0 && mActiveDownloads.GetNumberOfKeys() >= mActiveDownloadLimit)
                return false;
            otTaskRunner runner = otTaskRunner.StartNew(task, true, false, this);
            // Storing the runner against its task is what later lets CancelDocumentDownload cancel
            // it and lets HandleTaskFinished free the slot.
            mActiveDownloads.SetValueForKey(task, runner);
            otNotificationCenter.Instance().PostNotificationDelayed (this, "DocumentDownloadStarted", otInt64.Int64WithValue (task.GetDocumentDefinition().GetProductId()));
            return true;
        }

        //public wrapper for starting a single download. queues if in progress download at limit
        //moves to front of queue if user initated
        public virtual void StartDownload(DocumentDefinition document, bool checkForUpdates, bool isUserInitiated)
        {
            if (document == null)
                return;
            // Wraps the single document in an array so both entry points share one path; a null
            // document is ignored.
            otArray<DocumentDefinition> documentsArray = otArray<DocumentDefinition>.CreateArrayFromObject(document);
            StartDownloadOfDocuments(documentsArray, checkForUpdates, isUserInitiated);
            documentsArray = null;
        }

        //public wrapper for starting downloads. queues if in progress download at limit
        //moves to front of queue if user initated
        public virtual void StartDownloadOfDocuments(otArray<DocumentDefinition> documents, bool checkForUpdates, bool isUserInitiated)
        {
            if (documents == null || documents.Length() == 0)
            {
                return;
            }

            // Each document is handled on its own, so a DRM block or an existing task for one
            // document doesn't stop the rest.
            int count = documents.Length();
            for (int i = 0; i < count; i++)
            {
                DocumentDefinition document = documents.GetAt (i);
                // A DRM document with missing rights, or with an expired authorization and no
                // temporary time left, is marked as needing credentials and never queued; the app
                // shows its DRM screen for it.
                if (document.HasDRM ())
                {
                    //If no credentials say that we need credentials
                    if (document.GetStatus () == (int)DocumentDefinition.DocumentDefinitionStatus.eMissingRights
                        || (document.GetStatus () == (int)DocumentDefinition.DocumentDefinitionStatus.eMissingOrExpiredAuthorization && !document.HasTimeOnTemporaryAuthorization ()))
                    {
                        //Change the status to show that we need credentials
                        document.SetFileDownloadStatus (FileDefinition.FILE_DEF_DOWNLOAD_CANCELED);
                        otNotificationCenter.Instance().PostNotificationDelayed (this, "DRMBlockedDownload", document);
                        continue;
                    }
                }

                // The lock is taken per document. The duplicate checks and the enqueue of one
                // document happen together, but other threads can act between documents.
                lock (mQueueLock)
                {
                    bool found = false;
                    otArray<otObject> activeTasks = mActiveDownloads.GetKeys();
                    // A document already running, matched by product ID, is left alone, and
                    // checkForUpdates and isUserInitiated have no effect on it.
                    for (int j = 0; !found && j < activeTasks.Length(); j++)
                    {
                        otDocumentDownloadTask task = activeTasks.GetAt(j) as otDocumentDownloadTask;
                        if (task != null)
                        {
                            found = (task.GetProductID() == document.GetProductId());
                        }
                    }
                    if (!found)
                    {
                        //search pending tasks list
                        bool searchPending = false;
                        // A queued match is reordered only for a user-initiated request: it is
                        // removed from position j, prepended and flagged user-initiated so it runs
                        // next. A background request leaves it where it is.
                        for (int j = 0; !searchPending && j < mPendingDownloads.Length(); j++)
                        {
                            otDocumentDownloadTask task = mPendingDownloads.GetAt(j);
                            if (task.GetProductID() == document.GetProductId())
                            {
                                searchPending = true;
                                if (isUserInitiated)
                                {
                                    mPendingDownloads.RemoveAt(j);
                                    mPendingDownloads.Prepend(task);
                                    task.SetUserInitiated(true);
                                }
                                break;
                            }
                        }
                        if (!searchPending)
                        {
                            // Files are prepared only when a new task is created, so repeating a
                            // request for a queued document doesn't prepare them again.
                            document.PrepareFilesForDownload(checkForUpdates);
                            otDocumentDownloadTask queueDocDef = new otDocumentDownloadTask(document, isUserInitiated);
                            // If no slot is free the task waits: user-initiated tasks go to the
                            // front of the queue and others to the back. For example, with a limit
                            // of 2 and two downloads running, a background request joins the tail,
                            // and a later user request for another document becomes the new head.
                            if (!_startDownload(queueDocDef))
                            {
                                if (isUserInitiated)
                                    mPendingDownloads.Prepend(queueDocDef);
                                else
                                    mPendingDownloads.Append(queueDocDef);
                                otNotificationCenter.Instance().PostNotification(this, "DocumentDownloadQueued", otInt64.Int64WithValue(document.GetProductId()));
                            }
                            queueDocDef = null;
                        }
                    }
                }
            }
            // Posted once per non-empty call, after all documents, even if every document was
            // skipped by DRM or was already running or queued.
            otNotificationCenter.Instance().PostNotificationDelayed(this,"DownloadFilesCountChanged", null);
        }

        //removes pending download from list and impinges cancel bit for downloading files.
        public virtual void CancelDocumentDownload(DocumentDefinition document)
        {
            // Matching is by DocumentDefinition reference, not product ID, so a different
            // definition object for the same product is not cancelled.
            lock (mQueueLock)
            {
                otArray<otObject> activeTasks = mActiveDownloads.GetKeys();
                for (int i = 0; i < activeTasks.Length(); i++)
                {
                    otDocumentDownloadTask task = activeTasks.GetAt(i) as otDocumentDownloadTask;
                    if (task != null && document == task.GetDocumentDefinition())
                    {
                        (mActiveDownloads.GetValueForKey(task) as otTaskRunner).RequestCancel();
                        mActiveDownloads.RemoveValueForKey(task);
                    }
                }
                // Walks the queue backwards so that RemoveAt doesn't shift unvisited entries and
                // skip a match.
                for (int i = mPendingDownloads.Length() - 1; i >= 0; i--)
                {
                    otDocumentDownloadTask task = mPendingDownloads.GetAt(i);
                    if (task != null && document == task.GetDocumentDefinition())
                    {
                        mPendingDownloads.RemoveAt(i);
                    }
                }
            }
            // Posted even when no running or queued task matched.
            otNotificationCenter.Instance().PostNotification(this, "DocumentDownloadCancelled", otInt64.Int64WithValue(document.GetProductId()));
        }

        /// <summary>
        /// Handles two kinds of completion. Definition fetches feed their definitions back into
        /// StartDownloadOfDocuments. Document downloads free a slot, promote the next queued task
        /// and post the finished notifications.
        /// </summary>
        public virtual void HandleTaskFinished(ITask task, int result)
        {
            otFetchDocumentDefinitionTask fetchTask = task as otFetchDocumentDefinitionTask;
            if (fetchTask != null)
            {
                //fetch tasks complete...start documentDownloadTasks for each docdef
                bool posted = false;
                lock (mQueueLock)
                {
                    // Removed from the fetch list under the lock before its documents are queued
                    // below.
                    mDefinitionFetches.Remove(fetchTask);
                }
                otDictionary dictionary = fetchTask.GetDocumentDefinitionDictionary();
                otMutableArray<DocumentDefinition> documents = dictionary.GetValues().CopyToMutableArray<DocumentDefinition>();
                if (documents != null)
                {
                    if (documents.Length() == 0)
                    {
                        otLogger.Instance().LogWarning("File download: fetch document definition task handled with no documents (%1$@ %2$lld)".PrintF(fetchTask.GetIdType().ToPlatformString(), fetchTask.GetDownloadID()), "FILE DOWNLOADS");
                    }
                    int count = documents.Length();
                    for (int i = 0; i < count; i++)
                    {
                        DocumentDefinition document = documents.GetAt(i);
                        // Only library documents with a positive product ID are pushed into the
                        // document database and unhidden. posted records whether at least one was;
                        // if none was, DocumentDefinitionDownloadFailed is sent below. The other
                        // definitions are still passed to StartDownloadOfDocuments.
                        if (document != null && document.GetProductId() > 0 && document.IsLibraryDocument())
                        {
                            posted = true;
                            document.PushDocumentDefinitionInfoIntoDocumentDatabase(true);

                            otDocument docObject = otLibrary.Instance().GetDocumentFromProductId(document.GetProductId());
                            if(docObject != null)
                            {
                                docObject.Unhide();
                            }
                        }
                    }
                    // The definition stored under the "Manifest" key is moved to the end of the
                    // list so it is queued after all the others.
                    DocumentDefinition manifest = dictionary.GetValueForKey("Manifest") as DocumentDefinition;
                    if (manifest != null)
                    {
                        documents.Remove(manifest);
                        documents.Append(manifest);
                        manifest = null;
                    }
                }
                else
                {
                    otLogger.Instance().LogWarning("File download: fetch document definition task handled with null documents list (%1$@ %2$lld)".PrintF(fetchTask.GetIdType().ToPlatformString(), fetchTask.GetDownloadID()), "FILE DOWNLOADS");
                }
                if (!posted)
                {
                    otNotificationCenter.Instance().PostNotification (this, "DocumentDefinitionDownloadFailed", otInt64.Int64WithValue (fetchTask.GetDownloadID()));
                }
                // Called even when documents is null or empty, in which case
                // StartDownloadOfDocuments returns at once. The fetch's own flags decide whether
                // updates are checked and whether the documents go to the front of the queue.
                StartDownloadOfDocuments(documents, fetchTask.CheckForUpdates(), fetchTask.ShouldMoveToFrontOfQueue());
                documents = null;
                return;
            }

            //downloading is finished. Delete the otDocumentDownloadTask
            otDocumentDownloadTask downloadTask = task as otDocumentDownloadTask;
            if (downloadTask != null)
            {
                bool updateStatDate = false;
                long productId = downloadTask.GetProductID();

                // Remove the task from the update queue so we don't infinitely download it if there's an error.
                otLibrary.Instance().RemoveDocumentFromUpdateList(productId);

                lock (mQueueLock)
                {
                    // Removing the finished task frees one slot, so one queued task is promoted;
                    // it leaves the queue only if _startDownload accepted it.
                    mActiveDownloads.RemoveValueForKey(downloadTask);
                    if (mPendingDownloads.Length() > 0)
                    {
                        otDocumentDownloadTask pendingTask = mPendingDownloads.GetAt(0); //new start job
                        if (_startDownload(pendingTask))
                            mPendingDownloads.RemoveAt(0);
                    }
                    else
                    {
                        // When the queue and the fetch list are both empty, store update data is
                        // refreshed once, outside the lock, even if other downloads are still
                        // running.
                        if (mDefinitionFetches.Length() == 0)
                            updateStatDate = true;
                    }
                }

                if (updateStatDate)
                {
                    otStore.Instance().CheckUpdateDataForProducts(null, true, null);
                }
                DocumentDefinition definition = downloadTask.GetDocumentDefinition();
                long docId = definition.GetProductId();
                // Reading-plan templates may have no product ID, so the finished notification
                // carries the template ID instead: product ID 0 with template ID 42 posts 42.
                if (docId == 0 && definition.IsReadingPlanTemplate())
                {
                    docId = definition.GetReadingTemplateId();
                }
                otNotificationCenter.Instance ().PostNotificationDelayed (this, "DocumentDownloadFinished", otInt64.Int64WithValue (docId));
                otNotificationCenter.Instance().PostNotificationDelayed(this, "DownloadFilesCountChanged", null);
            }
        }
    };
};
