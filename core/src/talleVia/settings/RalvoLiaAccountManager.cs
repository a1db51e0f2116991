/*
 * Talks to the account server over HTTP to log in, create an account, request a password-reset
 * email, fetch an anonymous sign-in action, and merge or credential an anonymous account. Every
 * request except the password reset sends the user and password as basic-auth credentials on a
 * form post. Each of those then walks the child elements of an expected XML root element. Login
 * and account creation share one parser that records the success flag, customer id and server
 * reason in fields guarded by mLock, which callers read through the getters after the call
 * returns. The other requests keep no shared state and report only through their return value or
 * an output string. A lazily created static instance serves callers that have no other way to
 * reach this class.
 */
using System;
using core.talleVia.network;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.xml.dom2;
using core.talleVia.xml.sax2.nodes;
using core.talleVia.file;
using core.melreTor.readerSettings;
using core.melreTor.util;
using core.talleVia.util;

namespace core.talleVia.settings
{
    internal class RalvoLiaAccountManager : otObject, IRalvoLiaAccountManager
    {
        #region IRalvoLiaAccountManager interface
        /// <summary>
        /// The interface uses string while these class methods take and return otString, so the
        /// forwarders rely on conversions between the two types in both directions.
        /// </summary>
        bool IRalvoLiaAccountManager.Login(string user, string pass) { return Login(user, pass); }
        string IRalvoLiaAccountManager.GetLastErrorMessage() { return GetLastErrorMessage(); }
        string IRalvoLiaAccountManager.GetVerboseLastErrorMessage() { return GetVerboseLastErrorMessage(); }
        #endregion IRalvoLiaAccountManager interface

        /// <summary>
        /// Result of the last Login or CreateAccountOrLogin, taken from the server's status element
        /// and forced to false whenever no positive customer id arrived.
        /// </summary>
        protected bool mLastSuccess;
        /// <summary>
        /// The server's reason text from the last login attempt, or "server error" when the attempt
        /// failed without one; null after a successful attempt whose reply had no reason.
        /// </summary>
        protected otMutableString mLastErrorMessage;
        /// <summary>
        /// Customer id parsed from the last login reply, or 0 when none arrived. It is parsed as a
        /// 64-bit value and cast to int, so values outside the int range do not come through
        /// unchanged.
        /// </summary>
        protected int mLastCustomerId;
        /// <summary>
        /// Held across each whole login request and while the error message is read, so those run
        /// one at a time.
        /// </summary>
        protected otThreadMutex mLock;

        public RalvoLiaAccountManager()
        {
            mLastErrorMessage = null;
            mLastCustomerId = 0;
            mLastSuccess = false;
            mLock = new otThreadMutex(); // autorelease
        }

        // this seems a tad redundant with the IRalvoLiaAccountManager
        // interface but the existing code base will smooth out eventually :(
        public virtual otString GetLastErrorMessage()
        {
            otString result = null;
            lock (mLock)
            {
                if (mLastErrorMessage != null)
                {
                    result = otString.CreateString(mLastErrorMessage); // retained so caller must release.
                }
            }
            return result;
        }

