/*
 * View model for an in-app browser page that guides the user through a DRM issue for one document.
 * Both public constructors build an IDRMInteraction, one from an issue code and one from a blocked
 * file-open attempt. They then load the interaction's base page URL, with standard parameters
 * appended, into Uri. NavigatingCommand intercepts navigations to "ot:" URLs, runs the action
 * named by the host and cancels the navigation; every other navigation is left alone. A
 * DRMManifestUpdated notification reloads the interaction and redisplays its page. DisplayUri
 * leaves Uri untouched and sets ErrorMessage when no network is available.
 */
using System;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Navigation;
using BiblePlus.Extensions;
using BiblePlus.ViewModels.Library;
using BiblePlus.Views.Store;
using core;
using core.sybeTor.library.drm;
using core.talleVia.application;
using core.talleVia.network;
using core.melreTor.util;
using Microsoft.Practices.Prism.Commands;
using JetBrains.Annotations;
using core.melreTor;
using System.Runtime.Serialization;

namespace BiblePlus.ViewModels.DRM
{
    [DataContract(Name = "F6DEDB63-D9BF-47E7-942E-425CCC4A2E31")]
    public class DRMInteractionViewModel : ViewModelBase, IRequestCloseViewModel, INotificationListener
    {
        // This should match the schema defined in the HTML document
        private const string OT_SCHEME = "ot";
        private const string SUCCESS_HOST = "success";
        private const string LOGIN_HOST = "login";
        private const string REGISTER_DOWNLOAD_HOST = "registerdownload"; // This word can't have any uppercase letters to be passed in
        private const string MANAGE_DEVICES_HOST = "managedevices";
        private const string SHOW_PRODUCT_PAGE_HOST = "showproductpage";

        #region Properties

        private string _errorMessage;
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                SetProperty(ref _errorMessage, value);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The private constructor holds the setup shared by both public constructors, each of
        /// which passes in the IoC notification center: it creates the navigating command and
        /// subscribes to both DRM notifications.
        /// </summary>
        private DRMInteractionViewModel([NotNull] INotificationCenter notificationCenter)
        {
            if (notificationCenter == null) throw new ArgumentNullException(nameof(notificationCenter));

            _navigatingCommand = new DelegateCommand<NavigatingCancelEventArgs>(OnNavigating, CanNavigating);

            new[]
            {
                "DRMManifestUpdated",
                "DRMBlockedDownload"
            }.ForEach((n) => notificationCenter.Register(this, n));
        }

        public DRMInteractionViewModel(int issue, long docId)
            : this(IoC.Get<INotificationCenter>())
        {
            // Create takes the document id first and the issue second, the reverse of this
            // constructor's parameter order.
            Interaction = DRMInteraction_Win.Create(docId, issue);
            LoadFromInteraction();
        }

        public DRMInteractionViewModel(IFileOpenAttempt fileOpenAttempt, long docId)
            : this(IoC.Get<INotificationCenter>())
        {
            // A file-open attempt always uses the blocked-access interaction type, and the attempt
            // is attached before the page loads.
            Interaction = DRMInteraction_Win.Create(docId, core.sybeTor.library.drm.DRM.InteractionBlockedAccess);
            Interaction.SetFileOpenAttemptOnSuccess(fileOpenAttempt);
            LoadFromInteraction();
        }

        #endregion

        public event EventHandler RequestClose;

        readonly DelegateCommand<NavigatingCancelEventArgs> _navigatingCommand;
        public ICommand NavigatingCommand
        {
            get { return _navigatingCommand; }
        }

        private IDRMInteraction _interaction;

        private IDRMInteraction Interaction
        {
            get
            {
                return _interaction;
            }
            set
            {
                SetProperty(ref _interaction, value);
            }
        }
        #region OT URL

