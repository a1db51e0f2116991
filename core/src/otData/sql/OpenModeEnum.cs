namespace core.otData.sql
{
    /// <summary>
    /// The open modes otSQLDatabase.Open takes: 0 opens read-write and creates a missing file, 1
    /// opens read-only.
    /// </summary>
    internal enum OpenModeEnum
    {
        otOpenModeCreateOrOpen = 0,
        otOpenModeReadOnly = 1
    }
}
