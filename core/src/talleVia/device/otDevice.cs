/*
 * Abstract base for the platform device object, reached through a lazily created singleton that
 * IoC supplies. Subclasses give the clock, ids, model and input details. This base class gives
 * defaults: unknown network state, no time zone, scale 1, and false from every platform check. It
 * also sends push-notification registration and unregistration to the message-center URL as form
 * posts. A mutex-guarded list of activity identifiers acts as a reference count, and the network
 * activity indicator stays shown while the list is not empty.
 */
using core.talleVia.@file;
using core.talleVia.logging;
using core.talleVia.network;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using core.melreTor.messages;
using core.melreTor.util;
using System.Linq;

namespace core.talleVia.device
{
	internal abstract class otDevice : otObject, IDevice
	{
        public abstract int GetLocalTime();
        public abstract long GetUTCTime();
        public abstract long GetUTCTimeInMilliseconds();       
        public abstract string GetPlatformId();
        public abstract string GetFormFactorId();
        public abstract string GetDeviceId();
        public abstract otString GetDeviceOSVersionNumber();
        public abstract otString GetDeviceModel();
        public abstract int getDeviceGroupLevel();
		public abstract bool IsTouchSensitive();
        public abstract bool HasSystemDictionary();
		public abstract bool StoreDownloadLink();
		public abstract double getScrollSpeed();
		public abstract int getScrollAcceleration();
        public abstract bool WillDownloadOverCellularNetwork();

        public const string DeviceIdKey = "drmDeviceID";

        /// <summary>
        /// Lazy singleton: the first call resolves the concrete subclass from IoC, and later calls
        /// return that same instance.
        /// </summary>
        public static otDevice Instance()
        {
            if (mInstance == null)
                mInstance = IoC.Get<otDevice>();

            return mInstance;
        }

        public otDevice()
        {
            // -1 marks the platform number as not yet parsed for GetPlatformIdNum.
            mPlatformIdNum = -1;
            mNetworkActivityIdentifiers = new otMutableArray<otString>();
            mNetworkActivityMutex = new otThreadMutex();
        }

        public virtual int GetPlatformIdNum()
        {
            // The platform id string is parsed to an integer once and cached. The cache counts as
            // filled only when the result is zero or more, so a negative parse result is computed
            // again on every call.
            if (mPlatformIdNum < 0)
            {
                otMutableString str = otMutableString.CreateMutableString(GetPlatformId());
                mPlatformIdNum = str.ToInt32();
                str = null;
            }

            return mPlatformIdNum;
        }

        public virtual int CurrentNetworkAvailability()
        {
            return otNetworkAvailability.UNKNOWN;
        }

        public virtual otString GetCurrentTimeZoneName()
        {
            return otString.CreateString("");
        }
        public virtual int GetCurrentTimeZoneOffsetInHours()
        {
            return 0;
        }
        public virtual int GetCurrentTimeZoneOffsetInSeconds()
        {
            // Converts whole hours to seconds. For an offset of -5, the result is -5 * 3600 =
            // -18000.
            return GetCurrentTimeZoneOffsetInHours() * 60 * 60;
        }
        public virtual otString GetCurrentSystemLanguage() { return null; }

        public virtual float GetScreenScale()
        {
            return 1.0f;
        }

        public virtual void RegisterForPushNotifications()
        {
            otString deviceToken = GetCurrentPushNotificationToken();

            // Registration is sent only when a subclass supplies a non-empty push token. With the
            // base class's null token, nothing is sent.
            if (deviceToken != null && deviceToken.Length() > 0)
            {
                otFormPost post = new otFormPost(true);

                post.SetParameter(deviceToken, "token");
                post.SetParameter(GetCurrentTimeZoneName(), "timezone_name");
                // The offset is sent as whole hours in text form, not as seconds.
                post.SetParameter(otMutableString.StringWithInteger(GetCurrentTimeZoneOffsetInHours()), "timezone_offset");
                post.SetParameter(otMessageCenter.Instance().ProtocolVersion(), "protocol");
                post.SetParameter(GetCurrentSystemLanguage(), "language");

                otHTTPConnection connection = otHTTPConnection.CreateInstance();
                otHTTPURL url = new otHTTPURL(otRalvoLiaUrlManager.GetMessageCenterPushNotificationRegistrationUrlAsString());

                otInputStream stream = connection.Open(url, post);
                if (stream != null)
                {
                    // The response body is read into a string and then discarded. Only the act of
                    // reading it matters here.
                    stream.ToOTString();
                }

                url = null;
                post = null;
                stream = null;
            }
        }

