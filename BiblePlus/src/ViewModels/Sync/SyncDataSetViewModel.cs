/*
 * Lists the sync log entries of one managed data set. Init stores the manager and starts a load,
 * and every "SyncManagerFinishedSync" notification reloads the list. LoadItems runs a single SQL
 * query on a background thread and maps each row to a SyncItem holding its type, status, local
 * time and whether any detail events exist. Selecting an item that has events pushes a
 * SyncItemDetailsViewModel for the same manager and sync id.
 */
using core.otData.managedData;
using core.otData.managedData.windows;
using core.otData.syncservice;
using core.otData.syncservice.Windows;
using core.talleVia.application;
using BiblePlus.Extensions;
using BiblePlus.Utils;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using static core.IoC;

namespace BiblePlus.ViewModels.Sync
{
    [DataContract(Name = "D391B232-A51C-44CA-AC21-BE32E7EF70F4")]
    public class SyncDataSetViewModel : CollectionViewModelBase<SyncItem>, INotificationListener
    {
        private IManagedDataManager _manager;

        public SyncDataSetViewModel(
            [NotNull] INotificationCenter notificationCenter)
        {
            if (notificationCenter == null)
                throw new ArgumentNullException(nameof(notificationCenter));
            // Registered for the lifetime of the instance, so any finished sync reloads the list
            // even before Init is called.
            notificationCenter.Register(this, "SyncManagerFinishedSync");
        }

        public void Init(IManagedDataManager manager)
        {
            _manager = manager;
            // With a null manager no load is started, and LoadItems would return null in any case.
            if (_manager != null)
                ReloadItems().ConfigureAwait(false);
        }

        public void HandleNotification(object sender, string notificationName, object notificationData)
        {
            if (string.Equals(notificationName, "SyncManagerFinishedSync"))
            {
                ReloadItems().ConfigureAwait(false);
            }
        }

        protected override Task<IList<SyncItem>> LoadItems()
        {
            return Task.Run<IList<SyncItem>>(() => {
                if (_manager == null)
                    return null;

                var result = new List<SyncItem>();

                // The column order must match the indices read below (0 id, 1 type, 2 state, 3
                // timestamp, 4 has_sync_events). The subquery comparison yields 1 when at least
                // one info row references this log id. There is no ORDER BY, so rows come back in
                // database order.
                var statement = $@"SELECT a.{otSQLStatements.SYNC_LOG_UNIQUE_ID_COL}, a.{otSQLStatements.SYNC_LOG_SYNC_TYPE_COL}, a.{otSQLStatements.SYNC_LOG_SYNC_STATE_COL}, a.{otSQLStatements.SYNC_LOG_TIMESTAMP_COL}, 
                                           (SELECT COUNT({otSQLStatements.SYNC_LOG_INFO_UNIQUE_ID_COL}) FROM {otSQLStatements.SYNC_LOG_INFO_TABLE} WHERE {otSQLStatements.SYNC_LOG_INFO_SYNC_LOG_ID_COL} == a.{otSQLStatements.SYNC_LOG_UNIQUE_ID_COL}) > 0 AS has_sync_events
                                           FROM {otSQLStatements.SYNC_LOG_TABLE} AS a";

                foreach (var row in _manager.Query(statement))
                {
                    var item = new SyncItem(row.GetInt64AtCol(0));
                    var syncType = row.GetStringAtCol(1);
                    // A null type, or "unknown" in any letter case, leaves SyncType unset.
                    if (syncType != null && !string.Equals(syncType, "unknown", StringComparison.OrdinalIgnoreCase))
                        item.SyncType = syncType;
                    var statusString = row.GetStringAtCol(2);
                    item.StatusCode = otManagedDataManager.GetStatusCodeFromString(statusString);
                    var timestamp = row.GetInt64AtCol(3);
                    // The log timestamp goes to FromLong unscaled, whereas
                    // SyncItemDetailsViewModel divides event times by 1000 first.
                    item.SyncTime = DateTimeHelper.FromLong(timestamp).ToLocalTime();
                    // SQLite returns the boolean as an integer, so 1 becomes true and 0 becomes
                    // false.
                    var hasEvents = row.GetInt64AtCol(4) > 0;
                    item.HasSyncEvents = hasEvents;
                    result.Add(item);
                }
                return result;
            });
        }

        protected override async Task OnItemSelected(SyncItem selectedItem)
        {
            // Entries without events do nothing when selected, because their details view would be
            // empty.
            if (selectedItem != null && selectedItem.HasSyncEvents)
            {
                var model = Get<SyncItemDetailsViewModel>();
                model.Init(_manager, selectedItem.SyncId);
                NavigationParent.PushViewModel(model);
            }
        }
    }
}
