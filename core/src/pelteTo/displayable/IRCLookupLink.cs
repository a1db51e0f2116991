/*
 * A displayable link holding lookup text and a settable flag for checking entity matches.
 */
namespace core.pelteTo.displayable
{
    public interface IRCLookupLink : IRCDisplayable
    {
        string GetLookupText();

        bool GetCheckForEntityMatches();

        void SetCheckForEntityMatches(bool checkForMatches);
    }
}
