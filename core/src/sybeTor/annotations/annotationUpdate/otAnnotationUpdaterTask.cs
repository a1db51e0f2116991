/*
 * Runs a background service task that keeps annotation location data in step with the products in
 * the library. Callers put scan items on a queue through QueueScanItem. The loop in _doServiceLoop
 * waits on mServiceLoopBeginCondition until canContinue allows work, takes the front item as
 * mCurrentItem, and runs a full pass, a product pass or an annotation pass according to the item's
 * request type. mCancelCurrentUpdateToken is shared by the loop, StopScan and RequestPause, so a
 * running pass can be stopped between annotations. mScanningAllowed, together with
 * mServiceLoopDoneCondition, lets StopScan and RequestPauseAndWait block until the current
 * iteration ends.
 */
using System;
using System.Threading;
using core.talleVia.thread;
using core.talleVia.util;
using core.talleVia.types;
using core.talleVia.logging;
using core.talleVia.application;
using core.otData.managedData;
using core.otData.sql;
using core.sybeTor.library;
using core.sybeTor.ePub;
using core.sybeTor.ePub.index;
using core.sybeTor.location;

namespace core.sybeTor.annotations.annotationUpdate
{
    internal class otAnnotationUpdaterTask : otServiceTask
    {
        /// <summary>
        /// Held while the service loop replaces mCancelCurrentUpdateToken and while StopScan
        /// cancels it, so the two do not touch the token at the same time.
        /// </summary>
        protected otThreadMutex mCancelCurrentUpdateTokenLock;
        /// <summary>
        /// Set by QueueScanItem and Resume to wake the loop, and cleared by the loop at the end of
        /// every iteration. Threads waiting on mServiceLoopDoneCondition block while it is true.
        /// </summary>
        protected bool mScanningAllowed;
        /// <summary>
        /// Cancels only the pass in progress. The base mCancelationToken is what ends the service
        /// loop itself. A fresh token is made before each pass, so an earlier cancel does not abort
        /// the next item.
        /// </summary>
        protected otCancelationToken mCancelCurrentUpdateToken;
        protected otAnnotationUpdater mUpdater;
        /// <summary>
        /// The item being processed, or null between items. It is read and cleared under
        /// mQueuedItemsLock, so RequestPause can put it back on the queue.
        /// </summary>
        protected otAnnotationUpdaterQueueItem mCurrentItem;
        /// <summary>
        /// Pending scan requests with the front at index 0. QueueScanItem inserts there, so the
        /// newest request is taken next.
        /// </summary>
        protected otMutableArray<otAnnotationUpdaterQueueItem> mQueuedItems;
        protected otThreadMutex mQueuedItemsLock;
        /// <summary>
        /// Once Disable clears this flag, canContinue keeps the loop waiting unless the service
        /// itself is cancelled.
        /// </summary>
        protected bool mIsEnabled;
        
        private void convHelper()
        {

        }
        
        public otAnnotationUpdaterTask()
        {
            // Scanning starts out disallowed, so the loop waits until an item is queued.
            mCancelCurrentUpdateTokenLock = new otThreadMutex();
            mScanningAllowed = false;
            mUpdater = new otAnnotationUpdater(otAnnotationManager.Instance());
            mCancelCurrentUpdateToken = new otCancelationToken();
            mCurrentItem = null;
            mQueuedItems = new otMutableArray<otAnnotationUpdaterQueueItem>();
            mQueuedItemsLock = new otThreadMutex();
            setServiceSyncronizerPriority(2);
            mIsEnabled = true;
        }
        
        //==============================================================
        //			Public API
        //==============================================================
        public virtual void Disable()
        {
            // Nothing is pulsed and the pass token is not cancelled here. A running pass
            // continues, and the flag only takes effect the next time canContinue is checked.
            mIsEnabled = false;
        }
        
        public virtual bool IsEnabled()
        {
            return mIsEnabled;
        }
        
        //==============================================================
        //			otServiceTask Interface
        //==============================================================
        protected override bool canContinue()
        {
            // Returning true on service cancel lets the wait loop in _doServiceLoop fall through.
            // The outer while can then see the cancel after the current iteration and end, instead
            // of waiting forever.
            if (mCancelationToken.CancelRequested())
            {
                return true;
            }
            // Work starts only when the base task allows it, the task is enabled, and an enqueue
            // or a resume has set mScanningAllowed.
            return base.canContinue() && mIsEnabled && mScanningAllowed;
        }
        
        public override void RequestPause()
        {
            // stick the current scan back to the front of the stack
            lock (mQueuedItemsLock)
            {
                // The interrupted item goes back to the front of the queue, so it restarts from
                // its beginning after Resume. mCurrentItem itself stays set until the cancelled
                // pass returns to the loop.
                if (mCurrentItem != null)
                {
                    mQueuedItems.InsertAt(mCurrentItem, 0);
                }
            }
            
            base.RequestPause();
            // Cancelling the pass token makes the per-annotation loops stop at their next token
            // check, which ends the pass early.
            mCancelCurrentUpdateToken.RequestCancel();
        }
        
