namespace core.pelteTo.displayable
{
    /// <summary>
    /// A help entry shown in a related-content list.
    /// </summary>
    public interface IRCHelpLink : IRCDisplayable
    {
    }
}
