/*
 * Checks for and installs application updates by one of two routes, chosen on each call by whether
 * the app is a ClickOnce network deployment. The ClickOnce route uses ApplicationDeployment's
 * asynchronous check and update. Its completion handlers move onto the UI thread through
 * IDispatcher and become a message, the new-version window, or one of this class's events. The
 * other route downloads a deployment manifest, reads its first version attribute and compares it
 * with the running version. Instead of updating in place, it opens the download page in a browser.
 */
using System;
using System.ComponentModel;
using System.Deployment.Application;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using BiblePlus.Extensions;
using BiblePlus.Views.Windows;
using core;
using JetBrains.Annotations;

namespace BiblePlus.Utils
{
	/// <summary>
	/// Used for checking for new updates for BiblePlus+
	/// </summary>
	public class UpdateChecker
	{
		private readonly IMessage _message;

		public event EventHandler<UpdateCompleteArgs> UpdateComplete;
		public event EventHandler<UpdateDownloadProgressArgs> UpdateDownloadProgressChanged;
		public event EventHandler NoUpdateAvailable;

		public UpdateChecker([NotNull] IMessage message)
		{
			if(message == null)
				throw new ArgumentNullException(nameof(message));

			_message = message;
		}

		/// <summary>
		/// forceNotify affects only the manifest route; the ClickOnce route shows every available
		/// update.
		/// </summary>
		public void CheckForUpdate(bool forceNotify)
		{
			if(ApplicationDeployment.IsNetworkDeployed)
			{
				ApplicationDeployment ad = ApplicationDeployment.CurrentDeployment;
				// The handler is removed before it is added, so repeated checks leave a single
				// handler attached to the same deployment.
				ad.CheckForUpdateCompleted -= CheckForUpdateCompleted;
				ad.CheckForUpdateCompleted += CheckForUpdateCompleted;

				ad.CheckForUpdateAsync();
			}
			else
			{
				CheckForWiXUpdateAsync(forceNotify);
			}
		}

		/// <summary>
		/// ClickOnce downloads and installs in place, reporting progress and completion through the
		/// handlers below. Otherwise the download page opens and UpdateComplete fires at once with
		/// RestartRequired false.
		/// </summary>
		public void GetUpdate()
		{
			if(ApplicationDeployment.IsNetworkDeployed)
			{
				ApplicationDeployment ad = ApplicationDeployment.CurrentDeployment;
				ad.UpdateCompleted -= UpdateCompleted;
				ad.UpdateCompleted += UpdateCompleted;
				ad.UpdateProgressChanged -= UpdateProgressChanged;
				ad.UpdateProgressChanged += UpdateProgressChanged;
				ad.UpdateAsync();
			}
			else
			{
				Process.Start("https://www.vendor.example/pc/index.php?ver=offline");
				UpdateComplete.Raise(this, new UpdateCompleteArgs(false));
			}
		}

		private void CheckForWiXUpdateAsync(bool forceNotify)
		{
			// The download and parse run on a background task. Any failure is traced and yields
			// null, so task.Result in the continuation does not throw.
			Task.Factory.StartNew(() =>
			{
				try
				{
					WebClient web = new WebClient();
					var xml = web.DownloadString("http://www.vendor.example/download/win/BibleReader.application");

					// The first element in document order that has a version attribute supplies
					// the version. A manifest with no such attribute yields null, which counts as
					// no update.
					var update = XDocument.Parse(xml)
						.Descendants()
						.Select(d => new
						{
							d,
							versionAttrib = d.Attribute("version")
						})
						.Where(a => (a.versionAttrib != null))
						.Select(a => a.versionAttrib.Value)
						.FirstOrDefault();

					return update;
				}
				catch(Exception ex)
				{
					Trace.WriteLine($"Error checking for updates{Environment.NewLine}{ex.Message}");
					return null;
				}
			})
			.ContinueWith(task =>
			{
				// The continuation runs on the synchronization context current when CheckForUpdate
				// was called, so that call must come from the UI thread;
				// FromCurrentSynchronizationContext throws when there is no context.
				string version = task.Result;
				if(!string.IsNullOrWhiteSpace(version) && VersionHelper.IsNewerThanCurrent(version))
				{
					// A version already prompted for is skipped unless forced. If
					// LastUpdateVersionPrompted is "2.1" and the server offers a newer "2.1",
					// nothing is shown and NoUpdateAvailable is not raised either. Saving after
					// the prompt keeps later automatic checks quiet for that version.
					if(forceNotify || version != Properties.Settings.Default.LastUpdateVersionPrompted)
					{
						ShowUpdateAvailable(version);

						Properties.Settings.Default.LastUpdateVersionPrompted = version;
						Properties.Settings.Default.Save();
					}
				}
				else
				{
					NoUpdateAvailable.Raise(this, EventArgs.Empty);
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		private void CheckForUpdateCompleted(object sender, CheckForUpdateCompletedEventArgs e)
		{
			// Handling the result through IDispatcher means message boxes and the alert window are
			// created on the UI thread.
			IoC.Get<IDispatcher>().ThreadSafe(() =>
			{
				if(e.Error != null)
				{
					_message.Show("ERROR: Could not retrieve new version of the application. Reason: \n" + e.Error.Message + "\nPlease report this error to http://help.vendor.example.");
				}
				else if(e.Cancelled)
				{
					_message.Show("The update was canceled.");
				}
				else if(e.UpdateAvailable)
				{
					ShowUpdateAvailable(e.AvailableVersion.ToString());
				}
				else
					NoUpdateAvailable.Raise(this, EventArgs.Empty);
			});
		}

		private void UpdateCompleted(object sender, AsyncCompletedEventArgs e)
		{
			IoC.Get<IDispatcher>().ThreadSafe(() =>
			{
				// Cancellation is checked before errors, so a cancelled update reports
				// cancellation even when an error is also attached.
				if(e.Cancelled)
				{
					_message.Show("The update of the application's latest version was canceled.");
				}
				else if(e.Error != null)
				{
					_message.Show("ERROR: Could not install the latest version of the application. Reason: \n" + e.Error.Message);
				}
				else
				{
					UpdateComplete.Raise(this, new UpdateCompleteArgs(true));
				}
			});
		}

		private void UpdateProgressChanged(object sender, DeploymentProgressChangedEventArgs e) { UpdateDownloadProgressChanged.Raise(this, new UpdateDownloadProgressArgs(e.ProgressPercentage)); }

		private void ShowUpdateAvailable(string version)
		{
			var alert = IoC.Get<INewVersionAlertWindow>();
			alert.ViewModel.LatestVersion = version;
			alert.Show();
		}
	}

	/// <summary>
	/// Tells listeners whether a restart is needed: the ClickOnce route sets true, and the browser
	/// route sets false.
	/// </summary>
	public class UpdateCompleteArgs : EventArgs
	{
		private readonly bool _restartRequired;

		public UpdateCompleteArgs(bool requireRestart) { _restartRequired = requireRestart; }

		public bool RestartRequired { get { return _restartRequired; } }
	}
}