        /// <summary>
        /// Pauses, then blocks until the loop clears mScanningAllowed at the end of its current
        /// iteration. Any exception from the wait is swallowed, and the method returns.
        /// </summary>
        public override void RequestPauseAndWait()
        {
            RequestPause();
            try
            {
                lock (mServiceLoopDoneCondition)
                {
                    while (mScanningAllowed)
                    {
                        Monitor.Wait(mServiceLoopDoneCondition);
                    }
                }
            }
            catch (Exception e)
            {
                
            }
        }

        public override void Resume()
        {
            mPaused = false;
            bool hasQueuedItems = false;
            lock (mQueuedItemsLock)
            {
                // The queue length is read under its own lock, and the begin condition is taken
                // only afterwards. This keeps the two locks from being held at once here.
                hasQueuedItems = (mQueuedItems.Length() > 0);
            }
            
            // The loop is woken only when work is queued. Otherwise mScanningAllowed stays false,
            // and the loop keeps waiting for QueueScanItem.
            if (hasQueuedItems)
            {
                lock (mServiceLoopBeginCondition)
                {
                    mScanningAllowed = true;
                    Monitor.PulseAll(mServiceLoopBeginCondition);
                }
            }
        }
        
        protected override void _doServiceLoop()
        {
            otLogger.Instance().LogInfo("Background Annotation Updater Started...".PrintF());
            
            // Each iteration of this loop handles at most one queued item. The loop exits only
            // when the service token itself is cancelled.
            while (!mCancelationToken.CancelRequested())
            {
                // For the code below, we must not check shouldCancel() here, or our loop
                // will either sync-loop massively and/or start crashing in DB code, etc.
                try
                {
                    // The canContinue check and Wait run under the same monitor that QueueScanItem
                    // and Resume pulse. A wake-up therefore cannot slip in between the check and
                    // the wait.
                    lock (mServiceLoopBeginCondition)
                    {
                        while (!canContinue())
                        {
                            Monitor.Wait(mServiceLoopBeginCondition);
                        }
                        // A new token per iteration means a StopScan or RequestPause aimed at the
                        // previous item does not cancel this one.
                        lock (mCancelCurrentUpdateTokenLock)
                        {
                            mCancelCurrentUpdateToken = null;
                            mCancelCurrentUpdateToken = new otCancelationToken();
                        }
                    }
                }
                catch (Exception e)
                {
                    
                }
                
                beginServicing();
                // The front item is taken under the queue lock, so a concurrent QueueScanItem or
                // RequestPause sees the queue either before or after the removal.
                lock (mQueuedItemsLock)
                {
                    if (mQueuedItems.Length() > 0)
                    {
                        mCurrentItem = mQueuedItems.GetFirst();
                        mQueuedItems.RemoveFirst();
                    }
                }
                
                // With an empty queue mCurrentItem stays null. The iteration then only brackets
                // servicing and clears mScanningAllowed.
                if (mCurrentItem != null)
                {
                    // SCAN_TYPE_ALL runs the full pass. For product and annotation items, an id
                    // equal to SCAN_EVERYTHING_OF_TYPE covers every product or annotation, and any
                    // other id names one. Results of these calls are not used here, and an unknown
                    // type runs nothing.
                    if (mCurrentItem.GetRequestType() == otAnnotationUpdaterQueueItem.SCAN_TYPE_ALL)
                    {
                        performAllUpdateActions();
                    }
                    else if (mCurrentItem.GetRequestType() == otAnnotationUpdaterQueueItem.SCAN_TYPE_PRODUCT)
                    {
                        if (mCurrentItem.GetRequestId() == otAnnotationUpdaterQueueItem.SCAN_EVERYTHING_OF_TYPE)
                        {
                            updateOutdatedAnnotationsForAllInstalledProducts();
                        }
                        else
                        {
                            updateOutdatedAnnotationsForProduct(mCurrentItem.GetRequestId());
                        }
                    }
                    else if (mCurrentItem.GetRequestType() == otAnnotationUpdaterQueueItem.SCAN_TYPE_ANNOTATION)
                    {
                        if (mCurrentItem.GetRequestId() == otAnnotationUpdaterQueueItem.SCAN_EVERYTHING_OF_TYPE)
                        {
                            updateAnnotationsBasedOnSequenceNumber();
                        }
                        else
                        {
                            updateOutdatedAnnotation(mCurrentItem.GetRequestId());
                        }
                    }
                    
                    // Clearing under the queue lock keeps RequestPause from putting an item back
                    // after its pass has finished.
                    lock (mQueuedItemsLock)
                    {
                        mCurrentItem = null;
                    }
                }
                
                endServicing();
                // Clearing mScanningAllowed releases StopScan(true) and RequestPauseAndWait. The
                // next iteration then waits until QueueScanItem or Resume sets the flag again,
                // even if items remain on the queue.
                lock (mServiceLoopDoneCondition)
                {
                    mScanningAllowed = false;
                    Monitor.PulseAll(mServiceLoopDoneCondition);
                }
            }
        }
        
