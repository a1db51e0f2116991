using System;
using core.sybeTor.library;
using core.sybeTor.library.util;
using core.talleVia.@file;
using core.talleVia.application;
using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.network;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml;
using core.talleVia.xml.dom2;
using core.talleVia.xml.sax2.nodes;
using core.melreTor.readerSettings;
using core.melreTor.util;
using core.talleVia.device;

namespace core.talleVia.network
{
    /// <summary>
    /// Fetches store info only for products whose documents do not have it yet, saves the results
    /// to the library, and may start automatic downloads. Afterwards it marks the queried documents
    /// so they are not asked for again.
    /// </summary>
    internal class otStoreInfoDownloadTask : otObject,ITask
    {
        protected otMutableArray<otInt64> mProducts;

        public otStoreInfoDownloadTask(otArray<otInt64> products) : base()
        {
            // Takes a copy, so later changes to the caller's array do not affect this task. A null
            // products argument throws here.
            mProducts = products.CopyToMutableArray<otInt64>();
        }

        //Conforms to ITask interface
        public virtual string TaskName ()
        {
            return "com.ralvolia.biblestudy.storeInfoDownloadTask";
        }

        //Conforms to ITask interface
        public virtual void doTask(otCancelationToken token)
        {
            int count = mProducts.Length();

            if (count == 0)
                return;

            if (token.CancelRequested())
                return;

            //narrow the set down to just the ones where we don't already have poulated stord info
            otMutableArray<otInt64> needsQuery = new otMutableArray<otInt64>();
            for (int i = 0; i < count; i++)
            {
                otInt64 item = mProducts.GetAt(i);
                if (item != null && item.GetValue() > 0)
                {
                    // This creates a document record for an unknown product ID as a side effect of
                    // the check.
                    otDocument existingDoc = otDocument.GetExistingOrCreateNewDocumentFromProductId(item.GetValue());
                    if (existingDoc != null && !existingDoc.IsStoreInfoSet())
                    {
                        needsQuery.Append(item);
                    }
                }
            }
            if (token.CancelRequested())
                return;
            // The query happens even when needsQuery is empty. GetInfoForProductIds returns an
            // empty list at once in that case, without a network call.
            otArray<DocumentDefinition> docDefs = GetInfoForProductIds(needsQuery);
            if (token.CancelRequested())
                return;

            // Send the results to otLibrary so it can stick them away
            if (docDefs != null)
            {
                // pass the product definitions to the library, don't trigger a doc check because it's redundant with the overall option query that happens concurrent with our store update
                for (int i = 0; !token.CancelRequested() && i < docDefs.Length(); i++)
                {
                    DocumentDefinition docDef = docDefs.GetAt(i);
                    if (docDef != null)
                    {
                        docDef.PushDocumentDefinitionInfoIntoDocumentDatabaseWithManager(otLibrary.Instance(), false);

                        // Download the document if all of the following are true:
                        // * autoDownloadNonOwnedDocuments is set in reader settings.
                        // * WiFi auto update setting is set in reader settings.
                        //		* The WiFi auto update is set to always OR we are currently on a WiFi network.
                        // * The document is visible.
                        // * The document is not already downloaded.
                        // * The document is not hidden on this device.
                        otDocument document = otDocument.GetExistingOrCreateNewDocumentFromProductId(docDef.GetProductId());
                        if (document != null)
                        {
                            bool updateDocument = otReaderSettings.Instance().GetBoolForId((int)otReaderSettings.CommonReaderSettingsKeys.kAutoDownloadNonOwnedDocuments, false);
                            // If cellular downloads are off, auto-download is allowed only when
                            // the device reports it will not use a cellular network.
                            if (updateDocument && !otReaderSettings.Instance().GetBoolForId((int)otReaderSettings.CommonReaderSettingsKeys.kAutoUpdateOnCellular, false))
                            {
                                updateDocument = !otDevice.Instance().WillDownloadOverCellularNetwork();
                            }
                            // Additional check for not already downloaded to make sure auto update is not triggered accidentally.
                            if (updateDocument && !document.IsDownloaded() && document.IsVisible(true) && !document.IsHiddenOnThisDevice())
                            {
                                otArray<otInt64> prodIDsToCheck = otArray<otInt64>.CreateArrayFromObject(otInt64.Int64WithValue(document.GetProductId()));
                                // Each document is started on its own as a non-user,
                                // no-update-check download, so it queues behind any user-initiated
                                // work.
                                core.sybeTor.library.store.otProductDownloadManager.Instance().StartDownloadOfDocumentsFromProductIds(prodIDsToCheck, false, false);
                                prodIDsToCheck = null;
                            }
                        }
                    }
                }
            }
            if (token.CancelRequested())
                return;
            // Store info is marked as set only after the results have been stored. If the request
            // throws or the task is cancelled first, these products are queried again next time.
            for (int i = 0; !token.CancelRequested() && i < needsQuery.Length(); i++)
            {
                otInt64 item = needsQuery.GetAt(i);
                if(item != null && item.GetValue() > 0)
                {
                    otDocument existingDoc = otDocument.GetExistingOrCreateNewDocumentFromProductId(item.GetValue());
                    // Products that were queried are marked even if the server returned no
                    // definition for them, so they are not queried repeatedly.
                    if (existingDoc != null && !existingDoc.IsStoreInfoSet())
                    {
                        existingDoc.SetStoreInfoSet(true);
                        existingDoc.Save();
                    }
                }
            }
            needsQuery = null;

            // Posted only when the task was not cancelled, so other threads reload data from this
            // library database.
            otNotificationCenter.Instance().PostNotificationDelayed(null, "ManagedDataUpdatedOnOtherThread", otLibrary.Instance().GetDatabaseName());
        }

