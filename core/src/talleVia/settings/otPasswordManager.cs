/*
 * Keeps username and password pairs per normalized domain in three parallel arrays and saves and
 * restores them as tagged blocks of 16-bit values. It ties the main account's stored pair to the
 * customer id kept in melreTorSettings. Logins go through RalvoLiaAccountManager; a successful one
 * stores the pair and the new id, then notifies weak-referenced listeners and the
 * CredentialsChanged event with the old and new id. The customer id is fetched lazily, by logging
 * in with the stored pair, when the setting is missing or "0". mLock guards the arrays in the
 * public entry points and stays held across those possible network logins.
 */
using System;
using System.Collections.Generic;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.file;
using core.melreTor.readerSettings;
using core.pelmeTia;
using core.talleVia.util;

namespace core.talleVia.settings
{
    internal class otPasswordManager : otObject, IPasswordManager
    {
        #region IPasswordManager interface

        /// <summary>
        /// Forward to the otString getters; each result passes through a conversion to string.
        /// </summary>
        string IPasswordManager.GetRalvoLiaUserName() { return GetRalvoLiaUserName(); }
        string IPasswordManager.GetRalvoLiaPassword() { return GetRalvoLiaPassword(); }

        public virtual void Clear(string domain) { }
        public virtual bool AttemptToSetRalvoLiaUsernameAndPassword(string username, string password,
            bool allowAccountCreation) { return false; }

        // handler for login
        public event EventHandler<CustomerChangedEventArgs> CredentialsChanged;
        #endregion IPasswordManager interface

        /// <summary>
        /// Settings key under which the customer id is stored as text in melreTorSettings.
        /// </summary>
        private const int CustomerIdSettingId = 1232;
        /// <summary>
        /// Tag written before each saved credential block and matched when restoring.
        /// </summary>
        private const int PasswordManagerDataBlockId = 1101;
        /// <summary>
        /// Tag of the block that ends the saved data; restoring stops when it reads this tag.
        /// </summary>
        private const int EndOfSettingsBlockId = 33868;

        protected otString mLastDomain;
        /// <summary>
        /// mDomains, mUsernames and mPasswords are parallel: index i of each describes one domain.
        /// Every append site adds to all three together, so their lengths stay equal, and
        /// _saveSettings depends on that.
        /// </summary>
        protected otMutableArray<otString> mDomains;
        protected otMutableArray<otString> mUsernames;
        protected otMutableArray<otString> mPasswords;
        /// <summary>
        /// Holds weak references, so registering a listener does not keep it alive, and only
        /// listeners that are otObject can be held. Created on the first registration.
        /// </summary>
        protected otWeakReferenceArray mChangeListeners;
        protected otDeprecatedReaderSettings mReaderSettings;
        /// <summary>
        /// Cache from raw domain text to its normalized form, filled by _getDomainFromDomainString.
        /// </summary>
        protected otDictionaryCache mNormalizedDomains;
        protected otThreadMutex mLock;

        public otPasswordManager(otDeprecatedReaderSettings readerSettings)
        {
            _init();
            mReaderSettings = readerSettings;
        }
        public otPasswordManager() { _init(); }
        protected virtual void _init()
        {
            mReaderSettings = null;
            mDomains = new otMutableArray<otString>();
            mUsernames = new otMutableArray<otString>();
            mPasswords = new otMutableArray<otString>();
            mChangeListeners = null;
            mLastDomain = null;
            mLock = new otThreadMutex();
            mNormalizedDomains = new otDictionaryCache();
        }

        // testing/light-weight yoking
        private static otPasswordManager mInstance;
        /// <summary>
        /// Resolved from IoC on the first call and reused after that.
        /// </summary>
        public static otPasswordManager Instance()
        {
            if (mInstance == null)
            {
                mInstance = IoC.Get<otPasswordManager>();
            }
            return mInstance;
        }

