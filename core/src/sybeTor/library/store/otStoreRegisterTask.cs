/*
 * Registers a batch of product ids with the store server on a background task, records the result
 * for each product, and can then start their downloads. Callers go through the static Launch
 * methods, which build a task, fill its id list, set the download flag and hand the task to
 * otTaskRunner without waiting. doTask posts all ids in one request, turns the XML reply's
 * attempts and error elements into text queued in mMessagesToLog, writes that queue at debug level
 * and clears it. If no XML root comes back, doTask queues a failure line and returns before the
 * logging and download steps.
 */
using core.talleVia.application;
using core.talleVia.file;
using core.talleVia.logging;
using core.talleVia.network;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml;
using core.talleVia.xml.dom2;
using core.talleVia.xml.sax2.nodes;
using core.melreTor.util;

namespace core.sybeTor.library.store
{
    /// <summary>
    /// Runs through ITask.doTask, so the id list and download flag have to be set before the runner
    /// picks the task up.
    /// </summary>
    internal class otStoreRegisterTask : otObject, ITask
    {
        /// <summary>
        /// Stays null until a setter runs; doTask does nothing when it is null or empty.
        /// </summary>
        private otMutableArray<otInt64> mProductIds;
        private bool mDownloadWhenFinished; 
        /// <summary>
        /// Messages built while parsing the reply, written to the logger and cleared near the end
        /// of doTask so a later run starts with an empty queue.
        /// </summary>
        private otMutableArray<otString> mMessagesToLog;

        ////------------------------------------------------------------------------------
        public static void LaunchForProduct(long productId,
            bool downloadWhenFinished)
        {
            otStoreRegisterTask task = new otStoreRegisterTask();

            task.SetSingleProductId(productId);
            task.SetDownloadWhenFinished(downloadWhenFinished);

            // Fire-and-forget: the caller gets no handle back, so results show up only in the log
            // and, if requested, in the download manager.
            otTaskRunner.StartNewAndForget(task);
        }

        ////------------------------------------------------------------------------------
        public static void LaunchForProducts(otArray<otInt64> productIds,
            bool downloadWhenFinished)
        {
            otStoreRegisterTask task = new otStoreRegisterTask();

            // SetProductIds replaces any ids already queued, so calling it after
            // SetSingleProductId keeps only this array.
            task.SetProductIds(productIds);
            task.SetDownloadWhenFinished(downloadWhenFinished);

            otTaskRunner.StartNewAndForget(task);
        }


        //=== Non-static below here

        ////------------------------------------------------------------------------------
        public otStoreRegisterTask()
            :
                base()
        {
            mProductIds = null;
            mDownloadWhenFinished = false;
            mMessagesToLog = new otMutableArray<otString>();
        }


        ////------------------------------------------------------------------------------
        public virtual void SetSingleProductId(long productId)
        {
            // This function can be called multiple times before to queue up
            // multiple products to be registered
            if (mProductIds == null)
            {
                mProductIds = new otMutableArray<otInt64>(
                    1 /* chunkSize*/,
                    10 /* inc*/);
            }

            // Wraps the id as an otInt64 because the list holds otInt64 objects, not raw longs.
            otInt64 productIdNum = new otInt64(productId);
            mProductIds.Append(productIdNum);
            productIdNum = null;
        }


        ////------------------------------------------------------------------------------
        public virtual void SetProductIds(otArray<otInt64> productIds)
        {
            // This function can be called multiple times before to queue up
            // multiple products to be registered
            if (mProductIds == null)
            {
                // On the first call the list is built from the caller's array.
                mProductIds = productIds.CopyToMutableArray<otInt64>();
            }
            else
            {
                // On later calls earlier ids are dropped, including any added through
                // SetSingleProductId, unlike that setter, which appends.
                mProductIds.Clear();
                mProductIds.AppendArrayContents(productIds);
            }
        }


        ////------------------------------------------------------------------------------
        public virtual void SetDownloadWhenFinished(bool downloadWhenFinished)
        {
            mDownloadWhenFinished = downloadWhenFinished;
        }


