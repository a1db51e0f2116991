/*
 * One row of the data-set list: a display name and last sync status code that raise change
 * notification, plus the data manager that SyncDataSetsViewModel hands on when the row is
 * selected.
 */
using core.otData.managedData;

namespace BiblePlus.ViewModels.Sync
{
    public class SyncDataSet : ViewModelBase
    {
        private string _name;
        private int _statusCode;

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public int StatusCode
        {
            get { return _statusCode; }
            set { SetProperty(ref _statusCode, value); }
        }

        public IManagedDataManager Manager { get; set; }
    }
}
