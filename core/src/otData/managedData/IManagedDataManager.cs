using System.Collections.Generic;
using JetBrains.Annotations;
using core.otData.sql.windows;
using core.talleVia.prideDexs.windows;

namespace core.otData.managedData
{
    /// <summary>
    /// IManagedDataManager represents a managed data set that can interact with the sync service
    /// </summary>
    public interface IManagedDataManager : IObject
    {
        /// <summary>
        /// Ideally this should eventually be phased-out in favor of
        /// having the actual title coming back from the server.
        ///
        /// In the mean time, this method will look at the managed
        /// data manager class name and examine it, looking for hints
        /// about what the "public facing" name could be.
        ///
        /// For example: otBookmarkManager would return "Bookmarks"
        /// </summary>
        string GetManagedDataSetNameForUI();

        /// <summary>
        /// Status code from this data set's most recent sync attempt.
        /// </summary>
        int GetLastSyncStatusCode();

        // Mostly used by the sync service
        [NotNull]
        IList<ISQLRow> Query (string sqlStatement);

        /// <summary>
        /// The returned controller never comes back null, per the NotNull annotation; T must be a
        /// managed data type.
        /// </summary>
        [NotNull]
        IFetchController<T> CreateFetchController<T> (string tableName) where T : IManagedData;

        /// <summary>
        /// Takes a hold on syncing this data set; each call should be paired with ReleaseSyncHold.
        /// </summary>
        void ObtainSyncHold ();

        void ReleaseSyncHold ();
    }

    #region Interfaces

    /// <summary>
    /// Told before and after the persistent store moves to a new folder, so open handles can be
    /// dropped and then reopened.
    /// </summary>
    internal interface IPersistentStoreListener : core.talleVia.prideDexs.IObject
    {
        bool PrepareForPersistentStoreRelocation ();

        bool PersistentStoreWasRelocated (core.talleVia.storage.IStorageFolder newFolder);
    }

    #endregion
}
