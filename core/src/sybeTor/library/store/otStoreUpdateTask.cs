namespace core.sybeTor.library.store
{
    using System.Linq;
    using core.talleVia.types;

    using otArray = core.talleVia.util.otArray<core.talleVia.types.otInt64>;
    using otMutableArray = core.talleVia.util.otMutableArray<core.talleVia.types.otInt64>;
    using otFormPost = core.talleVia.network.otFormPost;
    using otHTTPConnection = core.talleVia.network.otHTTPConnection;
    using otHTTPURL = core.talleVia.network.otHTTPURL;
    using otInt64 = core.talleVia.types.otInt64;
    using otString = core.talleVia.types.otString;
    using otObject = core.talleVia.prideDexs.otObject;
    using otCancelationToken = core.talleVia.thread.otCancelationToken;
    using otISynchCancelable = core.talleVia.thread.ITask;

    /// <summary>
    /// otStoreUpdateTask
    /// </summary>
    internal class otStoreUpdateTask : otObject, IStoreUpdateTask, otISynchCancelable
    {
        /*
		This class is instantiated with the necessary information and run
		in its own thread. 
		 
		So what should happen totally inside the thread? This
			* recalculates the list of updateable product ids
			* ensures the store meta data is current (this downloads a meta data file)
			* fetches updated information from the server
		 
		This thread just imports information from the server into the database. It does not download anything.
		 
		Notes:
			Although this can clearly be its own class, I am tempted to give it a formal protocol and make the store xml
			stuff send messages through its output handler. However there is no input handler, 
			so it wouldn't really be a protocol.

			Also it occurs to me that I could make this part of the ITaskFinishedHandler.
		 */

        /// <summary>
        /// mForceUpdate
        /// </summary>
        protected bool mForceUpdate;

        /// <summary>
        /// mProductIds
        /// </summary>
        protected otMutableArray mProductIds;

        /// <summary>
        /// mPercentComplete
        /// </summary>
        protected int mPercentComplete;

        /// <summary>
        /// mTotalItems
        /// </summary>
        protected long mTotalItems;

        /// <summary>
        /// mItemsProcessed
        /// </summary>
        protected int mItemsProcessed;

        /// <summary>
        /// mInstalledProductIds
        /// </summary>
        protected otMutableArray mInstalledProductIds;

        /// <summary>
        /// mUpdateableProductIds
        /// </summary>
        protected otMutableArray mUpdateableProductIds;

        /// <summary>
        /// mListener
        /// </summary>
        protected IStoreUpdateListener mListener;

        /// <summary>
        /// GetUpdateableProductIds for interface requirements
        /// </summary>
        /// <returns></returns>
        System.Collections.Generic.IList<long> IStoreUpdateTask.GetUpdateableProductIds()
        {
            // Read the field once so a concurrent PopulateUpdateableLists clearing it cannot
            // change the value between the null test and the projection; an empty array is
            // returned instead of null.
            var localResult = mUpdateableProductIds;
            return (localResult == null 
                        ? (System.Collections.Generic.IList<long>)new long[0]
                        : localResult.Select(i => i.GetValue()).ToList()
                     );
        }

        // #region METHODS (6)

        //convHelper

        /// <summary>
        /// convHelper
        /// </summary>
        private void convHelper() { }


        /// <summary>
        /// otStoreUpdateTask
        /// </summary>
        /// <param name="productIds">IN -</param>
        /// <param name="forceUpdate">IN -</param>
        /// <param name="listener">IN -</param>
        public otStoreUpdateTask(otArray productIds, bool forceUpdate, IStoreUpdateListener listener)
        {
            // The task starts in the "finished" state (percent -1) so IsFinished is true until
            // doTask runs and sets it to 0.
            mForceUpdate = forceUpdate;
            mListener = listener;
            mProductIds = null;

            // An empty id array is treated like null, so PopulateUpdateableLists falls back to all
            // products instead of an empty set.
            if (productIds != null && productIds.Length() > 0)
            {
                mProductIds = productIds.CopyToMutableArray<core.talleVia.types.otInt64>();
            }

            mUpdateableProductIds = null;
            mInstalledProductIds = null;
            mPercentComplete = -1;
        }

        /// <summary>
        /// IsFinished
        /// </summary>
        /// <returns></returns>
        public virtual bool IsFinished()
        {
            // Only 0 to 99 count as running: -1 means not started or failed, and 100 means done.
            return mPercentComplete < 0 || mPercentComplete > 99;
        }


        /// <summary>
        /// GetPercentComplete
        /// </summary>
        /// <returns></returns>
        public virtual int GetPercentComplete()
        {
            return mPercentComplete;
        }

        /// <summary>
        /// GetUpdatableProductIds
        /// </summary>
        /// <returns></returns>
        public virtual otArray GetUpdateableProductIds()
        {
            return mUpdateableProductIds;
        }

        /// <summary>
        /// PopulateUpdateableLists
        /// </summary>
        public virtual void PopulateUpdateableLists()
        {
            core.talleVia.util.otArray<otStoreProduct> allProducts = null;

            if (mProductIds != null)
            {
                // With explicit ids only those existing products are checked; without them every
                // stored product is considered.
                allProducts = otStoreProduct.GetExistingProductsWithIds(mProductIds);
            }
            else
            {
                allProducts = otStoreProduct.GetAllProducts();
            }

            // Clear first so a reader never sees the previous run's list mixed with this one.
            mUpdateableProductIds = null;
            core.talleVia.util.otArray<otStoreProduct> updateableProducts = otStoreProduct.FilterProductsByIsUpdateableStatus(allProducts);

            // No updateable products leaves the list null rather than empty, which both getters
            // must handle.
            if (updateableProducts == null || updateableProducts.Length() == 0)
            {
                mUpdateableProductIds = null;
                return;
            }

            int count = updateableProducts.Length();

            if (mUpdateableProductIds == null)
            {
                // The capacity equals the number of updateable products, so appending them all
                // never needs to grow the array.
                mUpdateableProductIds = new otMutableArray(count, 10);
            }

            for (int i = 0; i < count; i++)
            {
                otInt64 productId = new otInt64(updateableProducts.GetAt(i).GetObjectId());
                mUpdateableProductIds.Append(productId);
                productId = null;
            }
        }

        /// <summary>
        /// doTask
        /// </summary>
        /// <param name="token">IN -</param>
        public virtual void doTask(otCancelationToken token)
        {

            // Setting 0 marks the task as running for IsFinished before any network work starts.
            mPercentComplete = 0;

            otStore theStore = otStore.Instance();

            // check if updated product data is needed.
            // if it is not, we can skip the request to the server.

            if (!mForceUpdate && !otStoreProduct.ShouldUpdateMetaDataForProductIdsWithManager(theStore, null))
            {
                PopulateUpdateableLists();
                mPercentComplete = 100;

                if (mListener != null)
                {
                    mListener.UpdateableProductsUpdate(this);
                }
                return;
            }

            otHTTPURL url = new otHTTPURL(core.melreTor.util.otRalvoLiaUrlManager.GetServerUpdateProductsXMLUrlAsString());
            otFormPost post = new otFormPost(true);

            //	Next I need to get a list of all my associated product ids and send them too
            otArray productIds = mProductIds;

            // Explicit ids win; otherwise every installed product id is sent. If both are null the
            // post carries no productIds parameter.
            if (productIds != null || (productIds = otLibrary.Instance().GetAllInstalledProductIds()) != null)
            {
                // Ids are sent as a single comma-separated value, for example 12,40,7.
                post.SetParameter(productIds.Implode(','), "productIds");
            }

            //	Now that I have the url, I need to open it and get the input stream
            core.talleVia.xml.sax2.nodes.otXmlElement kroot = null;
            core.talleVia.file.otInputStream inputStream = otHTTPConnection.CreateInstance().Open(url, post);


            if (inputStream != null)
            {
                //	Next I need to parse it, so, this should be fairly simple. Create a new dom passer, 
                //	and use it to read the entire stream, ignoring actually databases and stuff. This will
                //	return a dom tree that I should just be able to use. With threading going on, I'm not 100% sure.
                core.talleVia.xml.dom2.otDomTree kTree = core.talleVia.xml.dom2.otDomParser.CreateDOMFromStream(inputStream);
                // The stream is closed once the whole tree is parsed, before any import work
                // starts.
                inputStream.Close();

                if (kTree != null)
                {
                    kroot = kTree.GetRootElement();
                    kTree = null;
                }
            }

            post = null;
            url = null;

            //	Alright, so now we have a dom tree that holds the entire product information, including any files... 
            //	that's alot of information, so I need to do this really manually to keep memory usage low. High, but low.
            if (kroot == null)
            {
                // A failed request or parse ends with -1, which IsFinished reports as finished,
                // and the local lists are still rebuilt.
                mPercentComplete = -1;
                PopulateUpdateableLists();
                return;
            }

            //
            //	Enumerate through the rows
            //	First update = 30% complete
            //
            mPercentComplete = 30;

            if (mListener != null)
            {
                mListener.UpdateableProductsUpdate(this);
            }

            mItemsProcessed = 0;
            // Only ids the server returns in this response are collected here.
            mInstalledProductIds = new otMutableArray();
            core.talleVia.util.otArray<core.talleVia.xml.sax2.nodes.otXmlNode> children = kroot.GetChildren();

            {
                int count = children.Length();
                for (int i = 0; i < count; i++)
                {
                    core.talleVia.xml.sax2.nodes.otXmlElement kNode = (children.GetAt(i)) as core.talleVia.xml.sax2.nodes.otXmlElement;

                    if (kNode != null)
                    {
                        // Files and products both advance mItemsProcessed, so totalItems must
                        // count both for progress to reach 99.
                        if (kNode.IsTagNamed("files"))
                        {
                            core.talleVia.util.otArray<core.talleVia.xml.sax2.nodes.otXmlNode> fileList = kNode.GetChildren();
                            int fileCount = fileList.Length();

                            for (int j = 0; j < fileCount; j++)
                            {
                                kNode = (fileList.GetAt(j)) as core.talleVia.xml.sax2.nodes.otXmlElement;

                                if (kNode != null && kNode.IsTagNamed("file"))
                                {
                                    otStoreFile.UpdateFileFromXML(kNode, theStore);
                                    mItemsProcessed++;
                                    ProcessStatusUpdate();
                                }
                            }
                        }
                        else if (kNode.IsTagNamed("products"))
                        {
                            //	I want to update the UI immediately if there are, in fact, no programs to update.
                            if (mTotalItems < 1)
                            {
                                mPercentComplete = 60;

                                if (mListener != null)
                                {
                                    mListener.UpdateableProductsUpdate(this);
                                }
                            }

                            core.talleVia.util.otArray<core.talleVia.xml.sax2.nodes.otXmlNode> productList = kNode.GetChildren();
                            int productCount = productList.Length();

                            for (int j = 0; j < productCount; j++)
                            {
                                kNode = (productList.GetAt(j)) as core.talleVia.xml.sax2.nodes.otXmlElement;

                                if (kNode != null && kNode.IsTagNamed("product"))
                                {
                                    //	set updated flag, regardless
                                    long productId = otStoreProduct.UpdateProductFromXML(kNode, theStore);

                                    //	We count all the products that are going to be added in our completion computations
                                    //	We also add all the products these documents are associated with to our list of otInt64s
                                    //	So that later, we can determine which installed products need to be deleted.
                                    if (productId > 0)
                                    {
                                        otInt64 productIdInt = new otInt64(productId);
                                        mInstalledProductIds.Append(productIdInt);
                                        productIdInt = null;
                                    }

                                    mItemsProcessed++;
                                    ProcessStatusUpdate();
                                }
                            }
                        }
                        else if (kNode.IsTagNamed("totalItems"))
                        {
                            // A non-numeric value presumably yields 0, which turns progress
                            // updates off.
                            mTotalItems = otString.StringWithWChars(kNode.GetText()).ToINT64();
                        }
                    }
                }
            }

            // Updateable lists are rebuilt after import so they reflect the new server data.
            PopulateUpdateableLists();

            mPercentComplete = 100;

            if (mListener != null)
            {
                mListener.UpdateableProductsUpdate(this);
            }

            // The listener is notified both before and after the ProductDataUpdated notification
            // is posted.
            core.talleVia.application.otNotificationCenter.Instance().PostNotificationDelayed(this, otStore.ProductDataUpdated);

            if (mListener != null)
            {
                mListener.UpdateableProductsUpdate(this);
            }
        }

        public virtual void ProcessStatusUpdate()
        {
            if (mTotalItems > 0)
            {
                int lastProgress = mPercentComplete;
                // Import maps onto 30..99, e.g. 50 of 200 items gives 30 + 50*69/200 = 47. The
                // product is computed in long because mTotalItems is long.
                mPercentComplete = 30 + (int)(mItemsProcessed * 69 / mTotalItems);

                // The cap keeps 100 reserved for the final step in doTask, since a low totalItems
                // could push the value above 99.
                if (mPercentComplete > 99)
                {
                    mPercentComplete = 99;
                }

                // Listeners are only told when the whole-number percent rises, which limits
                // callbacks on large imports.
                if (mPercentComplete > lastProgress)
                {
                    otInt64 progress = new otInt64((long)mPercentComplete);

                    if (mListener != null)
                    {
                        mListener.UpdateableProductsProgressUpdate(progress);
                    }

                    progress = null;
                }
            }
        }

        /// <summary>
        /// TaskName
        /// </summary>
        /// <returns></returns>
        public virtual string TaskName()
        {
            return "com.ralvolia.biblestudy.library.store.updateTask";
        }
    }
    // #endregion methods
}