        //==============================================================
        //			Public API
        //==============================================================
        public virtual void QueueScanItem(otAnnotationUpdaterQueueItem item)
        {
            // A full scan first cancels the running pass and waits for its iteration to end. This
            // happens before mQueuedItemsLock is taken, because the loop needs that lock before it
            // clears mScanningAllowed; waiting while holding the lock would never return.
            if (item != null && item.GetRequestType() == otAnnotationUpdaterQueueItem.SCAN_TYPE_ALL)
            {
                StopScan(true);
            }
            
            lock (mQueuedItemsLock)
            {
                if (item != null)
                {
                    // A request equal to the item already being processed is not queued again, but
                    // the loop is still woken below.
                    if (mCurrentItem == null || !mCurrentItem.IsEqual(item))
                    {
                        // remove all the other scan items so we don't scan everything multiple times
                        if (item.GetRequestType() != otAnnotationUpdaterQueueItem.SCAN_TYPE_ALL)
                        {
                            if (mQueuedItems.ContainsObject(item))
                            {
                                mQueuedItems.RemoveEquals(item);                         
                            }
                            else if (item.GetRequestType() == otAnnotationUpdaterQueueItem.SCAN_EVERYTHING_OF_TYPE)
                            {
                                // this covers case of scan all products/ scan all annotations
                                for (int i = mQueuedItems.Length(); i > 0 ; i--)
                                {
                                    // The loop walks from the end so RemoveAt does not shift
                                    // indices still to be visited. For a length of 3 it checks 2,
                                    // 1, then 0.
                                    otAnnotationUpdaterQueueItem arrayItem = mQueuedItems.GetAt(i - 1);
                                    if (item.GetRequestType() == arrayItem.GetRequestType())
                                    {
                                        mQueuedItems.RemoveAt(i - 1);
                                    }
                                }
                            }
                        }
                        
                        // The newest request goes first. For a queue [A, B], queuing C gives [C,
                        // A, B].
                        mQueuedItems.InsertAt(item, 0);
                        item = null;
                    }
                }
            }
            
            // The loop is woken even when the item was null or dropped as a duplicate of the
            // current one.
            lock (mServiceLoopBeginCondition)
            {
                mScanningAllowed = true;
                Monitor.PulseAll(mServiceLoopBeginCondition);
            }
        }
        
        /// <summary>
        /// Only the pass in progress is cancelled; queued items stay for later iterations. With
        /// wait set, the call blocks until the loop clears mScanningAllowed, and any exception from
        /// the wait is swallowed.
        /// </summary>
        public virtual void StopScan(bool wait)
        {
            otLogger.Instance().LogInfo("Annotation Updater Stop Requested".PrintF());
            lock (mCancelCurrentUpdateTokenLock)
            {
                if (mCancelCurrentUpdateToken != null)
                {
                    mCancelCurrentUpdateToken.RequestCancel();
                }
            }
            
            if (wait)
            {
                try
                {
                    lock (mServiceLoopDoneCondition)
                    {
                        while (mScanningAllowed)
                        {
                            Monitor.Wait(mServiceLoopDoneCondition);
                        }
                    }
                }
                catch (Exception e)
                {
                    
                }
            }
        }
        
        //-------------------------------------------------------------------------
        //  Returns:  void
        //-------------------------------------------------------------------------
        protected virtual void fixupMissingLocationInfos()
        {
            // Adds the version-info records that are missing for annotation locations. Each one
            // takes the location's own product timestamp.
            otAnnotationManager annotManager = otAnnotationManager.Instance();
            otManagedDataContext context = annotManager.GetManagedDataContext();
            
            otString annotationTableName = otAnnotationLocation.TableName();
            otString versionInfoTableName = otAnnotationLocationVersionInfo.TableName();
            // This is the column of the mapping between locations and version info that holds the
            // location id. The NOT IN subquery below uses it.
            otString mappingLocationColName = new otManagedDataMappingTableStrings(annotationTableName, versionInfoTableName, otAnnotationManager.DataModel()).GetMappingColNameBasedOnTableName(annotationTableName);
            
            // Selects locations that have a positive product id and product timestamp but no row
            // in the version-info table.
            otString qs = otString.CreateStringWithFormat("SELECT id FROM %1$@ WHERE %2$@ > 0 AND %3$@ > 0 AND id NOT IN                                                                  (SELECT %4$@ FROM %5$@)", annotationTableName.ToPlatformString(), otAnnotationLocation.PRODUCT_ID_COL, otAnnotationLocation.PRODUCT_TIMESTAMP_COL, mappingLocationColName.ToPlatformString(), versionInfoTableName.ToPlatformString());
            otFetchRequest fr = new otFetchRequest(annotationTableName);
            fr.SetSelectStatement(qs, null);
            
            qs = null;
            
            otArray<otInt64> locationIds = context.PerformFetchRequest(fr);
            fr = null;
            
            // The pass token is checked before the loop and on every step. A cancel leaves the
            // rows already handled with their new version info and skips the rest.
            if (locationIds != null && !mCancelCurrentUpdateToken.CancelRequested())
            {
                int n = locationIds.Length();
                for (int i = 0; !mCancelCurrentUpdateToken.CancelRequested() && i < n; i++)
                {
                    otInt64 locationId = locationIds.GetAt(i);
                    // Null or non-positive ids are skipped without counting as an error.
                    if (locationId != null && locationId.GetValue() > 0)
                    {
                        otAnnotationLocation location = new otAnnotationLocation(locationId.GetValue(), annotManager);
                        
                        otAnnotationLocationVersionInfo.AddVersionInfoForLocationAndProductTimestampWithManager(annotManager, location.GetObjectId(), location.GetProductTimestamp());
                        
                        location = null;
                    }
                }
            }
        }
        
