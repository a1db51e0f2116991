/*
 * Shows an available update's title and content as an HTML page and offers three choices. Skip
 * records the version in settings, and UpdateChecker then compares against it and stays silent
 * unless forced. Install downloads the installer into the temp folder and tracks bytes on the
 * progress bar. It checks the file's SHA-256 against the hash from the feed, and only on a match
 * does it shut the application down and start the installer. IsInstalling raises PropertyChanged
 * so the XAML can react while a download runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using core.pelmeTia;
using JetBrains.Annotations;

namespace BiblePlus.Utils.Updater
{
    /// <summary>
    /// Shows a window urging the user to download and install a new version.
    /// </summary>
    public partial class UpdateAvailableWindow : INotifyPropertyChanged
    {
        private readonly UpdateVersion _version;
        private bool _isInstalling;

        public UpdateAvailableWindow(UpdateVersion version)
        {
            _version = version;

            InitializeComponent();

            WebView.NavigateToString(
                $@"
<html>
<body>
<h1>{_version.Title}</h1>
<div>{_version.Content}</div>
</body>
");
        }

        private void SkipThisVersionClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            Properties.Settings settings = Properties.Settings.Default;
            // The version is stored through ToString. UpdateChecker parses it back with new
            // Version to compare it with the feed.
            settings.IgnoreUpdateVersion = _version.Version.ToString();
            settings.Save();
            Close();
        }

        private void NotNowClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        private async void InstallClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                IsInstalling = true;
                MessageBlock.Text = "Downloading...";

                Uri source = _version.Installer.Uri;
                // The name is the last path segment of the URI, so a source ending in "/setup.exe"
                // is saved as "setup.exe" in the temp folder.
                string fileName = Path.GetFileName(source.ToString());
                string tempDir = Path.GetTempPath();

                string destination = Path.Combine(tempDir, fileName);
                // The maximum is the installer length in bytes, the same unit as BytesReceived in
                // the progress handler.
                ProgressBar.Maximum = _version.Installer.Length;

                using (var client = new WebClient())
                {
                    // The handler is attached before the download starts so that progress from the
                    // first bytes reaches the bar.
                    client.DownloadProgressChanged += client_DownloadProgressChanged;
                    await client.DownloadFileTaskAsync(source, destination);
                }

                using (FileStream file = File.OpenRead(destination))
                using (var sha = SHA256.Create())
                {
                    // Check if the hash matches.
                    var hashString = string.Join("", sha.ComputeHash(file).Select(b => b.ToString("X").PadLeft(2, '0')));
                    if (!hashString.Equals(_version.Installer.Hash, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        MessageBlock.Text = "Download failed!";
                        // Returning here still runs the finally block, which clears IsInstalling.
                        return;
                    }
                }

                Application.Current.Shutdown();
                Process.Start(destination);
            }
            catch
                (System.Exception ex)
            {
                // Any failure in the download, the file read or the hashing ends up here and
                // leaves the window open showing the failure message.
                ex.LogException();
                MessageBlock.Text = "Download failed!";
            }
            finally
            {
                IsInstalling = false;
            }
        }

        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            ProgressBar.Value = e.BytesReceived;
        }

        public bool IsInstalling
        {
            get { return _isInstalling; }
            set { SetProperty(ref _isInstalling, value); }
        }

        /// <summary>
        /// Raised when a property has been changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns false and raises nothing when the value is equal. For example, setting
        /// IsInstalling to true twice raises PropertyChanged once.
        /// </summary>
        protected bool SetProperty<T>(ref T originalValue, T newValue, [CallerMemberName] string propertyName = null)
        {
            // If value is the same, don't notify.
            if (EqualityComparer<T>.Default.Equals(originalValue, newValue))
                return false;

            // Actually set the value.
            originalValue = newValue;

            // Raise the event.
            OnPropertyChanged(propertyName);

            return true;
        }

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The propertyName or null for all properties.</param>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the delegate to a local keeps a handler that unsubscribes between the null
            // check and the call from causing a null reference.
            PropertyChangedEventHandler changed = PropertyChanged;
            if (changed != null)
                changed(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
