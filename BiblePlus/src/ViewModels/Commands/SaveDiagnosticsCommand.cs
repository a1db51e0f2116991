/*
 * Collects diagnostic data into a ZIP file chosen by the user. It includes the user-level config
 * file, a versionInfo.txt with system and library details, the log files, and the managed_data and
 * config folders from local app storage. Each step is wrapped so that a failure is written to an
 * in-memory create.log while the remaining steps still run. Only a failure to delete an existing
 * target or to save the archive is shown in a message box. LogSystemData and LogLibraryData write
 * to the shared version-info writer and catch their own exceptions, so partial data still reaches
 * the file.
 */
using core;
using core.talleVia.settings;
using core.talleVia.storage;
using core.melreTor.buildIdDiviner;
using System;
using System.Linq;
using System.Windows.Forms;
using System.Configuration;
using System.Threading.Tasks;
using Ionic.Zip;
using System.IO;
using core.sybeTor.library;
using Microsoft.Practices.Prism.Commands;
using core.melreTor.webTextView;
using core.sybeTor.location;
using BiblePlus.Views.Windows;

namespace BiblePlus.ViewModels.Commands
{
    public class SaveDiagnosticsCommand : BaseCommandExtension
    {
        /// <summary>
        /// {0} receives the exception message. The same text serves both the pre-delete failure and
        /// the save failure.
        /// </summary>
        const string FAILURE_MESSAGE_FORMAT = "Error Saving Diagnostics Data. The file may be incomplete.\n{0}";

        protected override System.Windows.Input.ICommand GetCommand()
        {
            return new DelegateCommand(OnExecute);
        }

        private async void OnExecute()
        {
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = "Save Diagnostic Data";

            saveFileDialog.FileName = "BibleStudy_Diagnostics.zip";
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            saveFileDialog.Filter = "ZIP Files|*.zip";

            DialogResult dialogResult;
            String file;
            // The dialog is disposed right after its result is read, so the chosen path is kept in
            // a local for the steps below.
            using (saveFileDialog)
            {
                dialogResult = saveFileDialog.ShowDialog();
                file = saveFileDialog.FileName;
            }

            if (dialogResult != DialogResult.OK) return;
            try
            {
                // Removes an existing target first. If that fails, the command stops before
                // building anything.
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                otMessageBox.Show(string.Format(FAILURE_MESSAGE_FORMAT, ex.Message));
                return;
            }

            // All three stay open until the archive is saved, so the log can be added as the final
            // entry.
            using (var zipFile = new ZipFile())
            using (var logStream = new MemoryStream())
            using (var zipLog = new StreamWriter(logStream))
            {
                // AutoFlush keeps logStream current, so ToArray at the end sees every line
                // written.
                zipLog.AutoFlush = true;
                //Save Settings
                try
                {
                    zipLog.WriteLine("Add user settings");
                    // PerUserRoamingAndLocal selects the user-level config file, which is stored
                    // under a config folder in the archive.
                    var exeConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                    zipFile.AddFile(exeConfig.FilePath, "config");
                }
                catch (Exception ex)
                {
                    zipLog.WriteLine(ex);
                }
                //Save Version Info
                zipLog.WriteLine("Write version info");
                using (var infoStream = new MemoryStream())
                using (var versionInfo = new StreamWriter(infoStream))
                {
                    // Needed because infoStream.ToArray is read while the writer is still open.
                    versionInfo.AutoFlush = true;
                    try
                    {
                        LogSystemData(versionInfo);
                        // Writes three line breaks plus the line's own terminator, leaving a gap
                        // before the library list.
                        versionInfo.WriteLine(versionInfo.NewLine + versionInfo.NewLine + versionInfo.NewLine);

                        await LogLibraryData(versionInfo);
                    }
                    catch (Exception ex)
                    {
                        zipLog.WriteLine(ex);
                    }
                    // Added even after an exception, so whatever was written before the failure is
                    // kept.
                    zipFile.AddEntry("versionInfo.txt", infoStream.ToArray());
                }
                String appDataDir = AppStorage.LocalFolder.FullName;
                //Save Log
                zipLog.WriteLine("Add logs");
                try
                {
                    // A missing logs folder makes EnumerateFiles throw. The exception is logged,
                    // and only this step is skipped.
                    foreach (String logFile in Directory.EnumerateFiles(Path.Combine(appDataDir, "logs")))
                    {
                        // A failure on one file is dropped without logging, and the loop moves on.
                        // If only the delete fails, the file stays on disk but is already in the
                        // archive.
                        try
                        {
                            FileInfo f = new FileInfo(logFile);
                            zipFile.AddEntry("logs/" + f.Name, File.ReadAllBytes(logFile));
                            // Each log is removed from disk once copied into the archive, so a
                            // later save picks up only logs written since.
                            f.Delete();
                        }
                        catch { }
                    }
                }
                catch (Exception ex)
                {
                    zipLog.WriteLine(ex);
                }
                //Stage User Data
                try
                {
                    // Uses the same relative name on disk and inside the archive.
                    Action<String> AddDir = s =>
                            zipFile.AddDirectory(Path.Combine(appDataDir, s), s);

                    zipLog.WriteLine("Add user data");
                    // If managed_data fails, config is not added either, because both share one
                    // try.
                    AddDir("managed_data");
                    AddDir("config");
                }
                catch (Exception ex)
                {
                    zipLog.WriteLine(ex);
                }
                // Added last so the log covers every earlier step; the save below is not in it, and
                // its failure is shown to the user.
                zipFile.AddEntry("create.log", logStream.ToArray());
                try
                {
                    zipFile.Save(file);
                }
                catch (Exception ex)
                {
                    otMessageBox.Show(string.Format(FAILURE_MESSAGE_FORMAT, ex.Message));
                }
            }

        }

