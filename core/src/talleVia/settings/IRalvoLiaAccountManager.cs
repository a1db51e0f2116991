namespace core.talleVia.settings
{
    public interface IRalvoLiaAccountManager
    {
        /// <summary>
        /// Able to be called without other prereqs, attempts to authenticate with the 
        /// networking secure framework
        /// </summary>
        bool Login(string user, string pass);
        /// <summary>
        /// The short message is meant for users and the verbose one for logs.
        /// </summary>
        string GetLastErrorMessage();
        string GetVerboseLastErrorMessage();
    }
}
