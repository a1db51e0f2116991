/*
 * Two library collection classes supply document lists and titles to a windows-side collection
 * interface. The special collection picks one of three library queries by its display mode and
 * caches the resulting array. It drops that cache when a relevant library-change notification
 * arrives. The publisher collection asks its publisher for documents on every call and caches only
 * its title, which any library-change notification resets. Both register for library-change
 * notifications in their constructors and guard their cached fields with a mutex.
 */
using System;
using System.Collections.Generic;
using core.talleVia.types;
using core.talleVia.prideDexs;
using core.talleVia.application;
using core.sybeTor.library.util;
using core.talleVia.util;
using core.melreTor;
using core.talleVia.thread;
using core.pelmeTia;

namespace core.sybeTor.library
{
    /// <summary>
    /// A library-wide collection whose contents and title depend on one display mode: all books,
    /// not-installed documents, or all purchases.
    /// </summary>
    internal class otLibrarySpecialCollection : otObject, windows.ILibraryDocumentsCollection, ILibraryDocumentsCollection
    {
        /// <summary>
        /// The modes are the values 1, 2 and 4, but they are compared with ==, so a collection is
        /// in exactly one mode at a time.
        /// </summary>
        internal static int COLLECTION_DISPLAY_ALL_BOOKS = 1;
        internal static int COLLECTION_DISPLAY_ARCHIVED = 2;
        internal static int COLLECTION_DISPLAY_ALL_PURCHASES = 4;

        protected otString mCollectionName;
        protected int mCollectionDisplayMode;
        /// <summary>
        /// A null value means the list must be fetched again from the library on the next
        /// GetDocuments call.
        /// </summary>
        protected otArray<otDocument> mDocuments;

        /// <summary>
        /// This object is the target of every lock statement that guards mDocuments.
        /// </summary>
        protected otThreadMutex mLock;

        /// <summary>
        /// The explicit interface member converts the cached otArray into an IList of IDocument
        /// before handing it to the windows side.
        /// </summary>
        IList<IDocument> windows.ILibraryDocumentsCollection.GetDocuments(bool userSortIndexed)
        {
            return GetDocuments(userSortIndexed).SafeToList<otDocument,IDocument>(false);
        }

        string windows.ILibraryDocumentsCollection.GetCollectionTitle()
        {
            return (String)GetCollectionTitle();
        }

        void convHelper()
        {
        }


        public otLibrarySpecialCollection(int displayMode)
        {
            // Registering here lets library changes reach HandleNotification, which decides
            // whether the cached list must be discarded.
            otNotificationCenter.Instance().RegisterObjectForNotification(this,"Core_LibraryChangedEvent");

            mCollectionName = null;
            mDocuments = null;

            mLock = new otThreadMutex();

            // Setting the title and mode through SetDisplayMode means the constructor and later
            // mode changes follow the same path.
            SetDisplayMode(displayMode);
        }

        public virtual void ClearCachedData()
        {
            lock (mLock)
            {
                mDocuments = null;
            }
        }

        /// <summary>
        /// The library query runs outside the lock, and the result is stored only if no other
        /// thread stored one first. For example, if two threads both find the cache empty, both
        /// query, and the second to take the lock returns the first thread's array. An unknown mode
        /// leaves the result null, so the query is retried on every call.
        /// </summary>
        public virtual otArray<otDocument> GetDocuments(bool userSortIndexed)
        {
            // Reading the field once into a local keeps a concurrent ClearCachedData from changing
            // the value between the null check and the return.
            otArray<otDocument> documents = mDocuments;
            if (documents == null)
            {
                if (mCollectionDisplayMode == COLLECTION_DISPLAY_ALL_BOOKS)
                {
                    documents = otLibrary.Instance().GetAllVisibleAccountDocuments(userSortIndexed);
                }
                else if (mCollectionDisplayMode == COLLECTION_DISPLAY_ARCHIVED)
                {
                    documents = otLibrary.Instance().GetNotInstalledDocuments(true);
                }
                else if (mCollectionDisplayMode == COLLECTION_DISPLAY_ALL_PURCHASES)
                {
                    documents = otLibrary.Instance().GetAllPurchasedDocuments();
                }
                lock (mLock)
                {
                    if (mDocuments == null)
                    {
                        mDocuments = documents;
                    }
                    else
                    {
                        documents = mDocuments;
                    }
                }
            }

            return documents;
        }

        public virtual otString GetCollectionTitle()
        {
            return mCollectionName;
        }

        public virtual bool IsAllDocumentsCollection()
        {
            return true;
        }

        /// <summary>
        /// Both the not-installed mode and the all-purchases mode count as archived views.
        /// </summary>
        public virtual bool IsArchivedCollection()
        {
            return (mCollectionDisplayMode == COLLECTION_DISPLAY_ARCHIVED || mCollectionDisplayMode == COLLECTION_DISPLAY_ALL_PURCHASES);
        }

        public virtual bool IsFavoritesCollection()
        {
            return false;
        }

        public virtual bool IsUserGeneratedCollection()
        {
            return false;
        }

