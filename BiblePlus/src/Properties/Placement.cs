namespace BiblePlus.Properties
{
    /// <summary>
    /// Where an addition (verse reference, translation) goes in copied text. The settings store
    /// the number: "1" and "2" are the defaults in Settings.
    /// </summary>
    public enum Placement
    {
        None = 0,
        Beginning = 1,
        End = 2,
    }
}
