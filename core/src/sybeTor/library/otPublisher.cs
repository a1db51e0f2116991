/*
 * Represents one row of the publishers table as a managed data object, with typed accessors for
 * the name, website and a separate publisher id column. The static factories first check for a
 * manager with a usable managed-data context. They then either create the row or confirm that it
 * exists before wrapping it. TableModel lazily builds the column schema that the factories and the
 * constructor rely on. GetDocuments turns the publisher's associated ids into a sorted list of
 * documents and caches it. Every instance subscribes to library change notifications when
 * constructed, and HandleNotification drops that cache when document or library-wide changes
 * arrive.
 */
using System;
using System.Linq;

using core.otData.managedData;
using core.talleVia.logging;
using core.talleVia.types;
using core.talleVia.util;
using core.otData.sql;
using core.talleVia.application;
using core.sybeTor.library.util;
using core.talleVia.prideDexs;

namespace core.sybeTor.library
{
    internal class otPublisher : otManagedData
    {
        /// <summary>
        /// Built once by TableModel() and shared by every instance; GetTableName reads it directly.
        /// </summary>
        internal static otTableModel mTableModel = null;

        internal static string TABLE_NAME_WCHAR = "publishers";

        internal static string NAME_COL_WCHAR = "name";

        internal static string WEBSITE_COL_WCHAR = "website";

        internal static string PUBLISHER_ID_COL_WCHAR = "publisher_id";

        /// <summary>
        /// Library that owns this publisher; GetDocuments uses it to look up associated ids and
        /// documents. The parameterless constructor leaves it null.
        /// </summary>
        private otLibrary mManager;

        /// <summary>
        /// Cached, sorted result of GetDocuments; null means the list has not been loaded yet or
        /// has been invalidated. It is stored and cleared under mLock.
        /// </summary>
        private otMutableArray<otDocument> mDocuments;

        /// <summary>
        /// Helper method used only for documentation conversion purposes.
        /// It is not meant to exist in the final C# implementation of otData!
        /// </summary>
        private void convHelper()
        {
        }

        /// <summary>
        /// Strings   
        /// 
        /// NAME_COL_WCHAR - readonly
        /// WEBSITE_COL_WCHAR - readonly
        /// TABLE_NAME_WCHAR - readonly
        /// PUBLISHER_ID_COL_WCHAR - readonly
        /// </summary>
        internal virtual otString GetName()
        {
            otString result;

            result = getStringAtColumnNamed(NAME_COL_WCHAR);

            return result;
        }

        internal virtual void SetName(otString Name)
        {
            putStringAtColumnNamed(NAME_COL_WCHAR, Name);
        }

        /// <summary>
        /// Wraps the platform string in an otString and delegates to the otString overload, so both
        /// overloads write the same column.
        /// </summary>
        internal virtual void SetName(string Name)
        {
            var Name_otStr = otString.CreateString(Name);

            SetName(Name_otStr);

            Name_otStr = null;
        }

        internal virtual otString GetWebsite()
        {
            otString result;

            result = getStringAtColumnNamed(WEBSITE_COL_WCHAR);

            return result;
        }

        internal virtual void SetWebsite(otString Website)
        {
            putStringAtColumnNamed(WEBSITE_COL_WCHAR, Website);
        }

        internal virtual void SetWebsite(string Website)
        {
            var Website_otStr = otString.CreateString(Website);

            SetWebsite(Website_otStr);

            Website_otStr = null;
        }

        /// <summary>
        /// Reads the publisher_id column, which is separate from the managed object's own id. The
        /// creating factory uses publisherId as the row id and writes only the name column, so this
        /// column is not filled in by that factory.
        /// </summary>
        internal virtual long GetPublisherId()
        {
            long result;

            result = getInt64AtColumnNamed(PUBLISHER_ID_COL_WCHAR);

            return result;
        }

        internal virtual void SetPublisherId(long PublisherId)
        {
            putInt64AtColumnNamed(PUBLISHER_ID_COL_WCHAR, PublisherId);
        }

        /// <summary>
        /// Only sets up the document cache and the notification subscription; no table name or
        /// context reaches the base, and mManager stays null.
        /// </summary>
        public otPublisher()
        {
            _init();
        }

        /// <summary>
        /// Resolving TableName() here builds the static table model on first use; the context comes
        /// from the manager, or is null when no manager is given.
        /// </summary>
        public otPublisher(long iuid, otLibrary manager)
            : base(iuid, TableName(), (manager != null) ? manager.GetManagedDataContext() : null)
        {
            mManager = manager;

            _init();
        }

