/*
 * Supplies fixed desktop answers to the device queries of its base type, plus live values for
 * network availability, OS version and clocks. The device identifier is built once per process
 * from a GUID kept in settings, falling back to the current user's registry and then to a new
 * GUID. That GUID is hashed, so the raw GUID never appears in the result.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using core.deprecated.dortaRia.common;
using core.talleVia.logging;
using core.talleVia.types;
using core.Properties;

namespace core.talleVia.device
{
    internal class CoreDevice : otDevice
    {
        public override string GetDeviceId()
        {
            return DeviceId.Value;
        }

        public override otString GetDeviceOSVersionNumber()
        {
            return Environment.OSVersion.Version.ToString();
        }

        public override string GetPlatformId() => PlatformId.ToString(System.Globalization.CultureInfo.InvariantCulture);

        public override string GetFormFactorId()
        {
            return "desktop";
        }

        public override bool IsWindowsDesktop()
        {
            return true;
        }

        public override int CurrentNetworkAvailability()
        {
            if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                return otNetworkAvailability.AVAILABLE;
            
            return otNetworkAvailability.UNAVAILABLE;
        }

        public override int GetLocalTime()
        {
            // Gives seconds since midnight on 1 January 1970 measured on the local clock, so it
            // differs from GetUTCTime by the current UTC offset. The double is truncated to int.
            return (int)(DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local)).TotalSeconds;
        }

        public override long GetUTCTime()
        {
            // Whole seconds since the Unix epoch, with any fraction truncated.
            return (long)(DateTime.UtcNow - Epoch).TotalSeconds;
        }

        public override long GetUTCTimeInMilliseconds()
        {
            return (long)(DateTime.UtcNow - Epoch).TotalMilliseconds;
        }

        public override otString GetDeviceModel()
        {
            return null;
        }

        public override int getDeviceGroupLevel()
        {
            return int.MaxValue;
        }

        public override bool IsTouchSensitive()
        {
            return false;
        }

        public override bool HasSystemDictionary()
        {
            return false;
        }

        public override bool StoreDownloadLink()
        {
            return false;
        }

        public override double getScrollSpeed()
        {
            return 0;
        }

        public override int getScrollAcceleration()
        {
            return 0;
        }

        public override bool WillDownloadOverCellularNetwork()
        {
            return false;
        }

        private const int PlatformId = 29;

        /// <summary>
        /// Lazy's default mode runs this factory at most once even under concurrent calls, so every
        /// caller gets the same identifier.
        /// </summary>
        private static readonly Lazy<string> DeviceId = new Lazy<string>(() =>
        {
            var deviceIdStoredInSettings = Settings.Default.DeviceId;
            if (deviceIdStoredInSettings == Guid.Empty)
            {
                try
                {
                    // A missing key, a missing value or unparsable text all leave Guid.Empty here,
                    // and each case leads to a new GUID below.
                    Guid.TryParse(
                        Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\RalvoLia Bible Software\\Bible+", "device",
                            Guid.Empty.ToString()) as string, out deviceIdStoredInSettings);
                }
                catch
                {
                    deviceIdStoredInSettings = System.Guid.Empty;
                }

                if (deviceIdStoredInSettings == Guid.Empty)
                {
                    deviceIdStoredInSettings = Guid.NewGuid();
                    // A failure to store the new GUID in the registry is ignored. The GUID is
                    // still used and put in settings.
                    try
                    {
                        Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\RalvoLia Bible Software\\Bible+", "device", deviceIdStoredInSettings.ToString());
                    }
                    catch
                    {
                    }
                }

                Settings.Default.DeviceId = deviceIdStoredInSettings;
            }
            
            // The GUID's hyphenated text is UTF-8 encoded and hashed with SHA-256. The 32 hash
            // bytes become 64 lowercase hex digits, giving "ot_29_" followed by those digits.
            var stringAsBytes = new UTF8Encoding().GetBytes(deviceIdStoredInSettings.ToString());
            var hashAsBytes = SHA256.Create().ComputeHash(stringAsBytes);
            return String.Format("ot_{0}_{1}", PlatformId, string.Join(string.Empty,
                                                                       hashAsBytes.Select(b =>
                                                                                          b.ToString("x2"))));
        });

        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }
}
