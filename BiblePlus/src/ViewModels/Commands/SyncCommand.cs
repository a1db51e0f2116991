/*
 * Starts a manual sync of all managed data, first showing the login window when no store
 * credentials exist. Credentials are checked again after the dialog, so closing it without logging
 * in skips the sync.
 */
using System;
using core;
using core.talleVia.application;
using core.talleVia.settings;
using Microsoft.Practices.Prism.Commands;
using BiblePlus.Views.Store;
using System.Diagnostics;
using core.otData.syncservice;

namespace BiblePlus.ViewModels.Commands
{
    public class SyncCommand: BaseCommandExtension
    {
        protected override System.Windows.Input.ICommand GetCommand()
        {
            return new DelegateCommand(OnSync);
        }

        private static void OnSync()
        {
            try
            {
                var pwManager = IoC.Get<IPasswordManager>();

                if (!pwManager.HasStoreCredentials())
                {
                    IoC.Get<LoginWindow>().ShowDialog();
                }

                if (pwManager.HasStoreCredentials())
                {
                    // Posts the start notification before the background sync is requested,
                    // without awaiting the post.
                    IoC.Get<INotificationCenter>().PostAsync("Windows_ManualSyncStarted", null, null);
                    IoC.Get<ISyncManager>().SyncAllManagedDataInBackgroundThread(true, true);
                }
            }
            catch (Exception x)
            {
                // Any exception from the steps above is only traced, so it does not propagate out
                // of the handler.
                Trace.WriteLine("DEBUG: Exception in OnSync: " + x.Message);
            }
        }
    }
}
