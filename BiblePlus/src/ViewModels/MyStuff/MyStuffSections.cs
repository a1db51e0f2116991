namespace BiblePlus.ViewModels.MyStuff
{
    /// <summary>
    /// The sections of My Stuff; All is the home list.
    /// </summary>
    public enum MyStuffSections
    {
        All,
        Notes,
        Bookmarks,
        Highlights,
        BookRibbons,
        Tags,
        ReadingPlans,
    }
}
