/*
 * Builds and caches the absolute URLs the reader uses for sync, store, account, DRM, help and
 * message-center requests, and adds device, build and account parameters to outgoing URLs. Each
 * URL is put together from static string parts: a scheme chosen by mUseSecureUrl, a host made of a
 * subdomain and a domain, and one or more path segments. Each getter builds its URL once under the
 * shared mLock, stores it in its own static otString field and returns that stored value
 * afterwards. Later changes to the parts or to the scheme therefore reach only URLs not yet built,
 * except the five sync URLs that SetUseSecureUrl clears. OverrideValues replaces parts by name, so
 * it has to run before the first getter call for its values to appear in cached URLs. The
 * interface members forward to the static getters and convert their otString results to string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using core.talleVia.application;
using core.talleVia.device;
using core.talleVia.settings;
using core.talleVia.thread;
using core.talleVia.network;

using core.talleVia.types;
using Int64 = System.Int64;

using core.melreTor.readerSettings;
using core.melreTor.buildIdDiviner;

using core.talleVia.prideDexs;
using core.talleVia.prideDexs.windows;

namespace core.melreTor.util
{
    /// <summary>
    /// Every field is static, including the lock, the flag and all caches, so all instances share
    /// one set of URL parts and cached results. The interface members act on that shared state
    /// rather than on anything per instance.
    /// </summary>
    class otRalvoLiaUrlManager : otObject, IRalvoLiaUrlManager
    {
        /// <summary>
        /// Guards the lazy build of every cached URL in the class. One mutex serves all getters, so
        /// two threads asking for the same URL at the same moment build it once, and both then
        /// receive the stored instance.
        /// </summary>
        private static otThreadMutex mLock = new otThreadMutex();

        /// <summary>
        /// Reader-setting ids read by AppendStandardURLParameters. A string stored under
        /// TAG_BIBLE0R_DEBUG becomes the debug parameter, and one stored under
        /// TAG_APP_DEMO0R_LICENSE_CHECKER becomes the demo parameter.
        /// </summary>
        private const int TAG_BIBLE0R_DEBUG = 125;
        private const int TAG_APP_DEMO0R_LICENSE_CHECKER = 133;

        //
        //Value Strings (serverSettings, etc)
        //

        private static string HTTP_URL_PREFIX_WCHAR = "http://";
        /// <summary>
        /// The secure prefix, used whenever mUseSecureUrl is true, and the plain prefix above are
        /// written verbatim at the start of every URL. The host is appended straight after the
        /// prefix, so an override must keep the trailing separator.
        /// </summary>
        private static string HTTPS_URL_PREFIX_WCHAR = "https://";

        /// <summary>
        /// Sync URLs take their host from SYNC_SUBDOMAIN_WCHAR followed by RALVOLIA_DOT_COM_WCHAR.
        /// Store, account, help and message-center URLs use WEB_SUBDOMAIN_WCHAR followed by
        /// STORE_SERVER_WCHAR. The parts are joined with no separator, so each subdomain must keep
        /// its trailing dot.
        /// </summary>
        private static string SYNC_SUBDOMAIN_WCHAR = "sync.";
        private static string WEB_SUBDOMAIN_WCHAR = "www.";
        /// <summary>
        /// The two domain strings start out equal but can be overridden separately, which lets the
        /// sync host and the store host point at different servers.
        /// </summary>
        private static string RALVOLIA_DOT_COM_WCHAR = "ralvolia.example";
        private static string STORE_SERVER_WCHAR = "ralvolia.example";

        /// <summary>
        /// Sync paths begin with a slash because each one follows the host directly, with nothing
        /// in between.
        /// </summary>
        private static string SYNC_GET_STATUS_WCHAR = "/syncables/status.xml";
        private static string SYNC_POST_ITEM_WCHAR = "/syncables/syncitem.xml";
        private static string SYNC_GET_UPDATE_WCHAR = "/syncables.xml";
        /// <summary>
        /// Query key for the update request. GetServerSyncRequestUpdateUrlAsString places it last
        /// with no value, so the caller appends the sequence number.
        /// </summary>
        private static string SYNC_GET_ABOVE_SEQNUM_WCHAR = "above=";
        private static string ACCOUNTS_SIGNOUT_WCHAR = "/accounts/sign_out";
        private static string SYNC_EXTERNAL_SERVICES_WCHAR = "/external";
        private static string SYNC_NEW_ACCOUNT_SIGNUP = "/syncables/signup";
        private static string SYNC_RELEASE_LOCK_WCHAR = "/syncables/release_lock";
        private static string SYNC_GET_TABLE_SCHEMA_WCHAR = "/syncables/get_table_schema";

        /// <summary>
        /// Despite its name, this starts with a slash and is appended after the store host as a
        /// path segment. The message-center file names below follow it directly, which is why they
        /// carry no leading slash.
        /// </summary>
        private static string MESSAGE_CENTER_SUBDOMAIN_WCHAR = "/app/";
        private static string MESSAGE_CENTER_CHANNELS_URL_WCHAR = "message_channels.json";
        private static string MESSAGE_CENTER_MESSAGES_URL_WCHAR = "messages.json";
        private static string MESSAGE_CENTER_PUSH_URL_WCHAR = "installs.json";
        private static string MESSAGE_CENTER_CHANNEL_SUBSCRIBE_URL_WCHAR = "message_subscriptions.json";
        private static string MESSAGE_CENTER_MESSAGE_CONTENT_URL_BASE_WCHAR = "messages/"; // Special: needs ID appended, and is the only URL that doesn't have an extension
        private static string MESSAGE_CENTER_CHANNEL_SYNC_URL_WCHAR = "installs/sync.json";
        private static string MESSAGE_CENTER_PUSH_INTERACTION_URL_WCHAR = "message_interactions.json";

        /// <summary>
        /// Absolute store paths appended directly after WEB_SUBDOMAIN_WCHAR plus
        /// STORE_SERVER_WCHAR. Each one begins with a slash and forms the whole path of its URL.
        /// </summary>
        private static string STORE_BASE_WCHAR = "/store/br5/content/AtomStore.php";
        private static string PRODUCT_DOWNLOAD_XML_WCHAR = "/store/br5/app/in-app/xml/download_products";
        private static string DOCUMENT_DOWNLOAD_XML_WCHAR = "/store/br5/app/in-app/xml/download_documents";
        private static string PRODUCT_INFO_XML_WCHAR = "/store/br5/app/in-app/xml/product_info";
        private static string DRM_MANIFEST_WCHAR = "/store/br5/app/in-app/xml/product_manifest";
        private static string UPDATE_DOCUMENTS_XML_WCHAR = "/store/br5/app/in-app/xml/update_documents";
        private static string UPDATE_PRODUCTS_XML_WCHAR = "/store/br5/app/in-app/xml/update_products";
        private static string ACCOUNT_PRODUCTS_XML_WCHAR = "/store/br5/app/in-app/xml/account_products";
        /// <summary>
        /// REGISTER_PRODUCTS_XML_WCHAR and the daily-reading template path have no case in
        /// OverrideValues, so they always keep these values.
        /// </summary>
        private static string REGISTER_PRODUCTS_XML_WCHAR = "/store/br5/app/in-app/xml/register_products";
        private static string DAILY_READING_TEMPLATE_DOWNLOAD_XML_WCHAR = "/store/br5/app/in-app/xml/download_reading_templates";

        /// <summary>
        /// Relative DRM segments that follow STORE_CONTROLLER_BASE_WCHAR and
        /// PLATFORM_CONTROLLER_WCHAR, hence no leading slash. DRM_INFO_WCHAR has no trailing slash,
        /// while the interaction and device-management segments end with one.
        /// </summary>
        private static string DRM_INFO_WCHAR = "drm_info";
        private static string DRM_INTERACTION_WCHAR = "drm_interaction/";
        private static string DRM_DEVICE_MANAGEMENT_WCHAR = "manage_app_installs/";
        /// <summary>
        /// These paths follow the host directly. Like the message-center parts, none of them can be
        /// changed through OverrideValues.
        /// </summary>
        private static string STORE_PURCHASE_UPDATE_URL = "/store/br5/misc/library_sync.php";
        private static string ACCOUNT_WHY_URL_PATH = "/app/store/info/app_feature_account";
        private static string HELP_VIDEO_INDEX_PATH = "/articles/index"; // Needs the base controller
        private static string RG_HELP_GENERAL_PATH = "/articles/resource_guide"; // Needs the base controller
        private static string RG_HELP_TAGS_PATH = "/articles/resource_guide/tags"; // Needs base controller
        private static string ABOUT_NTE_PATH = "/articles/flying_eagle/about"; // Needs base controller

        /// <summary>
        /// Lazily built URL caches. Null means the URL has not been built yet. Each field is filled
        /// once by its getter under mLock and then returned unchanged until something resets it to
        /// null.
        /// </summary>
        private static otString ServerSyncPostItemUrlAsString = null;
        private static otString ServerSyncGetUserInfoUrlAsString = null;
        private static otString ServerSyncGetReleaseLockUrlAsString = null;
        private static otString ServerSyncRequestUpdateUrlAsString = null;
        private static otString ServerSyncExternalServicesUrlAsString = null;
        private static otString ServerSyncNewAccountUrlAsString = null;
        private static otString ServerLogoutUrlAsString = null;
        private static otString ServerTestLoginUrlAsString = null;

        private static otString ServerDocumentInfoXMLUrlAsString = null;
        private static otString ServerAtomStoreBaseAsString = null;
        private static otString ServerProductDownloadUrlAsString = null;
        private static otString ServerDocumentDownloadUrlAsString = null;
        private static otString ServerDailyReadingTemplateDownloadUrlAsString = null;

        private static otString ServerDRMInteractionUrlAsString = null;
        private static otString ServerDRMInfoUrlAsString = null;
        private static otString ServerDRMManifestUrlAsString = null;
        private static otString ServerDRMDeviceManagementUrlAsString = null;

        private static otString ServerSyncGetTableSchemaUrlAsString = null;

        private static otString MessageCenterChannelUrlAsString = null;
        private static otString MessageCenterMessageUrlAsString = null;
        private static otString MessageCenterPushNotificationRegistrationUrlAsString = null;
        private static otString MessageCenterChannelSubscriptionUrlAsString = null;
        private static otString MessageCenterMessageContentUrlBaseAsString = null;
        private static otString MessageCenterChannelSyncUrlAsString = null;
        private static otString MessageCenterPushInteractionUrlAsString = null;

        private static otString AccountWhyUrlAsString = null;

        private static otString ServerStorePurchaseUpdateUrlAsString = null;

        //Store endpoints
        private static string STORE_CONTROLLER_BASE_WCHAR = "/store/br5/app/in-app/";
        /// <summary>
        /// Controller bases end with a slash, and the page segments after them are relative and
        /// also end with a slash. The daily-reading base replaces the in-app base only for the
        /// templates page and cannot be overridden.
        /// </summary>
        private static string DAILY_READING_CONTROLLER_BASE_WCHAR = "/store/br5/app/daily_reading/";
        private static string PLATFORM_CONTROLLER_WCHAR = "pc/";
        private static string ACCOUNT_PAGE_WCHAR = "me/";
        private static string UPDATES_PAGE_WCHAR = "updates/";
        private static string SEARCH_PAGE_WCHAR = "search/";
        private static string CATEGORIES_PAGE_WCHAR = "categories/";
        private static string PLATFORM_PURCHASED_DOWNLOADS_PAGE_WCHAR = "platform_purchased_downloads/";
        private static string PRODUCTS_WITH_DOCUMENT_PAGE_WCHAR = "products_with_document/";
        private static string RELATED_CONTENT_PAGE_WCHAR = "related_content/";
        private static string PRODUCT_PAGE_WCHAR = "product/"; // Needs a product ID and an "/" after it
        private static string XML_CONTROLLER_WCHAR = "xml/";

        //Account endpoints
        private static string ACCOUNT_LOGIN_ACTION_WCHAR = "login/";
        private static string ACCOUNT_CREATE_ACTION_WCHAR = "create_account/";
        /// <summary>
        /// Unlike the create and login actions, this reset-password path is absolute. It follows
        /// the host directly and skips the controller segments.
        /// </summary>
        private static string ACCOUNT_RESET_PASSWORD_ACTION_WCHAR = "/store/do_forgot.php";

        /// <summary>
        /// Action names shared by the XML-controller action URLs. The credential and merge names
        /// are also reused by the platform-controller page URLs. None of them has a trailing slash.
        /// </summary>
        private static string INFORM_ANONYMOUS_SIGN_IN_ACTION_WCHAR = "inform_anonymous_sign_in_action";
        private static string CREDENTIAL_ANONYMOUS_ACCOUNT_ACTION_WCHAR = "credential_anonymous_account";
        private static string MERGE_ANONYMOUS_ACCOUNT_ACTION_WCHAR = "merge_anonymous_account";

        private static otString ServerStoreHomePageUrlAsString = null;
        private static otString ServerStoreFreeCategoryPageUrlAsString = null;
        private static otString ServerStoreAccountPageUrlAsString = null;
        private static otString ServerStoreUpdatePageUrlAsString = null;
        private static otString ServerStoreSearchPageUrlAsString = null;
        private static otString ServerStoreCategoriesPageUrlAsString = null;
        private static otString ServerStorePlatformPurchasedDownloadsPageUrlAsString = null;
        private static otString ServerStoreProductsWithDocumentPageUrlAsString = null;
        private static otString ServerStoreRelatedContentPageUrlAsString = null;
        private static otString ServerStoreProductPageUrlAsString = null;
        private static otString ServerStoreDailyReadingTemplatesPageUrlAsString = null;

        private static otString ServerAccountLoginUrlAsString = null;
        private static otString ServerAccountCreationUrlAsString = null;
        private static otString ServerAccountPasswordResetUrlAsString = null;
        /// <summary>
        /// The plain and Action fields cache XML-controller URLs. The Page fields cache
        /// platform-controller URLs built from the same action names, so the two forms never share
        /// a cache.
        /// </summary>
        private static otString ServerInformAnonymousSignInAction = null;
        private static otString ServerCredentialAnonymousAccount = null;
        private static otString ServerMergeAnonymousAccountAction = null;
        private static otString ServerCredentialAnonymousAccountPage = null;
        private static otString ServerMergeAnonymousAccountPage = null;

        private static otString ServerUpdateProductsUrlAsString = null;
        private static otString ServerUpdateDocumentsUrlAsString = null;
        private static otString ServerAccountProductsUrlAsString = null;
        private static otString ServerRegisterProductsUrlAsString = null;

        private static otString ServerStoreHelpVideosURLAsString = null;
        private static otString ServerRGHelpGeneralURLAsString = null;
        private static otString ServerRGHelpTagsURLAsString = null;
        private static otString ServerAboutNteURLAsString = null;

        /// <summary>
        /// Scheme switch read by each getter when it builds, true by default. Changing it affects
        /// only URLs built afterwards, apart from the five caches that SetUseSecureUrl clears.
        /// </summary>
        private static Boolean mUseSecureUrl = true;


        #region IRalvoLiaUrlManager Members

        /// <summary>
        /// Applies named replacements to the URL parts. Each tuple's first item is matched against
        /// the constant names without regard to case, and the second item is stored verbatim.
        /// Entries are applied in order, so a repeated name keeps its last value. Names with no
        /// case here, such as the message-center parts, are skipped without error. Only URLs built
        /// after this call see the new parts.
        /// </summary>
        void IRalvoLiaUrlManager.OverrideValues(System.Collections.Generic.IEnumerable<Tuple<string, string>> overrides)
        {
            // A null sequence is rejected before any part changes. A tuple whose first item is
            // null fails later, inside the loop, after the entries before it have already been
            // applied.
            if (null == overrides)
            {
                throw new ArgumentNullException("overrides");
            }

            foreach (Tuple<String, String> tup in overrides)
            {
                // Upper-casing with the invariant culture sends both sync_subdomain_wchar and
                // Sync_Subdomain_Wchar to the SYNC_SUBDOMAIN_WCHAR case, and turns the flag name
                // mUseSecureUrl into MUSESECUREURL.
                switch (tup.Item1.ToUpperInvariant())
                {
                    case "HTTP_URL_PREFIX_WCHAR":
                        HTTP_URL_PREFIX_WCHAR = tup.Item2;
                        break;

                    case "HTTPS_URL_PREFIX_WCHAR":
                        HTTPS_URL_PREFIX_WCHAR = tup.Item2;
                        break;

                    case "SYNC_SUBDOMAIN_WCHAR":
                        SYNC_SUBDOMAIN_WCHAR = tup.Item2;
                        break;

                    case "WEB_SUBDOMAIN_WCHAR":
                        WEB_SUBDOMAIN_WCHAR = tup.Item2;
                        break;

                    case "RALVOLIA_DOT_COM_WCHAR":
                        RALVOLIA_DOT_COM_WCHAR = tup.Item2;
                        break;

                    case "STORE_SERVER_WCHAR":
                        STORE_SERVER_WCHAR = tup.Item2;
                        break;

                    case "SYNC_GET_STATUS_WCHAR":
                        SYNC_GET_STATUS_WCHAR = tup.Item2;
                        break;

                    case "SYNC_POST_ITEM_WCHAR":
                        SYNC_POST_ITEM_WCHAR = tup.Item2;
                        break;

                    case "SYNC_GET_UPDATE_WCHAR":
                        SYNC_GET_UPDATE_WCHAR = tup.Item2;
                        break;

                    case "SYNC_GET_ABOVE_SEQNUM_WCHAR":
                        SYNC_GET_ABOVE_SEQNUM_WCHAR = tup.Item2;
                        break;

                    case "ACCOUNTS_SIGNOUT_WCHAR":
                        ACCOUNTS_SIGNOUT_WCHAR = tup.Item2;
                        break;

                    case "SYNC_EXTERNAL_SERVICES_WCHAR":
                        SYNC_EXTERNAL_SERVICES_WCHAR = tup.Item2;
                        break;

                    case "SYNC_NEW_ACCOUNT_SIGNUP":
                        SYNC_NEW_ACCOUNT_SIGNUP = tup.Item2;
                        break;

                    case "SYNC_RELEASE_LOCK_WCHAR":
                        SYNC_RELEASE_LOCK_WCHAR = tup.Item2;
                        break;

                    case "SYNC_GET_TABLE_SCHEMA_WCHAR":
                        SYNC_GET_TABLE_SCHEMA_WCHAR = tup.Item2;
                        break;

                    case "STORE_BASE_WCHAR":
                        STORE_BASE_WCHAR = tup.Item2;
                        break;

                    case "PRODUCT_DOWNLOAD_XML_WCHAR":
                        PRODUCT_DOWNLOAD_XML_WCHAR = tup.Item2;
                        break;

                    case "DOCUMENT_DOWNLOAD_XML_WCHAR":
                        DOCUMENT_DOWNLOAD_XML_WCHAR = tup.Item2;
                        break;

                    case "PRODUCT_INFO_XML_WCHAR":
                        PRODUCT_INFO_XML_WCHAR = tup.Item2;
                        break;

                    case "DRM_MANIFEST_WCHAR":
                        DRM_MANIFEST_WCHAR = tup.Item2;
                        break;

                    case "UPDATE_DOCUMENTS_XML_WCHAR":
                        UPDATE_DOCUMENTS_XML_WCHAR = tup.Item2;
                        break;

                    case "UPDATE_PRODUCTS_XML_WCHAR":
                        UPDATE_PRODUCTS_XML_WCHAR = tup.Item2;
                        break;

                    case "ACCOUNT_PRODUCTS_XML_WCHAR":
                        ACCOUNT_PRODUCTS_XML_WCHAR = tup.Item2;
                        break;

                    case "DRM_INFO_WCHAR":
                        DRM_INFO_WCHAR = tup.Item2;
                        break;

                    case "DRM_INTERACTION_WCHAR":
                        DRM_INTERACTION_WCHAR = tup.Item2;
                        break;

                    case "DRM_DEVICE_MANAGEMENT_WCHAR":
                        DRM_DEVICE_MANAGEMENT_WCHAR = tup.Item2;
                        break;

                    case "STORE_CONTROLLER_BASE_WCHAR":
                        STORE_CONTROLLER_BASE_WCHAR = tup.Item2;
                        break;

                    case "PLATFORM_CONTROLLER_WCHAR":
                        PLATFORM_CONTROLLER_WCHAR = tup.Item2;
                        break;

                    case "ACCOUNT_PAGE_WCHAR":
                        ACCOUNT_PAGE_WCHAR = tup.Item2;
                        break;

                    case "UPDATES_PAGE_WCHAR":
                        UPDATES_PAGE_WCHAR = tup.Item2;
                        break;

                    case "SEARCH_PAGE_WCHAR":
                        SEARCH_PAGE_WCHAR = tup.Item2;
                        break;

                    case "CATEGORIES_PAGE_WCHAR":
                        CATEGORIES_PAGE_WCHAR = tup.Item2;
                        break;

                    case "XML_CONTROLLER_WCHAR":
                        XML_CONTROLLER_WCHAR = tup.Item2;
                        break;

                    case "ACCOUNT_LOGIN_ACTION_WCHAR":
                        ACCOUNT_LOGIN_ACTION_WCHAR = tup.Item2;
                        break;

                    case "ACCOUNT_CREATE_ACTION_WCHAR":
                        ACCOUNT_CREATE_ACTION_WCHAR = tup.Item2;
                        break;

                    // Sets the scheme flag directly and clears no cache, so URLs built earlier
                    // keep their scheme. Convert.ToBoolean accepts true or false in any letter
                    // case and throws FormatException for other text, which stops the overrides
                    // still to come.
                    case "MUSESECUREURL":
                        mUseSecureUrl = Convert.ToBoolean(tup.Item2);
                        break;

                }
            }
        }

        /// <summary>
        /// Each interface forwarder calls the matching static getter, which builds and caches the
        /// URL on first use, and converts the otString result to string.
        /// </summary>
        string IRalvoLiaUrlManager.GetServerDeviceManagementPageAsString()
        {
            return (string)GetServerDeviceManagementPageAsString();
        }

        /// <summary>
        /// Wraps the text in an otMutableString and lets the static overload rewrite that buffer
        /// with the standard parameters. It then converts the rewritten buffer back to a new
        /// string, because .NET strings cannot change in place.
        /// </summary>
        string IRalvoLiaUrlManager.AppendStandardURLParameters(string url)
        {
            otMutableString mutableUrl = (otMutableString)url;
            AppendStandardURLParameters(mutableUrl);
            return (string)mutableUrl;
        }

        /// <summary>
        /// Expects the argument to be an otHTTPURL; the explicit cast throws InvalidCastException
        /// for any other IHTTPURL implementation. The parameters are set on the caller's own
        /// object, and that object's text is returned.
        /// </summary>
        string IRalvoLiaUrlManager.AppendStandardURLParameters(IHTTPURL url)
        {
            AppendStandardURLParameters((otHTTPURL)url);
            return ((core.talleVia.prideDexs.IObject)url).ToOTString();
        }

        /// <summary>
        /// Returns the cached atom-store base from the web host. Callers extend it with their own
        /// product text.
        /// </summary>
        string IRalvoLiaUrlManager.deprecated_GetServerAtomStoreBaseAsString()
        {
            return (string)deprecated_GetServerAtomStoreBaseAsString();
        }

        /// <summary>
        /// Returns the cached store home URL, which ends with the platform controller segment and a
        /// slash.
        /// </summary>
        string IRalvoLiaUrlManager.GetStoreHomePageUrl()
        {
            return (string)GetServerStoreHomePageUrlAsString();
        }

        /// <summary>
        /// Appends free with no trailing slash to the store home URL.
        /// GetServerStoreFreeCategoryPageUrlAsString appends free/ instead, so the two results
        /// differ by the final slash.
        /// </summary>
        string IRalvoLiaUrlManager.GetStoreFreePageUrl()
        {
            return (string)GetServerStoreHomePageUrlAsString() + "free";
        }

        /// <summary>
        /// Returns the cached account page URL under the platform controller.
        /// </summary>
        string IRalvoLiaUrlManager.GetStoreAccountPageUrl()
        {
            return (string)GetServerStoreAccountPageUrlAsString();
        }

        /// <summary>
        /// Appends br5 to the cached store home URL. The result is built again on every call and is
        /// not cached.
        /// </summary>
        string IRalvoLiaUrlManager.GetStoreResourceGuideContentPageUrl()
        {
            return (string)GetServerStoreHomePageUrlAsString() + "br5";
        }

        /// <summary>
        /// Returns the search page URL, which ends with a slash and carries no query.
        /// </summary>
        string IRalvoLiaUrlManager.GetStoreSearchPageUrl()
        {
            return (string)GetServerStoreSearchPageUrlAsString();
        }

        /// <summary>
        /// Returns the XML-controller login action URL, not a platform page.
        /// </summary>
        string IRalvoLiaUrlManager.GetAccountLoginUrl()
        {
            return (string)GetServerAccountLoginUrlAsString();
        }

        /// <summary>
        /// Returns the status URL with the device_id query as it stood when the URL was first
        /// built.
        /// </summary>
        string IRalvoLiaUrlManager.GetSyncUserInfoUrl()
        {
            return (string)GetServerSyncGetUserInfoUrlAsString();
        }

        #endregion

        /// <summary>
        /// Builds the device_id query pair for the sync URLs. It returns null when there is no
        /// device instance, or when the id is null, empty or starts with a NUL character. Callers
        /// test for null and then leave out both the pair and its separator.
        /// </summary>
        public static otString _getServerDeviceIdParameterAsString()
        {
            otDevice device = otDevice.Instance();
            if (device == null) 
                return null; // a null device id otString then gets filtered out
            String deviceID = device.GetDeviceId();
            // A leading NUL counts as empty. An id whose first character is NUL is treated like a
            // missing id, even if more text follows.
            if (deviceID == null || deviceID.Length == 0 || deviceID[0] == '\0')
                return null;
            // The id goes into the first positional placeholder as it is, giving device_id=
            // followed by the id text.
            return otString.StringWithFormat("device_id=%1$@", deviceID);
        }

        /// <summary>
        /// Same rules as the device-id helper, applied to the platform id. Within this class only
        /// GetServerSyncRequestUpdateUrlAsString uses it.
        /// </summary>
        public static otString _getServerPlatformIdParameterAsString()
        {
            if (otDevice.Instance() == null)
                return null;

            String platformID = otDevice.Instance().GetPlatformId();
            if (platformID == null || platformID.Length == 0 || platformID[0] == '\0')
                return null;
            // Yields platform_id= followed by the platform id, or null for any of the empty cases
            // above.
            return otString.StringWithFormat("platform_id=%1$@", platformID);
        }

        /// <summary>
        ///Sets the maximum security level for Net Services. If this value is "false" then all
        ///network services will avoid links expressed through SSL.
        /// </summary>
        public static void SetUseSecureUrl(Boolean secure)
        {
            // Under the lock, clears only the post-item, user-info, update, external-services and
            // new-account caches, and only when the flag actually changes. Passing the current
            // value clears nothing. Every other cached URL keeps the scheme it was built with.
            lock (mLock)
            {
                if (secure != mUseSecureUrl)
                {
                    ServerSyncPostItemUrlAsString = null;
                    ServerSyncGetUserInfoUrlAsString = null;
                    ServerSyncRequestUpdateUrlAsString = null;
                    ServerSyncExternalServicesUrlAsString = null;
                    ServerSyncNewAccountUrlAsString = null;
                }
            }
            // The new value is stored in every case, so the next build of any cleared or
            // not-yet-built URL uses the chosen scheme.
            mUseSecureUrl = secure;
        }

        /// <summary>
        /// Sync post-item URL: scheme, SYNC_SUBDOMAIN_WCHAR, RALVOLIA_DOT_COM_WCHAR and
        /// SYNC_POST_ITEM_WCHAR, with no query. Like every getter below, it checks its cache inside
        /// mLock, builds the text in a mutable buffer only when the cache is null, turns it into an
        /// otString and returns the cached value, so all callers share one instance.
        /// </summary>
        public static otString GetServerSyncPostItemUrlAsString()
        {
            lock (mLock)
            {
                // The null test sits inside the lock, so concurrent first calls build the URL
                // once; the second caller finds the cache already filled.
                if (ServerSyncPostItemUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);
                    //  Base
                    if (mUseSecureUrl)
                    {
                        // The scheme is read from mUseSecureUrl at build time. The choice then
                        // stays in the cache until SetUseSecureUrl clears this field.
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //  Host
                    mutableServerURL.Append(SYNC_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(RALVOLIA_DOT_COM_WCHAR);
                    //  Item path
                    mutableServerURL.Append(SYNC_POST_ITEM_WCHAR);

                    ServerSyncPostItemUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)
            // Returned outside the lock. After the first build this value does not change unless
            // SetUseSecureUrl resets it.
            return ServerSyncPostItemUrlAsString;
        }

        /// <summary>
        /// Release-lock URL: the sync host and SYNC_RELEASE_LOCK_WCHAR, followed by
        /// ?device_id=&lt;id&gt; when a device id is available. The id is read once, at the first
        /// build. If it was unavailable then, the cached URL has no query and keeps that form,
        /// since SetUseSecureUrl does not clear this cache.
        /// </summary>
        public static otString GetServerSyncReleaseLockUrlAsString()
        {
            lock (mLock)
            {
                if (ServerSyncGetReleaseLockUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);

                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    mutableServerURL.Append(SYNC_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(RALVOLIA_DOT_COM_WCHAR);
                    //	 release lock path
                    mutableServerURL.Append(SYNC_RELEASE_LOCK_WCHAR);

                    //  add command device identifier
                    otString orDevAsString = _getServerDeviceIdParameterAsString();
                    // The question mark is added only together with the pair, so a missing device
                    // id leaves a bare path rather than a trailing question mark.
                    if (orDevAsString != null)
                    {
                        mutableServerURL.Append("?");
                        mutableServerURL.Append(orDevAsString);
                    }

                    ServerSyncGetReleaseLockUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)

            return ServerSyncGetReleaseLockUrlAsString;
        }

        /// <summary>
        /// Status URL for user info, built from SYNC_GET_STATUS_WCHAR plus the optional device_id
        /// query. GetServerTestLoginUrlAsString builds the same text but caches it separately, and
        /// SetUseSecureUrl clears only this cache.
        /// </summary>
        public static otString GetServerSyncGetUserInfoUrlAsString()
        {
            lock (mLock)
            {
                if (ServerSyncGetUserInfoUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);

                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    mutableServerURL.Append(SYNC_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(RALVOLIA_DOT_COM_WCHAR);
                    //	 status path
                    mutableServerURL.Append(SYNC_GET_STATUS_WCHAR);

                    //  add command device identifier
                    otString orDevAsString = _getServerDeviceIdParameterAsString();
                    // Same optional pair as the release-lock URL, so with a device id the result
                    // ends in ?device_id= followed by the id, and without one it ends at the
                    // status path.
                    if (orDevAsString != null)
                    {
                        mutableServerURL.Append("?");
                        mutableServerURL.Append(orDevAsString);
                    }

                    ServerSyncGetUserInfoUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)

            return ServerSyncGetUserInfoUrlAsString;
        }

        /// <summary>
        /// Table-schema URL on the sync host with no query parameters. It is not among the caches
        /// that SetUseSecureUrl resets.
        /// </summary>
        public static otString GetServerSyncGetTableSchemaUrlAsString()
        {
            lock (mLock)
            {
                if (ServerSyncGetTableSchemaUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);

                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    mutableServerURL.Append(SYNC_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(RALVOLIA_DOT_COM_WCHAR);
                    //	 get_schema path
                    mutableServerURL.Append(SYNC_GET_TABLE_SCHEMA_WCHAR);

                    ServerSyncGetTableSchemaUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)

            return ServerSyncGetTableSchemaUrlAsString;
        }

        /// <summary>
        /// Update-request URL ending in an open above= key that the caller completes with a
        /// sequence number. With a device id D and a platform id P, the query reads
        /// ?device_id=D&amp;platform_id=P&amp;above=; with neither id, it reads ?above=. Both ids
        /// are captured at the first build.
        /// </summary>
        public static otString GetServerSyncRequestUpdateUrlAsString()
        {
            lock (mLock)
            {
                if (ServerSyncRequestUpdateUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);

                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    mutableServerURL.Append(SYNC_SUBDOMAIN_WCHAR);            //	 host
                    mutableServerURL.Append(RALVOLIA_DOT_COM_WCHAR);
                    mutableServerURL.Append(SYNC_GET_UPDATE_WCHAR);            //	 sync path
                    // The question mark is always added here because above= always follows. Each
                    // optional pair brings its own trailing ampersand, so the key after it stays
                    // separated.
                    mutableServerURL.Append("?");

                    //  add command device identifier
                    otString orDevAsString = _getServerDeviceIdParameterAsString();
                    // Without a device id the platform pair, or the above= key, follows the
                    // question mark directly.
                    if (orDevAsString != null)
                    {
                        mutableServerURL.Append(orDevAsString);
                        mutableServerURL.Append("&");
                    }
                    //  add platform identifier
                    otString plAsString = _getServerPlatformIdParameterAsString();
                    if (plAsString != null)
                    {
                        mutableServerURL.Append(plAsString);
                        mutableServerURL.Append("&");
                    }
                    // Placed last with no value, so the sequence number the caller appends
                    // completes the query; appending 120 gives above=120.
                    mutableServerURL.Append(SYNC_GET_ABOVE_SEQNUM_WCHAR);    //	 sequence number

                    ServerSyncRequestUpdateUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;

                }
            } // lock (mLock)

            return ServerSyncRequestUpdateUrlAsString;
        }

        /// <summary>
        /// External-services URL on the sync host: a plain path with no query. It is cleared when
        /// the scheme changes.
        /// </summary>
        public static otString GetServerSyncExternalServicesUrlAsString()
        {
            lock (mLock)
            {
                if (ServerSyncExternalServicesUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);

                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    mutableServerURL.Append(SYNC_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(RALVOLIA_DOT_COM_WCHAR);
                    //	 sync path
                    mutableServerURL.Append(SYNC_EXTERNAL_SERVICES_WCHAR);

                    ServerSyncExternalServicesUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)

            return ServerSyncExternalServicesUrlAsString;
        }

        /// <summary>
        /// Sign-up URL on the sync host, made of SYNC_NEW_ACCOUNT_SIGNUP after the host.
        /// SetUseSecureUrl clears it together with the other four sync caches.
        /// </summary>
        public static otString GetServerSyncNewAccountUrlAsString()
        {
            lock (mLock)
            {
                if (ServerSyncNewAccountUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);

                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    mutableServerURL.Append(SYNC_SUBDOMAIN_WCHAR);            //	 host
                    mutableServerURL.Append(RALVOLIA_DOT_COM_WCHAR);
                    mutableServerURL.Append(SYNC_NEW_ACCOUNT_SIGNUP);            //	 sync path

                    ServerSyncNewAccountUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)

            return ServerSyncNewAccountUrlAsString;
        }

        /// <summary>
        /// Sign-out URL: sync host plus ACCOUNTS_SIGNOUT_WCHAR. Although it lives on the sync host,
        /// SetUseSecureUrl does not clear it.
        /// </summary>
        public static otString GetServerLogoutUrlAsString()
        {
            lock (mLock)
            {
                if (ServerLogoutUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);

                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    mutableServerURL.Append(SYNC_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(RALVOLIA_DOT_COM_WCHAR);
                    //	 sign out path
                    mutableServerURL.Append(ACCOUNTS_SIGNOUT_WCHAR);

                    ServerLogoutUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)
            return ServerLogoutUrlAsString;
        }

        /// <summary>
        /// Same text as the user-info URL (status path plus optional device_id), held in its own
        /// cache. Because SetUseSecureUrl clears only the user-info cache, the two URLs can end up
        /// with different schemes.
        /// </summary>
        public static otString GetServerTestLoginUrlAsString()
        {
            lock (mLock)
            {
                if (ServerTestLoginUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);

                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    mutableServerURL.Append(SYNC_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(RALVOLIA_DOT_COM_WCHAR);
                    //	 status path
                    mutableServerURL.Append(SYNC_GET_STATUS_WCHAR);

                    //  add command device identifier
                    otString orDevAsString = _getServerDeviceIdParameterAsString();
                    if (orDevAsString != null)
                    {
                        mutableServerURL.Append("?");
                        mutableServerURL.Append(orDevAsString);
                    }

                    ServerTestLoginUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)

            return ServerTestLoginUrlAsString;
        }

        //	deprecated_GetServerAtomStoreBaseAsString is a cludge that supports the old v5 rss file details.
        //
        //	deprecated_GetServerAtomStoreBaseAsString is used to generate the URL 
        //	for the server stores. It is appended with product IDs to generate a URL 
        //	that can return a detail page for the rss file.
        //
        public static otString deprecated_GetServerAtomStoreBaseAsString()
        {
            // Uses the web host (WEB_SUBDOMAIN_WCHAR plus STORE_SERVER_WCHAR) and STORE_BASE_WCHAR
            // with no trailing separator or query. Whatever a caller appends lands directly after
            // the path.
            lock (mLock)
            {
                if (ServerAtomStoreBaseAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);

                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    mutableServerURL.Append(STORE_BASE_WCHAR);

                    ServerAtomStoreBaseAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)

            return ServerAtomStoreBaseAsString;
        }

        /// <summary>
        /// Web host followed by PRODUCT_INFO_XML_WCHAR, cached in ServerDocumentInfoXMLUrlAsString.
        /// No controller segments and no query are added.
        /// </summary>
        public static otString GetServerDocumentInfoXMLUrlAsString()
        {
            lock (mLock)
            {
                if (ServerDocumentInfoXMLUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);

                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    mutableServerURL.Append(PRODUCT_INFO_XML_WCHAR);

                    ServerDocumentInfoXMLUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)

            return ServerDocumentInfoXMLUrlAsString;
        }

        /// <summary>
        /// Document-download XML URL: web host plus DOCUMENT_DOWNLOAD_XML_WCHAR, cached in
        /// ServerDocumentDownloadUrlAsString.
        /// </summary>
        public static otString GetServerDocumentDownloadXMLUrlAsString()
        {
            lock (mLock)
            {
                if (ServerDocumentDownloadUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);

                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    mutableServerURL.Append(DOCUMENT_DOWNLOAD_XML_WCHAR);

                    ServerDocumentDownloadUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)

            return ServerDocumentDownloadUrlAsString;
        }

        /// <summary>
        /// Product-download counterpart of the document-download URL. The two differ only in the
        /// final path constant and in the cache field.
        /// </summary>
        public static otString GetServerProductDownloadXMLUrlAsString()
        {
            lock (mLock)
            {
                if (ServerProductDownloadUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);

                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    mutableServerURL.Append(PRODUCT_DOWNLOAD_XML_WCHAR);

                    ServerProductDownloadUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)

            return ServerProductDownloadUrlAsString;
        }

        /// <summary>
        /// Update-products XML URL on the web host. No query is added here, so any parameters must
        /// come from the caller, for instance through AppendStandardURLParameters.
        /// </summary>
        public static otString GetServerUpdateProductsXMLUrlAsString()
        {
            lock (mLock)
            {
                if (ServerUpdateProductsUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);

                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    mutableServerURL.Append(UPDATE_PRODUCTS_XML_WCHAR);

                    ServerUpdateProductsUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)

            return ServerUpdateProductsUrlAsString;
        }

        /// <summary>
        /// Update-documents XML URL, built like the update-products URL but ending in
        /// UPDATE_DOCUMENTS_XML_WCHAR.
        /// </summary>
        public static otString GetServerUpdateDocumentsXMLUrlAsString()
        {
            lock (mLock)
            {
                if (ServerUpdateDocumentsUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);

                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    mutableServerURL.Append(UPDATE_DOCUMENTS_XML_WCHAR);

                    ServerUpdateDocumentsUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)

            return ServerUpdateDocumentsUrlAsString;
        }

        /// <summary>
        /// Account-products XML URL: web host plus ACCOUNT_PRODUCTS_XML_WCHAR, with no query.
        /// </summary>
        public static otString GetServerAccountProductsXMLUrlAsString()
        {
            lock (mLock)
            {
                if (ServerAccountProductsUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);

                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    mutableServerURL.Append(ACCOUNT_PRODUCTS_XML_WCHAR);

                    ServerAccountProductsUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)

            return ServerAccountProductsUrlAsString;
        }

        /// <summary>
        /// Register-products XML URL. Its path constant has no override case, so only the scheme
        /// and the host can vary.
        /// </summary>
        public static otString GetServerRegisterProductsXMLUrlAsString()
        {
            lock (mLock)
            {
                if (ServerRegisterProductsUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);

                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    mutableServerURL.Append(REGISTER_PRODUCTS_XML_WCHAR);

                    ServerRegisterProductsUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)

            return ServerRegisterProductsUrlAsString;
        }

        /// <summary>
        /// Daily-reading template download URL. Like the register path, this path cannot be
        /// overridden.
        /// </summary>
        public static otString GetServerDailyReadingTemplateDownloadXMLUrlAsString()
        {
            lock (mLock)
            {
                if (ServerDailyReadingTemplateDownloadUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);

                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    mutableServerURL.Append(DAILY_READING_TEMPLATE_DOWNLOAD_XML_WCHAR);

                    ServerDailyReadingTemplateDownloadUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)

            return ServerDailyReadingTemplateDownloadUrlAsString;
        }

        /// <summary>
        /// DRM info page: web host, STORE_CONTROLLER_BASE_WCHAR, PLATFORM_CONTROLLER_WCHAR and
        /// DRM_INFO_WCHAR. The last part has no trailing slash, unlike the interaction and
        /// device-management segments.
        /// </summary>
        public static otString GetServerDRMInfoPageAsString()
        {
            lock (mLock)
            {
                if (ServerDRMInfoUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);

                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    mutableServerURL.Append(STORE_CONTROLLER_BASE_WCHAR);
                    mutableServerURL.Append(PLATFORM_CONTROLLER_WCHAR);
                    mutableServerURL.Append(DRM_INFO_WCHAR);

                    ServerDRMInfoUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)

            return ServerDRMInfoUrlAsString;
        }

        /// <summary>
        /// DRM interaction URL under the platform controller. It ends with a slash, so a caller can
        /// append further path segments directly.
        /// </summary>
        public static otString GetServerDRMInteractionPageAsString()
        {
            lock (mLock)
            {
                if (ServerDRMInteractionUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);

                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    mutableServerURL.Append(STORE_CONTROLLER_BASE_WCHAR);
                    mutableServerURL.Append(PLATFORM_CONTROLLER_WCHAR);
                    mutableServerURL.Append(DRM_INTERACTION_WCHAR);

                    ServerDRMInteractionUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)

            return ServerDRMInteractionUrlAsString;
        }

        /// <summary>
        /// DRM manifest URL. Unlike the other DRM getters it skips the controller segments, because
        /// DRM_MANIFEST_WCHAR is an absolute path after the host.
        /// </summary>
        public static otString GetServerDRMManifestPageAsString()
        {
            lock (mLock)
            {
                if (ServerDRMManifestUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);

                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    mutableServerURL.Append(DRM_MANIFEST_WCHAR);

                    ServerDRMManifestUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)

            return ServerDRMManifestUrlAsString;
        }

        /// <summary>
        /// Device-management page under the platform controller. The interface member of the same
        /// name returns this cached text as a string.
        /// </summary>
        public static otString GetServerDeviceManagementPageAsString()
        {
            lock (mLock)
            {
                if (ServerDRMDeviceManagementUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);

                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    mutableServerURL.Append(STORE_CONTROLLER_BASE_WCHAR);
                    mutableServerURL.Append(PLATFORM_CONTROLLER_WCHAR);
                    mutableServerURL.Append(DRM_DEVICE_MANAGEMENT_WCHAR);

                    ServerDRMDeviceManagementUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)

            return ServerDRMDeviceManagementUrlAsString;
        }

        /// <summary>
        /// Passes the buffer's text through an otHTTPURL and then overwrites the buffer with the
        /// URL carrying the parameters. The caller's buffer is changed in place and nothing is
        /// returned.
        /// </summary>
        public static void AppendStandardURLParameters(otMutableString baseURL)
        {
            otHTTPURL url = new otHTTPURL(baseURL.ToOTString());

            AppendStandardURLParameters(url);

            // Strcpy replaces the old text rather than appending to it, so the buffer ends up
            // holding only the complete new URL.
            baseURL.Strcpy(url.ToOTString());

            url = null;
        }

        /// <summary>
        /// Sets device, build, account and settings-derived query parameters on the URL. Each
        /// SetParameter call passes the value first and the parameter name second. The platform,
        /// deviceid, OS and ReaderVersion parameters are set on every call; the others only when
        /// their source has text.
        /// </summary>
        public static void AppendStandardURLParameters(otHTTPURL url)
        {
            // otDevice.Instance() is used here without a null test, so this method needs a device
            // instance to exist, unlike the id helpers above.
            url.SetParameter( otDevice.Instance().GetPlatformId(), "platform");
            url.SetParameter( otDevice.Instance().GetDeviceId(), "deviceid");
            url.SetParameter( otDevice.Instance().GetDeviceOSVersionNumber().ToPlatformString(), "OS");

            // ReaderVersion comes from a new BuildId on every call, so it is never cached along
            // with the URLs.
            otString versionAsString = new BuildId().GetFullBuildIdString();
            url.SetParameter( versionAsString.ToPlatformString(), "ReaderVersion");

            otString buildAsString = otApplication.Instance().GetBuildIdentifier();
            // OEM is set only for a non-null, non-empty build identifier. Without one, the URL
            // carries no OEM parameter at all.
            if(buildAsString != null && buildAsString.Length() > 0) 
            {
                url.SetParameter( buildAsString.ToPlatformString(), "OEM");

            }

            otPasswordManager passMan = otPasswordManager.Instance();
            otString username = passMan.GetRalvoLiaUserName();
            otString password = passMan.GetRalvoLiaPassword();
            // user and pass are set together and only when both are non-empty. A stored user name
            // without a password adds neither parameter.
            if(username != null && username.Length() > 0 && password != null && password.Length() > 0) 
            {
                url.SetParameter(username.ToPlatformString(), "user");
                url.SetParameter(password.ToPlatformString(), "pass");
            }

            // debug and demo are copied from the reader settings only when a string exists under
            // the tag, so an absent setting adds no parameter rather than an empty one.
            if(otReaderSettings.Instance().StringForIdExists(TAG_BIBLE0R_DEBUG)) 
            {
                url.SetParameter(otReaderSettings.Instance().GetStringForId(TAG_BIBLE0R_DEBUG).ToPlatformString(), "debug");
            }

            if(otReaderSettings.Instance().StringForIdExists(TAG_APP_DEMO0R_LICENSE_CHECKER)) 
            {
                url.SetParameter(otReaderSettings.Instance().GetStringForId(TAG_APP_DEMO0R_LICENSE_CHECKER).ToPlatformString(), "demo");
            }

            // model is added only for a non-null, non-empty device model.
            otString model = otDevice.Instance().GetDeviceModel();
            if(model != null && model.Length() > 0) 
            {
                url.SetParameter( model.ToPlatformString(), "model");
            }

        }

        /// <summary>
        /// Store home page: web host, STORE_CONTROLLER_BASE_WCHAR and PLATFORM_CONTROLLER_WCHAR,
        /// ending in a slash. It is the root to which the interface's free-page and resource-guide
        /// URLs append their text.
        /// </summary>
        public static otString GetServerStoreHomePageUrlAsString()
        {
            lock (mLock)
            {
                if (ServerStoreHomePageUrlAsString == null)
                {
                    otMutableString urlBuffer =  otMutableString.CreateMutableString(256);
                    
                    //	 protocol
                    if (mUseSecureUrl)
                    {
                        urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
                    urlBuffer.Append(STORE_SERVER_WCHAR);
                    // 	base_cotroller
                    urlBuffer.Append(STORE_CONTROLLER_BASE_WCHAR);
                    // 	platform
                    urlBuffer.Append(PLATFORM_CONTROLLER_WCHAR);

                    ServerStoreHomePageUrlAsString = otString.CreateString(urlBuffer);
                    urlBuffer = null;
                }
            } // lock (mLock)

            return ServerStoreHomePageUrlAsString;
        }

        /// <summary>
        /// Free category page: the home page parts plus the literal free/, which is not one of the
        /// overridable constants.
        /// </summary>
        public static otString GetServerStoreFreeCategoryPageUrlAsString()
        {
            lock (mLock)
            {
                if (ServerStoreFreeCategoryPageUrlAsString == null)
                {
                    otMutableString urlBuffer =  otMutableString.CreateMutableString(256);
                    
                    //	 protocol
                    if (mUseSecureUrl)
                    {
                        urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
                    urlBuffer.Append(STORE_SERVER_WCHAR);
                    // 	base_cotroller
                    urlBuffer.Append(STORE_CONTROLLER_BASE_WCHAR);
                    // 	platform
                    urlBuffer.Append(PLATFORM_CONTROLLER_WCHAR);
                    //	 free page path
                    urlBuffer.Append("free/");


                    ServerStoreFreeCategoryPageUrlAsString = otString.CreateString(urlBuffer);
                    urlBuffer = null;
                }
            } // lock (mLock)

            return ServerStoreFreeCategoryPageUrlAsString;
        }

        /// <summary>
        /// Account page: the store platform root plus ACCOUNT_PAGE_WCHAR. The interface's
        /// GetStoreAccountPageUrl returns this value.
        /// </summary>
        public static otString GetServerStoreAccountPageUrlAsString()
        {
            lock (mLock)
            {
                if (ServerStoreAccountPageUrlAsString == null)
                {
                    otMutableString urlBuffer =  otMutableString.CreateMutableString(256);
                    
                    //	 protocol
                    if (mUseSecureUrl)
                    {
                        urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
                    urlBuffer.Append(STORE_SERVER_WCHAR);
                    // 	base_cotroller
                    urlBuffer.Append(STORE_CONTROLLER_BASE_WCHAR);
                    // 	platform
                    urlBuffer.Append(PLATFORM_CONTROLLER_WCHAR);
                    //	me page path
                    urlBuffer.Append(ACCOUNT_PAGE_WCHAR);

                    ServerStoreAccountPageUrlAsString = otString.CreateString(urlBuffer);
                    urlBuffer = null;
                }
            } // lock (mLock)

            return ServerStoreAccountPageUrlAsString;
        }

        /// <summary>
        /// Updates page, cached in ServerStoreUpdatePageUrlAsString, with UPDATES_PAGE_WCHAR after
        /// the platform controller.
        /// </summary>
        public static otString GetServerStoreUpdatesPageUrlAsString()
        {
            lock (mLock)
            {
                if (ServerStoreUpdatePageUrlAsString == null)
                {
                    otMutableString urlBuffer =  otMutableString.CreateMutableString(256);
                    
                    //	 protocol
                    if (mUseSecureUrl)
                    {
                        urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
                    urlBuffer.Append(STORE_SERVER_WCHAR);
                    // 	base_cotroller
                    urlBuffer.Append(STORE_CONTROLLER_BASE_WCHAR);
                    // 	platform
                    urlBuffer.Append(PLATFORM_CONTROLLER_WCHAR);
                    //	updates path
                    urlBuffer.Append(UPDATES_PAGE_WCHAR);

                    ServerStoreUpdatePageUrlAsString = otString.CreateString(urlBuffer);
                    urlBuffer = null;
                }
            } // lock (mLock)

            return ServerStoreUpdatePageUrlAsString;
        }

        /// <summary>
        /// Search page. The URL ends with a slash and has no query, so search terms are left to the
        /// caller.
        /// </summary>
        public static otString GetServerStoreSearchPageUrlAsString()
        {
            lock (mLock)
            {
                if (ServerStoreSearchPageUrlAsString == null)
                {
                    otMutableString urlBuffer =  otMutableString.CreateMutableString(256);
                    
                    //	 protocol
                    if (mUseSecureUrl)
                    {
                        urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
                    urlBuffer.Append(STORE_SERVER_WCHAR);
                    // 	base_cotroller
                    urlBuffer.Append(STORE_CONTROLLER_BASE_WCHAR);
                    // 	platform
                    urlBuffer.Append(PLATFORM_CONTROLLER_WCHAR);
                    //	search path
                    urlBuffer.Append(SEARCH_PAGE_WCHAR);

                    ServerStoreSearchPageUrlAsString = otString.CreateString(urlBuffer);
                    urlBuffer = null;
                }
            } // lock (mLock)

            return ServerStoreSearchPageUrlAsString;
        }

        /// <summary>
        /// Categories page: the store platform root plus CATEGORIES_PAGE_WCHAR.
        /// </summary>
        public static otString GetServerStoreCategoriesPageUrlAsString()
        {
            lock (mLock)
            {
                if (ServerStoreCategoriesPageUrlAsString == null)
                {
                    otMutableString urlBuffer =  otMutableString.CreateMutableString(256);
                    
                    //	 protocol
                    if (mUseSecureUrl)
                    {
                        urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
                    urlBuffer.Append(STORE_SERVER_WCHAR);
                    // 	base_cotroller
                    urlBuffer.Append(STORE_CONTROLLER_BASE_WCHAR);
                    // 	platform
                    urlBuffer.Append(PLATFORM_CONTROLLER_WCHAR);
                    //	categories path
                    urlBuffer.Append(CATEGORIES_PAGE_WCHAR);

                    ServerStoreCategoriesPageUrlAsString = otString.CreateString(urlBuffer);
                    urlBuffer = null;
                }
            } // lock (mLock)

            return ServerStoreCategoriesPageUrlAsString;
        }

        /// <summary>
        /// Purchased-downloads page under the platform controller. Its segment has no override
        /// case.
        /// </summary>
        public static otString GetServerStorePlatformPurchasedDownloadsPageUrlAsString()
        {
            lock (mLock)
            {
                if (ServerStorePlatformPurchasedDownloadsPageUrlAsString == null)
                {
                    otMutableString urlBuffer =  otMutableString.CreateMutableString(256);
                    
                    //	 protocol
                    if (mUseSecureUrl)
                    {
                        urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
                    urlBuffer.Append(STORE_SERVER_WCHAR);
                    // 	base_cotroller
                    urlBuffer.Append(STORE_CONTROLLER_BASE_WCHAR);
                    // 	platform
                    urlBuffer.Append(PLATFORM_CONTROLLER_WCHAR);
                    // platform purchased downloads page path
                    urlBuffer.Append(PLATFORM_PURCHASED_DOWNLOADS_PAGE_WCHAR);
                    
                    ServerStorePlatformPurchasedDownloadsPageUrlAsString = otString.CreateString(urlBuffer);
                    urlBuffer = null;
                }
            } // lock (mLock)

            return ServerStorePlatformPurchasedDownloadsPageUrlAsString;
        }

        /// <summary>
        /// Related-content page under the platform controller. Its segment cannot be overridden.
        /// </summary>
        public static otString GetServerStoreRelatedContentPageUrlAsString()
        {
            lock (mLock)
            {
                if (ServerStoreRelatedContentPageUrlAsString == null)
                {
                    otMutableString urlBuffer =  otMutableString.CreateMutableString(256);
                    
                    //	 protocol
                    if (mUseSecureUrl)
                    {
                        urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
                    urlBuffer.Append(STORE_SERVER_WCHAR);
                    // 	base_cotroller
                    urlBuffer.Append(STORE_CONTROLLER_BASE_WCHAR);
                    // 	platform
                    urlBuffer.Append(PLATFORM_CONTROLLER_WCHAR);
                    //	related content path
                    urlBuffer.Append(RELATED_CONTENT_PAGE_WCHAR);

                    ServerStoreRelatedContentPageUrlAsString = otString.CreateString(urlBuffer);
                    urlBuffer = null;
                }
            } // lock (mLock)

            return ServerStoreRelatedContentPageUrlAsString;
        }

        /// <summary>
        /// The cached value is only a prefix. A usable page URL needs the product id and then a
        /// slash added after it, for example the prefix, then 1234, then a slash.
        /// </summary>
        public static otString GetServerStoreProductPageUrlAsString()
        {
            lock (mLock)
            {
                if (ServerStoreProductPageUrlAsString == null)
                {
                    otMutableString urlBuffer =  otMutableString.CreateMutableString(256);
                    
                    //	 protocol
                    if (mUseSecureUrl)
                    {
                        urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
                    urlBuffer.Append(STORE_SERVER_WCHAR);
                    // 	base_cotroller
                    urlBuffer.Append(STORE_CONTROLLER_BASE_WCHAR);
                    // 	platform
                    urlBuffer.Append(PLATFORM_CONTROLLER_WCHAR);
                    //	product path
                    urlBuffer.Append(PRODUCT_PAGE_WCHAR);

                    ServerStoreProductPageUrlAsString = otString.CreateString(urlBuffer);
                    urlBuffer = null;
                }
            } // lock (mLock)

            return ServerStoreProductPageUrlAsString;
        }

        /// <summary>
        /// Products-with-document page under the platform controller, ending with a slash for
        /// whatever the caller appends.
        /// </summary>
        public static otString GetServerStoreProductsWithDocumentPageUrlAsString()
        {
            lock (mLock)
            {
                if (ServerStoreProductsWithDocumentPageUrlAsString == null)
                {
                    otMutableString urlBuffer =  otMutableString.CreateMutableString(256);
                    
                    //	 protocol
                    if (mUseSecureUrl)
                    {
                        urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
                    urlBuffer.Append(STORE_SERVER_WCHAR);
                    // 	base_cotroller
                    urlBuffer.Append(STORE_CONTROLLER_BASE_WCHAR);
                    // 	platform
                    urlBuffer.Append(PLATFORM_CONTROLLER_WCHAR);
                    //	products with document path
                    urlBuffer.Append(PRODUCTS_WITH_DOCUMENT_PAGE_WCHAR);

                    ServerStoreProductsWithDocumentPageUrlAsString = otString.CreateString(urlBuffer);
                    urlBuffer = null;
                }
            } // lock (mLock)

            return ServerStoreProductsWithDocumentPageUrlAsString;
        }

        /// <summary>
        /// Daily-reading templates page: the same host and platform segment as the store pages, but
        /// under DAILY_READING_CONTROLLER_BASE_WCHAR instead of the in-app base.
        /// </summary>
        public static otString GetServerStoreDailyReadingTemplatesPageUrlAsString()
        {
            lock (mLock)
            {
                if (ServerStoreDailyReadingTemplatesPageUrlAsString == null)
                {
                    otMutableString urlBuffer =  otMutableString.CreateMutableString(256);
                    
                    //	 protocol
                    if (mUseSecureUrl)
                    {
                        urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
                    urlBuffer.Append(STORE_SERVER_WCHAR);
                    // 	base_cotroller
                    urlBuffer.Append(DAILY_READING_CONTROLLER_BASE_WCHAR);
                    // 	platform
                    urlBuffer.Append(PLATFORM_CONTROLLER_WCHAR);

                    ServerStoreDailyReadingTemplatesPageUrlAsString = otString.CreateString(urlBuffer);
                    urlBuffer = null;
                }
            } // lock (mLock)

            return ServerStoreDailyReadingTemplatesPageUrlAsString;
        }

        //
        //* Store References*********************************************
        //

        public static otString GetServerStoreHelpVideosURLAsString()
        {
            // Help-videos URL: the store platform root followed by HELP_VIDEO_INDEX_PATH, which
            // starts with its own slash.
            lock (mLock)
            {
                if (null == ServerStoreHelpVideosURLAsString)
                {
                    otMutableString urlBuffer = otMutableString.CreateMutableString(256);
                    
                    //	 protocol
                    if (mUseSecureUrl)
                    {
                        urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
                    urlBuffer.Append(STORE_SERVER_WCHAR);
                    // 	base_cotroller
                    urlBuffer.Append(STORE_CONTROLLER_BASE_WCHAR);
                    // 	platform
                    urlBuffer.Append(PLATFORM_CONTROLLER_WCHAR);
                    //	video page path
                    urlBuffer.Append(HELP_VIDEO_INDEX_PATH);

                    ServerStoreHelpVideosURLAsString = otString.CreateString(urlBuffer);
                    urlBuffer = null;
                }
            } // lock (mLock)

            return ServerStoreHelpVideosURLAsString;
        }

        /// <summary>
        /// General resource-guide help URL: the store platform root followed by
        /// RG_HELP_GENERAL_PATH. None of the help paths can be overridden.
        /// </summary>
        public static otString GetServerRGHelpGeneralURLAsString()
        {
            lock (mLock)
            {
                if (null == ServerRGHelpGeneralURLAsString)
                {
                    otMutableString urlBuffer = otMutableString.CreateMutableString(256);

                    //	 protocol
                    if(mUseSecureUrl)
                    {
                        urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
                    urlBuffer.Append(STORE_SERVER_WCHAR);
                    // 	base_cotroller
                    urlBuffer.Append(STORE_CONTROLLER_BASE_WCHAR);
                    // 	platform
                    urlBuffer.Append(PLATFORM_CONTROLLER_WCHAR);
                    //	help page path
                    urlBuffer.Append(RG_HELP_GENERAL_PATH);

                    ServerRGHelpGeneralURLAsString = otString.CreateString(urlBuffer);
                    urlBuffer = null;
                }
            } // lock (mLock)

            return ServerRGHelpGeneralURLAsString;
        }

		/// <summary>
		/// About-page URL: the store platform root followed by ABOUT_NTE_PATH, cached in
		/// ServerAboutNteURLAsString.
		/// </summary>
		public static otString GetServerAboutNteURLAsString()
		{
			lock (mLock)
			{
				if (null == ServerAboutNteURLAsString)
				{
					otMutableString urlBuffer = otMutableString.CreateMutableString(256);

					//	 protocol
					if(mUseSecureUrl)
					{
						urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
					}
					else
					{
						urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
					}
					//	 host
					urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
					urlBuffer.Append(STORE_SERVER_WCHAR);
					// 	base_cotroller
					urlBuffer.Append(STORE_CONTROLLER_BASE_WCHAR);
					// 	platform
					urlBuffer.Append(PLATFORM_CONTROLLER_WCHAR);
					//	about page path
					urlBuffer.Append(ABOUT_NTE_PATH);

					ServerAboutNteURLAsString = otString.CreateString(urlBuffer);
					urlBuffer = null;
				}
			} // lock (mLock)

			return ServerAboutNteURLAsString;
		}

        /// <summary>
        /// Resource-guide tags URL. Its path extends the general resource-guide path with a tags
        /// segment and is cached separately.
        /// </summary>
        public static otString GetServerRGHelpTagsURLAsString()
        {
            lock (mLock)
            {
                if (null == ServerRGHelpTagsURLAsString)
                {
                    otMutableString urlBuffer = otMutableString.CreateMutableString(256);

                    //	 protocol
                    if (mUseSecureUrl)
                    {
                        urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
                    urlBuffer.Append(STORE_SERVER_WCHAR);
                    // 	base_cotroller
                    urlBuffer.Append(STORE_CONTROLLER_BASE_WCHAR);
                    // 	platform
                    urlBuffer.Append(PLATFORM_CONTROLLER_WCHAR);
                    //	help tags page path
                    urlBuffer.Append(RG_HELP_TAGS_PATH);

                    ServerRGHelpTagsURLAsString = otString.CreateString(urlBuffer);
                    urlBuffer = null;
                }
            } // lock (mLock)

            return ServerRGHelpTagsURLAsString;
        }

        /// <summary>
        /// Login action URL under the XML controller rather than the platform controller: web host,
        /// STORE_CONTROLLER_BASE_WCHAR, XML_CONTROLLER_WCHAR and ACCOUNT_LOGIN_ACTION_WCHAR. It
        /// ends with a slash.
        /// </summary>
        public static otString GetServerAccountLoginUrlAsString()
        {
            lock (mLock)
            {
                if (ServerAccountLoginUrlAsString == null)
                {
                    otMutableString urlBuffer =  otMutableString.CreateMutableString(256);
                    
                    //	 protocol
                    if (mUseSecureUrl)
                    {
                        urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
                    urlBuffer.Append(STORE_SERVER_WCHAR);
                    // base_controller
                    urlBuffer.Append(STORE_CONTROLLER_BASE_WCHAR);
                    // xml_controller
                    urlBuffer.Append(XML_CONTROLLER_WCHAR);
                    // login_account_action
                    urlBuffer.Append(ACCOUNT_LOGIN_ACTION_WCHAR);

                    ServerAccountLoginUrlAsString = otString.CreateString(urlBuffer);
                    urlBuffer = null;
                }
            } // lock (mLock)

            return ServerAccountLoginUrlAsString;
        }

        /// <summary>
        /// Anonymous sign-in action under the XML controller. It has no trailing slash, since the
        /// action constant has none.
        /// </summary>
        public static otString GetServerInformAnonymousSignInActionUrlAsString()
        {
            lock (mLock)
            {
                if (ServerInformAnonymousSignInAction == null)
                {
                    otMutableString urlBuffer =  otMutableString.CreateMutableString(256);
                    
                    //	 protocol
                    if (mUseSecureUrl)
                    {
                        urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
                    urlBuffer.Append(STORE_SERVER_WCHAR);
                    // base_controller
                    urlBuffer.Append(STORE_CONTROLLER_BASE_WCHAR);
                    // xml_controller
                    urlBuffer.Append(XML_CONTROLLER_WCHAR);
                    // inform_anonymous_sign_in_action
                    urlBuffer.Append(INFORM_ANONYMOUS_SIGN_IN_ACTION_WCHAR);

                    ServerInformAnonymousSignInAction = otString.CreateString(urlBuffer);
                    urlBuffer = null;
                }
            } // lock (mLock)

            return ServerInformAnonymousSignInAction;
        }

        /// <summary>
        /// Credential action under the XML controller, cached apart from the page form built
        /// further down.
        /// </summary>
        public static otString GetServerCredentialAnonymousAccountActionUrlAsString()
        {
            lock (mLock)
            {
                if (ServerCredentialAnonymousAccount == null)
                {
                    otMutableString urlBuffer =  otMutableString.CreateMutableString(256);
                    
                    //	 protocol
                    if (mUseSecureUrl)
                    {
                        urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
                    urlBuffer.Append(STORE_SERVER_WCHAR);
                    // base_controller
                    urlBuffer.Append(STORE_CONTROLLER_BASE_WCHAR);
                    // xml_controller
                    urlBuffer.Append(XML_CONTROLLER_WCHAR);
                    // credential_anonymous_account
                    urlBuffer.Append(CREDENTIAL_ANONYMOUS_ACCOUNT_ACTION_WCHAR);

                    ServerCredentialAnonymousAccount = otString.CreateString(urlBuffer);
                    urlBuffer = null;
                }
            } // lock (mLock)

            return ServerCredentialAnonymousAccount;
        }

        /// <summary>
        /// Merge action under the XML controller, cached apart from the merge page URL.
        /// </summary>
        public static otString GetServerMergeAnonymousAccountActionUrlAsString()
        {
            lock (mLock)
            {
                if (ServerMergeAnonymousAccountAction == null)
                {
                    otMutableString urlBuffer =  otMutableString.CreateMutableString(256);
                    
                    //	 protocol
                    if (mUseSecureUrl)
                    {
                        urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
                    urlBuffer.Append(STORE_SERVER_WCHAR);
                    // base_controller
                    urlBuffer.Append(STORE_CONTROLLER_BASE_WCHAR);
                    // xml_controller
                    urlBuffer.Append(XML_CONTROLLER_WCHAR);
                    // merge_anonymous_account
                    urlBuffer.Append(MERGE_ANONYMOUS_ACCOUNT_ACTION_WCHAR);

                    ServerMergeAnonymousAccountAction = otString.CreateString(urlBuffer);
                    urlBuffer = null;
                }
            } // lock (mLock)

            return ServerMergeAnonymousAccountAction;
        }

        //
        //	Credential anonymous account page.
        //
        public static otString GetServerCredentialAnonymousAccountPageUrlAsString()
        {
            // Page form of the credential action. It uses the same action name, but under
            // PLATFORM_CONTROLLER_WCHAR instead of XML_CONTROLLER_WCHAR, and has its own cache.
            lock (mLock)
            {
                if (ServerCredentialAnonymousAccountPage == null)
                {
                    otMutableString urlBuffer =  otMutableString.CreateMutableString(256);
                    
                    //	 protocol
                    if (mUseSecureUrl)
                    {
                        urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
                    urlBuffer.Append(STORE_SERVER_WCHAR);
                    // base_controller
                    urlBuffer.Append(STORE_CONTROLLER_BASE_WCHAR);
                    // platform
                    urlBuffer.Append(PLATFORM_CONTROLLER_WCHAR);
                    // credential_anonymous_account
                    urlBuffer.Append(CREDENTIAL_ANONYMOUS_ACCOUNT_ACTION_WCHAR);

                    ServerCredentialAnonymousAccountPage = otString.CreateString(urlBuffer);
                    urlBuffer = null;
                }
            } // lock (mLock)

            return ServerCredentialAnonymousAccountPage;
        }

        //
        //	Merge anonymous account page.
        //
        public static otString GetServerMergeAnonymousAccountPageUrlAsString()
        {
            // Page form of the merge action, built under the platform controller like the
            // credential page.
            lock (mLock)
            {
                if (ServerMergeAnonymousAccountPage == null)
                {
                    otMutableString urlBuffer =  otMutableString.CreateMutableString(256);
                    
                    //	 protocol
                    if (mUseSecureUrl)
                    {
                        urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
                    urlBuffer.Append(STORE_SERVER_WCHAR);
                    // base_controller
                    urlBuffer.Append(STORE_CONTROLLER_BASE_WCHAR);
                    // platform
                    urlBuffer.Append(PLATFORM_CONTROLLER_WCHAR);
                    // merge_anonymous_account
                    urlBuffer.Append(MERGE_ANONYMOUS_ACCOUNT_ACTION_WCHAR);

                    ServerMergeAnonymousAccountPage = otString.CreateString(urlBuffer);
                    urlBuffer = null;
                }
            } // lock (mLock)

            return ServerMergeAnonymousAccountPage;
        }

        /// <summary>
        /// Account-creation action under the XML controller, ending with a slash from
        /// ACCOUNT_CREATE_ACTION_WCHAR.
        /// </summary>
        public static otString GetServerAccountCreationUrlAsString()
        {
            lock (mLock)
            {
                if (ServerAccountCreationUrlAsString == null)
                {
                    otMutableString urlBuffer =  otMutableString.CreateMutableString(256);
                    
                    //	 protocol
                    if (mUseSecureUrl)
                    {
                        urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
                    urlBuffer.Append(STORE_SERVER_WCHAR);
                    // base_controller
                    urlBuffer.Append(STORE_CONTROLLER_BASE_WCHAR);
                    // xml_controller
                    urlBuffer.Append(XML_CONTROLLER_WCHAR);
                    //create_account_action
                    urlBuffer.Append(ACCOUNT_CREATE_ACTION_WCHAR);

                    ServerAccountCreationUrlAsString = otString.CreateString(urlBuffer);
                    urlBuffer = null;
                }
            } // lock (mLock)

            return ServerAccountCreationUrlAsString;
        }

        /// <summary>
        /// Password-reset URL. It goes straight from the host to
        /// ACCOUNT_RESET_PASSWORD_ACTION_WCHAR with no controller segments, and that path has no
        /// override case.
        /// </summary>
        public static otString GetServerAccountPasswordResetUrlAsString()
        {
            lock (mLock)
            {
                if (ServerAccountPasswordResetUrlAsString == null)
                {
                    otMutableString urlBuffer =  otMutableString.CreateMutableString(256);
                    
                    //	 protocol
                    if (mUseSecureUrl)
                    {
                        urlBuffer.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        urlBuffer.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    urlBuffer.Append(WEB_SUBDOMAIN_WCHAR);
                    urlBuffer.Append(STORE_SERVER_WCHAR);
                    //reset_password_action
                    urlBuffer.Append(ACCOUNT_RESET_PASSWORD_ACTION_WCHAR);

                    ServerAccountPasswordResetUrlAsString = otString.CreateString(urlBuffer);
                    urlBuffer = null;
                }
            } // lock (mLock)

            return ServerAccountPasswordResetUrlAsString;
        }

        // Message Center

        public static otString GetMessageCenterChannelUrlAsString()
        {
            // Message-center channels URL: web host, MESSAGE_CENTER_SUBDOMAIN_WCHAR as a path
            // segment, then the channels file name. No message-center part can be overridden, so
            // only the scheme and the host vary.
            lock (mLock)
            {
                if (MessageCenterChannelUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);
                    //	 protocol
                    
                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    // This segment begins with a slash, so it extends the path after
                    // STORE_SERVER_WCHAR instead of adding to the host name.
                    mutableServerURL.Append(MESSAGE_CENTER_SUBDOMAIN_WCHAR);
                    //	 channels path
                    mutableServerURL.Append(MESSAGE_CENTER_CHANNELS_URL_WCHAR);
                    
                    MessageCenterChannelUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)
            
            return MessageCenterChannelUrlAsString;
        }
        
        /// <summary>
        /// Messages list URL: the same prefix as the channels URL, ending in
        /// MESSAGE_CENTER_MESSAGES_URL_WCHAR.
        /// </summary>
        public static otString GetMessageCenterMessageUrlAsString()
        {
            lock (mLock)
            {
                if (MessageCenterMessageUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);
                    //	 protocol
                    
                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    mutableServerURL.Append(MESSAGE_CENTER_SUBDOMAIN_WCHAR);
                    //	 messages path
                    mutableServerURL.Append(MESSAGE_CENTER_MESSAGES_URL_WCHAR);
                    
                    MessageCenterMessageUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)
            
            return MessageCenterMessageUrlAsString;
        }

        /// <summary>
        /// Push-notification registration URL, ending in MESSAGE_CENTER_PUSH_URL_WCHAR under the
        /// message-center segment.
        /// </summary>
        public static otString GetMessageCenterPushNotificationRegistrationUrlAsString()
        {
            lock (mLock)
            {
                if (MessageCenterPushNotificationRegistrationUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);
                    // protocol
                    
                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    
                    // MC URL and path
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    mutableServerURL.Append(MESSAGE_CENTER_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(MESSAGE_CENTER_PUSH_URL_WCHAR);
                    
                    MessageCenterPushNotificationRegistrationUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)
            
            return MessageCenterPushNotificationRegistrationUrlAsString;
        }
        
        /// <summary>
        /// Channel-subscription URL under the message-center segment, cached in
        /// MessageCenterChannelSubscriptionUrlAsString.
        /// </summary>
        public static otString GetMessageCenterChannelSubscriptionUrlAsString()
        {
            lock (mLock)
            {
                if (MessageCenterChannelSubscriptionUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);
                    // protocol
                    
                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    
                    // MC URL and path
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    mutableServerURL.Append(MESSAGE_CENTER_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(MESSAGE_CENTER_CHANNEL_SUBSCRIBE_URL_WCHAR);
                    
                    MessageCenterChannelSubscriptionUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)
            
            return MessageCenterChannelSubscriptionUrlAsString;
        }
        
        /// <summary>
        /// Builds the message-content base once (host, MESSAGE_CENTER_SUBDOMAIN_WCHAR and
        /// MESSAGE_CENTER_MESSAGE_CONTENT_URL_BASE_WCHAR), then returns a new string with the id
        /// appended on each call. Only the base is cached.
        /// </summary>
        public static otString GetMessageCenterMessageContentUrlAsStringForMessage(Int64 msgID)
        {
            lock (mLock)
            {
                if (MessageCenterMessageContentUrlBaseAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);
                    // protocol
                    
                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    
                    // MC URL and path
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    mutableServerURL.Append(MESSAGE_CENTER_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(MESSAGE_CENTER_MESSAGE_CONTENT_URL_BASE_WCHAR);
                    
                    MessageCenterMessageContentUrlBaseAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)
            
            // %2$lli writes the 64-bit id in decimal right after the base, so id 42 gives the base
            // followed by 42. A negative id keeps its minus sign.
            return otString.StringWithFormat("%1$@%2$lli", MessageCenterMessageContentUrlBaseAsString.ToPlatformString(), msgID);
        }

        /// <summary>
        /// Shares MessageCenterMessageContentUrlBaseAsString with the method above, so whichever
        /// runs first builds the base and the other reuses it.
        /// </summary>
        public static otString GetMessageCenterFeaturedMessageContentUrlAsStringForMessage(Int64 msgID)
        {
            lock (mLock)
            {
                if (MessageCenterMessageContentUrlBaseAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);
                    // protocol
                    
                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    
                    // MC URL and path
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    mutableServerURL.Append(MESSAGE_CENTER_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(MESSAGE_CENTER_MESSAGE_CONTENT_URL_BASE_WCHAR);
                    
                    MessageCenterMessageContentUrlBaseAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)
            
            // Adds /featured after the id, so id 42 gives the base, then 42, then /featured.
            return otString.StringWithFormat("%1$@%2$lli/featured", MessageCenterMessageContentUrlBaseAsString.ToPlatformString(), msgID);
        }
        
        /// <summary>
        /// Channel-sync URL. Its file name includes a subfolder, so the result ends in that folder,
        /// a slash and sync.json.
        /// </summary>
        public static otString GetMessageCenterChannelSyncUrlAsString()
        {
            lock (mLock)
            {
                if (MessageCenterChannelSyncUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);
                    // protocol
                    
                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    
                    // MC URL and path
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    mutableServerURL.Append(MESSAGE_CENTER_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(MESSAGE_CENTER_CHANNEL_SYNC_URL_WCHAR);
                    
                    MessageCenterChannelSyncUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)
            
            return MessageCenterChannelSyncUrlAsString;
        }
        
        /// <summary>
        /// Push-interaction URL under the message-center segment, cached like the other
        /// message-center URLs.
        /// </summary>
        public static otString GetMessageCenterPushInteractionUrlAsString()
        {
            lock (mLock)
            {
                if (MessageCenterPushInteractionUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);
                    // protocol
                    
                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    
                    // MC URL and path
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    mutableServerURL.Append(MESSAGE_CENTER_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(MESSAGE_CENTER_PUSH_INTERACTION_URL_WCHAR);
                    
                    MessageCenterPushInteractionUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)
            
            return MessageCenterPushInteractionUrlAsString;
        }

        /// <summary>
        /// Account-why URL: web host followed directly by ACCOUNT_WHY_URL_PATH with no controller
        /// segments. That path has no override case.
        /// </summary>
        public static otString GetAccountWhyUrlAsString()
        {
            lock (mLock)
            {
                if (AccountWhyUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);
                    // protocol
                    
                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    
                    // host & path
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    mutableServerURL.Append(ACCOUNT_WHY_URL_PATH);
                    
                    AccountWhyUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)
            
            return AccountWhyUrlAsString;
        }

        /// <summary>
        /// Purchase-update URL: web host followed directly by STORE_PURCHASE_UPDATE_URL, which also
        /// cannot be overridden.
        /// </summary>
        public static otString GetServerStorePurchaseUpdateUrlAsString()
        {
            lock (mLock)
            {
                if (ServerStorePurchaseUpdateUrlAsString == null)
                {
                    otMutableString mutableServerURL = otMutableString.CreateMutableString(256);
                    //	 protocol
                    if (mUseSecureUrl)
                    {
                        mutableServerURL.Append(HTTPS_URL_PREFIX_WCHAR);
                    }
                    else
                    {
                        mutableServerURL.Append(HTTP_URL_PREFIX_WCHAR);
                    }
                    //	 host
                    mutableServerURL.Append(WEB_SUBDOMAIN_WCHAR);
                    mutableServerURL.Append(STORE_SERVER_WCHAR);
                    //	 purchase update path
                    mutableServerURL.Append(STORE_PURCHASE_UPDATE_URL);

                    ServerStorePurchaseUpdateUrlAsString = otString.CreateString(mutableServerURL);
                    mutableServerURL = null;
                }
            } // lock (mLock)

            return ServerStorePurchaseUpdateUrlAsString;
        }

    }
}
