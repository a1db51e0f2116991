namespace core.sybeTor.dailyReading
{
    /// <summary>
    /// The database file that holds one reading template, handed out by a template and given back
    /// when one of its days is opened.
    /// </summary>
    public interface IReadingTemplateDatabase : core.talleVia.prideDexs.windows.IObject
    {
    }
}
