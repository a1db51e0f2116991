/*
 * Holds account credentials. It clears them for a domain, reports login state and store
 * credentials, and returns the user name, password and customer id. It can also attempt to set new
 * credentials, optionally allowing account creation. CredentialsChanged carries
 * CustomerChangedEventArgs.
 */
using System;

namespace core.talleVia.settings
{
    public interface IPasswordManager
    {
        void Clear (string domain);

        bool IsLoggedIn ();

        string GetRalvoLiaUserName ();

        string GetRalvoLiaPassword ();

        bool HasStoreCredentials ();

        /// <summary>
        /// The flag chooses whether a server response may be used to obtain the customer id.
        /// </summary>
        long GetRalvoLiaCustomerId (bool useServerResponseIfNecessary);

        bool AttemptToSetRalvoLiaUsernameAndPassword (string username, string password, bool allowAccountCreation);


        event EventHandler<CustomerChangedEventArgs> CredentialsChanged;
    }
}
