/*
 * Drives a window that offers an application update and reports its download. The constructor
 * rejects null arguments, builds the two commands and subscribes to the UpdateChecker's progress
 * and completion events. Choosing update sets UpdateInProgress and starts the download. Progress
 * events feed UpdatePercentage. The completion event either restarts the application or raises
 * RequestClose so the owning view can close. Cancel raises RequestClose directly.
 */
using System;
using BiblePlus.Extensions;
using BiblePlus.Utils;
using BiblePlus.ViewModels.Library;
using BiblePlus.Views.Windows;
using core;
using JetBrains.Annotations;
using Microsoft.Practices.Prism.Commands;
using System.Runtime.Serialization;

namespace BiblePlus.ViewModels.Windows
{
    [DataContract(Name="D9DE8583-687F-4C86-B3E6-F51ECE02F50A")]
    public class NewVersionAlertViewModel : ViewModelBase, IRequestCloseViewModel
    {
        #region Fields
        /// <summary>
        /// Used only to ask the restart question once the update completes.
        /// </summary>
        private readonly IMessage _message;
        private readonly UpdateChecker _updateChecker;
        private string _latestVersion;
        private bool _updateInProgress;
        private int _updatePercentage;
        #endregion

        public event EventHandler RequestClose;

        #region Constructor
        public NewVersionAlertViewModel([NotNull] UpdateChecker updateChecker, [NotNull] IMessage message)
        {
            if (updateChecker == null)
            {
                throw new ArgumentNullException("updateChecker");
            }

            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            _updateChecker = updateChecker;
            _message = message;
            UpdateNowCommand = new DelegateCommand(OnUpdateNow);
            CancelCommand = new DelegateCommand(OnCancel);

            // These subscriptions are the only way download progress and the finished update reach
            // this view model.
            _updateChecker.UpdateComplete += UpdateCheckerOnUpdateComplete;
            _updateChecker.UpdateDownloadProgressChanged += UpdateCheckerOnUpdateDownloadProgressChanged;
        }
        #endregion

        public string LatestVersion
        {
            get { return _latestVersion; }
            set
            { 
                SetProperty(ref _latestVersion, value);
            }
        }

        public bool UpdateInProgress
        {
            get { return _updateInProgress; }
            set { SetProperty(ref _updateInProgress, value); }
        }

        public int UpdatePercentage
        {
            get { return _updatePercentage; }
            set { 
                SetProperty(ref _updatePercentage, value);
            }
        }

        public string CurrentVersion
        {
            // Read from VersionHelper on every get, with no backing field and no change
            // notification.
            get { return VersionHelper.GetCurrentVersion(); }
        }

        #region NewVersionAlertViewModel Members

        public DelegateCommand UpdateNowCommand { get; }

        public DelegateCommand CancelCommand { get; }

        private void OnCancel()
        {
            // Only asks the view to close; nothing is called on the update checker, so a download
            // already started is not stopped here.
            RequestClose.Raise(this, EventArgs.Empty);
        }

        private void OnUpdateNow()
        {
            // Set before GetUpdate so bindings see the in-progress state before any progress or
            // completion event is handled.
            UpdateInProgress = true;
            _updateChecker.GetUpdate();
        }
        #endregion

        private void UpdateCheckerOnUpdateComplete(object sender, UpdateCompleteArgs e)
        {
            // The message box and the close request both run through ThreadSafe on the IDispatcher
            // resolved from IoC.
            IoC.Get<IDispatcher>().ThreadSafe(() =>
                                              {
                                                  if (e.RestartRequired)
                                                  {
                                                      // If the user answers Yes, the updated application restarts
                                                      // and no close request is raised. Answering No falls
                                                      // through and closes the window.
                                                      if (_message.Show("The application has been updated. Restart? (If you do not restart now, the new version will not take effect until after you quit and launch the application again.)", "Restart Application", System.Windows.MessageBoxButton.YesNo))
                                                      {
                                                          // Restart launches a new instance, but the WPF
                                                          // Application must still be shut down separately;
                                                          // the return keeps RequestClose from being raised.
                                                          System.Windows.Forms.Application.Restart();
                                                          System.Windows.Application.Current.Shutdown();
                                                          return;
                                                      }
                                                  }
                                                  
                                                  // Reached when no restart is required or the user
                                                  // declined it.
                                                  RequestClose.Raise(this, EventArgs.Empty);
                                              });
        }

        private void UpdateCheckerOnUpdateDownloadProgressChanged(object sender, UpdateDownloadProgressArgs e)
        {
            // Copies the reported percentage unchanged into the bound property.
            UpdatePercentage = e.Percentage;
        }
    }
}
