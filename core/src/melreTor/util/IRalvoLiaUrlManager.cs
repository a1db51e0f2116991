using System;
using System.Collections.Generic;
using core.talleVia.network;

namespace core.melreTor.util
{
    public interface IRalvoLiaUrlManager
    {
        /// <remarks>
        /// Convenience method added to a dedicated place until it can be deleted. The
        /// iticlient gets the device management page
        /// </remarks>
        string GetServerDeviceManagementPageAsString ();

        /// <summary>
        /// Adds the standard query parameters to the URL.
        /// </summary>
        string AppendStandardURLParameters (string url);

        string AppendStandardURLParameters (IHTTPURL url);

        string deprecated_GetServerAtomStoreBaseAsString ();

        string GetStoreHomePageUrl ();
        string GetStoreFreePageUrl ();
        string GetStoreAccountPageUrl ();

        string GetStoreResourceGuideContentPageUrl ();
        string GetStoreSearchPageUrl ();

        string GetAccountLoginUrl ();

        string GetSyncUserInfoUrl ();
        /// <summary>
        /// Each tuple gives a key and a replacement value.
        /// </summary>
        void OverrideValues(IEnumerable<Tuple<string, string>> overrides);
    }
}
