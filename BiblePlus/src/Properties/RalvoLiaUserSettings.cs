using System;
using System.Configuration;
using System.Linq;
using System.Windows;
using BiblePlus.Extensions;
using BiblePlus.Utils;
using BiblePlus.ViewModels.Windows;
using BiblePlus.Views.Windows;
using core;
using core.talleVia.logging;
using core.talleVia.settings;
using core.talleVia.thread;
using JetBrains.Annotations;

namespace BiblePlus.Properties
{
    /// <summary>
    /// Per-account settings: one UserSettingsData per customer ID, plus the upgrade flag.
    /// </summary>
    internal sealed class RalvoLiaUserSettings : ApplicationSettingsBase
    {
        private readonly object _lock = new object();
        private readonly DelayedAction _workspaceSaver = new DelayedAction();
        private readonly IDispatcher _dispatcher;

        /// <summary>
        /// Fires when the user settings has changed between customers.
        /// </summary>
        public static event EventHandler CurrentChanged;

        public RalvoLiaUserSettings([NotNull] ILogger logger, [NotNull] IDispatcher dispatcher, [NotNull] IPasswordManager passwordManager) :
            base("5EDEE68B-DB51-4097-899F-340331D66A77")
        {
            if (logger == null) throw new ArgumentNullException("logger");
            if (dispatcher == null) throw new ArgumentNullException("dispatcher");
            if (passwordManager == null) throw new ArgumentNullException("passwordManager");

            _dispatcher = dispatcher;
            // The field is static but set here, so Current only works once an instance has been
            // constructed.
            _passwordManager = passwordManager;
            _passwordManager.CredentialsChanged += passwordManager_CredentialsChanged;
        }

        void passwordManager_CredentialsChanged(object sender, CustomerChangedEventArgs e)
        {
            // Three cases follow. A change away from ID 0 whose target has no settings yet moves
            // the existing entry to the new ID. A known target loads its saved windows. An unknown
            // target gets a fresh main window. CurrentChanged is raised in all three.
            if (e.FromCustomer == e.ToCustomer) return;

            // If this is a false customer ID change (such as during a syncing, when the customer ID switches from the 
            // email address hash to the actual customer ID), there is no need to change users or workspaces.
            var fromUser = Users.FirstOrDefault(us => us.CustomerId == e.FromCustomer);
            var toUser = Users.FirstOrDefault(us => us.CustomerId == e.ToCustomer);
            if (fromUser != null && toUser == null && e.FromCustomer == 0)
                fromUser.CustomerId = e.ToCustomer;

            // If we switched customers, we need to load the appropriate user settings file.
            // The change is raised from a worker thread, so the windows are handled on the UI thread.
            else if (toUser != null)
                _dispatcher.InvokeAsync(() => toUser.LoadSavedWindows());

            // If this is a new customer altogether, we need to create a new window placement.
            else
            {
                _dispatcher.InvokeAsync(() =>
                {
                    // Store the currently open window(s) positions
                    Window[] windows = Application.Current.Windows.Cast<Window>().ToArray();

                    var mainVM = IoC.Get<MainViewModel>();
                    var mainW = Application.Current.MainWindow = IoC.Get<MainWindow>();
                    mainW.DataContext = mainVM;
                    mainW.Show();
                
                    // Close the previous customer's windows
                    windows.ForEach(w => w.Close());
                });
            }


            CurrentChanged.Raise(null, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the workspaces saved for this customer.
        /// </summary>
        /// <returns>The workspaces saved for the current customer.</returns>
        public static UserSettingsData Current
        {
            get
            {
                // Since multiple threads may access the user settings at once, we must lock the access
                // with an object.
                lock (Instance)
                {
                    // Default is read before _passwordManager, which forces the instance, and so
                    // the field, to exist first.
                    Users users = Default.Users;
                    long customerId = _passwordManager.GetRalvoLiaCustomerId(false);
                    // An unknown customer ID gets a new entry, so this never returns null for a
                    // missing user.
                    return users.GetOrCreate(customerId);
                }
            }
        }

        [UserScopedSetting]
        public Users Users
        {
            get
            {
                lock (_lock)
                {
                    // A missing Users entry is replaced by an empty collection and stored, so
                    // callers do not receive null for a fresh profile.
                    var users = this[UserSettingsKey];
                    if (users == null)
                    {
                        users = new Users();
                        this[UserSettingsKey] = users;
                    }
                    return users as Users;
                }
            }
            set { this[UserSettingsKey] = value; }
        }


        /// <summary>
        /// Defaults to true, so a profile without this setting runs Upgrade once.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        [System.Diagnostics.DebuggerNonUserCode]
        public bool UpgradeRequired
        {
            get { return (bool) this[UpgradeRequiredKey]; }
            set { this[UpgradeRequiredKey] = value; }
        }

        private static core.talleVia.settings.IPasswordManager _passwordManager;

        private const string UserSettingsKey = "Users";
        private const string UpgradeRequiredKey = "UpgradeRequired";

        static RalvoLiaUserSettings()
        {
            Instance = new Lazy<RalvoLiaUserSettings>(IoC.Get<RalvoLiaUserSettings>);

            // Solve issue with BiblePlus settings not being carried over when upgrading an assembly
            if (Default.UpgradeRequired)
            {
                Default.Upgrade();
                Default.UpgradeRequired = false;
                Default.Save();
            }
        }

        private static readonly Lazy<RalvoLiaUserSettings> Instance;
        public static RalvoLiaUserSettings Default { get { return Instance.Value; } }
    }
}
