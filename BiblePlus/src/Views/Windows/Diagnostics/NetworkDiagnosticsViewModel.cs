/*
 * Runs network diagnostics: six named checks, each wrapped in a Test, cover local network
 * availability, several server connections and an account login. Running them resets every Test,
 * runs them all in parallel on a background task and then raises ContainsFailedTest; the results
 * can be written to a text log. The login and sync checks share one credential lookup: explicit
 * Username and Password when CredentialsSpecified is set, else saved credentials, else the check
 * reports CantTest. A placeholder password stands for the saved one until the user edits it.
 */
namespace BiblePlus.Views.Windows.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Threading.Tasks;
    using core;
    using core.talleVia.settings;
    using core.melreTor.util;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Win32;
    using Views.Windows;
    using ViewModels;

    public class NetworkDiagnosticsViewModel : ViewModelBase
    {
        /// <summary>
        /// List order is the display and log order; tests run in parallel, so it isn't the run
        /// order.
        /// </summary>
        private readonly List<Test> _tests = new List<Test>();

        private readonly DelegateCommand _runTestsCommands;
        private readonly DelegateCommand _saveLogCommand;
        private string _currentTest;
        private bool _testsInProgress;
        private string _username;
        private string _password;
        private bool _credentialsSpecified;
        /// <summary>
        /// True only while Password still holds the constructor's placeholder; every Password set
        /// clears it.
        /// </summary>
        private bool _passwordIsMask;

        public NetworkDiagnosticsViewModel()
        {
            this._runTestsCommands = new DelegateCommand(this.OnRunTests);
            this._saveLogCommand = new DelegateCommand(this.OnSaveLog);

            this._tests.Add(new Test(this.HasInternetConnection, "Internet connection"));
            this._tests.Add(new Test(this.TestOTStoreConnection, "RalvoLia store connection"));
            this._tests.Add(new Test(this.TestDDRConnection, "Daily Reading plans connection"));
            this._tests.Add(new Test(this.TestAccountServerConnection, "RalvoLia account login connection"));
            this._tests.Add(new Test(this.TestLogin, "User account login"));
            this._tests.Add(new Test(this.TestSyncConnection, "Sync connection"));

            var passwordManager = IoC.Get<IPasswordManager>();

            if (passwordManager.HasStoreCredentials())
            {
                this.Username = passwordManager.GetRalvoLiaUserName();
                // The mask is only a placeholder; if CredentialsSpecified is checked without
                // editing, the saved password is used instead.
                this.Password = "****";
                // Must follow the Password assignment, because the Password setter clears this
                // flag.
                this._passwordIsMask = true;
            }
        }

        public IList<Test> Tests => this._tests;

        public System.Windows.Input.ICommand RunTestsCommand => this._runTestsCommands;
        public System.Windows.Input.ICommand SaveLogCommand => this._saveLogCommand;

        public string CurrentTest
        {
            get => this._currentTest;
            set => this.SetProperty(ref this._currentTest, value);
        }

        public bool TestsInProgress
        {
            get => this._testsInProgress;
            set => this.SetProperty(ref this._testsInProgress, value);
        }

        public string Username
        {
            get => this._username;
            set => this.SetProperty(ref this._username, value);
        }

        public string Password
        {
            get => this._password;
            set
            {
                // Any write, even an identical value, marks the password as typed by the user.
                this._passwordIsMask = false;
                this.SetProperty(ref this._password, value);
            }
        }

        public bool CredentialsSpecified
        {
            get => this._credentialsSpecified;
            set => this.SetProperty(ref this._credentialsSpecified, value);
        }

        /// <summary>
        /// Computed on each read; OnRunTests raises its change notification after all tests finish.
        /// </summary>
        public bool ContainsFailedTest => this._tests.Any(test => test.Status == TestStatus.Failure);

        private void OnRunTests()
        {
            this.TestsInProgress = true;
            Task.Factory.StartNew(() =>
            {
                // All results are cleared before any test runs, so no stale result from the
                // previous run shows; Parallel.ForEach blocks until every test is done, so
                // TestsInProgress turns false and ContainsFailedTest is refreshed only after the
                // last one, from the background thread.
                this._tests.ForEach(test => { test.Reset(); });
                Parallel.ForEach(this._tests, test => { test.RunTest(); });

                this.TestsInProgress = false;
                this.OnPropertyChanged(() => this.ContainsFailedTest);
            });
        }

        private void OnSaveLog()
        {
            var dialog = new SaveFileDialog
            {
                AddExtension = true,
                CheckPathExists = true,
                DefaultExt = ".txt",
                FileName = "Bible+Log.txt",
                Filter = "Text Documents (*.txt)|*.txt|All Files (*.*)|*.*",
                OverwritePrompt = true,
                Title = "Save Log File",
                ValidateNames = true
            };

            if (dialog.ShowDialog() == true)
            {
                try
                {
                    // For each test: its description, a Result line with the status name, an Error
                    // line, the detailed error when present, and a blank separator line.
                    using (var writer = new StreamWriter(dialog.OpenFile()))
                    {
                        foreach (var test in this._tests)
                        {
                            writer.WriteLine(test.Description);
                            writer.WriteLine("Result: {0}", test.Status);
                            writer.WriteLine("Error: {0}", test.ErrorMessage);
                            if (!string.IsNullOrWhiteSpace(test.DetailedError))
                            {
                                writer.WriteLine(test.DetailedError);
                            }

                            writer.WriteLine();
                        }
                    }
                }
                catch (Exception e)
                {
                    // Open or write failures are reported to the user instead of being thrown.
                    otMessageBox.Show($"Failed to save log file{Environment.NewLine}{e.Message}");
                }
            }
        }

        private TestResult HasInternetConnection()
        {
            // Checks only that a local network interface is up, not that any server is reachable.
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                return TestResult.Success();
            }

            return TestResult.Failure("No network connection available");
        }

        private TestResult TestAccountServerConnection()
        {
            var url = IoC.Get<IRalvoLiaUrlManager>().GetAccountLoginUrl();

            return this.TestServerConnection(url);
        }

        private TestResult TestOTStoreConnection()
        {
            var url = IoC.Get<IRalvoLiaUrlManager>().GetStoreHomePageUrl();

            return this.TestServerConnection(url);
        }

        private TestResult TestDDRConnection()
        {
            // A fixed address, unlike the other checks, which get theirs from IRalvoLiaUrlManager.
            var url = "https://ralvolia.com/store/br5/app/daily_reading/json";

            return this.TestServerConnection(url);
        }

        private TestResult TestSyncConnection()
        {
            var url = IoC.Get<IRalvoLiaUrlManager>().GetSyncUserInfoUrl();

            // Only the sync check sends credentials.
            return this.TestServerConnection(url, true);
        }

        /// <summary>
        /// Returns Success only for a response with status OK after redirects; a missing response,
        /// another status or any exception becomes Failure, and missing credentials become
        /// CantTest.
        /// </summary>
        private TestResult TestServerConnection(string uri, bool includeAuth = false)
        {
            // Parsed outside the try, so an invalid address throws to Test.RunTest, which records
            // a Failure carrying the exception's message.
            var url = new Uri(uri);

            try
            {
                var webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.AllowAutoRedirect = true;

                if (includeAuth)
                {
                    if (!this.GetUserCredentials(out var username, out var password))
                    {
                        return TestResult.CantTest("No login credentials available");
                    }

                    webRequest.Credentials = new NetworkCredential(username, password);
                }

                // HttpWebRequest throws WebException for error statuses, so those reach the catch;
                // the status check below covers other non-OK responses.
                var httpResponse = webRequest.GetResponse() as HttpWebResponse;
                if (httpResponse == null)
                {
                    return TestResult.Failure($"Failed to receive a valid response from {url}");
                }

                httpResponse.Close();
                if (httpResponse.StatusCode != HttpStatusCode.OK)
                {
                    return TestResult
                        .Failure($"Received an invalid response from {url}, Response: {httpResponse.StatusCode}");
                }
            }
            catch (Exception e)
            {
                // The exception is passed on so its message and inner-exception chain appear in
                // the result.
                return TestResult.Failure($"Could not reach RalvoLia server {url}", e);
            }

            return TestResult.Success();
        }

        /// <summary>
        /// A failed login puts the short error in ErrorMessage and the verbose one in
        /// DetailedError, which the saved log includes.
        /// </summary>
        private TestResult TestLogin()
        {
            if (!this.GetUserCredentials(out var username, out var password))
            {
                return TestResult.CantTest("No login credentials available");
            }

            var accountManager = IoC.Get<IRalvoLiaAccountManager>();
            if (!accountManager.Login(username, password))
            {
                var result = TestResult.Failure("Failed to login" + Environment.NewLine +
                                                accountManager.GetLastErrorMessage());
                result.DetailedError = "Failed to login" + Environment.NewLine +
                                       accountManager.GetVerboseLastErrorMessage();

                return result;
            }

            return TestResult.Success();
        }

        private bool GetUserCredentials(out string username, out string password)
        {
            // Example: saved credentials exist and the user ticks CredentialsSpecified without
            // editing; Password is still the placeholder, so the saved password is sent with the
            // shown Username. Typing any password clears the mask, and the typed value is sent
            // instead.
            if (this.CredentialsSpecified)
            {
                username = this.Username;
                password = this._passwordIsMask
                    ? IoC.Get<IPasswordManager>().GetRalvoLiaPassword()
                    : this.Password;

                return true;
            }

            // Try using whatever is saved.
            var passwordManager = IoC.Get<IPasswordManager>();

            // Without the checkbox, entered fields are ignored and only saved credentials count.
            if (passwordManager.HasStoreCredentials())
            {
                username = passwordManager.GetRalvoLiaUserName();
                password = passwordManager.GetRalvoLiaPassword();

                return true;
            }

            // None available :(
            username = null;
            // Out parameters must be assigned even when no credentials exist; callers then return
            // CantTest.
            password = null;

            return false;
        }
    }
}