        /// <summary>
        /// Writes one labelled line per value. Three independent try blocks keep a failure in build
        /// info, browser version or user name from stopping the others. Each exception is written
        /// in full in place of the lines it cut short.
        /// </summary>
        static void LogSystemData(TextWriter writer)
        {
            try
            {
                var buildId = core.IoC.Get<core.talleVia.application.IApplication>().GetBuildId();
                writer.WriteLine("Product: Bible Study App for Windows");
                writer.WriteLine("Product Version: {0}", buildId.GetFullBuildIdString());
                writer.WriteLine("Reader Version: {0}", buildId.GetPlatformCommit());
                writer.WriteLine("Engine Version: {0}", buildId.GetCoreCommit());
                writer.WriteLine("Build date: {0}", buildId.GetBuildDateString());
                // Gives the OS version and whether the OS is 64-bit. The process bitness is
                // written separately below.
                writer.WriteLine("Windows Version: {0} ({1})", Environment.OSVersion.Version, Environment.Is64BitOperatingSystem ? "64 bit" : "32 bit");
                writer.WriteLine("Installation Location: {0}", System.Reflection.Assembly.GetExecutingAssembly().Location);
                writer.WriteLine("CLR Version: {0}", Environment.Version);
                writer.WriteLine("Is 64-bit: {0}", Environment.Is64BitProcess);
                writer.WriteLine("Storage Location: {0}", AppStorage.LocalFolder.FullName);
            }
            catch (Exception ex)
            {
                writer.Write(ex.ToString());
            }
            try
            {
                // Creates a WinForms WebBrowser only to read its Version, reported as the Internet
                // Explorer version, and disposes it right away.
                using (var webBrowser = new System.Windows.Forms.WebBrowser())
                {
                    writer.WriteLine("Internet Explorer version: {0}", webBrowser.Version);
                }
            }
            catch (Exception ex)
            {
                writer.Write(ex.ToString());
            }
            try
            {
                var username = core.IoC.Get<core.talleVia.settings.IPasswordManager>().GetRalvoLiaUserName();
                // Writes no line when no user name is stored.
                if (username != null)
                    writer.WriteLine("RalvoLia User: {0}", username);
            }
            catch (Exception ex)
            {
                writer.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Writes a block between two rows of asterisks, with a title, product id and timestamp for
        /// each library document. On an exception, the text written so far stays and the exception
        /// follows it, without the closing row.
        /// </summary>
        static async Task LogLibraryData(TextWriter writer)
        {
            try
            {
                writer.WriteLine("********************************************************************************");

                var documents = await IoC.Get<ILibrary>().GetAllDocumentsAsync();

                foreach (var document in documents)
                {
                    writer.WriteLine("LIBRARY ITEM");
                    writer.WriteLine("\t{0}", document.Title);
                    writer.WriteLine("\tDocID:{0} Version: {1}", document.GetProductId(), document.GetTimeStamp());
                }
                writer.WriteLine("********************************************************************************");
            }
            catch (Exception ex)
            {
                writer.Write(ex.ToString());
            }
        }
    }
}