        public void OnNavigating(NavigatingCancelEventArgs eventArgs)
        {
            // Only "ot:" navigations are intercepted; every other URL loads normally in the
            // browser.
            if (eventArgs.Uri.Scheme == OT_SCHEME)
            {
                var action = eventArgs.Uri.Host;
                var data = eventArgs.Uri.Query;
                
                var urlManager = IoC.Get<IRalvoLiaUrlManager>();

                // Hosts are compared after lowercasing, so every host constant must be all
                // lowercase to ever match.
                switch (action.ToLower())
                {
                    case SUCCESS_HOST:
                        Interaction.SendSuccessNotificationIfSet();
                        RequestClose.Raise(this, EventArgs.Empty);
                        break;
                    case LOGIN_HOST:
                        // ShowDialog blocks until the login window closes. After that the
                        // interaction is reloaded and its page redisplayed, so the page reflects
                        // the new login state.
                        var loginWindow = IoC.Get<LoginWindow>();
                        loginWindow.ShowDialog();
                        Interaction.ReloadData();
                        LoadFromInteraction();
                        break;
                    case REGISTER_DOWNLOAD_HOST:
                        var matchedDocId = DocIdRegex.MatchInt(data);
                        if (matchedDocId > 0)
                        {
                            IoC.Get<IDRMManager>().AttemptToRegisterDocumentAsynchronouslyWithProductId(matchedDocId);
                        }
                        break;
                    case MANAGE_DEVICES_HOST:
                        var deviceDocId = DocIdRegex.MatchInt(data);
                        var urlString = urlManager.GetServerDeviceManagementPageAsString();
                        urlString = urlManager.AppendStandardURLParameters(urlString);

                        if (deviceDocId > 0)
                        {
                            // For example, a docId of 42 appends "&docId=42" to the
                            // device-management URL after the standard parameters.
                            urlString += string.Format("&docId={0}", deviceDocId);
                        }

                        DisplayUri(urlString);
                        break;
                    case SHOW_PRODUCT_PAGE_HOST:
                        var productPageDocId = DocIdRegex.MatchInt(data);
                        // The store page is requested, and this window closed, only for a positive
                        // doc id; otherwise the navigation is simply cancelled.
                        if (productPageDocId > 0)
                        {
                            var productPageUrl = urlManager.deprecated_GetServerAtomStoreBaseAsString();
                            productPageUrl += "?command=GetProductsWithDocument&docId=" + productPageDocId;
                            IoC.Get<INotificationCenter>().PostAsync("LoadStorePage", null, productPageUrl);

                            RequestClose.Raise(this, EventArgs.Empty);
                        }
                        break;
                }

                // Every "ot:" navigation is cancelled, including hosts that match no case, so the
                // browser never tries to load these custom URLs.
                eventArgs.Cancel = true;
            }
        }

        public bool CanNavigating(NavigatingCancelEventArgs eventArgs)
        {
            return true;
        }

        #endregion

        #region Notifications

        public void HandleNotification(object sender, string notificationName, object notificationData)
        {
            if (string.Equals(notificationName, "DRMManifestUpdated"))
            {
                // Order matters: the interaction is marked as attempted and reloaded before
                // LoadFromInteraction builds the page URL from it.
                Interaction.RegistrationAttempted();
                Interaction.ReloadData();
                LoadFromInteraction();
            }
        }
        #endregion

        #region VM Stuff

        private void LoadFromInteraction()
        {
            // Guards against a missing interaction; in the paths shown, both public constructors
            // set it before calling here.
            if (Interaction == null)
            {
                return;
            }

            var url = Interaction.GetURLForBasePage();

            var urlManager = IoC.Get<IRalvoLiaUrlManager>();
            var urlString = urlManager.AppendStandardURLParameters(url);

            DisplayUri(urlString);
        }

        private Uri _uri;
        public Uri Uri
        {
            get { return _uri; }
            set { SetProperty(ref _uri, value); }
        }

        private void DisplayUri(string uriString)
        {
            Uri result;

            // If there is no internet, we don't want to show the in app browser
            // we want to just show the error message
            if (NetworkAvailable() && Uri.TryCreate(uriString, UriKind.Absolute, out result))
            {
                Uri = result;
            }
        }

        bool NetworkAvailable()
        {
            var networkAvailable = NetworkInterface.GetIsNetworkAvailable();
            if (!networkAvailable)
            {
                // The message is only ever set here and is not cleared when the network later
                // returns.
                ErrorMessage = "You need to be connected to the internet to register this download.";
            }
            return networkAvailable;
        }

        #endregion
        
        /// <summary>
        /// The lookbehind matches only the digits that immediately follow "?docId=",
        /// case-insensitively. The digits alone are captured, without the prefix.
        /// </summary>
        static readonly Regex DocIdRegex = new Regex(@"(?<=\?docId=)\d+", RegexOptions.IgnoreCase);

    }
}
