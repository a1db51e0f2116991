using System.Collections.Generic;
using System.Linq;
using core.pelmeTia;
using core.talleVia.application;
using core.talleVia.network;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using core.sybeTor.library.util;

namespace core.sybeTor.library.store
{
    // PURPOSE:
    //  - Given product ids, we want to start the process
    //    of pulling down documents.
    //  - This class works off the assumption that the
    //    bulk of the work of importing a pub is installing
    //    the pub
    //  - As a result, this class is almost just wrapper that
    //    delegates to otInstallDocumentTask for most of the
    //    actual work.
    //  - This class MUST remain platform independent and
    //    never assume anything about the device/platform that
    //    will receive the download.
    //
    // NOTES:
    //  - Static because we couldn't see any utility in having multiple instances
    internal class otProductDownloadManager : otDocumentDownloadManager, IProductDownloadManager
    {
        private static otProductDownloadManager mInstance = null;

        // PURPOSE:
        //  - Event reporting strings
        internal static string DOWNLOAD_FILE_COUNT_CHANGE_FETCH_TASK_START = "fetch_task_start";
        internal static string DOWNLOAD_FILE_COUNT_CHANGE_DOCUMENT_ADDITION = "document_addition";
        internal static string DOWNLOAD_FILE_COUNT_CHANGE_DOCUMENT_REMOVAL = "document_removal";

        // PURPOSE:
        //  - Enumerated document state
        internal static int DOCUMENT_STATE_NOT_DOWNLOADED = 1;
        internal static int DOCUMENT_STATE_DOWNLOAD_DOC_DEF_PENDING = 2;
        internal static int DOCUMENT_STATE_UPDATE_DOC_DEF_PENDING = 3;
        internal static int DOCUMENT_STATE_DOWNLOAD_DOC_DEF_DOWNLOADING = 4;
        internal static int DOCUMENT_STATE_UPDATE_DOC_DEF_DOWNLOADING = 5;
        internal static int DOCUMENT_STATE_UPDATE_IN_PROGRESS = 6;
        internal static int DOCUMENT_STATE_DOWNLOAD_IN_PROGRESS = 7;
        internal static int DOCUMENT_STATE_DOWNLOADED = 8;
        internal static int DOCUMENT_STATE_UPDATE_AVAILABLE = 9;
        internal static int DOCUMENT_STATE_DOWNLOAD_QUEUED = 10;
        internal static int DOCUMENT_STATE_UPDATE_QUEUED = 11;
        internal static int DOCUMENT_STATE_UNZIP_PROCESSING = 12;

        // PURPOSE:
        //  - Access to the list of installTasks. We must keep
        //    track of installTasks separately from all the
        //    other tasks because that is not how Foundation
        //    does the queue - it only has one queue.
        protected otMutableArray<otInstallDocumentTask> mInstallTasks;

        IList<IDocumentDefinition> IProductDownloadManager.GetDocumentsInDownloadQueue()
        {
            // Returns a copy, so changes made by the caller do not affect the download queue.
            return this.GetDownloadingDocuments().ToList<IDocumentDefinition>();
        }

        public bool TryGetDownloadingDocument(long productId, out IDocumentDefinition docDef)
        {
            docDef = null;
            lock (this.mQueueLock)
            {
                var docs = GetDownloadingDocuments();
                // The loop stops at the first match, so if a product id appears more than once the
                // earliest entry is returned.
                for (int i = 0, count = docs.Length(); docDef == null && i < count; i++)
                {
                    var doc = docs.GetAt(i);
                    if (doc != null && doc.GetProductId() == productId)
                    {
                        docDef = doc;
                    }
                }
            }
            return docDef != null;
        }

        void IProductDownloadManager.StartDownloadOfDocumentFromProductIds(
            IEnumerable<long> productIds, bool checkForUpdates, bool shouldMoveToFrontOfQueue)
        {
            // Converts the ids to the boxed array form; here the move-to-front flag is passed on
            // as isUserInitiated.
            otArray<otInt64> productIds2 = productIds.Select(x => new otInt64(x)).ToOTArray();
            this.StartDownloadOfDocumentsFromProductIds(productIds2, checkForUpdates, shouldMoveToFrontOfQueue);
        }

        private void convHelper()
        {
        }

        // The Constructor
        // -------------------------------------------------------------
        public otProductDownloadManager()
            : base()
        {
            this.mInstallTasks = new otMutableArray<otInstallDocumentTask>();
        }


        public static otProductDownloadManager Instance()
        {
            // Lazy creation without a lock; two threads calling at the same time for the first
            // time could each build an instance.
            if (mInstance == null)
            {
                mInstance = new otProductDownloadManager();
            }
            return mInstance;
        }
        
        protected virtual bool _isInstalling(long productId)
        {
            var isInstalling = false;
            lock (this.mQueueLock)
            {
                // The loop body is empty; the third clause sets isInstalling from entry i and then
                // moves on, and the loop condition stops it once a match is found.
                for (int i = 0; !isInstalling && i < this.mInstallTasks.Length(); isInstalling = this.mInstallTasks.GetAt(i).GetProductID() == productId, i++) ;
            }
            return isInstalling;
        }

