/*
 * Fetches document definitions by posting a form to the product download XML URL, parsing the XML
 * reply into DocumentDefinition objects keyed by product id, and recording whether the fetch
 * failed. doTask clears earlier results and registers a named network activity with the device for
 * the length of the request. Afterwards it unregisters that activity under the same name. Parse
 * walks the "document" children of a "documents" root, keeping the first definition per product id
 * and the first manifest, then adds a copy of the manifest's first file to every kept definition.
 * Callers read the outcome through GetDocumentDefinitionDictionary and DidFetchFail after doTask
 * returns.
 */
using core.sybeTor.library.util;
using core.talleVia.@file;
using core.talleVia.device;
using core.talleVia.network;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml.dom2;
using core.talleVia.xml.sax2.nodes;
using core.melreTor.util;

namespace core.talleVia.network
{
    class otFetchDocumentDefinitionTask : otObject, ITask
    {
        private otString mIdType;
        private bool mCheckForUpdates;
        private bool mMoveToFrontOfQueue;
        private long mDownloadId;
        private bool mFetchFailed;
        /// <summary>
        /// Results of the last doTask: product id keys mapped to DocumentDefinition values; cleared
        /// at the start of every run.
        /// </summary>
        private otDictionary mDocumentDefinitionDictionary;

        public otFetchDocumentDefinitionTask(long downloadId, bool checkForUpdates, string idType, bool moveToFrontOfQueue)
        {
            mCheckForUpdates = checkForUpdates;
            mIdType = otString.CreateString(idType);
            mDownloadId = downloadId;
            mMoveToFrontOfQueue = moveToFrontOfQueue;
            mDocumentDefinitionDictionary = new otDictionary();
            mFetchFailed = false;
        }

        public virtual otString GetIdType()
        {
            return mIdType;
        }

        public virtual bool CheckForUpdates()
        {
            return mCheckForUpdates;
        }

        public virtual otDictionary GetDocumentDefinitionDictionary()
        {
            return mDocumentDefinitionDictionary;
        }

        public virtual bool ShouldMoveToFrontOfQueue()
        {
            return mMoveToFrontOfQueue;
        }

        public virtual otHTTPURL CreateFetchURL()
        {
            return new otHTTPURL(otRalvoLiaUrlManager.GetServerProductDownloadXMLUrlAsString());
        }

        public virtual long GetDownloadID()
        {
            return mDownloadId;
        }

        public virtual bool DidFetchFail()
        {
            return mFetchFailed;
        }

        /// <summary>
        /// Two tasks match when their download ids are equal and their id types match; the
        /// update-check and queue flags play no part, and an object of any other type is never
        /// equal.
        /// </summary>
        public override bool IsEqual(otObject obj)
        {

            var tmpfetch = obj as otFetchDocumentDefinitionTask;
            if (tmpfetch == null) return false;

            return tmpfetch.GetDownloadID() == mDownloadId && tmpfetch.GetIdType().Equals(mIdType, true);
        }

        public virtual void doTask(otCancelationToken token)
        {
            otHTTPURL fetchURL = CreateFetchURL();

            otFormPost postData = new otFormPost(true);

            // Clearing here means a rerun of the same task reports only this run's definitions and
            // failure state.
            mDocumentDefinitionDictionary.Clear();
            mFetchFailed = false;

            // The same name is used to register and unregister, so the indicator entries pair up;
            // e.g. id type T with download id 42 gives "DownloadDocDef_T_42".
            otMutableString netActivityName = otMutableString.CreateMutableString("DownloadDocDef_");
            netActivityName.Append(mIdType, -1);
            netActivityName.Append("_", -1);
            netActivityName.AppendInt64(mDownloadId);

            otDevice.Instance().RegisterNetworkActivityForIndicator(netActivityName.ToOTString());

            postData.SetParameter(mDownloadId, DocumentDefinition.PostParamVersionOfIdType(mIdType).ToPlatformString());

            otHTTPConnection connection = otHTTPConnection.CreateInstance();
            otInputStream stream = connection.Open(fetchURL, postData);
            // A null stream means the connection yielded nothing; that marks the fetch failed and
            // skips parsing.
            if (stream != null)
            {
                var domTree = otDomParser.CreateDOMFromStream(stream);

                // Parse's return code is not checked; a wrong root element shows up instead
                // through the empty-dictionary test below.
                Parse(domTree.GetRootElement());
                domTree = null;
            }
            else
            {
                mFetchFailed = true;
            }

            // Failure also covers a reply that parsed but produced no non-manifest definitions,
            // such as a wrong root or a manifest alone.
            if (mDocumentDefinitionDictionary.GetKeys().Length() == 0)
            {
                mFetchFailed = true;
            }

            // Close and unregister run on both the success and the failure path.
            connection.Close();

            fetchURL = null;
            postData = null;

            otDevice.Instance().UnregisterNetworkActivityForIndicator(netActivityName.ToOTString());
            netActivityName = null;
        }