        /// <summary>
        /// The public save and restore methods take mLock around the unlocked workers further down.
        /// </summary>
        public virtual bool SaveSettings(otByteBuilder byteBuilder)
        {
            bool result = false;
            lock (mLock)
            {
                result = _saveSettings(byteBuilder);
            }
            return result;
        }
        public virtual bool RestoreSettings(otByteParser byteParser)
        {
            bool result = false;
            lock (mLock)
            {
                result = _restoreSettings(byteParser);
            }
            return result;
        }
        /// <summary>
        /// Stores the pair and writes "0" as the customer id, so the next
        /// _getRalvoLiaCustomerIdUsingServerIfNecessary call logs in again to fetch the id for the
        /// new account.
        /// </summary>
        public virtual void deprecated_SetUsernameAndPasswordForRalvoLia(otString username, otString password)
        {
            lock (mLock)
            {
                _putUsernameAndPasswordForDomain("ralvolia.com", username, password);
            }
            // set to blank, library will re-fetch it.
            otString tmpString = otString.CreateString("0");
            melreTorSettings.Instance().PutStringForId(CustomerIdSettingId, tmpString, false);
            tmpString = null;
        }
        /// <summary>
        /// Logs in, or creates the account, with non-empty credentials; null or empty values return
        /// false without any request. Only on success are the pair and the new customer id stored
        /// and listeners told of the change from the old stored id. The settings writes sit inside
        /// a batch, and the notice goes out after mLock is released but before the batch ends. A
        /// failed login leaves the stored pair and id unchanged.
        /// </summary>
        public virtual bool AttemptLogin(otString user, otString pass, bool allowAccountCreation)
        {
            bool result = false;
            if (user != null && user.Length() > 0 && pass != null && pass.Length() > 0)
            {
                if (allowAccountCreation)
                {
                    result = RalvoLiaAccountManager.Instance().CreateAccountOrLogin(user, pass);
                }
                else
                {
                    result = RalvoLiaAccountManager.Instance().Login(user, pass);
                }

                melreTorSettings readerSettings = melreTorSettings.Instance();
                if (readerSettings != null)
                {
                    long oldCustomerId = -1;
                    otString newCustomerIdString = null;
                    readerSettings.BeginBatchSettingsChanges();
                    lock (mLock)
                    {
                        if (result)
                        {
                            // Reads only the stored setting, so no second network login happens
                            // while the lock is held.
                            oldCustomerId = GetRalvoLiaCustomerId(false);
                            _putUsernameAndPasswordForDomain("ralvolia.com", user, pass);
                            newCustomerIdString = otString.StringWithInteger(RalvoLiaAccountManager.Instance().GetLastCustomerId());
                            readerSettings.PutStringForId(CustomerIdSettingId, newCustomerIdString, false);
                        }
                    }
                    if (result)
                    {
                        // Parsing the string back yields the id that was just stored, so listeners
                        // see the persisted value.
                        _fireRalvoLiaLoginHasChanged(oldCustomerId, newCustomerIdString.ToINT64());
                    }
                    readerSettings.EndBatchSettingsChanges();
                }
            }
            return result;
        }

        public virtual void SetUserAndPasswordFromSettingMigration(otString user, otString pw)
        {
            _putUsernameAndPasswordForDomain("ralvolia.com", user, pw);
        }

        /// <summary>
        /// Blanks the pair rather than removing the entry, so the domain stays in the arrays and is
        /// still saved, and writes zero as the customer id. No listener is notified here; Logout
        /// does that.
        /// </summary>
        public virtual void ClearLogin()
        {
            otString emptyUsername = otString.CreateString("");
            otString emptyPassword = otString.CreateString("");
            _putUsernameAndPasswordForDomain("ralvolia.com", emptyUsername, emptyPassword);
            emptyPassword = null;
            emptyUsername = null;
            otString tmpString = otString.StringWithInteger(0);
            melreTorSettings.Instance().PutStringForId(CustomerIdSettingId, tmpString, false);
        }

