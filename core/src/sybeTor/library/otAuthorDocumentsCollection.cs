/*
 * Presents one author's documents as a library collection: the document list is taken from the
 * author, and the title "Books by <name>" is built on first request and cached. The constructor
 * subscribes the object to library-change notifications. When one of the listed update kinds
 * arrives, the cached title is cleared under the same mutex, so the next GetCollectionTitle
 * rebuilds it from the author's current name. The explicit interface members adapt the results to
 * a plain string and an IDocument list.
 */
using System;
using System.Collections.Generic;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using core.sybeTor.library.windows;
using core.sybeTor.library.util;
using core.pelmeTia;
using core.melreTor;
using core.talleVia.application;
using core.talleVia.thread;

namespace core.sybeTor.library
{
    internal class otAuthorDocumentsCollection : otObject, windows.ILibraryDocumentsCollection, ILibraryDocumentsCollection
{
    protected otString mCollectionName;
    protected otAuthor mAuthor;
    protected otThreadMutex mLock;

    IList<IDocument> windows.ILibraryDocumentsCollection.GetDocuments(bool userSortIndexed)
    {
        // Converts the otDocument array from the public overload into an IList of IDocument for
        // the windows-side interface.
        return GetDocuments(userSortIndexed).SafeToList<otDocument,IDocument>(false);
    }

    string windows.ILibraryDocumentsCollection.GetCollectionTitle()
    {
        return (string)GetCollectionTitle();
    }

    /*** constructor ***/

    public otAuthorDocumentsCollection(otAuthor author)
    {
        // Registration happens here, so only the event name checked in HandleNotification reaches
        // this collection.
        otNotificationCenter.Instance().RegisterObjectForNotification(this, "Core_LibraryChangedEvent");
        mCollectionName = null;
        mAuthor = author;
        mLock = new otThreadMutex();
    }

    /***** ILibraryDocumentsCollection interface *****/

    public virtual otArray<otDocument> GetDocuments(bool userSortIndexed)
    {
        return mAuthor.GetDocuments();
    }

        public virtual otString GetCollectionTitle()
    {
        lock (mLock)
        { // mutex;
            // A null name means the title was never built or was reset by a library change.
            if (mCollectionName == null)
            {
                // %1$@ is a positional placeholder for the author's name, so an author named Ann
                // gives "Books by Ann".
                mCollectionName = otString.CreateStringWithFormat("Books by %1$@", mAuthor.GetName(false).ToPlatformString());
            }
            // Read inside the lock, so a reset cannot clear it between the build and the return.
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


    /***** otObject notification handler *****/

    public override void HandleNotification(otObject sender, String notificationName, otObject notificationData)
    {
        if (String.CompareOrdinal(notificationName, "Core_LibraryChangedEvent") == 0)
        {
            string updateType = ((notificationData as otLibraryChangedEventArgs).GetUpdateType());
            // Only these update kinds reset the title; any other library change keeps the cached
            // name.
            if ((updateType == "LibraryChangeDocumentAddAuthor")
                || (updateType == "LibraryChangeDocumentRemoveAuthor")
                || (updateType == "LibraryChangeMigrateOldData")
                || (updateType == "LibraryChangeInitialize")
                || (updateType == "LibraryChangeDocumentAdded") 
                || (updateType == "LibraryChangeDocumentRemoved")
                || (updateType == "LibraryChangeDocumentHidden")
                || (updateType == "LibraryChangeDocumentUnhidden")
                || (updateType == "LibraryChangeDocumentInstalled"))
            {
                    lock (mLock)
                    { // mutex
                        // Clearing inside the lock keeps it from racing a GetCollectionTitle that
                        // is building or returning the name.
                        mCollectionName = null;
                    }
                }
            }
        }
    }
}