        /// <summary>
        /// The cache is cleared first so the previous mode's list is never returned under the new
        /// mode. A mode outside the three known values leaves the title null.
        /// </summary>
        public virtual void SetDisplayMode(int displayMode)
        {
            ClearCachedData();

            mCollectionName = null;
            mCollectionDisplayMode = displayMode;

            if (mCollectionDisplayMode == COLLECTION_DISPLAY_ALL_BOOKS)
            {
                mCollectionName = otString.CreateString(IoC.Get<ILocalization>().Localize("library_all_books"));
            }
            else if (mCollectionDisplayMode == COLLECTION_DISPLAY_ARCHIVED)
            {
                mCollectionName = otString.CreateString(IoC.Get<ILocalization>().Localize("library_not_installed"));
            }
            else if (mCollectionDisplayMode == COLLECTION_DISPLAY_ALL_PURCHASES)
            {
                mCollectionName = otString.CreateString(IoC.Get<ILocalization>().Localize("library_all_purchases"));
            }
        }

        public virtual int GetDisplayMode()
        {
            return mCollectionDisplayMode;
        }

        /// <summary>
        /// Initialize and migrate events clear the cache in every mode. Other change types are
        /// filtered by the current display mode.
        /// </summary>
        public override void HandleNotification(otObject sender, String notificationName, otObject notificationData)
        {
            if (notificationName == "Core_LibraryChangedEvent")
            {
                otLibraryChangedEventArgs libraryChanged = notificationData as otLibraryChangedEventArgs;
                String type = libraryChanged.GetUpdateType();
                long dataId = libraryChanged.GetDataId();

                if (type == "LibraryChangeMigrateOldData" || type == "LibraryChangeInitialize")
                {
                    ClearCachedData();
                }
                else if (mCollectionDisplayMode == COLLECTION_DISPLAY_ALL_BOOKS)
                {
                    // Only the all-books mode reacts to a category reorder, and only when the
                    // event's data id is -10.
                    if (dataId == -10L && type == "LibraryChangeCategoryReorder")
                    {
                        ClearCachedData();
                    }
                    else if (type == "LibraryChangeDocumentAdded" || type == "LibraryChangeDocumentRemoved" || type == "LibraryChangeDocumentHidden" || type == "LibraryChangeDocumentUnhidden" || type == "LibraryChangeDocumentInstalled")
                    {
                        ClearCachedData();
                    }
                }
                else if (mCollectionDisplayMode == COLLECTION_DISPLAY_ARCHIVED)
                {
                    // Adds, removes, installs, hiding and unhiding clear the not-installed list.
                    if (type == "LibraryChangeDocumentAdded" || type == "LibraryChangeDocumentRemoved" || type == "LibraryChangeDocumentInstalled" || type == "LibraryChangeDocumentHidden" || type == "LibraryChangeDocumentUnhidden")
                    {
                        ClearCachedData();
                    }
                }
                else if (mCollectionDisplayMode == COLLECTION_DISPLAY_ALL_PURCHASES)
                {
                    // The all-purchases list reacts to the same five document change types as the
                    // other modes.
                    if (type == "LibraryChangeDocumentAdded" || type == "LibraryChangeDocumentRemoved" || type == "LibraryChangeDocumentUnhidden" || type == "LibraryChangeDocumentHidden" || type == "LibraryChangeDocumentInstalled")
                    {
                        ClearCachedData();
                    }
                }

            }
        }


    }

    /// <summary>
    /// A collection of one publisher's documents, titled with the publisher's name.
    /// </summary>
    internal class otPublisherDocumentsCollection : otObject, windows.ILibraryDocumentsCollection, ILibraryDocumentsCollection
    {
        protected otString mCollectionName;
        protected otPublisher mPublisher;

        protected otThreadMutex mLock;

        IList<IDocument> windows.ILibraryDocumentsCollection.GetDocuments(bool userSortIndexed)
        {
            return GetDocuments(userSortIndexed).SafeToList<otDocument,IDocument>(false);
        }
        
        string windows.ILibraryDocumentsCollection.GetCollectionTitle()
        {
            return (String)GetCollectionTitle();
        }

        void convHelper()
        {
        }

        public otPublisherDocumentsCollection(otPublisher publisher)
        {
            otNotificationCenter.Instance().RegisterObjectForNotification(this, "Core_LibraryChangedEvent");
            mCollectionName = null;
            // The publisher is dereferenced in GetDocuments and GetCollectionTitle, so both calls
            // depend on this value.
            mPublisher = publisher;
            mLock = new otThreadMutex();
        }
        
        /// <summary>
        /// Nothing is cached here and userSortIndexed is ignored, so each call returns whatever the
        /// publisher currently holds.
        /// </summary>
        public virtual otArray<otDocument> GetDocuments(bool userSortIndexed)
        {
            return mPublisher.GetDocuments();
        }

        /// <summary>
        /// The title is built lazily from the publisher's name and kept until a library-change
        /// notification clears it.
        /// </summary>
        public virtual otString GetCollectionTitle()
        {
            lock (mLock)
            {
                if (mCollectionName == null)
                {
                    mCollectionName = otString.CreateString(mPublisher.GetName());
                }
                // Read inside the lock, so a notification cannot clear it before the return.
                return mCollectionName;
            }
        }

        public virtual bool IsAllDocumentsCollection()
        {
            return true;
        }

        public virtual bool IsArchivedCollection()
        {
            return false;
        }

        public virtual bool IsFavoritesCollection()
        {
            return false;
        }

        public virtual bool IsUserGeneratedCollection()
        {
            return false;
        }

        /// <summary>
        /// Any library change resets the title regardless of its type, so the next
        /// GetCollectionTitle call reads the publisher's name again.
        /// </summary>
        public override void HandleNotification(otObject sender, String notificationName, otObject notificationData)
        {
            if (notificationName == "Core_LibraryChangedEvent")
            {
                lock (mLock)
                {
                    mCollectionName = null;
                }
            }
        }
    }
}
