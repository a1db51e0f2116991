/*
 * Collects an email and password and hands them to the password manager on a worker thread,
 * closing with a true dialog result when it accepts them. Both buttons go through Submit, which
 * differs only in whether an unknown account may be created. On failure the account manager's last
 * error message is shown, or a fixed text when it has none.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using BiblePlus.Views.Windows;
using core.talleVia.settings;
using JetBrains.Annotations;

namespace BiblePlus.Views.Store
{
    /// <summary>
    /// Signs in to the account (or creates one) through the password manager; the account
    /// manager's last error is shown when that fails.
    /// </summary>
    public partial class LoginWindow : HeaderedWindow
    {
        private readonly IPasswordManager _passwordManager;
        private readonly IRalvoLiaAccountManager _accountManager;

        public LoginWindow([NotNull] IPasswordManager passwordManager, [NotNull] IRalvoLiaAccountManager accountManager)
        {
            if (passwordManager == null) throw new ArgumentNullException(nameof(passwordManager));
            if (accountManager == null) throw new ArgumentNullException(nameof(accountManager));
            _passwordManager = passwordManager;
            _accountManager = accountManager;
            InitializeComponent();
            // The main window becomes the owner only when it exists, is loaded and is not this
            // window, since a window cannot own itself.
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow != this && Application.Current.MainWindow.IsLoaded)
                Owner = Application.Current.MainWindow;
            UserName.Text = _passwordManager.GetRalvoLiaUserName() ?? string.Empty;
        }

        private void SignInClick(object sender, RoutedEventArgs e)
        {
            Submit(false);
        }

        private void CreateAccountClick(object sender, RoutedEventArgs e)
        {
            Submit(true);
        }

        private async void Submit(bool allowAccountCreation)
        {
            // Only the user name is trimmed; the password is passed exactly as typed.
            var user = UserName.Text.Trim();
            var password = Password.Password;
            if (user.Length == 0 || password.Length == 0)
            {
                ErrorText.Text = "Enter your email and password.";
                return;
            }

            // The whole window is disabled during the attempt so neither button can start a second
            // one.
            IsEnabled = false;
            ErrorText.Text = string.Empty;
            // The password manager talks to the account server, so it runs off the UI thread.
            var ok = await Task.Run(() => _passwordManager.AttemptToSetRalvoLiaUsernameAndPassword(user, password, allowAccountCreation));
            IsEnabled = true;
            if (ok)
            {
                // Setting DialogResult closes a window shown with ShowDialog, which then returns
                // true to the caller.
                DialogResult = true;
                return;
            }
            ErrorText.Text = _accountManager.GetLastErrorMessage() ?? "Sign in failed.";
        }
    }
}
