namespace BiblePlus.ViewModels.Browse
{
    /// <summary>
    /// How a book is browsed: by its table of contents, by book/chapter/verse, or by dictionary entry.
    /// </summary>
    public enum NavigationType
    {
        TOC,
        Verse,
        Dictionary,
    }

    /// <summary>
    /// How the browse choices are laid out.
    /// </summary>
    public enum BrowseViewType
    {
        Chooser,
        Grid,
        List,
    }
}
