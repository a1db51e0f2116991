/*
 * One sync log entry, built by SyncDataSetViewModel from a query row. SyncId is fixed at
 * construction and is later used to fetch that run's detail events. The other properties are
 * filled in after construction and raise change notification. HasSyncEvents decides whether
 * selecting the entry opens the details view.
 */
using System;

namespace BiblePlus.ViewModels.Sync
{
    public class SyncItem : ViewModelBase
    {
        private DateTime _syncTime;
        private string _syncType;
        private int _statusCode;
        private bool _hasSyncEvents;

        public SyncItem(long syncId)
        {
            SyncId = syncId;
        }

        public long SyncId { get; }

        public string SyncType
        {
            get { return _syncType; }
            set { SetProperty(ref _syncType, value); }
        }

        public DateTime SyncTime
        {
            get { return _syncTime; }
            set { SetProperty(ref _syncTime, value); }
        }

        public int StatusCode
        {
            get { return _statusCode; }
            set { SetProperty(ref _statusCode, value); }
        }

        public bool HasSyncEvents
        {
            get { return _hasSyncEvents; }
            set { SetProperty(ref _hasSyncEvents, value); }
        }
    }
}