        //-------------------------------------------------------------------------
        //  Returns:  (bool)
        //-------------------------------------------------------------------------
        protected virtual bool updateAnnotationsBasedOnSequenceNumber()
        {
            // get the documents we know about from ps_annotations and get any records
            // with a sequence number greater than our sequence number
            bool updatedSuccessfully = false;

            // Updates annotations in the products whose synced annotation records are newer than
            // the stored updater sequence number. The sequence number is then raised only if every
            // product updated cleanly.
            otManagedDataContext context = otAnnotationManager.Instance().GetManagedDataContext();

            otString annotationTableName = otAnnotation.TableName();
            long sequenceNumber = otAnnotationManager.Instance().GetAnnotationUpdaterSequenceNumber();
            
            // we need to become updated to the currently known sync high water mark
            otString qs = otString.CreateStringWithFormat("SELECT DISTINCT %1$@.%2$@ FROM %3$@,%4$@ WHERE                                                                  %5$@.%6$@ > ? AND                                                                  %7$@.%8$@ == %9$@.id AND                                                                  %10$@.%11$@ == \"%12$@\" AND                                                                  (%13$@ != 0 AND %14$@ IS NOT NULL)", annotationTableName.ToPlatformString(), "docid", annotationTableName.ToPlatformString(), "__0_syncable_items__", "__0_syncable_items__", "sequence_number", annotationTableName.ToPlatformString(), "syncable_item_id", "__0_syncable_items__", "__0_syncable_items__", "referring_table", annotationTableName.ToPlatformString(), "docid", "docid");
            
            // The query returns the distinct non-zero, non-null docid values of annotation rows.
            // It keeps rows whose syncable-item record refers to the annotation table and has a
            // sequence number above the bound value.
            otSQLArgs bindVars = new otSQLArgs();
            bindVars.AddInt64(sequenceNumber);
            
            otFetchRequest fr = new otFetchRequest();
            fr.SetSelectStatement(qs, bindVars);
            
            otArray<otInt64> docIds = context.PerformFetchRequest(fr);
            fr = null;
            
            if (docIds != null && !mCancelCurrentUpdateToken.CancelRequested())
            {
                int n = docIds.Length();
                for (int i = 0; !mCancelCurrentUpdateToken.CancelRequested() && i < n; i++)
                {
                    otInt64 productId = docIds.GetAt(i);
                    if (productId != null && productId.GetValue() > 0)
                    {
                        // Stored docids are converted to product ids before the library lookup.
                        long prodId = LibraryIdentifierConverter.GetProductIdFrom_DeprecatedDocId(productId.GetValue());
                        otDocument refDoc = otLibrary.Instance().GetDocumentFromProductId(prodId);
                        // Products missing from the library or not downloaded are skipped and do
                        // not count as failures. Only a product update that returns false sets the
                        // flag.
                        if (refDoc != null && refDoc.IsDownloaded() && !updateOutdatedAnnotationsForProduct(prodId))
                        {
                            // we may have updated some annots in this product, so do not bump seq if this is true
                            updatedSuccessfully = true;
                        }

                    }
                }
            }
            
            // this call needs to follow ^^^ because it requires annots to be updated
            // for the user notes index in the search context
            updateOutdatedBCVAnnotations();
            
            // Now if we've updated everything we know, bump our sequence number up to the
            // current known sync high water mark
            if (!updatedSuccessfully)
            {
                otAnnotationManager.Instance().BumpAnnotationUpdaterSequenceNumber();
            }
            
            qs           = null;
            bindVars     = null;
            
            // Returns true when no downloaded product failed, including when there were no
            // documents to update.
            return !updatedSuccessfully;
        }
        
