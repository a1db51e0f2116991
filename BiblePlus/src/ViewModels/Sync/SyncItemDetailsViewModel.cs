/*
 * Shows the event log of one sync run. Init stores the manager and sync id and starts a load.
 * LoadItems builds a fetch controller over the sync log info table, filters it to that id, sorts
 * it newest first, and maps each record to a SyncEvent on a background thread. Selecting an event
 * does nothing.
 */
using core.otData.managedData;
using core.otData.syncservice.Windows;
using BiblePlus.Extensions;
using BiblePlus.Utils;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace BiblePlus.ViewModels.Sync
{
    [DataContract(Name = "A72D71F1-00F5-4093-B927-A430990A3314")]
    public class SyncItemDetailsViewModel : CollectionViewModelBase<SyncEvent>
    {
        private IManagedDataManager _manager;
        private long _syncId;

        /// <summary>
        /// Must be called before a load can return anything. With a null manager no load starts and
        /// LoadItems returns null.
        /// </summary>
        public void Init(IManagedDataManager manager, long syncId)
        {
            _manager = manager;
            _syncId = syncId;
            if (_manager != null)
                ReloadItems().ConfigureAwait(false);
        }

        protected override Task<IList<SyncEvent>> LoadItems()
        {
            return Task.Run<IList<SyncEvent>>(() => {
                var items = GetFetchController();
                return items?
                    .NotNull()
                    .Select(item => {
                        var r = new SyncEvent
                        {
                            IsError = item.GetInt64AtColumnNamed(otSQLStatements.SYNC_LOG_INFO_EVENT_IS_ERROR_COL) != 0,
                            Code = item.GetInt64AtColumnNamed(otSQLStatements.SYNC_LOG_INFO_EVENT_CODE_ID_COL),
                            Message = item.GetStringAtColumnNamed(otSQLStatements.SYNC_LOG_INFO_EVENT_MESSAGE_COL)
                        };
                        // Integer division drops the sub-second part, for example 1500000000123
                        // becomes 1500000000.
                        var timestamp = item.GetInt64AtColumnNamed(otSQLStatements.SYNC_LOG_INFO_EVENT_TIMESTAMP_COL);
                        // Event times are stored in milliseconds; the helper takes seconds.
                        r.Timestamp = DateTimeHelper.FromLong(timestamp / 1000).ToLocalTime();
                        return r;
                    })
                    .ToList();
            });
        }

        private IEnumerable<IManagedData> GetFetchController()
        {
            if (_manager == null)
                return null;
            var items = _manager.CreateFetchController<IManagedData>(otSQLStatements.SYNC_LOG_INFO_TABLE);
            // _syncId is bound as the single "?" parameter, so only events of this run are
            // fetched.
            items.SetPredicate($"{otSQLStatements.SYNC_LOG_INFO_SYNC_LOG_ID_COL} = ?", new[] { _syncId });
            items.SetSortDescriptors(new[] { $"{otSQLStatements.SYNC_LOG_INFO_EVENT_TIMESTAMP_COL} DESC" });
            // The data is fetched here, before the controller is returned for enumeration.
            items.ReloadData();
            return items;
        }

        protected override async Task OnItemSelected(SyncEvent selectedItem)
        {
        }
    }
}