        public virtual void Logout()
        {
            // The old id is read before clearing. If none is stored yet, this may log in with the
            // still-stored pair to learn it, which blocks on the network.
            long oldCustomerId = _getRalvoLiaCustomerIdUsingServerIfNecessary();
            ClearLogin();
            _fireRalvoLiaLoginHasChanged(oldCustomerId, 0);
        }

        // hm, a better name might be isRalvoLiaLoginSet fwiw
        public virtual bool HasStoreCredentials()
        {
            // True only when the stored username and password are both non-empty and a positive
            // customer id is known or can be fetched. The fetch may log in over the network while
            // mLock is held.
            bool result = false;
            lock (mLock)
            {
                otString user = _getUsernameForDomain("ralvolia.com");
                otString pass = _getPasswordForDomain("ralvolia.com");
                if (user != null && user.Length() > 0 &&
                    pass != null && pass.Length() > 0)
                {
                    if (_getRalvoLiaCustomerIdUsingServerIfNecessary() > 0)
                    {
                        result = true;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// With true, a missing or "0" id triggers a server login under mLock. With false, only the
        /// stored setting is parsed, and a missing value gives 0.
        /// </summary>
        public virtual long GetRalvoLiaCustomerId(bool useServerResponseIfNecessary)
        {
            long result = 0;
            if (useServerResponseIfNecessary)
            {
                lock (mLock)
                {
                    result = _getRalvoLiaCustomerIdUsingServerIfNecessary();
                }
            }
            else
            {
                otString customerAsString = melreTorSettings.Instance().GetStringForId(CustomerIdSettingId);
                if (customerAsString != null)
                {
                    result = customerAsString.ToINT64();
                }
            }
            return result;
        }
        public virtual otString GetRalvoLiaUserName()
        {
            otString result = null;
            lock (mLock)
            {
                result = _getUsernameForDomain("ralvolia.com");
            }
            return result;
        }
        public virtual otString GetRalvoLiaPassword()
        {
            otString result = null;
            lock (mLock)
            {
                result = _getPasswordForDomain("ralvolia.com");
            }
            return result;
        }

        // a convenience method
        public virtual bool IsLoggedIn()
        {
            // Checks the username only; unlike HasStoreCredentials, it ignores the password and
            // customer id and never touches the network.
            otString username = GetRalvoLiaUserName();
            return (username != null && username.Length() > 0);
        }

        /// <summary>
        /// A listener that is not an otObject is dropped without notice, and adding the same
        /// instance twice keeps a single entry.
        /// </summary>
        public virtual void AddLoginChangeListener(IPasswordManagerLoginChangeListener listener)
        {
            lock (mLock)
            {
                if (mChangeListeners == null)
                {
                    mChangeListeners = new otWeakReferenceArray();
                }
                otObject obj = listener as otObject;
                if (obj != null)
                {
                    mChangeListeners.AddUniqueInstance(obj);
                }
            }
        }
        public virtual void RemoveLoginChangeListener(IPasswordManagerLoginChangeListener listener)
        {
            lock (mLock)
            {
                if (mChangeListeners != null)
                {
                    otObject obj = listener as otObject;
                    if (obj != null)
                    {
                        mChangeListeners.Remove(obj);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one block per stored domain, then the end block with size 0. Each field is a
        /// 16-bit value: tag, size, three lengths, then the characters of the domain, username and
        /// password. Size counts the bytes after the size field, two per length plus two per
        /// character. Example: a 12-character domain, a 5-character username and an 8-character
        /// password give (12+5+8)*2+6 = 56. SaveSettings holds mLock around this.
        /// </summary>
        protected virtual bool _saveSettings(otByteBuilder byteBuilder)
        {
            int count = mDomains.Length();
            for (int lx = 0; lx < count; lx++)
            {
                otString domain = mDomains.GetAt(lx);
                otString username = mUsernames.GetAt(lx);
                otString password = mPasswords.GetAt(lx);

                int capacityNeeded = (domain.Length() + username.Length() + password.Length()) * 2 + 6;
                byteBuilder.PutNextInt16_Arm(PasswordManagerDataBlockId);
                byteBuilder.PutNextInt16_Arm(capacityNeeded); // total block size
                byteBuilder.PutNextInt16_Arm(domain.Length());
                byteBuilder.PutNextInt16_Arm(username.Length());
                byteBuilder.PutNextInt16_Arm(password.Length());

                int len = domain.Length();
                for (int ly = 0; ly < len; ly++)
                {
                    int ch = domain.CharAt(ly);
                    byteBuilder.PutNextInt16_Arm(ch);
                }

                len = username.Length();
                for (int ly = 0; ly < len; ly++)
                {
                    int ch = username.CharAt(ly);
                    byteBuilder.PutNextInt16_Arm(ch);
                }

                len = password.Length();
                for (int ly = 0; ly < len; ly++)
                {
                    int ch = password.CharAt(ly);
                    byteBuilder.PutNextInt16_Arm(ch);
                }
            }
            // terminator
            byteBuilder.PutNextInt16_Arm(EndOfSettingsBlockId);
            byteBuilder.PutNextInt16_Arm(0);

            return true;
        }

        /// <summary>
        /// Reads blocks until the end tag and adds each credential block through
        /// _putUsernameAndPasswordForDomain, so restored entries replace existing ones for the same
        /// normalized domain. Unknown tags are skipped by their size, while credential blocks are
        /// read by their own lengths and ignore size. At most 500 blocks are read, and it returns
        /// false if the end tag was not reached within them.
        /// </summary>
        protected virtual bool _restoreSettings(otByteParser byteParser)
        {
            otMutableString domainString = otMutableString.CreateMutableString();
            otMutableString usernameString = otMutableString.CreateMutableString();
            otMutableString passwordString = otMutableString.CreateMutableString();

            int id = byteParser.NextInt16_FromArm();
            int size = byteParser.NextInt16_FromArm();
            bool done = false;
            int escape = 500;
            while (!done && (escape-- > 0))
            {
                switch (id)
                {
                    case PasswordManagerDataBlockId:
                        {
                            int domainLen = byteParser.NextInt16_FromArm();
                            int usernameLen = byteParser.NextInt16_FromArm();
                            int passwordLen = byteParser.NextInt16_FromArm();

                            for (int letter = 0; letter < domainLen; letter++)
                            {
                                char ch = (char)byteParser.NextInt16_FromArm();
                                domainString.Append(ch);
                            }
                            for (int letter = 0; letter < usernameLen; letter++)
                            {
                                char ch = (char)byteParser.NextInt16_FromArm();
                                usernameString.Append(ch);
                            }
                            for (int letter = 0; letter < passwordLen; letter++)
                            {
                                char ch = (char)byteParser.NextInt16_FromArm();
                                passwordString.Append(ch);
                            }
                            _putUsernameAndPasswordForDomain(domainString.ToPlatformString(), usernameString.ToOTString(), passwordString.ToOTString());
                            domainString.Clear();
                            usernameString.Clear();
                            passwordString.Clear();
                        }
                        break;
                    case EndOfSettingsBlockId:
                        done = true;
                        break;
                    default: // skip
                        byteParser.SkipByte(size);
                        break;
                }

                if (!done)
                {
                    id = byteParser.NextInt16_FromArm();
                    size = byteParser.NextInt16_FromArm();
                }
            }
            domainString = null;
            usernameString = null;
            passwordString = null;

            return done;
        }

        /// <summary>
        /// Replaces the pair at the matching entry, comparing stored domains against the normalized
        /// form of the argument, or appends a new entry to all three arrays. A new entry keeps the
        /// domain text as it was passed, not its normalized form.
        /// </summary>
        protected virtual void _putUsernameAndPasswordForDomain(string domain, otString username, otString password)
        {
            bool didMatch = false;
            otString normalizedDomain = _getDomainFromDomainString(domain);
            int count = mDomains.Length();
            for (int lx = 0; lx < count; lx++)
            {
                if (mDomains.GetAt(lx).Equals(normalizedDomain.ToPlatformString(), true))
                {
                    mUsernames.ReplaceAt(username, lx);
                    mPasswords.ReplaceAt(password, lx);
                    didMatch = true;
                    break;
                }
            }
            if (didMatch == false)
            {
                mDomains.Append(otString.StringWithWChars(domain));
                mUsernames.Append(username);
                mPasswords.Append(password);
            }
        }


        /// returns the existing customer id if it already has been determined.  If not,
        /// calls queryRalvoLiaDomainForCustomerId to attempt acquiring one.  The
        /// implementation handles whatever async bits neccessary from the api, so
        /// this will block until a ping has occured.
        protected virtual long _getRalvoLiaCustomerIdUsingServerIfNecessary()
        {
            // Whatever the server query returns is written back to the setting, so a failed lookup
            // stores a zero id, and the next call treats it as unset and tries again.
            long result = 0;
            otString customerAsString = melreTorSettings.Instance().GetStringForId(CustomerIdSettingId);
            if (customerAsString == null || customerAsString.Equals("0", true))
            {
                // not currently set, so try to determine it. Might take some time/blocking
                otString result_string = _queryRalvoLiaDomainForCustomerId();
                if (result_string != null)
                {
                    customerAsString = otString.CreateString(result_string);
                    melreTorSettings.Instance().PutStringForId(CustomerIdSettingId, customerAsString, false);
                }
            }
            if (customerAsString != null)
            {
                result = customerAsString.ToINT64();
            }
            return result;
        }

        /// attempts to normalize a given domain to a root.
        /// This is used internally by the password db mechanisms and
        /// in theory may require syncronization, but now it's
        /// just a straight function with no side-effects
        protected virtual otString _getDomainFromDomainString(string domain)
        {
            mLastDomain = null;
            otString retVal = mNormalizedDomains.GetValueForKey(domain) as otString;
            if (retVal == null)
            {
                // go yall to normalize the domain...
                otMutableString tmpString = otMutableString.CreateMutableString(domain);
                int index;
                // trim before http://
                index = tmpString.IndexOfSubstring(0, "://", false);
                if (index >= 0)
                {
                    tmpString.SetToSubstring(index + 3, tmpString.Length() - index - 3);
                }
                // trim after "?"
                index = tmpString.IndexOf(0, "?");
                // A "?" at position 0 is not trimmed, and neither is a separator at position 0
                // below, since both checks require an index above 0.
                if (index > 0) { tmpString.SetToSubstring(0, index); }
                // trim after first '/' or '\' char, whichever is first
                int slashIndex = tmpString.IndexOf(0, '/');
                int backSlashIndex = tmpString.IndexOf(0, '\\');
                int sortedIndex = slashIndex;
                // Picks the earlier separator: the backslash wins when it comes first or when
                // there is no slash. If neither exists, the index stays negative and nothing is
                // cut.
                if ((backSlashIndex < slashIndex && backSlashIndex >= 0) || slashIndex < 0)
                {
                    sortedIndex = backSlashIndex;
                }
                if (sortedIndex > 0)
                {
                    tmpString.SetToSubstring(0, sortedIndex);
                }
                // trim anything before the last two '.' chars
                int count = tmpString.CountOccurancesOf('.');
                // Drops the leftmost label until one dot remains, e.g. "a.b.example.com" becomes
                // "b.example.com" and then "example.com".
                while (count > 1)
                {
                    // trim at next and continue
                    int trimIndex = tmpString.IndexOf(0, '.');
                    tmpString.SetToSubstring(trimIndex + 1, tmpString.Length() - trimIndex - 1);
                    count = tmpString.CountOccurancesOf('.');
                }
                // normalize case
                tmpString.ToLowerCase();
                // map any of the alternate servers to the main domain
                if (tmpString.IndexOfSubstring(0, "ralvolia.com", false) < 0)
                {
                    // Only names that do not already contain the main domain are checked against
                    // the alternate names, and a match replaces the whole string.
                    if (tmpString.IndexOfSubstring(0, "mirror-one.example", false) >= 0 ||
                        tmpString.IndexOfSubstring(0, "staging.example", false) >= 0 ||
                        tmpString.IndexOfSubstring(0, "ralvolia2.com", false) >= 0 ||
                        tmpString.IndexOfSubstring(0, "mini.example", false) >= 0)
                    {
                        tmpString.Strcpy("ralvolia.com");
                    }
                }

                otString result = tmpString.ToOTString(); // allocate one for cache...
                mNormalizedDomains.SetValueForKey(domain, result);
                tmpString = null;
                // return cache as 'retval'
                retVal = result;
            }
            mLastDomain = retVal;
            return mLastDomain;
        }
        /// <summary>
        /// Logs in with the stored main-domain pair to learn the id. If either value is empty or
        /// the login fails, it returns the integer 0 as text, never null. It blocks on the network
        /// whenever credentials exist.
        /// </summary>
        protected virtual otString _queryRalvoLiaDomainForCustomerId()
        {
            long customerId = 0;
            otString username = _getUsernameForDomain("ralvolia.com");
            otString password = _getPasswordForDomain("ralvolia.com");

            // the login may require lengthy network access, so careful where you call it from
            if (username != null && username.Length() > 0 &&
                password != null && password.Length() > 0 &&
                RalvoLiaAccountManager.Instance().Login(username, password))
            {
                customerId = RalvoLiaAccountManager.Instance().GetLastCustomerId();
            }

            return otString.StringWithInteger(customerId);
        }
        protected virtual otString _getUsernameForDomain(string domain)
        {
            otString normalizedDomain = _getDomainFromDomainString(domain);
            int count = mDomains.Length();
            for (int lx = 0; lx < count; lx++)
            {
                if (mDomains.GetAt(lx).Equals(normalizedDomain.ToPlatformString(), true))
                {
                    return mUsernames.GetAt(lx);
                }
            }
            // A miss adds an entry with an empty username and password for the normalized domain,
            // so after a first read the domain exists and _saveSettings writes it.
            mDomains.Append(normalizedDomain);
            var emptyString = otString.CreateString("");
            mUsernames.Append(emptyString);
            var tmp = otString.CreateString(""); // mPasswords has to point to an unique fixed instance
            mPasswords.Append(tmp);
            tmp = null;
            return emptyString;
        }
        protected virtual otString _getPasswordForDomain(string domain)
        {
            otString normalizedDomain = _getDomainFromDomainString(domain);
            int count = mDomains.Length();
            for (int lx = 0; lx < count; lx++)
            {
                if (mDomains.GetAt(lx).Equals(normalizedDomain.ToPlatformString(), true))
                {
                    return mPasswords.GetAt(lx);
                }
            }
            // As in _getUsernameForDomain, a miss adds an empty entry, but this one keeps the
            // domain text as passed rather than its normalized form.
            mDomains.Append(otString.StringWithWChars(domain));
            var tmp = otString.CreateString("");
            mUsernames.Append(tmp); // mUsernames has to point to an unique instance
            tmp = null;
            var emptyString = otString.CreateString("");
            mPasswords.Append(emptyString);
            return emptyString;
        }

        /// <summary>
        /// Notifies a snapshot of the listeners still alive, skipping any that do not implement the
        /// listener interface, then raises CredentialsChanged with the same ids. AttemptLogin and
        /// Logout both call this without holding mLock.
        /// </summary>
        protected virtual void _fireRalvoLiaLoginHasChanged(long fromId, long toId)
        {
            if (mChangeListeners != null)
            {
                var liveObjects = mChangeListeners.GetAliveObjects();
                int count = liveObjects.Length();
                for (int lx = 0; lx < count; lx++)
                {
                    var listener = liveObjects.GetAt(lx) as IPasswordManagerLoginChangeListener;
                    if (listener != null)
                    {
                        listener.RalvoLiaLoginHasChanged(fromId, toId);
                    }
                }
            }

            CredentialsChanged.Raise(this, new CustomerChangedEventArgs(fromId, toId));
        }
    }
}
