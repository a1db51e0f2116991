/*
 * Stores usernames and passwords per domain in the local credential store, under a target built
 * from a fixed prefix and the domain, and tracks the account's customer id in application
 * settings. A successful login saves the credentials and the new customer id under mLock, then
 * fires a change event from the old id to the new one. Customer id lookups start from the stored
 * setting and ask the server when the caller allows it or when no id is stored.
 */
using System;
using core.pelmeTia;
using core.talleVia.prideDexs;
using core.talleVia.types;
using CredentialManagement;
using JetBrains.Annotations;

namespace core.talleVia.settings
{
	internal class PasswordManager : otPasswordManager
	{
		private readonly RalvoLiaAccountManager _accountManager;

		/// <summary>
		/// The concrete RalvoLiaAccountManager is required; any other implementation fails the cast
		/// with InvalidCastException.
		/// </summary>
		public PasswordManager([NotNull]IRalvoLiaAccountManager accountManager)
		{
			if (accountManager == null)
				throw new ArgumentNullException(nameof(accountManager));
			_accountManager = (RalvoLiaAccountManager)accountManager;

			// If no customer id is recorded, any stored credential for the main domain is deleted
			// at construction.
			var credential = _create(@"ralvolia.com");
			if (Properties.Settings.Default.LastKnownCustomerId == 0 && credential.Load())
			{
				credential.Delete();
			}

		}

		public override void Clear(string domain)
		{
			_create(domain).Delete();
		}

		/// <summary>
		/// Only builds a descriptor. Nothing is read or written until Load, Save or Delete is
		/// called.
		/// </summary>
		private static Credential _create(string domain)
		{
			return new Credential
			{
				Target = @"OT.BibleStudyApp:" + domain, 
				PersistanceType = PersistanceType.LocalComputer,
				Type = CredentialType.Generic
			};
		}
		protected override void _putUsernameAndPasswordForDomain(string domain, otString username, otString password)
		{
			var credentials = _create(domain);
			credentials.Username = (string)username;
			credentials.Password = (string)password;
			if(!credentials.Save())
				throw new Exception("Failed to set credentials.");
		}

		protected override otString _getUsernameForDomain(string domain)
		{
			var credentials = _create(domain);
			// A missing credential yields an empty string, not null.
			return credentials.Load() ? (otString)credentials.Username : (otString) "";
		}

		protected override otString _getPasswordForDomain(string domain)
		{
			var credentials = _create(domain);
			return credentials.Load() ? (otString)credentials.Password : (otString) "";
		}

		#region Overrides of otPasswordManager

		/// <inheritdoc />
		public override long GetRalvoLiaCustomerId(bool useServerResponseIfNecessary)
		{
			// Returns the stored id when the server is not to be used, or when its reply does not
			// parse as a long. Otherwise the parsed id is stored and returned. With the flag set,
			// the server is queried even when an id is already stored.
			return !useServerResponseIfNecessary || !long.TryParse((string)_queryRalvoLiaDomainForCustomerId(), out long result) ? Properties.Settings.Default.LastKnownCustomerId : Properties.Settings.Default.LastKnownCustomerId = result;
		}

		/// <inheritdoc />
		public override bool AttemptToSetRalvoLiaUsernameAndPassword(string user, string pass, bool allowAccountCreation)
		{
			if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pass))
				return false;
			// On failure nothing is stored and no event fires.
			if (!(allowAccountCreation
				? _accountManager.CreateAccountOrLogin((otString) user, (otString) pass)
				: _accountManager.Login((otString) user, (otString) pass)))
				return false;

			long oldCustomerId, newCustomerId;
			// Holding the lock keeps the old-id read, the credential save and the new-id write
			// together.
			lock (mLock)
			{
				oldCustomerId = GetRalvoLiaCustomerId(false);
				_putUsernameAndPasswordForDomain(@"ralvolia.com", 
					(otString) user, (otString) pass);
				newCustomerId = _accountManager.GetLastCustomerId();
				Properties.Settings.Default.LastKnownCustomerId = newCustomerId;
			}

			// Fired outside the lock, and fired even when both ids are the same.
			_fireRalvoLiaLoginHasChanged(oldCustomerId, newCustomerId);
			return true;
		}

		protected override long _getRalvoLiaCustomerIdUsingServerIfNecessary()
		{
			var customerId = Properties.Settings.Default.LastKnownCustomerId;

			// Zero means no stored id. If the server's reply does not parse, TryParse leaves
			// customerId at 0, which is returned and not stored.
			if (customerId != 0) return customerId;
			if (long.TryParse((string)_queryRalvoLiaDomainForCustomerId(), out customerId))
				Properties.Settings.Default.LastKnownCustomerId = customerId;
			return customerId;
		}

		#endregion
	}
}
