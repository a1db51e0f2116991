/*
 * One detail event of a sync run as shown by SyncItemDetailsViewModel: an error flag, a numeric
 * code, a message and a local timestamp. Each value raises change notification through
 * SetProperty.
 */
using System;

namespace BiblePlus.ViewModels.Sync
{
    public class SyncEvent : ViewModelBase
    {
        private bool _isError;
        private long _code;
        private string _message;
        private DateTime _timestamp;

        public bool IsError
        {
            get { return _isError; }
            set { SetProperty(ref _isError, value); }
        }

        public long Code
        {
            get { return _code; }
            set { SetProperty(ref _code, value); }
        }

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        public DateTime Timestamp
        {
            get { return _timestamp; }
            set { SetProperty(ref _timestamp, value); }
        }
    }
}