        //-------------------------------------------------------------------------
        //  Returns:  void
        //-------------------------------------------------------------------------
        protected virtual void performAllUpdateActions()
        {
            // Runs every repair and update step in order. The location-info fixup runs only when
            // the updater is out of sync. The BCV fixup runs once and is then marked done. The
            // phrase fixup, the BCV annotation update and the update of all installed products run
            // every time, and the sequence number is raised whatever the results.
            otLogger.Instance().LogInfo("Annotation Updater Performing Actions...".PrintF());
            // The full pass gets a fresh token here, so a cancel issued on the old token before
            // this point is not seen by the steps below.
            mCancelCurrentUpdateToken = null;
            mCancelCurrentUpdateToken = new otCancelationToken();

            if (!otAnnotationManager.Instance().IsAnnotationUpdaterInSync())
            {
                fixupMissingLocationInfos();
            }
            
            if (!otAnnotationManager.Instance().IsMissingBCVFixupDone())
            {
                fixupMissingBCV();
                // The fixup has no result and no cancellation check, so it is marked done as soon
                // as it returns.
                otAnnotationManager.Instance().SetBCVFixupDone();
            }
            
            fixupMissingPhrases();
            updateOutdatedBCVAnnotations();
            updateOutdatedAnnotationsForAllInstalledProducts();
            // The bump does not depend on the product results, unlike the sequence-number pass.
            otAnnotationManager.Instance().BumpAnnotationUpdaterSequenceNumber();
        }
        
        //-------------------------------------------------------------------------
        //  Description: This can be fixed once on the upgrade for pre-4.5 records
        //-------------------------------------------------------------------------
        protected virtual void fixupMissingPhrases()
        {
            // Fills in the missing start and end phrases in two stages, first on location rows and
            // then on annotation rows. There is no cancellation check, so both stages run to the
            // end of their cursors.
            otString qs;
            otManagedDataContext context = otAnnotationManager.Instance().GetManagedDataContext();
            
            // The first query finds locations that lack a start or end phrase but have both word
            // indexes and a block hash, and a positive invalid-recovery value.
            qs = otString.CreateStringWithFormat("SELECT id FROM %1$@ WHERE "
                + "(%2$@ IS NULL OR %3$@ IS NULL) AND "
                + "%4$@ IS NOT NULL AND "
                + "%5$@ IS NOT NULL AND "
                + "%6$@ IS NOT NULL AND "
                + "%7$@ IS NOT NULL AND "
                + "%8$@ > 0",
                otAnnotationLocation.TableName().ToPlatformString(),
                otAnnotationLocation.START_PHRASE_COL,
                otAnnotationLocation.END_PHRASE_COL,
                otAnnotationLocation.WORD_INDEX_BEGIN_COL,
                otAnnotationLocation.WORD_INDEX_END_COL,
                otAnnotationLocation.BLOCK_HASH_COL,
                otAnnotationLocation.INVALID_RECOVERY_COL,
                otAnnotationLocation.INVALID_RECOVERY_COL);
            
            ISQLCursor cursor = context.GetAccessor().CreateCursorFromQuery(qs);
            // A null cursor skips the loop. A location whose phrases cannot be set is logged and
            // left as it is.
            while (cursor != null && cursor.Next())
            {
                long locationId = cursor.GetInt64AtCol(0);
                if (!otAnnotationLocation.AttemptToSetStartAndEndPhrase(locationId, false))
                {
                    otLogger.Instance().LogError((string)otString.StringWithFormat("Failed to set phrase start/end on annotation location %1$lli", locationId));
                }
            }
            qs = null;
            cursor = null;
            
            // this part can only be fixed after the above, since it depends on the presence
            // of annotationLocations >= (v16)
            qs = otString.CreateStringWithFormat("SELECT id FROM %1$@ WHERE "
                + "(%2$@ IS NULL OR %3$@ IS NULL) AND "
                + "id IN "
                + "(SELECT annotation_id FROM %4$@ WHERE "
                + "%5$@ IS NOT NULL AND %6$@ IS NOT NULL)",
                otAnnotation.TableName().ToPlatformString(),
                "start_phrase",
                "end_phrase",
                otAnnotationLocation.TableName().ToPlatformString(),
                otAnnotationLocation.START_PHRASE_COL,
                otAnnotationLocation.END_PHRASE_COL);
            // The second query takes annotations that still lack phrases but are linked to
            // locations that now have both. Their deprecated location info is then refreshed from
            // those locations.
            cursor = context.GetAccessor().CreateCursorFromQuery(qs);
            while (cursor != null && cursor.Next())
            {
                long annotationId = cursor.GetInt64AtCol(0);
                otAnnotation annotation = new otAnnotation(annotationId, otAnnotationManager.Instance());
                annotation.Update_DeprecatedLocationInfo();
            }
            
            qs = null;
            cursor = null;
        }
        