        public virtual void UnregisterForPushNotifications()
        {
            otFormPost post = new otFormPost(true);
            post.SetParameter(GetCurrentTimeZoneName(), "timezone_name");
            post.SetParameter(otMutableString.StringWithInteger(GetCurrentTimeZoneOffsetInHours()), "timezone_offset");
            // The token "-1" is what makes this post an unregistration; the other fields match
            // RegisterForPushNotifications.
            post.SetParameter("-1", "token");
            post.SetParameter(otMessageCenter.Instance().ProtocolVersion(), "protocol");
            post.SetParameter(GetCurrentSystemLanguage(), "language");

            otHTTPConnection connection = otHTTPConnection.CreateInstance();
            otHTTPURL url = new otHTTPURL(otRalvoLiaUrlManager.GetMessageCenterPushNotificationRegistrationUrlAsString());

            otInputStream stream = connection.Open(url, post);
            if (stream != null)
            {
                stream.ToOTString();
            }

            url = null;
            post = null;
            stream = null;
        }

        public virtual otString GetCurrentPushNotificationToken()
        {
            return null;
        }

        public virtual void RegisterNetworkActivityForIndicator(otString identifier)
        {
            lock (mNetworkActivityMutex)
            {
                // Each identifier is counted once. The indicator is shown only when the list goes
                // from empty to one entry, so overlapping activities with different identifiers
                // share one indicator.
                if (!mNetworkActivityIdentifiers.ContainsObject(identifier))
                {
                    mNetworkActivityIdentifiers.Append(identifier);
                    if (mNetworkActivityIdentifiers.Length() == 1)
                    {

                        _showNetworkActivityIndicator();
                    }
                }
                else
                {
                    // Registering the same identifier twice logs a warning and does not change the
                    // count.
                    otLogger.Instance().LogWarning(otStringExtensions.PrintF("otDevice: trying to register network activity '%@' that's already registered",identifier.ToPlatformString()));
                }
            }
        }
        public virtual void UnregisterNetworkActivityForIndicator(otString identifier)
        {
            lock (mNetworkActivityMutex)
            {
                if (mNetworkActivityIdentifiers.ContainsObject(identifier))
                {
                    // The indicator is hidden only after the last registered identifier is
                    // removed.
                    mNetworkActivityIdentifiers.RemoveEquals(identifier);
                    if (mNetworkActivityIdentifiers.Length() == 0)
                    {
                        _hideNetworkActivityIndicator();
                    }
                }
                else
                {
                    // Removing an identifier that is not in the list logs a warning and leaves the
                    // indicator as it is.
                    otLogger.Instance().LogWarning(otStringExtensions.PrintF("otDevice: trying to unregister network activity '%@' that's not registered", identifier.ToPlatformString()));
                }
            }
        }

        /// <summary>
        /// Empty hook that subclasses override to show the platform's activity indicator. It is
        /// called while the mutex is held.
        /// </summary>
        public virtual void _showNetworkActivityIndicator()
        {
        }

        public virtual void _hideNetworkActivityIndicator()
        {
        }


        /// <summary>
        /// The platform checks all return false here, and each subclass overrides the one that
        /// matches its platform.
        /// </summary>
        public virtual bool IsJava()
        {
            return false;
        }
        public virtual bool IsJ2se()
        {
            return false;
        }
        public virtual bool IsBlackBerry()
        {
            return false;
        }
        public virtual bool IsJ2me()
        {
            return false;
        }
        public virtual bool IsAndroid()
        {
            return false;
        }
        public virtual bool IsCPP()
        {
            return false;
        }
        public virtual bool IsWindowsDesktop()
        {
            return false;
        }
        public virtual bool IsWindowsMetro()
        {
            return false;
        }
        public virtual bool IsPalm()
        {
            return false;
        }
        public virtual bool IsSymbianS60()
        {
            return false;
        }
        public virtual bool IsIPhone()
        {
            return false;
        }
        public virtual bool IsMac()
        {
            return false;
        }
        public virtual bool IsWindowsPhone()
        {
            return false;
        }

        protected int mPlatformIdNum;
        protected otMutableArray<otString> mNetworkActivityIdentifiers;
        protected otThreadMutex mNetworkActivityMutex;


        private static otDevice mInstance = null;

        /// <summary>
        /// Name used for network reachability change notifications.
        /// </summary>
        internal static string ReachabilityStatusChangedNotification = "NetworkReachabilityStatusChanged";
    }

    /// <summary>
    /// Wrapper for accessing the device instance
    /// </summary>
    public static class Device
    {
        /// <summary>
        /// Public entry point that exposes the internal singleton through the IDevice interface.
        /// </summary>
        public static IDevice Instance()
        {
            return otDevice.Instance();
        }
    }

    internal class otNetworkAvailability : otObject
    {
        public otNetworkAvailability()
        {
        }

        /// <summary>
        /// Values returned by CurrentNetworkAvailability. The base device always reports UNKNOWN.
        /// </summary>
        internal static int UNAVAILABLE = 0;
        internal static int AVAILABLE = 1;
        internal static int UNKNOWN = 2;
    }
}