        public virtual otString GetVerboseLastErrorMessage()
        {
            otString result = null;
            lock (mLock)
            {
                if (mLastErrorMessage != null)
                {
                    // Known server reasons are mapped to localized messages; each comparison
                    // string has to match the text the server puts in its reason element, which
                    // _pingAccountService stores as it arrives.
                    if (mLastErrorMessage.Equals("existing email", true))
                    {
                        result = otString.StringWithWChars(IoC.Get<core.melreTor.ILocalization>().Localize("account_email_address_in_use"));
                    }
                    else if (mLastErrorMessage.Equals("invalid email", true))
                    {
                        result = otString.StringWithWChars(IoC.Get<core.melreTor.ILocalization>().Localize("account_invalid_email_address_02"));
                    }
                    else if (mLastErrorMessage.Equals("invalid credentials", true))
                    {
                        result = otString.StringWithWChars(IoC.Get<core.melreTor.ILocalization>().Localize("account_bad_account_credentials"));
                    }
                    else if (mLastErrorMessage.Equals("missing email or password", true))
                    {
                        result = otString.StringWithWChars(IoC.Get<core.melreTor.ILocalization>().Localize("account_invalid_credentials"));
                    }
                    else if (mLastErrorMessage.IndexOfSubstring(0, "custom error: ", false) == 0)
                    {
                        // A reason starting with the prefix is shown to the user after its
                        // 14-character "custom error: " prefix is cut off, e.g. "custom error:
                        // Card expired" becomes "Card expired".
                        result = mLastErrorMessage.Substring(14, mLastErrorMessage.Length()).ToOTString();
                    }
                    else
                    {
                        // Any other reason, including the "server error" placeholder set after a
                        // failed request, falls back to a generic login error.
                        result = otString.StringWithWChars(IoC.Get<core.melreTor.ILocalization>().Localize("account_error_logging_in_msg"));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the id recorded by the most recent Login or CreateAccountOrLogin, or 0 if that
        /// attempt got none.
        /// </summary>
        public virtual long GetLastCustomerId() { return mLastCustomerId; }

        /// attempts to 'ping' the 'authenticate' endpoint to validate the credentials
        /// If successful, sets the customerId and returns true.  Otherwise returns false
        /// and caller can look at the last error message to determine what went wrong
        public virtual bool Login(otString user, otString pass)
        {
            lock (mLock)
            {
                // The whole request, network wait included, runs under the lock, so a second login
                // waits for this one to finish before it resets the shared fields.
                _pingAccountService(user, pass, false);
            }
            return mLastSuccess;
        }

        /// <summary>
        /// Same flow as Login, posting to the account-creation address instead of the login
        /// address; success, id and reason are read back the same way.
        /// </summary>
        public virtual bool CreateAccountOrLogin(otString email, otString pass)
        {
            lock (mLock)
            {
                _pingAccountService(email, pass, true);
            }
            return mLastSuccess;
        }

        /// <summary>
        /// Sends one authenticated form post and folds the XML reply into mLastSuccess,
        /// mLastErrorMessage and mLastCustomerId. The expected reply is a login root whose status,
        /// reason and customerId children carry text; other children are ignored. Example:
        /// &lt;login&gt;&lt;status&gt;success&lt;/status&gt;&lt;customerId&gt;42&lt;/customerId&gt;&lt;/login&gt;
        /// leaves success true and id 42. Both callers hold mLock around this.
        /// </summary>
        protected virtual void _pingAccountService(otString userOrEmail, otString pass, bool allowAccountCreation)
        {
            // Cleared first so nothing from an earlier attempt carries into this attempt's id or
            // reason.
            mLastCustomerId = 0;
            mLastErrorMessage = null;

            // issue the request
            otString serverUrl = null;
            if (allowAccountCreation)
            {
                serverUrl = otRalvoLiaUrlManager.GetServerAccountCreationUrlAsString();
            }
            else
            {
                serverUrl = otRalvoLiaUrlManager.GetServerAccountLoginUrlAsString();
            }
            otHTTPURL url = new otHTTPURL(serverUrl);
            otFormPost formPost = new otFormPost(true);			//	true = use basic authentication instead of passing user/pass in the POST body
            formPost.SetCredentials(userOrEmail.ToOTMutableString(), pass.ToOTMutableString());
            // equivalent to basic auth, but lets us try it and parse out a meaningful error message.

            var inputStream = otHTTPConnection.CreateInstance().Open(url, formPost);
            url = null;
            formPost = null;
            // A null stream skips parsing. The id then stays 0, and the check at the end reports
            // failure with a generic reason.
            if (inputStream != null)
            {
                var domTree = otDomParser.CreateDOMFromStream(inputStream);
                otXmlElement loginElement = (domTree != null ? domTree.GetRootElement() : null);
                if ((loginElement != null) && (loginElement.IsTagNamed("login")))
                {
                    otArray<otXmlNode> children = loginElement.GetChildren();
                    int count = children.Length();
                    for (int lx = 0; lx < count; lx++)
                    {
                        // The root variable is reused for each child; only its child list is
                        // needed from here on.
                        loginElement = children.GetAt(lx) as otXmlElement;
                        if (loginElement != null)
                        {
                            otString nodeText = otString.StringWithWChars(loginElement.GetText());
                            // Empty elements are skipped, so an empty status leaves the success
                            // flag as it was and an empty reason never becomes the message.
                            if (nodeText.Length() > 0)
                            {
                                if (loginElement.IsTagNamed("status"))
                                {
                                    mLastSuccess = nodeText.Equals("success", true);
                                }
                                else if (loginElement.IsTagNamed("reason"))
                                {
                                    mLastErrorMessage = otMutableString.CreateMutableString(nodeText);
                                    // prob unecessary but fine
                                }
                                else if (loginElement.IsTagNamed("customerId"))
                                {
                                    mLastCustomerId = (int)nodeText.ToINT64();
                                }
                            }
                        }
                    }
                }
                domTree = null;
            }
            inputStream = null;
            // A success needs a positive customer id: a success status without one is turned into
            // a failure, and "server error" fills in when the server gave no reason. Example:
            // status failure with reason "invalid credentials" keeps that reason, while an
            // unreachable server yields "server error".
            if (mLastCustomerId < 1)
            {
                mLastSuccess = false;
                if (mLastErrorMessage == null)
                {
                    mLastErrorMessage = otMutableString.CreateMutableString("server error");
                }
            }
        }

        /// <summary>
        /// Asks the server to send a password-reset email, passing the address in the query string
        /// and again as a form parameter, without credentials. Returns true only when the response
        /// text contains "Email Sent"; a failed request or an unreadable response returns false. No
        /// shared field is touched here, so no lock is taken.
        /// </summary>
        public virtual bool EmailPasswordReset(otString email)
        {
            bool emailSent = false;

            otMutableString passwordResetUrl = otMutableString.CreateMutableString(otRalvoLiaUrlManager.GetServerAccountPasswordResetUrlAsString());
            passwordResetUrl.Append("?email=");
            passwordResetUrl.Append(email);
            otHTTPURL url = new otHTTPURL(passwordResetUrl.ToOTString());
            otFormPost formPost = new otFormPost(false);
            formPost.SetParameter("email", email.ToPlatformString());
            // we don't need Basic auth unless we really want to validate the user/pass

            var inputStream = otHTTPConnection.CreateInstance().Open(url, formPost);
            url = null;
            formPost = null;

            if (inputStream != null)
            {
                otString resultString = inputStream.ToOTString();
                if (resultString != null)
                {
                    if (resultString.IndexOfSubstring(0, "Email Sent", false) >= 0)
                    {
                        emailSent = true;
                    }
                }
            }

            return emailSent;
        }

        /// <summary>
        /// Posts the credentials to the anonymous sign-in action address and copies the action and
        /// visibility texts from a signIn reply into a new response object. The object is returned
        /// even when the request fails or the root is not signIn, holding whatever its constructor
        /// set. Unlike the login parser, empty texts are passed through.
        /// </summary>
        public virtual otAnonymousSignInActionResponse CreateAnonymousSignInActionFromServerResponse(
            otString userOrEmail, otString pass)
        {
            otAnonymousSignInActionResponse viewActionResponse = new otAnonymousSignInActionResponse();

            otHTTPURL url = new otHTTPURL(otRalvoLiaUrlManager.GetServerInformAnonymousSignInActionUrlAsString());
            otFormPost formPost = new otFormPost(true); // true = use basic authentication instead of passing user/pass in the POST body
            formPost.SetCredentials(userOrEmail.ToOTMutableString(), pass.ToOTMutableString());
            // equivalent to basic auth, but lets us try it and parse out a meaningful error message.

            var inputStream = otHTTPConnection.CreateInstance().Open(url, formPost);
            url = null;
            formPost = null;
            if (inputStream != null)
            {
                var domTree = otDomParser.CreateDOMFromStream(inputStream);
                otXmlElement signInElement = (domTree != null ? domTree.GetRootElement() : null);
                if ((signInElement != null) && (signInElement.IsTagNamed("signIn")))
                {
                    otArray<otXmlNode> children = signInElement.GetChildren();
                    int count = children.Length();
                    for (int lx = 0; lx < count; lx++)
                    {
                        signInElement = children.GetAt(lx) as otXmlElement;
                        if (signInElement != null)
                        {
                            otString nodeText = otString.CreateString(signInElement.GetText());

                            if (signInElement.IsTagNamed("action"))
                            {
                                viewActionResponse.SetAction(nodeText);
                            }
                            else if (signInElement.IsTagNamed("visibility"))
                            {
                                viewActionResponse.SetVisible(nodeText);
                            }

                            nodeText = null;
                        }
                    }
                }

                domTree = null;
            }

            inputStream = null;

            return viewActionResponse;
        }

        /// <summary>
        /// Posts the credentials to the merge address and reads a merge reply with success or error
        /// children, each of which may hold a message element. The last success or error child in
        /// document order decides the result. The last message found overwrites outMessage, and
        /// outMessage is left as it was if no message is present. outMessage must be non-null
        /// whenever the reply carries a message. Returns false on a failed request or an unexpected
        /// root.
        /// </summary>
        public virtual bool PerformMergeAnonymousAccount(
            otString userOrEmail,
            otString pass,
            otMutableString outMessage)
        {
            bool success = false;

            otHTTPURL url = new otHTTPURL(otRalvoLiaUrlManager.GetServerMergeAnonymousAccountActionUrlAsString());
            otFormPost formPost = new otFormPost(true); // true = use basic authentication instead of passing user/pass in the POST body
            formPost.SetCredentials(userOrEmail.ToOTMutableString(), pass.ToOTMutableString());
            // equivalent to basic auth, but lets us try it and parse out a meaningful error message.

            var inputStream = otHTTPConnection.CreateInstance().Open(url, formPost);
            url = null;
            formPost = null;
            if (inputStream != null)
            {
                var domTree = otDomParser.CreateDOMFromStream(inputStream);
                otXmlElement mergeElement = (domTree != null ? domTree.GetRootElement() : null);
                if ((mergeElement != null) && (mergeElement.IsTagNamed("merge")))
                {
                    otArray<otXmlNode> children = mergeElement.GetChildren();
                    int count = children.Length();
                    for (int lx = 0; lx < count; lx++)
                    {
                        mergeElement = children.GetAt(lx) as otXmlElement;
                        if (mergeElement != null)
                        {

                            if (mergeElement.IsTagNamed("success"))
                            {
                                success = true;
                                otArray<otXmlNode> msgChildren = mergeElement.GetChildren();
                                int msgCount = msgChildren.Length();
                                for (int msgIndex = 0; msgIndex < msgCount; msgIndex ++)
                                {
                                    // Reuses the outer variable; the outer loop reloads it from
                                    // children on its next pass, so later siblings are still
                                    // visited.
                                    mergeElement = msgChildren.GetAt(msgIndex) as otXmlElement;
                                    if (mergeElement != null)
                                    {
                                        if (mergeElement.IsTagNamed("message"))
                                        {
                                            outMessage.Clear();
                                            outMessage.Strcpy( mergeElement.GetText() );
                                        }
                                    }
                                }
                            }
                            else if (mergeElement.IsTagNamed("error"))
                            {
                                success = false;
                                otArray<otXmlNode> msgChildren = mergeElement.GetChildren();
                                int msgCount = msgChildren.Length();
                                for (int msgIndex = 0; msgIndex < msgCount; msgIndex ++)
                                {
                                    mergeElement = msgChildren.GetAt(msgIndex) as otXmlElement;
                                    if (mergeElement != null)
                                    {
                                        if (mergeElement.IsTagNamed("message"))
                                        {
                                            outMessage.Clear();
                                            outMessage.Strcpy( mergeElement.GetText() );
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                domTree = null;
            }

            inputStream = null;

            return success;
        }

        /// <summary>
        /// Same request and reply handling as PerformMergeAnonymousAccount, but against the
        /// credential address and with credential as the expected root element.
        /// </summary>
        public virtual bool PerformCredentialAnonymousAccount(
            otString userOrEmail,
            otString pass,
            otMutableString outMessage)
        {
            bool success = false;

            otHTTPURL url = new otHTTPURL(otRalvoLiaUrlManager.GetServerCredentialAnonymousAccountActionUrlAsString());
            otFormPost formPost = new otFormPost(true); // true = use basic authentication instead of passing user/pass in the POST body
            formPost.SetCredentials(userOrEmail.ToOTMutableString(), pass.ToOTMutableString());
            // equivalent to basic auth, but lets us try it and parse out a meaningful error message.

            var inputStream = otHTTPConnection.CreateInstance().Open(url, formPost);
            url = null;
            formPost = null;
            if (inputStream != null)
            {
                var domTree = otDomParser.CreateDOMFromStream(inputStream);
                otXmlElement credentialElement = (domTree != null ? domTree.GetRootElement() : null);
                if ((credentialElement != null) && (credentialElement.IsTagNamed("credential")))
                {
                    otArray<otXmlNode> children = credentialElement.GetChildren();
                    int count = children.Length();
                    for (int lx = 0; lx < count; lx++)
                    {
                        credentialElement = children.GetAt(lx) as otXmlElement;
                        if (credentialElement != null)
                        {

                            if (credentialElement.IsTagNamed("success"))
                            {
                                success = true;
                                otArray<otXmlNode> msgChildren = credentialElement.GetChildren();
                                int msgCount = msgChildren.Length();
                                for (int msgIndex = 0; msgIndex < msgCount; msgIndex ++)
                                {
                                    credentialElement = msgChildren.GetAt(msgIndex) as otXmlElement;
                                    if (credentialElement != null)
                                    {
                                        if (credentialElement.IsTagNamed("message"))
                                        {
                                            outMessage.Clear();
                                            outMessage.Strcpy( credentialElement.GetText() );
                                        }
                                    }
                                }
                            }
                            else if (credentialElement.IsTagNamed("error"))
                            {
                                success = false;
                                otArray<otXmlNode> msgChildren = credentialElement.GetChildren();
                                int msgCount = msgChildren.Length();
                                for (int msgIndex = 0; msgIndex < msgCount; msgIndex ++)
                                {
                                    credentialElement = msgChildren.GetAt(msgIndex) as otXmlElement;
                                    if (credentialElement != null)
                                    {
                                        if (credentialElement.IsTagNamed("message"))
                                        {
                                            outMessage.Clear();
                                            outMessage.Strcpy( credentialElement.GetText() );
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                domTree = null;
            }

            inputStream = null;

            return success;
        }

        // ugh, or we need a singleton for this, but otApplicationContext (or whatever god object) can't depend on it...
        private static RalvoLiaAccountManager mInstance;

        /// <summary>
        /// Creates one shared instance on the first call; every later call returns that same
        /// instance.
        /// </summary>
        public static RalvoLiaAccountManager Instance()
        {
            if (mInstance == null)
                mInstance = new RalvoLiaAccountManager();
            return mInstance;
        }
    }
}
