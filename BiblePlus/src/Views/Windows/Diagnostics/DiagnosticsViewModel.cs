/*
 * View model behind the diagnostics window's three commands. Reset settings returns the app, core
 * and user settings to defaults, deletes the local config folder and clears the saved password for
 * one host. Remove user data resets the same three settings objects and deletes the whole local
 * and temp storage folders. Folder deletion goes through SafeDeleteFolder, which works with the
 * file-system lock and file tracker. The script command reads a text file and hands it to a
 * DebugScriptWindow.
 */
namespace BiblePlus.Views.Windows.Diagnostics
{
    using System;
    using System.Configuration;
    using System.IO;
    using core;
    using core.talleVia.file.windows;
    using core.talleVia.storage;
    using Extensions;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.Mvvm;
    using Microsoft.Win32;
    using Properties;

    public class DiagnosticsViewModel : BindableBase
    {
        private readonly DelegateCommand _resetSettingsCommand;
        private readonly DelegateCommand _removeUserDataCommand;
        private readonly DelegateCommand _runScriptCommand;
        private string _status;

        public DiagnosticsViewModel()
        {
            this._resetSettingsCommand = new DelegateCommand(this.OnResetSettings);
            this._removeUserDataCommand = new DelegateCommand(this.OnRemoveUserData);
            this._runScriptCommand = new DelegateCommand(this.OnRunScript);
        }

        public System.Windows.Input.ICommand ResetSettingsCommand => this._resetSettingsCommand;
        public System.Windows.Input.ICommand RemoveUserDataCommand => this._removeUserDataCommand;
        public System.Windows.Input.ICommand RunScriptCommand => this._runScriptCommand;

        public string Status
        {
            get => this._status;
            set => this.SetProperty(ref this._status, value);
        }


        private void OnResetSettings()
        {
            // Steps run in order and an exception stops the rest, leaving earlier steps applied;
            // the error goes to a message box instead of being thrown.
            try
            {
                Properties.Settings.Default.Reset();
                // Forced to 0 after Reset, whatever its default, before the save.
                Properties.Settings.Default.CompletedMigrationVersion = 0;
                Properties.Settings.Default.Save();

                core.Properties.Settings.Default.Reset();
                core.Properties.Settings.Default.Save();

                this.SafeDeleteFolder(Path.Combine(AppStorage.LocalFolder.FullName, "config"));

                RalvoLiaUserSettings.Default.Reset();
                RalvoLiaUserSettings.Default.Save();

                IoC.Get<core.talleVia.settings.IPasswordManager>().Clear("ralvolia.com");

                this.Status = "Settings have been reset";
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.ToString(), "Failed to reset settings");
            }
        }

        private void OnRemoveUserData()
        {
            try
            {
                new ApplicationSettingsBase[] { Settings.Default, core.Properties.Settings.Default, RalvoLiaUserSettings.Default }.ForEach(s =>
                {
                    s.Reset();
                    s.Save();
                });

                IoC.Get<core.talleVia.settings.IPasswordManager>().Clear("ralvolia.com");

                // Deletes the entire local and temp storage folders, not just the config
                // subfolder.
                new[] { AppStorage.LocalFolder, AppStorage.TempFolder }.ForEach(d => this.SafeDeleteFolder(d.FullName));

                this.Status = "User data removed";
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.ToString(), "Failed to remove user data");
            }
        }

        /// <summary>
        /// Deletes a folder tree under the per-path lock from FileSystemLocker, closing the
        /// WindowsFileTracker for the path first and reopening it in finally even if the delete
        /// throws; a missing folder is not an error, and delete exceptions still reach the caller.
        /// </summary>
        private void SafeDeleteFolder(string path)
        {
            lock (FileSystemLocker.GetFileSystemLock(path))
            {
                try
                {
                    WindowsFileTracker.Close(path);

                    if (Directory.Exists(path))
                    {
                        Directory.Delete(path, true);
                    }
                }
                finally
                {
                    WindowsFileTracker.Reopen(path);
                }
            }
        }

        private void OnRunScript()
        {
            var dialog = new OpenFileDialog
            {
                RestoreDirectory = true,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Filter = "Text Files|*.txt|All Files|*.*"
            };

            // ShowDialog returns a nullable bool, so a cancelled or closed dialog skips the load.
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    string script;
                    using (var reader = new StreamReader(dialog.OpenFile()))
                    {
                        script = reader.ReadToEnd();
                    }

                    // The window is shown before the script starts so the running state is
                    // visible; read or window errors show only the exception message.
                    var window = IoC.Get<DebugScriptWindow>();
                    window.Show();
                    window.RunScript(script);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "Failed to load script");
                }
            }
        }
    }
}