        //-------------------------------------------------------------------------
        //  Description: This can be fixed once on the upgrade for pre-v11 records
        //-------------------------------------------------------------------------
        protected virtual void fixupMissingBCV()
        {
            // Fills in the deprecated book, chapter and verse fields of annotations from their
            // linked locations.
            otAnnotationManager annotManager = otAnnotationManager.Instance();
            otManagedDataContext context = annotManager.GetManagedDataContext();
            
            otString tableName = otAnnotation.TableName();
            // The left mapping column links location rows back to their annotation's id. The
            // EXISTS clause below uses it.
            otString mappingColName = annotManager.GetMappingTableStringsForTables(tableName, otAnnotationLocation.TableName()).GetLeftMappingColName();
            
            // Selects annotations with neither a docid nor a book begin that have at least one
            // linked location with a book begin.
            otString qs = otString.CreateStringWithFormat("SELECT id FROM %1$@ WHERE "
                + "%2$@ IS NULL AND %3$@ IS NULL AND "
                + "EXISTS (SELECT id FROM %4$@ WHERE %5$@ = %6$@.id "
                + "AND %7$@ IS NOT NULL)",
                tableName.ToPlatformString(),
                "docid",
                "book_begin",
                otAnnotationLocation.TableName().ToPlatformString(),
                mappingColName.ToPlatformString(),
                tableName.ToPlatformString(),
                otAnnotationLocation.BOOK_BEGIN_COL);
            
            ISQLCursor cursor = context.GetAccessor().CreateCursorFromQuery(qs);
            while (cursor != null && cursor.Next())
            {
                long annotId = cursor.GetInt64AtCol(0);
                // Rows that the managed context marks as deleted are skipped, so they are not
                // built into objects or updated.
                bool b = context.IsObjectWithIdInTableDeleted(annotId, tableName);
                if (!b)
                {
                    otAnnotation annot = new otAnnotation(annotId, annotManager);
                    annot.Update_DeprecatedLocationInfo();
                }
            }
            
            qs = null;
            cursor = null;
        }
        
        //-------------------------------------------------------------------------
        //  Returns:  (bool)
        //-------------------------------------------------------------------------
        protected virtual bool updateOutdatedAnnotationsForAllInstalledProducts()
        {
            // Updates every installed product in turn and returns true only if none failed. There
            // is no cancel check here, but after a cancel each product with outdated annotations
            // reports failure from its own check, so the result is false.
            bool updatedSuccessfully = false;    
            otArray<otInt64> docIds = otLibrary.Instance().GetAllInstalledProductIds();
            if (docIds != null)
            {
                otInt64 productId = null;
                for (int i = 0; i < docIds.Length(); i++)
                {
                    productId = docIds.GetAt(i);
                    if (!updateOutdatedAnnotationsForProduct(productId.GetValue()))
                    {
                        updatedSuccessfully = true;
                    }
                }
            }
            return !updatedSuccessfully;
        }
        