        // using this task because we know we are already in a thread
        public static otArray<DocumentDefinition> GetInfoForProductIds(otArray<otInt64> productIds)
        {
            // Check for null or empty input
            otMutableArray<DocumentDefinition> productDefinitions = new otMutableArray<DocumentDefinition>();
            if (productIds == null || productIds.Length() == 0)
                return productDefinitions;

            int count = productIds.Length();
            // This method blocks on network I/O, so it has to be called off the UI thread.
            otFormPost post = new otFormPost (true);
            otHTTPURL url;
            otMutableString prodIds = otMutableString.CreateMutableString();
            for (int i = 0; i < count; i++)
            {
                otInt64 item = productIds.GetAt(i);
                if(item != null && item.GetValue() > 0)
                {
                    // A comma is added whenever i > 0. If an earlier item was null or not
                    // positive, the list starts with a comma, for example ",5,9".
                    prodIds.AppendFormat("%1$@%2$lli", i > 0 ? "," : "", item.GetValue());
                }
            }
            post.SetParameter(prodIds.ToPlatformString(), "productIds");
            prodIds = null;
            url = new otHTTPURL(otRalvoLiaUrlManager.GetServerDocumentInfoXMLUrlAsString());

            using (otHTTPConnection connection = otHTTPConnection.CreateInstance())
            {
                using (otInputStream stream = connection.Open(url, post))
                {
                    // A null stream is raised as an otException, so the failure reaches the task
                    // runner instead of being read as "no products".
                    if (stream == null)
                    {
                        throw new otException("Failed to fetch store info.");
                    }

                    otXmlElement element = otDomParser.CreateDOMFromStream(stream).GetRootElement();
                    // The response can be a "documents" wrapper or a single bare "document" root.
                    // Any other root gives an empty list without an error.
                    if(element != null && element.GetName().Equals ("documents", StringComparison.OrdinalIgnoreCase))
                    {
                        otArray<otXmlNode> children = element.GetChildren();
                        for (int i = 0; i < children.Length(); i++)
                        {
                            otXmlElement child = children.GetAt(i) as  otXmlElement;
                            if (child != null && child.GetName().Equals("document", StringComparison.OrdinalIgnoreCase))
                            {
                                DocumentDefinition newDef = new DocumentDefinition();
                                newDef.ParseFromDocumentTag(child);
                                productDefinitions.Append(newDef);
                                newDef = null;
                            }
                        }
                    }
                    else if (element != null && element.GetName().Equals ("document", StringComparison.OrdinalIgnoreCase))
                    {
                        DocumentDefinition newDef = new DocumentDefinition();
                        newDef.ParseFromDocumentTag(element);
                        productDefinitions.Append(newDef);
                        newDef = null;
                    }
                }
            }

            return productDefinitions;
        }

        // using this task because we know we are already in a thread
        public static otArray<DocumentDefinition> GetDocumentDefinitionsForProductIdFromStore(long productId)
        {
            return GetInfoForProductIds(otArray<otInt64>.CreateArrayFromObject(otInt64.Int64WithValue(productId)));
        }

        // using this task because we know we are already in a thread
        public static DocumentDefinition GetDocumentDefinitionForProductIdFromStore(long productId)
        {
            otArray<DocumentDefinition> array = GetDocumentDefinitionsForProductIdFromStore(productId);
            if(array == null || array.Length() == 0)
            {
                return null;
            }

            // Search the array for the matching product id.
            for(int i = 0; i < array.Length (); i++)
            {
                DocumentDefinition def = array.GetAt (i);
                // The server may return several definitions. An exact product ID match is
                // preferred, and otherwise the first one is returned.
                if(def.GetProductId() == productId)
                {
                    return def;
                }
            }

            //Return the first in the array
            return array.GetAt(0);
        }
    };
};
