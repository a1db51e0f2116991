namespace core.pelteTo.displayable
{
    /// <summary>
    /// A "more" link that counts the hits of each document in its group.
    /// </summary>
    public interface IRCMoreSearchDocumentCountHits : IRCMoreLink
    {
    }
}