        private void _init()
        {
            mDocuments = null;
            // Subscribes this instance so HandleNotification receives library change events; both
            // constructors run this.
            otNotificationCenter.Instance().RegisterObjectForNotification(this, "Core_LibraryChangedEvent");
        }

        /// <summary>
        /// This is the constructor that should be used for new instances.
        /// This ensures that both our PDO object and the underlying database record are created properly.
        /// </summary>
        /// <param name="publisherId">a valid publisher ID</param>
        /// <param name="name">a valid nonempty name</param>
        /// <returns>new Publisher</returns>
        public static otPublisher GetNewPublisherWithIdAndName(long publisherId, otString name)
        {
            otPublisher result;

            // Uses the shared library instance as the manager.
            result = GetNewPublisherWithIdAndNameWithManager(otLibrary.Instance(), publisherId, name);

            return result;
        }

        public static otPublisher GetNewPublisherWithIdAndNameWithManager(otLibrary manager, long publisherId, otString name)
        {
            otPublisher result = null;

            if (manager != null)
            {
                var context = manager.GetManagedDataContext();

                if (context != null)
                {
                    // Rejects ids of zero or below and null or empty names. For example,
                    // publisherId 0 or an empty name returns null without touching the database or
                    // firing an event.
                    bool valid = ((publisherId > (long)0) && (name != null) && (name.Length() > 0));

                    if (valid)
                    {
                        var mValues = new otSQLContentValues();

                        // Only the name column goes into the insert; website and publisher_id are
                        // left to the setters.
                        mValues.AppendStringValue(NAME_COL_WCHAR, name);

                        // The row is created with publisherId as its object id, and the wrapper is
                        // built only when the context reports success.
                        if (context.CreateNewManagedDataWithIdInTableWithValues(publisherId, TableName(), mValues))
                        {
                            result = new otPublisher(publisherId, manager);
                        }

                        // Fires whenever the inputs passed validation, whether or not the insert
                        // succeeded.
                        manager.FireLibraryChangedEvent("LibraryChangePublisherAdded", publisherId);

                        mValues = null;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// This is the constructor that is to be used for expressing existing objects already known to be in the database
        /// </summary>
        /// <param name="rowId">the ID of the object</param>
        /// <returns></returns>
        public static otPublisher GetExistingPublisher(long rowId)
        {
            otPublisher result;

            result = GetExistingPublisherWithManager(otLibrary.Instance(), rowId);

            return result;
        }

        /// <summary>
        /// This is the constructor that is to be used for expressing existing objects already known to be in the database
        /// </summary>
        /// <param name="rowId">the ID of the object</param>
        /// <param name="manager">the library manager to associate with the context</param>
        /// <returns>the Publisher</returns>
        public static otPublisher GetExistingPublisherWithManager(otLibrary manager, long rowId)
        {
            otPublisher result = null;

            if (manager != null)
            {
                var context = manager.GetManagedDataContext();

                if (context != null)
                {
                    // Wraps the id only when the context finds a row for it in this table;
                    // otherwise the result stays null.
                    if (context.ObjectExistsWithIdInTable(rowId, TableName()))
                    {
                        result = new otPublisher(rowId, manager);
                    }
                }
            }

            return result;
        }

        public override otString GetTableName()
        {
            // Reads the static model directly rather than through TableModel(); the two-argument
            // constructor has already built it via TableName().
            return mTableModel.GetTableName();
        }

        public static otString TableName()
        {
            otString result;

            result = TableModel().GetTableName();

            return result;
        }

        /// <summary>
        /// Builds the schema on the first call: three optional, non-unique columns with no
        /// defaults, where name and website are strings and publisher_id is a 64-bit integer.
        /// </summary>
        public static otTableModel TableModel()
        {
            if (mTableModel == null)
            {
                mTableModel = new otTableModel(TABLE_NAME_WCHAR, false);

                var mAtt_Name = new otTableModelAttribute();
                mAtt_Name.SetName(NAME_COL_WCHAR);
                mAtt_Name.SetType(otDataModel.MODEL_TYPE_STRING);
                mAtt_Name.SetOptional(true);
                mAtt_Name.SetUnique(false);
                mTableModel.AddAttribute(mAtt_Name);
                mAtt_Name = null;

                var mAtt_Website = new otTableModelAttribute();
                mAtt_Website.SetName(WEBSITE_COL_WCHAR);
                mAtt_Website.SetType(otDataModel.MODEL_TYPE_STRING);
                mAtt_Website.SetOptional(true);
                mAtt_Website.SetUnique(false);
                mTableModel.AddAttribute(mAtt_Website);
                mAtt_Website = null;

                var mAtt_PublisherID = new otTableModelAttribute();
                mAtt_PublisherID.SetName(PUBLISHER_ID_COL_WCHAR);
                mAtt_PublisherID.SetType(otDataModel.MODEL_TYPE_INT64);
                mAtt_PublisherID.SetOptional(true);
                mAtt_PublisherID.SetUnique(false);
                mTableModel.AddAttribute(mAtt_PublisherID);
                mAtt_PublisherID = null;
            }

            return mTableModel;
        }

        /// <summary>
        /// Collections   
        /// 
        /// me_Documents - readonly
        /// </summary>
        /// <returns></returns>
        public virtual otArray<otDocument> GetDocuments()
        {
            // Works on a local copy of the cache reference, so a concurrent ClearCachedData cannot
            // null it partway through the method.
            var documents = mDocuments;

            if (documents == null)
            {
                // Returns the unsorted ids of user document details linked to this publisher; each
                // one is mapped below through its product id to a document.
                var mUDDIDs = mManager.GetAssociatedObjectIds(this, otDocument.TableName(), otManagedDataManager.MANAGED_DATA_IGNORE_SORT);

                if (mUDDIDs != null)
                {
                    // An empty id list returns null at once without caching, so the next call
                    // queries again. A null list also ends with a null result and nothing cached.
                    if (mUDDIDs.Length() > 0)
                    {
                        documents = new otMutableArray<otDocument>();
                        int loop = mUDDIDs.Length();

                        for (int i = 0; i < loop; i++)
                        {
                            var mUDDID = mUDDIDs.GetAt(i);
                            if (mUDDID != null)
                            {
                                var mUDDocDetail = otUserDocumentDetail.CreateExistingUserDocumentDetailHavingId(mUDDID.GetValue(), mManager);

                                // A detail row that no longer exists, or a product id the library
                                // cannot map to a document, is skipped.
                                var mDoc = (mUDDocDetail == null) ? null : mManager.GetDocumentFromProductId(mUDDocDetail.GetProductId());

                                if (mDoc != null)
                                {
                                    // Documents hidden on this device are left out, so the cached
                                    // list reflects visibility at load time; the Hidden and
                                    // Unhidden events clear it.
                                    if (!mDoc.IsHiddenOnThisDevice())
                                    {
                                        documents.Append(mDoc);
                                    }
                                }

                                mUDDocDetail = null;
                            }
                        }
                    }
                    else
                    {
                        return null;
                    }
                }

                if (documents != null)
                {
                    //sort the documents based on their comparable properties
                    documents.Sort();

                    // If another caller stored a list first, this caller's list is dropped and the
                    // stored one is returned, so all callers share one cached array.
                    lock (mLock)
                    {
                        if (mDocuments == null)
                        {
                            mDocuments = documents;
                        }
                        else
                        {
                            documents = null;
                            documents = mDocuments;
                        }
                    }
                }
            }

            return documents;
        }

        /// <summary>
        /// Forces the next GetDocuments call to rebuild the list from the database.
        /// </summary>
        public virtual void ClearCachedData()
        {
            lock (mLock)
            {
                mDocuments = null;
            }
        }

        public override void HandleNotification(otObject sender, string notificationName, otObject notificationData)
        {
            // All other notification names are ignored.
            if (notificationName == "Core_LibraryChangedEvent")
            {
                var updateInfo = notificationData as otLibraryChangedEventArgs;
                var updateType = updateInfo.GetUpdateType();

                // Only the document and library-wide update types tested below clear the cache.
                // Other types, including LibraryChangePublisherAdded, leave it in place.
                var updateId = updateInfo.GetDataId();
                //These changes must invalidate the document cache
                if ((updateType == "LibraryChangeDocumentAdded")
                || (updateType == "LibraryChangeDocumentRemoved")
                || (updateType == "LibraryChangeDocumentInstalled")
                || (updateType == "LibraryChangeDocumentHidden")
                || (updateType == "LibraryChangeDocumentUnhidden")
                || (updateType == "LibraryChangeInitialize")
                || (updateType == "LibraryChangeMigrateOldData"))
                {
                    ClearCachedData();
                }
            }
        }

        /// <summary>
        /// Returns a new collection object that wraps this publisher on each call.
        /// </summary>
        public virtual otPublisherDocumentsCollection GetDocumentsAsCollection()
        {
            return new otPublisherDocumentsCollection(this);
        }
    }
}