        //-------------------------------------------------------------------------
        //  Returns:  (bool)
        //-------------------------------------------------------------------------
        protected virtual bool updateOutdatedBCVAnnotations()
        {
            // Gives verse-based annotations a location built from their deprecated book, chapter
            // and verse fields. The flag is named updatedSuccessfully but is set on failure, and
            // the method returns its inverse.
            bool updatedSuccessfully = false;
            int updatedAnnotationsCount = 0;
            otAnnotationManager annotManager = otAnnotationManager.Instance();
            otArray<otInt64> annotIds = otAnnotationUpdater.GetOutdatedBCVAnnotationsToUpdate();
            if (annotIds != null && !mCancelCurrentUpdateToken.CancelRequested())
            {
                long annotId;
                otInt64 annotIdObj;
                otAnnotation annot;
                long locationId;
                otAnnotationLocation dummyLocation;
                int n = annotIds.Length();
                for (int i = 0; !mCancelCurrentUpdateToken.CancelRequested() && i < n; i++)
                {
                    annotIdObj = annotIds.GetAt(i);
                    if (annotIdObj != null)
                    {
                        annotId = annotIdObj.GetValue();
                        annot = annotManager.CreateExistingManagedAnnotationHavingId(annotId);
                        if (annot != null)
                        {
                            // The location id is derived from the annotation id and its deprecated
                            // range. A location that already has that id is reused, and otherwise
                            // one is created with it.
                            locationId = otAnnotationLocation.GetIUIDForVerseBaseAnnotationAt(annot.GetObjectId(), annot.Get_DeprecatedBookBegin(), annot.Get_DeprecatedChapterBegin(), annot.Get_DeprecatedVerseBegin(), annot.Get_DeprecatedBookEnd(), annot.Get_DeprecatedChapterEnd(), annot.Get_DeprecatedVerseEnd());
                            dummyLocation = annotManager.CreateExistingManagedAnnotationLocationHavingId(locationId);
                            if (dummyLocation == null)
                            {
                                dummyLocation = annotManager.CreateNewManagedAnnotationLocationWithId(locationId);
                            }
                            
                            if (dummyLocation != null)
                            {
                                dummyLocation.SetBookBegin(annot.Get_DeprecatedBookBegin());
                                dummyLocation.SetChapterBegin(annot.Get_DeprecatedChapterBegin());
                                dummyLocation.SetVerseBegin(annot.Get_DeprecatedVerseBegin());
                                // An end book of 0 or less collapses the range to its begin verse.
                                // For example, a begin of 1:2:3 with book end 0 stores the end as
                                // 1:2:3.
                                if (annot.Get_DeprecatedBookEnd() > 0)
                                {
                                    dummyLocation.SetBookEnd(annot.Get_DeprecatedBookEnd());
                                    dummyLocation.SetChapterEnd(annot.Get_DeprecatedChapterEnd());
                                    dummyLocation.SetVerseEnd(annot.Get_DeprecatedVerseEnd());
                                }
                                else
                                {
                                    dummyLocation.SetBookEnd(annot.Get_DeprecatedBookBegin());
                                    dummyLocation.SetChapterEnd(annot.Get_DeprecatedChapterBegin());
                                    dummyLocation.SetVerseEnd(annot.Get_DeprecatedVerseBegin());
                                }
                                // A failed save or association counts as a failure; only when both
                                // succeed is the annotation counted as updated.
                                if (dummyLocation.Save() && annotManager.AssociateManagedDataObjects(annot, dummyLocation))
                                {
                                    updatedAnnotationsCount++;
                                }
                                else
                                {
                                    updatedSuccessfully = true;
                                }
                                dummyLocation = null;
                            }
                            else
                            {
                                otLogger.Instance().LogError("otAnnotationUpdaterTask::updateOutdatedBCVAnnotations - Failed to create an annotation location");
                                updatedSuccessfully = true;
                            }
                            
                            // The flag is never reset, so after the first failure no later
                            // annotation in this pass posts AddedAnnotationData.
                            if (!updatedSuccessfully)
                            {
                                otNotificationCenter.Instance().PostNotification(this, "AddedAnnotationData", annot);
                            }
                        }
                    }
                }
            }
            // Returns true when nothing failed, which includes a null list or a pass cancelled
            // before the loop.
            return !updatedSuccessfully;
        }
        
        
        //-------------------------------------------------------------------------
        //  Returns:  (bool)
        //  Arguments:  productId - (long textType)
        //-------------------------------------------------------------------------
        protected virtual bool updateOutdatedAnnotationsForProduct(long productId)
        {
            // This counter is incremented when the product's annotations could not all be updated,
            // so the method returns false on failure or cancellation.
            int updatedAnnotationsCount = 0;
            // When a product has no outdated annotations, the document is not looked up and the
            // result is true.
            otArray<otInt64> annotIds = otAnnotationUpdater.GetOutdatedWordBasedAnnotationsForProduct(productId);
            if (annotIds != null && annotIds.Length() > 0)
            {
                // refDoc may be null if the product is not in the library. That counts as a
                // failure and nothing is updated.
                otDocument refDoc = otLibrary.Instance().GetDocumentFromProductId(productId);
                // Short-circuiting means a missing document counts as a failure without an update
                // attempt.
                if (refDoc == null || !updateOutdatedAnnotationsWithReferringDocument(annotIds, refDoc))
                {
                    updatedAnnotationsCount++;
                }
                refDoc = null;
            }
            return (updatedAnnotationsCount == 0);
        }
        