        /// <returns>0 for success, 1 for failure.</returns>
        private int Parse(otXmlElement rootElement)
        {
            // Returns 1 without touching the dictionary when the root is not "documents";
            // otherwise returns 0 whatever the children hold.
            if (!rootElement.IsTagNamed("documents"))
            {
                return 1;
            }

            DocumentDefinition manifestDocDef = null;
            otArray<otXmlNode> documentNodes = rootElement.GetChildren();
            int numDocNodes = documentNodes.Length();
            for (int i = 0; i < numDocNodes; ++i)
            {
                // The as-cast yields null for non-element nodes such as text, which the check
                // below skips along with elements of other tags.
                var node = documentNodes.GetAt(i) as otXmlElement;

                if (node != null && node.IsTagNamed("document"))
                {
                    DocumentDefinition docDef = new DocumentDefinition();
                    docDef.ParseFromDocumentTag(node);

                    // To support a bulk fetch of bible_app products, the productIDs are not specified on the doc def fetch URL
                    // We create a fetch for each product individually.  The idType will be STORE_PRODUCT_ID_TYPE but since this is a bulk we submit with productId:0
                    // When the server does not return a product ID to associate the doc def with, we associate the doc def with the product download id.
                    if (mIdType.Equals(DocumentDefinition.STORE_PRODUCT_ID_TYPE, true) &&
                        docDef.GetProductId() <= 0)
                    {
                        docDef.SetProductId(mDownloadId);
                    }

                    // Only the first manifest is kept; later manifests are dropped, and a manifest
                    // never enters the dictionary itself.
                    if (docDef.IsManifest())
                    {
                        // We need to merge the documentDefinition into all of the other document definitions if we have a manifest for this document.
                        if (manifestDocDef == null)
                        {
                            manifestDocDef = docDef;
                        }
                    }
                    else if (!mDocumentDefinitionDictionary.ContainsKey(docDef.GetProductId()))
                    {
                        // We don't want to overwrite a doc def that we have already parsed.
                        mDocumentDefinitionDictionary.SetValueForKey(docDef.GetProductId(), docDef);
                    }

                    docDef = null;
                }
            }

            // We need to merge the documentDefinition from the manifest file into all of the other document definitions
            if (manifestDocDef != null && manifestDocDef.GetFiles() != null && manifestDocDef.GetFiles().Length() > 0)
            {
                // Each kept definition gets a new FileDefinition filled by Copy from the
                // manifest's first file and then given that definition's own product id.
                otArray<otObject> docDefs = mDocumentDefinitionDictionary.GetValues();
                FileDefinition docDefFileDef = manifestDocDef.GetFiles().GetAt(0);
                int numDocDefs = docDefs.Length();
                for (int i = 0; i < numDocDefs; ++i)
                {
                    DocumentDefinition docDef = docDefs.GetAt(i) as DocumentDefinition;
                    if (docDef != null)
                    {
                        FileDefinition newFileDef = new FileDefinition();
                        newFileDef.Copy(docDefFileDef);
                        newFileDef.SetProductId(docDef.GetProductId());

                        docDef.AddFile(newFileDef);
                        newFileDef = null;
                    }
                }
            }

            manifestDocDef = null;
            return 0;
        }

        /// <summary>
        /// Fixed identifier for this task type, the same for every instance.
        /// </summary>
        public virtual string TaskName()
        {
            return "com.ralvolia.biblestudy.fetchDocumentDefinitionTask";
        }
    }
}
