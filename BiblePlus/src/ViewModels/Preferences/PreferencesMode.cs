namespace BiblePlus.ViewModels.Preferences
{
    /// <summary>
    /// The preference pages; None is the general page.
    /// </summary>
    public enum PreferencesMode
    {
        None,
        ColorAndFonts,
        ResourceGuide,
        Lookup,
        DisplayAndCopy,
    }

    /// <summary>
    /// The font sizes offered, in points, smallest first.
    /// </summary>
    public static class FontConstants
    {
        public static readonly double[] Sizes = { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };
    }

    /// <summary>
    /// A document of a Resource Guide section, with the library document it stands for.
    /// </summary>
    public class ResourceDocument
    {
        public core.sybeTor.library.IDocument LibraryDoc { get; set; }
        public core.pelteTo.sections.IRCContentSectionDocument SectionDoc { get; set; }
    }
}