        ////------------------------------------------------------------------------------
        public virtual void doTask(otCancelationToken token)
        {
            // Nothing to register, so no request goes out, nothing is logged and no download
            // starts.
            if (mProductIds == null ||
                mProductIds.Length() == 0)
            {
                return;
            }

            otLogger.Instance().LogInfo("Registering bundled product IDs".PrintF());

            otHTTPURL url = new otHTTPURL(otRalvoLiaUrlManager.GetServerRegisterProductsXMLUrlAsString());
            otFormPost formPost = new otFormPost(true);

            // All ids go out as one comma-separated value, for example ids 397 and 2 become
            // "397,2"; the same string is reused in the failure messages below.
            otString productIds = mProductIds.Implode(',');
            formPost.SetParameter(productIds, "productIds");
            formPost.SetValidationHashTokenString("productIds:customerId:platudid");


            otXmlElement root = null;
            // Open can return null when the connection fails; the stream is closed right after
            // parsing, whether or not a tree was built.
            otInputStream stream = otHTTPConnection.CreateInstance().Open(url, formPost);
            if (stream != null)
            {
                otDomTree tree = otDomParser.CreateDOMFromStream(stream);
                stream.Close();
                if (tree != null)
                {
                    root = tree.GetRootElement();
                    tree = null;
                }
            }

            // root is still null if the connection, the stream or the parse failed; the task then
            // queues a failure line and stops, so no download starts even when
            // mDownloadWhenFinished is set.
            if (root == null)
            {
                // Failed to connect to the server!
                otMutableString message = otMutableString.CreateMutableString("Attempted registration of products (");
                message.Append(productIds);
                message.Append("): Failed to connect to server");

                mMessagesToLog.Append(message.ToOTString());
                message = null;

                return;
            }

            // Only top-level attempts and error elements are handled; any other child of the root
            // is skipped.
            otArray<otXmlNode> children = root.GetChildren();
            int count = children.Length();
            for (int i = 0; i < count; ++i)
            {
                otXmlElement child = children.GetAt(i) as otXmlElement;
                if (child != null)
                {
                    // <attempts>
                    //   <attempt>
                    //     <productId>397</productId>
                    //     <status>already_registered_with_same_device</status>
                    //   </attempt>
                    //   <attempt>
                    //     <productId>2</productId>
                    //     <status>product_not_available_for_update</status>
                    //   </attempt>
                    // </attempts>
                    if (child.IsTagNamed("attempts"))
                    {
                        otArray<otXmlNode> attempts = child.GetChildren();
                        int numAttempts = attempts.Length();
                        for (int j = 0; j < numAttempts; ++j)
                        {
                            // Reuses child for the nested elements; the outer loop reads it again
                            // from children on each pass, so overwriting it here does not disturb
                            // that loop.
                            child = attempts.GetAt(j) as otXmlElement;
                            if (child != null && child.IsTagNamed("attempt"))
                            {
                                // The -1 id and empty status mark "not found"; an attempt is
                                // recorded only when both a positive id and a non-empty status
                                // were read.
                                long productId = -1;
                                otMutableString status = otMutableString.CreateMutableString();
                                otArray<otXmlNode> sub = child.GetChildren();
                                int count2 = sub.Length();
                                for (int k = 0; k < count2; ++k)
                                {
                                    child = sub.GetAt(k) as otXmlElement;
                                    if (child != null)
                                    {
                                        otString text = otString.StringWithWChars(child.GetText());
                                        if (child.IsTagNamed("productId"))
                                        {
                                            productId = text.ToINT64();
                                        }
                                        else if (child.IsTagNamed("status"))
                                        {
                                            // If an attempt has more than one status element,
                                            // Strcpy keeps only the last one.
                                            status.Strcpy(text);
                                        }
                                    }
                                } // children of <attempt>

                                // For an attempt with productId 397 and status
                                // already_registered_with_same_device, the queued line is
                                // "Attempted registration of product #397:
                                // already_registered_with_same_device".
                                if (status.Length() > 0 &&
                                    productId > 0)
                                {
                                    otMutableString subMessage = otMutableString.CreateMutableString("Attempted registration of product #");
                                    subMessage.AppendInt64(productId);
                                    subMessage.Append(": ");
                                    subMessage.Append(status);

                                    mMessagesToLog.Append(subMessage.ToOTString());
                                    subMessage = null;
                                }

                                status = null;
                            }
                        } // children of <attempts>
                    }
                        // <error>
                    else if (child.IsTagNamed("error"))
                    {
                        // The error text comes from the message child; with several message
                        // elements, the last one overwrites the earlier ones.
                        otMutableString message = otMutableString.CreateMutableString();
                        otArray<otXmlNode> sub = child.GetChildren();
                        int count2 = sub.Length();
                        for (int k = 0; k < count2; ++k)
                        {
                            child = sub.GetAt(k) as otXmlElement;
                            if (child != null)
                            {
                                // <message>
                                //   Customer "11863" does not exist.
                                // </message>
                                if (child.IsTagNamed("message"))
                                {
                                    message.Strcpy(child.GetText());
                                }
                            }
                        }

                        // An error element with no message text queues nothing; otherwise the line
                        // reads like "Attempted registration of product (397,2): Failed with
                        // message: " followed by the server text.
                        if (productIds != null &&
                            message.Length() > 0)
                        {
                            otMutableString subMessage = otMutableString.CreateMutableString();
                            if (productIds != null)
                            {
                                subMessage.Append("Attempted registration of product (");
                                subMessage.Append(productIds);
                            }

                            subMessage.Append("): Failed with message: ");
                            subMessage.Append(message);

                            mMessagesToLog.Append(subMessage.ToOTString());
                            subMessage = null;
                        }
                        message = null;
                    }
                }
            } // subchildren of <root>

            url = null;
            formPost = null;

            // See if we have any queued log messages from download.
            {
                // Every non-empty queued line goes out at debug level, in the order it was added:
                // attempts and errors in the order the server sent them.
                otLogger logger = otLogger.Instance();
                int numMessages = mMessagesToLog.Length();
                for (int i = 0; i < numMessages; ++i)
                {
                    otString message = mMessagesToLog.GetAt(i);
                    if (message != null &&
                        message.Length() > 0)
                    {
                        logger.LogDebug(message);
                    }
                }
            }
            // Clearing here keeps the same lines from being logged again if this instance runs
            // doTask once more.
            mMessagesToLog.Clear();

            // Kick off the install downloads...
            if (mDownloadWhenFinished)
            {
                // Downloads are asked for every queued id, whatever status the server reported for
                // each one, and the call does not block this task.
                otProductDownloadManager.Instance().StartDownloadOfDocumentsFromProductIds(
                    mProductIds,
                    false /*blocking*/,
                    true /*startTaskIfAppropriate*/);
            }
            otLogger.Instance().LogInfo("Done registering bundled product IDs".PrintF());
        }

        public virtual string TaskName()
        {
            // A fixed identifier, the same for every instance no matter which products are queued.
            return "com.ralvolia.biblestudy.storeRegisterTask.launchForProductWithId";
        }
    }
}