        //-------------------------------------------------------------------------
        //  Description: Makes a best guess about whether the annotation needs an
        //               update, if so, posts a notification so the ui responds
        //-------------------------------------------------------------------------
        protected virtual bool annotationNeedsUpdate(otAnnotation annotation)
        {
            // Only the first location's product picks the main EPub whose block index is searched.
            // A null annotation returns false. An annotation with no locations, or whose EPub or
            // block index is missing, returns true.
            bool needsUpdate = false;
            if (annotation != null)
            {
                otArray<otAnnotationLocation> locations = annotation.GetAnnotationLocations(false);
                if (locations != null && locations.Length() > 0)
                {
                    bool needsInvalidation = false;
                    otAnnotationLocation location = locations.GetAt(0);
                    if (location != null)
                    {
                        otEPubResource epub = otLibrary.Instance().GetMainEPubFromProductId(location.GetProductId());
                        if (epub != null)
                        {
                            otEPubBlockIndex bIndex = epub.GetBlockIndex();
                            if (bIndex != null)
                            {
                                // The loop stops at the first location whose block hash is still
                                // in the index. Only that location gets version info stamped with
                                // the EPub build time, and a change notification is posted for the
                                // annotation.
                                for (int i = 0; !needsInvalidation && i < locations.Length(); i++)
                                {
                                    otAnnotationLocation location1 = locations.GetAt(i);
                                    if (location1 != null)
                                    {
                                        otString hash = location1.GetBlockHash();
                                        if (hash != null && bIndex.GetBlockWithHash(hash) != null)
                                        {
                                            otAnnotationLocationVersionInfo.AddVersionInfoForLocationAndProductTimestamp(location1.GetObjectId(), epub.GetBuildTimeStamp());
                                            needsInvalidation = true;
                                            otNotificationCenter.Instance().PostNotification(this, "ChangedManagedDataObject", annotation);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Finding a matching block means the stored location still fits the current
                    // book, so no update is reported.
                    needsUpdate = !needsInvalidation;
                }
                else
                {
                    needsUpdate = true;
                }
            }
            return needsUpdate;
        }
        
        //-------------------------------------------------------------------------
        //  Returns:  (bool)
        //  Arguments:  annotationIds - (otArray<otInt64>)
        //              refDocument - (otDocument)
        //-------------------------------------------------------------------------
        protected virtual bool updateOutdatedAnnotationsWithReferringDocument(otArray<otInt64> annotationIds, otDocument refDocument)
        {
            // Sorts the given annotations into three groups. Those that need no update count as
            // done. Those with a deprecated docid and a positive record begin are batched for
            // mUpdater. The rest are marked updated with an empty word location for the document's
            // product and counted as failed.
            bool updatedSuccessfully = false;
            if (annotationIds != null && !mCancelCurrentUpdateToken.CancelRequested())
            {
                int numAnnotationsFailedToUpdate = 0;
                int numAnnotationsErroneousUpdated = 0;
                otAnnotationManager annotManager = otAnnotationManager.Instance();
                
                int n = annotationIds.Length();
                otMutableArray<otAnnotation> wordAnnotsToUpdate = new otMutableArray<otAnnotation>();
                for (int i = 0; !mCancelCurrentUpdateToken.CancelRequested() && i < n; i++)
                {
                    otInt64 anId = annotationIds.GetAt(i);
                    if (anId != null)
                    {
                        // Ids with no existing annotation are counted in neither total, so they
                        // make the result false.
                        otAnnotation annot = annotManager.CreateExistingManagedAnnotationHavingId(anId.GetValue());
                        if (annot != null)
                        {
                            if (!annotationNeedsUpdate(annot))
                            {
                                numAnnotationsErroneousUpdated++;
                                continue;
                            }
                            
                            if (annot.Get_DeprecatedDocId() != 0 && annot.Get_DeprecatedRecordBegin() > 0)
                            {
                                wordAnnotsToUpdate.Append(annot);
                            }
                            else
                            {
                                // likely v6 or v7 annotation or all docs/annots scan.. pretend it
                                // was already updated
                                otEPubWordLocation locationToSave = new otEPubWordLocation(refDocument.GetProductId());
                                annotManager.AnnotationUpdated(annot, locationToSave, locationToSave);
                                locationToSave = null;
                                numAnnotationsFailedToUpdate++;
                            }
                        }
                        annot = null;
                    }
                }
                // The batch is sent once with the pass token, and all of it is added to the done
                // count whatever the updater does with each annotation.
                if (!mCancelCurrentUpdateToken.CancelRequested() && wordAnnotsToUpdate.Length() > 0)
                {
                    mUpdater.UpdateAnnotationsInDocument(wordAnnotsToUpdate, refDocument, mCancelCurrentUpdateToken);
                    numAnnotationsErroneousUpdated += wordAnnotsToUpdate.Length();
                }
                wordAnnotsToUpdate = null;
                
                // For example, 5 ids with 2 needing no update, 2 batched and 1 legacy give 4 done
                // and 1 failed, so the result is false. A cancel during the loop leaves the done
                // count below the input length, which also gives false.
                updatedSuccessfully = (numAnnotationsErroneousUpdated == annotationIds.Length() && numAnnotationsFailedToUpdate == 0);
                
                otLogger.Instance().LogInfo("Annotation Updater updated %1$d annotations successfully".PrintF(numAnnotationsErroneousUpdated));
                if (numAnnotationsFailedToUpdate > 0)
                {
                    otLogger.Instance().LogWarning("Annotation failed to update %1$d annotations.".PrintF(numAnnotationsFailedToUpdate));
                }
                
            }
            return updatedSuccessfully;
        }
        
        //-------------------------------------------------------------------------
        //  Returns:  (bool)
        //  Arguments:  annotationId - (long textType)
        //-------------------------------------------------------------------------
        protected virtual bool updateOutdatedAnnotation(long annotationId)
        {
            // Runs the shared update on a one-element array. The result is false when the
            // annotation or its product document cannot be found.
            bool updatedSuccessfully = false;
            otAnnotation annot = otAnnotationManager.Instance().CreateExistingManagedAnnotationHavingId(annotationId);
            if (annot != null)
            {
                long productId = annot.GetProductId();
                otDocument refDoc = otLibrary.Instance().GetDocumentFromProductId(productId);
                if (refDoc != null)
                {
                    otArray<otInt64> annotArray = otArray<otInt64>.CreateArrayFromObject(new otInt64(annotationId));
                    updatedSuccessfully = updateOutdatedAnnotationsWithReferringDocument(annotArray, refDoc);
                    annotArray = null;
                }
                refDoc = null;
            }
            return updatedSuccessfully;
        }
        
        public override string TaskName()
        {
            return "com.ralvolia.biblestudy.annotations.annotationUpdaterTask";
        }
    }
}