        // PURPOSE:
        //  - Main entry point for client to request docs be added for download (for this device)
        // NOTES:
        //  - Will ignore product IDs that are either null or invalid
        // PERF:
        //  - This is probably not very fast, because when we have larger numbers of these
        //    it will access the db for  each of them.  However, it isn't a major concern
        //    because this won't be called very often, and from a background thread.
        public virtual void StartDownloadOfDocumentsFromProductIds(otArray<otInt64> productIds, bool checkForUpdates = false, bool isUserInitiated = false)
        {
            if (productIds == null || productIds.Length() == 0)
            {
                return;
            }
            for (int i = 0, count = productIds.Length(); i < count; i++)
            {
                otInt64 prod = productIds.GetAt(i);
                long tempProductId = 0;
                if (prod != null)
                {
                    tempProductId = prod.GetValue();
                }
                // Null entries and ids that are zero or negative are skipped without error.
                if (tempProductId > 0)
                {
                    var docFetchTask = new otFetchDocumentDefinitionTask(tempProductId, checkForUpdates, DocumentDefinition.STORE_PRODUCT_ID_TYPE, isUserInitiated);
                    this._queueFetch(docFetchTask);
                    docFetchTask = null;
                }
            }
        }


        public override void HandleTaskFinished(ITask task, int result)
        {
            // The base class is called first so the download queue state is updated before an
            // install is started.
            base.HandleTaskFinished(task, result);

            // A download leads to an install only when it succeeded; the install task is added to
            // the list under the queue lock, so state queries see it.
            if (task is otDocumentDownloadTask downloadTask && result == otTaskRunner.TASK_STATE_NOT_RUNNING_SUCCESS) {
                var docDef = downloadTask.GetDocumentDefinition();

                lock (this.mQueueLock) {
                    var theInstallTask = new otInstallDocumentTask(docDef);
                    otTaskRunner.StartNew(theInstallTask, true, false, this); // this = task listener  - otProductDownloadManager.HandleTaskFinished() is the target function.
                    this.mInstallTasks.Append(theInstallTask);
                    theInstallTask = null;
                }

                if (docDef.GetProductId() > 0) {
                    // Posted only for positive product ids, and posted delayed rather than sent
                    // right away.
                    otNotificationCenter.Instance().PostNotificationDelayed(this, "ProductDownloadFinished", docDef);
                }
            }

            if (task is otInstallDocumentTask installTask) {
                lock (this.mQueueLock) {
                    // Finished installs are taken out of the list whatever their result, so they
                    // stop reporting as unzip processing.
                    this.mInstallTasks.Remove(installTask);
                }
            }
        }



        // PURPOSE:
        //  - This method checks each of the items in the queue to see which type of state it is in.
        // NOTES:
        //  - enums are replicated from the Java code - make sure in sync if changing
        //  - similar concept to _getDocumentStateForProductId.  Gives a grand-unified value
        //    based on all the relevant state. in this case passed as a productId
        public virtual int DownloadStateForDocumentWithProductId(long productId)
        {
            var doc = otLibrary.Instance().GetDocumentFromProductId(productId);
            // A product not in the library always reports not downloaded, whatever the queue
            // holds.
            if (doc == null) { return otProductDownloadManager.DOCUMENT_STATE_NOT_DOWNLOADED; }

            var alreadyDownloaded = doc.IsDownloaded();
            var updateAvailable = doc.HasUpdateAvailable();
            // This is always false, so the two pending states below that depend on it are never
            // returned.
            var updatePossible = false;
            bool fetching, queued, active, isInstalling = _isInstalling(productId);

            // All queue flags are read under one lock so they describe the same moment.
            lock (this.mQueueLock) {
                fetching = _isFetchingDefinition(productId);
                queued = _isDownloadPending(productId);
                active = _isDownloadActive(productId);
                isInstalling = _isInstalling(productId);
            }

            // Precedence occurs top to bottom - if in a cell more than one
            // condition applies, we want the earlier one
            // to win.

            if (
            alreadyDownloaded == false && queued == true && active == false
            ) { return otProductDownloadManager.DOCUMENT_STATE_DOWNLOAD_QUEUED; }
            // These checks run in order and the first match wins. For example, a downloaded
            // document that is active reports update in progress, even if an install is also
            // running.
            if (
            alreadyDownloaded == true && queued == true && active == false
            ) { return otProductDownloadManager.DOCUMENT_STATE_UPDATE_QUEUED; }

            if (
            alreadyDownloaded == false && updatePossible == true && queued == false && active == false
            ) { return otProductDownloadManager.DOCUMENT_STATE_DOWNLOAD_DOC_DEF_PENDING; }
            if (
            alreadyDownloaded == false && fetching == true && queued == false && active == false
            ) { return otProductDownloadManager.DOCUMENT_STATE_DOWNLOAD_DOC_DEF_DOWNLOADING; }
            if (
            alreadyDownloaded == true && updatePossible == true && queued == false && active == false
            ) { return otProductDownloadManager.DOCUMENT_STATE_UPDATE_DOC_DEF_PENDING; }
            if (
            alreadyDownloaded == true && fetching == true && queued == false && active == false
            ) { return otProductDownloadManager.DOCUMENT_STATE_UPDATE_DOC_DEF_DOWNLOADING; }
            if (
            alreadyDownloaded == true && active == true
            ) { return otProductDownloadManager.DOCUMENT_STATE_UPDATE_IN_PROGRESS; }
            if (
            alreadyDownloaded == false && active == true
            ) { return otProductDownloadManager.DOCUMENT_STATE_DOWNLOAD_IN_PROGRESS; }
            // Installing ranks below queued and active, and above update available and downloaded.
            if (isInstalling == true
            ) { return otProductDownloadManager.DOCUMENT_STATE_UNZIP_PROCESSING; }
            if (updateAvailable == true
            ) { return otProductDownloadManager.DOCUMENT_STATE_UPDATE_AVAILABLE; }
            if (alreadyDownloaded == true
            ) { return otProductDownloadManager.DOCUMENT_STATE_DOWNLOADED; }

            else {
                return otProductDownloadManager.DOCUMENT_STATE_NOT_DOWNLOADED;
            }
        }
    }

}
