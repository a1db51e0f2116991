namespace BiblePlus.Views.Windows.Diagnostics
{
    /// <summary>
    /// Outcome of one network diagnostics test.
    /// </summary>
    public enum TestStatus
    {
        Success,
        Failure,
        CantTest,
    }
}
