// Stand-in for the account sign-in service (login/, create_account/ and /store/do_forgot.php),
// as RalvoLiaAccountManager calls it: a plain in-memory list of accounts, no e-mail is sent.
using System.Collections.Generic;
using System.Security;

namespace stubs.RemoteServices
{
    internal class Accounts
    {
        internal class Account
        {
            public long Id;
            public string Email, Password;
        }

        private readonly Dictionary<string, Account> mAccounts = new Dictionary<string, Account>();
        private long mNextId = 1001;

        /// <summary>The account these credentials sign in to, or null.</summary>
        public Account Find(string email, string password)
        {
            lock (mAccounts)
            {
                return email != null && mAccounts.TryGetValue(email.ToLowerInvariant(), out Account a) && a.Password == password ? a : null;
            }
        }

        public Account FindByEmail(string email)
        {
            lock (mAccounts)
            {
                return email != null && mAccounts.TryGetValue(email.ToLowerInvariant(), out Account a) ? a : null;
            }
        }

        /// <summary>The account named by the request: basic authentication, else the form's user/email and pass.</summary>
        public Account FromRequest(Request r)
        {
            return r.AuthUser != null ? Find(r.AuthUser, r.AuthPassword) : Find(r.Param("user") ?? r.Param("email"), r.Param("pass"));
        }

        public Response Handle(Request r)
        {
            if (r.Path == "/store/do_forgot.php")
                return Response.Text(FindByEmail(r.Param("email")) != null ? "Password reset: Email Sent" : "No account with that email address");

            string email = r.Param("email") ?? r.AuthUser;
            string password = r.Param("pass") ?? r.AuthPassword;
            bool create = r.Path.Contains("create_account");
            string reason = null;
            Account account = null;
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
                reason = "missing email or password";
            else
            {
                lock (mAccounts)
                {
                    Account existing = FindByEmail(email);
                    if (existing != null)
                    {
                        if (existing.Password == password)
                            account = existing;
                        else
                            reason = create ? "existing email" : "invalid credentials";
                    }
                    else if (!create)
                        reason = "invalid credentials";
                    else if (email.IndexOf('@') <= 0)
                        reason = "invalid email";
                    else
                    {
                        account = new Account { Id = mNextId++, Email = email, Password = password };
                        mAccounts[email.ToLowerInvariant()] = account;
                    }
                }
            }
            return Response.Xml(account != null
                ? "<login><status>success</status><customerId>" + account.Id + "</customerId></login>"
                : "<login><status>failure</status><reason>" + SecurityElement.Escape(reason) + "</reason></login>");
        }
    }
}
