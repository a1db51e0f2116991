/*
 * Queues downloads of daily reading template definitions and installs a template once its document
 * has been downloaded. otDailyReadingDownloadManager keeps one shared instance that turns positive
 * template ids into otFetchDailyReadingDefinitionTask objects and passes them to the inherited
 * _queueFetch. When a task finishes, the base handler runs first. Then, for document download
 * tasks, the definition's first file is looked up in its destination folder and handed to
 * otDailyReadingManager if it is a reading template file. otFetchDailyReadingDefinitionTask fixes
 * the definition type to daily reading templates and supplies the server URL to fetch from.
 */
using System.Linq;

using core.talleVia.network;
using core.talleVia.types;
using core.talleVia.util;


namespace core.sybeTor.dailyReading.store
{
    class otDailyReadingDownloadManager : otDocumentDownloadManager, IDailyReadingDownloadManager
    {
        /// <summary>
        /// Set on the first call to Instance and returned by every later call.
        /// </summary>
        static otDailyReadingDownloadManager mInstance;
    
        //====================================================================
        void convHelper()
        {
        }
        
        public static otDailyReadingDownloadManager Instance()
        {
            if (mInstance == null)
            {
                mInstance = new otDailyReadingDownloadManager();
            }
            return mInstance;
        }
        
        public otDailyReadingDownloadManager()
        {
            
        }
        
        public virtual void StartDownloadOfTemplateFromId(long templateId)
        {                      
            // Ids of zero or below are dropped without queuing anything.
            if(templateId < 1)
            {
                return;
            }
            
            // This single-id path always queues without checking for updates and always moves the
            // task to the front of the queue.
            otFetchDocumentDefinitionTask fetch = new otFetchDailyReadingDefinitionTask(templateId, false, true);
            _queueFetch(fetch);
            
            fetch = null;
        }
        
        /// <summary>
        /// The same two flags apply to every queued task, e.g. [5, null, 0, 7] queues tasks for 5
        /// and 7 only.
        /// </summary>
        public virtual void StartDownloadOfTemplatesFromIds(otArray<core.talleVia.types.otInt64> templateIds, bool checkForUpdates, bool shouldMoveToFrontOfQueue)
        {            
            if (templateIds == null || templateIds.Length() == 0)
            {
                return;
            }

            int size = (int)templateIds.Length();
            for(int i=0; i<size; i++)
            {
                core.talleVia.types.otInt64 objId = templateIds.GetAt(i);

                // A null element keeps the value 0, so the check below skips it together with
                // non-positive ids.
                long templateId = 0;
                if (objId != null)
                {
                    templateId = objId.GetValue();
                }
                
                if(templateId > 0)
                {
                    otFetchDocumentDefinitionTask fetch = new otFetchDailyReadingDefinitionTask(templateId, checkForUpdates, shouldMoveToFrontOfQueue);
                    _queueFetch(fetch);
                    
                    fetch = null;
                }
            }
        }
        
        // this is not beacause we don't have the file from the first request, but because it doesn't know
        // that it needs to specialize the right download manager (this one) when it gets it. so to play it
        // safe we just call the method ourselves using the file object that _must_ be there.
        public override void HandleTaskFinished(talleVia.thread.ITask task, int result)
        {
            // The base handler runs before the install step, so its own handling of the finished
            // task is complete first.
            base.HandleTaskFinished(task, result);
            
            otDocumentDownloadTask download = task as otDocumentDownloadTask;
            if(download != null)
            {
                // Only the first file of the definition is checked, so a definition is expected to
                // list at least one file.
                core.sybeTor.library.util.FileDefinition fileDefinition = download.GetDocumentDefinition().GetFiles().GetAt(0);
                talleVia.storage.IStorageFile file = fileDefinition.GetDestinationFolder().GetFile(fileDefinition.GetFileName().ToPlatformString());
                
                // A null file means nothing is at the destination, and nothing is installed.
                if(file != null)
                {
                    // check to see if it's a template file.
                    if(otDailyReadingManager.Instance().IsReadingTemplateFile(fileDefinition.GetFileName()))
                    {
                        otDailyReadingManager.Instance().InstallReadingTemplateAfterDownload(file);
                    }
                }
            }
        }
    }
    
    //====================================================================
    class otFetchDailyReadingDefinitionTask : otFetchDocumentDefinitionTask
    {
        //====================================================================
        void convHelper()
        {
        }
        
        /// <summary>
        /// Passes the daily reading template id type to the base, so callers give only the id and
        /// the two queue flags.
        /// </summary>
        public otFetchDailyReadingDefinitionTask(long downloadId, bool checkForUpdates, bool moveToFrontOfQueue) : base(downloadId, checkForUpdates, core.sybeTor.library.util.DocumentDefinition.DAILY_READING_TEMPLATE_ID_TYPE, moveToFrontOfQueue)
        {
		
        }
        
        public override talleVia.network.otHTTPURL CreateFetchURL()
        {
            // The URL comes only from the URL manager and does not use the download id.
            otString url_string = core.melreTor.util.otRalvoLiaUrlManager.GetServerDailyReadingTemplateDownloadXMLUrlAsString();
             return new otHTTPURL(url_string);
        }

    }
}
