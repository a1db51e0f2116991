/*
 * Exposes sync progress to a status window by listening on the notification center. The
 * constructor registers this instance for the SyncManagerPercentDone notification.
 * HandleNotification copies the payload into PercentDone only when the sender is the current sync
 * manager and the name matches. Canceled is a bindable flag that nothing in this class reads or
 * sets.
 */
using System;
using BiblePlus.Extensions;
using core;
using core.otData.syncservice;
using core.talleVia.application;
using JetBrains.Annotations;
using System.Windows;
using System.Runtime.Serialization;

namespace BiblePlus.ViewModels.Windows
{
    [DataContract(Name="E8329D13-3DD4-4126-B437-B27D94F58A5B")]
    public class SyncStatusWindowViewModel : ViewModelBase, INotificationListener
    {
        private int _percentDone;
        private bool _canceled;

        public SyncStatusWindowViewModel([NotNull] INotificationCenter notificationCenter)
        {
            if (notificationCenter == null)
            {
                throw new ArgumentNullException("notificationCenter");
            }

            notificationCenter.Register(this, "SyncManagerPercentDone");
        }

        #region INotificationListenerImplementation

        public void HandleNotification(object sender, string notificationName, object notificationData)
        {
            // Resolved on every call and compared by reference, so the same notification name from
            // any other sender is ignored.
            var syncManager = IoC.Get<ISyncManager>();
            
            if (sender == syncManager)
            {
                if (string.Equals(notificationName, "SyncManagerPercentDone"))
                {
                    // The payload must be a boxed int; any other type makes this unboxing cast
                    // throw.
                    PercentDone = (int)notificationData;    
                }    
            }
        }

        #endregion

        #region Properties

        public int PercentDone
        {

            get { return _percentDone; }
            set { 
                    SetProperty(ref _percentDone, value);
            }
        }

        public bool Canceled
        {
            
            get { return _canceled; }
            set {
                    SetProperty(ref _canceled, value);
            }
        }

        #endregion
    }
}
