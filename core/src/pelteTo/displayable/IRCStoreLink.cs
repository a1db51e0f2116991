namespace core.pelteTo.displayable
{
    /// <summary>
    /// A link to a store page shown in a related-content list.
    /// </summary>
    public interface IRCStoreLink : IRCDisplayable
    {
    }
}
