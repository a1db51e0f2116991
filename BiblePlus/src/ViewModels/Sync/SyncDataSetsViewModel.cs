/*
 * Top level of the sync status screens. It lists every data set registered with the sync manager,
 * showing its UI name and last sync status code, and rebuilds the list after each
 * "SyncManagerFinishedSync" notification. Selecting a data set pushes a SyncDataSetViewModel
 * initialised with that data set's manager onto the navigation parent.
 */
using core.otData.managedData;
using core.otData.syncservice;
using core.talleVia.application;
using BiblePlus.Extensions;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using static core.IoC;

namespace BiblePlus.ViewModels.Sync
{
    [DataContract(Name = "AF0D1DA2-B9D4-48C3-9E0A-AC1F411B3E42")]
    public class SyncDataSetsViewModel : CollectionViewModelBase<SyncDataSet>, INotificationListener
    {
        private readonly ISyncManager _manager;

        public SyncDataSetsViewModel(
            [NotNull] ISyncManager manager,
            [NotNull] INotificationCenter notificationCenter)
        {
            // Both dependencies are required. A null value throws here, before the notification
            // registration happens.
            _manager = manager ?? throw new ArgumentNullException(nameof(manager));
            if (notificationCenter == null)
                throw new ArgumentNullException(nameof(notificationCenter));
            notificationCenter.Register(this, "SyncManagerFinishedSync");
        }

        public void HandleNotification(object sender, string notificationName, object notificationData)
        {
            if (string.Equals(notificationName, "SyncManagerFinishedSync"))
            {
                ReloadItems().ConfigureAwait(false);
            }
        }

        protected override Task<IList<SyncDataSet>> LoadItems()
        {
            return Task.Run<IList<SyncDataSet>>(() => {
                var managers = _manager.GetRegisteredSyncableDataSets();
                // A null result from the sync manager gives a null list rather than an empty one.
                return managers?
                    .Select(x =>
                        new SyncDataSet
                        {
                            Name = x.GetManagedDataSetNameForUI(),
                            StatusCode = x.GetLastSyncStatusCode(),
                            Manager = x
                        })
                    .ToList();
            });
        }

        protected override async Task OnItemSelected(SyncDataSet dataSet)
        {
            // Covers a null argument, which is what a command parameter of another type becomes,
            // and a data set with no manager.
            if (dataSet?.Manager != null)
            {
                var model = Get<SyncDataSetViewModel>();
                model.Init(dataSet.Manager);
                NavigationParent.PushViewModel(model);
            }
        }
    }
}
