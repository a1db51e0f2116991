namespace core.sybeTor.library.store
{
    using otDevice = core.talleVia.device.otDevice;
    using otArray = core.talleVia.util.otArray<core.talleVia.types.otInt64>;
    using otMutableArray = core.talleVia.util.otMutableArray<core.talleVia.types.otInt64>;
    using otDefinitionArray = core.talleVia.util.otArray<core.sybeTor.library.util.DocumentDefinition>;
    using otMutableDefinitionArray = core.talleVia.util.otMutableArray<core.sybeTor.library.util.DocumentDefinition>;
    using otDictionary = core.talleVia.util.otDictionary;
    using otFormPost = core.talleVia.network.otFormPost;
    using otHTTPConnection = core.talleVia.network.otHTTPConnection;
    using otHTTPURL = core.talleVia.network.otHTTPURL;
    using otInt64 = core.talleVia.types.otInt64;
    using otString = core.talleVia.types.otString;
    using otObject = core.talleVia.prideDexs.otObject;
    using otThreadMutex = core.talleVia.thread.otThreadMutex;
    using otCancelationToken = core.talleVia.thread.otCancelationToken;
    using otTaskRunner = core.talleVia.thread.otTaskRunner;
    using ITask = core.talleVia.thread.ITask;
    using ITaskFinishedHandler = core.talleVia.thread.ITaskFinishedHandler;
    using otDomTree = core.talleVia.xml.dom2.otDomTree;
    using otXmlElement = core.talleVia.xml.sax2.nodes.otXmlElement;

    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs one otStoreDownloadTask at a time and queues further products. The shared mLock guards
    /// both the queue and the running-task field.
    /// </summary>
    internal class otStoreDownloader : otObject, ITaskFinishedHandler
    {
        // #region STATIC ATTRIBUTES (2)

        private static otThreadMutex mLock = new otThreadMutex();

        private static otStoreDownloader mInstance = null;

        // #endregion


        // #region ATTRIBUTES (3)

        protected otMutableArray mDownloadsQueue;//!<	otArray of ids of products to download.
        protected otDictionary mDownloadDefinitions;  //!<	Dictionary of document definitions, keyed by the product id.
        protected otTaskRunner mRunningDownload;//!<	Our running task, if there is one.
        //	Helper methods
        //	_enqueueDownload, need to make sure this actually queues up and
        //	then begin it if it isn't already going. Should only be called
        //	from download, in the background.
        // #endregion

        //convHelper

        /// <summary>
        /// convHelper
        /// </summary>
        private void convHelper() { }

        // #region METHODS (6)

        /// <summary>
        /// Instance
        /// </summary>
        /// <returns></returns>
        public static otStoreDownloader Instance()
        {
            // The check and creation happen under the lock so concurrent first calls make only one
            // instance.
            lock (mLock)
            {
                if (mInstance == null)
                {
                    mInstance = new otStoreDownloader();
                }
            }

            return mInstance;
        }

        /// <summary>
        /// otStoreDownloader
        /// </summary>
        public otStoreDownloader()
        {
            mDownloadsQueue = new otMutableArray();
            mDownloadDefinitions = new otDictionary();
            mRunningDownload = null;
        }

        /// <summary>
        /// HandleTaskFinished
        /// </summary>
        /// <param name="task">IN -</param>
        /// <param name="result">IN - result</param>
        //this is an implementation of ITaskFinishedHandler
        //		This is where we check to see if there any other
        //		downloads enqueued, and dequeue the first one if so.
        public virtual void HandleTaskFinished(ITask task, int result)
        {
            // Clearing mRunningDownload and starting the next task happen under the same lock as
            // _enqueueDownload, so a new request cannot start a second concurrent download in
            // between.
            var self = this;
            lock (mLock)
            {
                self.mRunningDownload = null;
                if (self.mDownloadsQueue.Length() > 0)
                {
                        var productId = self.mDownloadsQueue.GetFirst();
                        self.mDownloadsQueue.RemoveFirst();
                        // Definitions are stored per queued id and removed at dequeue. A product
                        // queued twice shares one key, so the later definitions replace the
                        // earlier ones.
                        var definitions = self.mDownloadDefinitions.GetValueForKey(productId) as otDefinitionArray;
                        self.mDownloadDefinitions.RemoveValueForKey(productId);
                        var dtask = new otStoreDownloadTask(productId, definitions);
                        // This downloader is the finished handler, so each completed task pulls
                        // the next queued product.
                        self.mRunningDownload = otTaskRunner.StartNew(dtask, true, false, self);
                }
            }
        }

        /// <summary>
        /// StartDownloadFromProductIds
        /// </summary>
        /// <param name="productIds">otInt64 - productIds</param>
        /// <param name="shouldMoveToFrontOfQueue">IN -</param>
        public virtual void StartDownloadFromProductIds(otArray productIds, bool shouldMoveToFrontOfQueue)
        {
            if (productIds == null || productIds.Length() == 0)
            {
                return;
            }

            var _productIds = productIds;
            var _shouldMoveToFrontOfQueue = shouldMoveToFrontOfQueue;
            // Definition lookups do network I/O, so they run off the caller's thread, one product
            // after another.
            System.Threading.Tasks.Task.Run(
                         () =>
                         {
                             for (int i = _productIds.Length(), ix = 0; ix < i; ++ix)
                             {
                                 otInt64 productId = _productIds.GetAt(ix);

                                 var _productId = productId.GetValue();
                                 //	Alright, and now that we have the product id, we need to get its document definition
                                 var definitions = _getDefinitionForProduct(_productId, util.DocumentDefinition.STORE_PRODUCT_ID_TYPE);
                                 _enqueueDownload(productId, definitions, _shouldMoveToFrontOfQueue);
                             }

                             return;
                         }
                     );
        }

        /// <summary>
        /// GetDefinitionForProduct
        /// </summary>
        /// <param name="productId">otInt64 - productId</param>
        /// <param name="definitionType">IN - definitionType</param>
        /// <returns></returns>
        private otDefinitionArray _getDefinitionForProduct(long productId, string definitionType)
        {
            otDefinitionArray documents = null;

            // Ids of 0 or below return null, and _enqueueDownload ignores null definitions.
            if (productId <= 0)
            {
                return null;
            }

            otHTTPURL url = null;

            //Mostly identical to the getAllProductDataForProductIds

            if (definitionType == util.DocumentDefinition.STORE_PRODUCT_ID_TYPE)
            {
                url = new otHTTPURL(core.melreTor.util.otRalvoLiaUrlManager.GetServerProductDownloadXMLUrlAsString());
            }
            else
            {
                url = new otHTTPURL(core.melreTor.util.otRalvoLiaUrlManager.GetServerDailyReadingTemplateDownloadXMLUrlAsString());
            }

            otFormPost post = new otFormPost(true);

            otString networkActivityKey = otString.StringWithFormat("DownloadDocDef_%1$@_%2$lli", definitionType, productId);
            // Network activity registration must be matched by the unregister call below with the
            // same key, whatever the result.
            otDevice.Instance().RegisterNetworkActivityForIndicator(networkActivityKey.ToOTString());

            post.SetParameter((long)productId, util.DocumentDefinition.PostParamVersionOfIdType(otString.StringWithWChars(definitionType)).ToPlatformString());

            otHTTPConnection connection = otHTTPConnection.CreateInstance();
            core.talleVia.file.otInputStream stream = connection.Open(url, post);

            if (stream != null)
            {
                //	We have a set of documents, so parse the set
                core.talleVia.xml.dom2.otDomTree tree = core.talleVia.xml.dom2.otDomParser.CreateDOMFromStream(stream);
                documents = _parse(tree);
                tree = null;
            }

            if (documents == null)
            {
                // An empty result array is not null, so it is not logged here and is still
                // enqueued.
                core.talleVia.logging.otLogger.Instance().LogWarning((string)otString.StringWithFormat("No documents to download for product id: %1$lld and type: %2$@", productId, definitionType));
            }

            connection.Close();
            otDevice.Instance().UnregisterNetworkActivityForIndicator(networkActivityKey.ToOTString());

            post = null;
            url = null;

            return documents;
        }

        /// <summary>
        /// _enqueueDownload
        /// </summary>
        /// <param name="productId">otInt64 - productId</param>
        /// <param name="definitions">otArray - definitions</param>
        /// <param name="atStartOfQueue">IN -</param>
        private void _enqueueDownload(otInt64 productId, otDefinitionArray definitions, bool atStartOfQueue)
        {
            //	Potentially need to queue up some stuff here
            if (definitions == null)
            {
                return;
            }

            lock (mLock)
            {
                //	If we're already running, queue it up, at the front if asked to...
                if (mRunningDownload != null)
                {
                    if (atStartOfQueue)
                    {
                        mDownloadsQueue.Prepend(productId);
                    }
                    else
                    {
                        mDownloadsQueue.Append(productId);
                    }

                    mDownloadDefinitions.SetValueForKey(productId, definitions);
                    return;
                }

                var task = new otStoreDownloadTask(productId, definitions);
                // Start immediately when idle; this downloader then receives HandleTaskFinished.
                mRunningDownload = otTaskRunner.StartNew(task, true, false, this);

                task = null;
            }
        }

        private otDefinitionArray _parse(otDomTree tree)
        {
            var documents = new otMutableDefinitionArray();

            var doc = tree.GetRootElement();
            // A root other than documents gives an empty array rather than null.
            if (!doc.GetName().Equals("documents", StringComparison.OrdinalIgnoreCase))
            {
                return documents;
            }

            //	Set the manifest to null so we can use this after.
            util.DocumentDefinition manifest = null;

            //	Since the definitions are stored in order for composite documents,
            //	we just need to keep track of the manifest file, which should be 
            //	the first one.
            var nodeList = doc.GetChildren();
            for (int i = 0; i < nodeList.Length(); i++)
            {
                var documentTag = nodeList.GetAt(i) as otXmlElement;
                if (documentTag != null)
                {
                    var definition = new util.DocumentDefinition();
                    definition.ParseFromDocumentTag(documentTag);
                    // Only the first manifest is kept and any extra ones are dropped. It is put
                    // first so the download task can recognise it at index 0.
                    if (definition.IsManifest())
                    {
                        if (manifest == null)
                        {
                            manifest = definition;
                        }
                    }
                    else
                    {
                        documents.Append(definition);
                    }
                }
            }

            if (manifest != null)
            {
                documents.Prepend(manifest);
                manifest = null;
            }

            //	We're done, return it all.
            return documents;
        }
    }
    // #endregion methods
}
